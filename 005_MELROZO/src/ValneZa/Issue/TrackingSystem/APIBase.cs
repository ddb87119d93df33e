/*
 * Passes each login, session and project call straight through to the bridge's Imp.Base. It adds
 * logic only where issues are made or removed. Issues and observations are made in the project
 * that the implementation reports as active, and they are destroyed through the project that made
 * them.
 */
using System.Collections.Generic;
using SelriLia;

namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>The public tracking system over a bridge's Imp.Base (FactoryTrackingSystemInterface.Create hands it out).</summary>
    public class APIBase : I
    {
        private readonly Imp.Base mImp;

        public APIBase(Imp.Base iImp)
        {
            mImp = iImp;
        }

        public string GetScriptingName() { return mImp.GetScriptingName(); }
        public bool NeedsLogoutButton() { return mImp.NeedsLogoutButton(); }

        public bool Login() { return mImp.Login(); }
        public bool Logout() { return mImp.Logout(); }
        public bool IsSessionActive() { return mImp.IsSessionActive(); }
        public TokenAccessInformation GetTokenAccessInformation() { return mImp.GetTokenAccessInformation(); }
        public void SetTokenAccessInformation(TokenAccessInformation iTokenAccessInformation) { mImp.SetTokenAccessInformation(iTokenAccessInformation); }

        public List<ProjectGroup.I> GetProjectGroups() { return mImp.GetProjectGroups(); }
        public void SetActiveProjectGroup(ProjectGroup.I iProjectGroup) { mImp.SetActiveProjectGroup(iProjectGroup); }
        public List<Project.I> GetProjects() { return mImp.GetProjects(); }
        public void SetActiveProject(Project.I iProject) { mImp.SetActiveProject(iProject); }

        public Issue.I CreateNewIssue(Source.IRO iIssueSource)
        {
            // Without an active project, the call fails the contract and returns null, so callers
            // must handle a null issue.
            Project.I project = mImp.GetActiveProject();
            if (project == null)
            {
                CONTRACTS.Fail("No active project to create the issue in.");
                return null;
            }
            // The project's result is cast with as, so anything that is not an Issue.I comes back
            // as null.
            return project.CreateNewIssue(iIssueSource) as Issue.I;
        }

        public Issue.I CreateNewObservation(Source.IRO iObservationSource)
        {
            Project.I project = mImp.GetActiveProject();
            if (project == null)
            {
                CONTRACTS.Fail("No active project to create the observation in.");
                return null;
            }
            return project.CreateNewObservation(iObservationSource) as Issue.I;
        }

        public void DestroyIssue(Issue.IRO iIssue)
        {
            // Removal goes through the issue's own project, not the active one, so it still works
            // after the active project changed.
            iIssue.GetProject().DestroyIssue(iIssue);
        }
    }
}
