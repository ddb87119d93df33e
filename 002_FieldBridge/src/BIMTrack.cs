/*
 * Connects the issue-tracking framework to the BIM Track web service. Initialize registers a
 * factory, and every interface it builds wraps one shared ConcreteBIMTrack. That object logs in
 * through an OAuth code flow with PKCE shown in an embedded browser dialog, then lists hubs and
 * the projects of the active hub. Projects create issues on the server, wrap them, and route
 * attachment and viewpoint uploads back through the same ConcreteBIMTrackLink, which sends every
 * REST call with a bearer token. The link reads and stores tokens only through callbacks into
 * ConcreteBIMTrack. A login must succeed and a hub must be active before projects, issue types or
 * issue calls can build valid resource paths.
 */
using SelriLia;
using ValneZa;
using RestSharp;
using RestSharp.Serialization.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using TokenAccessInformation = ValneZa.Issue.TrackingSystem.TokenAccessInformation;
using ProjectGroup = ValneZa.Issue.TrackingSystem.ProjectGroup;
using Issue = ValneZa.Issue;

namespace FieldBridge
{
    /// <summary>
    /// This is where the api tokens are set for BIMTrack.
    /// </summary>
    static partial class BIMTrack
    {
        /// <summary>
        /// Holds the one ConcreteBIMTrack behind every interface the factory builds, so the link,
        /// its browser dialog and its code verifier persist between calls. It stays null until
        /// CreateOrGetBIMTrackSingleton first runs.
        /// </summary>
        private static ConcreteBIMTrack mBIMTrackObject = null;
        private const string mIssueTrackingSystemDisplayName = "BIMTrack";
        /// <summary>
        /// Passed to the factory and also returned by vGetScriptingName, so both places report the
        /// same name.
        /// </summary>
        private const string SCRIPTING_NAME = "BIMTrack";
        /// <summary>
        /// Given to FactoryTrackingSystemInterface.Create as its third argument when each interface
        /// is built.
        /// </summary>
        private const Boolean ALWAYS_CREATE_MENU = true;

        /// <summary>
        /// Only registers GetBIMTrackInterface as a delegate. Nothing is created until the factory
        /// calls that delegate, which makes the first call the point where the singleton and its
        /// link come into being.
        /// </summary>
        internal static void Initialize()
        {
            Issue.TrackingSystem.FactoryTrackingSystemInterface.RegisterTrackingSystemInterface(GetBIMTrackInterface);
        }

        private static Issue.TrackingSystem.I GetBIMTrackInterface()
        {
            // Each call builds a new APIBase and interface, but they all wrap the object returned
            // by CreateOrGetBIMTrackSingleton, so they share one login session.
            var lIssueTrackingSystemAPI = new Issue.TrackingSystem.APIBase(CreateOrGetBIMTrackSingleton());
            return Issue.TrackingSystem.FactoryTrackingSystemInterface.Create(
                            SCRIPTING_NAME,
                            lIssueTrackingSystemAPI,
                            ALWAYS_CREATE_MENU);
        }

        /// <summary>
        /// Creates the tracking object lazily on the first call; every later call returns the same
        /// instance stored in mBIMTrackObject.
        /// </summary>
        public static Issue.TrackingSystem.Imp.Base CreateOrGetBIMTrackSingleton()
        {
            if (mBIMTrackObject == null)
            {
                mBIMTrackObject = new ConcreteBIMTrack();
            }
            return mBIMTrackObject;
        }

        /// <summary>
        /// Adapts the framework's tracking-system hooks to BIM Track. Hubs form the project-group
        /// level, projects are fetched for the active hub, and all network work is delegated to the
        /// link created in the constructor.
        /// </summary>
        private class ConcreteBIMTrack : Issue.TrackingSystem.Imp.Base
        {

            /// <summary>
            /// Created once in the constructor and handed to hubs and projects through
            /// GetBIMTrackLink, so every request shares its browser, code verifier and token
            /// callbacks.
            /// </summary>
            private BIMTrackLink.IRO mBimTrackLink;

            /// <summary>
            /// The current list of projects.
            /// </summary>
            private List<Issue.TrackingSystem.Project.I> mProjectList;

            public ConcreteBIMTrack()
            {
                mProjectList = new List<Issue.TrackingSystem.Project.I>();
                // The link never keeps a token of its own. It reads the token through
                // GetAccessToken and IsAccessTokenNull and stores new token information through
                // SetTokenAccessInformation, all on this object, and it asks IsSessionActive
                // before listing hubs.
                mBimTrackLink = BIMTrackLink.Create(GetAccessToken, SetTokenAccessInformation, IsAccessTokenNull, IsSessionActive);
            }

            protected override string vGetCreateIssueToolTip()
            {
                var lStringBuilder = new StringBuilder();
                lStringBuilder.Append("Creates an Issue in BIMTrack for each item selected in the table using current view settings(WYSIWYG).");
                return lStringBuilder.ToString();
            }

            protected override string vGetObservationToolTip()
            {
                System.Text.StringBuilder lStringBuilder = new System.Text.StringBuilder();
                lStringBuilder.AppendLine("Creates an Observation in BIMTrack for each item selected in the table using current view settings(WYSIWYG).");
                return lStringBuilder.ToString();
            }

            protected override Boolean vIsInternalOnly()
            {
                return false;
            }

            /// <summary>
            /// OAuthLogin shows a modal browser dialog and returns when it closes. Success is
            /// judged only by whether a token was stored during that time, not by the link's own
            /// login flag.
            /// </summary>
            protected override Boolean vLogin(bool isFirstAttempt)
            {
                mBimTrackLink.OAuthLogin();
                var lLoginSuccessful = false;
                if (!IsAccessTokenNull())
                {
                    lLoginSuccessful = true;
                }
                return lLoginSuccessful;
            }

            protected override Boolean vLogout()
            {
                // Success means the end-session redirect cleared the stored token before the
                // dialog closed.
                return mBimTrackLink.OAuthLogout();
            }

            protected override Boolean vNeedsLogoutButton()
            {
                return true;
            }

            /// <summary>
            /// Fetches the projects of the active hub and wraps each in a BIMTrack.Project. Null
            /// wrappers are skipped, and with no active hub the result is empty after a contract
            /// failure.
            /// </summary>
            protected override IEnumerable<Issue.TrackingSystem.Project.I> vGetProjects()
            {
                var lProjectList = new List<Issue.TrackingSystem.Project.I>();

                Hub.I lActiveHub = GetActiveHub();
                if (lActiveHub != null)
                {
                    // A null list, which the link returns after any non-OK status or failed parse,
                    // leaves the result empty.
                    var lBIMTrackProjectList = mBimTrackLink.GetListOfProjects(lActiveHub.Id);
                    if (lBIMTrackProjectList != null)
                    {
                        foreach (BIMTrackLink.BIMTrackProject lBIMTrackProject in lBIMTrackProjectList)
                        {
                            var lProject = BIMTrack.Project.Create(lBIMTrackProject, this);
                            if (lProject != null)
                            {
                                lProjectList.Add(lProject);
                            }
                        }
                    }
                }
                else
                {
                    SelriLia.CONTRACTS.Fail("Active hub is null.");
                }
                // The cache read by vGetListOfProjectsFromIssueTrackingSystem is replaced on every
                // call, even by an empty list, so stale projects from another hub do not linger.
                mProjectList = lProjectList;
                return lProjectList;
            }

            private Hub.I GetActiveHub()
            {
                // The active project group is one of the hubs from vGetProjectGroupList. A null
                // group, or one that is not a Hub.I, gives null here, and the assert reports it.
                var lCurrentHub = GetActiveProjectGroup() as Hub.I;
                CONTRACTS.Assert(lCurrentHub != null, "Down conversion from Project group to hub returned null.");
                return lCurrentHub;
            }

            /// <summary>
            /// Read by ConcreteProject.HubId each time, so every project's hub id follows whatever
            /// hub is active when a request is built.
            /// </summary>
            internal int? GetActiveHubId()
            {
                int? lCurrentHubId = null;
                Hub.I lCurrentHub = GetActiveHub();
                if (lCurrentHub != null)
                {
                    lCurrentHubId = lCurrentHub.Id;
                }
                return lCurrentHubId;
            }

            protected override void vResetSession()
            {
            }

            internal BIMTrackLink.IRO GetBIMTrackLink()
            {
                return mBimTrackLink;
            }

