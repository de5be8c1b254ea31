/*
 * Wraps System.Data.SQLite for one database file, with non-query, reader, scalar and paged calls
 * in overloads that take a connection string, an open connection or a transaction. Each non-paged
 * overload goes through PrepareCommand, which opens the connection when needed, attaches any
 * transaction and adds the parameters; each command's parameters are cleared after it runs.
 * Overloads that take a connection string create and close their own connection, except that a
 * reader's connection closes when the reader is closed. Overloads given a connection or
 * transaction leave it open. ExecutePage runs a count query and then a LIMIT/OFFSET query on one
 * command.
 */
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Web;

namespace DalnoRen.BLL
{
    /// <summary> 
	/// 数据访问基础类
    /// 支持sqlite特有的分页语句LIMIT {0} OFFSET {1}
	/// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// Computed once, when the type is first used, from HttpContext.Current, so that first use
        /// must happen during a web request. The database file sits in App_Data under the site
        /// root.
        /// </summary>
        public static readonly string ConnectionString = string.Format("Data Source={0}", HttpContext.Current.Server.MapPath("/App_Data/dalnoren.db"));
        /// <summary>
        /// Turns the reader's current row into a T; ExecutePage calls it once for each row.
        /// </summary>
        public delegate T ConvertToModelHandler<T>(IDataReader dr);
        public static int ExecuteNonQuery(string cmdText, params SQLiteParameter[] commandParameters)
        {
            return ExecuteNonQuery(ConnectionString, cmdText, commandParameters);
            
        }

