/*
 * Pushes product, store, category, order, refund and discount data from the BFB2C database to two
 * HTTP endpoints, and records what was sent in CHANNEL_* tables. Most public methods run a query,
 * then build one request per row by setting data and timestamp on one reused envelope object,
 * serialize it with Json.NET and post it through RequestCommon.sendpost. Requests to ZhongtaiUrl
 * carry a BfPlatCommon.Sign signature in the verifycode query value; requests to WeixinUrl carry
 * an MD5 of the body plus APP_SECRET in the body's sign field. Several methods resend a row only
 * when its TM exceeds the TM last recorded for it, and the delete methods pick rows whose flag bit
 * is cleared. Each bool method returns false at the first failed send or on any exception, with
 * the reason in the ref smsg string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Web;
using DataProvider;
using Newtonsoft.Json.Linq;
using System.Configuration;
using BfPlatCommon;
namespace TelneNor
{
    /// <summary>
    /// 请求美团商品信息接口
    /// </summary>
    public class S_CallMTSPXX
    {
        /// <summary>
        /// Read once, when the type is first used; all WeixinUrl methods append their own path to
        /// it, so it must hold no trailing path of its own.
        /// </summary>
        private static string WeixinUrl = System.Configuration.ConfigurationManager.AppSettings["WeixinServer"];
        /// <summary>
        /// Base for every op-based request; the op name and an empty verifycode are appended per
        /// method, and the signature is then concatenated onto the end.
        /// </summary>
        private static string ZhongtaiUrl = System.Configuration.ConfigurationManager.AppSettings["ZhongtaiServer"];
        /// <summary>
        /// Image URL prefix: copied as-is into POST_MTSPXXMODEL.url, and spliced into the SQL text
        /// of S_POSTWXSPXX in front of each picture path.
        /// </summary>
        private static string WeiXinPic = System.Configuration.ConfigurationManager.AppSettings["WeiXinPic"];
        /// <summary>
        /// Sent in the app_id field of every WXPOSTMODEL envelope.
        /// </summary>
        private const string APPID = "YOUR_APP_ID";
        /// <summary>
        /// Appended to the serialized body before hashing in the WeixinUrl methods; it is not put
        /// into the body itself.
        /// </summary>
        private const string APP_SECRET = "YOUR_APP_SECRET";
        /// <summary>
        /// Key passed to BfPlatCommon.Sign.GetSign for every ZhongtaiUrl request; it is not put
        /// into the body.
        /// </summary>
        private const string ZTSECRET = "YOUR_ZT_SECRET";

        /// <summary>
        /// 美团商品信息推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTMTSPXX(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // The URL ends in "verifycode=" so that the signature computed per row can be
            // concatenated straight onto it.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=POSTMEITUANSPXX&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Selects one row per item and store where the picture flag tpgg is 'Y' and bit 5
                // of c.sxbj is 1, with the store's channel id from the group mapping; S_DELEMTSPXX
                // picks the same bit when it is 0.
                string SQL = "  select sp_id,yyy.channel_storeid,y.mdid,m.tm from  spxx x,spxsmkc c,b2c_sptp tp,spxsm m,b2c_mddy y,bfplat_channel_group yy,bfplat_store yyy where c.fdbh=y.mdid and y.channel_groupid=yy.group_id and yy.channel_code=yyy.channel_code " +
                             "  and yyy.erp_storeid=y.mdid and x.sp_id=c.hsmsp_id and tp.jlbh=m.tpjlbh and c.xsmsp_id=m.xsmsp_id and tp.tpgg='Y'   " +
                             "  and bit(c.sxbj,5)=1 ";

                // The full result is loaded into memory before any request goes out, so rows
                // changed during the run are not seen until the next call.
                DataTable dt_SPXX = myDataProvider.ExecuteTable(SQL);
                // Read here only to skip unchanged items; nothing in this method writes
                // channel_item, so the skip depends on rows written elsewhere.
                SQL = " select  xsmsp_id,fdbh,tm  from channel_item where status=1 ";
                DataTable dt_channel = myDataProvider.ExecuteTable(SQL);
                // One envelope is reused for every row; format is set once, and timestamp and data
                // are overwritten before each serialization.
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                foreach (DataRow row in dt_SPXX.Rows)
                {
                    // The filter values are concatenated unquoted, so sp_id and mdid must be
                    // numeric; a non-numeric value makes Select throw, and the catch returns
                    // false.
                    DataRow[] row_c = dt_channel.Select("xsmsp_id=" + row["sp_id"].ToString() + " and fdbh=" + row["mdid"].ToString() + "");
                    if (row_c.Length > 0)
                    {
                        // Only the first match is compared. With a recorded TM of 20, an item TM
                        // of 20 is skipped and an item TM of 21 is sent again; Int64 is used, so
                        // large TM values still convert.
                        if (Convert.ToInt64(row_c[0]["TM"]) >= Convert.ToInt64(row["TM"]))
                        {
                            continue;
                        }
                    }
                    // Parameterless ToString formats with the current culture, so the timestamp
                    // format depends on the machine, unlike the fixed "yyyy-MM-dd HH:mm:ss" used
                    // elsewhere.
                    postdata.timestamp = DateTime.Now.ToString();
                    POST_MTSPXXMODEL postdata_spxx = new POST_MTSPXXMODEL();
                    postdata_spxx.batch = 0;
                    postdata_spxx.app_poi_code = row["CHANNEL_STOREID"].ToString();
                    // app_food_code is the SPXX sp_id, which S_DELEMTSPXX later sends as HSMSP_ID
                    // for the same item.
                    postdata_spxx.app_food_code = row["SP_ID"].ToString();
                    postdata_spxx.fdbh = row["MDID"].ToString();
                    postdata_spxx.tm = row["TM"].ToString();
                    postdata_spxx.url = WeiXinPic;
                    postdata.data = postdata_spxx;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                    // The verifycode query value is the platform signature of the exact body
                    // string sent. The body must not be rebuilt or reformatted between signing and
                    // sending.
                    if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                    {
                      
                    }
                    else
                    {
                        // The first failed send ends the loop; rows already sent stay sent and
                        // nothing is written back, so the next call starts again from the TM
                        // comparison.
                        smsg = RetVal;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the database, a Select filter, a conversion or
                // serialization, ends up here as a false result with its message.
                smsg = ex.Message;
                return false;
            }
            // Also reached when the query returns no rows, so true does not mean anything was
            // sent.
            return true;
        }
        /// <summary>
        /// 美团门店信息推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTMTMDDY(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // Same signing pattern as the product push, with the store op name in the URL.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=POST.MEITUAN.POI&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Every b2c_mddy row is selected, with no change filter, so each call resends all
                // stores; shipping_fee, shipping_time, open_level and is_online are literal
                // columns, the same for every store.
                string SQL = " select mdid,mdmc,address,lng,lat,phone,1 shipping_fee,'7:00-19:00' shipping_time,3 open_level,0 is_online from b2c_mddy     ";
                DataTable dt = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                foreach (DataRow row in dt.Rows)
                {
                    postdata.timestamp = DateTime.Now.ToString();
                    POST_MTMDDY postdata_mddy = new POST_MTMDDY();
                    // The store is identified by its own mdid here, whereas the product and
                    // discount pushes send the mapped channel_storeid as app_poi_code.
                    postdata_mddy.app_poi_code = row["mdid"].ToString();
                    postdata_mddy.name = row["mdmc"].ToString();
                    postdata_mddy.address = row["address"].ToString();
                    postdata_mddy.longitude = row["lng"].ToString();
                    postdata_mddy.latitude = row["lat"].ToString();
                    postdata_mddy.phone = row["phone"].ToString();
                    // The four literal columns reach the body as strings, e.g. shipping_fee "1"
                    // and shipping_time "7:00-19:00".
                    postdata_mddy.shipping_fee = row["shipping_fee"].ToString();
                    postdata_mddy.shipping_time = row["shipping_time"].ToString();
                    postdata_mddy.open_level = row["open_level"].ToString();
                    postdata_mddy.is_online = row["is_online"].ToString();
                    postdata.data = postdata_mddy;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                    // The reply body is not inspected; only sendpost's own result decides success.
                    if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                    {
                       
                    }
                    else
                    {
                        // Stores before the failing row have already been sent; the method has no
                        // record of which ones.
                        smsg = RetVal;
                        return false;
                    }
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
        /// 美团订单确认
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_MTSUREORDER(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=GET_MEITUAN_STORESURE&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Selects every order with STATUS 2; nothing here changes STATUS, so an order
                // stays selected on every later call.
                string SQL = "SELECT ORDER_ID FROM MEITUANORDER WHERE STATUS=2";
                DataTable dt = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                foreach (DataRow row in dt.Rows)
                {
                    postdata.timestamp = DateTime.Now.ToString();
                    MTOrderSure ordersure = new MTOrderSure();
                    // The request data is the order id alone.
                    ordersure.order_id = row["ORDER_ID"].ToString();
                    postdata.data = ordersure;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                    if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                    {
                        
                    }
                    else
                    {
                        // RetVal holds whatever sendpost returned for the failed request.
                        smsg = RetVal;
                        return false;
                    }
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
        /// 美团商品信息删除
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_DELEMTSPXX(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // Deletion uses the same ZhongtaiUrl signing as the push.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=BFPLAT.MEITUAN.DELETEFOOD&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);

                // Picks items recorded in CHANNEL_ITEM with STATUS 1 whose stock row has bit 5 of
                // sxbj cleared, the opposite of the push query; GROUP BY collapses duplicate stock
                // rows so each item, channel store and store gives one request.
                string SQL = " SELECT C.HSMSP_ID,YYY.CHANNEL_STOREID,Y.MDID FROM CHANNEL_ITEM M,SPXSMKC C,B2C_MDDY Y,BFPLAT_CHANNEL_GROUP YY,BFPLAT_STORE YYY " +
                       " WHERE c.fdbh=y.mdid and yyy.erp_storeid=y.mdid and y.channel_groupid=yy.group_id and yy.channel_code=yyy.channel_code and m.xsmsp_id=c.xsmsp_id and " +
                       " bit(c.sxbj,5)=0 AND M.STATUS=1 group by c.hsmsp_id,yyy.CHANNEL_STOREID,y.mdid   ";

                DataTable dt = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                foreach (DataRow row in dt.Rows)
                {
                    // The timestamp is refreshed for each row because it is part of the signed
                    // body.
                    postdata.timestamp = DateTime.Now.ToString();
                    POST_MTSPXXMODEL postdata_spxx = new POST_MTSPXXMODEL();
                    // Only batch, the store codes and the item code are set; url and tm stay at
                    // their defaults in a delete request.
                    postdata_spxx.batch = 0;
                    postdata_spxx.app_poi_code = row["CHANNEL_STOREID"].ToString();
                    postdata_spxx.fdbh = row["MDID"].ToString();
                    // HSMSP_ID is the same value the push sent as app_food_code (x.sp_id joined to
                    // c.hsmsp_id), so the delete addresses the pushed item.
                    postdata_spxx.app_food_code = row["HSMSP_ID"].ToString();
                    postdata.data = postdata_spxx;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                    // Nothing is written back after a successful delete, so the same rows are
                    // selected again while CHANNEL_ITEM still has STATUS 1 for them.
                    if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                    {
                       
                    }
                    else
                    {
                        smsg = RetVal;
                        return false;
                    }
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
        /// 美团商品退货
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_MTRefund(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // One request per order, listing all of its short items.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=POST_MEITUAN_REFUNDPARTIAL&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Orders with status 1 are candidates; a successful reply moves them to status 2
                // and out of this query.
                string SQL = "select channel_jlbh from b2c_dhd where status=1";
                DataTable dt = myDataProvider.ExecuteTable(SQL);
                // Computes the refund quantity per item as the ordered quantity minus the supplied
                // quantity, keeping only positive results: quantity 5 and spsl 3 give thsl 2,
                // while 3 and 3 give no row.
                SQL = "SELECT a.channel_jlbh,b.sp_id,c.quantity-b.spsl thsl FROM b2c_dhd a,b2c_dhditem b,mtdetail c where a.jlbh=b.jlbh and a.channel_jlbh=c.order_id and b.sp_id=c.app_food_code and c.quantity-b.spsl>0 and a.status=1";
                DataTable dt_item = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                // Each order is sent even when no item row matches it, in which case food_data
                // goes out as an empty list.
                foreach (DataRow row in dt.Rows)
                {
                    MTRefund mtrefund = new MTRefund();
                    mtrefund.food_data = new List<MTRefundItem>();
                    // CHANNEL_JLBH is concatenated unquoted, so it must be numeric for Select to
                    // parse the filter.
                    DataRow[] row_item = dt_item.Select("CHANNEL_JLBH=" + row["CHANNEL_JLBH"].ToString() + "") ;
                    foreach (DataRow row_row in row_item)
                    {
                        MTRefundItem mtrefunditem = new MTRefundItem();
                        mtrefunditem.app_food_code = row_row["sp_id"].ToString();
                        // sku_id repeats the item code; the request has no separate SKU value.
                        mtrefunditem.sku_id = row_row["sp_id"].ToString();
                        // thsl is the difference from the query, converted to decimal so that
                        // fractional quantities survive.
                        mtrefunditem.count = Convert.ToDecimal(row_row["thsl"]);
                        mtrefund.food_data.Add(mtrefunditem);
                    }
                    // The timestamp is set after the item list is built, just before
                    // serialization, so it reflects send time.
                    postdata.timestamp = DateTime.Now.ToString();
                    mtrefund.order_id = row["channel_jlbh"].ToString();
                    mtrefund.reason = "no enough stock";
                    postdata.data = mtrefund;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                    if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                    {
                        // The reply is parsed twice: the outer object's "Data" value is itself
                        // JSON text. A missing Data key or non-JSON text throws, and the catch
                        // returns false.
                        JObject RetVal_Obj = JObject.Parse(RetVal);
                        JObject RetVal_Obj1 = JObject.Parse(RetVal_Obj["Data"].ToString());

                        // No "error" key means success; the order's status becomes 2, so later
                        // calls no longer select it.
                        if (RetVal_Obj1["error"] == null)
                        {
                            // channel_jlbh is inserted unquoted into the SQL, which requires it to
                            // be numeric.
                            SQL = "update b2c_dhd set status=2 where channel_jlbh=" + row["channel_jlbh"] + "";
                            myDataProvider.ExecuteNonQuery(SQL);
                        }
                        else
                        {
                            // An error reply keeps the order at status 1 so the next call retries
                            // it, and the loop continues; a later error overwrites this message,
                            // and the method can still return true with smsg set.
                            smsg = RetVal_Obj1["error"]["msg"].ToString();
                        }
                        
                    }
                    else
                    {
                        // A transport failure stops the loop at once, leaving later orders at
                        // status 1.
                        smsg = RetVal;
                        return false;
                    }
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
        /// 美团商品分类初始化
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTMTSPFL(ref string smsg)
        {
            string POSTDATA = "";
            string RetVal = "";
            // The signature is computed inline in each send below instead of in a separate
            // variable.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=POSTMEITUANSPFL&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // One row per store mapped to a channel store; each store gets the full category
                // list.
                string SQL = "SELECT C.CHANNEL_STOREID APPPOICODE FROM B2C_MDDY A,BFPLAT_CHANNEL_GROUP B,BFPLAT_STORE C WHERE A.CHANNEL_GROUPID=B.GROUP_ID AND B.CHANNEL_CODE=C.CHANNEL_CODE AND A.MDID=C.erp_storeid ";
                DataTable storedt = myDataProvider.ExecuteTable(SQL);
                // First-level categories are the two-character codes. The (+) marks make
                // CHANNEL_MTSPFL the optional side of an outer join on both conditions, so a
                // category comes back whether or not a recorded row exists for it.
                SQL = " SELECT a.spfl,A.NAME,a.tm FROM B2C_SPFL a,CHANNEL_MTSPFL b WHERE  length(A.spfl)=2 and  A.SPFL=B.SPFL(+) and A.TM>B.TM(+) order by a.spfl ";
                DataTable spflfirstdt = myDataProvider.ExecuteTable(SQL);
                // Second-level categories are the four-character codes; their first two characters
                // name the parent, e.g. "0102" belongs to "01".
                SQL = " SELECT a.spfl,A.NAME,a.tm FROM B2C_SPFL a,CHANNEL_MTSPFL b WHERE  length(A.spfl)=4 and  A.SPFL=B.SPFL(+) and A.TM>B.TM(+) order by a.spfl ";
                DataTable spflseconddt = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                // Both category loops run inside the store loop, so with S stores and F categories
                // there are S × F requests for the first level alone.
                foreach (DataRow row in storedt.Rows)
                {
                    //一级分类处理
                    foreach (DataRow row1 in spflfirstdt.Rows)
                    {
                        // A fixed format, so the signed timestamp does not depend on the machine's
                        // culture.
                        postdata.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        POSTMTSPFL postmtspfl = new POSTMTSPFL();
                        postmtspfl.app_poi_code = row["APPPOICODE"].ToString();
                        postmtspfl.category_code = row1["SPFL"].ToString();
                        postmtspfl.category_name = row1["NAME"].ToString();
                        postdata.data = postmtspfl;
                        POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                        if (RequestCommon.sendpost(url + BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA), POSTDATA, ref RetVal))
                        {
                            JObject recObj = JObject.Parse(RetVal);
                            // RetCode "0" means success; any other value falls to the else branch.
                            if (recObj["RetCode"].ToString() == "0")
                            {
                                // A PL/SQL block updates the category's TM and inserts a row with
                                // status 0 when no row was updated. The row is keyed by category
                                // only, so each store rewrites the same row with the same TM.
                                // Convert.ToInt32 throws on TM values beyond Int32, which ends the
                                // run in the catch.
                                SQL = " begin update channel_mtspfl set TM=" + Convert.ToInt32(row1["TM"]) + " WHERE SPFL='" + row1["SPFL"].ToString() + "';";
                                SQL += " if sql%notfound then ";
                                SQL += " insert into channel_mtspfl (spfl,channel,status,proctime,tm) values ('" + row1["SPFL"].ToString() + "',2,0,SYSDATE," + Convert.ToInt32(row1["TM"]) + "); end if; end;";
                                myDataProvider.ExecuteNonQuery(SQL);
                            }
                            else
                            {
                                // A rejected category is marked status 1 and the loop goes on; the
                                // update changes nothing when the category has no row yet.
                                SQL = " update channel_mtspfl set status=1 where spfl='" + row1["SPFL"].ToString() + "' ";
                                myDataProvider.ExecuteNonQuery(SQL);
                                // Only the last rejection's Data text survives in smsg.
                                smsg = recObj["Data"].ToString();
                            }
                        }
                        else
                        {
                            // A failed send marks the category status 1 before returning, so the
                            // failure is recorded even though later categories and stores are not
                            // sent.
                            SQL = "update channel_mtspfl set status=1 where spfl='" + row1["SPFL"].ToString() + "'";
                            myDataProvider.ExecuteNonQuery(SQL);
                            smsg = RetVal;
                            return false;
                        }
                    }

                    //二级分类处理
                    foreach (DataRow row2 in spflseconddt.Rows)
                    {
                        // Substring(0, 2) is safe because the query keeps only four-character
                        // codes; the lookup finds the parent among the first-level rows.
                        DataRow[] row1 = spflfirstdt.Select("SPFL='" + row2["SPFL"].ToString().Substring(0, 2) + "'");
                        // A second-level category whose parent is not in the first-level result is
                        // skipped without a request.
                        if (row1.Length <= 0)
                        {
                            continue;
                        }
                        postdata.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        POSTMTSPFL postmtspfl = new POSTMTSPFL();
                        postmtspfl.app_poi_code = row["APPPOICODE"].ToString();
                        // category_name_origin and category_name both carry the parent's name; the
                        // child is sent in the secondary_* fields.
                        postmtspfl.category_name_origin = row1[0]["NAME"].ToString();
                        postmtspfl.category_name = row1[0]["NAME"].ToString();
                        postmtspfl.secondary_category_code = row2["SPFL"].ToString();
                        postmtspfl.secondary_category_name = row2["NAME"].ToString();
                        postdata.data = postmtspfl;
                        POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                        if (RequestCommon.sendpost(url + BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA), POSTDATA, ref RetVal))
                        {
                            JObject recObj = JObject.Parse(RetVal);
                            if (recObj["RetCode"].ToString() == "0")
                            {
                                // Same upsert as the first level, keyed by the four-character
                                // code.
                                SQL = " begin update channel_mtspfl set TM=" + Convert.ToInt32(row2["TM"]) + " WHERE SPFL='" + row2["SPFL"].ToString() + "';";
                                SQL += " if sql%notfound then ";
                                SQL += " insert into channel_mtspfl (spfl,channel,status,proctime,tm) values ('" + row2["SPFL"].ToString() + "',2,0,SYSDATE," + row2["TM"].ToString() + "); end if; end;";
                                myDataProvider.ExecuteNonQuery(SQL);
                            }
                            else
                            {
                                // As for the first level: marked status 1, and the loop continues.
                                SQL = " update channel_mtspfl set status=1 where spfl='" + row2["SPFL"].ToString() + "' ";
                                myDataProvider.ExecuteNonQuery(SQL);
                                smsg = recObj["Data"].ToString();
                            }
                        }
                        else
                        {
                            // The send failure is recorded on the child category, then the method
                            // returns false.
                            SQL = "update channel_mtspfl set status=1 where spfl='" + row2["SPFL"].ToString() + "'";
                            myDataProvider.ExecuteNonQuery(SQL);
                            smsg = RetVal;
                            return false;
                        }
                    }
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
        /// 微信商品分类商品推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTWXSPFL(ref string smsg)
        {
            string POSTDATA = "";
            string RetVal = "";
            string SQL = "";
            // No signature in the URL: these requests are signed inside the body.
            string url = WeixinUrl + "/index.php/bf/goodsCat/save";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // First branch: categories already recorded whose TM has grown since, e.g. a
                // recorded TM of 5 and a current TM of 7 is selected, and 7 and 7 is not.
                SQL = "  SELECT A.SPFL,A.NAME,A.TM FROM B2C_SPFL A,CHANNEL_SPFL B ";
                SQL += "   WHERE A.SPFL=B.SPFL and A.TM>B.TM   ";
                SQL += " union all ";
                // Second branch: categories never recorded. The branches cannot overlap, so UNION
                // ALL gives no duplicates.
                SQL += " select a.spfl,a.name,a.tm from b2c_spfl a where not exists (select 1 from channel_spfl b where a.spfl=b.spfl) ";

                DataTable spfldt = myDataProvider.ExecuteTable(SQL);
                // One envelope is reused; app_id is set once outside the loop.
                WXPOSTMODEL postdata = new WXPOSTMODEL();
                postdata.app_id = APPID;
                //分类保存
                foreach (DataRow row1 in spfldt.Rows)
                {
                    // sign is reset to null before serializing, so the hash below never includes
                    // the previous row's signature.
                    postdata.sign = null;
                    postdata.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    POSTB2C_SPFL postdata_spfl = new POSTB2C_SPFL();
                    postdata_spfl.SPFL = row1["SPFL"].ToString();
                    // HttpUtility.UrlEncode turns spaces into '+' and each non-ASCII character
                    // into %XX bytes of its UTF-8 form, e.g. "a b" becomes "a+b".
                    postdata_spfl.NAME = HttpUtility.UrlEncode(row1["NAME"].ToString(), System.Text.Encoding.UTF8);
                    postdata.data = postdata_spfl;
                    // First serialization, with sign still null; this is the text that is hashed.
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    // The MD5 covers the null-sign body followed directly by APP_SECRET, with no
                    // separator.
                    postdata.sign = ComputeMD5(POSTDATA + APP_SECRET);
                    // Second serialization, with sign filled in; this is the body sent, identical
                    // to the hashed body except for the sign value.
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    if (RequestCommon.sendpost(url, POSTDATA, ref RetVal))
                    {
                        JObject recObj = JObject.Parse(RetVal);
                        // Success is the string "200" in the reply's "status" field; a reply
                        // without that field throws, and the catch returns false.
                        if (recObj["status"].ToString() == "200")
                        {
                            // Records the pushed TM by updating the category's row, or inserting
                            // one when none exists, so the category drops out of both query
                            // branches until its TM grows again.
                            SQL = " begin update channel_spfl set TM=" + row1["TM"].ToString() + " WHERE SPFL='" + row1["SPFL"].ToString() + "';";
                            SQL += " if sql%notfound then ";
                            SQL += " insert into channel_spfl (spfl,channel,status,proctime,tm) values ('" + row1["SPFL"].ToString() + "',2,0,SYSDATE," + row1["TM"].ToString() + "); end if; end;";
                            myDataProvider.ExecuteNonQuery(SQL);
                        }
                        else
                        {
                            // A rejected category is marked status 1; it is still selected next
                            // time if its TM is newer than the recorded one, or if it has no row.
                            SQL = "update channel_spfl set status=1 where spfl='" + row1["SPFL"].ToString() + "'";
                            myDataProvider.ExecuteNonQuery(SQL);
                            smsg = recObj["msg"].ToString();
                        }
                    }
                    else
                    {
                        // A send failure marks the category and ends the run with false.
                        SQL = "update channel_spfl set status=1 where spfl='" + row1["SPFL"].ToString() + "'";
                        myDataProvider.ExecuteNonQuery(SQL);
                        smsg = RetVal;
                        return false;
                    }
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
        /// 微信门店模板推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTWXMDDY(ref string smsg)
        {
            string POSTDATA = "";
            string RetVal = "";
            string SQL = "";
            // Store templates use the same body-signing as the category push.
            string url = WeixinUrl + "/index.php/bf/store/save";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);

                // Selects stores with no channel_mddy row. The outer join keeps stores without a
                // channel mapping, and their channel_storeid is DBNull, which becomes an empty
                // string below. A store mapped to several channel stores comes back once per
                // mapping.
                SQL = " select a.mdid,a.mdmc,b.channel_storeid from b2c_mddy a,(select c.channel_storeid,c.erp_storeid from bfplat_channel_group b,bfplat_store c where b.channel_code=c.channel_code) B " +
                      " WHERE not exists (select 1 from channel_mddy where fdbh=a.mdid) AND A.MDID=B.ERP_STOREID(+) ";
                DataTable storedt = myDataProvider.ExecuteTable(SQL);

                WXPOSTMODEL postdata = new WXPOSTMODEL();
                postdata.app_id = APPID;
                foreach (DataRow row in storedt.Rows)
                {
                    // Cleared for the same reason as in S_POSTWXSPFL: the hash must be taken over
                    // the null-sign body.
                    postdata.sign = null;
                    postdata.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    POSTB2C_MDDY postdata_mddy = new POSTB2C_MDDY();
                    postdata_mddy.MDID = row["mdid"].ToString();
                    // Only the store name is URL-encoded; MDID and CHANNEL_STOREID go out as they
                    // are.
                    postdata_mddy.MDMC = HttpUtility.UrlEncode(row["mdmc"].ToString(), System.Text.Encoding.UTF8);
                    postdata_mddy.CHANNEL_STOREID = row["channel_storeid"].ToString();
                    postdata.data = postdata_mddy;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    // Same two-pass signing: the hash of the null-sign body plus APP_SECRET, then
                    // the body is serialized again with sign set.
                    postdata.sign = ComputeMD5(POSTDATA + APP_SECRET);
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    if (RequestCommon.sendpost(url, POSTDATA, ref RetVal))
                    {
                        JObject recObj = JObject.Parse(RetVal);
                        if (recObj["status"].ToString() == "200")
                        {
                            // A channel_mddy row with tm 0 is written only on success; it is what
                            // stops the store from being selected again.
                            SQL = "insert into channel_mddy (fdbh,channel,status,proctime,tm) values ('" + row["mdid"].ToString() + "',2,0,SYSDATE,0)";
                            myDataProvider.ExecuteNonQuery(SQL);
                        }
                        else
                        {
                            // A rejected store gets no row, so it is sent again on the next call.
                            smsg = recObj["msg"].ToString();
                        }
                    }
                    else
                    {
                        smsg = RetVal;
                        return false;
                    }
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
        /// 微信商品信息推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_POSTWXSPXX(ref string smsg)
        {
            string POSTDATA = "";
            string RetVal = "";
            string SQL = "";
            // Items use the same signing scheme as categories and stores.
            string url = WeixinUrl + "/index.php/bf/goods/save";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // Builds one row per item, store and UPC code. NVL supplies 1 for a missing
                // min_num, and the picture column is the WeiXinPic prefix joined in SQL to the
                // stored path.
                SQL = " SELECT b.tm,E.fdbh app_poi_code,a.sp_id app_food_code,a.name,d.ms description,E.lsdj price,NVL((select sxnr from spxsm_sx where sxid=15 and xsmsp_id=b.xsmsp_id),1) min_num,'" + WeiXinPic + "'||h.path picture,a.unit,hh spec,CD region,a.erpspcode, ";
                // The box_price and weight subqueries each read one attribute per item and default
                // to 1 when it is missing.
                SQL += " NVL((select sxnr from spxsm_sx where sxid=13 and xsmsp_id=b.xsmsp_id),1) box_price,";
                SQL += " NVL((select sxnr from spxsm_sx where sxid=12 and xsmsp_id=b.xsmsp_id),1) weight,";
                // Without a weight-unit attribute the fixed default in the literal is used.
                SQL += " NVL((select sxnr from spxsm_sx where sxid=16 and xsmsp_id=b.xsmsp_id),'克') weightunit,";
                // stock keeps -1 as -1, and otherwise subtracts zxssl from b2ckmsl: 10 and 3 give
                // 7.
                SQL += " 1 boxnum,0 sold_out,c.spfl categorycode,c.name categoryname,i.key upc,decode(e.b2ckmsl,-1,-1,e.b2ckmsl-e.zxssl) stock,g.name brand FROM ";
                SQL += " SPXX a, SPXSM b, B2C_SPFL c, B2C_SPMS d,SPXSMKC e,SPXSM_SPFL f,b2c_sptp h,spxsm_dm i,SPSB g ";
                SQL += " where ";
                // Only the picture with inx 1 and tpgg 'Y' is joined, so an item without such a
                // picture is not selected.
                SQL += " a.sp_id=b.hsmsp_id and a.sbid=g.sbid and f.xsmsp_id=b.xsmsp_id and c.spfl=f.spfl and d.jlbh=b.msjlbh and e.xsmsp_id=b.xsmsp_id  and b.tpjlbh=h.jlbh and h.tpgg='Y' and h.inx=1 ";
                // Bit 3 of sxbj must be set for the item to be pushed; S_DELEWXSPXX selects the
                // same bit when it is 0.
                SQL += " and bit(e.sxbj,3)=1";
                // Only dm rows of type 1 join, and an item with several of them appears once per
                // row.
                SQL += " and i.xsmsp_id=b.xsmsp_id and i.type=1  ";
                DataTable dt = myDataProvider.ExecuteTable(SQL);

                WXPOSTMODEL postdata = new WXPOSTMODEL();
                //属性
                SQL = " select  xsmsp_id,a.sxmc,b.sxnr from spsxdef a,spxsm_sx b where a.sxid=b.sxid and a.sxid in (6,7,8,9,10,11) ";
                DataTable sxdt = myDataProvider.ExecuteTable(SQL);

                //查询上传记录
                SQL = " select  xsmsp_id,fdbh,tm  from channel_item_wx where status=0  ";
                DataTable dt_channel = myDataProvider.ExecuteTable(SQL);

                postdata.app_id = APPID;
                //商品保存
                foreach (DataRow row in dt.Rows)
                {
                    // app_food_code and app_poi_code go into the filter unquoted, so they must be
                    // numeric.
                    DataRow[] row_c = dt_channel.Select("xsmsp_id=" + row["app_food_code"].ToString() + " and fdbh=" + row["app_poi_code"].ToString() + "");
                    if (row_c.Length > 0)
                    {
                        // Same rule as the first product push: an equal or older TM is skipped.
                        // Int32 is used here, so a TM beyond Int32 throws and ends the run.
                        if (Convert.ToInt32(row_c[0]["TM"]) >= Convert.ToInt32(row["TM"]))
                        {
                            continue;
                        }
                    }
                    postdata.sign = null;
                    // Culture-dependent format, as in the first product push.
                    postdata.timestamp = DateTime.Now.ToString();
                    POSTWXSPXXMODEL postdata_spxx = new POSTWXSPXXMODEL();
                    postdata_spxx.app_poi_code = row["app_poi_code"].ToString();
                    postdata_spxx.app_food_code = row["app_food_code"].ToString();
                    // Text fields are URL-encoded as UTF-8, while codes, numbers and the picture
                    // URL are sent as they are.
                    postdata_spxx.name = HttpUtility.UrlEncode(row["name"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.description = HttpUtility.UrlEncode(row["description"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.price = row["price"].ToString();
                    postdata_spxx.min_num = row["min_num"].ToString();
                    postdata_spxx.box_price = row["box_price"].ToString();
                    postdata_spxx.picture = row["picture"].ToString();
                    postdata_spxx.weight = row["weight"].ToString();
                    postdata_spxx.erpspcode = row["erpspcode"].ToString();
                    postdata_spxx.weightunit = HttpUtility.UrlEncode(row["weightunit"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.unit = HttpUtility.UrlEncode(row["unit"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.spec = HttpUtility.UrlEncode(row["spec"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.region = HttpUtility.UrlEncode(row["region"].ToString(), System.Text.Encoding.UTF8);
                    // boxnum and sold_out come from the literal columns 1 and 0 in the query.
                    postdata_spxx.boxnum = row["boxnum"].ToString();
                    postdata_spxx.brand = HttpUtility.UrlEncode(row["brand"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.categorycode = row["categorycode"].ToString();
                    postdata_spxx.categoryname = HttpUtility.UrlEncode(row["categoryname"].ToString(), System.Text.Encoding.UTF8);
                    postdata_spxx.sold_out = row["sold_out"].ToString();

                    //sku信息
                    POSTWXSPXXMODEL_SKUS skus = new POSTWXSPXXMODEL_SKUS();
                    postdata_spxx.skus = new List<POSTWXSPXXMODEL_SKUS>();
                    skus.sku_id = row["app_food_code"].ToString();
                    skus.unit = HttpUtility.UrlEncode(row["unit"].ToString(), System.Text.Encoding.UTF8);
                    skus.spec = HttpUtility.UrlEncode(row["spec"].ToString(), System.Text.Encoding.UTF8);
                    skus.region = HttpUtility.UrlEncode(row["region"].ToString(), System.Text.Encoding.UTF8);
                    // stock is set only on the SKU, not on the item itself.
                    skus.stock = row["stock"].ToString();
                    skus.brand = HttpUtility.UrlEncode(row["brand"].ToString(), System.Text.Encoding.UTF8);
                    skus.upc = row["upc"].ToString();
                    skus.weight = row["weight"].ToString();
                    skus.weightunit = HttpUtility.UrlEncode(row["weightunit"].ToString(), System.Text.Encoding.UTF8);
                    skus.price = row["price"].ToString();
                    skus.erpspcode = row["erpspcode"].ToString();

                    postdata_spxx.skus.Add(skus);


                    //属性取值
                    DataRow[] row_sx = sxdt.Select("xsmsp_id =" + row["app_food_code"].ToString() + "");
                    // Without matching attributes properties is never assigned and keeps the value
                    // the model gives it.
                    if (row_sx.Length > 0)
                        postdata_spxx.properties = new List<POSTWXSPXXMODEL_PROPERTIES>();
                    foreach (DataRow row_s in row_sx)
                    {
                        POSTWXSPXXMODEL_PROPERTIES postwx = new POSTWXSPXXMODEL_PROPERTIES();
                        // Attribute names and values are URL-encoded like the other text fields.
                        postwx.property_name = HttpUtility.UrlEncode(row_s["sxmc"].ToString(), System.Text.Encoding.UTF8);
                        postwx.values = HttpUtility.UrlEncode(row_s["sxnr"].ToString(), System.Text.Encoding.UTF8);
                        postdata_spxx.properties.Add(postwx);
                    }

                    postdata.data = postdata_spxx;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    // The same two-pass MD5 signing as the category and store pushes.
                    postdata.sign = ComputeMD5(POSTDATA + APP_SECRET);
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    if (RequestCommon.sendpost(url, POSTDATA, ref RetVal))
                    {
                        JObject recObj = JObject.Parse(RetVal);
                        if (recObj["status"].ToString() == "200")
                        {
                            // On success the block records the new TM and resets status to 0,
                            // inserting a row when none exists; this both sets the TM skip and
                            // makes the item visible to S_DELEWXSPXX.
                            SQL = " begin update CHANNEL_ITEM_WX set TM=" + row["TM"].ToString() + ",status=0 WHERE xsmsp_id=" + row["app_food_code"].ToString() + " and fdbh=" + row["app_poi_code"].ToString() + ";";
                            SQL += " if sql%notfound then ";
                            SQL += " insert into CHANNEL_ITEM_WX (xsmsp_id,fdbh,channel,status,proctime,tm) values (" + row["app_food_code"].ToString() + "," + row["app_poi_code"].ToString() + ",2,0,SYSDATE," + row["TM"].ToString() + "); end if; end;";
                            myDataProvider.ExecuteNonQuery(SQL);

                        }
                        else
                        {
                            // A rejection writes nothing, so the item is retried on every call
                            // until it succeeds.
                            smsg = recObj["msg"].ToString();
                        }
                    }
                    else
                    {
                        // Items already sent keep their records; the run stops at the failed item.
                        smsg = RetVal;
                        return false;
                    }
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
        /// 微信商品信息删除
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_DELEWXSPXX(ref string smsg)
        {
            string POSTDATA = "";
            string RetVal = "";
            string SQL = "";
            // The delete goes to a separate path but uses the same signed envelope.
            string url = WeixinUrl + "/index.php/bf/goods/del";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);

                // Selects items pushed and still active (status 0) whose stock flag bit 3 is now
                // cleared; the literal sold_out column is not read below.
                SQL = " SELECT C.FDBH,C.XSMSP_ID,1 sold_out   FROM SPXSMKC C,CHANNEL_ITEM_WX M WHERE bit(sxbj,3)=0 and  C.XSMSP_ID=M.XSMSP_ID AND C.FDBH=M.FDBH AND M.STATUS=0  ";
                DataTable dt = myDataProvider.ExecuteTable(SQL);

                WXPOSTMODEL postdata = new WXPOSTMODEL();
                postdata.app_id = APPID;
                //商品删除
                foreach (DataRow row in dt.Rows)
                {
                    // Reset so each row's hash is taken over a null-sign body.
                    postdata.sign = null;
                    postdata.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    POSTWXDELSPXX postdata_spxx = new POSTWXDELSPXX();
                    postdata_spxx.app_food_code = row["XSMSP_ID"].ToString();
                    postdata_spxx.app_poi_code = row["FDBH"].ToString();
                    // The delete request carries sold_out 1 along with the item and store codes.
                    postdata_spxx.sold_out = 1;
                    postdata.data = postdata_spxx;
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    // Signed exactly as in the push methods.
                    postdata.sign = ComputeMD5(POSTDATA + APP_SECRET);
                    POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                    if (RequestCommon.sendpost(url, POSTDATA, ref RetVal))
                    {
                        JObject recObj = JObject.Parse(RetVal);
                        if (recObj["status"].ToString() == "200")
                        {
                            // Marking status 1 removes the item from this query and from the skip
                            // list of S_POSTWXSPXX; if bit 3 is set again, the item is pushed
                            // regardless of TM and set back to status 0.
                            SQL = "update   channel_item_wx set status=1,proctime=sysdate   where xsmsp_id=" + row["XSMSP_ID"].ToString() + " AND FDBH=" + row["FDBH"].ToString() + " ";
                            myDataProvider.ExecuteNonQuery(SQL);

                        }
                        else
                        {
                            // A rejection leaves status 0, so the delete is retried on the next
                            // call.
                            smsg = recObj["msg"].ToString();
                        }
                    }
                    else
                    {
                        smsg = RetVal;
                        return false;
                    }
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
        /// 美团零售限时折扣推送
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_MTRetailDiscount(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // Discounts are signed like the other ZhongtaiUrl requests, one request per item.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=BFPLAT.MEITUAN.CREATERETAILDISCOUNT&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                // First branch: net promotions (cxdnet) that are of type 1 and approved (status 2)
                // for each item with no CHANNEL_CXD record for channel 5. Second branch: store
                // promotions (dmcxd), labelled with zklx 99 so both kinds can share CHANNEL_CXD
                // without their ids colliding.
                string SQL = "select a.zklx,d.fdbh,d.jlbh, e.channel_storeid,d.sp_id,a.rq1,a.rq2,d.val_int1,d.val_int2,c.HOUR_BEGIN||':'||c.MINUTE_BEGIN begin,c.HOUR_END||':'||c.MINUTE_END end,d.val_float1,d.val_float2,d.val_float3  from cxdnet a,cxdnet_cxsd  c,cxdnet_sp d,b2c_mddy y,bfplat_channel_group yy, bfplat_store e where d.fdbh=y.mdid and y.channel_groupid=yy.group_id and yy.channel_code=e.channel_code and a.jlbh=c.jlbh and a.jlbh=d.jlbh and d.fdbh=e.erp_storeid and a.zklx=1 and a.status=2 AND NOT EXISTS (SELECT 1 FROM CHANNEL_CXD CXD WHERE CXD.JLBH=D.JLBH AND CXD.FDBH=D.FDBH AND CXD.SP_ID=D.SP_ID AND CHANNEL=5 and zklx=1)   ";
                SQL += " union ";
                SQL += " select 99 zklx,d.fdbh,d.jlbh, e.channel_storeid,d.sp_id,a.rq1,a.rq2,d.val_int1,d.val_int2,c.HOUR_BEGIN||':'||c.MINUTE_BEGIN begin,c.HOUR_END||':'||c.MINUTE_END end,d.val_float1,d.val_float2,d.val_float3  from dmcxd a,dmcxd_cxsd  c,b2c_mddy y,bfplat_channel_group yy,dmcxd_sp d,bfplat_store e where D.FDBH=Y.MDID AND y.channel_groupid=yy.group_id and yy.channel_code=e.channel_code and  a.jlbh=c.jlbh and a.jlbh=d.jlbh and d.fdbh=e.erp_storeid and a.zklx=1 and a.status=2 AND NOT EXISTS (SELECT 1 FROM CHANNEL_CXD CXD WHERE CXD.JLBH=D.JLBH AND CXD.FDBH=D.FDBH AND CXD.SP_ID=D.SP_ID AND CHANNEL=5 and zklx=99)  ";
                // One row per promotion, store and item, with the columns used to build each
                // act_data entry.
                DataTable dt_item = myDataProvider.ExecuteTable(SQL);

                // The same filters, grouped down to one row per store, promotion and type; these
                // drive the outer loop.
                SQL = "select  d.fdbh,d.jlbh jlbh,a.zklx from cxdnet a,cxdnet_sp d,B2C_MDDY Y,BFPLAT_CHANNEL_GROUP YY, bfplat_store e where D.FDBH=Y.MDID AND Y.CHANNEL_GROUPID=YY.GROUP_ID AND YY.CHANNEL_CODE=E.CHANNEL_CODE AND a.jlbh=d.jlbh and d.fdbh=e.erp_storeid and a.status=2 and a.zklx=1 AND NOT EXISTS (SELECT 1 FROM CHANNEL_CXD CXD WHERE CXD.JLBH=D.JLBH AND CXD.FDBH=D.FDBH AND CXD.SP_ID=D.SP_ID AND CHANNEL=5 and zklx=1) group by d.jlbh,d.fdbh ,a.zklx ";
                SQL += " union ";
                SQL += " select  d.fdbh,d.jlbh jlbh,99 zklx from DMCXD a,DMCXD_sp d,B2C_MDDY Y,BFPLAT_CHANNEL_GROUP YY,bfplat_store e where D.FDBH=Y.MDID AND Y.CHANNEL_GROUPID=YY.GROUP_ID AND YY.CHANNEL_CODE=E.CHANNEL_CODE AND a.jlbh=d.jlbh and d.fdbh=e.erp_storeid and a.status=2 and a.zklx=1 AND NOT EXISTS (SELECT 1 FROM CHANNEL_CXD CXD WHERE CXD.JLBH=D.JLBH AND CXD.FDBH=D.FDBH AND CXD.SP_ID=D.SP_ID AND CHANNEL=5 and zklx=99) group by d.jlbh,d.fdbh  ";
                // Both queries apply the same NOT EXISTS test, so an item is in dt_item only if
                // its group is in dt.
                DataTable dt = myDataProvider.ExecuteTable(SQL);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                // The groups only organize the sending; each request still holds a single item.
                foreach (DataRow row in dt.Rows)
                {
                    // All three values are concatenated unquoted, so FDBH, JLBH and ZKLX must be
                    // numeric.
                    DataRow[] row_item = dt_item.Select("FDBH=" + row["FDBH"].ToString() + " AND JLBH=" + row["JLBH"].ToString() + " and ZKLX=" + row["ZKLX"].ToString() + "");
                    foreach (DataRow row1 in row_item)
                    {
                        // A new request object per item, so act_data always holds exactly one
                        // entry.
                        MTRetailDiscount postdata_MTC = new MTRetailDiscount();
                        postdata_MTC.app_poi_code = row1["channel_storeid"].ToString();
                        postdata.timestamp = DateTime.Now.ToString();

                        postdata_MTC.act_data = new List<act_data>();
                        act_data actdata = new act_data();
                        actdata.app_food_code = row1["sp_id"].ToString();
                        // day_limit comes from val_int2 and order_limit from val_int1.
                        actdata.day_limit = row1["val_int2"].ToString();
                        actdata.user_type = "0";
                        // The start and end dates become epoch-second strings; GetTimeStamp
                        // returns a string, and ToString on it returns the same text.
                        actdata.start_time = GetTimeStamp(Convert.ToDateTime(row1["RQ1"])).ToString();
                        actdata.end_time = GetTimeStamp(Convert.ToDateTime(row1["RQ2"])).ToString();
                        actdata.order_limit = row1["val_int1"].ToString();
                        // Joins the concatenated begin and end times; if the hour and minute
                        // columns are numbers, 8, 0, 20 and 30 give "8:0-20:30" with no zero
                        // padding.
                        actdata.period = row1["begin"].ToString() + "-" + row1["end"].ToString();
                        actdata.setting_type = "1";
                        // The discounted price sent is val_float3.
                        actdata.act_price = row1["val_float3"].ToString();
                        postdata_MTC.act_data.Add(actdata);
                        postdata.data = postdata_MTC;
                        POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                        sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);
                        if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                        {
                            JObject RetVal_Obj = JObject.Parse(RetVal);
                            // The Data text is parsed before RetCode is checked, so a reply whose
                            // Data is not JSON object text throws even when RetCode is "0", and
                            // the catch returns false.
                            JObject RetVal_Obj1 = JObject.Parse(RetVal_Obj["Data"].ToString());
                            // RetCode "0" marks success for this single item.
                            if (RetVal_Obj["RetCode"].ToString() == "0")
                            {
                                // The record is written per item, and the NOT EXISTS filter skips
                                // only the items recorded, so an item that failed is sent again.
                                string SQL2 = "INSERT INTO CHANNEL_CXD (JLBH,FDBH,CHANNEL,PROCTIME, ZKLX,SP_ID) VALUES (" + row1["JLBH"].ToString() + "," + row1["FDBH"].ToString() + ",5,SYSDATE," + row1["ZKLX"].ToString() + "," + row1["sp_id"].ToString() + ") ";
                                myDataProvider.ExecuteNonQuery(SQL2);
                            }
                            else
                            {
                                // A rejected item gets no CHANNEL_CXD row and is retried on the
                                // next call; the loop continues and the method can still return
                                // true.
                                smsg = RetVal_Obj["Data"].ToString();
                            }
                        }
                        else
                        {
                            // Items already recorded stay recorded; the remaining items are sent
                            // on a later call.
                            smsg = RetVal;
                            return false;
                        }
                    }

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
        /// YL获取TOKEN
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_YLTOKEN(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // A single request whose body carries only format and timestamp, since data is never
            // set.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=BFPLAT.YLCLOUD.GETTOKEN&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                // Culture-dependent timestamp format, as in the other ZhongtaiUrl envelopes.
                postdata.timestamp = DateTime.Now.ToString();

                POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                // The signature covers the body with no data field.
                sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);

                if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                {
                    JObject RetVal_Obj = JObject.Parse(RetVal);
                    // The reply is not stored or returned, so success only means the endpoint
                    // reported RetCode "0".
                    if (RetVal_Obj["RetCode"].ToString() == "0")
                    {
                    }
                    else
                    {
                        // A non-zero RetCode puts Data into smsg but still leads to true, so a
                        // true result can carry a message.
                        smsg = RetVal_Obj["Data"].ToString();
                    }
                }
                else
                {
                    // Only a failed send, or an exception, makes the method return false.
                    smsg = RetVal;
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
        /// <summary>
        /// YL云打印订单
        /// </summary>
        /// <param name="smsg">消息</param>
        /// <returns>true/false</returns>
        public static bool S_YLPRINT(ref string smsg)
        {
            string POSTDATA = "";
            string sign = "";
            string RetVal = "";
            // Same request shape as S_YLTOKEN: an envelope with no data, sent under the print op.
            string url = ZhongtaiUrl + "/api?source=BFPLAT&dest=BFPLAT&op=BFPLAT.YLCLOUD.PRINT&verifycode=";
            try
            {
                DataProvider.IDataProvider myDataProvider = BaseCon.GetDataprovider(DbConnection.BFB2C);
                POSTMODEL postdata = new POSTMODEL();
                postdata.format = "json";
                // The timestamp is the only value that varies between calls.
                postdata.timestamp = DateTime.Now.ToString();

                POSTDATA = Newtonsoft.Json.JsonConvert.SerializeObject(postdata);
                sign = BfPlatCommon.Sign.GetSign(ZTSECRET, POSTDATA);

                if (RequestCommon.sendpost(url + sign, POSTDATA, ref RetVal))
                {
                    JObject RetVal_Obj = JObject.Parse(RetVal);
                    // As in S_YLTOKEN, only RetCode is read from the reply.
                    if (RetVal_Obj["RetCode"].ToString() == "0")
                    {
                    }
                    else
                    {
                        // The method still returns true after this branch, with the message in
                        // smsg.
                        smsg = RetVal_Obj["Data"].ToString();
                    }
                }
                else
                {
                    // A failed send returns false with the sendpost output.
                    smsg = RetVal;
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

        /// <summary>
        /// 时间转换成时间戳
        /// </summary>
        public static string GetTimeStamp(DateTime date)
        {
            // Counts whole seconds from 1970-01-01 UTC: the date is converted to UTC first, and a
            // date of unspecified kind counts as local time. Convert.ToInt64 rounds half-seconds
            // to even, so 1970-01-01 00:00:01.5 UTC gives "2".
            return Convert.ToInt64((date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        /// <summary>
        /// Returns the MD5 of the text as 32 uppercase hex characters, two per byte, so a byte 0x0A
        /// becomes "0A"; the WeixinUrl methods put this value into their sign field.
        /// </summary>
        private static string ComputeMD5(string data)
        {
            // The provider is disposed when the using block ends, including on exceptions.
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {

                // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on
                // .NET Core, so non-ASCII input can hash differently between machines.
                // URL-encoding the text fields keeps most of the signed input ASCII, where both
                // encodings give the same bytes.
                byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(data));

                string md5str = string.Empty;

                // "X2" pads each byte to two uppercase hex digits, so the result length is always
                // twice the hash length.
                foreach (var t in hash)
                    md5str += t.ToString("X2");

                return md5str;
            }
        }
    }
}
