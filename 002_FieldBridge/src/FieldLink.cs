/*
 * Wraps the REST calls of a remote issue-tracking service. These calls sign in for a ticket, list
 * projects, issue filters and issue types, page through issues, and create issues, delete issues
 * and attach files to them. Each call builds a fresh RestSharp client on mBaseURL and posts form
 * parameters, reading the ticket through the injected getter and storing a new one through the
 * injected setter. Most results land in the shared mFieldSettings object. Its current project and
 * filter ids must be set before the issue-filter and issue-page calls, which otherwise sign out.
 * Three methods take BackgroundWorker DoWork signatures so the UI can run them off its thread.
 */
using SelriLia;
using ValneZa;
using ValneZa.Issue.Attachment;
using ValneZa.Issue.TrackingSystem;
using RestSharp;
using RestSharp.Serialization.Json;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace FieldBridge
{
    public class FieldLink
    {
        Panel mLoginPanel;
        /// <summary>
        /// Shared state for the calls: the selections made by the caller (project, filter, issue,
        /// filter_by_id) steer the requests, and fetched lists and paging offsets are written back
        /// here.
        /// </summary>
        public FieldSettings mFieldSettings = new FieldSettings();
        /// <summary>
        /// Supplies the current ticket; a null result is treated as signed out by refreshUI and by
        /// the issue calls.
        /// </summary>
        Func<string> mGetAccessTokenFunction;
        /// <summary>
        /// Receives the new ticket after sign-in, and an empty TokenAccessInformation on sign-out.
        /// </summary>
        Action<TokenAccessInformation> mSetTokenAccessInformation;
        public FieldLink( Func<string> iGetAccessToken, Action<TokenAccessInformation> iSetTokenInfo)
        {
            mGetAccessTokenFunction = iGetAccessToken;
                mSetTokenAccessInformation = iSetTokenInfo;
        }
        /// <summary>
        /// Shows the login panel filling its parent when there is no ticket, otherwise hides it.
        /// Focus is given to each empty text box in turn, so the last empty one in control order
        /// ends up focused.
        /// </summary>
        private void refreshUI()
        {
            var token = mGetAccessTokenFunction();
            if (token == null)
            {
                mLoginPanel.Visible = true;
                mLoginPanel.Dock = DockStyle.Fill;
                foreach (Control control in mLoginPanel.Controls)
                {
                    if (control is TextBox && control.Text.Length == 0)
                    {
                        control.Focus();
                    }
                }
            }
            else
            {
                mLoginPanel.Dock = DockStyle.None;
                mLoginPanel.Visible = false;
            }
        }
        /// <summary>
        /// Reports failures to the user with a message box but does not stop the caller, so callers
        /// still check StatusCode themselves. A timed-out reply carries no HTTP 200, so the early
        /// return keeps it from also showing the second message.
        /// </summary>
        void handleResponseStatusCode(IRestResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.TimedOut)
            {
                _ = MessageBox.Show("This operation timed out ... Autodesk's servers are not responding.");
                return;
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                _ = MessageBox.Show("This BIM360 Field operation returned error " + (int)response.StatusCode + " " + response.StatusDescription, "Sorry there's been a problem with Autodesk's servers");
            }
        }
        /// <summary>
        /// The clear methods cascade: clearing projects clears filters, which clears paging, which
        /// clears the issue page and the current issue id, so a broader change never leaves
        /// narrower data behind.
        /// </summary>
        void clearProjects()
        {
            mFieldSettings.projects.Clear();
            mFieldSettings.current_project_id = "";
            clearIssueFilters();
        }


        void clearIssueFilters()
        {
            mFieldSettings.issue_filters.Clear();
            mFieldSettings.current_issue_filter_id = "";
            clearIssuesTotalWithCounts();
        }
        void clearIssuesTotalWithCounts()
        {
            mFieldSettings.issue_actual_offset = 0;
            mFieldSettings.issue_desired_offset = 0;
            // -1 marks that no empty page has been seen yet for the current filter or search.
            mFieldSettings.issue_last_good_results = -1;
            clearIssuePage(1);
        }
        /// <summary>
        /// A flag above zero also drops the current issue selection; zero or less keeps it, so a
        /// reloaded page can still find the selected issue by id.
        /// </summary>
        void clearIssuePage(int resetCurrentIssueFlag)
        {
            mFieldSettings.issues.Clear();
            if (resetCurrentIssueFlag > 0)
            {
                mFieldSettings.current_issue_id = "";
            }
        }
        /// <summary>
        /// Posts the credentials as form parameters and, on HTTP 200 with a non-null ticket, hands
        /// the ticket to the setter; any other outcome leaves the stored token untouched apart from
        /// the message box from handleResponseStatusCode.
        /// </summary>
        void fieldGetToken(string email, string password)
        {
            RestClient client = new RestClient
            {
                BaseUrl = new Uri(mBaseURL)
            };
            RestRequest request = new RestRequest
            {
                Timeout = 10000,
                Resource = "api/login",
                Method = Method.POST
            };

            _ = request.AddParameter("username", email);
            _ = request.AddParameter("password", password);

            IRestResponse response = client.Execute(request);
            handleResponseStatusCode(response);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonDeserializer deserializer = new JsonDeserializer();
                var result = deserializer.Deserialize<FieldToken>(response);

                if (result.ticket != null)
                {
                    var tokenAccessInformation = new TokenAccessInformation();
                    tokenAccessInformation.access_token = result.ticket;
                    mSetTokenAccessInformation(tokenAccessInformation);
                }
            }
        }
        void fieldReleaseToken()
        {
        }
        /// <summary>
        /// Returns the projects as a new list rather than storing them, although
        /// mFieldSettings.projects is emptied and the project and filter selections reset first. A
        /// non-200 reply or unreadable JSON yields an empty list, since the catch swallows the
        /// deserializer exception.
        /// </summary>
        public List<FieldProject> fieldGetProjects(string token)
        {
            RestClient client = new RestClient() {
                BaseUrl = new Uri(mBaseURL)
            };
            List<FieldProject> projects = new List<FieldProject>();
            clearProjects();

            RestRequest request = new RestRequest()
            {
                Timeout = 10000,
                Resource = "api/projects",
                Method = Method.POST
            };
            // The ticket travels as a form parameter on every call, not as a header.
            _ = request.AddParameter("ticket", token);

            IRestResponse response = client.Execute(request);
            handleResponseStatusCode(response);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonDeserializer deserializer = new JsonDeserializer();
                List<FieldProject> fieldProjects;
                try
                {
                    fieldProjects = deserializer.Deserialize<List<FieldProject>>(response);
                    if (fieldProjects != null)
                    {
                        foreach (FieldProject item in fieldProjects)
                        {
                            projects.Add(item);
                        }
                    }
                }
                catch
                {
                }
            }
            return projects;
        }

        /// <summary>
        /// DoWork handler that fills mFieldSettings.issue_filters for the current project; the
        /// event arguments are not used. Filters are cleared before the checks, so any early exit
        /// leaves the list empty.
        /// </summary>
        public void fieldGetIssueFilters(object sender, DoWorkEventArgs e)   // Async Call
        {
            RestClient client = new RestClient();
            client.BaseUrl = new Uri(mBaseURL);

            string ticket = mGetAccessTokenFunction();

            clearIssueFilters();

            // Without a ticket or a chosen project this signs out without refreshing the UI, which
            // also clears every selection.
            if (ticket == null || mFieldSettings.current_project_id.Length == 0)
            {
                signOut(false);
                return;
            }

            RestRequest request = new RestRequest()
            {
                Timeout = 10000,
                Resource = "api/issue_filters",
                Method = Method.POST
            };

            _ = request.AddParameter("ticket", ticket);
            _ = request.AddParameter("project_id", mFieldSettings.current_project_id);

            IRestResponse response = client.Execute(request);
            handleResponseStatusCode(response);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonDeserializer deserializer = new JsonDeserializer();
                List<FieldIssueFilter> fieldIssueFilters;
                try
                {
                    fieldIssueFilters = deserializer.Deserialize<List<FieldIssueFilter>>(response);
                    if (fieldIssueFilters != null)
                    {
                        foreach (FieldIssueFilter item in fieldIssueFilters)
                        {
                            mFieldSettings.issue_filters.Add(item);
                        }
                    }
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Resets both offsets to zero and the end marker to -1, then loads the first page and
        /// drops the current issue selection.
        /// </summary>
        public void fieldGetIssuesTotalWithCount(object sender, DoWorkEventArgs e)   // Async Call
        {
            clearIssuesTotalWithCounts();
            _getIssuePage(1);
        }
        /// <summary>
        /// Loads one page of issues starting at issue_desired_offset, either by identifier search
        /// or by issue filter. The shown page is replaced only when the server returns at least one
        /// issue; an empty reply keeps the previous issues and records where results ended.
        /// </summary>
        private void _getIssuePage(int resetCurrentIssueFlag)
        {
            RestClient client;
            RestRequest request;
            IRestResponse response;

            client = new RestClient();
            client.BaseUrl = new Uri(mBaseURL);

            string ticket;


            ticket = mGetAccessTokenFunction();

            // Needs a ticket, a project, and either a filter or an identifier to search for;
            // otherwise it signs out without a UI refresh.
            if (ticket == null || mFieldSettings.current_project_id.Length == 0 || (mFieldSettings.current_issue_filter_id.Length == 0 && mFieldSettings.filter_by_id.Length == 0))
            {
                signOut(false);
                return;
            }

            request = new RestRequest()
            {
                Timeout = 10000,
                Method = Method.POST
            };

            _ = request.AddParameter("ticket", ticket);
            _ = request.AddParameter("project_id", mFieldSettings.current_project_id);

            if (mFieldSettings.filter_by_id.Length > 0) // get a specific issue by searching for the identifier
            {
                request.Resource = "fieldapi/issues/v1/search";
                // Builds a one-element JSON array of condition strings; for filter_by_id ABC-1 the
                // value sent is ["f--identifier,eq,\"ABC-1\""], with the inner quotes escaped for
                // JSON.
                string condition = "[\"f--identifier,eq,\\\"" + mFieldSettings.filter_by_id + "\\\"\"]";
                _ = request.AddParameter("conditions", condition);
            }
            else
            {
                request.Resource = "api/get_issues";
                _ = request.AddParameter("issue_filter_id", mFieldSettings.current_issue_filter_id);
            }

            // The caller moves issue_desired_offset; issue_actual_offset only follows it once a
            // non-empty page arrives.
            _ = request.AddParameter("offset", mFieldSettings.issue_desired_offset);
            _ = request.AddParameter("limit", ISSUE_PAGE_LIMIT);

            response = client.Execute(request);
            handleResponseStatusCode(response);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonDeserializer deserializer = new JsonDeserializer();
                List<FieldIssue> fieldIssues;
                try
                {
                    fieldIssues = deserializer.Deserialize<List<FieldIssue>>(response);
                    if (fieldIssues != null)
                    {
                        if (fieldIssues.Count() > 0)
                        {
                            // The old page is cleared only here, after a non-empty reply, and the
                            // actual offset catches up with the desired one.
                            clearIssuePage(resetCurrentIssueFlag);
                            mFieldSettings.issue_actual_offset = mFieldSettings.issue_desired_offset;
                            foreach (FieldIssue item in fieldIssues)
                            {
                                // When id is present it overrides issue_id, so issue_id is the one
                                // key that getCurrentIssue matches on.
                                if (item.id.Length > 0) { item.issue_id = item.id; }
                                foreach (FieldAttachment attachment in item.attachments)
                                {
                                    // created_at is parsed with the current culture; a string that
                                    // cannot be parsed throws to the empty catch below, which ends
                                    // the loop with the page only partly filled.
                                    attachment.created_at_datetime = Convert.ToDateTime(attachment.created_at);

                                    // Attachments with exactly these pixel dimensions are counted
                                    // in bimtrace_note_count.
                                    if (attachment.width == 3264 && attachment.height == 5066) // bimtrace
                                    {
                                        item.bimtrace_note_count++;
                                    }
                                }
                                // Orders attachments oldest first by the parsed time.
                                item.attachments.Sort((x, y) => DateTime.Compare(x.created_at_datetime,y.created_at_datetime));

                                foreach(FieldIssueField field in item.fields)
                                {
                                    // Description and Identifier are copied out of the generic
                                    // field list by exact name; if a name repeats, the last value
                                    // wins.
                                    if(field.name.CompareTo("Description")==0)
                                    {
                                        item.description = field.value;
                                    }
                                    if (field.name.CompareTo("Identifier") == 0)
                                    {
                                        item.identifier = field.value;
                                    }
                                }

                               // Issues with an empty description are left out, so a page can hold
                               // fewer than ISSUE_PAGE_LIMIT issues even when the server returned
                               // a full one.
                               if( item.description.Length!=0)
                                {
                                    mFieldSettings.issues.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // An empty reply marks the end: issue_last_good_results takes the
                            // offset of the last page that had issues, and the shown issues stay.
                            mFieldSettings.issue_last_good_results = mFieldSettings.issue_actual_offset;
                        }
                    }
                }
                catch
                {
                }
            }

        }
        /// <summary>
        /// DoWork handler; e.Argument must be a boxed int, passed on as the reset flag, or the cast
        /// throws.
        /// </summary>
        public void fieldGetIssuePage(object sender, DoWorkEventArgs e)   // Async Call
        {
            _getIssuePage((int)e.Argument);

        }
        /// <summary>
        /// Returns the id of the type named issueTypeName, or an empty string when the request
        /// fails, the reply cannot be read or no name matches; with several matches the last wins.
        /// Every type received is appended to mFieldSettings.issue_types, which this method does
        /// not clear, and unlike the other calls it shows no message on an HTTP error.
        /// </summary>
        public string getIssueTypeId(string token,string current_project_id, string issueTypeName )
        {
            string issue_type_id = "";
            RestClient client = new RestClient()
            {
                BaseUrl = new Uri(mBaseURL)
            };

            RestRequest request = new RestRequest()
            {
                Timeout = 10000,
                Resource = "fieldapi/issues/v1/types",
                Method = Method.POST
            };

            _ = request.AddParameter("ticket", token);
            _ = request.AddParameter("project_id", current_project_id);
                        
            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonDeserializer deserializer = new JsonDeserializer();
                List<IssueType> items;
                try
                {
                    items = deserializer.Deserialize<List<IssueType>>(response);
                    if (items != null && items.Count() > 0)
                    {
                        foreach (IssueType item in items)
                        {
                            mFieldSettings.issue_types.Add(item);
                            if (item.name == issueTypeName)
                            {
                                issue_type_id = item.id;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return issue_type_id;
        }

        /// <summary>
        /// String ids default to empty rather than null because the code tests their Length.
        /// </summary>
        public class FieldSettings
        {
            public int issue_actual_offset { get; set; }
            public int issue_desired_offset { get; set; }

            /// <summary>
            /// -1 until an empty page is seen, then the offset of the last page that returned
            /// issues.
            /// </summary>
            public int issue_last_good_results { get; set; }
            public bool filter_bimtrace { get; set; }
            public List<FieldProject> projects { get; set; } = new List<FieldProject>();

            public string current_project_id { get; set; } = "";

            public List<FieldIssueFilter> issue_filters { get; set; } = new List<FieldIssueFilter>();

            public string current_issue_filter_id { get; set; } = "";

            public List<FieldIssue> issues { get; set; } = new List<FieldIssue>();
            public string current_issue_id { get; set; } = "";

            public List<IssueType> issue_types { get; set; } = new List<IssueType>();

            public string selected_issue_type_id { get; set; } = "";

            /// <summary>
            /// When non-empty, _getIssuePage searches by this identifier instead of using
            /// current_issue_filter_id.
            /// </summary>
            public string filter_by_id { get; set; } = "";

        }

        /// <summary>
        /// The classes below mirror JSON replies; RestSharp's JsonDeserializer fills them by
        /// property name, so renaming a property changes which JSON field it reads.
        /// </summary>
        public class FieldToken
        {
            public string ticket { get; set; } = "";
        }



        public class FieldProject
        {
            public bool is_active { get; set; }

            public string project_id { get; set; } = "";

            public string name { get; set; } = "";
        }
        

        public class FieldIssueFilter
        {
            public string issue_filter_id { get; set; } = "";

            public string name { get; set; } = "";
        }

        public class FieldAttachment
        {
            public int height { get; set; }

            public int width { get; set; }

            public string id { get; set; } = "";

            public string created_at { get; set; } = "";

            /// <summary>
            /// Defaults to construction time and is overwritten from created_at when a page loads.
            /// </summary>
            public DateTime created_at_datetime { get; set; } = DateTime.Now;
        }
        public class FieldIssue
        {
            /// <summary>
            /// description, identifier and bimtrace_note_count are set by _getIssuePage from the
            /// fields and attachments lists.
            /// </summary>
            public string issue_id { get; set; } = "";
            public string id { get; set; } = "";

            public string description { get; set; } = "";

            public string identifier { get; set; } = "";

            public List<FieldAttachment> attachments { get; set; } = new List<FieldAttachment>();

            public List<FieldIssueField> fields { get; set; } = new List<FieldIssueField>();
            public int bimtrace_note_count { get; set; }
        }
        public class FieldIssueField
        {
            public string id { get; set; } = "";
            public string name { get; set; } = "";

            public string value { get; set; } = "";

        }
        public class IssueType
        {
            public string category_name { get; set; } = "";

            public string name { get; set; } = "";

            public string id { get; set; } = "";
        }
        public class FieldIssueCount
        {
            public int count { get; set; }
        }
        public class IssueId
        {
            public string temporary_id { get; set; } = "";
            public string id { get; set; } = "";
        }
        /// <summary>
        /// Only requests a ticket; it neither refreshes the UI nor loads projects.
        /// </summary>
        public void signIn(string email, string password)
        {
            fieldGetToken(email, password);
        }
        /// <summary>
        /// Stores an empty token and clears the project, filter and issue selections and lists;
        /// paging offsets, issue_types and filter_by_id keep their values. The UI is refreshed only
        /// when refresh is true.
        /// </summary>
        void signOut(bool refresh)
        {
            fieldReleaseToken();

            mSetTokenAccessInformation(new TokenAccessInformation());

            mFieldSettings.current_issue_filter_id = "";
            mFieldSettings.issue_filters.Clear();
            mFieldSettings.current_issue_id = "";
            mFieldSettings.issues.Clear();
            mFieldSettings.current_project_id = "";
            mFieldSettings.projects.Clear();
            if (refresh)
            {
                refreshUI();
            }
        }
        /// <summary>
        /// Returns the issue on the current page whose issue_id equals current_issue_id, the last
        /// one if several match, or a new empty FieldIssue when none does, so callers never get
        /// null.
        /// </summary>
        FieldIssue getCurrentIssue()    // FieldIssue can be different for the same "issue" over time
        {
            FieldIssue fieldIssue = new FieldIssue();
            foreach (FieldIssue oneIssue in mFieldSettings.issues)
            {
                if (string.Compare(oneIssue.issue_id, mFieldSettings.current_issue_id) == 0)
                {
                    fieldIssue = oneIssue;
                }
            }
            return fieldIssue;
        }
        /// <summary>
        /// Searches only the current issue's attachments; an unknown id or no current issue yields
        /// a new empty FieldAttachment rather than null.
        /// </summary>
        public FieldAttachment getAttachment(string id)
        {
            FieldIssue issue = getCurrentIssue();
            FieldAttachment attachment = new FieldAttachment();
            foreach (FieldAttachment oneAttachment in issue.attachments)
            {
                if (string.Compare(oneAttachment.id, id) == 0)
                {
                    attachment = oneAttachment;
                }
            }
            return attachment;
        }

        /// <summary>
        /// Creates one Draft issue from a hand-built JSON array and returns the first issue in the
        /// reply, or null when the status is not 200 or the call throws; exceptions are shown in a
        /// message box. The issue type field is sent only when an id is given.
        /// </summary>
        public FieldIssue createIssue(string issueDescription, string ticket, string current_project_id , string selected_issue_type_id="")
        {
            RestClient client = new RestClient()
            {
                BaseUrl = new Uri(mBaseURL)
            };

            RestRequest request = new RestRequest()
            {
                Timeout = 10000,
                Resource = "fieldapi/issues/v1/create",
                Method = Method.POST
            };

            _ = request.AddParameter("ticket", ticket);
            _ = request.AddParameter("project_id", current_project_id);
            string strToJsonEscape = null;

            // Backslashes must be escaped before quotes; in the other order the backslashes added
            // for quotes would be doubled. Control characters such as newlines become \u escapes.
            issueDescription = issueDescription.Replace("\\", "\\\\").Replace("\"", "\\\"");//for \ and ""
            issueDescription = string.Concat(issueDescription.Select(c => c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString()));


            strToJsonEscape = "{\"id\":\"f--description\",\"value\":\"" + issueDescription + "\"},";
            if (selected_issue_type_id != "")
            {
                strToJsonEscape += "{\"id\":\"f--issue_type_id\",\"value\":\"" + selected_issue_type_id + "\"},";
            }

            strToJsonEscape += "{\"id\":\"f--status\",\"value\":\"Draft\"},";

            // remove the last comma - chars end in a ,]} 
            int len = strToJsonEscape.Length;
            if (len > 0)
            {
                strToJsonEscape=strToJsonEscape.Remove(len - 1);
            }

            // With description Leak and no type the value sent is
            // [{"temporary_id":"Tmp001","fields":[{"id":"f--description","value":"Leak"},{"id":"f--status","value":"Draft"}]}].
            strToJsonEscape = "[{\"temporary_id\":\"Tmp001\",\"fields\":[" + strToJsonEscape + "]}]";
            _ = request.AddParameter("issues", strToJsonEscape);

            FieldIssue newIssue = null;
            try
            {
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    JsonDeserializer deserializer = new JsonDeserializer();
                    var result = deserializer.Deserialize<List<FieldIssue>>(response);
                    // Only the first returned issue is used, matching the single temporary entry
                    // sent; an empty list throws here and is reported by the catch.
                    newIssue = result[0];
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.ToString());
            }
            return newIssue;
        }

        /// <summary>
        /// Deletes one issue by id; the response status is ignored, so only exceptions reach the
        /// user.
        /// </summary>
        public void destroyIssue(string ticket, string project_id, string currentIssueId)
        {
            RestClient client = new RestClient()
            {
                BaseUrl = new Uri(mBaseURL)
            };

            RestRequest request = new RestRequest()
            {
                Timeout = 10000,
                Resource = "fieldapi/issues/v1/destroy",
                Method = Method.POST
            };

            _ = request.AddParameter("ticket", ticket);
            _ = request.AddParameter("project_id", project_id);
            _ = request.AddParameter("ids", currentIssueId);
            
            try
            {
                _ = client.Execute(request);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.ToString());
            }            
        }

        /// <summary>
        /// Posts a multipart request carrying the attachment metadata as a JSON object string and
        /// the file itself under original. Returns true only on HTTP 200; a failed status or an
        /// exception goes to CONTRACTS.Fail and leaves the result false.
        /// </summary>
        public bool TryUploadFile(string ticket, string current_project_id, string current_issue_id, IRO iIssueAttachment, FileInfo iFileInfo, string iMIMEContentType)
        {
            bool returnValue = false;
            RestClient client;
            RestRequest request;

            client = new RestClient();
            client.BaseUrl = new Uri(mBaseURL);

            request = new RestRequest();
            request.Resource = "/api/attachments";
            request.Method = Method.POST;

            _ = request.AddParameter("ticket", ticket);
            _ = request.AddParameter("project_id", current_project_id);

            Dictionary<string, string> content = new Dictionary<string, string>();
            // Local time with its UTC offset, a time part such as 14:05:09 +01:00; the file times
            // and the current time all use it.
            string dateStringToSendToServer = "yyyy-MM-dd HH:mm:ss zzz";
            string zDateNow = DateTime.Now.ToString(dateStringToSendToServer);

            content["fcreate_date"] = iFileInfo.CreationTime.ToString(dateStringToSendToServer);
            content["fmod_date"] = iFileInfo.LastWriteTime.ToString(dateStringToSendToServer);
            content["created_at"] = zDateNow;
            content["updated_at"] = zDateNow;

            content["size"] = iFileInfo.Length.ToString();
            content["content_type"] = iMIMEContentType;
            content["filename"] = iFileInfo.Name;

            // Links the upload to the issue given by current_issue_id.
            content["container_id"] = current_issue_id;
            content["container_type"] = "Issue";

            _ = request.AddParameter("attachment", new JsonSerializer().Serialize(content));

            _ = request.AddFile("original", iFileInfo.FullName);

            try
            {
                if (client.Execute(request).StatusCode == HttpStatusCode.OK)
                {
                    returnValue = true;
                }
                else
                {
                    CONTRACTS.Fail("Upload failed, check the response.");
                }
            }
            catch (System.Exception theException)
            {
                CONTRACTS.Fail(theException.ToString());
            }
            return returnValue;
        }

        /// <summary>
        /// Page size sent as limit by _getIssuePage; it is public and mutable, so a change affects
        /// every later page request.
        /// </summary>
        public static int ISSUE_PAGE_LIMIT = 10;
        /// <summary>
        /// Base address for every RestClient built in this class; each request's resource is
        /// appended to it.
        /// </summary>
        public static string mBaseURL = "https://bim360field.autodesk.com/";
    }
}
