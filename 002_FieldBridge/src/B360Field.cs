/*
 * Connects a BIM360 Field back end to the issue tracking framework. Initialize registers a factory
 * delegate; when the factory calls it, a lazily created, shared ConcreteB360Field is wrapped in an
 * APIBase and turned into a tracking system interface. ConcreteB360Field owns a FieldLink and
 * signs in through a credential dialog. It then caches the projects fetched with the resulting
 * access token. Each project keeps a reference back to that same ConcreteB360Field to get the
 * ticket and FieldLink for creating, destroying and attaching files to issues. Each issue wraps a
 * FieldLink.FieldIssue and routes its attachment calls back through its project.
 */
namespace FieldBridge
{
  using System.Collections.Generic;
  using System.Text;
  using SelriLia;
  using ValneZa;
  using ValneZa.Issue;
  using ValneZa.Issue.Attachment;
  using ValneZa.Issue.TrackingSystem;
  using ValneZa.Issue.TrackingSystem.Project;
  using ValneZa.Issue.TrackingSystem.Imp;
  using IProject = ValneZa.Issue.TrackingSystem.Project.I;
  using IProjectGroup = ValneZa.Issue.TrackingSystem.ProjectGroup.I;

  /// <summary>
  /// Static entry point that holds the one ConcreteB360Field and the constants shared by its
  /// factory and overrides.
  /// </summary>
  internal static class B360Field
  {
    /// <summary>
    /// Created on first use by CreateOrGetB360FieldSingleton and never replaced, so the login
    /// state, token and project list live here for every interface the factory builds.
    /// </summary>
    private static ConcreteB360Field mB360FieldObject;
    /// <summary>
    /// Passed as the last argument to FactoryTrackingSystemInterface.Create in GetB360Interface.
    /// </summary>
    private const bool ALWAYS_CREATE_MENU = true;
    /// <summary>
    /// Returned unchanged by vGetScriptingName.
    /// </summary>
    private const string SCRIPTING_NAME = "BIM360Field";

    /// <summary>
    /// Registers the method group GetB360Interface rather than an instance, so no ConcreteB360Field
    /// exists until the factory first invokes the delegate.
    /// </summary>
    internal static void Initialize()
    {
      // Register the B360Field with the issue trackingsystem manager.
      ValneZa.Issue.TrackingSystem.FactoryTrackingSystemInterface.RegisterTrackingSystemInterface(GetB360Interface);
    }
    
    private static ValneZa.Issue.TrackingSystem.I GetB360Interface()
    {
      // Bring together the unique elements of BIM360 Field, and wrap up necessary
      // data in the APIBase object (which implements the TrackingSystem.I interface)
      APIBase api_base = new APIBase(CreateOrGetB360FieldSingleton());
      // Each call creates a new APIBase, but every one wraps the same singleton, so all returned
      // interfaces share one session.
      return ValneZa.Issue.TrackingSystem.FactoryTrackingSystemInterface.Create("BIM360 Field", api_base, ALWAYS_CREATE_MENU);
    }

    public static ValneZa.Issue.TrackingSystem.Imp.Base CreateOrGetB360FieldSingleton()
    {
      // The first call builds the instance; every later call returns that same object.
      if (mB360FieldObject == null)
      {
        mB360FieldObject = new ConcreteB360Field();
      }

      return mB360FieldObject;
    }


    // This class provides all the "unique" bits that go along with hooking into BIM360 Field.
    private class ConcreteB360Field : ValneZa.Issue.TrackingSystem.Imp.Base
    {
      /// <summary>
      /// Used to prefill the login dialog, but only once mSaveUsername has been set by an earlier
      /// OK.
      /// </summary>
      private string              mSavedUsername;
      private bool                mSaveUsername = false;
      /// <summary>
      /// Used by the projects and issues through GetFieldLink for every server call.
      /// </summary>
      private FieldLink           mFieldLink;
      /// <summary>
      /// Replaced by vGetProjects, cleared by vResetSession and handed out by
      /// vGetListOfProjectsFromIssueTrackingSystem, so it is empty before the first fetch and after
      /// any reset.
      /// </summary>
      private List<IProject>      mProjectList;

