/*
 * A plain attachment carries only its Source, while a view point also carries an element GUID, a
 * title, a section box and a scanner-view flag. Simple builds both as objects that keep exactly
 * the values passed in, and ConcreteViewPoint reuses Concrete for the source.
 * Issue.Base.AddViewPointAttachment tests an attachment for ViewPoint and reads IsScannerView to
 * decide whether the section box goes along.
 */
using System;

namespace ValneZa.Issue.Attachment
{
    /// <summary>A file attached to an issue; the file itself is handed over beside it.</summary>
    public interface IRO
    {
        Source.IRO GetSource();
    }

    /// <summary>The image of a view: the element it points at, its title, its section box (model units) and whether it is a scanner's view.</summary>
    public interface ViewPoint : IRO
    {
        Guid GetGuid();

        string GetTitle();

        OrientedBoundingBox GetSectionBox();

        bool IsScannerView();
    }

    /// <summary>MIME types of the attachments.</summary>
    public static class ContentTypes
    {
        /// <summary>
        /// These are standard MIME strings, and Image stands for PNG only.
        /// </summary>
        public const string HTML = "text/html";
        public const string PlainText = "text/plain";
        public const string Image = "image/png";
    }

    public static class Simple
    {
        public static IRO Create(Source.IRO iSource)
        {
            return new Concrete(iSource);
        }

        /// <summary>
        /// Every value is stored as given, with no null check on the source, title or section box.
        /// </summary>
        public static ViewPoint CreateViewPoint(Source.IRO iSource, Guid iElementGuid, string iTitle, OrientedBoundingBox iSectionBox, bool iIsScannerView)
        {
            return new ConcreteViewPoint(iSource, iElementGuid, iTitle, iSectionBox, iIsScannerView);
        }

        /// <summary>
        /// Keeps the source as given, so a null source comes back as null.
        /// </summary>
        private class Concrete : IRO
        {
            private readonly Source.IRO mSource;

            public Concrete(Source.IRO iSource)
            {
                mSource = iSource;
            }

            public Source.IRO GetSource()
            {
                return mSource;
            }
        }

        /// <summary>
        /// Inherits the source from Concrete, so GetSource behaves the same for both kinds.
        /// </summary>
        private class ConcreteViewPoint : Concrete, ViewPoint
        {
            private readonly Guid mElementGuid;
            private readonly string mTitle;
            private readonly OrientedBoundingBox mSectionBox;
            private readonly bool mIsScannerView;

            public ConcreteViewPoint(Source.IRO iSource, Guid iElementGuid, string iTitle, OrientedBoundingBox iSectionBox, bool iIsScannerView)
                : base(iSource)
            {
                mElementGuid = iElementGuid;
                mTitle = iTitle;
                mSectionBox = iSectionBox;
                mIsScannerView = iIsScannerView;
            }

            public Guid GetGuid()
            {
                return mElementGuid;
            }

            public string GetTitle()
            {
                return mTitle;
            }

            public OrientedBoundingBox GetSectionBox()
            {
                return mSectionBox;
            }

            public bool IsScannerView()
            {
                return mIsScannerView;
            }
        }
    }
}
