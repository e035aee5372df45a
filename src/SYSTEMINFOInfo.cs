/*
 * Row model for the SYSTEMINFO table, with DataProvider attributes naming the table, the ID
 * primary key and each column's Oracle type; all four mapped columns are held as strings.
 */
using System;

namespace TelneNor
{
    using DataProvider;
    [Serializable]
    [ModelDescription(TableName = "SYSTEMINFO")]
    public class SYSTEMINFOInfo
    {
        #region Model

        private string _id;
        private string _mc;
        private string _val;
        private string _tm;
        public SYSTEMINFOInfo() { }
        /// <summary>
        /// Sets only the key; the other columns stay null.
        /// </summary>
        public SYSTEMINFOInfo(string pk_ID)
        {
            this.ID = pk_ID;
        }

        [PrimaryKey]
        [OracleDbType("NUMBER")]
        public string ID
        {
            set { _id = value; }
            get { return _id; }
        }
        [OracleDbType("VARCHAR2")]
        public string MC
        {
            set { _mc = value; }
            get { return _mc; }
        }
        [OracleDbType("RAW")]
        public string VAL
        {
            set { _val = value; }
            get { return _val; }
        }
        [OracleDbType("NUMBER")]
        public string TM
        {
            set { _tm = value; }
            get { return _tm; }
        }
        /// <summary>
        /// PWD is a public field, not a property, and has no column attribute.
        /// </summary>
        public string PWD;
        #endregion Model
    }

}