      public ConcreteB360Field()
        : base()
      {
        mProjectList = new List<IProject>();
        // FieldLink receives the base class's token getter and setter. vLogin depends on this,
        // because after signIn it judges success only by whether GetAccessToken now returns a
        // non-empty value.
        mFieldLink = new FieldLink(GetAccessToken, SetTokenAccessInformation);
      }

      ///<inheritdoc/>
      protected override void vFillFirstListAfterLoginSuccessful()
      {
        // Runs after a successful login, so the first project list is fetched with a valid token.
        FillAssumingOneListOfProjects();
      }

      ///<inheritdoc/>
      protected override string vGetCreateIssueToolTip()
      {
        StringBuilder toolTip = new StringBuilder();
        toolTip.AppendLine("Creates a Draft Issue in BIM360 Field for each item selected in the table using current view settings(WYSIWYG).");
        toolTip.AppendLine("Uploading images takes BIM360 Field a LONG time to process - 5 to 10 seconds per image - so please be patient,");
        toolTip.AppendLine("particularly when generating multiple issues!We've made Autodesk aware of this issue and hopefully they'll fix it!");
        return toolTip.ToString();
      }

      protected override string vGetObservationToolTip()
      {
        StringBuilder toolTip = new StringBuilder();
        toolTip.AppendLine("Creates an Observation in BIM360 for each item selected in the table using current view settings(WYSIWYG).");
        return toolTip.ToString();
      }

      ///<inheritdoc/>
      protected override bool vLogin(bool isFirstAttempt)
      {
        // Shows the credential dialog and then either gives up on cancel, signs in, or recurses
        // with isFirstAttempt false to show the dialog again. The recursion ends only on a sign-in
        // that yields a token, or on cancel.
        bool success = false;
        bool cancelled = false;

        bool okSelected = false;
        string lastKnownUsername = "";
        string pw = "";

        // The username is prefilled only after a previous attempt ended with OK; on the very first
        // attempt the dialog starts blank.
        if (mSaveUsername == true)
        {
          lastKnownUsername = mSavedUsername;
        }

        // The dialog writes the username, password and the two flags back through the ref
        // arguments.
        MELROZOFormsPopupDialogs.GetLoginCredential(isFirstAttempt, ref lastKnownUsername, ref pw, ref okSelected, ref cancelled);

        // The name is remembered as soon as OK is pressed, even if the sign-in then fails, so a
        // retry shows the same name.
        if (okSelected == true)
        {
          mSaveUsername = true;
          mSavedUsername = lastKnownUsername;
        }

        // On cancel the method returns false without resetting the session or contacting the
        // server.
        if (cancelled != true)
        {
          // If the user is logging in again, then the existing session info should be discarded.
          ResetSession();

          // A null username or password skips the sign-in and reopens the dialog through the
          // recursive call below.
          if ((lastKnownUsername != null) && (pw != null))
          {
            mFieldLink.signIn(lastKnownUsername, pw);

            // The token is cleared by ResetSession just before signIn, so a non-empty token here
            // can only come from this sign-in.
            if (!string.IsNullOrEmpty(GetAccessToken()))
            {
              success = true;
            }
            else
            {
              success = vLogin(false); // I think this recursive call is what we want - we'll pop the login dialog again allowing the user to try again.
            }
          }
          else
          {
            success = vLogin(false);
          }
        }

        return success;
      }

      ///<inheritdoc/>
      protected override bool vLogout()
      {
        // There is no "logout" API in BIM360.
        CONTRACTS.Fail("Not implemented for BIM360 yet.");
        // BIM360 Field offers no logout call; vNeedsLogoutButton returns false so that no logout
        // button is shown.
        return false;
      }

      ///<inheritdoc/>
      protected override bool vNeedsLogoutButton()
      {
        return false;
      }

      ///<inheritdoc/>
      protected override void vResetSession()
      {
        // A fresh TokenAccessInformation empties the stored token, which makes the session
        // inactive and disables the projects menu. vLogin relies on this order, calling
        // ResetSession before every sign-in.
        SetTokenAccessInformation(new TokenAccessInformation());

        mProjectList.Clear();
      }

