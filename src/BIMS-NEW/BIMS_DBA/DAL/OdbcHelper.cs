/*
 * A thin ODBC layer that opens a connection per call, binds values by position to ? placeholders,
 * and turns any exception into a traced error plus a sentinel result. Callers therefore never see
 * database exceptions. The Quote overloads build literal SQL constants for statements kept or
 * built as plain text.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;

namespace BIMS_DBA.DAL
{
    /// <summary>
    /// ODBC 数据库访问帮助类
    /// 数据库异常在此记录日志，并以 -1 或空表返回
    /// </summary>
    public static class OdbcHelper
    {
        /// <summary>
        /// 执行SQL语句(values 依次对应语句中的 ? 参数)，返回受影响的行数，失败返回 -1
        /// </summary>
        public static int ExecuteNonQuery(string sql, string connStr, params object[] values)
        {
            try
            {
                using (OdbcConnection conn = new OdbcConnection(connStr))
                using (OdbcCommand cmd = new OdbcCommand(sql, conn))
                {
                    // ODBC binds by position, not by name, so the order of values must match the
                    // order of the ? marks in sql.
                    foreach (object value in values)
                        cmd.Parameters.AddWithValue("?", value);
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Only the SQL text and the exception are traced, not the parameter values.
                Trace.TraceError("执行SQL语句失败：{0}\n{1}", sql, ex);
                return -1;
            }
        }

        /// <summary>
        /// 执行查询语句(values 依次对应语句中的 ? 参数)，失败返回空表
        /// </summary>
        public static DataTable ExecuteDataTable(string sql, string connStr, params object[] values)
        {
            try
            {
                DataTable dt = new DataTable();
                // The adapter opens and closes its own connection inside Fill.
                using (OdbcDataAdapter da = new OdbcDataAdapter(sql, connStr))
                {
                    foreach (object value in values)
                        da.SelectCommand.Parameters.AddWithValue("?", value);
                    da.Fill(dt);
                }
                return dt;
            }
            catch (Exception ex)
            {
                Trace.TraceError("执行查询语句失败：{0}\n{1}", sql, ex);
                // A new empty table, not the partly filled one, so a failed query yields no rows
                // and no columns.
                return new DataTable();
            }
        }

        /// <summary>
        /// 字符串转为SQL字符串常量
        /// </summary>
        public static string Quote(string value)
        {
            // Backslashes are doubled before quotes because the server treats a backslash as an
            // escape inside literals, so a'b\c becomes 'a''b\\c'. A null value throws.
            return "'" + value.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// 时间转为SQL时间常量
        /// </summary>
        public static string Quote(DateTime value)
        {
            // The invariant culture keeps the separators fixed on any locale. Fractions of a
            // second are dropped.
            return "'" + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
