/*
 * Connects the host's issue-tracking framework to the Procore REST API. Initialize registers a
 * factory callback, and that callback wraps one shared ConcreteProcore in an APIBase.
 * ConcreteProcore owns one ProcoreLinkConcrete, which runs the embedded-browser OAuth login, loads
 * companies (used as project groups) right after login and loads projects for the selected
 * company. The link reads and stores tokens only through delegates that ConcreteProcore hands in.
 * A Project creates either a ProcoreIssue or an Observation. A ProcoreIssue uploads each
 * attachment to storage first and posts one coordination issue with the collected upload ids on
 * commit, while an Observation is created on the server at once and gets each attachment by PATCH.
 */
using SelriLia;
using ValneZa;
using Attachment = ValneZa.Issue.Attachment;
using TokenAccessInformation = ValneZa.Issue.TrackingSystem.TokenAccessInformation;
using RestSharp;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using RestSharp.Serialization.Json;
using System.Windows.Media.Media3D;
using RestSharp.Extensions;


namespace FieldBridge
{
    internal static partial class Procore
    {
        /// <summary>
        /// Created on the first call to CreateOrGetProcoreSingleton and reused after that, so every
        /// interface the factory builds shares one login, one token store and one ProcoreLink.
        /// </summary>
        private static ConcreteProcore mProcoreObject;
        /// <summary>
        /// Handed to the factory's Create as its last argument on every GetProcoreInterface call.
        /// </summary>
        private const bool ALWAYS_CREATE_MENU = true;
        /// <summary>
        /// Used both when registering with the factory and in vGetScriptingName, so the two names
        /// cannot drift apart.
        /// </summary>
        private const string SCRIPTING_NAME = "Procore";

        /// <summary>
        /// Registers GetProcoreInterface as a method group, so no Procore object exists until the
        /// factory first invokes the callback; this must run before the factory can offer Procore
        /// at all.
        /// </summary>
        public static void Initialize()
        {
            ValneZa.Issue.TrackingSystem.FactoryTrackingSystemInterface.RegisterTrackingSystemInterface(GetProcoreInterface);
        }

        /// <summary>
        /// Each call builds a fresh APIBase, but all of them wrap the same ConcreteProcore, so
        /// state such as the active company and the cached projects is shared between them.
        /// </summary>
        private static ValneZa.Issue.TrackingSystem.I GetProcoreInterface()
        {
            var apiBase = new ValneZa.Issue.TrackingSystem.APIBase(CreateOrGetProcoreSingleton());
            return ValneZa.Issue.TrackingSystem.FactoryTrackingSystemInterface.Create(SCRIPTING_NAME, apiBase, ALWAYS_CREATE_MENU);
        }

        /// <summary>
        /// The first caller pays for building ConcreteProcore, whose constructor also creates the
        /// link and its login browser form; later callers get that same object back.
        /// </summary>
        public static ValneZa.Issue.TrackingSystem.Imp.Base CreateOrGetProcoreSingleton()
        {
            if (mProcoreObject == null)
            {
                mProcoreObject = new ConcreteProcore();
            }
            return mProcoreObject;
        }

        /// <summary>
        /// Returns the company id when the group is a Procore company and null otherwise; a null
        /// group also fails the pattern and lands in the Fail branch. For example, right after
        /// login vFillFirstListAfterLoginSuccessful sets the active group to null, so vGetProjects
        /// gets null here and returns an empty list.
        /// </summary>
        private static long? GetIDFrom(ValneZa.Issue.TrackingSystem.ProjectGroup.I projectGroup)
        {
            long? id = null;
            if (projectGroup is Procore.Company.I company)
            {
                id = company.GetID();
            }
            else
            {
                CONTRACTS.Fail("bad cast");
            }
            return id;
        }

        /// <summary>
        /// The tracking-system implementation the factory works with. It answers the base class's
        /// v-prefixed hooks, keeps the project list from the last company query and forwards every
        /// network action to its ProcoreLink.
        /// </summary>
        private class ConcreteProcore : ValneZa.Issue.TrackingSystem.Imp.Base
        {
            public ConcreteProcore() :
                base()
            {
                // Starts empty, so vGetListOfProjectsFromIssueTrackingSystem returns an empty list
                // rather than null before any company has been chosen.
                mProjectList = new List<ValneZa.Issue.TrackingSystem.Project.I>();
                // GetAccessToken and SetTokenAccessInformation go in as delegates. The link keeps
                // no token of its own: it reads the current one through the first delegate on
                // every request, and login and refresh hand new token information back through the
                // second.
                mProcoreLink = ProcoreLink.Create(GetAccessToken, SetTokenAccessInformation);
            }

            #region Base class:
            protected override string vGetCreateIssueToolTip()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // AppendLine leaves a trailing line break in the returned tooltip text; the
                // observation tooltip below is built the same way.
                sb.AppendLine("Creates an Issue in Procore for each item selected in the table using current view settings(WYSIWYG).");
                return sb.ToString();
            }

            protected override string vGetObservationToolTip()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Creates an Observation in Procore for each item selected in the table using current view settings(WYSIWYG).");
                return sb.ToString();
            }

            protected override bool vIsInternalOnly()
            {
                return false;
            }

            /// <summary>
            /// Clearing the active group forces the user to pick a company first; until then
            /// GetIDFrom yields null and no project request is made.
            /// </summary>
            protected override void vFillFirstListAfterLoginSuccessful()
            {
                SetActiveProjectGroup(null);
            }

            protected override bool vLogin(bool isFirstAttempt)
            {
                // OAuthLogin shows the login browser as a modal dialog, so this call returns only
                // after the dialog closes. By then Browser_Navigated may already have exchanged
                // the code and stored a token.
                mProcoreLink.OAuthLogin();
                // Success means only that a non-blank access token can be read back through the
                // token delegate; its expiry is not checked.
                return mProcoreLink.IsSessionActive();
            }

            protected override bool vLogout()
            {
                CONTRACTS.Fail("Not implemented for Procore yet.");

                return false;
            }

            protected override bool vNeedsLogoutButton()
            {
                return false;
            }


            /// <summary>
            /// Hands out the link through its read-only interface; ConcreteProject reaches the link
            /// this way to create issues and observations.
            /// </summary>
            internal ProcoreLink.IRO GetProcoreLink()
            {
                return mProcoreLink;
            }

            /// <summary>
            /// Builds the Projects menu from the project items that exist now. Whether the menu is
            /// enabled is decided by IsProjectMenuEnabled rather than fixed here.
            /// </summary>
            protected override MenuViewModel.I vGetProjectsMenu(DialogViewModel.I iDialogVM)
            {
                string loggingName = "ProcoreProjectsMenu";
                var executableItems = CreateListOfProjects();
                var procProjectsMenu = MenuViewModel.Create(ControlInfo.Create("Projects", "Projects", loggingName, null), executableItems, iDialogVM);
                procProjectsMenu.Add(CreateListOfProjects);
                procProjectsMenu.SetIsEnabledMethod(IsProjectMenuEnabled);
                return procProjectsMenu;
            }

            protected override List<ValneZa.Issue.TrackingSystem.Project.I> vGetListOfProjectsFromIssueTrackingSystem()
            {
                // Returns the cache filled by the last vGetProjects call that had an active
                // company, not a fresh server query. It hands back the same list object, not a
                // copy.
                return mProjectList;
            }

            protected override List<ExecutableItem.I> vCreateListOfProjects()
            {
                return CreateListOfExecutableItemsFromIssueTrackingSystemProjects();
            }

            /// <summary>
            /// Queries the server on every call for the active company's projects and wraps each
            /// one in a Procore project. The cache in mProjectList is replaced only when a company
            /// is active; with no company the old cache stays and an empty list is returned.
            /// </summary>
            protected override IEnumerable<ValneZa.Issue.TrackingSystem.Project.I> vGetProjects()
            {
                var retList = new List<ValneZa.Issue.TrackingSystem.Project.I>();
                var currentProjectGroupId = GetIDFrom(GetActiveProjectGroup());
                if (currentProjectGroupId.HasValue)
                {
                    // GetListOfProjectsFromLink refills the link's own shared list, so its items
                    // are copied into retList here before any later query clears that list.
                    foreach (var procProject in mProcoreLink.GetListOfProjectsFromLink(currentProjectGroupId.Value))
                    {
                        if (Procore.Project.Create(procProject, this) is ValneZa.Issue.TrackingSystem.Project.I project)
                        {
                            retList.Add(project);
                        }
                    }
                    mProjectList = retList;
                }
                return retList;
            }
            protected override bool vIsProjectGroupLevelNeeded()
            {
                // True means a project-group level is used; here the groups are the Procore
                // companies returned by vGetProjectGroupList.
                return true;
            }

            /// <summary>
            /// Makes no request of its own: it wraps the company list that FillCompanyList loaded
            /// right after login. The list is therefore empty until a login has succeeded, and it
            /// holds only companies marked active.
            /// </summary>
            protected override List<ValneZa.Issue.TrackingSystem.ProjectGroup.I> vGetProjectGroupList()
            {
                var retList = new List<ValneZa.Issue.TrackingSystem.ProjectGroup.I>();
                var companyList = mProcoreLink.GetListOfCompaniesFromLink();
                if (companyList != null)
                {
                    foreach (var company in companyList)
                    {
                        if (Company.Create(company, this) is ValneZa.Issue.TrackingSystem.ProjectGroup.I procoreCompany)
                        {
                            retList.Add(procoreCompany);
                        }
                    }
                }
                return retList;
            }

            protected override bool vNeedsCreateIssueButton(Product.I iProduct)
            {
                return true;
            }

            protected override bool vNeedsCreateObservationButton()
            {
                return true;
            }

            protected override void vRefreshAccessToken(TokenAccessInformation tokenInfo)
            {
                // Posts the refresh token. On a non-OK answer the link opens the browser login
                // again; on success the new token information goes back through the setter
                // delegate.
                mProcoreLink.RefreshAccessToken(tokenInfo);
            }

            protected override string vGetScriptingName()
            {
                return Procore.SCRIPTING_NAME;
            }

            protected override string vGetProjectsGroupMenuLoggingName()
            {
                return "ProcoreCompaniesMenu";
            }

            protected override string vGetProjectsGroupMenuName()
            {
                return "Companies";
            }

            protected override string vGetSystemSpecificMessageToAppend()
            {
                // Null until some coordination issue is posted without a host file id. From then
                // on it holds the same warning for the rest of the link's life, since nothing here
                // clears it.
                return mProcoreLink.GetInvalidHostFileIdWarning();
            }
            #endregion

