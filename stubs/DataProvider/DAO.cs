// Stand-in for the ERP's DataProvider library: DAO, query by example over a model class.
// The table comes from [ModelDescription(TableName)], the key from [PrimaryKey], and every
// property that is not null is a condition or a value, always sent as a parameter. A string
// property over a RAW column holds hex text, as Oracle converts RAW to and from strings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace DataProvider
{
    public class DAO
    {
        private readonly MariaDbProvider _db;

        internal DAO(MariaDbProvider db) { _db = db; }

        public object[] SelectList(object obj)
        {
            return Select(obj, "", new List<IDataParameter>());
        }

        /// <summary>One page, pageIndex counted from 1, in key order.</summary>
        public object[] SelectList(int pageSize, int pageIndex, object obj)
        {
            var ps = new List<IDataParameter> { new MySqlParameter("@page_size", pageSize), new MySqlParameter("@page_skip", (pageIndex - 1) * pageSize) };
            string order = string.Join(",", Keys(obj.GetType()).Select(p => p.Name));
            return Select(obj, (order == "" ? "" : " order by " + order) + " limit @page_size offset @page_skip", ps);
        }

        public int SelectCnt(object obj)
        {
            var ps = new List<IDataParameter>();
            string sql = "select count(*) from " + Table(obj) + Where(obj, ps);
            return Convert.ToInt32(_db.Query(sql, ps.ToArray()).Rows[0][0]);
        }

        public int Insert(object obj)
        {
            var ps = new List<IDataParameter>();
            var props = Set(obj);
            foreach (var p in props) ps.Add(Param(p, obj));
            return _db.ExecuteNonQuery("insert into " + Table(obj) + " (" + string.Join(",", props.Select(p => p.Name)) + ") values (" + string.Join(",", props.Select(p => "@" + p.Name)) + ")", ps.ToArray());
        }

        /// <summary>Writes every property that is set, other than the key, to the row with that key.</summary>
        public int Update(object obj)
        {
            var ps = new List<IDataParameter>();
            var keys = Keys(obj.GetType());
            var values = Set(obj).Where(p => !keys.Any(k => k.Name == p.Name)).ToList();
            string sql = "update " + Table(obj) + " set " + string.Join(",", values.Select(p => p.Name + "=@" + p.Name));
            foreach (var p in values) ps.Add(Param(p, obj));
            sql += " where " + string.Join(" and ", keys.Select(p => p.Name + "=@" + p.Name));
            foreach (var p in keys) ps.Add(Param(p, obj));
            return _db.ExecuteNonQuery(sql, ps.ToArray());
        }

        public int Delete(object obj)
        {
            var ps = new List<IDataParameter>();
            return _db.ExecuteNonQuery("delete from " + Table(obj) + Where(obj, ps), ps.ToArray());
        }

        private object[] Select(object obj, string tail, List<IDataParameter> ps)
        {
            Type type = obj.GetType();
            DataTable dt = _db.Query("select * from " + Table(obj) + Where(obj, ps) + tail, ps.ToArray());
            var list = new List<object>();
            foreach (DataRow row in dt.Rows)
            {
                object item = Activator.CreateInstance(type);
                foreach (DataColumn col in dt.Columns)
                {
                    PropertyInfo p = type.GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (p == null || !p.CanWrite || row[col] == DBNull.Value) continue;
                    object v = row[col];
                    if (p.PropertyType == typeof(string))
                        v = v is byte[] ? BitConverter.ToString((byte[])v).Replace("-", "") : v.ToString();
                    else
                        v = Convert.ChangeType(v, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                    p.SetValue(item, v, null);
                }
                list.Add(item);
            }
            return list.ToArray();
        }

        private static string Where(object obj, List<IDataParameter> ps)
        {
            var props = Set(obj);
            foreach (var p in props) ps.Add(Param(p, obj));
            return props.Count == 0 ? "" : " where " + string.Join(" and ", props.Select(p => p.Name + "=@" + p.Name));
        }

        private static string Table(object obj)
        {
            var desc = (ModelDescriptionAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(ModelDescriptionAttribute));
            return desc != null ? desc.TableName : obj.GetType().Name;
        }

        private static List<PropertyInfo> Keys(Type type)
        {
            return type.GetProperties().Where(p => Attribute.IsDefined(p, typeof(PrimaryKeyAttribute))).ToList();
        }

        private static List<PropertyInfo> Set(object obj)
        {
            return obj.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetValue(obj, null) != null).ToList();
        }

        private static IDataParameter Param(PropertyInfo p, object obj)
        {
            object v = p.GetValue(obj, null);
            var type = (OracleDbTypeAttribute)Attribute.GetCustomAttribute(p, typeof(OracleDbTypeAttribute));
            if (type != null && type.TypeName == "RAW" && v is string)
            {
                string hex = (string)v;
                v = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            return new MySqlParameter("@" + p.Name, v);
        }
    }
}