            /// <summary>
            /// Builds the Projects menu with the items computed now as its initial content, and
            /// also registers CreateListOfProjects itself as a delegate on the menu. Enablement is
            /// decided by IsProjectMenuEnabled.
            /// </summary>
            protected override MenuViewModel.I vGetProjectsMenu(DialogViewModel.I iDialogVM)
            {
                var lCurrentProjectMenuTriggeredAction = CreateListOfProjects();
                var lProjectMenu = MenuViewModel.Create(ControlInfo.Create(
                            "Projects",
                            "Projects",
                            "BIMTrackProjectsMenu"),
                        lCurrentProjectMenuTriggeredAction,
                        iDialogVM,
                        true);

                lProjectMenu.Add(CreateListOfProjects);
                lProjectMenu.SetIsEnabledMethod(IsProjectMenuEnabled);
                return lProjectMenu;
            }

            protected override List<ExecutableItem.I> vCreateListOfProjects()
            {
                return CreateListOfExecutableItemsFromIssueTrackingSystemProjects();
            }

            /// <summary>
            /// Returns the cache filled by the most recent vGetProjects call; it is empty before
            /// that first call.
            /// </summary>
            protected override List<Issue.TrackingSystem.Project.I> vGetListOfProjectsFromIssueTrackingSystem()
            {
                return mProjectList;
            }

            /// <summary>
            /// After login no hub is selected, so the user must pick a hub before any project list
            /// can be fetched.
            /// </summary>
            protected override void vFillFirstListAfterLoginSuccessful()
            {
                SetActiveProjectGroup(null);
            }

            protected override Boolean vNeedsCreateIssueButton(Product.I iProduct)
            {
                return true;
            }

            protected override Boolean vNeedsCreateObservationButton()
            {
                return false;
            }

            /// <summary>
            /// True makes hubs the level above projects, which is why vGetProjectGroupList and
            /// GetActiveHub exist.
            /// </summary>
            protected override Boolean vIsProjectGroupLevelNeeded()
            {
                return true;
            }

            /// <summary>
            /// The link posts a refresh-token grant and stores the result through the token
            /// callback; nothing is returned here.
            /// </summary>
            protected override void vRefreshAccessToken(TokenAccessInformation tokenInfo)
            {
                mBimTrackLink.RefreshAccessToken(tokenInfo);
            }

            protected override string vGetScriptingName()
            {
                return SCRIPTING_NAME;
            }

            /// <summary>
            /// Wraps each hub from the link. The list is empty when the session is inactive, the
            /// call fails or parsing fails, because the link then returns null.
            /// </summary>
            protected override List<ProjectGroup.I> vGetProjectGroupList()
            {
                var lHubList = new List<ProjectGroup.I>();
                var lBIMTrackHubList = mBimTrackLink.GetListOfHubs();
                if (lBIMTrackHubList != null)
                {
                    foreach (var lBimTrackHub in lBIMTrackHubList)
                    {
                        var lHub = BIMTrack.Hub.Create(lBimTrackHub, this);
                        if (lHub != null)
                        {
                            lHubList.Add(lHub);
                        }
                    }
                }
                return lHubList;
            }
            protected override string vGetProjectsGroupMenuLoggingName()
            {
                return "BIMTrackHubsMenu";
            }

            protected override string vGetProjectsGroupMenuName()
            {
                return "Hubs";
            }

            protected override string vGetSystemSpecificMessageToAppend()
            {
                return null;
            }
        }

        private static partial class Hub
        {
            /// <summary>
            /// Wraps a hub from the link together with its owning tracking object; no validation is
            /// done here.
            /// </summary>
            public static I Create(BIMTrackLink.BIMTrackHub iHub, ConcreteBIMTrack iBIMTrackConcrete)
            {
                return new ConcreteHub(iHub, iBIMTrackConcrete);
            }

            /// <summary>
            /// Is a container to track issues.
            /// </summary>
            private class ConcreteHub : ProjectGroup.I, I, IRO
            {

                private List<Issue.TrackingSystem.Project.I> mProjectList = new List<Issue.TrackingSystem.Project.I>();

                /// <summary>
                /// The parsed hub. Name and Id read from it and report a contract failure when it
                /// is null.
                /// </summary>
                private BIMTrackLink.BIMTrackHub mHub;

                private ConcreteBIMTrack mBIMTrackConcrete;


                public ConcreteHub(BIMTrackLink.BIMTrackHub iHub, ConcreteBIMTrack iBIMTrackConcrete)
                {
                    mBIMTrackConcrete = iBIMTrackConcrete;
                    mHub = iHub;
                }


                /// <summary>
                /// Returns null and raises a contract failure when no hub was supplied.
                /// </summary>
                public string Name
                {
                    get
                    {
                        string lName = null;
                        if (mHub != null)
                        {
                            lName = mHub.Name;
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("BIMTrack Hub is null.");
                        }
                        return lName;
                    }
                }

                /// <summary>
                /// Nullable so a missing hub gives null instead of an exception; GetActiveHubId
                /// passes this value on to projects.
                /// </summary>
                public int? Id
                {
                    get
                    {
                        int? lId = null;
                        if (mHub != null)
                        {
                            lId = mHub.Id;
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("BIMTrack Hub is null.");
                        }
                        return lId;

                    }
                }
            }

            /// <summary>
            /// Exposes only the hub id, the one value other code reads from a hub.
            /// </summary>
            public interface IRO
            {
                int? Id
                {
                    get;
                }
            }
        }

        private static partial class BIMTrackIssue
        {
            /// <summary>
            /// Wraps a created BIM Track issue so the framework can attach files to it through its
            /// project.
            /// </summary>
            public static Issue.IRO Create(Issue.TrackingSystem.Project.I iCurrentProject, BIMTrackLink.BIMTrackIssue iIssue)
            {
                return new ConcreteBIMTrackIssue(iCurrentProject, iIssue);
            }

            /// <summary>
            /// Is a container to track issues.
            /// </summary>
            private class ConcreteBIMTrackIssue : Issue.Base, I, IRO
            {
                private BIMTrackLink.BIMTrackIssue mIssue;

                /// <summary>
                /// Never changed after construction in this class, so every issue asks for the
                /// section box to be turned off for scanner views.
                /// </summary>
                private Boolean mTurnOffSectionBoxForScannerView = true;


                public ConcreteBIMTrackIssue(Issue.TrackingSystem.Project.I iCurrentProject, BIMTrackLink.BIMTrackIssue iIssue) : base(iCurrentProject)
                {
                    mIssue = iIssue;
                }

                /// <summary>
                /// The server id of the issue. Project upload and delete methods cast issues to
                /// BIMTrackIssue.IRO to read it.
                /// </summary>
                public int? Id
                {
                    get
                    {
                        int? lId = null;
                        if (mIssue != null)
                        {
                            lId = mIssue.Id;
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("Field issue is null.");
                        }
                        return lId;
                    }
                }

                /// <summary>
                /// GetProject returns the project passed to the constructor. Each add call goes
                /// back through that project's vTryUpload methods, which reach the link with this
                /// issue's id.
                /// </summary>
                protected override Boolean vAddPlainTextAttachment(Issue.Attachment.IRO iTextAttachment, FileInfo iFileInfo)
                {
                    return GetProject().TryUploadPlainTextAttachment(iTextAttachment, this, iFileInfo);
                }

                protected override Boolean vAddHTMLAttachment(Issue.Attachment.IRO iHTMLAttachment, FileInfo iFileInfo)
                {
                    return GetProject().TryUploadHTMLAttachment(iHTMLAttachment, this, iFileInfo);
                }

                protected override Boolean vAddImageAttachment(Issue.Attachment.IRO iImageAttachment, FileInfo iFileInfo)
                {
                    return GetProject().TryUploadImageAttachment(iImageAttachment, this, iFileInfo);
                }

                protected override Boolean vAddViewPointAttachment(
                    Issue.Attachment.IRO iViewPointAttachment,
                    FileInfo iFileInfo,
                    View3DInfo.I iCameraInfo,
                    Boolean iAddSectionBox)
                {
                    // Camera info and the section-box flag travel unchanged to the project, which
                    // builds the viewpoint request.
                    return GetProject().TryUploadViewPointAttachment(iViewPointAttachment, this, iFileInfo, iCameraInfo, iAddSectionBox);
                }


                protected override Boolean vTurnOffSectionBoxForScannerView()
                {
                    return mTurnOffSectionBoxForScannerView;
                }

                /// <summary>
                /// Nothing is sent at commit time, because the issue already exists on the server
                /// once vCreateNewIssue has returned it.
                /// </summary>
                protected override Boolean vCommit()
                {
                    return true;
                }
            }

