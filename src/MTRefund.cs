using System.Collections.Generic;
namespace TelneNor
{
    #region  美团退款接口
    /// <summary>
    /// Refund request for the Meituan delivery platform; property names match its JSON field names,
    /// so they must not be renamed.
    /// </summary>
    public class MTRefund
    {
        public MTRefund()
        {

        }
        /// <summary>
        /// 美团单号
        /// </summary>
        public string order_id { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 退菜列表
        /// </summary>
        public List<MTRefundItem> food_data { get; set; }

    }
    public class MTRefundItem
    {
        public MTRefundItem()
        {

        }
        /// <summary>
        /// 商家菜品编码
        /// </summary>
        public string app_food_code { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string sku_id { get; set; }
        /// <summary>
        ///  退菜份数
        /// </summary>
        public decimal count { get; set; }

    }
    #endregion
}
