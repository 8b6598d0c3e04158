namespace ACheckerClient.Api
{
    /// <summary>
    /// client_sync に送るクライアント情報
    /// </summary>
    public class ClientRequest
    {
        /// <summary>
        /// Every field is a string, dates and flags included, so callers must format values before
        /// setting them.
        /// </summary>
        public string client_id { get; set; }
        public string created_at { get; set; }
        public string api_key { get; set; }
        public string mac_address { get; set; }
        public string pc_name { get; set; }
        public string os_id { get; set; }
        public string client_condition { get; set; }
    }
}
