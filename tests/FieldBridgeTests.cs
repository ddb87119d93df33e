/*
 * Integration tests drive the three registered trackers end to end against a local HTTP server
 * process, then read the server's JSON state back to check what arrived. A class fixture starts
 * that server once for the test class with a seed of users, tokens, hubs, companies and projects.
 * It points the bridges at the server through environment variables and a static base URL, then
 * builds the tracker list, from which each test picks a tracker by scripting name. Modal windows
 * the trackers open are handled by a callback set for the length of one call. A window shown while
 * no callback is set is cancelled and fails the test once it ends. The tests share the fixture's
 * server and its accumulating state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using SelriLia;
using ValneZa;
using ValneZa.Issue.TrackingSystem;
using Xunit;
using Attachments = ValneZa.Issue.Attachment.Simple;
using Source = ValneZa.Issue.Source;

/// <summary>
/// Starts stubs/TrackerServer on a free port with its own seed, points the three bridges at it and
/// registers them through FieldBridge.DllMain, as the product does.
/// </summary>
public class TrackerServerFixture : IDisposable
{
    /// <summary>
    /// The seed lists this as the server's known access token. The BIMTrack test hands it over as
    /// an expired stored token and then asserts that the refresh replaced it.
    /// </summary>
    public const string StoredBIMTrackToken = "stored-bimtrack-access-token-00000000000000000000000000000000000";
    /// <summary>
    /// Verbatim string, so JSON quotes are doubled. Field project fp-2 and company "Closed Co"
    /// carry is_active false: the tests expect fp-2 still listed but "Closed Co" absent. "Hub Two"
    /// has no projects, and "Track Annex" has only a "Request" type, which the refusal case relies
    /// on.
    /// </summary>
    private const string SEED = @"{ ""next_id"": 1000,
 ""field"": { ""users"": [ { ""username"": ""field.user@example.com"", ""password"": ""field-pass"" } ],
   ""projects"": [ { ""project_id"": ""fp-1"", ""name"": ""Field Tower"", ""issue_types"": [ { ""id"": ""ft-1"", ""name"": ""Issue"" }, { ""id"": ""ft-2"", ""name"": ""Punch List"" } ] },
                   { ""project_id"": ""fp-2"", ""name"": ""Field Annex"", ""is_active"": false } ] },
 ""bimtrack"": { ""tokens"": [ { ""access_token"": """ + StoredBIMTrackToken + @""", ""refresh_token"": ""stored-refresh-token"" } ],
   ""hubs"": [ { ""Id"": 1, ""Name"": ""Hub One"", ""Projects"": [ { ""Id"": 11, ""Name"": ""Track Tower"", ""Types"": [ { ""Id"": 101, ""Name"": ""Clash"" }, { ""Id"": 102, ""Name"": ""Issue"" } ] },
                                                          { ""Id"": 12, ""Name"": ""Track Annex"", ""Types"": [ { ""Id"": 103, ""Name"": ""Request"" } ] } ] },
               { ""Id"": 2, ""Name"": ""Hub Two"" } ] },
 ""procore"": { ""companies"": [
   { ""id"": 1, ""name"": ""Acme Builders"", ""projects"": [
       { ""id"": 21, ""name"": ""Core Tower"", ""observation_types"": [ { ""id"": 201, ""name"": ""Safety"" }, { ""id"": 202, ""name"": ""Non-Conformance"" } ] },
       { ""id"": 22, ""name"": ""Core Annex"" } ] },
   { ""id"": 2, ""name"": ""Closed Co"", ""is_active"": false } ] } }";

    /// <summary>
    /// Loopback address and chosen port with no trailing slash; every server path used by the tests
    /// is appended to it.
    /// </summary>
    public readonly string Base;
    /// <summary>
    /// Built after DllMain.Initialize registered the bridges; tests find entries by scripting name.
    /// </summary>
    public readonly List<ValneZa.Issue.TrackingSystem.I> Trackers;
    private readonly Process mServer;
    /// <summary>
    /// A GUID without hyphens keeps the seed file name unique per fixture; Dispose deletes it.
    /// </summary>
    private readonly string mSeed = Path.Combine(Path.GetTempPath(), "tracker-seed-" + Guid.NewGuid().ToString("N") + ".json");

    public TrackerServerFixture()
    {
        // Climbs from the test output directory until the solution file is found, then builds the
        // server executable path relative to that root.
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Verity.sln")))
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        // Binding port 0 lets the OS choose a free port; the listener is stopped at once so the
        // server can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        File.WriteAllText(mSeed, SEED);
        string exe = Path.Combine(root, "stubs", "TrackerServer", "bin", "Debug", "net48", "TrackerServer.exe");
        // Executable and seed paths are quoted so spaces survive; standard output is redirected so
        // the ready line can be read.
        mServer = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + mSeed + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        // ReadLine blocks until the server prints its first line, so no request is sent before it
        // listens; any other first line fails fixture construction.
        Assert.StartsWith("TrackerServer listening on", mServer.StandardOutput.ReadLine());

        Base = "http://127.0.0.1:" + port;
        // Set before Initialize and before the trackers are created, so anything reading them
        // during that setup sees the local server.
        Environment.SetEnvironmentVariable("VERITY_BIMTRACK_API_URL", Base);
        Environment.SetEnvironmentVariable("VERITY_BIMTRACK_AUTH_URL", Base);
        Environment.SetEnvironmentVariable("VERITY_PROCORE_URL", Base);
        // This link takes a base ending in a slash, unlike Base.
        FieldBridge.FieldLink.mBaseURL = Base + "/";
        FieldBridge.DllMain.Initialize();
        // Must follow Initialize, which the fixture relies on to register the three bridges.
        Trackers = FactoryTrackingSystemInterface.CreateRegisteredTrackingSystemInterfaces();
    }

    public void Dispose()
    {
        // Waiting for exit ensures the process is gone before its seed file is deleted.
        mServer.Kill();
        mServer.WaitForExit();
        mServer.Dispose();
        File.Delete(mSeed);
    }
}

// J18-J20: the tracking systems through the framework's public tracker object, against the stand-in
// server; what arrived is read back from its _state.
public class FieldBridgeTests : IClassFixture<TrackerServerFixture>, IDisposable
{
    /// <summary>The product the issues come from: one document in iUnits (the real product comes later).</summary>
    class TestProduct : Product.I, IC3DDocument
    {
        /// <summary>
        /// Reported by GetModelUnits; the Field and BIMTrack tests use feet so the metre conversion
        /// shows in stored values, while Procore uses metres.
        /// </summary>
        private readonly Units mUnits;
        public TestProduct(Units iUnits) { mUnits = iUnits; }
        /// <summary>
        /// The test object is its own active document, so one instance serves as both product and
        /// document.
        /// </summary>
        public IC3DDocument GetActiveDocument() { return this; }
        public Units GetModelUnits() { return mUnits; }
        /// <summary>
        /// Members the tests do not need throw NotSupportedException, so any use of them by a
        /// tracker fails the test.
        /// </summary>
        public bool IsHostApplicationEnabled(ApplicationController.HostApplication iHost, bool iShow) { throw new NotSupportedException(); }
        public IDictionary<string, HostToolbarButtonViewModel.I> GetHostViewModels() { throw new NotSupportedException(); }
        public void AddHostDocument(IHostDocument iDocument) { throw new NotSupportedException(); }
        public string GetApplicationName() { throw new NotSupportedException(); }
        public SoftwareVersionManager.IRO GetSoftwareVersionManager() { throw new NotSupportedException(); }
        public string GetBuildIdString() { throw new NotSupportedException(); }
    }

    private readonly TrackerServerFixture mServer;
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a fresh directory of files and
    /// Dispose removes it recursively.
    /// </summary>
    private readonly string mDir = Path.Combine(Path.GetTempPath(), "trackers-" + Guid.NewGuid().ToString("N"));
    private readonly FileInfo mText, mHtml, mImage;

    public FieldBridgeTests(TrackerServerFixture iServer)
    {
        mServer = iServer;
        Directory.CreateDirectory(mDir);
        File.WriteAllText(Path.Combine(mDir, "note.txt"), "Wall A is 12 mm off.");
        File.WriteAllText(Path.Combine(mDir, "report.html"), "<html><body>Wall A</body></html>");
        // The tests only compare these bytes, Base64-encoded, with what the server stored, so the
        // exact content needs nothing more than to stay fixed.
        File.WriteAllBytes(Path.Combine(mDir, "view.png"), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 1, 2, 255 });
        mText = new FileInfo(Path.Combine(mDir, "note.txt"));
        mHtml = new FileInfo(Path.Combine(mDir, "report.html"));
        mImage = new FileInfo(Path.Combine(mDir, "view.png"));
    }

    public void Dispose()
    {
        Directory.Delete(mDir, true);
    }

    private ValneZa.Issue.TrackingSystem.I Tracker(string iScriptingName)
    {
        // Single throws when no tracker, or more than one, has the name, so a missing or duplicate
        // registration fails loudly.
        return mServer.Trackers.Single(tracker => tracker.GetScriptingName() == iScriptingName);
    }

    private object State(params object[] iPath)
    {
        object node;
        // The whole state is fetched anew on every call, so reads reflect every request so far;
        // MaxJsonLength is raised because Base64 file data can exceed the serializer's default
        // limit.
        using (var web = new WebClient())
            node = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(web.DownloadString(mServer.Base + "/_state"));
        return At(node, iPath);
    }

    private static object At(object iNode, params object[] iPath)
    {
        foreach (object step in iPath)
            iNode = step is int index ? ((object[])iNode)[index] : ((Dictionary<string, object>)iNode)[(string)step];
        return iNode;
    }

    private static object Json(object iText)
    {
        // camera_data and sections_data are stored as JSON text inside the state, so they are
        // parsed a second time.
        return new JavaScriptSerializer().DeserializeObject((string)iText);
    }

    private static double Number(object iNode, params object[] iPath)
    {
        // The serializer returns integer or decimal values for numbers; converting to double lets
        // them be compared with a precision argument.
        return Convert.ToDouble(At(iNode, iPath));
    }

    private static string Base64(FileInfo iFile)
    {
        return Convert.ToBase64String(File.ReadAllBytes(iFile.FullName));
    }

    /// <summary>
    /// Non-null only inside Answering; the window callback reads it at each new window.
    /// </summary>
    private Action<Form> mAnswer;
    private readonly List<string> mUnexpectedWindows = new List<string>();

    /// <summary>
    /// Runs iTest answering each window shown modally (a Forms timer ticks in their message loops):
    /// with the answer Answering gives, or else closed and noted as unexpected.
    /// </summary>
    private void WithWindowsAnswered(Action iTest)
    {
        // Tracks windows already answered, so repeated timer ticks do not answer the same window
        // twice.
        var answered = new HashSet<Form>();
        TestSupport.AnswerWindows(iTest, window =>
        {
            if (window.Visible && answered.Add(window))
            {
                // Forgetting a window once it hides lets the same Form instance be answered again
                // when it is reshown, as the Field sign-in dialog is after a failure.
                window.VisibleChanged += (o, a) => { if (!window.Visible) answered.Remove(window); };
                (mAnswer ?? (unexpected => { mUnexpectedWindows.Add(unexpected.GetType().Name + ": " + unexpected.Text); unexpected.DialogResult = DialogResult.Cancel; }))(window);
            }
        });
        // Holds the type name and title of every window that appeared with no answer set; checked
        // only after iTest has finished.
        Assert.Empty(mUnexpectedWindows);
    }

    /// <summary>Runs iRun answering the windows it shows with iAnswer.</summary>
    private T Answering<T>(Func<T> iRun, Action<Form> iAnswer)
    {
        // Any window shown during iRun is passed to iAnswer.
        mAnswer = iAnswer;
        try
        {
            return iRun();
        }
        finally
        {
            // Cleared even when iRun throws, so later windows count as unexpected instead of
            // reusing this answer.
            mAnswer = null;
        }
    }

    /// <summary>What the sign-in browser would report: it has arrived at iUrl.</summary>
    private static void Navigated(Form iWindow, string iUrl)
    {
        // Reflection invokes the protected OnNavigated of the login window's browser, raising its
        // Navigated event for iUrl without loading any page.
        typeof(WebBrowser).GetMethod("OnNavigated", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(((FieldBridge.WebBrowserLogin)iWindow).Browser, new object[] { new WebBrowserNavigatedEventArgs(new Uri(iUrl)) });
    }

    /// <summary>Where the service sends the browser from iUrl (its redirect).</summary>
    private static string RedirectOf(string iUrl)
    {
        var request = (HttpWebRequest)WebRequest.Create(iUrl);
        // With auto-redirect off, the response is the redirect itself, and its Location header
        // carries the target the browser would reach.
        request.AllowAutoRedirect = false;
        using (var response = (HttpWebResponse)request.GetResponse())
            return response.Headers["Location"];
    }

    private static int Now()
    {
        // Seconds since the Unix epoch in UTC, the form of created_at. For example, Now() - 7200
        // with expires_in 3600 is one hour past expiry.
        return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    [Fact]
    public void Bim360Field_SignsInAgainAfterAWrongPassword_ListsProjects_CreatesAnIssueWithAttachments_AndDeletesIt()
    {
        WithWindowsAnswered(() =>
        {
            var field = Tracker("BIM360Field");
            // The wrong password comes first and the right one second; a third sign-in dialog
            // would make Dequeue throw.
            var passwords = new Queue<string>(new[] { "wrong-pass", "field-pass" });
            var windows = new List<string>();
            bool signedIn = Answering(field.Login, window =>
            {
                // The sign-in dialog is recognised by its UserName control; every other window is
                // treated as a message box and closed with OK.
                if (window.Controls.ContainsKey("UserName"))
                {
                    // Records the user name field and the first label, which shows whether the
                    // name was kept and which prompt was used.
                    windows.Add("sign-in [" + window.Controls["UserName"].Text + "] " + window.Controls.OfType<Label>().First().Text);
                    window.Controls["UserName"].Text = "field.user@example.com";
                    window.Controls["Password"].Text = passwords.Dequeue();
                    ((Button)window.AcceptButton).PerformClick();
                }
                else
                {
                    windows.Add("message: " + window.Text);
                    window.DialogResult = DialogResult.OK;
                }
            });

            // The 401 is shown, then the dialog asks again with the user name kept.
            Assert.True(signedIn);
            Assert.True(field.IsSessionActive());
            // The expected order is sign-in prompt, error message, then a second prompt with the
            // name filled in and a retry text.
            Assert.Equal(new[] { "sign-in [] Enter your user name and password.", "message: Sorry there's been a problem with Autodesk's servers",
                                 "sign-in [field.user@example.com] The sign-in failed. Please try again." }, windows);

            List<ValneZa.Issue.TrackingSystem.Project.I> projects = field.GetProjects();
            // fp-2 is inactive in the seed yet is still expected in the list.
            Assert.Equal(new[] { "Field Tower", "Field Annex" }, projects.Select(project => project.Name));
            field.SetActiveProject(projects[0]);
            var source = Source.Create("Deviation 7", new[] { "Wall A is 12 mm off.", "Check the scan:\r\n\tlevel 2." }, "tower.nwd", "host-file-uuid-1", new TestProduct(Units.Feet()));
            ValneZa.Issue.I issue = field.CreateNewIssue(source);
            Assert.True(issue.AddPlainTextAttachment(Attachments.Create(source), mText));
            Assert.True(issue.AddHTMLAttachment(Attachments.Create(source), mHtml));
            Assert.True(issue.AddImageAttachment(Attachments.Create(source), mImage));
            Assert.True(issue.Commit());

            // Index 0 holds because only this test adds issues to this project.
            object stored = State("field", "projects", 0, "issues", 0);
            var fields = ((object[])At(stored, "fields")).ToDictionary(f => (string)At(f, "id"), f => (string)At(f, "value"));
            // The break between description lines arrives as the four characters backslash, r,
            // backslash, n, while the CRLF and tab inside the second line arrive unchanged.
            Assert.Equal("Wall A is 12 mm off.\\r\\nCheck the scan:\r\n\tlevel 2.", fields["f--description"]);
            // ft-1 is the project's first type, named "Issue".
            Assert.Equal("ft-1", fields["f--issue_type_id"]);
            Assert.Equal("Draft", fields["f--status"]);
            var attachments = (object[])At(stored, "attachments");
            Assert.Equal(new[] { "note.txt text/plain", "report.html text/html", "view.png image/png" },
                         attachments.Select(a => At(a, "file", "name") + " " + At(a, "attachment", "content_type")));
            // Each attachment's container_id must equal the stored issue's id.
            Assert.All(attachments, a => Assert.Equal(At(stored, "id"), At(a, "attachment", "container_id")));
            Assert.Equal(Base64(mImage), At(attachments[2], "file", "data"));

            field.DestroyIssue(issue);
            // After DestroyIssue the server keeps no issue for the project.
            Assert.Empty((object[])State("field", "projects", 0, "issues"));
        });
    }

    [Fact]
    public void BIMTrack_RefreshesAnExpiredStoredToken_CreatesAnIssueWithAttachmentsAndAViewpoint_DeletesIt_SignsInAgainOn401_AndSignsOut()
    {
        WithWindowsAnswered(() =>
        {
            var bimTrack = Tracker("BIMTrack");
            // Created 7200 s ago with a 3600 s lifetime, so the token is an hour past expiry
            // before the first call.
            bimTrack.SetTokenAccessInformation(new TokenAccessInformation
            {
                access_token = TrackerServerFixture.StoredBIMTrackToken, refresh_token = "stored-refresh-token", created_at = Now() - 7200, expires_in = 3600
            });

            // The expired token is refreshed before the first call: the service ended the stored pair.
            List<ValneZa.Issue.TrackingSystem.ProjectGroup.I> hubs = bimTrack.GetProjectGroups();
            Assert.Equal(new[] { "Hub One", "Hub Two" }, hubs.Select(hub => hub.Name));
            string refreshed = bimTrack.GetTokenAccessInformation().access_token;
            Assert.NotEqual(TrackerServerFixture.StoredBIMTrackToken, refreshed);
            // The server's token list holds only the refreshed token, so the stored pair was
            // replaced rather than added to.
            Assert.Equal(new[] { refreshed }, ((object[])State("bimtrack", "tokens")).Select(t => At(t, "access_token")));

            bimTrack.SetActiveProjectGroup(hubs[0]);
            List<ValneZa.Issue.TrackingSystem.Project.I> projects = bimTrack.GetProjects();
            Assert.Equal(new[] { "Track Tower", "Track Annex" }, projects.Select(project => project.Name));
            bimTrack.SetActiveProject(projects[0]);

            // A model in feet; the viewpoint goes in meters. The section box: 2 x 4 x 6 ft around
            // (10, 20, 30) ft, turned 90 degrees about Z.
            var product = new TestProduct(Units.Feet());
            var source = Source.Create("Deviation 8", new[] { "Column C3 leans." }, "tower.nwd", "host-file-uuid-1", product);
            ValneZa.Issue.I issue = bimTrack.CreateNewIssue(source);
            Assert.True(issue.AddPlainTextAttachment(Attachments.Create(source), mText));
            Assert.True(issue.AddHTMLAttachment(Attachments.Create(source), mHtml));
            Assert.True(issue.AddImageAttachment(Attachments.Create(source), mImage));
            // The rotation part maps the box's X axis to world Y and its Y axis to world −X, a
            // 90-degree turn about Z; the last row moves the centre to (10, 20, 30).
            var boxToWorld = new Matrix3D(0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 10, 20, 30, 1);
            // Corners at ±1, ±2, ±3 give a 2 x 4 x 6 ft box.
            var sectionBox = new OrientedBoundingBox(new BoundingBox(new Point3D(-1, -2, -3), new Point3D(1, 2, 3)), boxToWorld);
            var viewPoint = Attachments.CreateViewPoint(source, new Guid("40000000-0000-0000-0000-00000000003f"), "Column C3", sectionBox, false);
            // The eye at (10, 20, 30) looks at (10, 0, 30), which is 20 ft away along −Y.
            var camera = View3DInfo.CreateViewInfoFromNavisworksData(new Point3D(10, 20, 30), new Point3D(10, 0, 30), false, 4, 8, new Vector3D(0, 0, 1));
            Assert.True(issue.AddViewPointAttachment(viewPoint, mImage, camera, true));
            Assert.True(issue.Commit());

            object stored = State("bimtrack", "hubs", 0, "Projects", 0, "Issues", 0);
            Assert.Equal("Deviation 8", At(stored, "Title"));
            // 102 is Track Tower's "Issue" type.
            Assert.Equal(102, At(stored, "TypeId"));
            Assert.Equal(new[] { "note.txt", "report.html", "view.png" }, ((object[])At(stored, "Attachments")).Select(a => At(a, "File", "name")));
            object metadata = At(stored, "Viewpoints", 0, "Metadata");
            Assert.Equal(Base64(mImage), At(stored, "Viewpoints", 0, "File", "data"));
            Assert.Equal("ThreeD", At(metadata, "ViewType"));
            Assert.Equal("100000000000000000000$", At(metadata, "Pinpoint", "Element1", "IfcGuid"));
            Assert.Equal("Column C3", At(metadata, "Pinpoint", "Name"));
            Assert.Equal(0 * 0.3048, Number(metadata, "PerspectiveCamera", "CameraPosition", "Y"), 9);
            // 10 ft is 3.048 m; the last argument is the decimal precision of the comparison.
            Assert.Equal(10 * 0.3048, Number(metadata, "PerspectiveCamera", "CameraPosition", "X"), 9);
            // atan2(8, 20) is about 21.80 degrees, so the expected field of view is about 10.90
            // degrees.
            Assert.Equal(Math.Atan2(8, 20) * 180 / Math.PI / 2, Number(metadata, "PerspectiveCamera", "FieldOfView"), 9);
            Assert.Equal("SectionBox", At(metadata, "ViewpointViewState", "ClipMode"));
            object box = At(metadata, "ViewpointViewState", "SectionBox");
            // The expected values are centre (3.048, 6.096, 9.144) m, rotation (0, 0, π/2) and
            // size (0.6096, 1.2192, 1.8288) m. Both sides are rounded to nine places because
            // sequence equality has no tolerance.
            Assert.Equal(new[] { 10 * 0.3048, 20 * 0.3048, 30 * 0.3048, 0, 0, Math.PI / 2, 2 * 0.3048, 4 * 0.3048, 6 * 0.3048 }.Select(v => Math.Round(v, 9)),
                         new[] { "Center", "Rotation", "Size" }.SelectMany(p => new[] { "X", "Y", "Z" }.Select(c => Math.Round(Number(box, p, c), 9))).ToArray());

            bimTrack.DestroyIssue(issue);
            Assert.Empty((object[])State("bimtrack", "hubs", 0, "Projects", 0, "Issues"));

            // Not 201: Track Annex has no "Issue" type, the service refuses the issue and none is made.
            bimTrack.SetActiveProject(projects[1]);
            // Track Annex offers only "Request", so no issue object is returned.
            Assert.Null(bimTrack.CreateNewIssue(source));
            Assert.Empty((object[])State("bimtrack", "hubs", 0, "Projects", 1, "Issues"));

            // 401: a token the service does not know sends the user to the sign-in window; the code the
            // service hands the browser is exchanged for a new token.
            bimTrack.SetTokenAccessInformation(new TokenAccessInformation { access_token = new string('x', 64) });
            var signIns = new List<string>();
            Answering(bimTrack.GetProjectGroups, window =>
            {
                signIns.Add(window.GetType().Name);
                // The first navigation is an intermediate page whose query has an item without '='
                // and a repeated key. The second lands where the authorize endpoint redirects,
                // with its code.
                Navigated(window, mServer.Base + "/login?remember&tab=1&tab=2");
                Navigated(window, RedirectOf(mServer.Base + "/connect/authorize?redirect_uri=" + Uri.EscapeDataString("http://127.0.0.1") + "&state=s1"));
            });
            // Exactly one sign-in window opened for the 401.
            Assert.Equal(new[] { "WebBrowserLogin" }, signIns);
            // The next call uses the exchanged token and returns both hubs.
            Assert.Equal(2, bimTrack.GetProjectGroups().Count);
            Assert.Contains(bimTrack.GetTokenAccessInformation().access_token, ((object[])State("bimtrack", "tokens")).Select(t => (string)At(t, "access_token")));

            // 401 on the project list: the sign-in window again, and no projects for this call.
            bimTrack.SetTokenAccessInformation(new TokenAccessInformation { access_token = new string('y', 64) });
            // The failing call returns no projects even though sign-in succeeds; the following
            // call returns Hub One's two projects.
            Assert.Empty(Answering(bimTrack.GetProjects, window => Navigated(window, RedirectOf(mServer.Base + "/connect/authorize?redirect_uri=" + Uri.EscapeDataString("http://127.0.0.1") + "&state=s2"))));
            Assert.Equal(2, bimTrack.GetProjects().Count);

            // Sign out: the window reaches the end of the session and the token is dropped.
            Assert.True(bimTrack.NeedsLogoutButton());
            // Logout reports success once the window reaches the end-session redirect target.
            Assert.True(Answering(bimTrack.Logout, window => Navigated(window, RedirectOf(mServer.Base + "/connect/endsession"))));
            Assert.False(bimTrack.IsSessionActive());
        });
    }

    [Fact]
    public void Procore_GetsATokenCompaniesAndProjects_CommitsACoordinationIssueWithAnUploadAndAViewpoint_AndMakesAnObservationWithAnAttachment()
    {
        WithWindowsAnswered(() =>
        {
            var procore = Tracker("Procore");
            // A page on the way whose query holds an item without '=' and a repeated key is passed over.
            Assert.True(Answering(procore.Login, window =>
            {
                Navigated(window, mServer.Base + "/login?remember&tab=1&tab=2");
                Navigated(window, RedirectOf(mServer.Base + "/oauth/authorize?redirect_uri=" + Uri.EscapeDataString("http://localhost")));
            }));
            // The server issued exactly one token, and it is the one the tracker now holds.
            Assert.Equal(new[] { procore.GetTokenAccessInformation().access_token }, ((object[])State("procore", "tokens")).Select(t => At(t, "access_token")));

            List<ValneZa.Issue.TrackingSystem.ProjectGroup.I> companies = procore.GetProjectGroups();
            // "Closed Co" is inactive in the seed and is not listed.
            Assert.Equal(new[] { "Acme Builders" }, companies.Select(company => company.Name));
            procore.SetActiveProjectGroup(companies[0]);
            List<ValneZa.Issue.TrackingSystem.Project.I> projects = procore.GetProjects();
            Assert.Equal(new[] { "Core Tower", "Core Annex" }, projects.Select(project => project.Name));
            procore.SetActiveProject(projects[0]);

            // Nothing is sent before the commit but the uploads; the host file is new to the service.
            var product = new TestProduct(Units.Meters());
            var source = Source.Create("Deviation 9", new[] { "Slab edge." }, "tower-b.nwd", "host-file-uuid-2", product);
            ValneZa.Issue.I issue = procore.CreateNewIssue(source);
            Assert.True(issue.AddPlainTextAttachment(Attachments.Create(source), mText));
            var sectionBox = new OrientedBoundingBox(new BoundingBox(new Point3D(0, 0, 0), new Point3D(2, 4, 6)), Matrix3D.Identity);
            // An orthographic camera at (1, 2, 3) looks at (1, 2, 13) along +Z.
            var camera = View3DInfo.CreateViewInfoFromNavisworksData(new Point3D(1, 2, 3), new Point3D(1, 2, 13), true, 5, 7, new Vector3D(0, 1, 0));
            Assert.True(issue.AddViewPointAttachment(Attachments.CreateViewPoint(source, Guid.NewGuid(), "Slab", sectionBox, true), mImage, camera, true));
            // Before Commit the project has no coordination issues.
            Assert.Empty((object[])State("procore", "companies", 0, "projects", 0, "coordination_issues"));
            Assert.True(issue.Commit());

            object project = State("procore", "companies", 0, "projects", 0);
            object stored = At(project, "coordination_issues", 0);
            // Uploads are keyed by uuid so the issue's and viewpoint's upload references can be
            // looked up.
            var uploads = ((object[])At(project, "uploads")).ToDictionary(u => (string)At(u, "uuid"));
            Assert.Equal("Deviation 9", At(stored, "title"));
            // A coordination issue file was created from the source's host file name and uuid, and
            // the issue refers to its id.
            Assert.Equal(new object[] { "tower-b.nwd", "host-file-uuid-2" }, new[] { "name", "uuid" }.Select(k => At(project, "coordination_issue_files", 0, k)));
            Assert.Equal(At(project, "coordination_issue_files", 0, "id"), At(stored, "coordination_issue_file_id"));
            Assert.Equal(Base64(mText), At(uploads[(string)At(stored, "attachment_upload_uuids", 0)], "file", "data"));
            object viewpoint = At(stored, "viewpoints", 0);
            Assert.Equal(Base64(mImage), At(uploads[(string)At(viewpoint, "snapshot_upload_uuid")], "file", "data"));
            object cameraData = Json(At(viewpoint, "camera_data"));
            // The stored view point is (1, 2, 13), the camera's target, with a view-to-world scale
            // of 5.
            Assert.Equal(new[] { 1.0, 2, 13, 5 }, new[] { Number(cameraData, "orthogonal_camera", "camera_view_point", "X"), Number(cameraData, "orthogonal_camera", "camera_view_point", "Y"),
                                                       Number(cameraData, "orthogonal_camera", "camera_view_point", "Z"), Number(cameraData, "orthogonal_camera", "view_to_world_scale") });
            object sections = Json(At(viewpoint, "sections_data"));
            Assert.Equal(false, At(sections, "Enabled"));
            // Box corners are flattened into one sequence, minimum then maximum: 0, 0, 0 then 2,
            // 4, 6 m.
            Assert.Equal(new[] { 0.0, 0, 0, 2, 4, 6 }, ((object[])At(sections, "OrientedBox", "Box")).SelectMany(corner => ((object[])corner).Select(Convert.ToDouble)));

            // Core Annex has no "Non-Conformance" type: no type is kept and nothing is sent, so Core Tower's types are fetched next.
            procore.SetActiveProject(projects[1]);
            procore.CreateNewObservation(source);
            Assert.Empty((object[])State("procore", "companies", 0, "projects", 1, "observations"));
            procore.SetActiveProject(projects[0]);
            // Back on Core Tower, an observation of type 202, "Non-Conformance", is created.
            ValneZa.Issue.I observation = procore.CreateNewObservation(source);
            // The attachment is sent at once; no Commit is called before the state is read.
            Assert.True(observation.AddImageAttachment(Attachments.Create(source), mImage));
            object storedObservation = State("procore", "companies", 0, "projects", 0, "observations", 0);
            Assert.Equal(new object[] { "Deviation 9", 202, "view.png" }, new[] { At(storedObservation, "name"), At(storedObservation, "type_id"), At(storedObservation, "attachments", 0, "name") });

            // Not 201: Core Annex has no such observation type; the service's error is shown and nothing is made.
            procore.SetActiveProject(projects[1]);
            var messages = new List<string>();
            // Each message window's title is recorded and closed with OK.
            Answering(() => procore.CreateNewObservation(source), window => { messages.Add(window.Text); window.DialogResult = DialogResult.OK; });
            // The expected title starts with a newline character.
            Assert.Equal(new[] { "\nSorry there's been a problem with Procore's servers" }, messages);
            Assert.Empty((object[])State("procore", "companies", 0, "projects", 1, "observations"));

            // 401: a token the service does not know opens the sign-in window again, and its new token lists the companies.
            procore.SetTokenAccessInformation(new TokenAccessInformation { access_token = "unknown-token", refresh_token = "unknown-refresh", created_at = Now(), expires_in = 3600 });
            var signIns = new List<string>();
            // The call that meets the 401 opens the sign-in window and returns an empty list.
            Assert.Empty(Answering(procore.GetProjects, window =>
            {
                signIns.Add(window.GetType().Name);
                Navigated(window, RedirectOf(mServer.Base + "/oauth/authorize?redirect_uri=" + Uri.EscapeDataString("http://localhost")));
            }));
            Assert.Equal(new[] { "WebBrowserLogin" }, signIns);
            // The token from that sign-in lists the active company again.
            Assert.Equal(new[] { "Acme Builders" }, procore.GetProjectGroups().Select(company => company.Name));
        });
    }
}
