/*
 * Flat record of ten strings; coordinates, fee, time and the open and online flags are text too,
 * so parsing and formatting fall to the caller.
 */
namespace TelneNor
{
    public class POST_MTMDDY
    {
        public string app_poi_code { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string phone { get; set; }
        public string shipping_fee { get; set; }
        public string shipping_time { get; set; }
        public string open_level { get; set; }
        public string is_online { get; set; }
    }
}