        //
        // 摘要:
        //     对连接对象执行 SQL 语句并返回受影响的行数。
        //
        // 参数:
        //   connectionString:
        //     一个有效的连接字符串，用于 System.Data.SQLite.SQLiteConnection
        //
        //   cmdText:
        //     SQL 语句
        //
        //   commandParameters:
        //     以数组形式提供 System.Data.SQLite.SQLiteCommand 所需的参数
        //
        // 返回结果:
        //     返回对连接对象执行命令所影响的行数
        public static int ExecuteNonQuery(string connectionString, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            // PrepareCommand opens this connection, and the using block disposes it when the call
            // returns or throws.
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                PrepareCommand(cmd, conn, null, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Clearing the command detaches the caller's parameter objects, so they can be
                // added to another command; Del passes one parameter object to two deletes.
                cmd.Parameters.Clear();
                return val;
            }
        }
        /// <summary>
        /// Opens the connection if it is closed but never closes it; the caller owns its lifetime.
        /// </summary>
        public static int ExecuteNonQuery(SQLiteConnection connection, string cmdText, params SQLiteParameter[] commandParameters)
        {

            SQLiteCommand cmd = new SQLiteCommand();
            PrepareCommand(cmd, connection, null, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }
        //
        // 摘要:
        //     对特定事务执行 System.Data.SQLite.SQLiteCommand (不返回任何行)。
        //
        // 参数:
        //   trans:
        //     事务
        //
        //   cmdText:
        //     SQL 语句
        //
        //   commandParameters:
        //     以数组形式提供 System.Data.SQLite.SQLiteCommand 所需的参数
        //
        // 返回结果:
        //     返回命令所影响的行数
        public static int ExecuteNonQuery(SQLiteTransaction trans, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            // Runs inside the caller's transaction on that transaction's connection; committing or
            // rolling back is left to the caller.
            PrepareCommand(cmd, trans.Connection, trans, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public static SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] commandParameters)
        {
            return ExecuteReader(ConnectionString, cmdText, commandParameters);
            
        }

        //
        // 摘要:
        //     对连接对象执行 SQL 语句并返回 System.Data.SQLite.SQLiteDataReader
        //
        // 参数:
        //   connectionString:
        //     一个有效的连接字符串
        //
        //   cmdText:
        //     SQL 语句
        //
        //   commandParameters:
        //     以数组形式提供 System.Data.SQLite.SQLiteCommand 所需的参数
        //
        // 返回结果:
        //     返回包含结果的 System.Data.SQLite.SQLiteDataReader
        public static SQLiteDataReader ExecuteReader(string connectionString, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            // Not wrapped in using, because the connection must stay open for as long as the
            // returned reader is read.
            SQLiteConnection conn = new SQLiteConnection(connectionString);
            try
            {
                PrepareCommand(cmd, conn, null, cmdText, commandParameters);
                // CloseConnection ties the connection to the reader, so disposing the reader
                // closes the connection. Every caller in HelpContent disposes the reader with
                // using.
                SQLiteDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch
            {
                // On failure no reader exists to close the connection, so it is closed here and
                // the exception is rethrown unchanged.
                conn.Close();
                throw;
            }
        }

        //
        // 摘要:
        //     使用现有的数据库连接执行 System.Data.SQLite.SQLiteCommand。
        //
        // 参数:
        //   connection:
        //     一个存在的数据库连接
        //
        //   cmdText:
        //     SQL语句
        //
        //   commandParameters:
        //     以数组形式提供System.Data.SQLite.SQLiteCommand所需的参数
        //
        // 返回结果:
        //     返回一个包含结果的System.Data.SQLite.SQLiteDataReader
        public static SQLiteDataReader ExecuteReader(SQLiteConnection connection, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            PrepareCommand(cmd, connection, null, cmdText, commandParameters);
            // Without CloseConnection, closing this reader leaves the caller's connection open.
            SQLiteDataReader rdr = cmd.ExecuteReader();
            cmd.Parameters.Clear();
            return rdr;
        }


        public static object ExecuteScalar(string cmdText, params SQLiteParameter[] commandParameters)
        {

            return ExecuteScalar(ConnectionString, cmdText, commandParameters);
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        public static object ExecuteScalar(string connectionString, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                PrepareCommand(cmd, connection, null, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }
        //
        // 摘要:
        //     使用现有的数据库连接执行一个命令并返回结果集中的第一行第一列。
        //
        // 参数:
        //   connection:
        //     使用的连接
        //
        //   cmdText:
        //     SQL语句
        //
        //   commandParameters:
        //     以数组形式提供System.Data.SQLite.SQLiteCommand所需的参数
        //
        // 返回结果:
        //     返回结果集中的第一行第一列
        public static object ExecuteScalar(SQLiteConnection connection, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            PrepareCommand(cmd, connection, null, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
        /// <summary>
        /// Like the connection overload, this leaves the transaction's connection open.
        /// </summary>
        public static object ExecuteScalar(SQLiteTransaction trans, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            PrepareCommand(cmd, trans.Connection, trans, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }


        /// <summary>
        /// 执行分页查询 (基于SQLite语法)
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="allFields">所查字段</param>
        /// <param name="tablesAndWhere">表名和查询条件</param>
        /// <param name="orderFields">排序字段</param>
        /// <param name="pageIndex">索引号,从1开始</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="recordCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns> 传入的列表(数组)信息=(allFields)，包含分页信息(recordCount，pageCount)</returns>
        public static List<T> ExecutePage<T>(string allFields, string tablesAndWhere
          , string orderFields, int pageIndex, int pageSize, out int recordCount, out int pageCount, ConvertToModelHandler<T> getModelHandler,
            params SQLiteParameter[] commandParameters)
        {
            // The whole page is read into a list before the using block closes the connection.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                return ExecutePage(conn, allFields, tablesAndWhere
                 , orderFields, pageIndex, pageSize, out recordCount, out pageCount, getModelHandler, commandParameters);
            }
        }
        /// <summary>
        ///  执行分页查询 (基于SQLite语法)
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="connection">连接对象</param>
        /// <param name="allFields">所查字段</param>
        /// <param name="tablesAndWhere">表名和查询条件</param>
        /// <param name="orderFields">排序字段</param>
        /// <param name="pageIndex">索引号,从1开始</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="recordCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns> 传入的列表(数组)信息=(allFields)，包含分页信息(recordCount，pageCount)</returns>
        public static List<T> ExecutePage<T>(SQLiteConnection connection, string allFields, string tablesAndWhere
           , string orderFields, int pageIndex, int pageSize, out int recordCount, out int pageCount,
             ConvertToModelHandler<T> getModelHandler, params SQLiteParameter[] commandParameters)
        {
            recordCount = 0;
            pageCount = 0;
            // A non-positive page size falls back to 10, which also keeps the divisions below away
            // from zero.
            if (pageSize <= 0)
            {
                pageSize = 10;
            }
            if (connection.State != ConnectionState.Open)
            { connection.Open(); }
            // allFields and tablesAndWhere are pasted into the SQL text, and only
            // commandParameters values are bound. The inner select is wrapped so that COUNT(*)
            // counts the rows it returns.
            string cmdTxt = string.Format("SELECT COUNT(*) FROM (SELECT {0} FROM {1}) AS T", allFields, tablesAndWhere);

            SQLiteCommand cmd = new SQLiteCommand(cmdTxt, connection);
            // Null entries are skipped here, unlike in PrepareCommand. The same command keeps
            // these parameters for the page query, so a name used in tablesAndWhere is bound in
            // both queries.
            if (commandParameters != null)
            {
                foreach (SQLiteParameter parm in commandParameters)
                {
                    if (parm != null)
                    {
                        cmd.Parameters.Add(parm);
                    }

                }
            }

            recordCount = int.Parse(cmd.ExecuteScalar().ToString());

            // The page count rounds up: 25 records at 10 per page give 2 with remainder 5, so 3
            // pages.
            if (recordCount % pageSize == 0)
            {
                pageCount = recordCount / pageSize;
            }
            else
            {
                pageCount = (recordCount / pageSize) + 1;
            }

            // pageIndex is clamped first to the last page, then to at least 1. With no records
            // pageCount is 0, so the index goes to 0 and then to 1, and the offset is 0. A request
            // for page 5 of 3 returns page 3.
            if (pageIndex > pageCount)
            {
                pageIndex = pageCount;
            }
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }

            // The offset skips earlier pages: page 3 at size 10 starts at record 20. orderFields
            // is inserted as written, so it must include its own ORDER BY keywords.
            int startRecordIndex = (pageIndex - 1) * pageSize;
            string resultCmdTxt = string.Format("SELECT {0} FROM {1} {2} LIMIT {3} OFFSET {4}", allFields, tablesAndWhere, orderFields, pageSize, startRecordIndex);
            cmd.CommandText = resultCmdTxt;
            List<T> resultList = new List<T>();
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    resultList.Add(getModelHandler(rdr));
                }
            }
            cmd.Parameters.Clear();

            return resultList;
        }

        /// <summary>
        /// Opens the connection only when it is not already open, sets the transaction only when
        /// one is given, and adds each element of a non-null parameter array.
        /// </summary>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, string cmdText, SQLiteParameter[] cmdParms)
        {

            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;
            if (cmdParms != null)
            {
                foreach (SQLiteParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

    }
}
