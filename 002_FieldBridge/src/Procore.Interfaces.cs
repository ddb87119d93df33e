/*
 * Declares Procore's company, issue, link, viewpoint, observation and project interfaces. Issues
 * and observations both extend the generic issue contract. The company and project extend the
 * tracking-system group and project contracts, while the link types only refine their read-only
 * views.
 */
namespace FieldBridge
{
    internal static partial class Procore
    {
        private static partial class Company
        {
            public interface IRO : ValneZa.Issue.TrackingSystem.ProjectGroup.IRO
            {
            }
        }

        public static partial class ProcoreIssue
        {
            public interface I : ValneZa.Issue.I, IRO
            {
            }
        }

        public static partial class ProcoreLink
        {
            public interface I : IRO
            {
            }

            public static partial class ProcoreViewpoint
            {
                public interface I : IRO
                {
                }
            }
        }

        public static partial class Observation
        {
            public interface I : ValneZa.Issue.I, IRO
            {
            }
        }

        private static partial class Project
        {
            public interface I : ValneZa.Issue.TrackingSystem.Project.I, IRO
            {
            }
        }
    }
}
