/*
 * Sends each record whose highest flagged step is 1 to the ZhongtaiServer operation in posturl,
 * one signed JSON envelope per record. For each row of b2c_dhdzt, the loop looks up CHANNEL_JLBH
 * in b2c_dhd and builds the body from both. The first rejected post stops the loop, puts the
 * response in smsg and returns false, so later rows are not sent in that call. An exception does
 * the same with its message.
 */
using System;
using System.Linq;
using System.Configuration;
using TelneNor;
using DataProvider;
using System.Data;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess3
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        public static bool S_CallYouAPositiveProcess(ref string smsg)
        {
            int aa = 0;
            try
            {
                string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.ERP.WUL.SKU.LOCK&verifycode=";//中台订单接口

                string rejson = "";
                DataProvider.IDataProvider Db = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // The subquery takes the largest step per jlbh among flag = 1 rows, and the join
                // returns the rows at that step. A jlbh with flagged steps 1 and 2 has maximum 2
                // and is skipped; one with only step 1 flagged is sent.
                string sql = "select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 1";
                DataTable tab1 = Db.ExecuteTable(sql);
                foreach (DataRow dr1 in tab1.Rows)
                {
                    string jlbh = dr1["JLBH"].ToString();
                    string sqlchannel = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + jlbh.Replace("'", "''") + "'";
                    DataTable tab = Db.ExecuteTable(sqlchannel);
                    // With no b2c_dhd row, Rows[0] throws and the catch ends the run with false.
                    string channelJLBH = tab.Rows[0]["CHANNEL_JLBH"].ToString();
                    string channel = dr1["CZR"].ToString();
                    string channelName = dr1["CZRMC"].ToString();
                    string ip = dr1["IPSTR"].ToString();
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The channel and its name are JSON-escaped, so a quote inside a name keeps the
                    // JSON whole.
                    string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"jlbh\":\"" + jlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(channel) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(channelName) + ",\"ip\":\"" + ip + "\",\"channelJLBH\":\"" + channelJLBH + "\"}}";
                    string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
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