      /// <summary>
      /// Gets the ticket.
      /// </summary>
      /// <returns>User ticket</returns>
      internal string GetTicket()
      {
        // The ticket passed to every FieldLink call is simply the current access token.
        return GetAccessToken();
      }

      internal FieldLink GetFieldLink()
      {
        return mFieldLink;
      }

      /// <summary>Loads information about the projects (NOT issues) by making an API call with the tracking system(in this case BIM360 Field).
      /// <para>
      /// This function uses the API for the IssueTrackingSystem (in this case BIM360 Field) to get the list
      /// of projects.
      /// </para>
      /// </summary>
      /// <returns>Returns a list of projects</returns>
      protected override IEnumerable<IProject> vGetProjects()
      {
        // Builds a new list on every call, one project per FieldProject returned by the server;
        // three server projects give three entries.
        List<IProject> projectList = new List<IProject>();

        var fieldProjects = mFieldLink.fieldGetProjects(GetAccessToken());
        foreach (FieldLink.FieldProject fieldProject in fieldProjects)
        {
          IProject project = B360Field.Project.Create(fieldProject, this);
          if (project != null)
          {
            projectList.Add(project);
          }
        }

        // The cache is replaced rather than cleared and refilled, so a list returned by an earlier
        // call is not changed afterwards.
        mProjectList = projectList;
        return projectList;
      }

      protected override bool vIsInternalOnly()
      {
        // I would typically default B360Field to false.
        // Although a given organization knows BMI360 access, that doesn't indicate that end users use B360 as their back end for
        // field based issue tracking.
        return false;
      }

      /// <summary>
      /// Builds the Projects menu from the current project items. It also registers
      /// CreateListOfProjects so the menu can rebuild its items later, and enables the menu only
      /// while IsSessionActive reports a session.
      /// </summary>
      protected override MenuViewModel.I vGetProjectsMenu(ValneZa.DialogViewModel.I iDialogVM)
      {
        string menuLoggingName = "BIM360FieldProjectsMenu";

        List < ExecutableItem.I > projectExecutableItemList = CreateListOfProjects();

        MenuViewModel.I menu = MenuViewModel.Create(ControlInfo.Create("Projects", "Projects", menuLoggingName), projectExecutableItemList, iDialogVM, true);

        // keep track of the original delegate
        menu.Add(CreateListOfProjects);

        // Note - this seems slightly unclear - what is a "project"??
        menu.SetIsEnabledMethod(IsSessionActive);

        return menu;
      }

      protected override List<IProject> vGetListOfProjectsFromIssueTrackingSystem()
      {
        // Returns the cached list directly, so callers see the same object that vGetProjects
        // stored.
        return mProjectList;
      }

      protected override List<ExecutableItem.I> vCreateListOfProjects()
      {
        return CreateListOfExecutableItemsFromIssueTrackingSystemProjects();
      }

      protected override bool vNeedsCreateIssueButton(Product.I iProduct)
      {
        // The create-issue button is always offered, for every product.
        return true;
      }

      protected override bool vNeedsCreateObservationButton()
      {
        // Observations are not offered, matching vCreateNewObservation, which fails its contract.
        return false;
      }

      protected override bool vIsProjectGroupLevelNeeded()
      {
        // Because no project group level is used, the three group methods below only fail their
        // contracts and return null.
        return false;
      }

      protected override void vRefreshAccessToken(TokenAccessInformation tokenInfo)
      {
        // Tokens from this sign-in are treated as non-expiring, so any refresh request fails its
        // contract.
        CONTRACTS.Fail("Trying to refresh B360 tokens that do not expire. If you are implementing OAuth2 this is where you refresh expired tokens.");
      }

      protected override string vGetScriptingName()
      {
        return SCRIPTING_NAME;
      }

      protected override List<IProjectGroup> vGetProjectGroupList()
      {
        CONTRACTS.Fail("Not expecting a group project level for BIM360Field. Are we implementing new menu?");
        return null;
      }
      protected override string vGetProjectsGroupMenuLoggingName()
      {
        CONTRACTS.Fail("Not expecting a group project level for BIMTrack. Are we implementing new menu?");
        return null;
      }

