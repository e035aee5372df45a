/*
 * Record of five strings and one int, batch, which Json.NET writes as a number.
 */
namespace TelneNor
{
    public class POST_MTSPXXMODEL
    {
        public POST_MTSPXXMODEL() { }
        public string app_food_code{ get; set; }
        public string app_poi_code { get; set; }
        public int batch { get; set; }
        public string fdbh { get; set; }
        public string url { get; set; }
        public string tm { get; set; }
    }
}