            public interface IRO
            {
                int? Id
                {
                    get;
                }
            }
        }

        public static class BIMTrackLink
        {
            /// <summary>
            /// Builds the link with the four token and session callbacks; the link stores them and
            /// calls them on demand.
            /// </summary>
            public static IRO Create(Func<String> iGetAccessToken, Action<TokenAccessInformation> iSetTokenAccessInformation, Func<bool> iIsAccessTokenNull, Func<bool> iIsSessionActiveFunction)
            {
                return new ConcreteBIMTrackLink(iGetAccessToken, iSetTokenAccessInformation, iIsAccessTokenNull, iIsSessionActiveFunction);
            }

            /// <summary>
            /// The types below are shapes for JSON responses; only the listed properties are read
            /// from them.
            /// </summary>
            public class BIMTrackIssue
            {
                public int Id { get; private set; }
            }

            public class IssueType
            {
                public int Id { get; private set; }

                public string Name { get; private set; }
            }

            public class BIMTrackProject
            {
                public int Id { get; private set; }

                public string Name { get; private set; }

                /// <summary>
                /// Issue types of a project, searched by exact name in GetIssueTypeId.
                /// </summary>
                public List<IssueType> Types { get; private set; }
            }

            public class BIMTrackHub
            {
                public int Id { get; private set; }

                public string Name { get; private set; }
            }

            /// <summary>
            /// Its Id is read by GetUploadViewPointImageResource to build the image path.
            /// </summary>
            public class ViewPoint
            {
                public int Id { get; private set; }
            }

            private class ConcreteBIMTrackLink : IRO
            {
                /// <summary>
                /// The REST host comes from an environment variable when set, otherwise from the
                /// built-in default. Being static readonly, it is read once per process.
                /// </summary>
                private static readonly string mBaseURL = Environment.GetEnvironmentVariable("VERITY_BIMTRACK_API_URL") ?? "https://api.bimtrackapp.co";
                private const string mClientId = "YOUR_CLIENT_ID";
                private const string mClientSecret = "YOUR_CLIENT_SECRET";
                /// <summary>
                /// offline_access is the OAuth scope that asks for a refresh token, which
                /// RefreshAccessToken later depends on.
                /// </summary>
                private const string mScope = "BIMTrack_Api offline_access";
                /// <summary>
                /// Host of the authorize, token and end-session endpoints, chosen the same way as
                /// the REST host.
                /// </summary>
                private static readonly string mAuthUrl = Environment.GetEnvironmentVariable("VERITY_BIMTRACK_AUTH_URL") ?? "https://auth.bimtrackapp.co";

                /// <summary>
                /// The authorization server redirects here after login. Browser_Navigated takes the
                /// code from that URL's query, and the same value must be sent again in the token
                /// exchange.
                /// </summary>
                private const string mRedirectURI = "http://127.0.0.1";
                /// <summary>
                /// PKCE secret made once in the constructor. Every login from this link reuses it,
                /// and ExchangeForAccessToken must send the same value whose hash OAuthLogin put in
                /// the challenge.
                /// </summary>
                private string mCodeVerifier;

                /// <summary>
                /// Hosts the login and logout pages. Browser_Navigated closes it, and replaces it
                /// after logout.
                /// </summary>
                private WebBrowserLogin mBrowser;
                /// <summary>
                /// Set false at the start of each login and true only when the token exchange
                /// yields an access token.
                /// </summary>
                private Boolean mLoginSuccessful;

                private Func<String> mGetAccessToken;
                private Action<TokenAccessInformation> mSetAccessTokenInformation;
                private Func<bool> mIsSessionActiveFunction;
                private Func<bool> mIsAccessTokenNull;

                /// <summary>
                /// Camera positions, scales and section boxes are converted into this unit before
                /// they are sent.
                /// </summary>
                private Units mBimTrackAPIStandardUnit = Units.Meters();
                /// <summary>
                /// Member names here and in the classes below become keys in the viewpoint JSON, so
                /// renaming them changes the request body.
                /// </summary>
                private class BIMTrackPerspectiveCamera
                {
                    public Point3D CameraPosition;
                    public Vector3D CameraDirection;
                    public Vector3D CameraUpVector;
                    public Double FieldOfView;
                }
                private class BIMTrackOrthogonalCamera
                {
                    public Point3D CameraPosition;
                    public Vector3D CameraDirection;
                    public Vector3D CameraUpVector;
                    public Double ViewToWorldScale;
                }
                /// <summary>
                /// Sent only when a section box is requested and obtainable; otherwise
                /// ViewpointViewState stays null.
                /// </summary>
                private class BIMTrackViewPointViewState
                {
                    public String ClipMode;
                    public ISectionBox SectionBox;
                }
                private class BIMTrackElement
                {
                    public String IfcGuid;
                }
                /// <summary>
                /// Names the element the viewpoint points at, identified by its IFC GUID.
                /// </summary>
                private class BIMTrackPinpoint
                {
                    public String Name;
                    public BIMTrackElement Element1;
                }
                /// <summary>
                /// Serialized as the viewpointMetadata body in CreateIssueViewPoint. Only one of
                /// the two camera members is filled for an orthographic or a perspective view.
                /// </summary>
                private class ViewPointToCreate
                {
                    // Vanilla VP objects 
                    public String ViewType;
                    public BIMTrackPerspectiveCamera PerspectiveCamera;
                    public BIMTrackOrthogonalCamera OrthogonalCamera;
                    public BIMTrackViewPointViewState ViewpointViewState;
                    public BIMTrackPinpoint Pinpoint;
                    public String ViewName;
                    public String ModelName;
                }

                public ConcreteBIMTrackLink(Func<String> iGetAccessToken, Action<TokenAccessInformation> iSetTokenAccessInformation, Func<bool> iIsAccessTokenNull, Func<bool> iIsSessionActiveFunction)
                {
                    mBrowser = new WebBrowserLogin();
                    // 32 random bytes become a 43-character base64url string, within the 43 to 128
                    // characters PKCE allows.
                    mCodeVerifier = RandomDataBase64url(32);
                    mGetAccessToken = iGetAccessToken;
                    mSetAccessTokenInformation = iSetTokenAccessInformation;
                    mIsAccessTokenNull = iIsAccessTokenNull;
                    mIsSessionActiveFunction = iIsSessionActiveFunction;
                }

                public Boolean IsLoginSuccessful()
                {
                    return mLoginSuccessful;
                }

                /// <summary>
                /// Posts a new issue with form fields to the project's issues path. Only a 201
                /// Created response is parsed; any other status or a failed parse returns null,
                /// which vCreateNewIssue reports.
                /// </summary>
                public BIMTrackIssue CreateIssue(string title, string description, int? projectId, int? hubId, int? issueTypeId)
                {
                    BIMTrackIssue lBimTrackIssue = null;
                    var request = new RestRequest();
                    // The argument order is project then hub; for hub 5 and project 12 this gives
                    // /v2/hubs/5/projects/12/issues.
                    var resource = GetCreateIssueResource(projectId, hubId);
                    var method = Method.POST;
                    var client = GetRestClient(resource, method, out request);

                    request.AddParameter("Title", title);
                    request.AddParameter("Description", description);
                    request.AddParameter("TypeId", issueTypeId);
                    request.AddParameter("Confidentiality", "");

                    var response = client.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        try
                        {
                            lBimTrackIssue = new JsonDeserializer().Deserialize<BIMTrackIssue>(response);
                        }
                        catch
                        {
                            SelriLia.CONTRACTS.Fail("Couldn't deserialize the rest response.");
                        }
                    }

                    return lBimTrackIssue;
                }

