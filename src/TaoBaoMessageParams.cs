namespace TelneNor
{
    /// <summary>
    /// Property names become the JSON keys sent to the platform. Null properties are still
    /// serialized as null.
    /// </summary>
    public class TaoBao_Fuwu_OrderCreated_Param
    {
        /// <summary>
        /// 服务订单ID或者外部订单号，如果是外部订单号，店铺Token和店铺Token_RDS不能为空
        /// </summary>
        public long? Tid { get; set; }

        /// <summary>
        /// 抓取的字段列表
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// 店铺Token
        /// </summary>
        public string Token { get; set; }

    }

    public class TaoBao_Fuwu_OrderPaid_Param
    {
        /// <summary>
        /// 服务订单ID或者外部订单号，如果是外部订单号，店铺Token和店铺Token_RDS不能为空
        /// </summary>
        public long? Tid { get; set; }

        /// <summary>
        /// 抓取的字段列表
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// 店铺Token
        /// </summary>
        public string Token { get; set; }

    }

    /// <summary>
    /// NumIid is taken from the message's num_iid. A missing id is sent as null.
    /// </summary>
    public class TaoBao_Item_ItemAdd_Param
    {
        /// <summary>
        /// 商品Id
        /// </summary>
        public long? NumIid { get; set; }

        /// <summary>
        /// 抓取的字段列表
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// 店铺Token
        /// </summary>
        public string Token { get; set; }

    }

    public class TaoBao_Item_ItemStockChanged_Param
    {
        /// <summary>
        /// 商品Id
        /// </summary>
        public long? NumIid { get; set; }

        /// <summary>
        /// 抓取的字段列表
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// 店铺Token
        /// </summary>
        public string Token { get; set; }

    }
}
