/*
 * Business-layer wrappers that build SQL for the employee, assessment, card-binding, failed-SQL,
 * card, station-monitor and display tables and pass it to OdbcHelper, together with a connection
 * string chosen by the caller. Optional filters are appended to a base statement as ?
 * placeholders, and their values are collected in a list in the same order, so the two must stay
 * in step. Reads return a DataTable or typed records mapped through ModelHandler. Writes go
 * through RunSql and report a bool. Because OdbcHelper logs and swallows database errors, a failed
 * read shows up here as an empty table and a failed write as false, not as an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BIMS_DBA.Helper;
using BIMS_DBA.DAL;
using BIMS_DBA.Model;

namespace BIMS_DBA.BLL
{
    /// <summary>
    /// 数据库业务操作(每个方法的最后一个参数为数据库连接字符串)
    /// 数据库异常已记录日志，并以 false 或空表返回
    /// </summary>
    public static class PermissionBLL
    {
        /// <summary>
        /// Returns the whole employee table, or only the rows with one IfCheck value when
        /// query.IfCheck is non-empty; an empty IfCheck means no filter.
        /// </summary>
        public static DataTable SelectEmployeeBaseInfo(NDBQuery_HARFSObjectBaseInfo query, string connStr)
        {
            string sql = "SELECT * FROM " + ConnectionString.TABEmployeeDetails;
            List<object> values = new List<object>();
            if (query.IfCheck.Length > 0) { sql += " WHERE IfCheck=?"; values.Add(query.IfCheck); }
            return OdbcHelper.ExecuteDataTable(sql, connStr, values.ToArray());
        }

        /// <summary>
        /// Reads the per-employee table whose name is the prefix plus workID, so workID 1001 reads
        /// table_check_1001. If that table does not exist, the query fails and an empty table comes
        /// back. WHERE 1=1 lets every optional filter begin with AND.
        /// </summary>
        public static DataTable SelectEmployeeAssess(NDBQuery_HARFSObjectAssessment query, string workID, string connStr)
        {
            string sql = "SELECT * FROM " + ConnectionString.check_prefix + workID + " WHERE 1=1";
            List<object> values = new List<object>();
            // BETWEEN includes both ends, and the two times are added in the order of the
            // placeholders. The filters are independent, and a negative FileHasDelete turns the
            // delete filter off entirely.
            if (query.bUseDateTime) { sql += " AND RecordTime BETWEEN ? AND ?"; values.Add(query.recordTime1); values.Add(query.recordTime2); }
            if (query.bUseStandardFlag) { sql += " AND IsStandard=?"; values.Add(query.IsStandard); }
            if (query.FileHasDelete >= 0) { sql += " AND FileHasDelete=?"; values.Add(query.FileHasDelete); }
            return OdbcHelper.ExecuteDataTable(sql, connStr, values.ToArray());
        }

        /// <summary>
        /// COUNT(*) always yields one row on success. The row check covers the empty table a failed
        /// query returns, which therefore reads as "does not exist".
        /// </summary>
        public static bool TableIsExistByTableName(string tableName, string connStr)
        {
            DataTable dt = OdbcHelper.ExecuteDataTable("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=?", connStr, tableName);
            return dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0][0]) > 0;
        }

        /// <summary>
        /// 创建员工的考核记录表
        /// </summary>
        public static bool AddEmployeeAssessTable(string workID, string connStr)
        {
            // IF NOT EXISTS leaves an existing table unchanged, whatever its columns. IsStandard
            // and FileHasDelete default to 0, so a row inserted without them counts as
            // non-standard and not deleted.
            return RunSql("CREATE TABLE IF NOT EXISTS " + ConnectionString.check_prefix + workID +
                " (OnlyKey INT AUTO_INCREMENT PRIMARY KEY, RecordPath VARCHAR(255), RecordTime DATETIME, IsStandard INT NOT NULL DEFAULT 0, FileHasDelete INT NOT NULL DEFAULT 0)", connStr);
        }

        public static bool InsertEmployeeAssess(NDBRecord_HARFSObjectAssessment record, string workID, string connStr)
        {
            // The values are already quoted into the text, so no ? parameters are passed to
            // RunSql.
            return RunSql(ConnectionString.InsertEmployeeAssessSql(record, workID, true), connStr);
        }

        /// <summary>
        /// Any non-negative affected-row count is success, so a statement that matches zero rows
        /// still returns true. Only the -1 that OdbcHelper returns after an exception gives false.
        /// </summary>
        public static bool RunSql(string sql, string connStr, params object[] values)
        {
            return OdbcHelper.ExecuteNonQuery(sql, connStr, values) >= 0;
        }

        /// <summary>
        /// 数据库服务器的安装目录(以路径分隔符结尾)，失败返回 ""
        /// </summary>
        public static string GetMySQLSetupPath(string connStr)
        {
            DataTable dt = OdbcHelper.ExecuteDataTable("SELECT @@basedir", connStr);
            // Trailing slashes and backslashes are trimmed and one forward slash is appended, so
            // D:\db\ becomes D:\db/. Callers can then append bin/mysqldump.exe directly.
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString().TrimEnd('/', '\\') + "/";
        }

        /// <summary>
        /// Loads the entire standard table and maps its rows through ModelHandler, which is
        /// disposed once the fill is done.
        /// </summary>
        public static List<NDBRecord_STD_HARFS> SelectHarfsStandard(NDBQuery_STD_HARFS query, string connStr)
        {
            using (ModelHandler<NDBRecord_STD_HARFS> mh = new ModelHandler<NDBRecord_STD_HARFS>())
                return mh.FillModel(OdbcHelper.ExecuteDataTable("SELECT * FROM " + ConnectionString.TABEmployeeStandard, connStr));
        }

        /// <summary>
        /// 卡号与工号的绑定(列 CodeID、WorkID)，条件为 "" 时不限
        /// </summary>
        public static DataTable SelectIDBinding(string codeID, string workID, string connStr)
        {
            string sql = "SELECT CodeID, WorkID FROM " + ConnectionString.TABIDBinding + " WHERE 1=1";
            List<object> values = new List<object>();
            // Each filter is dropped when its argument is empty, so two empty strings return every
            // binding. A null argument would throw on Length.
            if (codeID.Length > 0) { sql += " AND CodeID=?"; values.Add(codeID); }
            if (workID.Length > 0) { sql += " AND WorkID=?"; values.Add(workID); }
            return OdbcHelper.ExecuteDataTable(sql, connStr, values.ToArray());
        }

        /// <summary>
        /// 各表的最后修改时间(列 TabName、ModifyTime)
        /// </summary>
        public static DataTable SelectModifyTime(string connStr)
        {
            return OdbcHelper.ExecuteDataTable("SELECT TabName, ModifyTime FROM table_modifytime", connStr);
        }

        /// <summary>
        /// Returns the failed statements queued for one host address. The typed records are copied
        /// into a list of the base record type.
        /// </summary>
        public static List<NDBRecord_Model> SelectFailedSql(NDBQuery_FAILEDSQL query, string connStr)
        {
            using (ModelHandler<NDBRecord_FAILEDSQL> mh = new ModelHandler<NDBRecord_FAILEDSQL>())
                return new List<NDBRecord_Model>(mh.FillModel(OdbcHelper.ExecuteDataTable("SELECT * FROM table_failed_sql WHERE Sql_IP=?", connStr, query.Sql_IP)));
        }

        public static bool DelFailedSql(int onlyKey, string connStr)
        {
            // Deleting a key that no longer exists still returns true, because zero affected rows
            // is not negative.
            return RunSql("DELETE FROM table_failed_sql WHERE OnlyKey=?", connStr, onlyKey);
        }

        /// <summary>
        /// 记录一卡通的发卡站点
        /// </summary>
        public static bool UpdateEmployeeCardInfo(NDBRecord_CARD record, string connStr)
        {
            // Inserts the card, or, when CardID collides with a unique key, rewrites only
            // StationIP. Other columns such as CardImage are left untouched.
            return RunSql("INSERT INTO table_card (CardID, StationIP) VALUES (?, ?) ON DUPLICATE KEY UPDATE StationIP=VALUES(StationIP)", connStr, record.CardID, record.StationIP);
        }

        public static bool UploadImage(string cardID, byte[] imageData, string connStr)
        {
            // Only updates an existing row, so UpdateEmployeeCardInfo must run first for a new
            // card. Otherwise nothing changes and the method still returns true.
            return OdbcHelper.ExecuteNonQuery("UPDATE table_card SET CardImage=? WHERE CardID=?", connStr, imageData, cardID) >= 0;
        }

        /// <summary>
        /// 更新站点软件的运行状态(每个站点一行)
        /// </summary>
        public static bool InsertServerMonitorData_StationSoft(NDBRecord_ServerMonitor_Station record, string connStr)
        {
            // REPLACE deletes any row with the same key before inserting, so each key holds one
            // row and columns not listed are reset to their defaults. The two strings are quoted
            // through Quote; the two statuses are formatted in unquoted.
            return RunSql(String.Format("REPLACE INTO table_servermonitor_station (StationIP, ServerHostClientStatus, FTServerHostClientStatus, Descb) VALUES ({0}, {1}, {2}, {3})",
                OdbcHelper.Quote(record.StationIP), record.ServerHostClientStatus, record.FTServerHostClientStatus, OdbcHelper.Quote(record.Descb)), connStr);
        }

        /// <summary>
        /// 执行人脸信息查询语句，返回第一行，无结果返回 null
        /// </summary>
        public static NDBRecord_Model RunSql_dt(string sql, string connStr)
        {
            // Runs the caller's SQL without parameters, maps the rows as face-info records and
            // keeps only the first.
            using (ModelHandler<NDBRecord_EmployeeFaceInfo> mh = new ModelHandler<NDBRecord_EmployeeFaceInfo>())
                return mh.FillModel(OdbcHelper.ExecuteDataTable(sql, connStr)).FirstOrDefault();
        }

        public static DataTable SelectSTDVideoFileBackup(NDBQuery_STDVideoFileBackup query, string connStr)
        {
            // UpdateSDTVideoBackupPathSql sets Flag to 1 once a backup path is stored, so the flag
            // separates backed-up rows from the others.
            return OdbcHelper.ExecuteDataTable("SELECT * FROM table_stdvideo_backup WHERE Flag=?", connStr, query.Flag);
        }

        /// <summary>
        /// 电子工号牌的显示内容，无结果返回 null
        /// </summary>
        public static NDBRecord_Model SelectWorkNumberCardInfo(string connStr)
        {
            // Reads the whole display table but returns only its first mapped row.
            using (ModelHandler<NDBRecord_WorkNumberCard> mh = new ModelHandler<NDBRecord_WorkNumberCard>())
                return mh.FillModel(OdbcHelper.ExecuteDataTable("SELECT * FROM table_worknumbercard", connStr)).FirstOrDefault();
        }
    }
}
