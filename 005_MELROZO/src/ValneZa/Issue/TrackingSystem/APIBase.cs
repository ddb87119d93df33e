using System.Collections.Generic;
using SelriLia;

namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>The public tracking system over a bridge's Imp.Base; FactoryTrackingSystemInterface.Create names it.</summary>
    public class APIBase : I
    {
        private readonly Imp.Base mImp;
        private string mDisplayName;
        private bool mAlwaysCreateMenu;

        public APIBase(Imp.Base iImp)
        {
            mImp = iImp;
        }

        internal void SetDisplayName(string iDisplayName, bool iAlwaysCreateMenu)
        {
            mDisplayName = iDisplayName;
            mAlwaysCreateMenu = iAlwaysCreateMenu;
        }

        public string GetDisplayName() { return mDisplayName; }
        public string GetScriptingName() { return mImp.GetScriptingName(); }
        public string GetCreateIssueToolTip() { return mImp.GetCreateIssueToolTip(); }
        public string GetObservationToolTip() { return mImp.GetObservationToolTip(); }
        public string GetSystemSpecificMessageToAppend() { return mImp.GetSystemSpecificMessageToAppend(); }
        public bool IsInternalOnly() { return mImp.IsInternalOnly(); }
        public bool NeedsLogoutButton() { return mImp.NeedsLogoutButton(); }
        public bool NeedsCreateIssueButton(Product.I iProduct) { return mImp.NeedsCreateIssueButton(iProduct); }
        public bool NeedsCreateObservationButton() { return mImp.NeedsCreateObservationButton(); }
        public bool IsProjectGroupLevelNeeded() { return mImp.IsProjectGroupLevelNeeded(); }

        public bool Login() { return mImp.Login(); }
        public bool Logout() { return mImp.Logout(); }
        public bool IsSessionActive() { return mImp.IsSessionActive(); }
        public void RefreshAccessToken() { mImp.RefreshAccessToken(); }
        public TokenAccessInformation GetTokenAccessInformation() { return mImp.GetTokenAccessInformation(); }
        public void SetTokenAccessInformation(TokenAccessInformation iTokenAccessInformation) { mImp.SetTokenAccessInformation(iTokenAccessInformation); }

        public List<ProjectGroup.I> GetProjectGroups() { return mImp.GetProjectGroups(); }
        public ProjectGroup.I GetActiveProjectGroup() { return mImp.GetActiveProjectGroup(); }
        public void SetActiveProjectGroup(ProjectGroup.I iProjectGroup) { mImp.SetActiveProjectGroup(iProjectGroup); }
        public List<Project.I> GetProjects() { return mImp.GetProjects(); }
        public Project.I GetActiveProject() { return mImp.GetActiveProject(); }
        public void SetActiveProject(Project.I iProject) { mImp.SetActiveProject(iProject); }

        public Issue.I CreateNewIssue(Source.IRO iIssueSource)
        {
            Project.I project = GetActiveProject();
            if (project == null)
            {
                CONTRACTS.Fail("No active project to create the issue in.");
                return null;
            }
            return project.CreateNewIssue(iIssueSource) as Issue.I;
        }

        public Issue.I CreateNewObservation(Source.IRO iObservationSource)
        {
            Project.I project = GetActiveProject();
            if (project == null)
            {
                CONTRACTS.Fail("No active project to create the observation in.");
                return null;
            }
            return project.CreateNewObservation(iObservationSource) as Issue.I;
        }

        public void DestroyIssue(Issue.IRO iIssue)
        {
            iIssue.GetProject().DestroyIssue(iIssue);
        }

        public MenuViewModel.I GetProjectsMenu(DialogViewModel.I iDialogVM)
        {
            return mAlwaysCreateMenu || IsSessionActive() ? mImp.GetProjectsMenu(iDialogVM) : null;
        }

        public MenuViewModel.I GetProjectGroupsMenu(DialogViewModel.I iDialogVM)
        {
            return mAlwaysCreateMenu || IsSessionActive() ? mImp.GetProjectGroupsMenu(iDialogVM) : null;
        }
    }
}