      protected override string vGetProjectsGroupMenuName()
      {
        CONTRACTS.Fail("Not expecting a group project level for BIMTrack. Are we implementing menu?");
        return null;
      }

      protected override string vGetSystemSpecificMessageToAppend()
      {
        return null;
      }
    }

    /// <summary>
    /// Factory for issue wrappers; Create always returns a new ConcreteIssue around the given
    /// FieldLink issue.
    /// </summary>
    private static class FieldIssue
    {
      public static ValneZa.Issue.I Create(IProject iCurrentProject, FieldLink.FieldIssue iIssue)
      {
        return new ConcreteIssue(iCurrentProject, iIssue);
      }

      /// <summary>
      /// Implements IRO so that a project receiving only a ValneZa.Issue.IRO can cast it back and
      /// read the server id.
      /// </summary>
      private class ConcreteIssue : ValneZa.Issue.Base, ValneZa.Issue.I, IRO
      {
        private FieldLink.FieldIssue  mIssue;
        /// <summary>
        /// Never changed after construction, so vTurnOffSectionBoxForScannerView always returns
        /// true.
        /// </summary>
        private bool mTurnOffSectionBoxForScannerView = true;

        /// <summary>
        /// Reads the server id of the wrapped issue; if no issue was wrapped it fails its contract
        /// and returns null.
        /// </summary>
        public string Id {
          get {
            string id = null;
            if (mIssue != null)
            {
              id = mIssue.id;
            }
            else
            {
              CONTRACTS.Fail("Field issue is null.");
            }

            return id;
          }
        }
        public ConcreteIssue(IProject iCurrentProject, FieldLink.FieldIssue iIssue)
          : base(iCurrentProject)
        {
          mIssue = iIssue;
        }

        ///<inheritdoc/>
        protected override bool vAddHTMLAttachment(ValneZa.Issue.Attachment.IRO iHTMLAttachment, System.IO.FileInfo iFileInfo)
        {
          // Each attachment call hands the work to the owning project and passes this issue along.
          // The project then casts it to IRO to find the id to upload against.
          return GetProject().TryUploadHTMLAttachment(iHTMLAttachment, this, iFileInfo);
        }

        ///<inheritdoc/>
        protected override bool vAddPlainTextAttachment(ValneZa.Issue.Attachment.IRO iTextAttachment, System.IO.FileInfo iFileInfo)
        {
          return GetProject().TryUploadPlainTextAttachment(iTextAttachment, this, iFileInfo);
        }

        ///<inheritdoc/>
        protected override bool vAddImageAttachment(ValneZa.Issue.Attachment.IRO iImageAttachment, System.IO.FileInfo iFileInfo)
        {
          return GetProject().TryUploadImageAttachment(iImageAttachment, this, iFileInfo);
        }

        ///<inheritdoc/>
        protected override bool vAddViewPointAttachment(ValneZa.Issue.Attachment.IRO iViewPointAttachment, System.IO.FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
        {
          return GetProject().TryUploadViewPointAttachment(iViewPointAttachment, this, iFileInfo, iCameraInfo, iAddSectionBox);
        }

        protected override bool vTurnOffSectionBoxForScannerView()
        {
          return mTurnOffSectionBoxForScannerView;
        }

        /// <summary>
        /// Returns true without any server call; the issue already exists on the server from the
        /// time vCreateNewIssue created it.
        /// </summary>
        protected override bool vCommit()
        {
          // not yet supported by BIM360 Field
          return true;
        }
      }

      /// <summary>
      /// A narrow view that exposes only the id, used by TryAddIssueAttachment and vDestroyIssue.
      /// </summary>
      public interface IRO
      {
        string Id { get; }
      }
    }

    /// <summary>
    /// Factory for project wrappers; Create always returns a new ConcreteProject tied to the given
    /// ConcreteB360Field.
    /// </summary>
    private static class Project
    {
      public static ValneZa.Issue.TrackingSystem.Project.I Create(FieldLink.FieldProject iProject, ConcreteB360Field iB360Field)
      {
        return new ConcreteProject(iProject, iB360Field);
      }

