/*
 * Holds one food-item activity record for Json.NET serialization. Property names are used as the
 * JSON keys unchanged. Members marked with NullValueHandling.Ignore are left out of the output
 * when null, while the other members are written as null.
 */
using Newtonsoft.Json;

namespace TelneNor
{
    public class act_data
    {
        /// <summary>
        /// Not marked to be skipped when null, so an unset value is written as null.
        /// </summary>
        public string app_food_code { get; set; }
        public string user_type { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }
        /// <summary>
        /// When null, the order limit key is omitted from the JSON entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string order_limit { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string day_limit { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string period { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string weeks_time { get; set; }//周有效
        /// <summary>
        /// Always present in the JSON, even when unset.
        /// </summary>
        public string setting_type { get; set; }//活动类型
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string act_price { get; set; }//活动价格

        /// <summary>
        /// Omitted when null, like act_price.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]

        public string discount_coefficient { get; set; }//折扣系数

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string sequence { get; set; }//排序序号

        /// <summary>
        /// Omitted from the output when no item id is set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string item_id { get; set; }

    }

}