                /// <summary>
                /// Creates a viewpoint on an issue: the camera, pinpoint and optional section box
                /// go as a JSON body next to the image file. Success means a 201 Created response.
                /// </summary>
                public Boolean CreateIssueViewPoint(int? bimTrackIssueId, int? projectId, int? hubId, Issue.Attachment.IRO viewPointAttachment,
                    FileInfo iFileInfo, View3DInfo.I iCameraInfo, Boolean iAddSectionBox)
                {
                    bool lViewPointCreated = false;
                    var request = new RestRequest
                    {
                        AlwaysMultipartFormData = true
                    };
                    var method = Method.POST;
                    var resource = GetCreateViewpointResource(bimTrackIssueId, projectId, hubId);
                    var client = GetRestClient(resource, method, out request);

                    // Camera info, the attachment's source and its product are all needed for the
                    // JSON part. When any is missing, only a contract failure is raised, and the
                    // request still goes out carrying just the file.
                    CONTRACTS.Assert(iCameraInfo != null, "Camera Information is null.");
                    if (iCameraInfo != null)
                    {
                        View3DInfo.ViewMode mode = iCameraInfo.GetCurrentViewMode();
                        Point3D cameraPosition = new Point3D();
                        Product.I lIssueTrackingSystemUsableProduct = null;
                        Issue.Source.IRO attachmentSource = viewPointAttachment.GetSource();
                        if (attachmentSource != null)
                        {
                            lIssueTrackingSystemUsableProduct = attachmentSource.GetProduct();
                            if (lIssueTrackingSystemUsableProduct != null)
                            {
                                // Converts the framework camera into the API's meter unit using
                                // the product, so the position and scale come from this object
                                // rather than from iCameraInfo directly.
                                var viewpointCameraData = ViewpointCameraDataBIMTrack.Create(iCameraInfo, mBimTrackAPIStandardUnit, lIssueTrackingSystemUsableProduct);
                                cameraPosition = viewpointCameraData.GetCameraPosition();

                                Vector3D lLookDirection = iCameraInfo.GetLookDirection();
                                Vector3D lUpDirection = iCameraInfo.GetUpDirection();

                                BIMTrackPerspectiveCamera lPerspectiveCamera = new BIMTrackPerspectiveCamera();
                                BIMTrackOrthogonalCamera lOrthogonalCamera = new BIMTrackOrthogonalCamera();


                                // Orthographic views send a scale and a null perspective camera.
                                // Perspective views send a field of view and a null orthogonal
                                // camera.
                                if (mode == View3DInfo.ViewMode.Orthographic)
                                {
                                    lOrthogonalCamera.CameraPosition = cameraPosition;
                                    lOrthogonalCamera.CameraDirection = lLookDirection;
                                    lOrthogonalCamera.CameraUpVector = lUpDirection;
                                    lOrthogonalCamera.ViewToWorldScale = viewpointCameraData.GetViewToWorldScale();
                                    lPerspectiveCamera = null;
                                }
                                else if (mode == View3DInfo.ViewMode.Perspective)
                                {
                                    lPerspectiveCamera.CameraPosition = cameraPosition;
                                    lPerspectiveCamera.CameraDirection = lLookDirection;
                                    lPerspectiveCamera.CameraUpVector = lUpDirection;
                                    // The framework gives the full view angle in radians while
                                    // this field takes half of it in degrees. For example, π/2
                                    // radians becomes 90 degrees and is sent as 45.
                                    Double lFullAngleViewDegrees = viewpointCameraData.GetFullAngleFieldOfView() * 180 / System.Math.PI;
                                    lPerspectiveCamera.FieldOfView = lFullAngleViewDegrees / 2;
                                    lOrthogonalCamera = null;
                                }

                                // The JSON itself is added below as a body parameter with an
                                // explicit content type.
                                request.RequestFormat = DataFormat.Json;
                                var viewpointToCreate = new ViewPointToCreate
                                {
                                    ViewType = "ThreeD",
                                    PerspectiveCamera = lPerspectiveCamera,
                                    OrthogonalCamera = lOrthogonalCamera,
                                    ViewName = iFileInfo.Name
                                };

                                // Get Element guid for ifc
                                var bimTrackViewPointAttachment = viewPointAttachment as Issue.Attachment.ViewPoint;
                                Guid lElementGuid = bimTrackViewPointAttachment.GetGuid();
                                viewpointToCreate.Pinpoint = new BIMTrackPinpoint
                                {
                                    Element1 = new BIMTrackElement()
                                };
                                // The attachment GUID, in its standard string form, is converted
                                // to the IFC form the pinpoint element uses.
                                viewpointToCreate.Pinpoint.Element1.IfcGuid = GuidConverter.GuidToIfcId(lElementGuid.ToString());

                                viewpointToCreate.Pinpoint.Name = bimTrackViewPointAttachment.GetTitle();

                                // Both the caller's flag and a non-null box are needed. If the box
                                // cannot be built, the viewpoint is sent without view state.
                                if (iAddSectionBox)
                                {
                                    ISectionBox lBimTrackSectionBox = GetBIMTrackSectionBox(bimTrackViewPointAttachment, mBimTrackAPIStandardUnit);
                                    if (lBimTrackSectionBox != null)
                                    {
                                        viewpointToCreate.ViewpointViewState = new BIMTrackViewPointViewState();
                                        viewpointToCreate.ViewpointViewState.ClipMode = "SectionBox";
                                        viewpointToCreate.ViewpointViewState.SectionBox = lBimTrackSectionBox;
                                    }
                                }

                                // The whole ViewPointToCreate goes in as one JSON body part named
                                // viewpointMetadata.
                                request.AddParameter("viewpointMetadata", new JsonSerializer().Serialize(viewpointToCreate), "application/json", ParameterType.RequestBody);
                            }
                            else
                            {
                                SelriLia.CONTRACTS.Fail("Product null");
                            }
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("Source is null");
                        }
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail("Camera info is null.");
                    }

                    // The part name is the file's short name and its content is read from the full
                    // path.
                    request.AddFile(iFileInfo.Name, iFileInfo.FullName);
                    var response = client.Execute(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        lViewPointCreated = true;
                    }

                    return lViewPointCreated;
                }

                /// <summary>
                /// Builds the section box from the attachment's oriented bounding box, using the
                /// attachment source's product and the given unit. It returns null with a contract
                /// failure when the source or product is missing.
                /// </summary>
                private ISectionBox GetBIMTrackSectionBox(Issue.Attachment.ViewPoint attachmentAsViewPoint, Units iBimTrackAPIStandardUnit)
                {
                    OrientedBoundingBox lObb = attachmentAsViewPoint.GetSectionBox();
                    ISectionBox lSectionBox = null;

                    Issue.Source.IRO lAttachmentSource = attachmentAsViewPoint.GetSource();
                    if (lAttachmentSource != null)
                    {
                        Product.I lProduct = lAttachmentSource.GetProduct();
                        if (lProduct != null)
                        {
                            lSectionBox = IssueTrackingSystemSectionBox.Create(lProduct, lObb, iBimTrackAPIStandardUnit);
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("Product is null");
                        }
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail("Source is null");
                    }
                    return lSectionBox;
                }

                /// <summary>
                /// Deletes an issue through the archived-issues path, so it expects the issue to be
                /// archived already, as vDestroyIssue does first. Only 200 OK counts as success.
                /// </summary>
                public Boolean TryDestroyIssue(int? hubId, int? projectId, int? issueId)
                {
                    bool lSuccess = false;
                    var request = new RestRequest();
                    var method = Method.DELETE;
                    var resource = GetDestroyIssueResource(hubId, projectId, issueId);
                    var client = GetRestClient(resource, method, out request);

                    var response = client.Execute(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        lSuccess = true;
                    }

                    return lSuccess;
                }

                /// <summary>
                /// Archives an issue by sending ArchiveIssue=true with PATCH to the issue's own
                /// path; only 200 OK counts.
                /// </summary>
                public Boolean TryArchiveIssue(int? hubId, int? projectId, int? issueId)
                {
                    bool lArchived = false;
                    var request = new RestRequest();
                    var resource = GetArchiveIssueResource(issueId, hubId, projectId);
                    var method = Method.PATCH;
                    var client = GetRestClient(resource, method, out request);

                    request.AddParameter("ArchiveIssue", true);
                    var response = client.Execute(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        lArchived = true;
                    }

                    return lArchived;
                }

                /// <summary>
                /// Posts one file to the issue's attachments path. A 401 starts a fresh login but
                /// still returns false, so the caller must upload again; any other status reports
                /// the status text.
                /// </summary>
                public Boolean TryUploadAttachment(int? hubId, int? projectId, int? issueId, Issue.Attachment.IRO attachment, FileInfo iFileInfo)
                {
                    bool lSuccess = false;

                    var request = new RestRequest();
                    var method = Method.POST;
                    var resource = GetUploadAttachmentResource(hubId, projectId, issueId);
                    var client = GetRestClient(resource, method, out request);
                    // Declares a multipart body; the file added next becomes its one part.
                    request.AddHeader("Content-Type", "multipart/form-data");
                    request.AddFile(iFileInfo.Name, iFileInfo.FullName);

                    var response = client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        lSuccess = true;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        SelriLia.CONTRACTS.Fail("Unauthorized login. Retry login.");
                        OAuthLogin();
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail(response.StatusDescription);
                    }

