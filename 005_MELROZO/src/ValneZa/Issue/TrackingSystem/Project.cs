/*
 * Describes a tracking system's project and gives a base class for one. The read-only interface
 * gives only the name. The full interface adds making and deleting issues and observations, and
 * uploading attachments to an issue. The abstract base implements the full interface by forwarding
 * each public call, with its arguments and result unchanged, to a protected v-prefixed hook. Each
 * tracking system's project class overrides those hooks, so the public surface stays fixed while
 * the work varies.
 */
using System.IO;
using SelriLia;

namespace ValneZa.Issue.TrackingSystem.Project
{
    /// <summary>A tracking system's project: where issues and observations are made.</summary>
    public interface IRO
    {
        /// <summary>
        /// Imp.Base uses the name as both the text and the label of the menu item that makes this
        /// project active.
        /// </summary>
        string Name { get; }
    }

    public interface I : IRO
    {
        Issue.IRO CreateNewIssue(Source.IRO iIssueSource);

        Issue.IRO CreateNewObservation(Source.IRO iObservationSource);

        void DestroyIssue(Issue.IRO iIssue);

        /// <summary>
        /// The bool is the hook's own answer; nothing here retries or throws on false.
        /// </summary>
        bool TryUploadHTMLAttachment(Attachment.IRO iHTMLAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        bool TryUploadPlainTextAttachment(Attachment.IRO iTextAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        bool TryUploadImageAttachment(Attachment.IRO iImageAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        /// <summary>
        /// Besides the file, the viewpoint upload carries the camera and whether to add a section
        /// box, both passed to the hook untouched.
        /// </summary>
        bool TryUploadViewPointAttachment(Attachment.IRO iViewPointAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox);
    }

    /// <summary>
    /// Adds no state and no checks: a subclass supplies Name and the seven hooks, and the public
    /// methods below only call them.
    /// </summary>
    public abstract class Base : I
    {
        public abstract string Name { get; }

        protected abstract Issue.IRO vCreateNewIssue(Source.IRO iIssueSource);

        protected abstract Issue.IRO vCreateNewObservation(Source.IRO iObservationSource);

        protected abstract void vDestroyIssue(Issue.IRO iIssue);

        protected abstract bool vTryUploadHTMLAttachment(Attachment.IRO iHTMLAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        protected abstract bool vTryUploadPlainTextAttachment(Attachment.IRO iTextAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        protected abstract bool vTryUploadImageAttachment(Attachment.IRO iImageAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo);

        protected abstract bool vTryUploadViewPointAttachment(Attachment.IRO iViewPointAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox);

        public Issue.IRO CreateNewIssue(Source.IRO iIssueSource)
        {
            return vCreateNewIssue(iIssueSource);
        }

        public Issue.IRO CreateNewObservation(Source.IRO iObservationSource)
        {
            return vCreateNewObservation(iObservationSource);
        }

        public void DestroyIssue(Issue.IRO iIssue)
        {
            vDestroyIssue(iIssue);
        }

        public bool TryUploadHTMLAttachment(Attachment.IRO iHTMLAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo)
        {
            return vTryUploadHTMLAttachment(iHTMLAttachment, iCurrentIssue, iFileInfo);
        }

        public bool TryUploadPlainTextAttachment(Attachment.IRO iTextAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo)
        {
            return vTryUploadPlainTextAttachment(iTextAttachment, iCurrentIssue, iFileInfo);
        }

        public bool TryUploadImageAttachment(Attachment.IRO iImageAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo)
        {
            return vTryUploadImageAttachment(iImageAttachment, iCurrentIssue, iFileInfo);
        }

        public bool TryUploadViewPointAttachment(Attachment.IRO iViewPointAttachment, Issue.IRO iCurrentIssue, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
        {
            return vTryUploadViewPointAttachment(iViewPointAttachment, iCurrentIssue, iFileInfo, iCameraInfo, iAddSectionBox);
        }
    }
}
