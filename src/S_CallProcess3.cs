/*
 * Logs two progress markers to the TEST log writer and returns true. The ref message is set, with
 * false returned, only when the body throws an exception.
 */
using System;
using System.Configuration;
using TelneNor;
using DataProvider;
using BFLogFactory;

namespace TelneNor
{
    public class S_CallProcess3
    {
        private const string ZTSECRET_1 = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        /// <summary>
        /// Held in a static field, so every call shares this one writer, created when the type is
        /// first used.
        /// </summary>
        private static LogWriter _log = new LogWriter("TEST");
        private static string ZhongtaiUrl_1 = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        public static bool S_CallProcess(ref string smsg)
        {

            _log.Info("1", new object[] { "1" });
            try
            {
                _log.Info("2", new object[] { "2" });
                string posturl = ZhongtaiUrl_1 + "/api?source=TELVOTIX&dest=TELVOTIX&op=TELVOTIX.ERP.WUL.SKU.LOCK&verifycode=";//中台订单接口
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
