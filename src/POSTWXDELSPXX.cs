/*
 * Three-field record; sold_out is an int here, so Json.NET writes it as a number.
 */
namespace TelneNor
{
    public class POSTWXDELSPXX
    {
        public POSTWXDELSPXX()
        { }
        public string app_food_code { get; set; }
        public int sold_out { get; set; }

        public string app_poi_code { get; set; }
    }
}
