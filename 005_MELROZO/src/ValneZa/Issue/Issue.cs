using System.IO;
using SelriLia;

namespace ValneZa.Issue
{
    /// <summary>An issue (or observation) made in a tracking system's project.</summary>
    public interface IRO
    {
        TrackingSystem.Project.I GetProject();
    }

    /// <summary>
    /// The life cycle of an issue: it is made by its project, gets its attachments one by one and is
    /// committed at the end (some trackers send everything only then).
    /// </summary>
    public interface I : IRO
    {
        bool AddHTMLAttachment(Attachment.IRO iHTMLAttachment, FileInfo iFileInfo);

        bool AddPlainTextAttachment(Attachment.IRO iTextAttachment, FileInfo iFileInfo);

        bool AddImageAttachment(Attachment.IRO iImageAttachment, FileInfo iFileInfo);

        /// <summary>
        /// The image of a view with its camera; the section box of the view point goes with it when
        /// iAddSectionBox is set, except for a scanner view of a tracker that turns it off there.
        /// </summary>
        bool AddViewPointAttachment(Attachment.IRO iViewPointAttachment, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox);

        bool Commit();
    }

    public abstract class Base : I
    {
        private readonly TrackingSystem.Project.I mProject;

        protected Base(TrackingSystem.Project.I iProject)
        {
            mProject = iProject;
        }

        protected abstract bool vAddHTMLAttachment(Attachment.IRO iHTMLAttachment, FileInfo iFileInfo);

        protected abstract bool vAddPlainTextAttachment(Attachment.IRO iTextAttachment, FileInfo iFileInfo);

        protected abstract bool vAddImageAttachment(Attachment.IRO iImageAttachment, FileInfo iFileInfo);

        protected abstract bool vAddViewPointAttachment(Attachment.IRO iViewPointAttachment, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox);

        protected abstract bool vTurnOffSectionBoxForScannerView();

        protected abstract bool vCommit();

        public TrackingSystem.Project.I GetProject()
        {
            return mProject;
        }

        public bool AddHTMLAttachment(Attachment.IRO iHTMLAttachment, FileInfo iFileInfo)
        {
            return vAddHTMLAttachment(iHTMLAttachment, iFileInfo);
        }

        public bool AddPlainTextAttachment(Attachment.IRO iTextAttachment, FileInfo iFileInfo)
        {
            return vAddPlainTextAttachment(iTextAttachment, iFileInfo);
        }

        public bool AddImageAttachment(Attachment.IRO iImageAttachment, FileInfo iFileInfo)
        {
            return vAddImageAttachment(iImageAttachment, iFileInfo);
        }

        public bool AddViewPointAttachment(Attachment.IRO iViewPointAttachment, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
        {
            if (iViewPointAttachment is Attachment.ViewPoint viewPoint && viewPoint.IsScannerView() && vTurnOffSectionBoxForScannerView())
            {
                iAddSectionBox = false;
            }
            return vAddViewPointAttachment(iViewPointAttachment, iFileInfo, iCameraInfo, iAddSectionBox);
        }

        public bool Commit()
        {
            return vCommit();
        }
    }
}
