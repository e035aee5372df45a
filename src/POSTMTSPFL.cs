/*
 * Carries seven optional string fields for JSON output; no constructor is declared, so the default
 * parameterless one applies.
 */
namespace TelneNor
{
    public class POSTMTSPFL
    {
        /// <summary>
        /// Each property has NullValueHandling.Ignore, so Json.NET leaves out any field that is
        /// still null and a caller can send only the fields it set; an empty string is not null and
        /// is still written.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string app_poi_code { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string category_code_orign { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string category_name_origin { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string category_code { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string category_name { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string secondary_category_code { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string secondary_category_name { get; set; }
    }
}
