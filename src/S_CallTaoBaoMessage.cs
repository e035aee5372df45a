/*
 * Connects a Taobao TMC client with the configured app id and key, and turns each pushed message
 * into a signed call to the ZhongtaiServer API. TaoBaoMessageGet registers an OnMessage handler
 * that maps three topics to a parameter object and an operation name. The handler passes the
 * serialized parameters to ProcessMessageCallBack, which wraps them in the format/timestamp/data
 * envelope, signs it and posts it. The handler confirms the message when the post succeeds and
 * fails it otherwise, and CreateLogMsg writes each outcome to a timestamp-named text file. The two
 * JSON helpers turn message content into the message classes and parameter objects back into text.
 */
using System;
using System.Linq;
using Top.Tmc;
using System.Web;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace TelneNor
{
    public class S_CallTaoBaoMessage
    {
        private const string ZTSECRET = "ZT_SECRET_PLACEHOLDER";//中台的秘钥
        private static string appId = ConfigurationManager.AppSettings["TaoBaoAppId"];
        private static string appKey = ConfigurationManager.AppSettings["TaoBaoAppKey"];
        private static string ZhongtaiUrl = ConfigurationManager.AppSettings["ZhongtaiServer"];//中台的url

        /// <summary>
        /// 推送消息  
        /// </summary>
        /// <returns></returns>
        public static bool TaoBaoMessageGet(ref string smsg)
        {
            try
            {
                TmcClient client = new TmcClient(appId, appKey);
                // The handler runs once per pushed message and has its own try/catch, so an
                // exception while handling is dealt with there: the message is failed and logged.
                client.OnMessage += (s, e) =>
                {
                    //处理推送的消息
                    try
                    {
                        // The topic alone selects the branch, and the content is then parsed as
                        // that topic's message class.
                        string topic = e.Message.Topic;//消息类型
                        string content = e.Message.Content;//消息内容
                        string callbackMsg = string.Empty;
                        // Each message starts unhandled, so a topic not matched by the switch is
                        // failed.
                        bool reInfo = false;
                        switch (topic)
                        {
                           case "taobao_item_ItemAdd":
                                    // Content that is the JSON literal null yields a null
                                    // message1. Reading num_iid then throws, and the handler catch
                                    // fails the message.
                                    TaoBao_Item_ItemAdd_Message message1 = DeserializeJsonToObject<TaoBao_Item_ItemAdd_Message>(content);
                                    TaoBao_Item_ItemAdd_Param param1 = new TaoBao_Item_ItemAdd_Param();
                                    param1.NumIid = message1.num_iid;
                                    // Fields and Token stay null and are still written, so num_iid
                                    // 123 gives {"NumIid":123,"Fields":null,"Token":null}.
                                    string data1 = ObjectToJSON<TaoBao_Item_ItemAdd_Param>(param1);
                                    // callbackMsg collects the failure text but is never logged.
                                    // Only the topic and content are written.
                                    reInfo = ProcessMessageCallBack(data1, "TELVOTIX.TAOBAO.ITEM.SELLER.GET", ref callbackMsg);
                                    break;
                                case "taobao_fuwu_OrderPaid":
                                    TaoBao_Fuwu_OrderPaid_Message message2 = DeserializeJsonToObject<TaoBao_Fuwu_OrderPaid_Message>(content);
                                    TaoBao_Fuwu_OrderPaid_Param param2 = new TaoBao_Fuwu_OrderPaid_Param();
                                    // A missing biz_order_id leaves Tid null, which is posted as
                                    // "Tid":null.
                                    param2.Tid = message2.biz_order_id;//交易
                                    string data2 = ObjectToJSON<TaoBao_Fuwu_OrderPaid_Param>(param2);
                                    reInfo = ProcessMessageCallBack(data2, "TELVOTIX.TAOBAO.TRADE.FULLINFO.GET", ref callbackMsg);//订单详情
                                    break; 
                            
                                case "taobao_item_ItemStockChanged":
                                    TaoBao_Item_ItemStockChanged_Message message3 = DeserializeJsonToObject<TaoBao_Item_ItemStockChanged_Message>(content);
                                    TaoBao_Item_ItemStockChanged_Param param3 = new TaoBao_Item_ItemStockChanged_Param();
                                    param3.NumIid = message3.num_iid;
                                    string data3 = ObjectToJSON<TaoBao_Item_ItemStockChanged_Param>(param3);
                                    // Uses the same mapping as the add topic, but the parameters
                                    // go to a different operation.
                                    reInfo = ProcessMessageCallBack(data3, "TELVOTIX.TAOBAO.ITEM.SELLER.MODIFY", ref callbackMsg);
                                    break; 
                        }
                        // reInfo is true only when ProcessMessageCallBack's post succeeded.
                        if (reInfo)
                        {
                            e.Confirm();
                            // Success and failure entries share a directory but pass different
                            // name arguments, so each goes to its own series of files.
                            CreateLogMsg("D:\\taobao\\tmall_taobao_message_get", "获取淘宝消息1", "TaoBaoMessageGet", "ws://mc.api.taobao.com/", topic, content);
                        }
                        else
                        {
                            e.Fail();
                            CreateLogMsg("D:\\taobao\\tmall_taobao_message_get", "获取淘宝消息2", "TaoBaoMessageGet", "ws://mc.api.taobao.com/", topic, content);
                        }
                    }
                    catch (Exception exception)
                    {
                        e.Fail();//失败重发
                        // The topic and content are not in scope here, so the exception message
                        // fills both the parameter line and the result line of the entry.
                        CreateLogMsg("D:\\taobao\\tmall_taobao_message_get", "获取淘宝消息3", "TaoBaoMessageGet", "ws://mc.api.taobao.com/", exception.Message, exception.Message);

                    }
                    
                };
                //需要注意的是connect方法不要多次调用，后续的所有Topic都操作同一个client连接！运行此方法之后会一直运行着并获是推送消息
                client.Connect("ws://mc.api.taobao.com/");
            }
            catch (Exception ex)
            {
                // Reached when creating the client, registering the handler or connecting throws.
                // The failure is logged and copied to smsg.
                CreateLogMsg("D:\\taobao\\tmall_taobao_message_get", "获取淘宝消息4", "TaoBaoMessageGet", "ws://mc.api.taobao.com/", ex.Message, ex.Message);
                smsg = ex.Message;
                return false;
            }
            // Returns true once the client is connected.
            return true;
        }

        /// <summary>
        /// dataParam is inserted raw as the data value, so it must already be JSON. With {"Tid":5}
        /// the body is {"format":"json","timestamp":"...","data":{"Tid":5}}. opStr becomes the op
        /// query value. smsg receives the response when the post is rejected, or the exception
        /// message when it throws.
        /// </summary>
        public static bool ProcessMessageCallBack(string dataParam, string opStr, ref string smsg)
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string data = "{\"format\":\"json\",\"timestamp\":\"" + timestamp + "\",\"data\":" + dataParam + "}";
            // Signing is outside the try, so an exception here goes to the caller. In the message
            // handler, that fails the message.
            string sign = TelvoTixCommon.Sign.GetSign(ZTSECRET, data);
            string rejson = string.Empty;

            string posturl = ZhongtaiUrl + "/api?source=TELVOTIX&dest=TELVOTIX&op=" + opStr + "&verifycode=";

            try
            {
                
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

        #region 添加log日志
        /// <summary>
        /// Writes one text entry per call into path. The file is named name_Log plus a
        /// fourteen-digit yyyyMMddHHmmss stamp, so calls within the same second append to one file
        /// and a later second starts a new one.
        /// </summary>
        private static void CreateLogMsg(string path, string name, string platUrl, string reqUrl, string reqParam, string resResult)
        {
            if (!Directory.Exists(path)) //判断是否存在 
            {
                Directory.CreateDirectory(path);
            }
            //获取时间
            string text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Stripping '-', ':' and the space turns the yyyy-MM-dd HH:mm:ss text into the
            // digits-only stamp used in the file name.
            string datetext = text.Replace("-", "").Replace(":", "").Replace(" ", "");

            //判断当前日志是否存在
            if (!File.Exists(path + "\\" + name + "_" + "Log" + datetext + ".txt"))
            {
                FileStream fs1 = new FileStream(path + "\\" + name + "_" + "Log" + datetext + ".txt", FileMode.Create, FileAccess.Write);//创建写入文件 
                //创建StreamWriter对象写入字符到FileStream
                StreamWriter sw = new StreamWriter(fs1);
                sw.WriteLine();
                sw.WriteLine("发起请求：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sw.WriteLine();
                sw.WriteLine("平台请求url：" + platUrl);
                sw.WriteLine();
                sw.WriteLine("第三方请求url：" + reqUrl);
                sw.WriteLine();
                sw.WriteLine("请求参数：" + reqParam);
                sw.WriteLine();
                sw.WriteLine("请求结果：" + resResult);
                sw.Close();
                fs1.Close();
            }
            else
            {
                FileStream fs1 = new FileStream(path + "\\" + name + "_" + "Log" + datetext + ".txt", FileMode.Append, FileAccess.Write);//创建写入文件
                StreamWriter sw = new StreamWriter(fs1);
                sw.WriteLine();
                sw.WriteLine("发起请求：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sw.WriteLine();
                sw.WriteLine("平台请求url：" + platUrl);
                sw.WriteLine();
                sw.WriteLine("第三方请求url：" + reqUrl);
                sw.WriteLine();
                sw.WriteLine("请求参数：" + reqParam);
                sw.WriteLine();
                sw.WriteLine("请求结果：" + resResult);
                sw.Close();
                fs1.Close();
            }

        }
        #endregion

        /// <summary>
        /// 对象转JSON
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string ObjectToJSON<T>(T obj)
        {
            // Default settings keep null properties, which is why unset Fields and Token appear as
            // null in the posted parameters.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 序列化Json数据为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">json数据</param>
        /// <returns></returns>
        private static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            // Ignoring nulls leaves properties at their defaults, so a JSON null for a
            // non-nullable int such as sku_num gives 0 instead of an error.
            serializer.NullValueHandling = NullValueHandling.Ignore;
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            // The as cast gives null when the JSON text is the literal null.
            return o as T;
        }

    }
}