      private class ConcreteProject : ValneZa.Issue.TrackingSystem.Project.Base, ValneZa.Issue.TrackingSystem.Project.I, ValneZa.Issue.TrackingSystem.Project.IRO
      {
        private FieldLink.FieldProject    mFieldProject;
        /// <summary>
        /// The back reference used to get the current ticket and the shared FieldLink.
        /// </summary>
        private ConcreteB360Field         mB360FieldConcrete;

        public ConcreteProject(FieldLink.FieldProject iProject, ConcreteB360Field iB360Field)
        {
          mFieldProject = iProject;
          mB360FieldConcrete = iB360Field;
        }

        /// <summary>
        /// Returns null after a contract failure if no FieldProject was supplied; every FieldLink
        /// call in this class passes this value.
        /// </summary>
        public string ProjectId {
          get {
            string id = null;
            if (mFieldProject != null)
            {
              id = mFieldProject.project_id;
            }
            else
            {
              CONTRACTS.Fail("BIM 360 Field Project is null.");
            }

            return id;
          }
        }

        /// <summary>
        /// Gets the project's name.
        /// </summary>
        /// <returns>The name.</returns>
        public override string Name
        {
          get
          {
            // Unlike ProjectId, this reads mFieldProject without a null check.
            return mFieldProject.name;
          }
        }

        ///<inheritdoc/>
        protected override ValneZa.Issue.IRO vCreateNewIssue(Source.IRO issueSource)
        {
          // Creates an issue in four steps: it checks for a ticket, looks up the project's issue
          // type id (one extra server call per issue), builds the description, then calls
          // createIssue. A null result from createIssue fails the contract and returns null.
          CONTRACTS.Assert(mB360FieldConcrete != null, "B360FieldConcrete is null");
          CONTRACTS.Assert(issueSource != null, "Issue source is null");
          var fieldLink = GetFieldLink();
          CONTRACTS.Assert(fieldLink != null, "FieldLink null.");

          string ticket = mB360FieldConcrete.GetTicket();
          CONTRACTS.Assert(!string.IsNullOrEmpty(ticket), "ticket is null or empty.");

          string issueTypeId = GetIssueTypeId(ticket);
          CONTRACTS.Assert(!string.IsNullOrEmpty(issueTypeId), "Issue type id is null or empty.");

          // The C# literal "\\r\\n" is the four characters backslash, r, backslash, n, not a
          // carriage return and line feed, and the description is built with that separator.
          string description = issueSource.GetDescription("\\r\\n");

          var fieldIssue = fieldLink.createIssue(description, mB360FieldConcrete.GetTicket(), ProjectId, issueTypeId);
          if (fieldIssue == null)
          {
            CONTRACTS.Fail("Issue is null");
            return null;
          }

          ValneZa.Issue.I trackingSystemIssue = FieldIssue.Create(this, fieldIssue);
          if (trackingSystemIssue == null)
          {
            CONTRACTS.Fail("tracking system issue is null.");
            return null;
          }

          return trackingSystemIssue;
        }

        ///<inheritdoc/>
        protected override ValneZa.Issue.IRO vCreateNewObservation(Source.IRO observationSource)
        {
          // Observations are never created here; vNeedsCreateObservationButton returns false for
          // the same reason.
          CONTRACTS.Fail("Should not be creating observations in BIM360Field. This is currently an available action in Procore.");
          return null;
        }

        /**
         * Get the FieldLink*/
        private FieldLink GetFieldLink()
        {
          // Returns null after a contract failure when the project was created without its
          // ConcreteB360Field.
          if (mB360FieldConcrete == null)
          {
            CONTRACTS.Fail("B360FieldConcrete is null.");
            return null;
          }

          return mB360FieldConcrete.GetFieldLink();
        }

        /**
         * Get The first issue type - typically of "Issue" - currently available from BIM360, but this can be customized in the UI.
         * The API may not have support to query the issue types that are customized within a project, and we need an issue type
         * for a given project.
         * */
        private string GetIssueTypeId(string ticket)
        {
          // Looks up by the fixed type name "Issue" on each call, so a project whose types are
          // renamed may yield no id, which vCreateNewIssue then asserts against.
          var fieldLink = GetFieldLink();
          CONTRACTS.Assert(fieldLink != null, "FieldLink null.");
          return fieldLink.getIssueTypeId(ticket, ProjectId, "Issue"); // This can be refined later if there is a need.
        }

