/*
 * Plain classes whose lower snake case property names match the keys in pushed Taobao message
 * content, so DeserializeJsonToObject fills them without mapping attributes. Nullable types keep a
 * missing value as null. Plain int properties fall back to 0 because the deserializer ignores JSON
 * nulls.
 */
namespace TelneNor
{
    public class TaoBao_Fuwu_OrderCreated_Message
    {
        #region 属性
        public string activity_code { get; set; }
        public string article_code { get; set; }
        public string article_name { get; set; }
        /// <summary>
        /// biz_order_id is nullable here and in the paid message, so an absent id stays null
        /// instead of becoming 0.
        /// </summary>
        public long? biz_order_id { get; set; }
        public int? biz_type { get; set; }
        public string create { get; set; }
        public string fee { get; set; }
        public string item_code { get; set; }
        public string item_name { get; set; }
        public string nick { get; set; }
        public string order_cycle { get; set; }
        public string order_cycle_end { get; set; }
        public string order_cycle_start { get; set; }
        public long? order_id { get; set; }
        public int order_status { get; set; }
        public string outer_trade_code { get; set; }
        public int pay_status { get; set; }
        public string prom_fee { get; set; }
        public string refund_fee { get; set; }
        public string total_pay_fee { get; set; }
        public int version_no { get; set; }
        #endregion
    }

    public class TaoBao_Fuwu_OrderPaid_Message
    {
        #region 属性
        public string activity_code { get; set; }

        public string article_code { get; set; }

        public string article_name { get; set; }

        /// <summary>
        /// Copied into TaoBao_Fuwu_OrderPaid_Param.Tid; a missing value is posted as null.
        /// </summary>
        public long? biz_order_id { get; set; }

        public int biz_type { get; set; }

        public string create { get; set; }

        public string fee { get; set; }

        public string item_code { get; set; }

        public string item_name { get; set; }

        public string nick { get; set; }

        /// <summary>
        /// Typed int here but string in the created message. Non-numeric text for it makes
        /// deserialization throw, which fails the paid message.
        /// </summary>
        public int order_cycle { get; set; }

        public string order_cycle_end { get; set; }

        public string order_cycle_start { get; set; }

        public long? order_id { get; set; }

        public int order_status { get; set; }

        public string outer_trade_code { get; set; }

        public string pay_status { get; set; }

        public string prom_fee { get; set; }

        public string refund_fee { get; set; }

        public string total_pay_fee { get; set; }

        public int version_no { get; set; }
        #endregion
    }

    public class TaoBao_Item_ItemAdd_Message
    {
        #region 属性
        public string nick { get; set; }

        public int? num { get; set; }

        /// <summary>
        /// The only field the add handler copies, into NumIid.
        /// </summary>
        public long? num_iid { get; set; }

        public string price { get; set; }

        public long? sku_id { get; set; }

        /// <summary>
        /// Non-nullable, so a missing or null sku_num reads as 0.
        /// </summary>
        public int sku_num { get; set; }

        public string status { get; set; }

        public string title { get; set; }
        #endregion
    }

    public class TaoBao_Item_ItemStockChanged_Message
    {
        #region 属性
        public string changed_fields { get; set; }

        public int increment { get; set; }

        public string nick { get; set; }

        public int num { get; set; }

        /// <summary>
        /// Copied into NumIid for the stock-change request. The other fields are parsed but not
        /// forwarded.
        /// </summary>
        public long? num_iid { get; set; }

        public string price { get; set; }

        public long? sku_id { get; set; }

        public int sku_num { get; set; }

        public string status { get; set; }
        #endregion
    }

}
