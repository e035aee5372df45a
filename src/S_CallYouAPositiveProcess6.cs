/*
 * Three methods move records on from steps 5, 6 and 7 of b2c_dhdzt, each posting to its own
 * ZhongtaiServer operation with the same per-record envelope. A record's largest flagged step is a
 * single value, so in a given state a record is picked up by at most one of the three. Each method
 * stops at its first rejected post or exception and returns false with smsg set. The three share
 * no state beyond the static settings, so they can be called separately.
 */
using System;
using System.Linq;
using System.Configuration;
using TelneNor;
using DataProvider;
using System.Data;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess6
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        /// <summary>
        /// Read once at type initialization and shared by all three methods.
        /// </summary>
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        /// <summary>
        /// Sends orders whose latest flagged step is 5 to TELVOTIX.B2C.WUL.FH.LR.
        /// </summary>
        public static bool S_CallYouAPositiveProcess_1(ref string smsg)
        {
            int aa = 0;
            // Only this URL and the step in the query distinguish the three methods.
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.B2C.WUL.FH.LR&verifycode=";//中台订单接口
            try
            {
                string rejson = "";
                DataProvider.IDataProvider Db = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // max(step) is computed per jlbh over flag = 1 rows. With flagged steps 4 and 5
                // the maximum is 5 and the record is sent here; with 5 and 6 it is left to the
                // next method.
                string sql = "select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 5";
                DataTable tab1 = Db.ExecuteTable(sql);
                foreach (DataRow dr1 in tab1.Rows)
                {
                    string jlbh = dr1["JLBH"].ToString();

                    // Single quotes in jlbh are doubled so the lookup stays one SQL literal.
                    string sqlchannel = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + jlbh.Replace("'", "''") + "'";
                    DataTable tab = Db.ExecuteTable(sqlchannel);
                    // An empty result makes Rows[0] throw, ending this run through the catch with
                    // false.
                    string channelJLBH = tab.Rows[0]["CHANNEL_JLBH"].ToString();
                    string channel = dr1["CZR"].ToString();
                    string channelName = dr1["CZRMC"].ToString();
                    string ip = dr1["IPSTR"].ToString();
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The channel and its name are JSON-escaped, and the sign must be computed
                    // over this exact string.
                    string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"jlbh\":\"" + jlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(channel) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(channelName) + ",\"ip\":\"" + ip + "\",\"channelJLBH\":\"" + channelJLBH + "\"}}";
                    string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
                    // The sign goes after verifycode= in the query. On rejection, the reply in
                    // rejson becomes smsg and the remaining records are left unsent.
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
        /// <summary>
        /// Sends orders whose latest flagged step is 6 to TELVOTIX.ERP.WUL.FH.LR.
        /// </summary>
        public static bool S_CallYouAPositiveProcess_2(ref string smsg)
        {
            int aa = 0;
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.ERP.WUL.FH.LR&verifycode=";//中台订单接口
            try
            {
                string rejson = "";
                DataProvider.IDataProvider Db = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Selects records whose largest flagged step is 6. BB is not filtered on flag, so
                // each row of the record at that step is posted.
                string sql = "select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 6";
                DataTable tab1 = Db.ExecuteTable(sql);
                foreach (DataRow dr1 in tab1.Rows)
                {
                    string jlbh = dr1["JLBH"].ToString();

                    string sqlchannel = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + jlbh.Replace("'", "''") + "'";
                    DataTable tab = Db.ExecuteTable(sqlchannel);
                    // Throws when b2c_dhd has no row for jlbh, which ends the run with the
                    // exception text in smsg.
                    string channelJLBH = tab.Rows[0]["CHANNEL_JLBH"].ToString();
                    string channel = dr1["CZR"].ToString();
                    string channelName = dr1["CZRMC"].ToString();
                    string ip = dr1["IPSTR"].ToString();
                    // A timestamp taken per record goes into both the body and its sign.
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The channel and its name are JSON-escaped, and the sign must be computed
                    // over this exact string.
                    string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"jlbh\":\"" + jlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(channel) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(channelName) + ",\"ip\":\"" + ip + "\",\"channelJLBH\":\"" + channelJLBH + "\"}}";
                    string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
                    // rejson is shared across iterations and holds the reply of whichever post
                    // failed.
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
        /// <summary>
        /// Sends orders whose latest flagged step is 7 to TELVOTIX.TAOBAO.LOGISTICS.ONLINE.SEND.
        /// </summary>
        public static bool S_CallYouAPositiveProcess_3(ref string smsg)
        {
            int aa = 0;
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.TAOBAO.LOGISTICS.ONLINE.SEND&verifycode=";//中台订单接口
            try
            {
                string rejson = "";
                DataProvider.IDataProvider Db = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Step 7 is the highest value any of the three methods selects, so records at a
                // higher maximum flagged step are picked by none of them.
                string sql = "select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 7";
                DataTable tab1 = Db.ExecuteTable(sql);
                foreach (DataRow dr1 in tab1.Rows)
                {
                    string jlbh = dr1["JLBH"].ToString();

                    string sqlchannel = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + jlbh.Replace("'", "''") + "'";
                    DataTable tab = Db.ExecuteTable(sqlchannel);
                    // As in the other methods, a missing b2c_dhd row throws here and the catch
                    // returns false.
                    string channelJLBH = tab.Rows[0]["CHANNEL_JLBH"].ToString();
                    string channel = dr1["CZR"].ToString();
                    string channelName = dr1["CZRMC"].ToString();
                    string ip = dr1["IPSTR"].ToString();
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The channel and its name are JSON-escaped, and the sign must be computed
                    // over this exact string.
                    string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"jlbh\":\"" + jlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(channel) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(channelName) + ",\"ip\":\"" + ip + "\",\"channelJLBH\":\"" + channelJLBH + "\"}}";
                    // The body is signed exactly as it will be posted, after its channel fields
                    // were escaped.
                    string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
                    // A rejected post stops the loop, so records later in the table are not sent
                    // by this call.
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
