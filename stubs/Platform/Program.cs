// Stand-in for the two servers the jobs post to, which can't be had here: the central
// sales-channel platform (setting ZhongtaiServer) and the WeChat shop (WeixinServer). It checks
// each request and answers; it commands no marketplace behind them.
//   Platform.exe <ZhongtaiServer> <WeixinServer> <log file>
// Every answer is HTTP 200 with JSON, and each request is one line of the log:
// time, path and query, op, body, answer, separated by tabs.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    internal static class Program
    {
        private static readonly string[] Ops =
        {
            "POSTMEITUANSPXX", "POST.MEITUAN.POI", "GET_MEITUAN_STORESURE", "BFPLAT.MEITUAN.DELETEFOOD",
            "POST_MEITUAN_REFUNDPARTIAL", "POSTMEITUANSPFL", "BFPLAT.MEITUAN.CREATERETAILDISCOUNT",
            "BFPLAT.YLCLOUD.GETTOKEN", "BFPLAT.YLCLOUD.PRINT", "TELVOTIX.B2C.GOODSINFO.GET",
            "TELVOTIX.ERP.WUL.SKU.LOCK", "TELVOTIX.OFS.DELIVERYORDER.CREATE", "TELVOTIX.ERP.WUL.PH.LR",
            "TELVOTIX.B2C.WUL.FH.LR", "TELVOTIX.ERP.WUL.FH.LR", "TELVOTIX.TAOBAO.LOGISTICS.ONLINE.SEND",
            "BFPLAT.TAOBAO.TRADE.SUCCESS.GET", "TELVOTIX.TAOBAO.ITEM.SELLER.GET",
            "TELVOTIX.TAOBAO.TRADE.FULLINFO.GET", "TELVOTIX.TAOBAO.ITEM.SELLER.MODIFY"
        };

        private static readonly string[] ShopPaths =
        {
            "/index.php/bf/goodsCat/save", "/index.php/bf/store/save", "/index.php/bf/goods/save", "/index.php/bf/goods/del"
        };

        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0].TrimEnd('/') + "/");
            listener.Prefixes.Add(args[1].TrimEnd('/') + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                string path = context.Request.Url.AbsolutePath, op = context.Request.QueryString["op"];
                string answer = path == "/api" ? Platform(op, context.Request.QueryString["verifycode"], body) : Shop(path, body);
                File.AppendAllText(args[2], string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), context.Request.Url.PathAndQuery, op, body, answer) + "\n");
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json;charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The central platform: {"RetCode":"0","Data":{...}}, or RetCode 1 with Data.error.msg.</summary>
        private static string Platform(string op, string verifycode, string body)
        {
            string error = null;
            if (!ConfigurationManager.AppSettings["ZTSECRETS"].Split(',').Any(secret => BfPlatCommon.Sign.GetSign(secret, body) == verifycode))
                error = "verifycode does not sign the body";
            else if (!Ops.Contains(op))
                error = "unknown op " + op;
            else
            {
                JObject request = Parse(body);
                if (request == null || request["format"] == null || request["timestamp"] == null || request["data"] == null)
                    error = "the body is not JSON with format, timestamp and data";
            }
            var data = error == null ? new JObject { ["op"] = op } : new JObject { ["error"] = new JObject { ["msg"] = error } };
            return new JObject { ["RetCode"] = error == null ? "0" : "1", ["Data"] = data }.ToString(Formatting.None);
        }

        /// <summary>The WeChat shop: {"status":"200","msg":"ok"}, or status 400 with the reason.</summary>
        private static string Shop(string path, string body)
        {
            string error = null;
            JObject request = Parse(body);
            if (!ShopPaths.Contains(path))
                error = "unknown path " + path;
            else if (request == null || (string)request["app_id"] != ConfigurationManager.AppSettings["APP_ID"])
                error = "unknown app_id";
            else
            {
                // The sign is the MD5 of the body without its sign, plus the app secret, in the
                // system code page, as the shop's callers build it.
                string sign = (string)request["sign"];
                string unsigned = body.Replace(",\"sign\":\"" + sign + "\"", "");
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(unsigned + ConfigurationManager.AppSettings["APP_SECRET"]));
                    if (sign != string.Concat(hash.Select(b => b.ToString("X2"))))
                        error = "sign does not match";
                }
            }
            return new JObject { ["status"] = error == null ? "200" : "400", ["msg"] = error ?? "ok" }.ToString(Formatting.None);
        }

        private static JObject Parse(string body)
        {
            try
            {
                return JObject.Parse(body);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
