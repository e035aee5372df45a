using System.Collections.Generic;

namespace TelneNor
{
    /// <summary>
    /// 零售促销活动
    /// </summary>
    public class MTRetailDiscount
    {
        /// <summary>
        /// 门店帐户标识
        /// </summary>
        public string app_poi_code { get; set; }
        /// <summary>
        /// 促销信息
        /// </summary>
        public List<act_data> act_data;
        public MTRetailDiscount()
        {
            
        }
    }
}
