/*
 * Finds orders whose latest flagged status step is 8 and posts one signed JSON message per order,
 * with its channel record, to the ZhongtaiServer endpoint. Posts go out in query order; the first
 * failure stops the run and returns false with the response text in smsg. Exceptions also return
 * false with their message; otherwise, including when no orders match, the result is true.
 */
using BfPlatCommon;
using System;
using System.Configuration;
using System.Linq;
using System.Web;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess7
    {
        private const string ZTSECRET = "YOUR_ZHONGTAI_SECRET";//中台秘钥
        //获取支付成功的订单信息
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];

        public static bool S_CallYouAPositiveProcess(ref string smsg)
        {           

            var exectime = 0;

            // The URL ends in verifycode= so the signature computed for each order can be appended
            // directly.
            string UrlApi = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=BFPLAT.TAOBAO.TRADE.SUCCESS.GET&verifycode=";
            try
            {
                var rscontent = "";
                DataProvider.IDataProvider idatabase = BaseCon.GetDataprovider(DbConnection.BFB2C);

                //获取支付成功的订单 并且入支付成功主动服务登记表
                string sqlstr = @"select BB.JLBH,BB.STEP,BB.IPSTR,BB.CZR,BB.CZRMC,BB.CZRQ,BB.FLAG,BB.BZ,BB.APINAME,BB.STATUS from b2c_dhdzt BB inner join (select jlbh,max(step) step from b2c_dhdzt where flag = 1  group by jlbh) AA on BB.JLBH = AA.JLBH and BB.step = AA.step where AA.step = 8";
                // The subquery takes each JLBH's highest step among flag 1 rows, and the join
                // keeps only the full row at that step when it equals 8.
                var dt = idatabase.ExecuteTable(sqlstr);
                //通过订单查对应的渠道
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    var b2cjlbh = dr["JLBH"].ToString();
                    var sql = "select CHANNEL_JLBH from b2c_dhd where jlbh = '" + b2cjlbh.Replace("'", "''") + "'";
                    var dtchannel = idatabase.ExecuteTable(sql);
                    // An order with no b2c_dhd row makes Rows[0] throw, which the catch turns into
                    // a false result.
                    var channelid = dtchannel.Rows[0]["CHANNEL_JLBH"].ToString();                    

                    var czr = dr["czr"].ToString();
                    var czrmc = dr["czrmc"].ToString();
                    var ipstr = dr["ipstr"].ToString();
                    // Local time to the second, placed inside the signed body.
                    var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // The channel and operator name are JSON-escaped, so a quote in a name keeps
                    // the body whole. The same text is both signed and sent.
                    var postdata = "{\"format\":\"json\",\"timestamp\":\"" + time + "\",\"data\":{" + "\"jlbh\":\"" + b2cjlbh + "\",\"channel\":" + Newtonsoft.Json.JsonConvert.ToString(czr) + ",\"channelName\":" + Newtonsoft.Json.JsonConvert.ToString(czrmc) + ",\"ip\":\"" + ipstr + "\",\"channelJLBH\":\"" + channelid + "\"}}";
                    var sign = Sign.GetSign(ZTSECRET, postdata);

                    if (RequestCommon.sendpost(UrlApi + sign, postdata, ref rscontent))
                    {
                    }
                    else
                    {
                        // Orders earlier in the loop have already been posted; later ones are not
                        // attempted.
                        smsg = rscontent;
                        return false;
                    }
                    

                }

                if (exectime > 1)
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