                    return lSuccess;
                }

                /// <summary>
                /// Fetches the project and returns the id of the first issue type whose name equals
                /// iIssueType exactly, case included. It returns null on no match, a non-OK status
                /// or a failed parse, and a 401 also starts a new login.
                /// </summary>
                public int? GetIssueTypeId(int? hubId, int? projectId, string iIssueType)
                {
                    String lAccessToken = mGetAccessToken();
                    CONTRACTS.Assert(lAccessToken != null, "Access Token is null.");

                    int? typeId = null;
                    // Unlike the other calls, the request is built here directly rather than
                    // through GetRestClient, so it can carry its own timeout.
                    var client = new RestClient(mBaseURL);
                    var request = new RestRequest();
                    // RestSharp timeouts are in milliseconds.
                    request.Timeout = 10000; // 10 seconds
                    request.Resource = GetProjectResource(hubId, projectId);
                    request.Method = Method.GET;
                    String lAccessTokenString = "Bearer " + lAccessToken;
                    // The bearer header is added whatever this assert reports; a token of another
                    // length is still sent.
                    CONTRACTS.Assert(lAccessToken.Length == 64, "AccessToken must have a length of 64.");
                    request.AddParameter("Authorization", lAccessTokenString, ParameterType.HttpHeader);

                    var response = client.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        try
                        {
                            var project = new JsonDeserializer().Deserialize<BIMTrackProject>(response);
                            // break keeps the first match when several types share a name.
                            foreach (var type in project.Types)
                            {
                                if (type.Name == iIssueType)
                                {
                                    typeId = type.Id;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            SelriLia.CONTRACTS.Fail("Couldn't deserialize the rest response.");
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        SelriLia.CONTRACTS.Fail("Unauthorized login. Retry login.");
                        OAuthLogin();
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail(response.StatusDescription);
                    }
                    return typeId;
                }

                /// <summary>
                /// Starts the authorization-code flow with PKCE and blocks in a modal browser
                /// dialog. The outcome arrives through Browser_Navigated, which exchanges the code
                /// and stores the tokens before the dialog closes.
                /// </summary>
                public void OAuthLogin()
                {
                    mLoginSuccessful = false;
                    // A fresh random state goes into each request; 32 bytes give 43 characters.
                    String lState = RandomDataBase64url(32);
                    String lCodeChallengeMethod = "S256";
                    // The challenge is the base64url form, without padding, of the SHA-256 hash of
                    // the verifier. The server later checks it against the verifier sent in
                    // ExchangeForAccessToken.
                    String lCodeChallenge = Base64urlencodeNoPadding(GetSHA256(mCodeVerifier));

                    // Creates the OAuth 2.0 authorization request.
                    string lAuthorizationRequest =
                        String.Format("{0}?response_type=code&redirect_uri={1}&client_id={2}&scope={3}&state={4}&code_challenge={5}&code_challenge_method={6}",
                        mAuthUrl + "/connect/authorize",
                        Uri.EscapeDataString(mRedirectURI),
                        mClientId,
                        mScope,
                        lState,
                        lCodeChallenge,
                        lCodeChallengeMethod);

                    // The browser is only replaced, never set to null, in this class, so this
                    // branch is reached only if the construction in the constructor or in
                    // Browser_Navigated yields null.
                    if (mBrowser != null)
                    {
                        // Opens browser with the URL.
                        mBrowser.Browser.Navigate(lAuthorizationRequest);
                        // Browser_Navigated picks the authorization code or the end-session id out
                        // of each navigated URL's query. It is attached once per browser, however
                        // often the login runs again on it.
                        mBrowser.Browser.Navigated -= Browser_Navigated;
                        mBrowser.Browser.Navigated += Browser_Navigated;
                        // Returns only when Browser_Navigated closes the form after a code
                        // arrives, or when the user closes it.
                        mBrowser.ShowDialog();
                    }
                    else
                    {
                        CONTRACTS.Fail("Browser is null.");
                    }
                }

                /// <summary>
                /// Opens the end-session page in the same dialog. Browser_Navigated is attached
                /// only in OAuthLogin, so the token is cleared here only if a login has already run
                /// on this browser instance.
                /// </summary>
                public Boolean OAuthLogout()
                {
                    mGetAccessToken();
                    // Creates the OAuth 2.0 authorization request.
                    string lAuthorizationRequest = mAuthUrl + "/connect/endsession";

                    // Opens browser with the URL.
                    mBrowser.Browser.Navigate(lAuthorizationRequest);
                    // Blocks until the end-session redirect closes the form or the user closes it.
                    mBrowser.ShowDialog();

                    Boolean lLogoutSuccessful = false;
                    // True only when Browser_Navigated saw an endSessionId and stored empty token
                    // information before the dialog closed.
                    if (mIsAccessTokenNull())
                    {
                        lLogoutSuccessful = true;
                    }
                    return lLogoutSuccessful;
                }

                /// <summary>
                /// Runs after each navigation of the login browser and acts only on redirects whose
                /// query carries a code, an endSessionId or an error_description.
                /// </summary>
                private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
                {
                    Dictionary<string, string> urlParameters = null;
                    string lAuthorizationCode = null;
                    string lEndSessionId = null;

                    // Uri.Query includes the leading '?', which is why '?' is also a delimiter
                    // below.
                    if (!string.IsNullOrEmpty(e.Url.Query))
                    {
                        urlParameters = ParseFragment(e.Url.Query, new[] { '&', '?' });
                    }

                    if (urlParameters != null)
                    {
                        // The checks are ordered: a code wins over an end-session id, and an error
                        // is reported only when neither is present.
                        if (urlParameters.ContainsKey("code"))
                        {
                            lAuthorizationCode = urlParameters["code"];
                        }
                        else if (urlParameters.ContainsKey("endSessionId"))
                        {
                            lEndSessionId = urlParameters["endSessionId"];
                        }
                        else if (urlParameters.ContainsKey("error_description"))
                        {
                            CONTRACTS.Fail(WebUtility.UrlDecode(urlParameters["error_description"]));
                        }
                    }

                    // Closing the form ends ShowDialog in OAuthLogin; the token exchange then runs
                    // inside this handler.
                    if (lAuthorizationCode != null)
                    {
                        mBrowser.Visible = false;
                        mBrowser.Browser.Stop();
                        mBrowser.Close();
                        ExchangeForAccessToken(lAuthorizationCode);
                    }
                    if (lEndSessionId != null)
                    {
                        mBrowser.Visible = false;
                        mBrowser.Browser.Stop();
                        mBrowser.Close();
                        // The closed form is replaced so a later login or logout has a browser to
                        // show. The new browser has no handler until OAuthLogin attaches one.
                        mBrowser = new WebBrowserLogin();
                        // Storing empty token information is what makes IsAccessTokenNull true,
                        // and that is how OAuthLogout reports success.
                        mSetAccessTokenInformation(new TokenAccessInformation());
                    }
                }

                /// <summary>
                /// Trades the authorization code for tokens at the token endpoint, using a
                /// form-encoded POST with the verifier from this instance. It stores whatever token
                /// information comes back and sets mLoginSuccessful from it.
                /// </summary>
                private void ExchangeForAccessToken(String code)
                {
                    string lAccessTokenRequest = String.Format("code={0}&code_verifier={1}&redirect_uri={2}&client_id={3}&client_secret={4}&grant_type=authorization_code",
                        code,
                        mCodeVerifier,
                        Uri.EscapeDataString(mRedirectURI),
                        mClientId,
                        mClientSecret
                        );


                    // The form body is sent as ASCII bytes, and ContentLength must equal this byte
                    // count.
                    var lAccessTokenRequestInBytes = Encoding.ASCII.GetBytes(lAccessTokenRequest);

                    // Creates the web request for obtaining an access token.
                    HttpWebRequest lAccessTokenWebRequest = (HttpWebRequest)WebRequest.Create(mAuthUrl + "/connect/token");
                    lAccessTokenWebRequest.Method = "POST";
                    lAccessTokenWebRequest.ContentType = "application/x-www-form-urlencoded";
                    lAccessTokenWebRequest.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                    lAccessTokenWebRequest.ContentLength = lAccessTokenRequestInBytes.Length;

                    // Gets the response stream.
                    Stream lAccessTokenRequestStream = lAccessTokenWebRequest.GetRequestStream();
                    lAccessTokenRequestStream.Write(lAccessTokenRequestInBytes, 0, lAccessTokenRequestInBytes.Length);
                    lAccessTokenRequestStream.Close();

                    try
                    {
                        // Non-success HTTP statuses arrive as a WebException and go to the catch
                        // below.
                        HttpWebResponse lAccessTokenResponse = (HttpWebResponse)lAccessTokenWebRequest.GetResponse();
                        using (var lAccessTokenResponseStreamReader = new StreamReader(lAccessTokenResponse.GetResponseStream()))
                        {
                            // Converts to JSON and extracts access token.
                            string lAccessTokenInformationInJson = lAccessTokenResponseStreamReader.ReadToEnd();

                            // JsonDeserializer takes a RestSharp response, so the raw JSON is
                            // wrapped in one just to parse it.
                            IRestResponse lRestResponse = new RestResponse();
                            lRestResponse.Content = lAccessTokenInformationInJson;
                            TokenAccessInformation lAccessTokenInformation = new JsonDeserializer().Deserialize<TokenAccessInformation>(lRestResponse);
                            // created_at records when the token was issued, in Unix seconds, and
                            // is set only when a token came back.
                            if(lAccessTokenInformation.access_token != null)
                            {
                                lAccessTokenInformation.created_at = GetUNIXEpochTimestamp();
                            }
                            // The token information is stored even without an access token, which
                            // leaves IsAccessTokenNull true and vLogin reporting failure.
                            mSetAccessTokenInformation(lAccessTokenInformation);
                            mLoginSuccessful = lAccessTokenInformation.access_token != null;
                        }

                    }
                    catch (WebException webException)
                    {
                        // Only failures that carry an HTTP response are reported; other
                        // WebExceptions leave the stored token unchanged.
                        string message = null;
                        HttpWebResponse webResponse = webException.Response as HttpWebResponse;

                        if (webResponse != null)
                        {
                            message = "HTTP: " + webResponse.StatusCode.ToString();
                            CONTRACTS.Fail(message);
                        }
                    }
                }

                /// <summary>
                /// Splits a query into key/value pairs. For "?code=abc&amp;state=xy" the parts are
                /// "code=abc" and "state=xy", giving code=abc and state=xy.
                /// </summary>
                private Dictionary<string, string> ParseFragment(string queryString, char[] delimiters)
                {
                    var parts = queryString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    var result = new Dictionary<string, string>();
                    foreach (var segment in parts)
                    {
                        var param = segment.Split('=');
                        // A segment without '=' gives an empty value and a repeated key keeps its
                        // last value. In "a=b=c" only "b" is kept. Values stay URL-encoded, which
                        // is why error_description is decoded by the caller.
                        result[param[0]] = param.Length > 1 ? param[1] : "";
                    }

                    return result;
                }

                // Hash function.
                private byte[] GetSHA256(string inputString)
                {
                    // The verifier is base64url text, so its ASCII bytes are exactly what gets
                    // hashed.
                    var lInputStringInBytes = Encoding.ASCII.GetBytes(inputString);

                    return new SHA256Managed().ComputeHash(lInputStringInBytes);
                }

                /// <summary>
                /// Turns standard base64 into base64url without padding: '+' becomes '-', '/'
                /// becomes '_' and '=' is removed. For 32 bytes, the 44-character base64 with one
                /// '=' becomes 43 characters.
                /// </summary>
                private string Base64urlencodeNoPadding(byte[] buffer)
                {
                    string base64 = Convert.ToBase64String(buffer);

                    // Converts base64 to base64url.
                    base64 = base64.Replace("+", "-");
                    base64 = base64.Replace("/", "_");

                    // Strips padding.
                    base64 = base64.Replace("=", "");

                    return base64;
                }

                // Code verifier
                private string RandomDataBase64url(int length)
                {
                    // Random data generator.
                    RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                    // Generates a random byte array.
                    byte[] bytes = new byte[length];
                    // Bytes come from a cryptographic random source, as the verifier and state
                    // need values that cannot be guessed.
                    rng.GetBytes(bytes);

                    // Use random string as described in the OAuth 2.0 RFC
                    // https://www.rfc-editor.org/rfc/rfc7636.html Unreserved characters [A-Z] / [a-z] / [0-9] / "-" / "." / "_" / "~"
                    // "code_verifier" = 43*128unreserved
                    // unreserved = ALPHA / DIGIT / "-" / "." / "_" / "~"
                    // ALPHA = %x41-5A / %x61-7A
                    // DIGIT = %x30-39

                    // Converts byte array to base 64 string and cleans it into base64url.
                    return Base64urlencodeNoPadding(bytes);
                }

                /// <summary>
                /// Asks for new tokens with a refresh-token grant. It matches
                /// ExchangeForAccessToken except that no code verifier is sent and mLoginSuccessful
                /// is left untouched.
                /// </summary>
                public void RefreshAccessToken(TokenAccessInformation currTokenInfo)
                {
                    // Without a refresh token no request is made, and the stored token stays as it
                    // is.
                    if(currTokenInfo.refresh_token == null)
                    {
                        SelriLia.CONTRACTS.Fail("Refresh token null when trying to get new token.");
                        return;
                    }

                    string lAccessTokenRequest = String.Format("refresh_token={0}&redirect_uri={1}&client_id={2}&client_secret={3}&grant_type=refresh_token",
                        currTokenInfo.refresh_token,
                        Uri.EscapeDataString(mRedirectURI),
                        mClientId,
                        mClientSecret
                        );


                    var lAccessTokenRequestInBytes = Encoding.ASCII.GetBytes(lAccessTokenRequest);

                    // Creates the web request for obtaining an access token.
                    HttpWebRequest lAccessTokenWebRequest = (HttpWebRequest)WebRequest.Create(mAuthUrl + "/connect/token");
                    lAccessTokenWebRequest.Method = "POST";
                    lAccessTokenWebRequest.ContentType = "application/x-www-form-urlencoded";
                    lAccessTokenWebRequest.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                    lAccessTokenWebRequest.ContentLength = lAccessTokenRequestInBytes.Length;

                    // Gets the response stream.
                    Stream lAccessTokenRequestStream = lAccessTokenWebRequest.GetRequestStream();
                    lAccessTokenRequestStream.Write(lAccessTokenRequestInBytes, 0, lAccessTokenRequestInBytes.Length);
                    lAccessTokenRequestStream.Close();

                    try
                    {
                        HttpWebResponse lAccessTokenResponse = (HttpWebResponse)lAccessTokenWebRequest.GetResponse();
                        using (var lAccessTokenResponseStreamReader = new StreamReader(lAccessTokenResponse.GetResponseStream()))
                        {
                            // Converts to JSON and extracts access token.
                            string lAccessTokenInformationInJson = lAccessTokenResponseStreamReader.ReadToEnd();

                            IRestResponse lRestResponse = new RestResponse();
                            lRestResponse.Content = lAccessTokenInformationInJson;
                            TokenAccessInformation lAccessTokenInformation = new JsonDeserializer().Deserialize<TokenAccessInformation>(lRestResponse);
                            if (lAccessTokenInformation.access_token != null)
                            {
                                lAccessTokenInformation.created_at = GetUNIXEpochTimestamp();
                            }
                            // Replaces the stored token information with the new response,
                            // including its new refresh token when one is returned.
                            mSetAccessTokenInformation(lAccessTokenInformation);
                        }

                    }
                    catch (WebException webException)
                    {
                        string message = null;
                        HttpWebResponse webResponse = webException.Response as HttpWebResponse;

                        if (webResponse != null)
                        {
                            message = "HTTP: " + webResponse.StatusCode.ToString();
                            CONTRACTS.Fail(message);
                        }
                    }
                }

                /// <summary>
                /// Seconds since the Unix epoch in UTC, with the fraction cut off by the cast to
                /// int.
                /// </summary>
                private static int GetUNIXEpochTimestamp()
                {
                    return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                }

                /// <summary>
                /// Takes the project id first and the hub id second. A null id prints as an empty
                /// segment, so a null hub with project 12 gives /v2/hubs//projects/12.
                /// </summary>
                private String GetBasicRequestString(int? projectId, int? hubId)
                {
                    return "/v2/hubs/" + hubId.ToString() + "/projects/" + projectId.ToString();
                }
                /// <summary>
                /// Takes hub then project and swaps them into GetBasicRequestString's
                /// project-then-hub order.
                /// </summary>
                private String GetProjectResource(int? hubId, int? projectID)
                {
                    return GetBasicRequestString(projectID, hubId);
                }
                /// <summary>
                /// For hub 5, project 12 and issue 7 this gives
                /// /v2/hubs/5/projects/12/archivedissues/7.
                /// </summary>
                private String GetDestroyIssueResource(int? hubId, int? projectId, int? issueID)
                {
                    return GetBasicRequestString(projectId, hubId) + "/archivedissues/" + issueID.ToString();
                }

                private String GetUploadViewPointImageResource(int? hubId, int? projectId, int? issueId, ViewPoint viewPoint)
                {
                    return GetBasicRequestString(projectId, hubId) +
                        "/issues/" + issueId.ToString() +
                        "/viewpoints/" + viewPoint.Id.ToString() + "/image";
                }
                private String GetUploadAttachmentResource(int? hubId, int? projectId, int? issueId)
                {
                    return GetBasicRequestString(projectId, hubId) +
                        "/issues/" + issueId.ToString() +
                        "/attachments";
                }
                /// <summary>
                /// The issue id comes first here, unlike the other path builders, so callers must
                /// match this order.
                /// </summary>
                private String GetArchiveIssueResource(int? issueId, int? hubId, int? projectId)
                {
                    return GetBasicRequestString(projectId, hubId) + "/issues/" + issueId.ToString();
                }
                /// <summary>
                /// Takes the issue, then the project, then the hub, giving paths such as
                /// /v2/hubs/5/projects/12/issues/7/viewpoints.
                /// </summary>
                private String GetCreateViewpointResource(int? bimTrackIssueId, int? projectId, int? hubId)
                {
                    return GetBasicRequestString(projectId, hubId) + "/issues/" + bimTrackIssueId.ToString() + "/viewpoints";
                }
                private String GetCreateIssueResource(int? projectId, int? hubId)
                {
                    return GetBasicRequestString(projectId, hubId) + "/issues";
                }

                /// <summary>
                /// Returns the hubs of the signed-in user. It returns null when the session is
                /// inactive, the status is not OK, or parsing fails; a 401 also starts a new login.
                /// </summary>
                public List<BIMTrackHub> GetListOfHubs()
                {
                    List<BIMTrackHub> lBimTrackHubList = null;
                    // No request is sent without an active session, so logging out or never
                    // logging in gives null.
                    if (mIsSessionActiveFunction())
                    {
                        var resource = GetHubsResource();
                        var method = Method.GET;
                        var client = GetRestClient(resource, method, out RestRequest request);

                        var response = client.Execute(request);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            try
                            {
                                lBimTrackHubList = new JsonDeserializer().Deserialize<List<BIMTrackHub>>(response);
                            }
                            catch
                            {
                                SelriLia.CONTRACTS.Fail("Couldn't deserialize the rest response.");
                            }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            SelriLia.CONTRACTS.Fail("Unauthorized login. Retry login.");
                            OAuthLogin();
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail(response.StatusDescription);
                        }
                    }
                    return lBimTrackHubList;
                }

                /// <summary>
                /// Builds a new client and a new GET, POST or other request for one call, with the
                /// stored token as a bearer header. Each call reads the token again, so a refreshed
                /// token is used at once.
                /// </summary>
                private RestClient GetRestClient(string resource, Method method, out RestRequest request)
                {
                    String lAccessToken = mGetAccessToken();
                    CONTRACTS.Assert(lAccessToken != null, "Access Token is null.");

                    var client = new RestClient(mBaseURL);
                    request = new RestRequest();
                    request.Method = method;
                    request.Resource = resource;
                    String lAccessTokenString = "Bearer " + lAccessToken;
                    CONTRACTS.Assert(lAccessToken.Length == 64, "AccessToken must have a length of 64.");
                    request.AddParameter("Authorization", lAccessTokenString, ParameterType.HttpHeader);
                    return client;
                }

                private String GetHubsResource()
                {
                    return "/v2/hubs";
                }

                /// <summary>
                /// Lists the projects of one hub. It returns null on a non-OK status or a failed
                /// parse, and a 401 also starts a new login.
                /// </summary>
                public List<BIMTrackProject> GetListOfProjects(int? hubId)
                {
                    List<BIMTrackProject> lBimTrackProjectList = null;
                    var resource = GetProjectsResource(hubId);
                    var method = Method.GET;
                    var client = GetRestClient(resource, method, out RestRequest request);
                    // For a GET, RestSharp sends this as a query parameter next to the hub id
                    // already in the path.
                    request.AddParameter("hubId", hubId.Value);

                    var response = client.Execute(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        try
                        {
                            lBimTrackProjectList = new JsonDeserializer().Deserialize<List<BIMTrackProject>>(response);
                        }
                        catch
                        {
                            SelriLia.CONTRACTS.Fail("Couldn't deserialize the rest response.");
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        SelriLia.CONTRACTS.Fail("Unauthorized login. Retry login.");
                        OAuthLogin();
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail(response.StatusDescription);
                    }

                    return lBimTrackProjectList;
                }

                /// <summary>
                /// Gives the hub's projects path, or null with a contract failure when no hub id is
                /// known.
                /// </summary>
                private String GetProjectsResource(int? hubId)
                {
                    string lResource = null;
                    if (hubId.HasValue)
                    {
                        lResource = "/v2/hubs/" + hubId.Value.ToString() + "/projects";
                    }
                    else
                    {
                        CONTRACTS.Fail("HubId  is null.");
                    }
                    return lResource;
                }
            }

            /// <summary>
            /// The operations ConcreteBIMTrack and the projects use on the link; the concrete class
            /// stays private behind it.
            /// </summary>
            public interface IRO
            {
                BIMTrackIssue CreateIssue(string title, string description, int? projectId, int? hubId, int? issueTypeId);
                Boolean TryUploadAttachment(int? hubId, int? projectId, int? issueId, Issue.Attachment.IRO attachment, FileInfo iFileInfo);
                Boolean TryDestroyIssue(int? hubId, int? projectId, int? issueId);
                Boolean CreateIssueViewPoint(int? bimTrackIssueId, int? projectId, int? hubId, Issue.Attachment.IRO viewPointAttachment,
                    FileInfo iFileInfo, View3DInfo.I iCameraInfo, Boolean iAddSectionBox);
                Boolean IsLoginSuccessful();

                int? GetIssueTypeId(int? hubId, int? projectId, string issueType);
                Boolean TryArchiveIssue(int? hubId, int? projectId, int? issueId);
                void OAuthLogin();
                Boolean OAuthLogout();
                void RefreshAccessToken(TokenAccessInformation tokenInfo);
                List<BIMTrackHub> GetListOfHubs();
                List<BIMTrackProject> GetListOfProjects(int? hubId);
            }
        }