            #region Members
            /// <summary>
            /// Projects from the last vGetProjects call that had an active company.
            /// </summary>
            List<ValneZa.Issue.TrackingSystem.Project.I> mProjectList;
            /// <summary>
            /// Created once in the constructor; every server call of this system goes through it.
            /// </summary>
            ProcoreLink.I mProcoreLink;
            #endregion
        }
        private static partial class Company
        {
            /// <summary>
            /// Wraps a company from the login-time company list; the wrapper reads the company's
            /// fields live rather than copying them.
            /// </summary>
            public static Procore.Company.I Create(ProcoreLink.ProcoreCompany company, ConcreteProcore concreteProcore)
            {
                return new Concrete(company, concreteProcore);
            }

            /// <summary>
            /// Adapts a ProcoreCompany to the framework's project-group interfaces; Name and GetID
            /// read straight from the wrapped company object.
            /// </summary>
            private class Concrete : ValneZa.Issue.TrackingSystem.ProjectGroup.I
                        , ValneZa.Issue.TrackingSystem.ProjectGroup.IRO
                        , Procore.Company.I
                        , Procore.Company.IRO
            {
                public Concrete(ProcoreLink.ProcoreCompany company, ConcreteProcore concreteProcore)
                {
                    mCompany = company;
                    mConcreteProcore = concreteProcore;
                }
                public string Name
                {
                    get
                    {
                        return mCompany.name;
                    }
                }

                /// <summary>
                /// Read by GetIDFrom to pick the company whose projects vGetProjects requests.
                /// </summary>
                public long GetID()
                {
                    return mCompany.id;
                }
                ProcoreLink.ProcoreCompany mCompany;
                Procore.ConcreteProcore mConcreteProcore;
                
            }

            public interface I : Procore.Company.IRO
            {
                long GetID();
            }
        }

        public static partial class ProcoreIssue
        {
            /// <summary>
            /// Creates only a local issue object; nothing reaches the server until attachments are
            /// added and vCommit runs.
            /// </summary>
            public static ValneZa.Issue.IRO Create(ValneZa.Issue.TrackingSystem.Project.I iCurrentProject, ProcoreLink.IRO iLink, string title, string issueDescription, string hostDocumentFileName, string hostDocumentFileUUID, Product.I iProduct)
            {
                return new Concrete(iCurrentProject, iLink, title, issueDescription, hostDocumentFileName, hostDocumentFileUUID, iProduct);
            }
            /// <summary>
            /// A coordination issue that gathers state before it is posted. Each added attachment
            /// is uploaded at once and its upload uuid recorded, and the first viewpoint also
            /// supplies a section box. vCommit then posts the title, description, uuids and
            /// viewpoints in one request.
            /// </summary>
            private class Concrete : ValneZa.Issue.Base
                , Procore.ProcoreIssue.I
                , Procore.ProcoreIssue.IRO
            {
                #region Constructor
                public Concrete(ValneZa.Issue.TrackingSystem.Project.I iCurrentProject, ProcoreLink.IRO iLink, string iTitle, string issueDescription, string hostDocumentFileName, string hostDocumentFileUUID, Product.I iProduct)
                    : base(iCurrentProject)
                {
                    mTitle = iTitle;
                    mDescription = issueDescription;
                    mProcoreLink = iLink;
                    mHostDocumentFileName = hostDocumentFileName;
                    mHostDocumentFileUUID = hostDocumentFileUUID;
                    mProduct = iProduct;
                }
                #endregion
                #region Base class:
                /// <summary>
                /// HTML, image and plain-text attachments all take the same two-step upload and
                /// differ only in the content type passed. Their uuids go into
                /// mListOfUUIDsToUploadAsAttachments for vCommit.
                /// </summary>
                protected override bool vAddHTMLAttachment(Attachment.IRO iHTMLAttachment, FileInfo iFileInfo)
                {
                    return TryUploadingGenericAttachmentToAWS(iHTMLAttachment, iFileInfo, Attachment.ContentTypes.HTML);
                }

                protected override bool vAddImageAttachment(Attachment.IRO iImageAttachment, FileInfo iFileInfo)
                {
                    return TryUploadingGenericAttachmentToAWS(iImageAttachment, iFileInfo, Attachment.ContentTypes.Image);
                }

                protected override bool vAddPlainTextAttachment(Attachment.IRO iTextAttachment, FileInfo iFileInfo)
                {
                    return TryUploadingGenericAttachmentToAWS(iTextAttachment, iFileInfo, Attachment.ContentTypes.PlainText);
                }

                /// <summary>
                /// Scanner views are uploaded as the issue's viewpoint snapshot, keeping the camera
                /// info for the viewpoint data. Any other view goes up as a plain image attachment.
                /// A non-ViewPoint attachment is reported and gives false.
                /// </summary>
                protected override bool vAddViewPointAttachment(Attachment.IRO iViewPointAttachment, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
                {
                    bool success = false;
                    if (iViewPointAttachment is Attachment.ViewPoint attachmentViewPoint)
                    {
                        // Get OOBB if you don't have it yet.
                        if (mOrientedBox == null)
                        {
                            // Only the first viewpoint that yields a non-null box sets this field,
                            // and later viewpoints don't replace it; vCommit sends this box as the
                            // section data.
                            mOrientedBox = attachmentViewPoint.GetSectionBox();
                        }
                        if (attachmentViewPoint.IsScannerView() == true)
                        {
                            success = TryUploadingViewPointAttachmentToAWS(iViewPointAttachment, iFileInfo, Attachment.ContentTypes.Image, iCameraInfo);
                        }
                        else
                        {
                            success = TryUploadingGenericAttachmentToAWS(iViewPointAttachment, iFileInfo, Attachment.ContentTypes.Image);
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Attachment must be view Point at this point.");
                    }

                    return success;
                }

                protected override bool vTurnOffSectionBoxForScannerView()
                {
                    // The field starts true and nothing in this class changes it.
                    return mTurnOffSectionBoxForScannerView;
                }

                /// <summary>
                /// Posts everything gathered so far as one coordination issue. The result is false
                /// when there is no link or the project is not a Procore project; otherwise it is
                /// true only on a 201 answer. Attachments added after this call are not part of the
                /// posted issue.
                /// </summary>
                protected override bool vCommit()
                {
                    bool isCoordinationIssueCreated = false;
                    if (mProcoreLink != null)
                    {
                        if (GetProject() is Procore.Project.IRO currentProcoreProject)
                        {
                            // GetProject is cast to reach the Procore project id, which the
                            // request and the file lookup need.
                            isCoordinationIssueCreated = mProcoreLink.CreateCoordinationIssue(currentProcoreProject.Id, this, mDescription, mTitle, mListOfUUIDsToUploadAsAttachments,
                                mImageUUIDsAndCameraInfoToUploadViewpoints, mHostDocumentFileName, mHostDocumentFileUUID, mOrientedBox);
                        }
                    }

                    return isCoordinationIssueCreated;
                }
                #endregion
                #region Private Members
                string mDescription;
                string mTitle;
                ProcoreLink.IRO mProcoreLink;
                private string mHostDocumentFileName;
                private string mHostDocumentFileUUID;
                /// <summary>
                /// Section box of the first viewpoint that had one; null means no section data is
                /// sent.
                /// </summary>
                private OrientedBoundingBox mOrientedBox;
                /// <summary>
                /// Handed to the link on commit through GetProduct, where it is used to turn camera
                /// info into camera and section data.
                /// </summary>
                private Product.I mProduct;
                private bool mTurnOffSectionBoxForScannerView = true;

                /// <summary>
                /// Upload uuids of generic attachments, in upload order; sent as
                /// attachment_upload_uuids.
                /// </summary>
                private IList<string> mListOfUUIDsToUploadAsAttachments = new List<string>();
                /// <summary>
                /// Viewpoint snapshots keyed by upload uuid; each entry becomes one viewpoint with
                /// that uuid as its snapshot.
                /// </summary>
                private Dictionary<string, View3DInfo.I> mImageUUIDsAndCameraInfoToUploadViewpoints = new Dictionary<string, View3DInfo.I>();
                #endregion

                /// <summary>
                /// The link first asks Procore for an upload slot for the project and then posts
                /// the file to the returned storage form. Only when both steps succeed is the
                /// returned uuid recorded, so a failed upload leaves no trace in the commit.
                /// </summary>
                private bool TryUploadingGenericAttachmentToAWS(Attachment.IRO iAttachment, FileInfo iFileInfo, string contentType)
                {
                    bool success = false;
                    if (mProcoreLink != null)
                    {
                        if (GetProject() is Project.IRO concreteProject)
                        {
                            long projectId = concreteProject.Id;
                            string uuidFromUpload;
                            success = mProcoreLink.TryUploadGenericAttachmentToAWSForCoordinationIssues(projectId, this, iAttachment, iFileInfo, contentType, out uuidFromUpload);
                            if (success == true)
                            {
                                mListOfUUIDsToUploadAsAttachments.Add(uuidFromUpload);
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("Project cast failed.");
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Need to implement");
                    }

                    return success;
                }
                /// <summary>
                /// Same two-step upload as the generic method, but the uuid is stored together with
                /// the camera info. Dictionary.Add throws if the same uuid arrives twice, and a
                /// second distinct viewpoint trips the one-viewpoint assertion.
                /// </summary>
                private bool TryUploadingViewPointAttachmentToAWS(Attachment.IRO iAttachment, FileInfo iFileInfo, string contentType, View3DInfo.I iCameraInfo)
                {
                    bool success = false;
                    if (mProcoreLink != null)
                    {
                        if (GetProject() is Project.IRO concreteProject)
                        {
                            long projectId = concreteProject.Id;
                            string uuidFromUpload;
                            success = mProcoreLink.TryUploadViewpointAttachmentToAWSForCoordinationIssues(projectId, this, iAttachment, iFileInfo, contentType, out uuidFromUpload);
                            if (success == true)
                            {
                                mImageUUIDsAndCameraInfoToUploadViewpoints.Add(uuidFromUpload, iCameraInfo);
                                CONTRACTS.Assert(mImageUUIDsAndCameraInfoToUploadViewpoints.Count <= 1, "Can only have one viewpoint currently.");
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("Project cast failed.");
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Need to implement");
                    }

                    return success;
                }
                /// <summary>
                /// Read by the link when it builds the viewpoint camera and section data.
                /// </summary>
                public Product.I GetProduct()
                {
                    return mProduct;
                }
            }
            public interface IRO
            {
                Product.I GetProduct();
            }
        }
        public static partial class ProcoreLink
        {
            /// <summary>
            /// The two delegates are the link's only route to token storage; ConcreteProcore's
            /// constructor supplies them.
            /// </summary>
            internal static ProcoreLink.I Create(Func<string> iGetAccessTokenFunction, Action<TokenAccessInformation> iSetAccessTokenInformation)
            {
                return new ProcoreLinkConcrete(iGetAccessTokenFunction, iSetAccessTokenInformation);
            }

            #region Public Classes
            /// <summary>
            /// A single Procore (converted from json returned by API).
            /// </summary>
            public class ProcoreProject
            {
                /// <summary>
                /// int, unique ID of project.
                /// </summary>
                public long id { get; set; }

                /// <summary>
                /// string, name of project.
                /// </summary>
                public string name { get; set; } = "";
            }

            /// <summary>
            /// A single Procore company (converted from json returned by API).
            /// </summary>
            public class ProcoreCompany
            {
                /// <summary>
                /// int, unique ID of company.
                /// </summary>
                public long id { get; set; }

                /// <summary>
                /// string, name of company.
                /// </summary>
                public string name { get; set; } = "";

                /// <summary>
                /// bool, if company is active.
                /// </summary>
                public bool is_active { get; set; }
            }

            /// <summary>
            /// A single Procore observation (converted from json returned by API).
            /// </summary>
            public class ProcoreObservation
            {
                /// <summary>
                /// long, unique ID of observation.
                /// </summary>
                public long id { get; set; }

                /// <summary>
                /// Timestamp of observation creation.
                /// </summary>
                public string created_at { get; set; } = "";

                /// <summary>
                /// Defaults to the local time at which the object is constructed, independent of
                /// created_at.
                /// </summary>
                public DateTime created_at_datetime { get; set; } = DateTime.Now;

                /// <summary>
                /// string, the observation title.
                /// </summary>
                public string name { get; set; } = "";

                /// <summary>
                /// string, the description of the observation.
                /// </summary>
                public string description { get; set; } = "";

                /// <summary>
                /// string, the status of the observation (closed or open).
                /// </summary>
                public string status { get; set; } = "closed";

            }

            /// <summary>
            /// A single Procore coordination issue.
            /// </summary>
            public class ProcoreCoordinationIssue
            {
                /// <summary>
                /// Server id of the coordination issue.
                /// </summary>
                public long id { get; set; }

                /// <summary>
                /// string, Title of the coordination issue.
                /// </summary>
                public string title { get; set; } = "";
            }
            #endregion
            /// <summary>
            /// Does all HTTP work for Procore. It holds the login browser and a ProcoreSettings
            /// object with the loaded companies, projects and observation types. Its fetch methods
            /// clear and refill those lists in place, so lists handed out earlier change along with
            /// them.
            /// </summary>
            private class ProcoreLinkConcrete : ProcoreLink.I, ProcoreLink.IRO
            {
                #region Procore Settings and URL constants
                private static string mSandBoxBaseUrl = "https://sandbox.procore.com";
                private static string mSandBoxClientID = "YOUR_SANDBOX_CLIENT_ID";
                private static string mSandBoxClientSecret = "YOUR_SANDBOX_CLIENT_SECRET";

                /// <summary>
                /// Read once when the class is first used. An environment variable overrides the
                /// production API host when it is set, and every request in this class builds on
                /// this base.
                /// </summary>
                private static string mBaseURL = Environment.GetEnvironmentVariable("VERITY_PROCORE_URL") ?? "https://api.procore.com";
                private static string mClientID = "YOUR_CLIENT_ID";
                /// <summary>
                /// Sent both in the authorize request and in each token request, because OAuth
                /// requires the same redirect URI in both. Browser_Navigated picks the code out of
                /// the query of the page the login lands on.
                /// </summary>
                private static string mRedirectURL = "http://localhost";
                private static string mClientSecret = "YOUR_CLIENT_SECRET";
                #endregion
                #region Members
                /// <summary>
                /// One login form serves the link's whole lifetime; its Navigated handler is
                /// attached in the constructor and reused for every login.
                /// </summary>
                private WebBrowserLogin mBrowser;
                private Panel mProgressPanel;
                private const int NUM_REST_TRIES_PER_REQUEST = 3;
                /// <summary>
                /// Set once by CreateCoordinationIssue when no host file id is available, then
                /// returned by GetInvalidHostFileIdWarning.
                /// </summary>
                private string mInvalidHostFileIdWarning;
                /// <summary>
                /// Shared mutable state for companies, projects and observation types; it is
                /// assigned only in the constructor and never replaced.
                /// </summary>
                private ProcoreSettings mProcoreSettings;
                /// <summary>
                /// Returns the current access token. It is called again on every request, so a
                /// refreshed token is picked up.
                /// </summary>
                private Func<string> mGetAccessTokenFunction;
                /// <summary>
                /// Receives token information after a code exchange or a refresh; it is called even
                /// when the response lacked an access token.
                /// </summary>
                private Action<TokenAccessInformation> mSetAccessTokenInformation;
                #endregion
                #region Procore Objects
                /// <summary>
                /// A collection of data related to the current session
                /// Observation types (or error types), observations, projectID, etc.
                /// </summary>
                public class ProcoreSettings
                {
                    /// <summary>
                    /// double, id of current company stored in db.
                    /// </summary>
                    public double current_company_id { get; set; }

                    /// <summary>
                    /// List of ProcoreCompany made out of company
                    /// json that we get back from API call.
                    /// </summary>
                    public List<ProcoreCompany> companies { get; set; } = new List<ProcoreCompany>();

                    /// <summary>
                    /// List of Procore Projects converted from json
                    /// the we get back from API call.
                    /// </summary>
                    public List<ProcoreProject> projects { get; set; } = new List<ProcoreProject>();

                    /// <summary>
                    /// List of ProcoreObservationtypes converted from json
                    /// that we get back from API call.
                    /// </summary>
                    public List<ProcoreObservationType> observation_types { get; set; } = new List<ProcoreObservationType>();

                    /// <summary>
                    /// List of ProcoreObservation converted from json
                    /// that we get back from API call.
                    /// </summary>
                    public List<ProcoreObservation> observations { get; set; } = new List<ProcoreObservation>();

                    /// <summary>
                    /// int, id of the current observation type.
                    /// </summary>
                    public int? current_observation_type_id { get; set; }
                }

                /// <summary>
                /// A Procore observation type, not sure what this is exactly.
                /// </summary>
                public class ProcoreObservationType
                {
                    /// <summary>
                    /// Server id of the type; the '(Show All)' entry that
                    /// procoreGetObservationTypes inserts uses -1.
                    /// </summary>
                    public int id { get; set; }

                    /// <summary>
                    /// Matched exactly against 'Non-Conformance' by SetCurrentObservationTypeId.
                    /// </summary>
                    public string name { get; set; } = "";
                }

                /// <summary>
                /// Creation of an observation requires a body formatted as follows.
                /// </summary>
                private class CreateObservationBody
                {
                    /// <summary>
                    /// Serialized as the JSON body of the observation create request, with the
                    /// observation nested under its field name.
                    /// </summary>
                    public long project_id { get; set; }
                    public ObservationSubItem observation;
                }

                /// <summary>
                /// Observations that you create against a project require a name
                /// and a type id.
                /// </summary>
                public class ObservationSubItem
                {
                    public string name { get; set; }

                    public string description { get; set; }

                    /// <summary>
                    /// The description is optional; the PATCH in ProcoreUploadFileToObservation
                    /// passes null for it.
                    /// </summary>
                    public ObservationSubItem(string iTitle, long iTypeID, string iDescription = null)
                    {
                        name = iTitle;
                        description = iDescription;
                        type_id = iTypeID;
                    }
                    /// <summary>
                    /// Observation type id, taken from GetIssueTypeId.
                    /// </summary>
                    public long type_id { get; set; }
                }
                /// <summary>
                /// Creation of a coordination issue observation against a project requires
                /// this formatted body.
                /// </summary>
                private class CreateCoordinationIssueBody
                {
                    /// <summary>
                    /// Top-level body for posting a coordination issue that references a
                    /// coordination issue file.
                    /// </summary>
                    public long project_id { get; set; }
                    public CoordinationIssueSubItem coordination_issue;
                }

                /// <summary>
                /// When you don't need a fileID and we create a File ID on the spot.
                /// </summary>
                private class CreateCoordinationIssueBodyWithOutFileId
                {
                    /// <summary>
                    /// Used when no file id could be found or created. Its sub item has no file id
                    /// property, so the JSON carries none.
                    /// </summary>
                    public long project_id { get; set; }
                    public CoordinationIssueSubItemWithOutFileId coordination_issue;
                }
                /// <summary>
                /// The viewpoint of the camera used to create this coordination issue.
                /// </summary>
                public class Viewpoint
                {
                    /// <summary>
                    /// string, camera data of the viewpoint serialized as json.
                    /// </summary>
                    public string camera_data { get; set; }

                    /// <summary>
                    /// string, the image snapshot to tie to this viewpoint.
                    /// </summary>
                    public string snapshot_upload_uuid { get; set; } = string.Empty;

                    /// <summary>
                    /// Filled from GetRedlineData, which gives an empty redline collection.
                    /// </summary>
                    public string redlines_data { get; set; }

                    /// <summary>
                    /// Clipping planes built from the issue's section box, or null when there was
                    /// no box.
                    /// </summary>
                    public string sections_data { get; set; }
                }
                /// <summary>
                /// A procore coordination issue body.
                /// </summary>
                public class CoordinationIssueSubItem
                {
                    public string title { get; set; }

                    public string description { get; set; }

                    /// <summary>
                    /// Id of the host document's coordination issue file, from
                    /// GetCoordinationIssueFileId.
                    /// </summary>
                    public int coordination_issue_file_id { get; set; }


                    /// <summary>
                    /// Upload uuids of the non-viewpoint attachments.
                    /// </summary>
                    public string[] attachment_upload_uuids { get; set; }

                    public IList<Viewpoint> viewpoints { get; set; }

                    /// <summary>
                    /// Builds one Viewpoint per dictionary entry. The key becomes the snapshot
                    /// uuid, and the camera, redline and section strings come from a
                    /// ProcoreViewpoint made from the entry's camera info. The same box and product
                    /// serve every entry, so each viewpoint carries identical section data.
                    /// </summary>
                    public CoordinationIssueSubItem(string iTitle, string iDescription, int iCoordinationIssueFileId, string[] attachmentUUIDs, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, OrientedBoundingBox iOrientedBox, Product.I iProduct)
                    {
                        title = iTitle;
                        description = iDescription;
                        coordination_issue_file_id = iCoordinationIssueFileId;
                        attachment_upload_uuids = attachmentUUIDs;

                        // Add viewpoints:
                        viewpoints = new List<Viewpoint>();
                        foreach (var imageUUIDCameraInfo in iListOfImageUUIDsAndCameraInfoToUploadViewpoints)
                        {
                            // Create camera data using product:
                            var procoreViewpoint = Procore.ProcoreLink.ProcoreViewpoint.Create(imageUUIDCameraInfo.Value, iProduct);
                            Viewpoint vp = new Viewpoint();
                            vp.camera_data = procoreViewpoint.GetCameraData(iProduct);
                            vp.redlines_data = procoreViewpoint.GetRedlineData();
                            vp.snapshot_upload_uuid = imageUUIDCameraInfo.Key;
                            vp.sections_data = procoreViewpoint.GetSectionData(iOrientedBox, iProduct);
                            viewpoints.Add(vp);
                        }
                    }
                }

                /// <summary>
                /// Same shape as CoordinationIssueSubItem minus coordination_issue_file_id; the two
                /// constructors build viewpoints the same way and need to be changed together.
                /// </summary>
                public class CoordinationIssueSubItemWithOutFileId
                {
                    public string title { get; set; }

                    public string description { get; set; }


                    public string[] attachment_upload_uuids { get; set; }

                    public IList<Viewpoint> viewpoints { get; set; }

                    public CoordinationIssueSubItemWithOutFileId(string iTitle, string iDescription, string[] attachmentUUIDs, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, OrientedBoundingBox iOrientedBox, Product.I iProduct)
                    {
                        title = iTitle;
                        description = iDescription;
                        attachment_upload_uuids = attachmentUUIDs;

                        // Add viewpoints:
                        viewpoints = new List<Viewpoint>();
                        foreach (var imageUUIDCameraInfo in iListOfImageUUIDsAndCameraInfoToUploadViewpoints)
                        {
                            // Create camera data using product:
                            var procoreViewpoint = Procore.ProcoreLink.ProcoreViewpoint.Create(imageUUIDCameraInfo.Value, iProduct);
                            Viewpoint vp = new Viewpoint();
                            vp.camera_data = procoreViewpoint.GetCameraData(iProduct);
                            vp.redlines_data = procoreViewpoint.GetRedlineData();
                            vp.snapshot_upload_uuid = imageUUIDCameraInfo.Key;
                            vp.sections_data = procoreViewpoint.GetSectionData(iOrientedBox, iProduct);
                            viewpoints.Add(vp);
                        }
                    }
                }
                /// <summary>
                /// Host document name and uuid, sent when creating the document's coordination
                /// issue file.
                /// </summary>
                private class CoordinationIssueFile
                {
                    public string name { get; set; } = string.Empty;

                    public string uuid { get; set; } = string.Empty;
                }
                private class CoordinationIssueFileBody
                {
                    public long project_id { get; set; }
                    public CoordinationIssueFile coordination_issue_file;
                }
                /// <summary>
                /// Only id is read from file responses, both from lookups and from creations.
                /// </summary>
                private class CoordinationIssueFileCreated
                {
                    public int id { get; set; }
                }

                /// <summary>
                /// contains upload access information
                /// </summary>
                public class UploadObject
                {
                    /// <summary>
                    /// What we use for viewpoint attachments.
                    /// </summary>
                    public string uuid
                    {
                        get;
                        set;
                    }
                    /// <summary>
                    /// Target of the storage form POST in TryUploadToAWS.
                    /// </summary>
                    public string url
                    {
                        get;
                        set;
                    }
                    /// <summary>
                    /// Starts as an empty object before deserialization fills it.
                    /// </summary>
                    public UploadObjectFields fields
                    {
                        get;
                        set;
                    } = new UploadObjectFields();
                }
                /// <summary>
                /// Field values that TryUploadToAWS posts back unchanged along with the file; the
                /// property names must match the keys of the upload response for the deserializer
                /// to fill them.
                /// </summary>
                public class UploadObjectFields
                {
                    public string key
                    {
                        get;
                        set;
                    }
                    public string ContentType
                    {
                        get;
                        set;
                    }
                    public string ContentDisposition
                    {
                        get;
                        set;
                    }
                    public string policy
                    {
                        get;
                        set;
                    }
                    public string XAmzCredential
                    {
                        get;
                        set;
                    }
                    public string XAmzAlgorithm
                    {
                        get;
                        set;
                    }
                    public string XAmzDate
                    {
                        get;
                        set;
                    }
                    public string XAmzSignature
                    {
                        get;
                        set;
                    }
                }
                #endregion

                /// <summary>
                /// The Navigated handler is attached here, before any login, so the redirect that
                /// carries the authorization code reaches Browser_Navigated.
                /// </summary>
                public ProcoreLinkConcrete(Func<string> iGetAccessToken, Action<TokenAccessInformation> iSetAccessTokenInformation)
                {
                    mProcoreSettings = new ProcoreSettings();
                    
                    mBrowser = new WebBrowserLogin();
                    mBrowser.Browser.Navigated += new WebBrowserNavigatedEventHandler(Browser_Navigated);
                    mGetAccessTokenFunction = iGetAccessToken;
                    mSetAccessTokenInformation = iSetAccessTokenInformation;
                }
                /// <summary>
                /// Returns bool indicating whether login was successful
                /// </summary>
                /// <returns>True if login is successful</returns>
                public bool IsSessionActive()
                {
                    bool sessionActive = false;
                    // Any non-blank token counts as active, whether it has expired or not.
                    if (!String.IsNullOrWhiteSpace(mGetAccessTokenFunction()))
                        sessionActive = true;
                    return sessionActive;
                }

                /// <summary>
                /// OAuthLogin gets a url and calls GotoURL to browse the link result
                /// </summary>
                /// <returns></returns>
                public void OAuthLogin()
                {
                    // Shows the login form modally; the code exchange and company loading happen
                    // inside Browser_Navigated while the form is open.
                    gotoProcoreLogin();
                }

                /// <summary>
                /// Requests the company's projects on each call and returns
                /// mProcoreSettings.projects itself, not a copy. The next FillProjects therefore
                /// empties and refills the very list a caller holds.
                /// </summary>
                public List<ProcoreProject> GetListOfProjectsFromLink(long iProjectGroupID)
                {
                    this.FillProjects(iProjectGroupID);
                    return mProcoreSettings.projects;
                }

                /// <summary>
                /// Get projects from procore
                /// </summary>
                /// <param name="companyID">id of the company</param>
                /// <returns>List of projects converted from json returned from server</returns>
                public List<ProcoreProject> GetProjectsForCompany(double companyID)
                {
                    // Unlike FillProjects, this builds and returns its own list and leaves
                    // mProcoreSettings untouched; a non-OK answer or a parse error gives an empty
                    // list.
                    var returnList = new List<ProcoreProject>();
                    // RestSharp timeouts are in milliseconds, so 10000 allows ten seconds per
                    // attempt, and MakeRestRequest may make up to three attempts.
                    long timeoutDuration = 10000;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Timeout = (int)timeoutDuration;
                    request.Resource = "vapid/projects";
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.AddParameter("company_id", companyID);
                    var response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var apiReturnObject = deserializer.Deserialize<List<ProcoreProject>>(response);
                            if (apiReturnObject != null)
                            {
                                foreach (var item in apiReturnObject)
                                {
                                    returnList.Add(item);
                                }
                            }
                        }
                        catch { }
                    }
                    return returnList;
                }

                /// <summary>
                /// Lazily picks one observation type per link. The first call fetches the types for
                /// the given project and selects 'Non-Conformance'; later calls return that cached
                /// id even for other projects. If no such type exists the value stays null, and
                /// later calls fetch again.
                /// </summary>
                public long? GetIssueTypeId(long iProjectId)
                {
                    if (mProcoreSettings.current_observation_type_id == null)
                    {
                        procoreGetObservationTypes(iProjectId);
                        SetCurrentObservationTypeId();
                    }

                    CONTRACTS.Assert(mProcoreSettings.current_observation_type_id != null, "Need to have a valid observation type.");
                    return mProcoreSettings.current_observation_type_id;
                }

                /// <summary>
                /// issueTypeId must hold a value, since the body reads issueTypeId.Value.
                /// </summary>
                public ProcoreObservation CreateObservation(string iTitle, string iDescription, ProcoreProject iProcoreProject, long? issueTypeId)
                {
                    return ProcoreCreateObservation(iTitle, iDescription, iProcoreProject, issueTypeId);
                }
                /// <summary>
                /// Sends the file with a PATCH to the existing observation through
                /// ProcoreUploadFileToObservation.
                /// </summary>
                public bool TryUploadAttachmentToObservation(long projectId, Observation.IRO procoreObservation, Attachment.IRO attachment, FileInfo iFileInfo)
                {
                    return ProcoreUploadFileToObservation(projectId, procoreObservation, attachment, iFileInfo);
                }

                #region Private Methods

                /// <summary>
                /// Variant used after token requests: any status other than 200 reopens the browser
                /// login.
                /// </summary>
                private void HandleResponseStatusCode(HttpStatusCode status)
                {
                    if (status != HttpStatusCode.OK)
                    {
                        startWebAuth();
                    }
                }

                /// <summary>
                /// General check after REST calls. A timeout shows a message and reopens login. A
                /// status other than 200 and 201 shows its code and description, except 401, which
                /// clears companies and projects and reopens login. The caller still inspects the
                /// status itself afterwards.
                /// </summary>
                private void handleResponseStatusCode(IRestResponse response)
                {
                    if (response.ResponseStatus == ResponseStatus.TimedOut)
                    {
                        MessageBox.Show("This operation timed out ... \nProcore's servers are not responding.");
                        startWebAuth();
                    }
                    else
                    {
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                        {
                            if (response.StatusCode != HttpStatusCode.Unauthorized)
                                MessageBox.Show("This operation returned error " + (int)(response.StatusCode) + " "
                                    + response.StatusDescription, "\nSorry there's been a problem with Procore's servers");
                            else
                            {
                                clearCompanies();
                                startWebAuth();
                            }
                        }
                    }
                }

                /// <summary>
                /// Also resets current_company_id to 0 and clears the projects, since projects
                /// belong to a company.
                /// </summary>
                private void clearCompanies()
                {
                    mProcoreSettings.companies.Clear();
                    mProcoreSettings.current_company_id = 0;
                    clearProjects();
                }

                private void clearProjects()
                {
                    mProcoreSettings.projects.Clear();
                }
                
                /// <summary>
                /// Called when previous oauth call has failed. Gives user chance to
                /// log back in.
                /// </summary>
                private void startWebAuth()
                {
                    // show progress panel while we wait for user input
                    if (mProgressPanel != null)
                    {
                        mProgressPanel.Visible = true;
                        mProgressPanel.Dock = DockStyle.Fill;
                    }
                    mBrowser.Dock = DockStyle.Fill;

                    // Otherwise an exception is thrown by the WebBrowser component
                    // since the login Url might not be left back to the calling process.
                    mBrowser.Browser.ScriptErrorsSuppressed = true;

                    // Clearing the authentication cache of the loaded page makes the login ask for
                    // credentials again instead of reusing the old session.
                    if (mBrowser.Browser.Document != null)
                    {
                        mBrowser.Browser.Document.ExecCommand("ClearAuthenticationCache", false, null);
                    }
                    mBrowser.Browser.Visible = true;
                    // Blocks in ShowDialog until the login form closes, so the REST call that
                    // triggered this waits for the user.
                    gotoProcoreLogin();
                }

                /// <summary>
                /// Gets timestamp in UNIX Epoch, or seconds since 1/1/1970.
                /// </summary>
                /// <returns></returns>
                static int GetUNIXEpochTimestamp()
                {
                    var utc_now = System.DateTime.UtcNow;
                    var epoch_start = new System.DateTime(1970, 1, 1);
                    // Whole seconds since the Unix epoch; the cast drops the fraction, so 12.9
                    // seconds becomes 12.
                    return (int)(utc_now - epoch_start).TotalSeconds;
                }
                /// <summary>
                /// This method re-directs the procore login link to the browser.
                /// This is the initial login data retrieval.
                /// </summary>
                private void gotoProcoreLogin()
                {
                    // Authorization-code request: the login page later redirects to mRedirectURL
                    // with code in the query, which Browser_Navigated catches.
                    string url = mBaseURL + "/oauth/authorize?response_type=code&client_id=" + mClientID + "&redirect_uri=" + mRedirectURL;
                    mBrowser.Browser.Navigate(url);
                    // Modal: returns only after Browser_Navigated closes the form or the user
                    // dismisses it.
                    mBrowser.ShowDialog();
                }


                /// <summary>
                /// Initial set of the Observation types, only called once because after the first time,
                /// we just have a reference to that particular observation type.
                /// </summary>
                private void SetCurrentObservationTypeId()
                {
                    // The loop does not stop at a match, so if several types are named
                    // 'Non-Conformance' the last one wins. The match is exact and case-sensitive,
                    // and the '(Show All)' entry never matches.
                    foreach (var item in mProcoreSettings.observation_types)
                    {
                        // Default to NON CONFORMANCE.
                        if (item.name == "Non-Conformance")
                        {
                            mProcoreSettings.current_observation_type_id = item.id;
                        }
                    }
                    CONTRACTS.Assert(mProcoreSettings.current_observation_type_id != null, "We did not set the current observation type id correctly.");
                }

                /// <summary>
                /// Runs on every navigation of the login form. Only a page whose query carries code
                /// completes the login: the form is hidden and closed, the code is exchanged for a
                /// token, and then companies are loaded. That order matters because FillCompanyList
                /// reads the token that ExchangeForToken stores through the setter delegate.
                /// </summary>
                private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
                {
                    Dictionary<string, string> queryDictionary = null;
                    string authorizationCode = null;
                    if (!String.IsNullOrEmpty(e.Url.Query))
                    {
                        // Splitting on '?' as well as '&' drops the leading question mark; for
                        // example '?code=abc&state=x' becomes code→abc and state→x.
                        queryDictionary = ParseFragment(e.Url.Query, new char[] { '&', '?' });
                    }

                    if (queryDictionary != null)
                    {
                        if (queryDictionary.ContainsKey("code"))
                        {
                            authorizationCode = queryDictionary["code"];
                        }
                        else if (queryDictionary.ContainsKey("error_description"))
                        {
                            // The error text arrives URL-encoded and is decoded before it is
                            // reported; no token exchange follows.
                            CONTRACTS.Fail(WebUtility.UrlDecode(queryDictionary["error_description"]));
                        }

                        if (authorizationCode != null)
                        {
                            mBrowser.Visible = false;
                            mBrowser.Browser.Stop();
                            mBrowser.Close();
                            ExchangeForToken(authorizationCode);
                            FillCompanyList();
                        }
                    }
                }

                /// <summary>
                /// Splits each piece at '=' and keeps only the text between the first and second
                /// '='. A piece without '=' maps to an empty string, and a repeated key keeps its
                /// last value. Values are not URL-decoded here, so 'a=b%20c' gives b%20c.
                /// </summary>
                private Dictionary<string, string> ParseFragment(string queryString, char[] delimiters)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    var queryComponents = queryString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string queryItem in queryComponents)
                    {
                        var queryItemComponents = queryItem.Split('=');
                        dict[queryItemComponents[0]] = queryItemComponents.Length > 1 ? queryItemComponents[1] : "";
                    }
                    return dict;
                }

                private void AsyncGetTokenCompleted(object sender, RunWorkerCompletedEventArgs e)
                {
                    if (mGetAccessTokenFunction() != null)
                    {
                        mBrowser.Visible = false;
                        mProgressPanel.Visible = false;
                    }
                }

                /// <summary>
                /// This method exchanges the authorization code received after logging in
                /// for an access token and stores the resulting token information.
                /// </summary>
                /// <param name="iAuthorizationCode">authorization code retrieved after logging in.</param>
                private void ExchangeForToken(string iAuthorizationCode)
                {
                    // Sent once through client.Execute, outside MakeRestRequest's retry loop and
                    // without a timeout of its own.
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    var request = new RestRequest();
                    request.Resource = "oauth/token";
                    request.Method = RestSharp.Method.POST;
                    request.AddParameter("grant_type", "authorization_code");
                    request.AddParameter("code", iAuthorizationCode);
                    request.AddParameter("client_id", mClientID);
                    request.AddParameter("client_secret", mClientSecret);
                    request.AddParameter("redirect_uri", mRedirectURL);
                    var response = client.Execute(request);
                    // Any status other than 200 reopens the browser login from within the current
                    // navigation handler.
                    HandleResponseStatusCode(response.StatusCode);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var tokenObject = new TokenAccessInformation();
                            tokenObject = deserializer.Deserialize<TokenAccessInformation>(response);
                            // When a token came back, created_at is stamped with the local clock
                            // in Unix seconds and a missing expires_in defaults to 1800 seconds.
                            // The setter is called even if access_token is null.
                            if (tokenObject.access_token != null)
                            {
                                tokenObject.created_at = GetUNIXEpochTimestamp();
                                if (tokenObject.expires_in == null)
                                {
                                    tokenObject.expires_in = 1800; // 30 minutes.
                                }
                            }
                            mSetAccessTokenInformation(tokenObject);
                        }
                        catch { }
                    }
                }

                /// <summary>
                /// Makes an api call to procore to get list of accessible companies from server.
                /// </summary>
                private void FillCompanyList()
                {
                    // Loads the companies the token can reach and keeps only those with is_active
                    // set. The old list is cleared only once a list has been parsed, so a failed
                    // request leaves the previous companies in place, except after a 401, which
                    // clears them in handleResponseStatusCode.
                    long timeoutDuration = 10000;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Timeout = (int)(timeoutDuration);
                    request.Resource = "vapid/companies";
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    var response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var companies = deserializer.Deserialize<List<ProcoreCompany>>(response);
                            if (companies != null)
                            {
                                clearCompanies();
                                foreach (var company in companies)
                                {
                                    if (company.is_active == true)
                                    {
                                        mProcoreSettings.companies.Add(company);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            CONTRACTS.Fail(ex.Message);
                        }
                    }
                }

                /// <summary>
                /// Makes an API call to Procore to get list of accessible projects
                /// </summary>
                private void FillProjects(long iProjectGroupID)
                {
                    // Fetches one company's projects into mProcoreSettings.projects, the list that
                    // GetListOfProjectsFromLink returns.
                    long timeoutDuration = 10000;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Timeout = (int)(timeoutDuration);
                    request.Resource = "vapid/projects";
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.AddParameter("company_id", iProjectGroupID);
                    var response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);
                    // The previous company's projects are dropped first, so a failed or
                    // unparsable answer leaves no projects rather than the old ones.
                    clearProjects();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var projects = deserializer.Deserialize<List<ProcoreProject>>(response);
                            if (projects != null)
                            {
                                foreach (var procProject in projects)
                                {
                                    mProcoreSettings.projects.Add(procProject);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CONTRACTS.Fail(ex.Message);
                        }
                    }
                }

                /// <summary>
                /// Returns list of companies from link
                /// </summary>
                /// <returns></returns>
                public List<ProcoreCompany> GetListOfCompaniesFromLink()
                {
                    // Returns the live list in mProcoreSettings, not a copy, so a later
                    // FillCompanyList or clearCompanies changes what the caller holds.
                    List<ProcoreCompany> retList = null;
                    if (mProcoreSettings != null)
                    {
                        retList = mProcoreSettings.companies;
                    }
                    return retList;
                }

                private IRestResponse MakeRestRequest(RestClient client, RestRequest request)
                {
                    // Ideally just need a RestClient and RestRequest that we can execute.
                    // Repeats the request while the server returns internal server errors.
                    if (client == null || request == null)
                    {
                        CONTRACTS.Fail("Rest client or request null");
                        return null;
                    }
                    const int numRestTries = 3;
                    IRestResponse result = new RestResponse();

                    // At most three attempts, repeated only on 500. Two 500s followed by a 200
                    // make three calls and return the 200, while three 500s return the last 500.
                    // Timeouts and other errors return at once.
                    for (int i = 0; i < numRestTries; i++)
                    {
                        result = client.Execute(request);
                        if (result.StatusCode != HttpStatusCode.InternalServerError)
                        {
                            break;
                        }
                    }
                    return result;
                }

                /// <summary>
                /// On success the type list is rebuilt with a '(Show All)' entry of id -1 first,
                /// followed by the server's types. The current type id is also reset, so
                /// SetCurrentObservationTypeId chooses again. A non-OK answer leaves the old list.
                /// </summary>
                private void procoreGetObservationTypes(long iProjectId)
                {
                    long timeoutDuration = 10000;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Timeout = (int)(timeoutDuration);
                    request.Resource = "vapid/observations/types";
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.AddParameter("project_id", iProjectId);
                    var response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var observationTypes = deserializer.Deserialize<List<ProcoreObservationType>>(response);
                            if (observationTypes != null)
                            {
                                clearObservationTypes();
                                var obsType = new ProcoreObservationType();
                                obsType.name = "(Show All)";
                                obsType.id = -1;
                                mProcoreSettings.observation_types.Add(obsType);
                                foreach (var item in observationTypes)
                                {
                                    mProcoreSettings.observation_types.Add(item);
                                }
                            }
                        }
                        catch {
                            CONTRACTS.Fail("something bad happened when trying to get observation types.");
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("response from procore was not ok.");
                    }
                }

                /// <summary>
                /// Resetting the current id as well keeps it from pointing at a type that is no
                /// longer in the list.
                /// </summary>
                private void clearObservationTypes()
                {
                    mProcoreSettings.observation_types.Clear();
                    mProcoreSettings.current_observation_type_id = null;
                }

                private static ObservationSubItem CreateObservationSubItem(string iTitle, long value, string iDescription)
                {
                    return new ObservationSubItem(iTitle, value, iDescription);
                }

                /// <summary>
                /// Posts one observation and expects 201. The answer is parsed as a list and its
                /// last element is returned, which the count assertion expects to be the only one.
                /// A parse exception returns null after the Fail, and any other status also returns
                /// null.
                /// </summary>
                private ProcoreObservation ProcoreCreateObservation(string iTitle, string iDescription, ProcoreProject iProcoreProject, long? issueTypeId)
                {
                    // First create the observation:
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Resource = "vapid/observations/items";
                    request.Method = Method.POST;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    CreateObservationBody body = new CreateObservationBody();
                    body.project_id = iProcoreProject.id;
                    // issueTypeId.Value throws if the nullable is empty, so callers check it
                    // first, as vCreateNewObservation does.
                    ObservationSubItem subItem = CreateObservationSubItem(iTitle, issueTypeId.Value, iDescription);
                    body.observation = subItem;
                    request.AddJsonBody(body);
                    var response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);
                    ProcoreObservation observation = null;
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var observations = deserializer.Deserialize<List<ProcoreObservation>>(response);
                            if (observations != null)
                            {
                                CONTRACTS.Assert(observations.Count == 1, "Should be making one observation per request.");
                                foreach (var item in observations)
                                {
                                    observation = item;
                                }
                            }
                        }
                        catch
                        {
                            CONTRACTS.Fail("Something went wrong during Create observation.");
                            return null;
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("response status was not ok.");
                    }
                    return observation;
                }

                private static CoordinationIssueSubItem CreateCoordinationIssueSubItem(string iTitle, string iDescription, int iCoordinationIssueFileId, string[] attachmentUUIDs, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, OrientedBoundingBox iOrientedBox, Product.I iProduct)
                {
                    return new CoordinationIssueSubItem(iTitle, iDescription, iCoordinationIssueFileId, attachmentUUIDs, iListOfImageUUIDsAndCameraInfoToUploadViewpoints, iOrientedBox, iProduct);
                }
                private static CoordinationIssueSubItemWithOutFileId CreateCoordinationIssueSubItemWithOutFileId(string iTitle, string iDescription, string[] attachmentUUIDs, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, OrientedBoundingBox iOrientedBox, Product.I iProduct)
                {
                    return new CoordinationIssueSubItemWithOutFileId(iTitle, iDescription, attachmentUUIDs, iListOfImageUUIDsAndCameraInfoToUploadViewpoints, iOrientedBox, iProduct);
                }

                /// <summary>
                /// Posts one coordination issue. Before the post it resolves the host document's
                /// coordination issue file, which may itself issue a GET and then a create POST.
                /// The body includes the file id when one was found and omits it otherwise. Only a
                /// 201 answer counts as success.
                /// </summary>
                public bool CreateCoordinationIssue(long iProjectID, Procore.ProcoreIssue.IRO iProcoreIssue, string iDescription, string iTitle, IList<string> iListOfUUIDsToUploadAsAttachments, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, string hostDocumentFileName, string hostDocumentFileUUID, OrientedBoundingBox iOrientedBox)
                {
                    bool returnBool = false;

                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Resource = "vapid/coordination_issues";
                    request.Method = RestSharp.Method.POST;
                    request.AddHeader("Authorization", ("Bearer " + token));

                    // Max title length is 80 characters:
                    if (iTitle.Length > 80)
                    {
                        CONTRACTS.Fail("Procore coordination issues can only handle title of 80 characters or less.");
                        iTitle = iTitle.Substring(0, 80);
                    }

                    string[] attachmentUUIDArray = iListOfUUIDsToUploadAsAttachments.ToArray();
                    CONTRACTS.Assert(iListOfImageUUIDsAndCameraInfoToUploadViewpoints.Count == 1, "Can only have one viewpoint as of 10/01/18.");
                    string[] imageUUIDArray = iListOfImageUUIDsAndCameraInfoToUploadViewpoints.Keys.ToArray();

                    // Just create/get the file id and then add it to the coordination issue body:
                    int? coordFileId = GetCoordinationIssueFileId(iProjectID, hostDocumentFileName, hostDocumentFileUUID);
                    IRestResponse response;
                    // Without a file id the issue is still posted, and the warning is set once for
                    // vGetSystemSpecificMessageToAppend to show.
                    if (coordFileId.HasValue)
                    {
                        CreateCoordinationIssueBody body = new CreateCoordinationIssueBody();
                        body.project_id = iProjectID;
                        var coordIssueBody = CreateCoordinationIssueSubItem(iTitle, iDescription, coordFileId.Value, attachmentUUIDArray, iListOfImageUUIDsAndCameraInfoToUploadViewpoints, iOrientedBox, iProcoreIssue.GetProduct());
                        body.coordination_issue = coordIssueBody;
                        request.AddJsonBody(body);
                    }
                    else
                    {
                        CreateCoordinationIssueBodyWithOutFileId body = new CreateCoordinationIssueBodyWithOutFileId();
                        body.project_id = iProjectID;
                        var coordIssueBody = CreateCoordinationIssueSubItemWithOutFileId(iTitle, iDescription, attachmentUUIDArray, iListOfImageUUIDsAndCameraInfoToUploadViewpoints, iOrientedBox, iProcoreIssue.GetProduct());
                        body.coordination_issue = coordIssueBody;
                        request.AddJsonBody(body);
                        if (String.IsNullOrEmpty(mInvalidHostFileIdWarning))
                        {
                            mInvalidHostFileIdWarning = "Couldn't find Host file to associate the issue(s).";
                        }
                    }

                    // MakeRestRequest retries a 500. A 401 or a timeout reopens login through
                    // handleResponseStatusCode before the method returns false.
                    response = MakeRestRequest(client, request);
                    handleResponseStatusCode(response);
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        returnBool = true;
                    }
                    else
                    {
                        CONTRACTS.Fail("response status was not created.");
                    }

                    return returnBool;
                }

                /// <summary>
                /// Returns coordination issue file id from procore database that 
                /// corresponds to the Bentley host file making the coordination issue.
                /// </summary>
                /// <param name="iProjectId"></param>
                /// <param name="hostFileName"></param>
                /// <param name="hostFileUUID"></param>
                /// <returns></returns>
                private int? GetCoordinationIssueFileId(long iProjectId, string hostFileName, string hostFileUUID)
                {
                    // Looks up the host document's file record by uuid for the project. A 200
                    // gives its id; a 404 creates the record and returns the new id. Any other
                    // status gives null, so the issue is posted without a file id.
                    int? bentleyHostFileId = null;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();

                    var request = new RestRequest();
                    var timeoutDuration = 10000;
                    request.Timeout = timeoutDuration;
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.Method = RestSharp.Method.GET;
                    request.Resource = "/vapid/coordination_issue_files/" + hostFileUUID;
                    request.AddParameter("project_id", iProjectId);
                    request.AddParameter("name", hostFileName);

                    var response = MakeRestRequest(client, request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        bentleyHostFileId = GetFileIdFromRestResponse(response);
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound) // coordination_issue_files_not_found
                    {
                        bentleyHostFileId = MakeCreateIssueFileIdRequest(token, iProjectId, hostFileName, hostFileUUID);
                    }
                    else
                    {
                        CONTRACTS.Fail("response status was not ok.");
                    }
                    return bentleyHostFileId;
                }

                /// <summary>
                /// Reads only id from the body, and a parse exception gives null. A body without id
                /// gives 0, since the property defaults to 0.
                /// </summary>
                private static int? GetFileIdFromRestResponse(IRestResponse response)
                {
                    int? retVal = null;
                    JsonDeserializer deserializer = new JsonDeserializer();
                    try
                    {
                        var fileBody = deserializer.Deserialize<CoordinationIssueFileCreated>(response);
                        if (fileBody != null)
                        {
                            retVal = fileBody.id;
                        }
                    }
                    catch
                    {
                        CONTRACTS.Fail("Something went wrong during deserialization.");
                    }
                    return retVal;
                }
                /// <summary>
                /// Creates the file record with HttpClient instead of RestSharp, blocking on
                /// .Result. The body is serialized with RestSharp's JsonSerializer, and success
                /// requires a 201. The answer text is then wrapped in a RestResponse so
                /// GetFileIdFromRestResponse can parse it. Any failure returns null.
                /// </summary>
                private int? MakeCreateIssueFileIdRequest(string iToken, long projectId, string hostFileName, string hostFileUUID)
                {
                    int? bentleyHostFileID = null;
                    CoordinationIssueFile body = new CoordinationIssueFile();
                    body.name = hostFileName;
                    body.uuid = hostFileUUID;
                    var coordFileBody = new CoordinationIssueFileBody();
                    coordFileBody.project_id = projectId;
                    coordFileBody.coordination_issue_file = body;
                    string jsonBody = new JsonSerializer().Serialize(coordFileBody);
                    // A relative path, resolved against the BaseAddress set on the HttpClient
                    // below.
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "vapid/coordination_issue_files?view=extended")
                    {
                        Content = new StringContent(jsonBody, Encoding.UTF8, "application/json")
                    };

                    httpRequestMessage.Headers.Add("Authorization", "Bearer " + iToken);
                    var httpClient = new HttpClient();
                    httpClient.BaseAddress = new Uri(mBaseURL);
                    try
                    {
                        var response = httpClient.SendAsync(httpRequestMessage).Result;
                        if (response.StatusCode == HttpStatusCode.Created)
                        {
                            string content = response.Content.ReadAsStringAsync().Result;
                            // GetFileIdFromRestResponse takes an IRestResponse, so the raw answer
                            // text is placed in one to reuse that parser.
                            var restResponseObject = new RestResponse();
                            restResponseObject.Content = content;
                            bentleyHostFileID = GetFileIdFromRestResponse(restResponseObject);
                        }
                        else
                        {
                            CONTRACTS.Fail("Failed to create coordination issue file.");
                        }
                        response.Dispose();
                    }
                    catch (Exception)
                    {
                        CONTRACTS.Fail("Sending file to AWS failed.");
                    }
                    finally
                    {
                        // The request and the client are disposed here whether or not sending
                        // threw.
                        httpRequestMessage.Dispose();
                        httpClient.Dispose();
                    }
                    return bentleyHostFileID;
                }
                private bool ProcoreUploadFileToObservation(long projectId, Observation.IRO procoreObservation, Attachment.IRO attachment, FileInfo iFileInfo)
                {
                    // PATCHes the observation as multipart form data with the file as
                    // attachments[0]. It is sent once, without retries and without
                    // handleResponseStatusCode, and only 200 counts as success. The request
                    // repeats the observation's current name and the link's cached type id, which
                    // GetIssueTypeId may have to fetch first.
                    bool isFileUploadedSuccessfully = false;
                    /*
                     curl  -X PATCH \
                        https://sandbox.procore.com/vapid/observations/items/:id?project_id=:project_id \
                        -H 'Authorization: Bearer YOUR_ACCESS_TOKEN' \
                        -F 'observation[name]=Name' \
                        -F 'observation[description]=Description' \
                        -F 'observation[type_id]=TYPE_ID_OF_OBSERVATION_YOU_WANT_TO_UPDATE' \
                        -F 'attachments[0]=@screenshot0.png' \
                        -F 'attachments[1]=@screenshot1.png' 
                     */
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    request.Resource = "vapid/observations/items/" + procoreObservation.Id.ToString();
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.Method = RestSharp.Method.PATCH;
                    request.AlwaysMultipartFormData = true;
                    request.AddParameter("project_id", projectId);
                    // The type id must be found, because .Value throws if GetIssueTypeId returned
                    // null.
                    long? issueTypeId = GetIssueTypeId(projectId);
                    ObservationSubItem subItem = CreateObservationSubItem(procoreObservation.Name, issueTypeId.Value, null);
                    request.AddParameter("observation:", subItem);
                    request.AddFile("attachments[0]", iFileInfo.FullName, null);

                    var response = client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        isFileUploadedSuccessfully = true;
                    }
                    return isFileUploadedSuccessfully;
                }
                #endregion
                #region S3 Methods
                /// <summary>
                /// Trades the refresh token for new token information. On success the new
                /// access_token gets the same created_at stamp and 1800-second default as in
                /// ExchangeForToken. Any non-200 answer reopens the full browser login.
                /// </summary>
                public void RefreshAccessToken(TokenAccessInformation tokenAccessInformation)
                {
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    var refreshToken = tokenAccessInformation.refresh_token;
                    var request = new RestRequest();
                    request.Resource = "oauth/token";
                    request.Method = Method.POST;
                    request.AddParameter("grant_type", "refresh_token");
                    request.AddParameter("client_id", mClientID);
                    request.AddParameter("client_secret", mClientSecret);
                    request.AddParameter("redirect_uri", mRedirectURL);
                    request.AddParameter("refresh_token", refreshToken);

                    var response = client.Execute(request);
                    HandleResponseStatusCode(response.StatusCode);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var deserializer = new JsonDeserializer();
                        try
                        {
                            var tokenObject = new TokenAccessInformation();
                            tokenObject = deserializer.Deserialize<TokenAccessInformation>(response);
                            if (tokenObject.access_token != null)
                            {
                                tokenObject.created_at = GetUNIXEpochTimestamp();
                                if (tokenObject.expires_in == null)
                                {
                                    tokenObject.expires_in = 1800; // 30 minutes.
                                }
                            }
                            mSetAccessTokenInformation(tokenObject);
                        }
                        catch { }
                    }
                }
                /// <summary>
                /// Step one of a generic upload: asks the project's uploads endpoint for a storage
                /// form, passing the content type and the file's name. Step two, in
                /// CheckResponseDeserializeAndUploadToAWS, posts the file. The request is sent
                /// once, without retries.
                /// </summary>
                public bool TryUploadGenericAttachmentToAWSForCoordinationIssues(long projectId, Procore.ProcoreIssue.IRO concrete, Attachment.IRO iAttachment, FileInfo iFileInfo, string iContentType, out string uuidFromUpload)
                {
                    uuidFromUpload = null;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    var timeoutDuration = 10000;
                    request.Timeout = timeoutDuration;
                    request.Resource = "vapid/projects/" + projectId.ToString() + "/uploads";
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.Method = RestSharp.Method.POST;
                    request.AlwaysMultipartFormData = true;

                    request.AddParameter("response_content_type", iContentType);
                    request.AddParameter("response_filename", iFileInfo.Name);

                    var response = client.Execute(request);
                    return CheckResponseDeserializeAndUploadToAWS(ref uuidFromUpload, response, iFileInfo);
                }
                /// <summary>
                /// Differs from the generic upload only in not sending response_filename.
                /// </summary>
                public bool TryUploadViewpointAttachmentToAWSForCoordinationIssues(long projectId, Procore.ProcoreIssue.IRO concrete, Attachment.IRO iAttachment, FileInfo iFileInfo, string iContentType, out string uuidFromUpload)
                {
                    uuidFromUpload = null;
                    var client = new RestClient();
                    client.BaseUrl = new Uri(mBaseURL);
                    string token = mGetAccessTokenFunction();
                    var request = new RestRequest();
                    var timeoutDuration = 10000;
                    request.Timeout = timeoutDuration;
                    request.Resource = "vapid/projects/" + projectId.ToString() + "/uploads";
                    request.AddHeader("Authorization", ("Bearer " + token));
                    request.Method = RestSharp.Method.POST;
                    request.AlwaysMultipartFormData = true;

                    // Only parameter needed is content type, file name is not required due to FORM
                    request.AddParameter("response_content_type", iContentType);

                    var response = client.Execute(request);
                    return CheckResponseDeserializeAndUploadToAWS(ref uuidFromUpload, response, iFileInfo);
                }
                /// <summary>
                /// Needs a 201 answer with a non-null uuid before it posts the file. The uuid is
                /// written to the out value only after the storage post succeeds, so callers see
                /// null on any failure. A deserializer exception is not caught here and reaches the
                /// caller.
                /// </summary>
                private bool CheckResponseDeserializeAndUploadToAWS(ref string uuidFromUpload, IRestResponse response, FileInfo iFileInfo)
                {
                    bool isFileUploadedSuccessfully = false;
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        var deserializer = new JsonDeserializer();
                        UploadObject awsDetails = deserializer.Deserialize<UploadObject>(response);
                        if (awsDetails.uuid != null)
                        {
                            // Post to AWS:
                            isFileUploadedSuccessfully = TryUploadToAWS(awsDetails, iFileInfo);
                            if (isFileUploadedSuccessfully)
                            {
                                uuidFromUpload = awsDetails.uuid;
                            }
                        }
                    }

                    return isFileUploadedSuccessfully;
                }
                /// <summary>
                /// Reads the whole file into memory and posts it as a browser-style form to the url
                /// from the upload answer. The returned policy and signature fields come first and
                /// the file is the last part, as S3 POST uploads require.
                /// </summary>
                private bool TryUploadToAWS(UploadObject jsonUploadObject, FileInfo iFileInfo)
                {
                    bool isFileUploadedSuccessfully = false;
                    byte[] encodedFile = File.ReadAllBytes(iFileInfo.FullName);

                    var formData = new MultipartFormDataContent();
                    // StringContent throws on a null value, so every field here except
                    // Content-Disposition must be present in the upload answer. Such a throw
                    // happens before the try block and reaches the caller.
                    formData.Add(new StringContent(jsonUploadObject.fields.key), "key");
                    formData.Add(new StringContent(jsonUploadObject.fields.ContentType), "Content-Type");
                    // Only need the content disposition if its a viewpoint or snapshot.
                    if (jsonUploadObject.fields.ContentDisposition != null)
                    {
                        formData.Add(new StringContent(jsonUploadObject.fields.ContentDisposition), "Content-Disposition");
                    }
                    formData.Add(new StringContent(jsonUploadObject.fields.policy), "policy");
                    formData.Add(new StringContent(jsonUploadObject.fields.XAmzCredential), "x-amz-credential");
                    formData.Add(new StringContent(jsonUploadObject.fields.XAmzAlgorithm), "x-amz-algorithm");
                    formData.Add(new StringContent(jsonUploadObject.fields.XAmzDate), "x-amz-date");
                    formData.Add(new StringContent(jsonUploadObject.fields.XAmzSignature), "x-amz-signature");
                    formData.Add(new ByteArrayContent(encodedFile), "file");
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(jsonUploadObject.url))
                    {
                        Content = formData
                    };
                    var httpClient = new HttpClient();

                    try
                    {
                        var response = httpClient.SendAsync(httpRequestMessage).Result;
                        // S3 answers a form POST without a redirect with 204 by default; any other
                        // status counts as failure.
                        if (response.StatusCode == HttpStatusCode.NoContent) // NOCONTENT == 204
                        {
                            isFileUploadedSuccessfully = true;
                        }
                        response.Dispose();
                    }
                    catch (Exception)
                    {
                        CONTRACTS.Fail("Sending file to AWS failed.");
                    }
                    finally
                    {
                        httpRequestMessage.Dispose();
                        httpClient.Dispose();
                    }
                    return isFileUploadedSuccessfully;
                }

                public string GetInvalidHostFileIdWarning()
                {
                    return mInvalidHostFileIdWarning;
                }
                #endregion
            }

            public static partial class ProcoreViewpoint
            {
                /// <summary>
                /// Creates a new viewpoint converter for each camera; its constructor fixes the
                /// target units from the product's active document.
                /// </summary>
                internal static ProcoreViewpoint.I Create(View3DInfo.I iCameraInfo, Product.I iProduct)
                {
                    return new ConcreteProcoreViewpoint(iCameraInfo, iProduct);
                }

                public interface IRO
                {
                    string GetCameraData(Product.I iProduct);
                    string GetRedlineData();
                    string GetSectionData(OrientedBoundingBox orientedBox, Product.I iProduct);
                }
                /// <summary>
                /// Turns one camera into the JSON strings a Procore viewpoint carries: camera data,
                /// a fixed empty redline set and the section clipping planes.
                /// </summary>
                private class ConcreteProcoreViewpoint : Procore.ProcoreLink.ProcoreViewpoint.I
                                                            ,Procore.ProcoreLink.ProcoreViewpoint.IRO
                {
                    private class CameraDataAsAutodeskCommonCamera
                    {
                        public string Type;
                        public int Version;
                        public int UnitsToMetersScaleFactor;
                        public double[] WorldUpDirection;
                        public double[] WorldFrontDirection;
                        public double[] WorldRightDirection;
                        public double[] Position;
                        public double[] ViewDirection;
                        public double[] UpDirection;
                        public string Projection;
                        public double VerticalExtent;
                        public double HorizontalExtent;
                        public double TargetDistance;
                        public double NearDistance;
                        public string NearDistanceType;
                        public double FarDistance;
                        public string FarDistanceType;
                        public double UpOffset;
                        public double RightOffset;
                        public string ImageFit;
                        public int HorizontalScale;
                        public double ApertureDiameter;
                        public double ShutterSpeed;
                    }
                    /// <summary>
                    /// Perspective camera record, serialized under perspective_camera.
                    /// field_of_view is the full angle and target_distance is taken from the focal
                    /// length.
                    /// </summary>
                    private class ProcorePerspectiveCamera
                    {
                        public Point3D camera_view_point { get; set; }
                        public Point3D camera_direction { get; set; }
                        public Point3D camera_up_vector { get; set; }
                        public double field_of_view { get; set; } // diagonal field of view in degrees
                        public double target_distance { get; set; }
                        /*
                        "perspective_camera":{
                            "camera_view_point":{"x":1,"y":2,"z":3},
                            "camera_direction":{"x":3,"y":2,"z":1},
                            "camera_up_vector":{"x":1,"y":3,"z":2},
                            "field_of_view":78.3,
                            "target_distance":15.2
                            }
                        */
                        public ProcorePerspectiveCamera(ViewpointCameraData.IRO iCameraData)
                        {
                            var up = iCameraData.GetUpDirection();
                            var look = iCameraData.GetLookDirection();
                            var pos = iCameraData.GetCameraPosition();

                            // The vectors are copied into new Point3D values so the serialized
                            // record holds plain coordinates.
                            this.camera_view_point = new Point3D(pos.X, pos.Y, pos.Z);
                            this.camera_direction = new Point3D(look.X, look.Y, look.Z);
                            this.camera_up_vector = new Point3D(up.X, up.Y, up.Z);
                            this.field_of_view = iCameraData.GetFullAngleFieldOfView();
                            this.target_distance = iCameraData.GetFocalLength();

                        }
                    }
                    /// <summary>
                    /// Wrapper whose only field name becomes the JSON key, matching the sample
                    /// above.
                    /// </summary>
                    private class ProcoreCameraDataPerspective
                    {
                        public ProcorePerspectiveCamera perspective_camera;
                    }
                    /// <summary>
                    /// Orthogonal record: the same position and directions as the perspective one,
                    /// with view_to_world_scale and vertical_extent in place of a field of view.
                    /// </summary>
                    private class ProcoreOrthogonalCamera
                    {
                        public Point3D camera_view_point { get; set; }
                        public Point3D camera_direction { get; set; }
                        public Point3D camera_up_vector { get; set; }
                        public double view_to_world_scale { get; set; }
                        public double target_distance { get; set; }
                        // Double: The shortest distance length between the camera viewpoint and the line containing the camera direction, which represents the width of the view volume.
                        public double vertical_extent { get; set; }

                        public ProcoreOrthogonalCamera(ViewpointCameraData.IRO iCameraData)
                        {
                            var up = iCameraData.GetUpDirection();
                            var look = iCameraData.GetLookDirection();
                            var pos = iCameraData.GetCameraPosition();

                            this.camera_view_point = new Point3D(pos.X, pos.Y, pos.Z);
                            this.camera_direction = new Point3D(look.X, look.Y, look.Z);
                            this.camera_up_vector = new Point3D(up.X, up.Y, up.Z);
                            this.view_to_world_scale = iCameraData.GetViewToWorldScale();
                            this.target_distance = iCameraData.GetFocalLength();
                            // Height must have a value, because .Value throws on an empty
                            // nullable.
                            this.vertical_extent = iCameraData.GetFocalWindow().Height.Value;
                        }
                    }
                    private class ProcoreCameraDataOrthogonal
                    {
                        public ProcoreOrthogonalCamera orthogonal_camera;
                    }
                    /// <summary>
                    /// Model units of the active 3D document, or meters when the active document is
                    /// not one; these units are passed to both the camera data and the section box
                    /// builders.
                    /// </summary>
                    private ValneZa.Units mTargetUnit;
                    private View3DInfo.I mCameraInfo;

                    public ConcreteProcoreViewpoint(View3DInfo.I iCameraInfo, Product.I iProduct)
                    {
                        mCameraInfo = iCameraInfo;
                        ValneZa.Units units = Units.Meters();
                        if (iProduct.GetActiveDocument() is IC3DDocument activeDocument)
                        {
                            units = activeDocument.GetModelUnits();
                        }
                        else
                        {
                            CONTRACTS.Fail("Active document is null. Using meters as default unit.");
                        }
                        mTargetUnit = units;
                    }

                    public string GetCameraData(Product.I iProduct)
                    {
                        return GetCameraDataInBCFFormat(iProduct);
                    }

                    /// <summary>
                    /// Builds generic camera data in the target units. It then serializes that data
                    /// as a perspective record when the view mode is Perspective and as an
                    /// orthogonal record for every other mode.
                    /// </summary>
                    private string GetCameraDataInBCFFormat(Product.I iProduct)
                    {
                        string retString;
                        var serializer = new RestSharp.Serialization.Json.JsonSerializer();

                        var viewMode = mCameraInfo.GetCurrentViewMode();
                        var cameraData = ViewpointCameraData.CreateGenericViewPoint(mCameraInfo, mTargetUnit, iProduct);
                        if (viewMode == View3DInfo.ViewMode.Perspective)
                        {
                            var perspectiveCamera = CreateProcorePerspectiveCamera(cameraData);
                            var procoreCamera = new ProcoreCameraDataPerspective();
                            procoreCamera.perspective_camera = perspectiveCamera;
                            retString = serializer.Serialize(procoreCamera);
                        }
                        else
                        {
                            var orthogonalCamera = CreateProcoreOrthogonalCamera(cameraData);
                            var procoreCamera = new ProcoreCameraDataOrthogonal();
                            procoreCamera.orthogonal_camera = orthogonalCamera;
                            retString = serializer.Serialize(procoreCamera);
                        }
                        return retString;
                    }
                    private ProcoreOrthogonalCamera CreateProcoreOrthogonalCamera(ViewpointCameraData.IRO iCameraData)
                    {
                        return new ProcoreOrthogonalCamera(iCameraData);
                    }
                    private ProcorePerspectiveCamera CreateProcorePerspectiveCamera(ViewpointCameraData.IRO iCameraData)
                    {
                        return new ProcorePerspectiveCamera(iCameraData);
                    }

                    public string GetRedlineData()
                    {
                        // Every viewpoint gets this same empty collection, so no redlines are
                        // sent.
                        return "{\"Type\":\"RedlineCollection\",\"Version\":1,\"Values\":[]}";
                    }

                    /// <summary>
                    /// Null when the issue has no section box, in which case sections_data is sent
                    /// as null; otherwise the clipping planes are built from the box in the target
                    /// units.
                    /// </summary>
                    public string GetSectionData(OrientedBoundingBox orientedBox, Product.I iProduct)
                    {
                        string sectionString = null;
                        if (orientedBox != null)
                        {
                            sectionString = SectionBoxCalculator.CreateClippingPlanesString(IssueTrackingSystemSectionBox.Create(iProduct, orientedBox, mTargetUnit), false);
                        }
                        return sectionString;
                    }
                }

            }

            /// <summary>
            /// Read-only surface of the link that the issue, observation and project classes use;
            /// ConcreteProcore stores the link as I.
            /// </summary>
            public interface IRO
            {
                void OAuthLogin();
                List<ProcoreProject> GetListOfProjectsFromLink(long iProjectGroupID);
                bool IsSessionActive();
                List<ProcoreCompany> GetListOfCompaniesFromLink();
                List<ProcoreProject> GetProjectsForCompany(double companyID);
                void RefreshAccessToken(TokenAccessInformation tokenAccessInformation);
                long? GetIssueTypeId(long iProjectId);
                ProcoreObservation CreateObservation(string title, string description, ProcoreProject iProcoreProject, long? issueTypeId);
                bool TryUploadAttachmentToObservation(long projectId, Observation.IRO procoreObservation, Attachment.IRO attachment, FileInfo iFileInfo);
                bool TryUploadGenericAttachmentToAWSForCoordinationIssues(long projectId, Procore.ProcoreIssue.IRO concrete, Attachment.IRO iAttachment, FileInfo iFileInfo, string iContentType, out string uuidFromUpload);
                bool TryUploadViewpointAttachmentToAWSForCoordinationIssues(long projectId, Procore.ProcoreIssue.IRO concrete, Attachment.IRO iAttachment, FileInfo iFileInfo, string iContentType, out string uuidFromUpload);
                bool CreateCoordinationIssue(long id, Procore.ProcoreIssue.IRO concrete, string iDescription, string iTitle, IList<string> iListOfUUIDsToUploadAsAttachments, Dictionary<string, View3DInfo.I> iListOfImageUUIDsAndCameraInfoToUploadViewpoints, string hostDocumentFileName, string hostDocumentFileUUID, OrientedBoundingBox iOrientedBox);
                string GetInvalidHostFileIdWarning();
            }
        }
        public static partial class Observation
        {
            /// <summary>
            /// Wraps an observation that already exists on the server, since vCreateNewObservation
            /// posts it first.
            /// </summary>
            public static ValneZa.Issue.IRO Create(ValneZa.Issue.TrackingSystem.Project.I iCurrentProject, ProcoreLink.IRO iLink, ProcoreLink.ProcoreObservation iObservation)
            {
                return new Concrete(iCurrentProject, iLink, iObservation);
            }
            /// <summary>
            /// Unlike ProcoreIssue, this class holds nothing back for commit: each attachment is
            /// sent straight to the existing observation by PATCH.
            /// </summary>
            private class Concrete : ValneZa.Issue.Base, Procore.Observation.I,
                                                Procore.Observation.IRO
            {
                ProcoreLink.ProcoreObservation mObservation;
                Procore.ProcoreLink.IRO mProcoreLink;
                private bool mTurnOffSectionBoxForScannerView = true;


                public Concrete(ValneZa.Issue.TrackingSystem.Project.I iCurrentProject, ProcoreLink.IRO iLink, ProcoreLink.ProcoreObservation iObservation)
                    : base(iCurrentProject)
                {
                    mObservation = iObservation;
                    mProcoreLink = iLink;
                }

                /// <summary>
                /// Server id, used in the PATCH path.
                /// </summary>
                public long Id
                {
                    get
                    {
                        return mObservation.id;
                    }
                }

                /// <summary>
                /// Sent back unchanged as the observation name in each PATCH.
                /// </summary>
                public string Name
                {
                    get
                    {
                        return mObservation.name;
                    }
                }

                #region Base class
                protected override bool vAddHTMLAttachment(Attachment.IRO iHTMLAttachment, FileInfo iFileInfo)
                {
                    return TryAddObservationAttachment(iHTMLAttachment, iFileInfo);
                }

                protected override bool vAddPlainTextAttachment(Attachment.IRO iTextAttachment, FileInfo iFileInfo)
                {
                    return TryAddObservationAttachment(iTextAttachment, iFileInfo);
                }

                protected override bool vAddImageAttachment(Attachment.IRO iImageAttachment, FileInfo iFileInfo)
                {
                    return TryAddObservationAttachment(iImageAttachment, iFileInfo);
                }

                protected override bool vAddViewPointAttachment(Attachment.IRO iViewPointAttachment, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
                {
                    // Viewpoints go up as ordinary images; the camera info and the section-box
                    // flag are not used for observations.
                    return vAddImageAttachment(iViewPointAttachment, iFileInfo);
                }
                private bool TryAddObservationAttachment(Attachment.IRO attachment, FileInfo iFileInfo)
                {
                    bool hasAttachmentBeenAdded = false;
                    // Only a Procore project supplies the project id the upload needs; otherwise
                    // the attachment is reported and false is returned.
                    if (GetProject() is Procore.Project.IRO procoreProject)
                    {
                        hasAttachmentBeenAdded = mProcoreLink.TryUploadAttachmentToObservation(procoreProject.Id, this, attachment, iFileInfo);
                    }
                    else
                    {
                        CONTRACTS.Fail("Bad cast to procore project.");
                    }
                    return hasAttachmentBeenAdded;
                }

                protected override bool vTurnOffSectionBoxForScannerView()
                {
                    return mTurnOffSectionBoxForScannerView;
                }

                protected override bool vCommit()
                {
                    // Each attachment was sent when it was added, so there is nothing left to
                    // post.
                    return true;
                }
                #endregion
            }
            public interface IRO
            {
                long Id
                {
                    get;
                }

                string Name
                {
                    get;
                }
            }
        }

        private static partial class Project
        {
            /// <summary>
            /// Wraps one project from the link's list; the ConcreteProcore reference is how the
            /// project reaches the link.
            /// </summary>
            public static Procore.Project.I Create(ProcoreLink.ProcoreProject procoreProject, ConcreteProcore concreteProcore)
            {
                return new ConcreteProject(procoreProject, concreteProcore);
            }
            private class ConcreteProject : ValneZa.Issue.TrackingSystem.Project.Base
                , Procore.Project.I
                , Procore.Project.IRO
            {
                public ConcreteProject(ProcoreLink.ProcoreProject iProject, ConcreteProcore concreteProcore)
                {
                    mProcoreProject = iProject;
                    mProcoreConcrete = concreteProcore;
                }
                #region Project.Base Class
                public override String Name
                {
                    get
                    {
                        // Null with a Fail when no project is wrapped.
                        string retString = null;
                        if (mProcoreProject != null)
                        {
                            retString = mProcoreProject.name;
                        }
                        else
                        {
                            CONTRACTS.Fail("Procore project name is null.");
                        }
                        return retString;
                    }
                }

                public long Id
                {
                    get
                    {
                        // 0 when no project is wrapped.
                        long projId = 0;
                        if (mProcoreProject != null)
                        {
                            projId = mProcoreProject.id;
                        }
                        return projId;
                    }
                }

                /// <summary>
                /// Builds a local ProcoreIssue from the source's title, multi-line description,
                /// host document and product; no request is made until the issue commits. A null
                /// source gives null.
                /// </summary>
                protected override ValneZa.Issue.IRO vCreateNewIssue(ValneZa.Issue.Source.IRO issueSource)
                {
                    ValneZa.Issue.IRO newIssue = null;
                    if (issueSource != null)
                    {
                        ProcoreLink.IRO procoreLink = GetProcoreLink();
                        SelriLia.CONTRACTS.Assert(procoreLink != null, "BIMTrackLink is null.");
                        string desc = issueSource.GetDescription(System.Environment.NewLine);
                        newIssue = Procore.ProcoreIssue.Create(this, procoreLink, issueSource.Title, desc, issueSource.HostDocumentFileName, issueSource.HostDocumentFileUUID, issueSource.GetProduct());
                        SelriLia.CONTRACTS.Assert(newIssue != null, "Issue/Observation should not be null after creation.");
                    }
                    else
                    {
                        CONTRACTS.Fail("issue source was null.");
                    }
                    return newIssue;
                }

                /// <summary>
                /// Unlike vCreateNewIssue, this posts to the server at once: it resolves the link's
                /// observation type, creates the observation and wraps the result. If no type is
                /// found, obs stays null and is wrapped as null after the assertions.
                /// </summary>
                protected override ValneZa.Issue.IRO vCreateNewObservation(ValneZa.Issue.Source.IRO observationSource)
                {
                    SelriLia.CONTRACTS.Assert(mProcoreConcrete != null, "BIMTrackConcrete is null");
                    SelriLia.CONTRACTS.Assert(observationSource != null, "Issue is null");
                    SelriLia.CONTRACTS.Assert(mProcoreProject != null, "Project Id is null.");
                    ProcoreLink.IRO procoreLink = GetProcoreLink();
                    SelriLia.CONTRACTS.Assert(procoreLink != null, "BIMTrackLink is null.");


                    // Resolved once per link and then reused for every project afterwards.
                    long? issueTypeId = procoreLink.GetIssueTypeId(mProcoreProject.id);
                    ProcoreLink.ProcoreObservation obs = null;
                    if (issueTypeId != null)
                    {
                        string desc = observationSource.GetDescription(System.Environment.NewLine);
                        obs = procoreLink.CreateObservation(observationSource.Title, desc, mProcoreProject, issueTypeId);
                    }
                    else
                    {
                        CONTRACTS.Fail("issue type id is null, this is required to create an issue.");
                    }

                    SelriLia.CONTRACTS.Assert(obs != null, "Observation should be created by now.");

                    ValneZa.Issue.IRO newObservation = Procore.Observation.Create(this, procoreLink, obs);
                    SelriLia.CONTRACTS.Assert(newObservation != null, "Issue/Observation should not be null after creation.");
                    return newObservation;
                }

                protected override void vDestroyIssue(ValneZa.Issue.IRO issue)
                {
                    // Not sure of a way to destroy an issue.
                    SelriLia.CONTRACTS.FailNotImplemented();
                }
                #endregion

                private ProcoreLink.IRO GetProcoreLink()
                {
                    // Null when the project has no ConcreteProcore.
                    ProcoreLink.IRO procoreLink = null;
                    if (mProcoreConcrete != null)
                    {
                        procoreLink = mProcoreConcrete.GetProcoreLink();
                    }
                    return procoreLink;
                }

                /// <summary>
                /// This override and the next three return false, so any caller still using the
                /// project-level path gets a failure result.
                /// </summary>
                protected override bool vTryUploadPlainTextAttachment(Attachment.IRO iTextAttachment, ValneZa.Issue.IRO iCurrentIssue, FileInfo iFileInfo)
                {
                    CONTRACTS.Fail("Attachment to issues/observation are now handeled through issues/observation classes themselves.");
                    return false;
                }

                protected override bool vTryUploadHTMLAttachment(Attachment.IRO iHTMLAttachment, ValneZa.Issue.IRO iCurrentIssue, FileInfo iFileInfo)
                {
                    CONTRACTS.Fail("Attachment to issues/observation are now handeled through issues/observation classes themselves.");
                    return false;
                }

                protected override bool vTryUploadImageAttachment(Attachment.IRO iImageAttachment, ValneZa.Issue.IRO iCurrentIssue, FileInfo iFileInfo)
                {
                    CONTRACTS.Fail("Attachment to issues/observation are now handeled through issues/observation classes themselves.");
                    return false;
                }

                protected override bool vTryUploadViewPointAttachment(Attachment.IRO iViewPointAttachment, ValneZa.Issue.IRO iCurrentIssue, FileInfo iFileInfo, View3DInfo.I iCameraInfo, bool iAddSectionBox)
                {
                    CONTRACTS.Fail("Attachment to issues/observation are now handeled through issues/observation classes themselves.");
                    return false;
                }
                #region Members
                /// <summary>
                /// Project data from the link; Name and Id read it live.
                /// </summary>
                ProcoreLink.ProcoreProject mProcoreProject;
                /// <summary>
                /// The route to the link, used through GetProcoreLink.
                /// </summary>
                ConcreteProcore mProcoreConcrete;
                #endregion
            }

            /// <summary>
            /// Exposes only the project id, which the issue and observation classes cast to and use
            /// in their requests.
            /// </summary>
            public interface IRO
            {
                long Id
                {
                    get;
                }
            }
        }
    }
}
