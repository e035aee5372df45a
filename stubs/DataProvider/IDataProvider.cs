// Stand-in for the ERP's DataProvider library (outside code that no registry serves): the
// provider interface and the model attributes that TelneNor uses, with only the called members.
using System;
using System.Data;

namespace DataProvider
{
    public interface IDataProvider
    {
        DataTable ExecuteTable(string sql);
        int ExecuteNonQuery(string sql);
        int ExecuteNonQuery(string sql, IDataParameter[] parameters);
        DAO GetDao();
        void BeginTransaction();
        /// <summary>seconds: how long a statement in the transaction waits for a lock.</summary>
        void BeginTransaction(int seconds);
        void BeginTransaction(int seconds, IsolationLevel iso);
        void CommitTransaction();
        void AbortTransaction();
    }

    /// <summary>Names the table that a model class maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModelDescriptionAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    /// <summary>Marks the key property of a model class.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>The Oracle type of the column behind a property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OracleDbTypeAttribute : Attribute
    {
        public OracleDbTypeAttribute(string typeName) { TypeName = typeName; }
        public string TypeName { get; private set; }
    }
}