        private static partial class Project
        {
            /// <summary>
            /// Wraps a parsed project with the tracking object it belongs to, which supplies the
            /// link and the active hub id.
            /// </summary>
            public static I Create(BIMTrackLink.BIMTrackProject iProject, ConcreteBIMTrack iBIMTrack)
            {
                return new ConcreteProject(iProject, iBIMTrack);
            }

            /// <summary>
            /// Is a container to track issues.
            /// </summary>
            private class ConcreteProject : Issue.TrackingSystem.Project.Base, I, IRO
            {
                /// <summary>
                /// The source of the link and of HubId; when it is null, most operations fail their
                /// asserts.
                /// </summary>
                private ConcreteBIMTrack mBIMTrackConcrete;
                private BIMTrackLink.BIMTrackProject mBIMTrackProject;

                public ConcreteProject(BIMTrackLink.BIMTrackProject iProject, ConcreteBIMTrack iBIMTrack)
                {
                    mBIMTrackProject = iProject;
                    mBIMTrackConcrete = iBIMTrack;
                }

                /// <summary>
                /// Returns null and raises a contract failure when no parsed project was supplied.
                /// </summary>
                public override string Name
                {
                    get
                    {
                        string lBimTrackName = null;
                        if (mBIMTrackProject != null)
                        {
                            lBimTrackName = mBIMTrackProject.Name;
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("BIM Track Name is null.");
                        }
                        return lBimTrackName;
                    }
                }

