/*
 * Request envelope with app id, timestamp, free-form data and a sign that Json.NET leaves out
 * while it is null.
 */
namespace TelneNor
{
    public class WXPOSTMODEL
    {
        public WXPOSTMODEL()
        { }
        public string app_id { get; set; }
        public string timestamp { get; set; }
        public dynamic data { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string sign { get; set; }
    }
}
