namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>
    /// A tracking system's session token (an OAuth2 token answer, or a ticket in access_token). An
    /// empty one (no access_token) means no session. created_at is in Unix seconds; a null
    /// expires_in never expires.
    /// </summary>
    public class TokenAccessInformation
    {
        public string access_token { get; set; }

        public string token_type { get; set; }

        public string refresh_token { get; set; }

        public int created_at { get; set; }

        public int? expires_in { get; set; }
    }
}
