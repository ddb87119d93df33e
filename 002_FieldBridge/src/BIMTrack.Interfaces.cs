/*
 * Declares BIMTrack's hub, issue and project interfaces, each joining a generic issue-tracking
 * contract from ValneZa with the matching BIMTrack read-only interface.
 */
namespace FieldBridge
{
    static partial class BIMTrack
    {
        private static partial class Hub
        {
            public interface I : ValneZa.Issue.TrackingSystem.ProjectGroup.I, IRO
            {
            }
        }

        private static partial class BIMTrackIssue
        {
            public interface I : ValneZa.Issue.I, IRO
            {
            }
        }

        private static partial class Project
        {
            public interface IRO : ValneZa.Issue.TrackingSystem.Project.IRO
            {
            }

            public interface I : ValneZa.Issue.TrackingSystem.Project.I, IRO
            {
            }
        }
    }
}
