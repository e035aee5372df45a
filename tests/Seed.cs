/*
 * Puts rows into the ERP tables the jobs read, in the shapes they expect, and clears every table
 * any test writes. Empty has to run before Store and Item, since they insert without looking for
 * rows already there; Item also writes category 01, so calling it after inserting 01 yourself adds
 * that category a second time.
 */
using System;

namespace TelneNor.Tests
{
    /// <summary>A store and its items, as a user puts them into the ERP database.</summary>
    internal static class Seed
    {
        /// <summary>
        /// Covers the source, sync and order tables alike, so Empty leaves no rows from one test
        /// for the next.
        /// </summary>
        private static readonly string[] Tables =
        {
            "spxx", "spxsm", "spxsmkc", "spxsm_sx", "spsxdef", "spxsm_spfl", "spxsm_dm", "spsb", "b2c_sptp", "b2c_spms", "b2c_spfl",
            "b2c_mddy", "bfplat_channel_group", "bfplat_store", "channel_item", "channel_item_wx", "channel_spfl", "channel_mtspfl",
            "channel_mddy", "channel_cxd", "meituanorder", "mtdetail", "b2c_dhd", "b2c_dhditem", "b2c_dhdzt",
            "cxdnet", "cxdnet_cxsd", "cxdnet_sp", "dmcxd", "dmcxd_cxsd", "dmcxd_sp"
        };

        public static void Empty()
        {
            Db.Clear(Tables);
        }

        /// <summary>Store 11 (Meituan store MT11), in channel group 1.</summary>
        public static void Store(int mdid = 11)
        {
            // Every store gets the same name, address and position; only MDID differs.
            Db.Insert("b2c_mddy", new { MDID = mdid, MDMC = "一号店", ADDRESS = "人民路1号", LNG = 116.4, LAT = 39.9, PHONE = "010-1", CHANNEL_GROUPID = 1 });
            // Group 1 is added only once, so a second store in the same test joins the existing
            // group.
            if (Db.Rows("select 1 from bfplat_channel_group").Rows.Count == 0)
                Db.Insert("bfplat_channel_group", new { GROUP_ID = 1, CHANNEL_CODE = "MT" });
            // Store n maps to channel store code "MT" followed by n, the app_poi_code the MT jobs
            // send.
            Db.Insert("bfplat_store", new { CHANNEL_CODE = "MT", CHANNEL_STOREID = "MT" + mdid, ERP_STOREID = mdid });
        }

        /// <summary>Item 101 at store 11, TM 500, listing flags sxbj, with its category, picture and properties.</summary>
        public static void Item(int sxbj)
        {
            Db.Insert("spxx", new { SP_ID = 101, NAME = "苹果", UNIT = "个", HH = "大", CD = "山东", ERPSPCODE = "E101", SBID = 1 });
            // TPJLBH 7 and MSJLBH 8 point to the b2c_sptp and b2c_spms rows below; TM 500 is the
            // value sync records are compared with.
            Db.Insert("spxsm", new { XSMSP_ID = 101, HSMSP_ID = 101, TPJLBH = 7, MSJLBH = 8, TM = 500 });
            // FDBH stays 11 whatever stores were seeded; sxbj decides which jobs list the item,
            // and B2CKMSL 10 and ZXSSL 3 give the stock of 7 that S_POSTWXSPXX is checked for.
            Db.Insert("spxsmkc", new { FDBH = 11, HSMSP_ID = 101, XSMSP_ID = 101, SXBJ = sxbj, B2CKMSL = 10, ZXSSL = 3, LSDJ = 5.5 });
            Db.Insert("b2c_sptp", new { JLBH = 7, TPGG = "Y", INX = 1, PATH = "a.jpg" });
            Db.Insert("b2c_spms", new { JLBH = 8, MS = "红富士" });
            Db.Insert("b2c_spfl", new { SPFL = "01", NAME = "水果", TM = 10 });
            Db.Insert("spxsm_spfl", new { XSMSP_ID = 101, SPFL = "01" });
            Db.Insert("spxsm_dm", new { XSMSP_ID = 101, TYPE = 1, KEY = "690123" });
            Db.Insert("spsb", new { SBID = 1, NAME = "果园" });
            // Only SXID 6 has a definition row; the values under 15 and 13 have none.
            Db.Insert("spsxdef", new { SXID = 6, SXMC = "颜色" });
            Db.Insert("spxsm_sx", new { XSMSP_ID = 101, SXID = 6, SXNR = "红" });
            Db.Insert("spxsm_sx", new { XSMSP_ID = 101, SXID = 15, SXNR = "2" });
            Db.Insert("spxsm_sx", new { XSMSP_ID = 101, SXID = 13, SXNR = "0.5" });
        }
    }
}