                public int? ProjectId
                {
                    get
                    {
                        int? lProjectId = null;
                        if (mBIMTrackProject != null)
                        {
                            lProjectId = mBIMTrackProject.Id;
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("BIM Track Project is null.");
                        }
                        return lProjectId;
                    }
                }

                /// <summary>
                /// Not stored on the project. It is read from the active hub on every access, so
                /// requests use whichever hub is active at that moment.
                /// </summary>
                public int? HubId
                {
                    get
                    {
                        int? lHubId = null;
                        if (mBIMTrackConcrete != null)
                        {
                            lHubId = mBIMTrackConcrete.GetActiveHubId();
                        }
                        else
                        {
                            SelriLia.CONTRACTS.Fail("BIMTrack Hub is null.");
                        }
                        return lHubId;
                    }
                }

                /// <summary>
                /// Looks up the type named "Issue", posts the title and the description joined by
                /// newlines, and wraps the created issue. It returns null with a contract failure
                /// when creation fails.
                /// </summary>
                protected override Issue.IRO vCreateNewIssue(Issue.Source.IRO issueSource)
                {
                    CONTRACTS.Assert(mBIMTrackConcrete != null, "BIMTrackConcrete is null");
                    CONTRACTS.Assert(issueSource != null, "Issue is null");
                    CONTRACTS.Assert(ProjectId.HasValue, "Project Id is null.");
                    CONTRACTS.Assert(HubId.HasValue, "Hub Id is null.");

                    BIMTrackLink.IRO lBIMTrackLink = GetBIMTrackLink();
                    CONTRACTS.Assert(lBIMTrackLink != null, "BIMTrackLink is null.");
                    // A project with no type named exactly "Issue" gives null here, and the issue
                    // is then posted with no type id.
                    var lIssueType = GetIssueTypeId("Issue");
                    CONTRACTS.Assert(lIssueType.HasValue, "Issue type id is null.");
                    string lDescription = issueSource.GetDescription(Environment.NewLine);
                    BIMTrackLink.BIMTrackIssue lBimTrackIssue = lBIMTrackLink.CreateIssue(issueSource.Title, lDescription, ProjectId, HubId,  lIssueType);
                    if (lBimTrackIssue == null)
                    {
                        SelriLia.CONTRACTS.Fail("Issue is null");
                        return null;
                    }
                    var lTrackingSystemIssue = BIMTrackIssue.Create(this, lBimTrackIssue);
                    if (lTrackingSystemIssue == null)
                    {
                        SelriLia.CONTRACTS.Fail("tracking system issue is null.");
                        return null;
                    }
                    return lTrackingSystemIssue;
                }

