/*
 * Integration tests for the clearing and backup services against the configured databases and file
 * system. The video test seeds one employee's assessment table with three records and runs one
 * clear pass. It checks that only the old non-standard video was deleted and flagged. The log test
 * ages a file past 30 days in each log backup directory. The backup test generates a batch script
 * per database and checks its path, its GB2312 text and its mysqldump line.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using BIMS_DBA.BLL;
using BIMS_DBA.DAL;
using BIMS_DBA.Model;
using BIMS_RuntimeObject;
using BIMS_RuntimeService;
using Xunit;

namespace BIMS_ServerHostClient.Tests
{
    public class DataClearServiceTest
    {
        /// <summary>
        /// Creates an empty temp file to act as the video and records its path, time and standard
        /// flag for employee T9001 on the center database.
        /// </summary>
        static string AddRecord(DateTime recordTime, int isStandard)
        {
            string video = Path.GetTempFileName();
            PermissionBLL.InsertEmployeeAssess(new NDBRecord_HARFSObjectAssessment { RecordPath = video, RecordTime = recordTime, IsStandard = isStandard }, "T9001", ConnectionString.connectionString);
            return video;
        }

        [Fact]
        public void VideoClearDeletesOldNonStandardVideos()
        {
            string conn = ConnectionString.connectionString;
            // REPLACE lets the seed run again without a duplicate-key failure.
            PermissionBLL.RunSql("REPLACE INTO table_employee (WorkID, IfCheck) VALUES ('T9001', 0)", conn);
            // Dropped first because AddEmployeeAssessTable keeps an existing table and its old
            // rows.
            PermissionBLL.RunSql("DROP TABLE IF EXISTS table_check_T9001", conn);
            Assert.True(PermissionBLL.AddEmployeeAssessTable("T9001", conn));
            // One month past retention, so iStoreTimeRequire 3 gives a time four months ago.
            DateTime old = DateTime.Now.AddMonths(-ConfigManager.iStoreTimeRequire - 1);
            string oldVideo = AddRecord(old, 0);
            string recentVideo = AddRecord(DateTime.Now, 0);
            string standardVideo = AddRecord(old, 1);
            ManualResetEvent done = new ManualResetEvent(false);
            // The test waits on this event for up to five seconds before checking files.
            VideoRecordFilesClearObj.hEventDoClearOnce = (s, e) => done.Set();

            VideoRecordFilesClearObj.init();
            VideoRecordFilesClearObj.ExecuteClear();

            Assert.True(done.WaitOne(5000));
            Assert.False(File.Exists(oldVideo));
            Assert.True(File.Exists(recentVideo));
            Assert.True(File.Exists(standardVideo));
            DataTable deleted = OdbcHelper.ExecuteDataTable("SELECT RecordPath FROM table_check_T9001 WHERE FileHasDelete=1", conn);
            // The old non-standard record must be the single row flagged FileHasDelete=1.
            Assert.Equal(oldVideo, Assert.Single(deleted.Rows.Cast<DataRow>()).ItemArray[0]);
        }

        [Fact]
        public void LogClearDeletesFilesOlderThanThirtyDays()
        {
            // ExecuteClear runs once per directory, and each directory gets its own old and new
            // file.
            foreach (string dir in new[] { LogFilesClearObj.Server_FileTransferLogBackupPath, LogFilesClearObj.Server_MainProgramLogBackupPath })
            {
                Directory.CreateDirectory(dir);
                string oldLog = Path.Combine(dir, "old.log"), newLog = Path.Combine(dir, "new.log");
                File.WriteAllText(oldLog, "");
                File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-31));
                // newLog keeps the current time, so it must survive the clear.
                File.WriteAllText(newLog, "");

                LogFilesClearObj.ExecuteClear();

                Assert.False(File.Exists(oldLog));
                Assert.True(File.Exists(newLog));
            }
        }

        [Fact]
        public void BackupScriptDumpsEachDatabase()
        {
            // The path ends in a slash, so the expected dump command appends bin/mysqldump.exe
            // with no extra separator.
            string setupPath = PermissionBLL.GetMySQLSetupPath(ConnectionString.LocalConnectionString);
            Assert.NotEqual("", setupPath);
            foreach (string db in new[] { ConnectionString.DBName, ConnectionString.ServerDBName })
            {
                // The second argument is true only for the center database.
                string bat = MySQLDBAutoBackupService.CreateBatScriptFile(db, db == ConnectionString.ServerDBName);

                Assert.Equal(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "bp_" + db + ".bat", bat);
                // Read as GB2312, so the Chinese header matches only if the script is written in
                // that encoding.
                string text = File.ReadAllText(bat, Encoding.GetEncoding("GB2312"));
                Assert.Contains("开始备份MySQL数据库", text);
                Assert.Contains("set \"center_db=" + db + "\"", text);
                Assert.Contains("\"" + setupPath + "bin/mysqldump.exe\" -u" + ConfigManager.ServerSQLUser + " -p" + ConfigManager.ServerSQLPassword, text);
                Assert.Contains("set \"dir=" + MySQLDBAutoBackupService.DBBackupDir + "/" + db + "/\"", text);
                // Creating the script also creates the per-database directory under DBBackupDir.
                Assert.True(Directory.Exists(MySQLDBAutoBackupService.DBBackupDir + "/" + db));
            }
        }
    }
}
