using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelneNor.Tests
{
    /// <summary>Each posting job, run as the host runs it, against the stand-in servers.</summary>
    public class JobTests
    {
        public JobTests()
        {
            // Seed.Empty clears every table Seed lists, so each test sees only its own rows.
            Seed.Empty();
        }

        /// <summary>Every request went to op (or path), and the stand-in accepted it.</summary>
        private static List<JToken> Accepted(List<string[]> requests, string op, int count)
        {
            // A count of 0 with op "" checks that the job sent nothing; the loop then never reads
            // op.
            Assert.Equal(count, requests.Count);
            foreach (string[] r in requests)
            {
                JObject answer = JObject.Parse(r[4]);
                // An op starting with "/" is a path and is matched at index 1, as the WeixinUrl
                // jobs post to paths; any other op is matched against the operation name at index
                // 2.
                Assert.True(op.StartsWith("/") ? r[1] == op : r[2] == op, r[1]);
                // Either answer form counts as accepted: RetCode "0" or status "200".
                Assert.True((string)answer["RetCode"] == "0" || (string)answer["status"] == "200", r[4]);
            }
            // The data objects come back in the order the requests were sent.
            return requests.Select(r => JObject.Parse(r[3])["data"]).ToList();
        }

        [Fact]
        public void PostMtSpxxSendsItemsListedForMeituan()
        {
            Seed.Store();
            Seed.Item(16);
            // With listing flag 16 this job sends the item; app_poi_code is the bfplat_store code
            // MT11 while fdbh stays the ERP store 11.
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_POSTMTSPXX), "POSTMEITUANSPXX", 1)[0];
            Assert.Equal(new[] { "101", "MT11", "11", "500" }, new[] { (string)data["app_food_code"], (string)data["app_poi_code"], (string)data["fdbh"], (string)data["tm"] });
        }

        [Fact]
        public void PostMtMddySendsEveryStore()
        {
            Seed.Store();
            // shipping_time and is_online are not seeded anywhere; the expected values are what
            // the job sends for them.
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_POSTMTMDDY), "POST.MEITUAN.POI", 1)[0];
            Assert.Equal(new[] { "11", "一号店", "7:00-19:00", "0" }, new[] { (string)data["app_poi_code"], (string)data["name"], (string)data["shipping_time"], (string)data["is_online"] });
        }

        [Fact]
        public void MtSureOrderConfirmsOrdersInStatus2()
        {
            // Only the STATUS 2 order is confirmed; the STATUS 1 order is left out.
            Db.Insert("meituanorder", new { ORDER_ID = 27061900338318741, STATUS = 2 });
            Db.Insert("meituanorder", new { ORDER_ID = 27061900338318742, STATUS = 1 });
            Assert.Equal("27061900338318741", (string)Accepted(Db.Run(S_CallMTSPXX.S_MTSUREORDER), "GET_MEITUAN_STORESURE", 1)[0]["order_id"]);
        }

        [Fact]
        public void DeleMtSpxxDeletesItemsNoLongerListed()
        {
            Seed.Store();
            Seed.Item(4);
            // With flag 4 the item isn't listed for this job, but channel_item still holds a
            // record of it, which is what makes the job send a delete.
            Db.Insert("channel_item", new { XSMSP_ID = 101, FDBH = 11, TM = 400, STATUS = 1 });
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_DELEMTSPXX), "BFPLAT.MEITUAN.DELETEFOOD", 1)[0];
            Assert.Equal(new[] { "101", "MT11" }, new[] { (string)data["app_food_code"], (string)data["app_poi_code"] });
        }

        [Fact]
        public void MtRefundSendsShortfallsAndMovesTheOrderOn()
        {
            Db.Insert("b2c_dhd", new { JLBH = 1, CHANNEL_JLBH = 27061900338318741, STATUS = 1 });
            Db.Insert("b2c_dhditem", new { JLBH = 1, SP_ID = 101, SPSL = 3 });
            // The order asked for 5 of item 101 and b2c_dhditem shows 3 delivered, so the partial
            // refund carries 5 − 3 = 2.
            Db.Insert("mtdetail", new { ORDER_ID = 27061900338318741, APP_FOOD_CODE = 101, QUANTITY = 5 });
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_MTRefund), "POST_MEITUAN_REFUNDPARTIAL", 1)[0];
            Assert.Equal("27061900338318741", (string)data["order_id"]);
            Assert.Equal(2m, (decimal)data["food_data"].Single()["count"]);
            // A sent refund moves the order from STATUS 1 to 2.
            Assert.Equal("2", Db.Value("select status from b2c_dhd"));
        }

        [Fact]
        public void PostMtSpflSendsBothLevelsToEachStoreAndRecordsThem()
        {
            // Two stores and two categories give 2 × 2 = 4 requests, one per store per category.
            Seed.Store(11);
            Seed.Store(12);
            Db.Insert("b2c_spfl", new { SPFL = "01", NAME = "水果", TM = 10 });
            // 0101 is the child of 01; its request carries secondary_category_code and the
            // parent's name as category_name, while 01's carries category_code.
            Db.Insert("b2c_spfl", new { SPFL = "0101", NAME = "苹果", TM = 12 });
            List<JToken> data = Accepted(Db.Run(S_CallMTSPXX.S_POSTMTSPFL), "POSTMEITUANSPFL", 4);
            Assert.Equal(new[] { "MT11/01", "MT11/0101", "MT12/01", "MT12/0101" }.OrderBy(s => s),
                data.Select(d => d["app_poi_code"] + "/" + (d["secondary_category_code"] ?? d["category_code"])).OrderBy(s => s));
            Assert.Equal("水果", (string)data.First(d => d["secondary_category_code"] != null)["category_name"]);
            // Records are kept per category, not per store: two rows, each with channel 2, STATUS
            // 0 and the TM copied from b2c_spfl.
            Assert.Equal("01/2/0/10,0101/2/0/12", Db.Value("select spfl, channel, status, tm from channel_mtspfl order by spfl"));
        }

        [Fact]
        public void MtRetailDiscountSendsBothPromotionKindsOnce()
        {
            Seed.Store();
            // One promotion in cxdnet and one in dmcxd, each with one time slot and one item at
            // store 11.
            Db.Insert("cxdnet", new { JLBH = 1, ZKLX = 1, STATUS = 2, RQ1 = new DateTime(2026, 12, 1), RQ2 = new DateTime(2026, 12, 31) });
            Db.Insert("cxdnet_cxsd", new { JLBH = 1, HOUR_BEGIN = 7, MINUTE_BEGIN = 0, HOUR_END = 19, MINUTE_END = 30 });
            Db.Insert("cxdnet_sp", new { JLBH = 1, FDBH = 11, SP_ID = 101, VAL_INT1 = 2, VAL_INT2 = 5, VAL_FLOAT3 = 4.5 });
            Db.Insert("dmcxd", new { JLBH = 2, ZKLX = 1, STATUS = 2, RQ1 = new DateTime(2026, 12, 1), RQ2 = new DateTime(2026, 12, 2) });
            Db.Insert("dmcxd_cxsd", new { JLBH = 2, HOUR_BEGIN = 8, MINUTE_BEGIN = 0, HOUR_END = 20, MINUTE_END = 0 });
            Db.Insert("dmcxd_sp", new { JLBH = 2, FDBH = 11, SP_ID = 101, VAL_INT1 = 1, VAL_INT2 = 3, VAL_FLOAT3 = 3.5 });
            List<JToken> data = Accepted(Db.Run(S_CallMTSPXX.S_MTRetailDiscount), "BFPLAT.MEITUAN.CREATERETAILDISCOUNT", 2);
            // The period is built from hours and minutes without padding, so 7, 0 and 19, 30 give
            // "7:0-19:30".
            JToken net = data.Select(d => d["act_data"][0]).Single(a => (string)a["period"] == "7:0-19:30");
            // act_price, order_limit and day_limit match VAL_FLOAT3, VAL_INT1 and VAL_INT2; the
            // times are expected as Unix seconds of RQ1 and RQ2, read at the local offset because
            // those DateTime values have no kind.
            Assert.Equal(new[] { "101", "4.5", "2", "5", new DateTimeOffset(new DateTime(2026, 12, 1)).ToUnixTimeSeconds().ToString(), new DateTimeOffset(new DateTime(2026, 12, 31)).ToUnixTimeSeconds().ToString() },
                new[] { (string)net["app_food_code"], (string)net["act_price"], (string)net["order_limit"], (string)net["day_limit"], (string)net["start_time"], (string)net["end_time"] });
            // channel_cxd gets one row per promotion and item, with channel 5; the dmcxd row is
            // recorded with ZKLX 99 although its source row has 1.
            Assert.Equal("1/11/5/1/101,2/11/5/99/101", Db.Value("select jlbh, fdbh, channel, zklx, sp_id from channel_cxd order by jlbh"));
            // A second run finds both items recorded and sends nothing.
            Accepted(Db.Run(S_CallMTSPXX.S_MTRetailDiscount), "", 0);
            // An item of the same promotion with no record yet, as after its push failed, is sent.
            Db.Insert("cxdnet_sp", new { JLBH = 1, FDBH = 11, SP_ID = 102, VAL_INT1 = 2, VAL_INT2 = 5, VAL_FLOAT3 = 6.5 });
            // Records are kept per item, so only item 102, which has none, is sent and item 101 is
            // not sent again.
            Assert.Equal("102", (string)Accepted(Db.Run(S_CallMTSPXX.S_MTRetailDiscount), "BFPLAT.MEITUAN.CREATERETAILDISCOUNT", 1)[0]["act_data"][0]["app_food_code"]);
        }

        [Theory]
        [InlineData("S_YLTOKEN", "BFPLAT.YLCLOUD.GETTOKEN")]
        [InlineData("S_YLPRINT", "BFPLAT.YLCLOUD.PRINT")]
        public void YlCloudCallsAreAccepted(string job, string op)
        {
            // CreateDelegate binds the static method named by job on S_CallMTSPXX, so one test
            // body covers both calls.
            Accepted(Db.Run((Db.Job)Delegate.CreateDelegate(typeof(Db.Job), typeof(S_CallMTSPXX), job)), op, 1);
        }

        [Fact]
        public void PushSpxxAsksForTheConfiguredChannel()
        {
            // No rows are seeded, yet the request still names the expected channel.
            Assert.Equal("MEITUAN", (string)Accepted(Db.Run(S_CallPushSPXX.S_POSTMTSPXX), "TELVOTIX.B2C.GOODSINFO.GET", 1)[0]["channel"]);
        }

        [Theory]
        [InlineData(typeof(S_CallYouAPositiveProcess3), "S_CallYouAPositiveProcess", 1, "TELVOTIX.ERP.WUL.SKU.LOCK")]
        [InlineData(typeof(S_CallYouAPositiveProcess4), "S_CallYouAPositiveProcess", 3, "TELVOTIX.OFS.DELIVERYORDER.CREATE")]
        [InlineData(typeof(S_CallYouAPositiveProcess5), "S_CallYouAPositiveProcess", 4, "TELVOTIX.ERP.WUL.PH.LR")]
        [InlineData(typeof(S_CallYouAPositiveProcess6), "S_CallYouAPositiveProcess_1", 5, "TELVOTIX.B2C.WUL.FH.LR")]
        [InlineData(typeof(S_CallYouAPositiveProcess6), "S_CallYouAPositiveProcess_2", 6, "TELVOTIX.ERP.WUL.FH.LR")]
        [InlineData(typeof(S_CallYouAPositiveProcess6), "S_CallYouAPositiveProcess_3", 7, "TELVOTIX.TAOBAO.LOGISTICS.ONLINE.SEND")]
        [InlineData(typeof(S_CallYouAPositiveProcess7), "S_CallYouAPositiveProcess", 8, "BFPLAT.TAOBAO.TRADE.SUCCESS.GET")]
        public void OrderStepJobsSendOrdersWhoseLatestFlaggedStepIsTheirs(Type type, string method, int step, string op)
        {
            // Order n has flagged steps 1..n and an unflagged step n+1.
            foreach (int n in new[] { 1, 3, 4, 5, 6, 7, 8 })
            {
                // channelJLBH is a fixed base plus n, so the checked value shows which order was
                // picked: with step 3, order 3 (steps 1 to 3 flagged, 4 not) is sent, and order 4,
                // whose latest flagged step is 4, is not.
                Db.Insert("b2c_dhd", new { JLBH = n, CHANNEL_JLBH = 1234567890123456000 + n, STATUS = 1 });
                for (int s = 1; s <= n + 1; s++)
                    Db.Insert("b2c_dhdzt", new { JLBH = n, STEP = s, IPSTR = "10.0.0." + n, CZR = "TB", CZRMC = "淘宝", FLAG = s <= n ? 1 : 0 });
            }
            JToken data = Accepted(Db.Run((Db.Job)Delegate.CreateDelegate(typeof(Db.Job), type, method)), op, 1)[0];
            // channel and channelName come from the CZR and CZRMC of the step rows.
            Assert.Equal(new[] { step.ToString(), (1234567890123456000 + step).ToString(), "TB", "淘宝" },
                new[] { (string)data["jlbh"], (string)data["channelJLBH"], (string)data["channel"], (string)data["channelName"] });
        }

        [Fact]
        public void PostWxSpflSavesNewAndChangedCategories()
        {
            Db.Insert("b2c_spfl", new { SPFL = "01", NAME = "水果", TM = 10 });
            Db.Insert("b2c_spfl", new { SPFL = "02", NAME = "蔬菜", TM = 12 });
            Db.Insert("b2c_spfl", new { SPFL = "03", NAME = "肉", TM = 5 });
            Db.Insert("channel_spfl", new { SPFL = "02", CHANNEL = 2, STATUS = 0, TM = 11 });
            // 01 has no record, 02's record TM 11 is behind the category's 12, and 03's record
            // already matches its TM 5, so only 01 and 02 are sent.
            Db.Insert("channel_spfl", new { SPFL = "03", CHANNEL = 2, STATUS = 0, TM = 5 });
            List<JToken> data = Accepted(Db.Run(S_CallMTSPXX.S_POSTWXSPFL), "/index.php/bf/goodsCat/save", 2);
            Assert.Equal(new[] { "01", "02" }, data.Select(d => (string)d["SPFL"]).OrderBy(s => s));
            // Names go out URL-encoded.
            Assert.Equal(HttpUtility.UrlEncode("水果"), (string)data.Single(d => (string)d["SPFL"] == "01")["NAME"]);
            // Afterwards each record holds its category's current TM; 03 is left as it was.
            Assert.Equal("01/10,02/12,03/5", Db.Value("select spfl, tm from channel_spfl order by spfl"));
        }

        [Fact]
        public void PostWxMddySavesStoresNotYetSent()
        {
            Seed.Store(11);
            // Store 12 has no bfplat_store row, so its CHANNEL_STOREID comes out empty while store
            // 11 sends MT11.
            Db.Insert("b2c_mddy", new { MDID = 12, MDMC = "二号店" });
            List<JToken> data = Accepted(Db.Run(S_CallMTSPXX.S_POSTWXMDDY), "/index.php/bf/store/save", 2);
            Assert.Equal(new[] { "11/MT11", "12/" }, data.Select(d => d["MDID"] + "/" + d["CHANNEL_STOREID"]).OrderBy(s => s));
            // Each store gets a channel_mddy row with channel 2 and STATUS 0; a second run then
            // sends nothing.
            Assert.Equal("11/2/0,12/2/0", Db.Value("select fdbh, channel, status from channel_mddy order by fdbh"));
            Accepted(Db.Run(S_CallMTSPXX.S_POSTWXMDDY), "", 0);
        }

        [Fact]
        public void PostWxSpxxSavesItemsWithSkusAndProperties()
        {
            Seed.Store();
            Seed.Item(4);
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_POSTWXSPXX), "/index.php/bf/goods/save", 1)[0];
            // app_poi_code here is the ERP store 11, not MT11; min_num 2 and box_price 0.5 match
            // the values Seed.Item stores under property ids 15 and 13, and the picture URL ends
            // with the b2c_sptp path.
            Assert.Equal(new[] { "101", "11", "2", "0.5", "http://127.0.0.1:18081/pic/a.jpg", "01" },
                new[] { (string)data["app_food_code"], (string)data["app_poi_code"], (string)data["min_num"], (string)data["box_price"], (string)data["picture"], (string)data["categorycode"] });
            JToken sku = data["skus"].Single();
            // Stock 7 is the seeded B2CKMSL 10 less ZXSSL 3; upc is the spxsm_dm key and spec is
            // the item's HH, URL-encoded.
            Assert.Equal(new[] { "7", "690123", HttpUtility.UrlEncode("大") }, new[] { (string)sku["stock"], (string)sku["upc"], (string)sku["spec"] });
            JToken property = data["properties"].Single();
            // Only property 6, the one with a name in spsxdef, is sent as a property, with name
            // and value URL-encoded.
            Assert.Equal(HttpUtility.UrlEncode("颜色") + "=" + HttpUtility.UrlEncode("红"), property["property_name"] + "=" + property["values"]);
            // The record takes the item's TM 500, the value the skip rule in ErrorPathTests
            // compares against.
            Assert.Equal("101/11/2/0/500", Db.Value("select xsmsp_id, fdbh, channel, status, tm from channel_item_wx"));
        }

        [Fact]
        public void DeleWxSpxxDeletesItemsNoLongerListed()
        {
            Seed.Store();
            Seed.Item(16);
            // Flag 16 leaves the item unlisted for this job; the existing record makes the job
            // send a delete with sold_out 1 and set the record's STATUS to 1.
            Db.Insert("channel_item_wx", new { XSMSP_ID = 101, FDBH = 11, CHANNEL = 2, STATUS = 0, TM = 500 });
            JToken data = Accepted(Db.Run(S_CallMTSPXX.S_DELEWXSPXX), "/index.php/bf/goods/del", 1)[0];
            Assert.Equal(new[] { "101", "11", "1" }, new[] { (string)data["app_food_code"], (string)data["app_poi_code"], (string)data["sold_out"] });
            Assert.Equal("1", Db.Value("select status from channel_item_wx"));
        }
    }
}