                /// <summary>
                /// Creation of observations is always refused here; vNeedsCreateObservationButton
                /// returns false, so the framework shows no button for it.
                /// </summary>
                protected override Issue.IRO vCreateNewObservation(Issue.Source.IRO observationSource)
                {
                    CONTRACTS.Fail("Should not be creating observations in BIMTrack. This is currently an available action in Procore.");
                    return null;
                }
                /// <summary>
                /// Asserts the ids, then fetches the project from the server to map a type name to
                /// its id.
                /// </summary>
                private int? GetIssueTypeId(String issueType)
                {
                    CONTRACTS.Assert(mBIMTrackConcrete != null, "BIMTrackConcrete is null");
                    CONTRACTS.Assert(ProjectId.HasValue, "Project Id is null.");
                    CONTRACTS.Assert(HubId.HasValue, "Hub Id is null.");
                    BIMTrackLink.IRO lBIMTrackLink = GetBIMTrackLink();
                    CONTRACTS.Assert(lBIMTrackLink != null, "BIMTrackLink is null.");

                    return lBIMTrackLink.GetIssueTypeId(HubId, ProjectId, issueType);
                }

                /// <summary>
                /// Returns null when no tracking object was supplied; callers assert or use the
                /// result directly.
                /// </summary>
                private BIMTrackLink.IRO GetBIMTrackLink()
                {
                    BIMTrackLink.IRO lBIMTrackLink = null;
                    if (mBIMTrackConcrete != null)
                    {
                        lBIMTrackLink = mBIMTrackConcrete.GetBIMTrackLink();
                    }
                    return lBIMTrackLink;
                }

                /// <summary>
                /// Removes an issue in two steps: archive it with PATCH, then delete it through the
                /// archived-issues path. The delete runs only if archiving succeeded.
                /// </summary>
                protected override void vDestroyIssue(Issue.IRO issue)
                {
                    CONTRACTS.Assert(mBIMTrackConcrete != null, "BIMTrackConcrete is null");
                    CONTRACTS.Assert(issue != null, "Issue is null");
                    CONTRACTS.Assert(ProjectId.HasValue, "Project Id is null.");
                    CONTRACTS.Assert(HubId.HasValue, "Hub Id is null.");

                    BIMTrackLink.IRO lBIMTrackLink = GetBIMTrackLink();
                    CONTRACTS.Assert(lBIMTrackLink != null, "BIMTrackLink is null.");


                    BIMTrackIssue.IRO lBIMTrackIssue = issue as BIMTrackIssue.IRO;
                    if (lBIMTrackIssue == null)
                    {
                        SelriLia.CONTRACTS.Fail("BIMTrackIssue issue is null.");
                        return;
                    }

                    // Archiving must come first, because the delete path addresses the archived
                    // copy of the issue.
                    if (lBIMTrackLink.TryArchiveIssue(HubId, ProjectId, lBIMTrackIssue.Id))
                    {
                        CONTRACTS.Assert(lBIMTrackLink.TryDestroyIssue(HubId, ProjectId, lBIMTrackIssue.Id), "Issue deletion failed.");
                    }
                    else
                    {
                        SelriLia.CONTRACTS.Fail("Couldn't archive Issue.");
                    }

                }

                /// <summary>
                /// Text, HTML and image attachments all go to the same attachments path. It returns
                /// false when the issue is not a BIM Track issue or the upload fails.
                /// </summary>
                private bool TryUploadNonViewPointAttachmentHelper(
                    Issue.Attachment.IRO iAttachment,
                    Issue.IRO iCurrentIssue,
                    FileInfo iFileInfo)
                {
                    bool lAttachmentUploaded = false;
                    BIMTrackLink.IRO lBIMTrackLink = GetBIMTrackLink();
                    BIMTrackIssue.IRO lBIMTrackIssue = iCurrentIssue as BIMTrackIssue.IRO;
                    if (lBIMTrackIssue == null)
                    {
                        SelriLia.CONTRACTS.Fail("BIMTrackIssue issue is null.");
                        return lAttachmentUploaded;
                    }
                    lAttachmentUploaded = lBIMTrackLink.TryUploadAttachment(HubId, ProjectId, lBIMTrackIssue.Id, iAttachment, iFileInfo);
                    return lAttachmentUploaded;
                }

                protected override bool vTryUploadPlainTextAttachment(
                    Issue.Attachment.IRO iTextAttachment,
                    Issue.IRO iCurrentIssue,
                    FileInfo iFileInfo)
                {
                    return TryUploadNonViewPointAttachmentHelper(iTextAttachment,
                        iCurrentIssue,
                        iFileInfo);
                }

                protected override bool vTryUploadHTMLAttachment(
                    Issue.Attachment.IRO iHTMLAttachment,
                    Issue.IRO iCurrentIssue,
                    FileInfo iFileInfo)
                {
                    return TryUploadNonViewPointAttachmentHelper(iHTMLAttachment,
                        iCurrentIssue,
                        iFileInfo);
                }

                protected override bool vTryUploadImageAttachment(
                    Issue.Attachment.IRO iImageAttachment,
                    Issue.IRO iCurrentIssue,
                    FileInfo iFileInfo)
                {
                    return TryUploadNonViewPointAttachmentHelper(iImageAttachment,
                        iCurrentIssue,
                        iFileInfo);
                }

                /// <summary>
                /// Sends the viewpoint with its camera, pinpoint, optional section box and image
                /// file to the issue's viewpoints path in one request.
                /// </summary>
                protected override bool vTryUploadViewPointAttachment(
                    Issue.Attachment.IRO iViewPointAttachment,
                    Issue.IRO iCurrentIssue,
                    FileInfo iFileInfo,
                    View3DInfo.I iCameraInfo,
                    Boolean iAddSectionBox)
                {
                    BIMTrackLink.IRO lBIMTrackLink = GetBIMTrackLink();

                    BIMTrackIssue.IRO lBIMTrackIssue = iCurrentIssue as BIMTrackIssue.IRO;
                    var lViewPointCreated = lBIMTrackLink.CreateIssueViewPoint(lBIMTrackIssue.Id, ProjectId, HubId, iViewPointAttachment, iFileInfo, iCameraInfo, iAddSectionBox);

                    // Success here means the server answered 201 Created to the combined JSON and
                    // file request.
                    CONTRACTS.Assert(lViewPointCreated, "View point image upload failed.");
                    return lViewPointCreated;
                }
            }
        }
    }
}
