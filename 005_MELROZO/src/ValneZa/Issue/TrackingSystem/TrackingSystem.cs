using System.Collections.Generic;

namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>
    /// A tracking system as its callers use it: sign in and out, the session token, project groups
    /// and projects, issues and observations made in the active project, and the menus.
    /// </summary>
    public interface I
    {
        string GetDisplayName();
        string GetScriptingName();
        string GetCreateIssueToolTip();
        string GetObservationToolTip();
        string GetSystemSpecificMessageToAppend();
        bool IsInternalOnly();
        bool NeedsLogoutButton();
        bool NeedsCreateIssueButton(Product.I iProduct);
        bool NeedsCreateObservationButton();
        bool IsProjectGroupLevelNeeded();

        bool Login();
        bool Logout();
        bool IsSessionActive();
        void RefreshAccessToken();
        TokenAccessInformation GetTokenAccessInformation();
        void SetTokenAccessInformation(TokenAccessInformation iTokenAccessInformation);

        List<ProjectGroup.I> GetProjectGroups();
        ProjectGroup.I GetActiveProjectGroup();
        void SetActiveProjectGroup(ProjectGroup.I iProjectGroup);
        List<Project.I> GetProjects();
        Project.I GetActiveProject();
        void SetActiveProject(Project.I iProject);

        /// <summary>A new issue in the active project (null when there is none or it failed).</summary>
        Issue.I CreateNewIssue(Source.IRO iIssueSource);

        /// <summary>A new observation in the active project (null when there is none or it failed).</summary>
        Issue.I CreateNewObservation(Source.IRO iObservationSource);

        /// <summary>Deletes the issue in its project.</summary>
        void DestroyIssue(Issue.IRO iIssue);

        /// <summary>The projects menu; before a session only when the menu is always created.</summary>
        MenuViewModel.I GetProjectsMenu(DialogViewModel.I iDialogVM);

        /// <summary>The project groups menu (null without groups); before a session only when the menu is always created.</summary>
        MenuViewModel.I GetProjectGroupsMenu(DialogViewModel.I iDialogVM);
    }
}
