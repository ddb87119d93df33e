// Stand-in for the BIM 360 Field, BIMTrack and Procore web services and Procore's upload store: one
// HTTP server on 127.0.0.1 answering the requests the bridges in 002_FieldBridge make, over the
// in-memory State seeded from a JSON file. Usage: TrackerServer.exe <port> [seed.json]
// (default: seed.json beside the exe). Paths: Field api/... and fieldapi/..., BIMTrack v2/... and
// connect/..., Procore oauth/... and vapid/..., the upload store s3, and GET _state (the state).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace TrackerServer
{
    /// <summary>A reply; thrown to end a request early with an error.</summary>
    class Reply : Exception
    {
        public int Status;
        public object Body;
        public string Location;
        public Reply(int status, object body) { Status = status; Body = body; }
    }

    class Part { public string Name, FileName, ContentType; public byte[] Data; }

    /// <summary>One request: query, form and multipart fields together, file parts, raw text body.</summary>
    class Call
    {
        public string Method, Path, Body, Bearer;
        public string[] Args;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public List<Part> Parts = new List<Part>();

        /// <summary>Matches method and path; each * in the pattern is one path segment, kept in Args.</summary>
        public bool Is(string method, string pattern)
        {
            var p = pattern.Split('/');
            var s = Path.Split('/');
            if (method != Method || p.Length != s.Length) return false;
            var args = new List<string>();
            for (int i = 0; i < p.Length; i++)
            {
                if (p[i] == "*") args.Add(s[i]);
                else if (p[i] != s[i]) return false;
            }
            Args = args.ToArray();
            return true;
        }
        public string F(string name) => Fields.TryGetValue(name, out var v) ? v : null;
        public IEnumerable<Part> Files => Parts.Where(x => x.FileName != null);
    }

    class Server
    {
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly string mBase;
        readonly State S;

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: TrackerServer.exe <port> [seed.json]");
                Environment.Exit(2);
            }
            string seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            new Server(int.Parse(args[0]), File.ReadAllText(seed)).Run();
        }

        Server(int port, string seedJson)
        {
            mBase = "http://127.0.0.1:" + port + "/";
            // The state lives only in this process: unlike the real services, nothing is kept
            // after exit and the seed file is never written back.
            S = Json.Deserialize<State>(seedJson);
        }

        void Run()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(mBase);
            listener.Start();
            Console.WriteLine("TrackerServer listening on " + mBase);
            Console.Out.Flush();
            while (true)
            {
                // Requests are served one at a time on this thread, so a slow client holds up
                // every other one, unlike the real services.
                var ctx = listener.GetContext();
                Reply reply;
                try
                {
                    reply = Route(Read(ctx.Request));
                }
                catch (Reply r) { reply = r; }
                catch (Exception e) { reply = new Reply(500, Err(e.ToString())); }
                try { Write(ctx.Response, reply); }
                catch (Exception e) when (e is HttpListenerException || e is IOException) { }   // the client went away
            }
        }

        static Call Read(HttpListenerRequest r)
        {
            var c = new Call { Method = r.HttpMethod, Path = r.Url.AbsolutePath.Trim('/') };
            foreach (string k in r.QueryString) if (k != null) c.Fields[k] = r.QueryString[k];
            var auth = r.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer ")) c.Bearer = auth.Substring(7).Trim();
            byte[] body;
            using (var ms = new MemoryStream()) { r.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = r.ContentType ?? "";
            if (type.StartsWith("multipart/form-data")) ReadMultipart(body, c);
            else if (type.StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (var pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
                    c.Fields[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
                }
            }
            else c.Body = Encoding.UTF8.GetString(body);
            return c;
        }

        /// <summary>Splits a multipart/form-data body at the boundary its first line gives.</summary>
        static void ReadMultipart(byte[] body, Call c)
        {
            int lineEnd = IndexOf(body, new byte[] { 13, 10 }, 0);
            if (lineEnd < 0) throw new Reply(400, Err("malformed multipart body"));
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n" + Encoding.ASCII.GetString(body, 0, lineEnd));
            int start = lineEnd + 2;
            while (true)
            {
                int headerEnd = IndexOf(body, new byte[] { 13, 10, 13, 10 }, start);
                int next = IndexOf(body, delimiter, start);
                if (headerEnd < 0 || next < 0 || headerEnd > next) throw new Reply(400, Err("malformed multipart body"));
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var part = new Part
                {
                    Name = Header(headers, @"content-disposition:[^\r\n]*?;\s*name="),
                    FileName = Header(headers, @"content-disposition:[^\r\n]*?;\s*filename="),
                    ContentType = Regex.Match(headers, @"(?im)^content-type:\s*(.*?)\s*$").Groups[1].Value,
                    Data = new byte[next - headerEnd - 4]
                };
                Array.Copy(body, headerEnd + 4, part.Data, 0, part.Data.Length);
                c.Parts.Add(part);
                if (part.FileName == null && part.Name != null) c.Fields[part.Name] = Encoding.UTF8.GetString(part.Data);
                start = next + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                start += 2;
            }
        }

        static string Header(string headers, string prefix)
        {
            var m = Regex.Match(headers, "(?i)" + prefix + "(\"([^\"]*)\"|[^;\r\n]*)");
            return !m.Success ? null : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value.Trim();
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static void Write(HttpListenerResponse res, Reply reply)
        {
            res.StatusCode = reply.Status;
            if (reply.Location != null) res.RedirectLocation = reply.Location;
            if (reply.Body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(Json.Serialize(reply.Body));
                res.ContentType = "application/json; charset=utf-8";
                res.ContentLength64 = bytes.Length;
                res.OutputStream.Write(bytes, 0, bytes.Length);
            }
            res.Close();
        }

        static Reply R(int status, object body) => new Reply(status, body);
        static object Err(string message) => new { error = message };
        static Reply Fail(int status, string message) => new Reply(status, Err(message));

        static T Parse<T>(string json)
        {
            try
            {
                // JSON allows no raw control character inside a string; the serializer here would take one.
                if (json != null && Regex.Matches(json, "\"(?:[^\"\\\\]|\\\\.)*\"").Cast<Match>().Any(m => m.Value.Any(ch => ch < ' ')))
                    throw Fail(400, "malformed JSON: control character in a string");
                return json == null ? throw Fail(400, "JSON missing") : Json.Deserialize<T>(json);
            }
            catch (Reply) { throw; }
            catch (Exception e) { throw Fail(400, "malformed JSON: " + e.Message); }
        }

        static int Int(string value) => int.TryParse(value, out var v) ? v : throw Fail(404, "not found: " + value);
        int NewId() => S.next_id++;
        static string NewToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));   // 64 characters
        }
        static StoredFile Store(Part p, string name = null, string contentType = null) => new StoredFile
        {
            name = name ?? p.FileName,
            content_type = contentType ?? p.ContentType,
            size = p.Data.Length,
            data = Convert.ToBase64String(p.Data)
        };

        Reply Route(Call c)
        {
            if (c.Is("GET", "_state")) return R(200, S);
            return Field(c) ?? BIMTrack(c) ?? Procore(c) ?? Fail(404, "no route " + c.Method + " /" + c.Path);
        }

        // ---------------- BIM 360 Field: form posts, the ticket in the "ticket" field ----------------

        Reply Field(Call c)
        {
            if (!c.Path.StartsWith("api/") && !c.Path.StartsWith("fieldapi/")) return null;
            if (c.Is("POST", "api/login"))
            {
                if (!S.field.users.Any(u => u.username == c.F("username") && u.password == c.F("password")))
                    return Fail(401, "wrong username or password");
                var ticket = NewToken();
                S.field.tickets.Add(ticket);
                return R(200, new { ticket });
            }
            if (!S.field.tickets.Contains(c.F("ticket") ?? "")) return Fail(401, "no valid ticket");
            if (c.Is("POST", "api/projects")) return R(200, S.field.projects.Select(p => new { p.project_id, p.name, p.is_active }));
            FieldProject Project() => S.field.projects.Find(p => p.project_id == c.F("project_id")) ?? throw Fail(404, "no project " + c.F("project_id"));
            if (c.Is("POST", "fieldapi/issues/v1/types")) return R(200, Project().issue_types);
            if (c.Is("POST", "fieldapi/issues/v1/create"))
            {
                var project = Project();
                var issues = Parse<List<FieldIssue>>(c.F("issues"));
                foreach (var issue in issues)
                {
                    issue.id = NewId().ToString();
                    issue.attachments = new List<FieldAttachment>();
                    project.issues.Add(issue);
                }
                return R(200, issues.Select(i => new { i.id, i.temporary_id, i.fields }));
            }
            if (c.Is("POST", "fieldapi/issues/v1/destroy"))
            {
                var ids = (c.F("ids") ?? "").Split(',').Select(x => x.Trim()).ToList();
                var project = Project();
                var gone = project.issues.Where(i => ids.Contains(i.id)).Select(i => i.id).ToList();
                project.issues.RemoveAll(i => gone.Contains(i.id));
                return gone.Count == 0 ? Fail(404, "no such issue") : R(200, gone);
            }
            if (c.Is("POST", "api/attachments"))
            {
                var meta = Parse<Dictionary<string, object>>(c.F("attachment"));
                meta.TryGetValue("container_id", out var containerId);
                meta.TryGetValue("container_type", out var containerType);
                var issue = Project().issues.Find(i => i.id == containerId as string);
                if (issue == null || (containerType as string) != "Issue") return Fail(404, "no such issue");
                var file = c.Files.FirstOrDefault(p => p.Name == "original") ?? throw Fail(400, "file part 'original' missing");
                var attachment = new FieldAttachment { id = NewId().ToString(), attachment = meta, file = Store(file) };
                issue.attachments.Add(attachment);
                return R(200, new { attachment.id });
            }
            return null;
        }

        // ---------------- OAuth2 (BIMTrack connect/..., Procore oauth/...) ----------------

        /// <summary>The browser page: grants at once and sends the browser back with a new code.</summary>
        static Reply Authorize(OAuthGrants g, Call c)
        {
            // Grants at once with no sign-in or consent page, and client_id and scope are not
            // looked at, unlike the real authorization endpoints, which make the user log in and
            // check the client.
            var code = new Code { code = NewToken(), code_challenge = c.F("code_challenge"), redirect_uri = c.F("redirect_uri") };
            if (code.redirect_uri == null) return Fail(400, "redirect_uri missing");
            g.codes.Add(code);
            string state = c.F("state");
            return new Reply(302, null) { Location = code.redirect_uri + "?code=" + code.code + (state == null ? "" : "&state=" + Uri.EscapeDataString(state)) };
        }

        /// <summary>Exchanges a code (checking redirect_uri and the PKCE verifier) or a refresh token
        /// (which then ends, with its access token) for a new access and refresh token.</summary>
        static Reply TokenExchange(OAuthGrants g, Call c)
        {
            // Neither client_id nor client_secret is checked here, whereas the real token
            // endpoints refuse an unknown client.
            string grant = c.F("grant_type");
            if (grant == "authorization_code")
            {
                var code = g.codes.Find(x => x.code == c.F("code"));
                string challenge = null;
                if (code?.code_challenge != null)
                    using (var sha = SHA256.Create())
                        challenge = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(c.F("code_verifier") ?? "")))
                            .Replace('+', '-').Replace('/', '_').TrimEnd('=');
                if (code == null || (code.redirect_uri != null && code.redirect_uri != c.F("redirect_uri")) || challenge != code.code_challenge)
                    return R(400, new { error = "invalid_grant" });
                g.codes.Remove(code);
            }
            else if (grant == "refresh_token")
            {
                var old = g.tokens.Find(t => t.refresh_token != null && t.refresh_token == c.F("refresh_token"));
                if (old == null) return R(400, new { error = "invalid_grant" });
                g.tokens.Remove(old);
            }
            else return R(400, new { error = "unsupported_grant_type" });
            var token = new Token { access_token = NewToken(), refresh_token = NewToken() };
            g.tokens.Add(token);
            // expires_in is only reported: nothing records when a token was made, so an access
            // token stays valid until its refresh token is used, unlike the real services, where
            // it runs out.
            return R(200, new { token.access_token, token_type = "Bearer", expires_in = 3600, token.refresh_token });
        }

        static void CheckBearer(OAuthGrants g, Call c)
        {
            // Any access token this service handed out is accepted for every hub, company, project
            // and call; there are no scopes or per-user rights as the real APIs have.
            if (c.Bearer == null || !g.tokens.Any(t => t.access_token == c.Bearer)) throw Fail(401, "no valid access token");
        }

        // ---------------- BIMTrack: auth connect/..., API v2/... with a Bearer token ----------------

        Reply BIMTrack(Call c)
        {
            if (c.Is("GET", "connect/authorize")) return Authorize(S.bimtrack, c);
            if (c.Is("POST", "connect/token")) return TokenExchange(S.bimtrack, c);
            if (c.Is("GET", "connect/endsession"))
                return c.F("endSessionId") != null ? R(200, new { signed_out = true })
                    : new Reply(302, null) { Location = mBase + "connect/endsession?endSessionId=" + Guid.NewGuid().ToString("N") };
            if (!c.Path.StartsWith("v2/")) return null;
            CheckBearer(S.bimtrack, c);
            if (c.Is("GET", "v2/hubs")) return R(200, S.bimtrack.hubs.Select(h => new { h.Id, h.Name }));
            var seg = c.Path.Split('/');
            if (seg.Length < 4 || seg[1] != "hubs" || seg[3] != "projects") return null;
            var hub = S.bimtrack.hubs.Find(h => h.Id.ToString() == seg[2]) ?? throw Fail(404, "no hub " + seg[2]);
            if (c.Is("GET", "v2/hubs/*/projects")) return R(200, hub.Projects.Select(p => new { p.Id, p.Name, p.Types }));
            var project = seg.Length > 4 ? hub.Projects.Find(p => p.Id.ToString() == seg[4]) : null;
            if (project == null) throw Fail(404, "no project");
            if (c.Is("GET", "v2/hubs/*/projects/*")) return R(200, new { project.Id, project.Name, project.Types });
            if (c.Is("POST", "v2/hubs/*/projects/*/issues"))
            {
                if (!int.TryParse(c.F("TypeId"), out var typeId) || !project.Types.Any(t => t.Id == typeId)) return Fail(400, "unknown TypeId");
                if (string.IsNullOrEmpty(c.F("Title"))) return Fail(400, "Title missing");
                var issue = new BIMTrackIssue { Id = NewId(), Title = c.F("Title"), Description = c.F("Description"), TypeId = typeId, Confidentiality = c.F("Confidentiality") };
                project.Issues.Add(issue);
                return R(201, new { issue.Id, issue.Title });
            }
            if (c.Is("DELETE", "v2/hubs/*/projects/*/archivedissues/*"))
            {
                var archived = project.Issues.Find(i => i.Id.ToString() == c.Args[2] && i.Archived) ?? throw Fail(404, "no archived issue " + c.Args[2]);
                project.Issues.Remove(archived);
                return R(200, new { archived.Id });
            }
            if (seg.Length < 7 || seg[5] != "issues") return null;
            var target = project.Issues.Find(i => i.Id.ToString() == seg[6]) ?? throw Fail(404, "no issue " + seg[6]);
            if (c.Is("PATCH", "v2/hubs/*/projects/*/issues/*"))
            {
                if (c.F("ArchiveIssue") != null) target.Archived = bool.Parse(c.F("ArchiveIssue"));
                return R(200, new { target.Id, target.Archived });
            }
            if (c.Is("POST", "v2/hubs/*/projects/*/issues/*/attachments"))
            {
                if (!c.Files.Any()) return Fail(400, "no file");
                var added = c.Files.Select(f => new BIMTrackAttachment { Id = NewId(), File = Store(f) }).ToList();
                target.Attachments.AddRange(added);
                return R(201, added.Select(a => new { a.Id, Name = a.File.name }));
            }
            if (c.Is("POST", "v2/hubs/*/projects/*/issues/*/viewpoints"))
            {
                var metadata = Parse<object>(c.F("viewpointMetadata"));
                var file = c.Files.FirstOrDefault() ?? throw Fail(400, "no image");
                var viewpoint = new BIMTrackViewpoint { Id = NewId(), Metadata = metadata, File = Store(file) };
                target.Viewpoints.Add(viewpoint);
                return R(201, new { viewpoint.Id });
            }
            return null;
        }

        // ---------------- Procore: oauth/..., vapid/... with a Bearer token, upload store s3 ----------------

        ProcoreProject ProcoreProjectOf(int id) =>
            S.procore.companies.SelectMany(x => x.projects).FirstOrDefault(p => p.id == id) ?? throw Fail(404, "no project " + id);

        Reply Procore(Call c)
        {
            if (c.Is("GET", "oauth/authorize")) return Authorize(S.procore, c);
            if (c.Is("POST", "oauth/token")) return TokenExchange(S.procore, c);
            if (c.Is("POST", "s3"))
            {
                var upload = S.procore.companies.SelectMany(x => x.projects).SelectMany(p => p.uploads).FirstOrDefault(u => u.key == c.F("key"));
                // The policy and signature are only compared with the strings stored for the key;
                // unlike Amazon S3, no AWS Signature Version 4 is computed, and the credential,
                // algorithm and date fields go unchecked.
                if (upload == null || upload.policy != c.F("policy") || upload.signature != c.F("x-amz-signature")) return Fail(403, "signature does not match");
                var file = c.Parts.Find(p => p.Name == "file") ?? throw Fail(400, "file missing");
                upload.file = Store(file, upload.filename ?? file.FileName, c.F("Content-Type"));
                return R(204, null);
            }
            if (!c.Path.StartsWith("vapid/")) return null;
            CheckBearer(S.procore, c);
            if (c.Is("GET", "vapid/companies")) return R(200, S.procore.companies.Select(x => new { x.id, x.name, x.is_active }));
            if (c.Is("GET", "vapid/projects"))
            {
                var company = S.procore.companies.Find(x => x.id.ToString() == c.F("company_id")) ?? throw Fail(404, "no company");
                return R(200, company.projects.Select(p => new { p.id, p.name }));
            }
            if (c.Is("POST", "vapid/projects/*/uploads"))
            {
                var project = ProcoreProjectOf(Int(c.Args[0]));
                string uuid = Guid.NewGuid().ToString(), date = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'");
                var upload = new ProcoreUpload { uuid = uuid, key = "uploads/" + uuid, content_type = c.F("response_content_type"), filename = c.F("response_filename"), signature = NewToken() };
                upload.policy = Convert.ToBase64String(Encoding.UTF8.GetBytes(Json.Serialize(new { conditions = new object[] { new { key = upload.key } } })));
                project.uploads.Add(upload);
                var fields = new Dictionary<string, string> { ["key"] = upload.key, ["Content-Type"] = upload.content_type };
                if (upload.filename != null) fields["Content-Disposition"] = "inline; filename=\"" + upload.filename + "\"";
                fields["policy"] = upload.policy;
                fields["x-amz-credential"] = "stand-in/" + date.Substring(0, 8) + "/s3/aws4_request";
                fields["x-amz-algorithm"] = "AWS4-HMAC-SHA256";
                fields["x-amz-date"] = date;
                fields["x-amz-signature"] = upload.signature;
                return R(201, new { uuid, url = mBase + "s3", fields });
            }
            if (c.Is("GET", "vapid/coordination_issue_files/*"))
            {
                var found = ProcoreProjectOf(Int(c.F("project_id"))).coordination_issue_files.Find(f => f.uuid == c.Args[0]);
                return found == null ? Fail(404, "coordination_issue_files_not_found") : R(200, found);
            }
            if (c.Is("GET", "vapid/observations/types")) return R(200, ProcoreProjectOf(Int(c.F("project_id"))).observation_types);
            if (c.Is("PATCH", "vapid/observations/items/*"))
            {
                var observation = ProcoreProjectOf(Int(c.F("project_id"))).observations.Find(o => o.id.ToString() == c.Args[0]) ?? throw Fail(404, "no observation");
                observation.attachments.AddRange(c.Files.Select(f => Store(f)));
                return R(200, Describe(observation));
            }
            if (!c.Is("POST", "vapid/coordination_issue_files") && !c.Is("POST", "vapid/coordination_issues") && !c.Is("POST", "vapid/observations/items"))
                return null;
            var body = Parse<ProcoreBody>(c.Body);
            var into = ProcoreProjectOf(body.project_id);
            if (c.Is("POST", "vapid/coordination_issue_files"))
            {
                var file = body.coordination_issue_file ?? throw Fail(400, "coordination_issue_file missing");
                file.id = NewId();
                into.coordination_issue_files.Add(file);
                return R(201, file);
            }
            if (c.Is("POST", "vapid/coordination_issues"))
            {
                var issue = body.coordination_issue ?? throw Fail(400, "coordination_issue missing");
                if (string.IsNullOrEmpty(issue.title) || issue.title.Length > 80) return Fail(422, "title must have 1 to 80 characters");
                if (issue.coordination_issue_file_id != null && !into.coordination_issue_files.Any(f => f.id == issue.coordination_issue_file_id))
                    return Fail(422, "no coordination issue file " + issue.coordination_issue_file_id);
                foreach (var uuid in issue.attachment_upload_uuids.Concat(issue.viewpoints.Select(v => v.snapshot_upload_uuid)))
                    if (!into.uploads.Any(u => u.uuid == uuid && u.file != null)) return Fail(422, "no stored upload " + uuid);
                issue.id = NewId();
                into.coordination_issues.Add(issue);
                return R(201, new { issue.id, issue.title });
            }
            if (c.Is("POST", "vapid/observations/items"))
            {
                var observation = body.observation ?? throw Fail(400, "observation missing");
                if (string.IsNullOrEmpty(observation.name)) return Fail(422, "name missing");
                if (!into.observation_types.Any(t => t.id == observation.type_id)) return Fail(422, "unknown type_id");
                observation.id = NewId();
                observation.status = "initiated";
                observation.created_at = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                observation.attachments = new List<StoredFile>();
                into.observations.Add(observation);
                return R(201, new[] { Describe(observation) });
            }
            return null;
        }

        static object Describe(ProcoreObservation o) => new
        {
            o.id, o.name, o.description, o.status, o.created_at, o.type_id,
            attachments = o.attachments.Select(a => new { a.name, a.size })
        };
    }
}
