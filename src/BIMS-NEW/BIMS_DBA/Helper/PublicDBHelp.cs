/*
 * Queues a failed insert for later replay: the target server address, database and table plus the
 * insert's parameter text are stored as a failed-SQL record, together with the central server's
 * user and password taken from configuration.
 */
using BIMS_RuntimeObject;
using BIMS_RuntimeObject.XMLConfig;

namespace BIMS_DBA.Helper
{
    public static class PublicDBHelp
    {
        /// <summary>
        /// 保存插入失败的SQL语句(INSERT INTO table param_insert)，由数据上传线程重新执行
        /// </summary>
        public static void saveResult2DT_Insert_Failed(string ip, string db, string table, string param_insert, string descb)
        {
            SQLFailedRecord.AddInsertRecord(new SQLFailedRecord.InsertRecord
            {
                ip_sql = ip,
                name_db = db,
                user_sql = ConfigManager.ServerSQLUser,
                pwd_sql = ConfigManager.ServerSQLPassword,
                name_tab = table,
                param_insert = param_insert
            });
        }
    }
}
