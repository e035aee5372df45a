/*
 * Builds an order-interface URL from the ZhongtaiServer setting and returns true. smsg is written
 * only in the catch block, which then returns false.
 */
using System;
using System.Configuration;
using TelneNor;
using DataProvider;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess1
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        /// <summary>
        /// Read once when the type is first used and shared by every call.
        /// </summary>
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        public static bool S_CallYouAPositiveProcess(ref string smsg)
        {
            int aa = 0;
            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=POSTMEITUANSPXX&verifycode=";//中台订单接口
            try
            {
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
