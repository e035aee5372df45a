/*
 * Nested model: a record of string fields plus optional lists of POSTWXSPXXMODEL_SKUS and
 * POSTWXSPXXMODEL_PROPERTIES entries. Every scalar, prices and counts included, is a string, so
 * Json.NET writes each as a JSON string and the caller does any number formatting.
 */
using System.Collections.Generic;

namespace TelneNor
{
    public class POSTWXSPXXMODEL
    {
        public POSTWXSPXXMODEL() { }

        public string app_poi_code { get; set; }
        public string app_food_code { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string price { get; set; }
        public string picture { get; set; }
        public string spec { get; set; }
        public string min_num { get; set; }
        public string box_price { get; set; }
        public string boxnum { get; set; }
        public string sold_out { get; set; }
        public string brand { get; set; }
        public string unit { get; set; }
        public string weight { get; set; }
        public string weightunit { get; set; }
        public string region { get; set; }
        public string categorycode { get; set; }
        public string erpspcode { get; set; }
        public string categoryname { get; set; }
        /// <summary>
        /// Only the two lists carry NullValueHandling.Ignore: a null list drops its key from the
        /// output, while an empty list is still written as [].
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<POSTWXSPXXMODEL_SKUS> skus { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<POSTWXSPXXMODEL_PROPERTIES> properties { get; set; }
    }

    /// <summary>
    /// One name with all its values held together in a single string.
    /// </summary>
    public class POSTWXSPXXMODEL_PROPERTIES
    {
        public string property_name { get; set; }
        public string values { get; set; }
    }

    /// <summary>
    /// One SKU entry; it repeats spec, price, unit, region, brand, weight and erpspcode so each
    /// variant can carry its own values.
    /// </summary>
    public class POSTWXSPXXMODEL_SKUS
    {
        public string sku_id { get; set; }
        public string spec { get; set; }
        public string upc { get; set; }
        public string price { get; set; }
        public string stock { get; set; }
        public string unit { get; set; }
        public string region { get; set; }
        public string brand { get; set; }
        public string weight { get; set; }
        public string weightunit { get; set; }
        public string erpspcode { get; set; }
    }
}
