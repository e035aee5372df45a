/*
 * Requests goods information from the ZhongtaiServer API for the channel set in BFSPXXCHANNEL. It
 * posts one signed JSON envelope and reports success through the return value and failure through
 * the ref message.
 */
using System;
using System.Configuration;
using TelneNor;
using DataProvider;

namespace TelneNor
{
    public class S_CallPushSPXX
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        /// <summary>
        /// The value is read when the type is first used and reused on every call.
        /// </summary>
        private static string channel = ConfigurationManager.AppSettings["BFSPXXCHANNEL"];
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        /// <summary>
        /// 上传商品消息
        /// </summary>
        /// <param name="smsg"></param>
        /// <returns></returns>
        public static bool S_POSTMTSPXX(ref string smsg)
        {
            // The request timestamp, second precision, local time, such as "2024-01-05 09:30:00".
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":{\"channel\":\"" + channel + "\"}}";
            // The sign is computed over this exact body and sent after verifycode=, so the body is
            // posted unchanged.
            string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
            string rejson = string.Empty;
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.B2C.GOODSINFO.GET&verifycode=";

            try
            {
                // Only the post is guarded, so an exception from GetSign above reaches the caller.
                // A false result copies the response text into smsg.
                if (!RequestCommon.sendpost(posturl + sign, data, ref rejson))
                {
                    smsg = rejson;
                    return false;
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
