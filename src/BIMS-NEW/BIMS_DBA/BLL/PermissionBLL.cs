using System.Data;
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
        public static DataTable SelectEmployeeBaseInfo(NDBQuery_HARFSObjectBaseInfo query, string connStr)
        {
            string sql = "SELECT * FROM " + ConnectionString.TABEmployeeDetails;
            if (query.IfCheck.Length > 0) sql += " WHERE IfCheck=" + OdbcHelper.Quote(query.IfCheck);
            return OdbcHelper.ExecuteDataTable(sql, connStr);
        }

        public static DataTable SelectEmployeeAssess(NDBQuery_HARFSObjectAssessment query, string workID, string connStr)
        {
            string sql = "SELECT * FROM " + ConnectionString.check_prefix + workID + " WHERE 1=1";
            if (query.bUseDateTime) sql += " AND RecordTime BETWEEN " + OdbcHelper.Quote(query.recordTime1) + " AND " + OdbcHelper.Quote(query.recordTime2);
            if (query.bUseStandardFlag) sql += " AND IsStandard=" + query.IsStandard;
            if (query.FileHasDelete >= 0) sql += " AND FileHasDelete=" + query.FileHasDelete;
            return OdbcHelper.ExecuteDataTable(sql, connStr);
        }

        public static bool TableIsExistByTableName(string tableName, string connStr)
        {
            DataTable dt = OdbcHelper.ExecuteDataTable("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=" + OdbcHelper.Quote(tableName), connStr);
            return dt.Rows.Count > 0 && System.Convert.ToInt32(dt.Rows[0][0]) > 0;
        }

        /// <summary>
        /// 创建员工的考核记录表
        /// </summary>
        public static bool AddEmployeeAssessTable(string workID, string connStr)
        {
            return RunSql("CREATE TABLE IF NOT EXISTS " + ConnectionString.check_prefix + workID +
                " (OnlyKey INT AUTO_INCREMENT PRIMARY KEY, RecordPath VARCHAR(255), RecordTime DATETIME, IsStandard INT NOT NULL DEFAULT 0, FileHasDelete INT NOT NULL DEFAULT 0)", connStr);
        }

        public static bool InsertEmployeeAssess(NDBRecord_HARFSObjectAssessment record, string workID, string connStr)
        {
            return RunSql(ConnectionString.InsertEmployeeAssessSql(record, workID, true), connStr);
        }

        public static bool RunSql(string sql, string connStr)
        {
            return OdbcHelper.ExecuteNonQuery(sql, connStr) >= 0;
        }

        /// <summary>
        /// 数据库服务器的安装目录(以路径分隔符结尾)，失败返回 ""
        /// </summary>
        public static string GetMySQLSetupPath(string connStr)
        {
            DataTable dt = OdbcHelper.ExecuteDataTable("SELECT @@basedir", connStr);
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString().TrimEnd('/', '\\') + "/";
        }
    }
}
