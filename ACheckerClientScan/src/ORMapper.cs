/*
 * Static SQLite helpers over the database file named by AUtil.GetDbName. Each call opens its own
 * connection, and each write runs its single statement inside a transaction that is then
 * committed. Rows come back as dictionaries from column name to string value. Table and column
 * names go into the SQL text as given, so they must be valid identifiers; most values are bound as
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using ACheckerClientScan;

namespace A_Checker_Client_Scan.Lib
{
    public class ORMapper
    {
        /// <summary>
        /// Inserts value when no row has the same value in the where_word column, and otherwise
        /// updates that row. value must contain the where_word key. The existence check runs
        /// through Select on its own connection before the write.
        /// </summary>
        public static void InsertAndUpdate(string tableName, Dictionary<string, object> value, List<string> columns, string where_word)
        {
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                cn.Open();
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        Dictionary<string, object> wheres = new Dictionary<string, object>();
                        wheres[where_word] = value[where_word];
                        if(Select(tableName, columns, wheres).ToArray().Length == 0)
                        {
                            cmd.CommandText = InsertParamStr(tableName, value, cmd);
                        }
                        else
                        {
                            cmd.CommandText = UpdateStr(tableName,value,where_word, cmd);
                        }
                        // The statement is echoed to the console before it runs.
                        System.Console.WriteLine(cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// When where is given, only its first key is used and Id is ignored. symbol replaces "="
        /// as the operator, so symbol "&lt;" with where {id:"10"} deletes the rows whose id is
        /// below 10. Without where, the row with the given id is deleted.
        /// </summary>
        public static void DeleterRecord(string tableName, int Id, Dictionary<string,string> where = null,string symbol = null)
        {
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                cn.Open();
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        if(where != null)
                        {
                            string key = where.Keys.ToArray()[0];
                            if (symbol != null)
                            {
                                cmd.CommandText = "delete from " + tableName + " where " + key + " " + symbol + " @value";
                            }
                            else
                            {
                                cmd.CommandText = "delete from " + tableName + " where " + key + " = @value";
                            }
                            cmd.Parameters.AddWithValue("@value", where[key]);
                        }
                        else
                        {
                            cmd.CommandText = "delete from " + tableName + " where id = " + Id;
                        }
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                cn.Close();
            }
        }
        /// <summary>
        /// Deletes rows whose first-key column is in the list, with the numbers joined into the SQL
        /// text. For example, {id:[1,2,3]} gives "delete from t where id in (1,2,3 )".
        /// </summary>
        public static void DeleterWhereIn(string tableName, Dictionary<string, List<int>> where)
        {
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                cn.Open();
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        string key = where.Keys.ToArray()[0];
                        string val = string.Join(",", where[key]);
                        cmd.CommandText = "delete from " + tableName + " where " + key + " in (" + val + " )";
                        System.Console.WriteLine(cmd.CommandText);

                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                cn.Close();
            }
        }
        public static List<Dictionary<string, object>> Select(string tableName, List<string> columns, Dictionary<string, object> wheres = null,string groupby = null)
        {
            List<Dictionary<string, object>> returnValue = new List<Dictionary<string, object>>();
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * from ";
                    cmd.CommandText += tableName;
                    if (wheres != null)
                    {
                        cmd.CommandText += " WHERE ";
                        string[] keys = wheres.Keys.ToArray();
                        List<string> workStr = new List<string>();
                        foreach ( string key in keys)
                        {
                            string paramName = "@w" + workStr.Count;
                            workStr.Add(key + " = " + paramName);
                            // Where values are bound as strings.
                            cmd.Parameters.AddWithValue(paramName, Convert.ToString(wheres[key]));
                        }
                        cmd.CommandText += string.Join(" and ",workStr);
                    }
                    if(groupby != null)
                    {
                        cmd.CommandText += " group by " + groupby;               
                    }

                    using (SQLiteDataReader sdr = cmd.ExecuteReader())
                    {
                        while (sdr.Read())
                        {
                            Dictionary<string, object> workValue = new Dictionary<string, object>();
                            foreach (string column in columns)
                            {
                                workValue[column] = sdr[column].ToString();
                            }
                            returnValue.Add(workValue);
                        }
                    }                
                }
                cn.Close();
            }
            return returnValue;
        }

        public static void Insert(string tableName, Dictionary<string, object> value)
        {
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                cn.Open();
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = InsertParamStr(tableName, value, cmd);
                        System.Console.WriteLine(cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// Values are quoted with any single quote in them doubled; the parameterised form below
        /// binds them instead.
        /// </summary>
        public static string InsertStr(string tableName, Dictionary<string, object> value)
        {
            string InsertStr = "insert into " + tableName;
            string Columns = string.Join(",", value.Keys.ToArray());
            // For example, {a:"O'Neil", b:2} gives "insert into t (a,b) values('O''Neil','2')".
            string Values = string.Join("','", value.Values.Select(v => Convert.ToString(v).Replace("'", "''")).ToArray());
            InsertStr += " (" + Columns + ") " + "values('" + Values + "')";
            return InsertStr;
        }
        private static string InsertParamStr(string tableName, Dictionary<string, object> value, SQLiteCommand cmd)
        {
            string sql_str = "insert into " + tableName;
            string Columns = string.Join(",", value.Keys.ToArray());
            List<string> Values = new List<string>();
            foreach (string key in value.Keys)
            {
                string paramName = "@v" + Values.Count;
                Values.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, Convert.ToString(value[key]));
            }
            sql_str += " (" + Columns + ") " + "values(" + string.Join(",", Values) + ")";
            return sql_str;
        }
        private static string UpdateStr(string tableName, Dictionary<string, object> param, string where_word, SQLiteCommand cmd)
        {
            string sql_str = "update " + tableName + " set ";
            string[] keys = param.Keys.ToArray();
            List<string> workList = new List<string>();
            foreach (string key in keys)
            {
                string paramName = "@v" + workList.Count;
                workList.Add("'" + key + "'" + " = " + paramName);
                cmd.Parameters.AddWithValue(paramName, Convert.ToString(param[key]));
            }
            sql_str += string.Join(",", workList.ToArray());
            sql_str += " where " + where_word + " = @where";
            cmd.Parameters.AddWithValue("@where", Convert.ToString(param[where_word]));
            return sql_str;
        }
    }
}
