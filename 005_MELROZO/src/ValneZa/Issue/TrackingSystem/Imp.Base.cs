using System;
using System.Collections.Generic;
using System.Linq;
using SelriLia;

namespace ValneZa.Issue.TrackingSystem.Imp
{
    /// <summary>
    /// What every tracking system shares: the session token (kept here; the bridges read and write
    /// it through GetAccessToken and SetTokenAccessInformation), the active project group and
    /// project, and the lists of projects built from them. Each bridge supplies the v… hooks.
    /// </summary>
    public abstract class Base
    {
        private const string PROJECT_ITEM_LOGGING_NAME = "IssueTrackingSystemProject";

        private TokenAccessInformation mTokenAccessInformation = new TokenAccessInformation();
        private ProjectGroup.I mActiveProjectGroup;
        private Project.I mActiveProject;

        protected Base()
        {
        }

        protected abstract void vFillFirstListAfterLoginSuccessful();
        protected abstract bool vLogin(bool isFirstAttempt);
        protected abstract bool vLogout();
        protected abstract bool vNeedsLogoutButton();
        protected abstract IEnumerable<Project.I> vGetProjects();
        protected abstract List<Project.I> vGetListOfProjectsFromIssueTrackingSystem();
        protected abstract List<ExecutableItem.I> vCreateListOfProjects();
        protected abstract bool vIsProjectGroupLevelNeeded();
        protected abstract void vRefreshAccessToken(TokenAccessInformation tokenInfo);
        protected abstract string vGetScriptingName();
        protected abstract List<ProjectGroup.I> vGetProjectGroupList();

        // Every bridge answers these too; the product's tracker menus and buttons that ask them are not in this build.
        protected abstract string vGetCreateIssueToolTip();
        protected abstract string vGetObservationToolTip();
        protected abstract bool vIsInternalOnly();
        protected abstract MenuViewModel.I vGetProjectsMenu(DialogViewModel.I iDialogVM);
        protected abstract bool vNeedsCreateIssueButton(Product.I iProduct);
        protected abstract bool vNeedsCreateObservationButton();
        protected abstract string vGetProjectsGroupMenuLoggingName();
        protected abstract string vGetProjectsGroupMenuName();
        protected abstract string vGetSystemSpecificMessageToAppend();

        /// <summary>Drops what the bridge keeps of a session; nothing by default.</summary>
        protected virtual void vResetSession()
        {
        }

        public string GetScriptingName() { return vGetScriptingName(); }
        public bool NeedsLogoutButton() { return vNeedsLogoutButton(); }

        /// <summary>Signs in; on success the bridge fills its first list (projects, or clears the group).</summary>
        public bool Login()
        {
            bool success = vLogin(true);
            if (success)
            {
                vFillFirstListAfterLoginSuccessful();
            }
            return success;
        }

        /// <summary>Signs out; on success the session (active group and project included) is reset.</summary>
        public bool Logout()
        {
            bool success = vLogout();
            if (success)
            {
                ResetSession();
            }
            return success;
        }

        public void ResetSession()
        {
            mActiveProjectGroup = null;
            mActiveProject = null;
            vResetSession();
        }

        /// <summary>The access token; an expired one is refreshed first.</summary>
        public string GetAccessToken()
        {
            TokenAccessInformation token = mTokenAccessInformation;
            if (token.access_token != null && token.expires_in.HasValue && token.created_at + token.expires_in.Value <= GetUNIXEpochTimestamp())
            {
                vRefreshAccessToken(token);
            }
            return mTokenAccessInformation.access_token;
        }

        public void SetTokenAccessInformation(TokenAccessInformation iTokenAccessInformation)
        {
            mTokenAccessInformation = iTokenAccessInformation ?? new TokenAccessInformation();
        }

        public TokenAccessInformation GetTokenAccessInformation()
        {
            return mTokenAccessInformation;
        }

        public bool IsAccessTokenNull()
        {
            return string.IsNullOrEmpty(mTokenAccessInformation.access_token);
        }

        public bool IsSessionActive()
        {
            return !string.IsNullOrEmpty(GetAccessToken());
        }

        public List<ProjectGroup.I> GetProjectGroups()
        {
            return vGetProjectGroupList();
        }

        public ProjectGroup.I GetActiveProjectGroup()
        {
            return mActiveProjectGroup;
        }

        /// <summary>Makes the group active and fetches its projects (null: none is active).</summary>
        public void SetActiveProjectGroup(ProjectGroup.I iProjectGroup)
        {
            mActiveProjectGroup = iProjectGroup;
            mActiveProject = null;
            if (iProjectGroup != null)
            {
                vGetProjects();
            }
        }

        /// <summary>Fetches the projects (of the active group, where there are groups).</summary>
        public List<Project.I> GetProjects()
        {
            return vGetProjects().ToList();
        }

        public Project.I GetActiveProject()
        {
            return mActiveProject;
        }

        public void SetActiveProject(Project.I iProject)
        {
            mActiveProject = iProject;
        }

        /// <summary>For a tracking system without project groups: fetches its one list of projects.</summary>
        public void FillAssumingOneListOfProjects()
        {
            vGetProjects();
        }

        public bool IsProjectMenuEnabled()
        {
            return IsSessionActive() && (!vIsProjectGroupLevelNeeded() || mActiveProjectGroup != null);
        }

        public List<ExecutableItem.I> CreateListOfProjects()
        {
            return vCreateListOfProjects();
        }

        /// <summary>One item per project last fetched; executing it makes the project active.</summary>
        public List<ExecutableItem.I> CreateListOfExecutableItemsFromIssueTrackingSystemProjects()
        {
            var items = new List<ExecutableItem.I>();
            foreach (Project.I project in vGetListOfProjectsFromIssueTrackingSystem() ?? new List<Project.I>())
            {
                items.Add(ExecutableItem.Create(ControlInfo.Create(project.Name, project.Name, PROJECT_ITEM_LOGGING_NAME), () => SetActiveProject(project)));
            }
            return items;
        }

        private static int GetUNIXEpochTimestamp()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