        /// <summary>
        /// Uploads the file as an attachment to the specified issue.
        /// </summary>
        /// <param name="attachment">Attachment to upload.</param>
        /// <param name="currentIssue">Current issue.</param>
        /// <param name="iFileInfo">File to upload.</param>
        /// <param name="iMIMEContentType">MIME content type of the file.</param>
        private bool TryAddIssueAttachment(ValneZa.Issue.Attachment.IRO attachment, ValneZa.Issue.IRO currentIssue, System.IO.FileInfo iFileInfo, string iMIMEContentType)
        {
          // Returns false without uploading when the issue is not a FieldIssue.IRO. Otherwise it
          // returns whatever TryUploadFile reports for this project, issue id and MIME type.
          bool result = false;
          var fieldLink = GetFieldLink();

          string ticket = mB360FieldConcrete.GetTicket();

          var fieldIssue = currentIssue as FieldIssue.IRO;
          if (fieldIssue != null)
          {
            result = fieldLink.TryUploadFile(ticket, ProjectId, fieldIssue.Id, attachment, iFileInfo, iMIMEContentType);
          }
          else
          {
            CONTRACTS.Fail("BIM360Field issue is null.");
          }

          return result;
        }
       
        ///<inheritdoc/>
        ///<remarks>
        /// Destroys an issue using one API call, destroyIssue().
        ///</remarks>
        protected override void vDestroyIssue(ValneZa.Issue.IRO issue)
        {
          // Needs a ticket and an issue that casts to FieldIssue.IRO; a non-matching issue fails
          // the contract and nothing is sent.
          CONTRACTS.Assert(mB360FieldConcrete != null, "B360FieldConcrete is null");

          var fieldLink = GetFieldLink();
          CONTRACTS.Assert(fieldLink != null, "FieldLink null.");
          string ticket = mB360FieldConcrete.GetTicket();
          CONTRACTS.Assert(!string.IsNullOrEmpty(ticket), "ticket is null or empty.");

          var fieldIssue = issue as FieldIssue.IRO;
          if(fieldIssue == null)
          {
            CONTRACTS.Fail("BIM360Field issue is null.");
            return;
          }

          fieldLink.destroyIssue(ticket, ProjectId, fieldIssue.Id);
        }

        ///<inheritdoc/>
        protected override bool vTryUploadHTMLAttachment(ValneZa.Issue.Attachment.IRO iHTMLAttachment, ValneZa.Issue.IRO iCurrentIssue, System.IO.FileInfo iFileInfo)
        {
          // The three upload overrides differ only in the MIME content type they pass to
          // TryAddIssueAttachment.
          return TryAddIssueAttachment(iHTMLAttachment, iCurrentIssue, iFileInfo, ContentTypes.HTML);
        }

        ///<inheritdoc/>
        protected override bool vTryUploadPlainTextAttachment(ValneZa.Issue.Attachment.IRO iTextAttachment, ValneZa.Issue.IRO iCurrentIssue, System.IO.FileInfo iFileInfo)
        {
          return TryAddIssueAttachment(iTextAttachment, iCurrentIssue, iFileInfo, ContentTypes.PlainText);
        }

        ///<inheritdoc/>
        protected override bool vTryUploadImageAttachment(ValneZa.Issue.Attachment.IRO iImageAttachment, ValneZa.Issue.IRO iCurrentIssue, System.IO.FileInfo iFileInfo)
        {
          return TryAddIssueAttachment(iImageAttachment, iCurrentIssue, iFileInfo, ContentTypes.Image);
        }

        ///<inheritdoc/>
        protected override bool vTryUploadViewPointAttachment(ValneZa.Issue.Attachment.IRO iViewPointAttachment, ValneZa.Issue.IRO iCurrentIssue, System.IO.FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
        {
          // A viewpoint is uploaded as a plain image file; the camera info and the section box
          // flag are not passed on to FieldLink.
          return vTryUploadImageAttachment(iViewPointAttachment, iCurrentIssue, iFileInfo);
        }

      }
    }
  }
}
