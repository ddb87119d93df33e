// Stand-in for the BIM 360 Field, BIMTrack and Procore web services: their in-memory state. The seed
// file (seed.json) has exactly this form, and GET /_state returns it. Member names follow each
// service's own JSON spelling (Field and Procore lower case with underscores, BIMTrack Pascal case).
using System.Collections.Generic;

namespace TrackerServer
{
    public class State
    {
        public int next_id = 1000;   // every id the server makes (issues, attachments, viewpoints, ...)
        public FieldService field = new FieldService();
        public BIMTrackService bimtrack = new BIMTrackService();
        public ProcoreService procore = new ProcoreService();
    }

    /// <summary>A file received in a multipart body; data is its bytes in base64.</summary>
    public class StoredFile
    {
        public string name, content_type, data;
        public int size;
    }

    /// <summary>OAuth2 grants of one service: codes not yet exchanged, tokens handed out.</summary>
    public class OAuthGrants
    {
        public List<Code> codes = new List<Code>();
        public List<Token> tokens = new List<Token>();
    }
    public class Code { public string code, code_challenge, redirect_uri; }
    public class Token { public string access_token, refresh_token; }

    // BIM 360 Field
    public class FieldService
    {
        public List<FieldUser> users = new List<FieldUser>();
        public List<string> tickets = new List<string>();
        public List<FieldProject> projects = new List<FieldProject>();
    }
    public class FieldUser { public string username, password; }
    public class FieldProject
    {
        public string project_id, name;
        public bool is_active = true;
        public List<FieldIssueType> issue_types = new List<FieldIssueType>();
        public List<FieldIssue> issues = new List<FieldIssue>();
    }
    public class FieldIssueType { public string id, name, category_name; }
    public class FieldIssue
    {
        public string id, temporary_id;
        public List<FieldIssueField> fields = new List<FieldIssueField>();
        public List<FieldAttachment> attachments = new List<FieldAttachment>();
    }
    public class FieldIssueField { public string id, value; }
    public class FieldAttachment
    {
        public string id;
        public Dictionary<string, object> attachment;   // the metadata sent with the file
        public StoredFile file;
    }

    // BIMTrack
    public class BIMTrackService : OAuthGrants
    {
        public List<BIMTrackHub> hubs = new List<BIMTrackHub>();
    }
    public class BIMTrackHub
    {
        public int Id;
        public string Name;
        public List<BIMTrackProject> Projects = new List<BIMTrackProject>();
    }
    public class BIMTrackProject
    {
        public int Id;
        public string Name;
        public List<BIMTrackType> Types = new List<BIMTrackType>();
        public List<BIMTrackIssue> Issues = new List<BIMTrackIssue>();
    }
    public class BIMTrackType { public int Id; public string Name; }
    public class BIMTrackIssue
    {
        public int Id, TypeId;
        public string Title, Description, Confidentiality;
        public bool Archived;
        public List<BIMTrackAttachment> Attachments = new List<BIMTrackAttachment>();
        public List<BIMTrackViewpoint> Viewpoints = new List<BIMTrackViewpoint>();
    }
    public class BIMTrackAttachment { public int Id; public StoredFile File; }
    public class BIMTrackViewpoint
    {
        public int Id;
        public object Metadata;   // the viewpointMetadata JSON
        public StoredFile File;
    }

    // Procore
    public class ProcoreService : OAuthGrants
    {
        public List<ProcoreCompany> companies = new List<ProcoreCompany>();
    }
    public class ProcoreCompany
    {
        public int id;
        public string name;
        public bool is_active = true;
        public List<ProcoreProject> projects = new List<ProcoreProject>();
    }
    public class ProcoreProject
    {
        public int id;
        public string name;
        public List<ProcoreType> observation_types = new List<ProcoreType>();
        public List<ProcoreObservation> observations = new List<ProcoreObservation>();
        public List<ProcoreFile> coordination_issue_files = new List<ProcoreFile>();
        public List<ProcoreCoordinationIssue> coordination_issues = new List<ProcoreCoordinationIssue>();
        public List<ProcoreUpload> uploads = new List<ProcoreUpload>();
    }
    public class ProcoreType { public int id; public string name; }
    public class ProcoreObservation
    {
        public int id, type_id;
        public string name, description, status, created_at;
        public List<StoredFile> attachments = new List<StoredFile>();
    }
    public class ProcoreFile { public int id; public string name, uuid; }
    public class ProcoreCoordinationIssue
    {
        public int id;
        public int? coordination_issue_file_id;
        public string title, description;
        public List<string> attachment_upload_uuids = new List<string>();
        public List<ProcoreViewpoint> viewpoints = new List<ProcoreViewpoint>();
    }
    public class ProcoreViewpoint { public string camera_data, snapshot_upload_uuid, redlines_data, sections_data; }
    /// <summary>An upload slot; file stays null until the form post to the store arrives.</summary>
    public class ProcoreUpload
    {
        public string uuid, key, content_type, filename, policy, signature;
        public StoredFile file;
    }
    /// <summary>The JSON bodies Procore's POSTs carry.</summary>
    public class ProcoreBody
    {
        public int project_id;
        public ProcoreObservation observation;
        public ProcoreFile coordination_issue_file;
        public ProcoreCoordinationIssue coordination_issue;
    }
}
