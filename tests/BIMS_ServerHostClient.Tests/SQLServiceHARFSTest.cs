/*
 * Integration tests for the upload service and its background threads, run against the local and
 * center databases named by ConnectionString. SQLServiceHARFSTest checks loading local tables into
 * in-memory dictionaries and assessment uploads that either create the employee table or fall back
 * to the failed-record file. It also checks card uploads. HARFSThreadFixture seeds failed SQL both
 * in the XML file and in table_failed_sql, then starts the threads once for the whole
 * SQLServiceHARFSThreadTest class and stops them afterwards. Those tests poll until the threads
 * have replayed or kept each item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using BIMS_DBA.BLL;
using BIMS_DBA.DAL;
using BIMS_DBA.Helper;
using BIMS_DBA.Model;
using BIMS_HLFaceSDK;
using BIMS_RuntimeObject;
using BIMS_RuntimeObject.XMLConfig;
using BIMS_RuntimeService;
using Xunit;

namespace BIMS_ServerHostClient.Tests
{
    public class SQLServiceHARFSTest
    {
        static readonly string local = ConnectionString.LocalConnectionString, center = ConnectionString.connectionString;

        /// <summary>
        /// Returns the first cell of the first row, or null when the query fails or finds nothing.
        /// COUNT(*) comes back as a long, which is why the comparisons below use 1L.
        /// </summary>
        internal static object Scalar(string sql, string conn)
        {
            DataTable dt = OdbcHelper.ExecuteDataTable(sql, conn);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        [Fact]
        public void LoadDataFromLocalFillsDictionaries()
        {
            // H2 is written with IfCheck 0, and the asserts expect only H1, with IfCheck 1, to be
            // loaded.
            PermissionBLL.RunSql("REPLACE INTO table_employee VALUES ('H1', 1), ('H2', 0)", local);
            PermissionBLL.RunSql("REPLACE INTO table_employee_standard VALUES ('H1')", local);
            PermissionBLL.RunSql("REPLACE INTO table_idbinding VALUES ('C1', 'H1')", local);
            OdbcHelper.ExecuteNonQuery("REPLACE INTO table_employee_faceinfo VALUES ('H1', ?)", local, new byte[] { 1, 2, 3 });

            SQLServiceHARFS.load_data_from_local();

            Assert.True(SQLServiceHARFS.Dic_EMPLOYEE.ContainsKey("H1"));
            Assert.False(SQLServiceHARFS.Dic_EMPLOYEE.ContainsKey("H2"));
            Assert.True(SQLServiceHARFS.Dic_STD_HARFS.ContainsKey("H1"));
            Assert.Equal("H1", SQLServiceHARFS.Dic_CardID_WorkID["C1"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, FaceFeatureTemplate.Dic_FaceTemplate["H1"]);
        }

        [Fact]
        public void UploadAssessMakesTableOrKeepsFailedRecord()
        {
            // The backslash and non-ASCII characters check that quoting and the Unicode driver
            // return the path unchanged.
            NDBRecord_HARFSObjectAssessment record = new NDBRecord_HARFSObjectAssessment { RecordPath = @"D:\录像\H3.avi", RecordTime = DateTime.Now };
            // Dropping table_check_H3 forces both uploads to create the table before inserting.
            foreach (string conn in new[] { center, local })
                PermissionBLL.RunSql("DROP TABLE IF EXISTS table_check_H3", conn);

            Assert.True(SQLServiceHARFS.upload_record_assess_to_center("H3", record));
            Assert.True(SQLServiceHARFS.upload_record_assess_to_local("H3", record));
            foreach (string conn in new[] { center, local })
                Assert.Equal(record.RecordPath, Scalar("SELECT RecordPath FROM table_check_H3", conn));

            foreach (string conn in new[] { center, local })
            {
                PermissionBLL.RunSql("DROP TABLE IF EXISTS table_check_H4", conn);
                // A table with only OnlyKey exists, so creation is skipped and the insert fails on
                // both databases.
                PermissionBLL.RunSql("CREATE TABLE table_check_H4 (OnlyKey INT)", conn);
            }
            // Deleting the file first leaves only the two records this part produces.
            File.Delete(SQLFailedRecord.FilePath);
            Assert.False(SQLServiceHARFS.upload_record_assess_to_center("H4", record));
            Assert.False(SQLServiceHARFS.upload_record_assess_to_local("H4", record));
            List<SQLFailedRecord.InsertRecord> inserts = new List<SQLFailedRecord.InsertRecord>();
            SQLFailedRecord.SeekAllRecord(inserts, new List<SQLFailedRecord.ModifyRecord>(), null);
            File.Delete(SQLFailedRecord.FilePath);
            // The center failure is queued before the local one, each under its own database name.
            Assert.Equal(new[] { ConnectionString.ServerDBName, ConnectionString.DBName }, inserts.Select(kept => kept.name_db));
            Assert.All(inserts, kept => Assert.Equal("table_check_H4", kept.name_tab));
            // The queued text excludes INSERT INTO and the table name, which is kept in name_tab
            // instead.
            Assert.All(inserts, kept => Assert.Equal(ConnectionString.InsertEmployeeAssessSql(record, "H4", false), kept.param_insert));
        }

        [Fact]
        public void UploadNewCardStoresStationAndImage()
        {
            // Removing K1 first means the upload must create the card row before it stores the
            // image.
            PermissionBLL.RunSql("DELETE FROM table_card WHERE CardID='K1'", center);

            SQLServiceHARFS.upload_newCardDetail_to_center("K1", new byte[] { 9, 8, 7 });

            // The stored station is this machine's SQLIP from ConfigManager.
            Assert.Equal(ConfigManager.SQLIP, Scalar("SELECT StationIP FROM table_card WHERE CardID='K1'", center));
            Assert.Equal(new byte[] { 9, 8, 7 }, Scalar("SELECT CardImage FROM table_card WHERE CardID='K1'", center));
        }
    }

    /// <summary>
    /// 准备上传线程要重新执行的SQL，然后如程序一样启动两个后台线程
    /// </summary>
    public class HARFSThreadFixture : IDisposable
    {
        public HARFSThreadFixture()
        {
            string local = ConnectionString.LocalConnectionString, center = ConnectionString.connectionString;
            // Clears leftovers from earlier runs so later checks see only rows the threads wrote.
            PermissionBLL.RunSql("DELETE FROM table_idbinding WHERE CodeID LIKE 'U%'", center);
            PermissionBLL.RunSql("DELETE FROM table_idbinding WHERE CodeID LIKE 'U%'", local);
            PermissionBLL.RunSql("DELETE FROM table_employee_faceinfo WHERE WorkID='U3'", local);
            // Emptying these tables makes the row count and the single-row lookups in the tests
            // exact.
            PermissionBLL.RunSql("DELETE FROM table_failed_sql", center);
            PermissionBLL.RunSql("DELETE FROM table_servermonitor_station", center);
            // U3's face data exists only on the center, and the asserts expect the queued U3 entry
            // to bring it to local.
            OdbcHelper.ExecuteNonQuery("REPLACE INTO table_employee_faceinfo VALUES ('U3', ?)", center, new byte[] { 4, 5 });
            File.Delete(SQLFailedRecord.FilePath);
            // Two failed center inserts go into the XML file. The first is valid and must be
            // replayed; the second names a missing column, keeps failing and must stay queued.
            PublicDBHelp.saveResult2DT_Insert_Failed(ConfigManager.ServerSQLIP, ConnectionString.ServerDBName, "table_idbinding", "(CodeID, WorkID) VALUES ('U1', 'H1')", "");
            PublicDBHelp.saveResult2DT_Insert_Failed(ConfigManager.ServerSQLIP, ConnectionString.ServerDBName, "table_idbinding", "(CodeID, NoSuchColumn) VALUES ('U5', 'H1')", "");
            // Rows carrying this station's SQLIP are expected to be replayed, while the otherhost
            // row must be left alone.
            string target = String.Format("'{0}', '{1}', '{2}', '{3}'", ConfigManager.SQLIP, ConnectionString.DBName, ConfigManager.ServerSQLUser, ConfigManager.ServerSQLPassword);
            // Double quotes delimit the SQL text, so its inner single quotes need no escaping.
            PermissionBLL.RunSql("INSERT INTO table_failed_sql (Sql_IP, Sql_DBName, Sql_DBUser, Sql_DBPassword, Sql_StrDetail) VALUES (" +
                target + ", \"INSERT INTO table_idbinding VALUES ('U2', 'H1')\"), (" +
                target + ", \"1>>SELECT * FROM table_employee_faceinfo WHERE WorkID='U3'\"), " +
                "('otherhost', 'bims_harfs', 'bims', 'bims', \"INSERT INTO table_idbinding VALUES ('U4', 'H1')\")", center);

            // The threads start only after all seeding, so their first pass sees every item.
            SQLServiceHARFS.thread_upload_start();
        }

        public void Dispose()
        {
            SQLServiceHARFS.thread_upload_stop();
        }
    }

    public class SQLServiceHARFSThreadTest : IClassFixture<HARFSThreadFixture>
    {
        static readonly string local = ConnectionString.LocalConnectionString, center = ConnectionString.connectionString;

        static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 60 times at half-second intervals, about 30 seconds, then evaluates once
            // more so the result reflects the final state.
            for (int i = 0; i < 60 && !condition(); i++) Thread.Sleep(500);
            return condition();
        }

        [Fact]
        public void UploadThreadReplaysFailedSql()
        {
            // Only the otherhost row should remain after both rows for this station are replayed
            // and deleted.
            Assert.True(WaitFor(() => SQLServiceHARFSTest.Scalar("SELECT COUNT(*) FROM table_failed_sql", center).Equals(1L)));
            Assert.Equal("H1", SQLServiceHARFSTest.Scalar("SELECT WorkID FROM table_idbinding WHERE CodeID='U1'", center));
            List<SQLFailedRecord.InsertRecord> inserts = new List<SQLFailedRecord.InsertRecord>();
            SQLFailedRecord.SeekAllRecord(inserts, new List<SQLFailedRecord.ModifyRecord>(), null);
            // The bad-column insert must be the only record left in the XML file.
            Assert.Equal("(CodeID, NoSuchColumn) VALUES ('U5', 'H1')", Assert.Single(inserts).param_insert);
            Assert.Equal("H1", SQLServiceHARFSTest.Scalar("SELECT WorkID FROM table_idbinding WHERE CodeID='U2'", local));
            Assert.Equal(new byte[] { 4, 5 }, SQLServiceHARFSTest.Scalar("SELECT FaceFeature FROM table_employee_faceinfo WHERE WorkID='U3'", local));
            Assert.Equal("otherhost", SQLServiceHARFSTest.Scalar("SELECT Sql_IP FROM table_failed_sql", center));
        }

        [Fact]
        public void DataUpdateThreadReloadsOnNewerModifyTime()
        {
            ManualResetEvent updated = new ManualResetEvent(false);
            EventHandler handler = (s, e) => updated.Set();
            SQLServiceHARFS.hEventUpdateData += handler;
            PermissionBLL.RunSql("REPLACE INTO table_employee VALUES ('H5', 1)", local);
            // A ModifyTime one second past now is newer than any earlier reading of that row,
            // which is the condition for the expected reload.
            PermissionBLL.RunSql("UPDATE table_modifytime SET ModifyTime=DATE_ADD(NOW(), INTERVAL 1 SECOND) WHERE TabName='table_employee'", local);

            // The reload may wait for the thread's next poll, so up to 30 seconds are allowed.
            Assert.True(updated.WaitOne(30 * 1000));
            SQLServiceHARFS.hEventUpdateData -= handler;
            Assert.True(SQLServiceHARFS.Dic_EMPLOYEE.ContainsKey("H5"));
            // The same thread is expected to write this station's row into the center monitor
            // table.
            Assert.True(WaitFor(() => ConfigManager.SQLIP.Equals(SQLServiceHARFSTest.Scalar("SELECT StationIP FROM table_servermonitor_station", center))));
        }
    }
}
