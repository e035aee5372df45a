/*
 * Builds the POSTMEITUANSPXX request URL from the ZhongtaiServer setting and returns true; no
 * request is sent and smsg is left unchanged.
 */
using System;
using System.Configuration;
using System.Web;

namespace TelneNor
{
    public class S_CallYouAPositiveProcess8
    {
        private const string ZTSECRET = "YOUR_ZHONGTAI_SECRET";//中台秘钥
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];

        public static bool S_CallYouAPositiveProcess(ref string smsg)
        {           

            var exectime = 0;

            string UrlApi = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=POSTMEITUANSPXX&verifycode=";
            try
            {
               
                if (exectime > 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only reached if an exception is caught, giving false with its message in smsg.
                smsg = ex.Message;
                return false;
            }

            return true;
        }
    }
}
