/*
 * Sends a JSON string as the body of an HTTP POST and reads the reply as text. It returns true
 * with the reply in smsg, or false with the exception message in smsg.
 */
using System;
using System.Net;

namespace TelneNor
{
    public class RequestCommon
    {
        /// <summary>
        /// smsg is set on both paths. GetResponse throws WebException for an error status, so a 4xx
        /// or 5xx reply also returns false and its body is not read.
        /// </summary>
        public static bool sendpost(string url, string json, ref string smsg)
        {
            try
            {
                //创建Post请求
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                //这是关键,必须设置成JSON格式
                req.ContentType = "application/json;charset=utf-8";
                req.Method = "POST";
                // 13 * 60 * 1000 = 780000 ms, thirteen minutes, for getting the request stream and
                // the response.
                req.Timeout = 13 * 60 * 1000;
                using (var streamWriter = new System.IO.StreamWriter(req.GetRequestStream()))
                {

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                //获得响应流
                using (var streamReader = new System.IO.StreamReader(res.GetResponseStream()))
                {
                    smsg = streamReader.ReadToEnd();
                }

                return true;
            }
            catch (Exception ex)
            {
                // A WebException from an error status carries the open response: close it to free
                // its connection.
                WebException webException = ex as WebException;
                if (webException != null && webException.Response != null)
                {
                    webException.Response.Close();
                }
                smsg = ex.Message;
                return false;
            }


        }
    }
}
