/*
 * Collects the two connection strings, the fixed table names and builders for SQL text that
 * carries literal values instead of placeholders. The connection strings are computed once from
 * ConfigManager settings when the class is first used. Both use the server user and password, and
 * they differ in host and database name. Assessment tables are addressed by joining check_prefix
 * and a work ID. The builders quote strings and times through OdbcHelper.Quote, so their output is
 * self-contained text; that text is also the form kept in the failed-record file.
 */
using System;
using System.Collections.Generic;
using BIMS_DBA.Model;
using BIMS_RuntimeObject;

namespace BIMS_DBA.DAL
{
    /// <summary>
    /// 数据库连接字符串、表名及SQL语句
    /// </summary>
    public static class ConnectionString
    {
        /// <summary>
        /// 本地数据库名、中心数据库名
        /// </summary>
        public const string DBName = "bims_harfs";
        /// <summary>
        /// These names are what a failed upload records as its database, ServerDBName for the
        /// center and DBName for the local one.
        /// </summary>
        public const string ServerDBName = "bims_harfs_center";

        /// <summary>
        /// 中心数据库连接字符串
        /// </summary>
        public static string connectionString = GenerateConnectStr(ConfigManager.ServerSQLIP, ServerDBName, ConfigManager.ServerSQLUser, ConfigManager.ServerSQLPassword);
        /// <summary>
        /// 本地数据库连接字符串
        /// </summary>
        public static string LocalConnectionString = GenerateConnectStr(ConfigManager.SQLIP, DBName, ConfigManager.ServerSQLUser, ConfigManager.ServerSQLPassword);

        /// <summary>
        /// 员工考核记录表的表名前缀(表名 = 前缀 + 工号)
        /// </summary>
        public const string check_prefix = "table_check_";
        /// <summary>
        /// 员工、考评标准、卡号绑定、人脸信息表名(即修改时间表中的 TabName)
        /// </summary>
        public const string TABEmployeeDetails = "table_employee";
        public const string TABEmployeeStandard = "table_employee_standard";
        public const string TABIDBinding = "table_idbinding";
        public const string TABEmployeeFaceInfo = "table_employee_faceinfo";

        public static string GenerateConnectStr(string ip, string db, string user, string pwd)
        {
            // The doubled braces in the format string produce the literal braces ODBC needs around
            // the driver name.
            return String.Format("Driver={{MariaDB Unicode}};Server={0};Database={1};Uid={2};Pwd={3};", ip, db, user, pwd);
        }

        /// <summary>
        /// 插入考核记录的SQL语句；withTable 为 false 时只返回 "INSERT INTO 表名" 之后的部分
        /// </summary>
        public static string InsertEmployeeAssessSql(NDBRecord_HARFSObjectAssessment record, string workID, bool withTable)
        {
            // Strings and the time are quoted, while IsStandard and FileHasDelete go in unquoted.
            // The time keeps whole seconds only.
            string values = String.Format("(RecordPath, RecordTime, IsStandard, FileHasDelete) VALUES ({0}, {1}, {2}, {3})",
                OdbcHelper.Quote(record.RecordPath), OdbcHelper.Quote(record.RecordTime), record.IsStandard, record.FileHasDelete);
            // With withTable false, the text starts at the column list, which is the part a queued
            // insert stores apart from its table name. A RecordPath of D:\v.avi appears as
            // 'D:\\v.avi'.
            return withTable ? "INSERT INTO " + check_prefix + workID + " " + values : values;
        }

        /// <summary>
        /// 将考核记录标记为录像文件已删除(keys 依次对应语句中的 ? 参数)，无记录时返回 ""
        /// </summary>
        public static string UpdateFileDeleteFlagSql(string workID, List<int> keys)
        {
            // An empty list would give IN (), which is not valid SQL, so an empty string signals
            // there is nothing to run.
            if (keys.Count == 0) return "";
            // One ? per key, so three keys give IN (?,?,?). The keys must be passed as parameters
            // in the same order.
            return "UPDATE " + check_prefix + workID + " SET FileHasDelete=1 WHERE OnlyKey IN (" + String.Join(",", keys.ConvertAll(key => "?")) + ")";
        }

        /// <summary>
        /// 记录标准考核录像的备份路径
        /// </summary>
        public static string UpdateSDTVideoBackupPathSql(string cCode, string path)
        {
            return "UPDATE table_stdvideo_backup SET BackupPath=" + OdbcHelper.Quote(path) + ", Flag=1 WHERE cCode=" + OdbcHelper.Quote(cCode) + ";";
        }

        /// <summary>
        /// 删除标准考核录像的备份记录
        /// </summary>
        public static string DeleteSDTVideoBackupSql(int onlyKey)
        {
            // onlyKey is an int, so it is concatenated without quotes.
            return "DELETE FROM table_stdvideo_backup WHERE OnlyKey=" + onlyKey + ";";
        }
    }
}
