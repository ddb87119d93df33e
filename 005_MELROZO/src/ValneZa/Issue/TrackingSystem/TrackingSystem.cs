using System.Collections.Generic;

namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>
    /// A tracking system as its callers use it: sign in and out, the session token, project groups
    /// and projects, issues and observations made in the active project.
    /// </summary>
    public interface I
    {
        string GetScriptingName();
        bool NeedsLogoutButton();

        bool Login();
        bool Logout();
        bool IsSessionActive();
        TokenAccessInformation GetTokenAccessInformation();
        void SetTokenAccessInformation(TokenAccessInformation iTokenAccessInformation);

        List<ProjectGroup.I> GetProjectGroups();
        void SetActiveProjectGroup(ProjectGroup.I iProjectGroup);
        List<Project.I> GetProjects();
        void SetActiveProject(Project.I iProject);

        /// <summary>A new issue in the active project (null when there is none or it failed).</summary>
        Issue.I CreateNewIssue(Source.IRO iIssueSource);

        /// <summary>A new observation in the active project (null when there is none or it failed).</summary>
        Issue.I CreateNewObservation(Source.IRO iObservationSource);

        /// <summary>Deletes the issue in its project.</summary>
        void DestroyIssue(Issue.IRO iIssue);
    }
}
