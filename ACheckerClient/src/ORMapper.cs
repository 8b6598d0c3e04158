/*
 * Thin SQLite helper in which each public method opens its own connection to the file named by
 * AUtil.GetDbName. Writes run one statement inside a transaction and then close the connection.
 * Select builds SELECT * with parameterized equality filters and returns rows as maps of string
 * values for the requested columns. InsertAndUpdate first calls Select to see whether a row with
 * the key value exists, then picks the INSERT or UPDATE builder. The private builders register
 * numbered parameters on the command they are given and return SQL text with matching
 * placeholders. Column names in the builders and filters pass through QuoteIdentifier, while table
 * names are concatenated as given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Linq;

namespace ACheckerClient
{
    /// <summary>
    /// SQL Mapper
    /// </summary>
    public class ORMapper
    {
		/// <summary>
		/// InsertOrUpdate
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="value">値</param>
		/// <param name="columns">カラム配列</param>
		/// <param name="where_word">キー</param>
		public static void InsertAndUpdate(string tableName, Dictionary<string, object> value, List<string> columns, string where_word)
        {
            using (var conn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            { 
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                using (var command = conn.CreateCommand())
                {
					// The key's value is read from value itself, so value must contain where_word
					// or a KeyNotFoundException is thrown.
					var wheres = new Dictionary<string, object>();
					wheres[where_word] = value[where_word];
					// Select opens its own connection and finishes before this command runs.
					// Existence is decided only by the row count, but every name in columns must
					// exist in the table or reading it throws.
					var selectResult = Select(tableName, columns, wheres).ToArray();
					if (selectResult.Length == 0)
					{
						command.CommandText = ORMapper.InsertStr(tableName, value, command);
					} else {
						// The update sets every key in value, the key column included, on all rows
						// whose key equals the given value.
						command.CommandText = ORMapper.UpdateStr(tableName, value, where_word, command);
					}
					// Prints the SQL text with placeholders such as @v0, not the bound values.
					Console.WriteLine(command.CommandText);
					command.ExecuteNonQuery();
                    transaction.Commit();
                }
                conn.Close();
            }

		}

		/// <summary>
		/// Delete Row Data
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="Id">削除対象の識別子</param>
		public static void DeleterRecord(string tableName, int Id, Dictionary<string, string> where = null, string symbol = null)
		{
			using (var conn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
			{
				conn.Open();
				using (var transaction = conn.BeginTransaction())
				using (var command = conn.CreateCommand())
				{
					// A where map takes precedence over Id. A symbol replaces "=", so "<" yields
					// "delete from t where col < @value".
					if (where != null)
					{
						// Only the first key is used and any other keys are ignored; an empty map
						// throws IndexOutOfRangeException.
						var wordName = where.Keys.ToArray()[0];
						// A null value is bound as an empty string.
						command.Parameters.AddWithValue("@value", where[wordName] ?? "");
						if (symbol != null)
						{
							command.CommandText = "delete from " + tableName + " where " + wordName + " " + symbol + " @value";
						}
						else {
							command.CommandText = "delete from " + tableName + " where " + wordName + " = @value";
						}
						
					}
					else {
						// The integer goes straight into the SQL text, so Id 5 gives "delete from
						// t where id = 5".
						command.CommandText = "delete from " + tableName + " where id = " + Id;
					}
					command.ExecuteNonQuery();
					transaction.Commit();
				}
				conn.Close();
			}
		}

		/// <summary>
		/// Delete Row Data
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="where">対象のメタデータ</param>
		public static void DeleterWhereIn(string tableName, Dictionary<string, List<int>> where)
		{
			using (var conn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
			{
				conn.Open();
				using (var transaction = conn.BeginTransaction())
				using (var command = conn.CreateCommand())
				{
						// Only the first key is used. For example, {"id":[3,4]} gives "delete from
						// t where id in (3,4 )".
						var wordName = where.Keys.ToArray()[0];
						var order = String.Join(",", where[wordName]);
						command.CommandText = "delete from " + tableName + " where " + wordName + " in (" + order + " )";

					command.ExecuteNonQuery();
					transaction.Commit();
				}
				conn.Close();
			}
		}

		/// <summary>
		/// Select Mapper
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="wheres">given value list</param>
		/// <param name="columns">columns array</param>
		public static List<Dictionary<string, object>> Select(string tableName, List<string> columns, Dictionary<string, object> wheres = null, string groupby = null)
        {
			var rowLists = new List<Dictionary<string, object>>();
			
            using (var conn = new SQLiteConnection("Data Source=" + AUtil.GetDbName()))
            {
                conn.Open();
                
                using (var command = conn.CreateCommand())
                {
                    // Every column is fetched; columns only decides which fields are copied into
                    // each result dictionary.
                    command.CommandText = "SELECT * from ";
                    command.CommandText += tableName;
					
					if (wheres != null)
					{
						command.CommandText += " WHERE ";
						var keyWords = wheres.Keys.ToArray();
						var order = new List<string>();
						foreach (string key in keyWords)
						{
							// Parameters are numbered @w0, @w1 by position, and every value is
							// bound as a string.
							var name = "@w" + order.Count;
							command.Parameters.AddWithValue(name, Convert.ToString(wheres[key]));
							order.Add(QuoteIdentifier(key) + " = " + name);
						}
						// For example, {"id":1} on scan_conf gives SELECT * from scan_conf WHERE
						// "id" = @w0.
						command.CommandText += String.Join(" and ", order);
					}

					if (groupby != null)
					{
						// The group by text is appended unchanged.
						command.CommandText += " group by " + groupby;
					}

					using (SQLiteDataReader reader = command.ExecuteReader())
                    {
						while (reader.Read())
                        {
							var recordData = new Dictionary<string, object>();
							foreach (string column in columns)
							{
								// Every value is stored as text, and a NULL column (DBNull)
								// becomes an empty string.
								recordData[column] = reader[column].ToString();
							}
							rowLists.Add(recordData);
						}
                    }

                }
                conn.Close();
            }

			return rowLists;
		}



		/// <summary>
		/// InsertMapper
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="value">インサート時に利用するデータ </param>
		public static void Insert(string tableName, Dictionary<string, object> value)
        {
            using (var conn = new SQLiteConnection("Data Source="+AUtil.GetDbName()))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = ORMapper.InsertStr(tableName, value, command);
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
                conn.Close();
            }

        }
        /// <summary>
		/// InsertStatement
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="value">インサート時に利用するデータ</param>
		public static string InsertStr(string tableName, Dictionary<string, object> value)
        {
            // The values are wrapped in quotes and joined into the SQL text; a single quote inside
            // a value is doubled, so it stays part of that value.
            string strSql = "insert into " + tableName;
            var keys = string.Join(",", value.Keys.Select(QuoteIdentifier).ToArray());
            // For example, the values 1 and a'b give "values('1','a''b')".
            var values = string.Join("','", value.Values.Select(v => Convert.ToString(v).Replace("'", "''")).ToArray());
            strSql += " (" + keys + ") values('" + values + "')";
            // Nothing is bound here; the returned text is complete and the caller runs it itself.
            return strSql;
        }

        private static string InsertStr(string tableName, Dictionary<string, object> value, SQLiteCommand command)
        {
            string strSql = "insert into " + tableName;
            var keys = string.Join(",", value.Keys.Select(QuoteIdentifier).ToArray());
            var names = new List<string>();
            foreach (object item in value.Values)
            {
                var name = "@v" + names.Count;
                command.Parameters.AddWithValue(name, Convert.ToString(item));
                names.Add(name);
            }
            strSql += " (" + keys + ") values(" + string.Join(",", names) + ")";
            return strSql;
        }

        private static string UpdateStr(string tableName, Dictionary<string, object> param, string where_word, SQLiteCommand command)
        {
            string strSql = "update " + tableName + " set ";
            var keyWords = param.Keys.ToArray();
            var order = new List<string>();
            foreach (string key in keyWords)
            {
                var name = "@v" + order.Count;
                command.Parameters.AddWithValue(name, Convert.ToString(param[key]));
                order.Add(QuoteIdentifier(key) + " = " + name);
            }
            strSql += string.Join(",", order.ToArray());
			command.Parameters.AddWithValue("@where", Convert.ToString(param[where_word]));
			strSql = strSql + " where " + QuoteIdentifier(where_word) + " = @where";
			return strSql;
        }

        private static string QuoteIdentifier(string name)
        {
            // Wraps the name in double quotes and doubles any quote inside it, so a"b becomes
            // "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
	}
}
