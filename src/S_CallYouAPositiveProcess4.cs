/*
 * Posts each record whose latest flagged step in b2c_dhdzt is 3 to the operation in posturl. Each
 * post is one envelope carrying jlbh, channel, channel name, ip and the CHANNEL_JLBH looked up in
 * b2c_dhd. Records are sent in the order the table returns them, and sending stops at the first
 * rejection, which leaves its response in smsg and returns false. An exception also returns false,
 * with its message.
 */
using System;
using System.Linq;
using System.Configuration;
using TelneNor;
using DataProvider;
using System.Data;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess4
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        public static bool S_CallYouAPositiveProcess(ref string smsg)
        {
            int aa = 0;
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.OFS.DELIVERYORDER.CREATE&verifycode=";//中台订单接口
            try
            {
                string rejson = "";
                DataProvider.IDataProvider Db = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Only the step = 3 filter separates this query from its siblings. max(step) is
                // taken over flag = 1 rows, so a record whose flagged steps reach 4 no longer
                // appears here.
                string sql = "select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 3";
                DataTable tab1 = Db.ExecuteTable(sql);
                foreach (DataRow dr1 in tab1.Rows)
                {
                    string jlbh = dr1["JLBH"].ToString();

                    // Doubling single quotes keeps a jlbh containing ' inside one SQL string
                    // literal.
                    string sqlchannel = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + jlbh.Replace("'", "''") + "'";
                    DataTable tab = Db.ExecuteTable(sqlchannel);
                    string channelJLBH = tab.Rows[0]["CHANNEL_JLBH"].ToString();

                    string channel = dr1["CZR"].ToString();
                    string channelName = dr1["CZRMC"].ToString();
                    string ip = dr1["IPSTR"].ToString();
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The channel and its name are JSON-escaped. The signature covers this exact
                    // string.
                    string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"jlbh\":\"" + jlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(channel) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(channelName) + ",\"ip\":\"" + ip + "\",\"channelJLBH\":\"" + channelJLBH + "\"}}";
                    string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
                    // rejson is reused for every post, so on failure it holds the reply to the
                    // failing record.
                    if (!RequestCommon.sendpost(posturl + sign, data, ref rejson))
                    {
                        smsg = rejson;
                        return false;
                    }
                }
                if (aa > 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                smsg = ex.Message;
                return false;
            }
            return true;
        }

    }
}
