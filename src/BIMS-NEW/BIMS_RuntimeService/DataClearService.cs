/*
 * Runs timer-driven maintenance jobs as static classes: deleting recorded video files past a
 * configured age in months and flagging their database rows, deleting backup log files older than
 * 30 days, and dumping two MySQL databases through generated batch scripts. Each class builds its
 * System.Timers.Timer lazily in init, so Start must run before Stop, and AutoReset makes every job
 * repeat on thread-pool threads. The video and log jobs serialize through
 * ConfigManager.globalThreadSemaphore. DataClearService starts and stops only the video and log
 * jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Data;
using System.Threading.Tasks;

using BIMS_DBA.Model;
using BIMS_DBA.Helper;
using BIMS_DBA.BLL;
using BIMS_DBA.DAL;

using BIMS_RuntimeObject;
using Timer = System.Timers.Timer;


namespace BIMS_RuntimeService
{

    /// <summary>
    /// 数据清理服务控制句柄
    /// </summary>
    public class DataClearService
    {

        /// <summary>
        /// 启动数据清理服务
        /// </summary>
        public static void StartService()
        {
            // Timer.Start does not fire at once, so the first clearing pass happens only after one
            // full interval.
            VideoRecordFilesClearObj.Start();
            LogFilesClearObj.Start();
        }

        /// <summary>
        /// 停止数据清理服务
        /// </summary>
        public static void StopService()
        {
            // Stopping only halts future ticks; a pass already inside ExecuteClear runs to
            // completion.
            VideoRecordFilesClearObj.Stop();
            LogFilesClearObj.Stop();
        }
    }


    /// <summary>
    /// 录像文件自动清理服务
    /// </summary>
    public class VideoRecordFilesClearObj
    {
        /// <summary>
        /// 系统的清理定时器
        /// </summary>
        public static Timer _taskTimer = null;

        /// <summary>
        /// 清理服务类的事件句柄
        /// </summary>
        public static EventHandler hEventDoClearOnce = null;
        public static EventHandler hEventServiceStart = null;
        public static EventHandler hEventServiceStop = null;


        /// <summary>
        /// Shared query filter, rebuilt by updateRecordQueryConfig at the start of every pass so
        /// values from an earlier run never carry over.
        /// </summary>
        static NDBQuery_HARFSObjectAssessment mRecordQueryConfig = null;

        /// <summary>
        /// The date window runs from the start of 2000 to a month-aligned cut-off: with
        /// iStoreTimeRequire = 3, date_t is three months back and recordTime2 is truncated to
        /// midnight on the first day of that month.
        /// </summary>
        static void updateRecordQueryConfig()
        {
            mRecordQueryConfig.Reset();
            mRecordQueryConfig.recordTime1 = new DateTime(2000, 1, 1, 0, 0, 0);
            DateTime date_t = DateTime.Now.AddMonths(- ConfigManager.iStoreTimeRequire);
            mRecordQueryConfig.recordTime2 = new DateTime(date_t.Year, date_t.Month, 1, 0, 0, 0);
            // The flag fields are set to 0 and their use switches turned on, so the query filters
            // on them as well as on the date range.
            mRecordQueryConfig.bUseDateTime = true;
            mRecordQueryConfig.IsStandard = 0;
            mRecordQueryConfig.bUseStandardFlag = true;
            mRecordQueryConfig.FileHasDelete = 0;
        }

        /// <summary>
        /// Idempotent: the timer and query object are created only when null, so repeated Start
        /// calls reuse them.
        /// </summary>
        public static void init()
        {
            if (null == _taskTimer)
            {
                _taskTimer = new Timer();
                // The configured value is in hours, so 24 gives 24*60*60*1000 = 86,400,000 ms.
                _taskTimer.Interval = ConfigManager.iPlanClearInterval * 60 * 60 * 1000;
                _taskTimer.Elapsed += (sender, e) =>
                {
                    // Elapsed runs on a thread-pool thread, so a slow pass can overlap the next
                    // tick; the semaphore in ExecuteClear makes the later pass wait.
                    ExecuteClear(); 
                };
                _taskTimer.AutoReset = true;// false = timer will raise the Elapsed event only once, true = Elapsed will be raised repeatedly. 
            }
            if (null == mRecordQueryConfig) mRecordQueryConfig = new NDBQuery_HARFSObjectAssessment();
        }

        public static void Start()
        {
            init();
            _taskTimer.Start();
        }

        public static void Stop()
        {
            // Requires a prior Start or init, since _taskTimer is created there.
            _taskTimer.Stop();
        }


        /// <summary>
        /// For every employee, fetches assessment records matching the filter, deletes each
        /// record's file, collects each handled OnlyKey, then issues one update for those keys.
        /// </summary>
        public static void ExecuteClear()
        {
            // The finally below releases this even when a query throws, so other holders of the
            // semaphore are not blocked for good.
            ConfigManager.globalThreadSemaphore.WaitOne();
            try
            {
                updateRecordQueryConfig();

                DataTable dtEmployee = PermissionBLL.SelectEmployeeBaseInfo(
                    new NDBQuery_HARFSObjectBaseInfo(),
                    ConnectionString.connectionString);
                if (dtEmployee.Rows.Count > 0)
                {
                    ModelHandler<NDBRecord_EmployeeDetails> mhEmployee = new ModelHandler<NDBRecord_EmployeeDetails>();
                    List<NDBRecord_EmployeeDetails> temp_list = mhEmployee.FillModel(dtEmployee);
                    // Rows are already copied into the model list, so the table and handler are
                    // released before the long per-employee loop.
                    dtEmployee.Clear();
                    mhEmployee.Dispose();

                    temp_list.ForEach(item => { 
                        //清除本入职员的录像文件
                        try
                        {
                            DataTable dtTemp = PermissionBLL.SelectEmployeeAssess(mRecordQueryConfig, item.WorkID, ConnectionString.connectionString);
                            if (null != dtTemp && dtTemp.Rows.Count > 0)
                            { 
                                ModelHandler<NDBRecord_HARFSObjectAssessment> mhAssess = new ModelHandler<NDBRecord_HARFSObjectAssessment>();
                                List<NDBRecord_HARFSObjectAssessment> temp_list2 = mhAssess.FillModel(dtTemp);
                                dtTemp.Clear();
                                mhAssess.Dispose();

                                List<int> Keys = new List<int>();
                                temp_list2.ForEach(item1 =>
                                {
                                    try
                                    {
                                        if (File.Exists(item1.RecordPath))
                                            File.Delete(item1.RecordPath);
                                        // Reached both after a successful delete and when the file
                                        // was already gone; a key is left out only if File.Delete
                                        // throws.
                                        Keys.Add(item1.OnlyKey);                                  
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.TraceError(ex.ToString());
                                    }
                                });
                                temp_list2.Clear();

                                // A zero-length SQL string is skipped; the keys are also passed to
                                // RunSql as parameter values.
                                string file_sql = ConnectionString.UpdateFileDeleteFlagSql(item.WorkID, Keys);
                                if (file_sql.Length > 0)
                                    PermissionBLL.RunSql(file_sql, ConnectionString.connectionString, Keys.Cast<object>().ToArray());
                            } 
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(ex.ToString());
                        }  
                    });
                    temp_list.Clear();
                }

                if (null != hEventDoClearOnce)
                {
                    // BeginInvoke raises the event asynchronously with null sender and args, so
                    // subscribers do not run inside the semaphore.
                    hEventDoClearOnce.BeginInvoke(null, null, null, null);                
                }
                Trace.TraceInformation("执行一次录像文件清理完毕(执行时间:" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + ")");
            }
            finally
            {
                ConfigManager.globalThreadSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// 程序的日志文件清理服务
    /// 定期清理30天以前的日志文件
    /// </summary>
    public class LogFilesClearObj
    {
        //日志文件路径
        public static readonly string rootPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Both backup folders sit under the application base directory and are fixed when the type
        /// initializes.
        /// </summary>
        public static readonly string Server_FileTransferLogBackupPath = rootPath + "\\BackupLogs_FTSServer";
        public static readonly string Server_MainProgramLogBackupPath = rootPath + "\\BackupLogs_MainServer";

        /// <summary>
        /// 系统的清理定时器
        /// </summary>
        public static Timer _taskTimer = null;
         

        /// <summary>
        /// Same lazy setup as the video job, with its interval in hours taken from
        /// iPlanClearLogFileInterval.
        /// </summary>
        static void init()
        {
            if (null == _taskTimer)
            {
                _taskTimer = new Timer();
                _taskTimer.Interval = ConfigManager.iPlanClearLogFileInterval * 60 * 60 * 1000;
                _taskTimer.Elapsed += (sender, e) =>
                {
                    ExecuteClear();
                };
                _taskTimer.AutoReset = true;// false = timer will raise the Elapsed event only once, true = Elapsed will be raised repeatedly. 
            } 
        } 

        public static void Start()
        {
            init();
            _taskTimer.Start();
        }

        public static void Stop()
        {
            _taskTimer.Stop();
        }

        public static void ExecuteClear()
        {
            // Taking the shared semaphore keeps a log pass from running alongside a video pass.
            ConfigManager.globalThreadSemaphore.WaitOne();
            deleteFiles(Server_FileTransferLogBackupPath);
            deleteFiles(Server_MainProgramLogBackupPath);
            Trace.TraceInformation("执行一次日志文件清理完毕(执行时间:" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + ")");

            ConfigManager.globalThreadSemaphore.Release();
        }

        /// <summary>
        /// Only top-level files are checked, since GetFiles is called without a recursive option; a
        /// null, empty or missing path is skipped.
        /// </summary>
        static void deleteFiles(string path)
        { 
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                try
                {
                    var dirInfo = new DirectoryInfo(path);
                    // Example: a file last written 30.5 days ago has TotalDays 30.5 > 30 and is
                    // deleted; one exactly 30 days old is kept. ToList collects the set before any
                    // deletion.
                    var files = dirInfo.GetFiles().Where(x => DateTime.Now.Subtract(x.LastWriteTime).TotalDays > 30).ToList();
                    files.ForEach(x =>
                    {
                        // The try wraps the whole loop, so one failing delete ends this
                        // directory's pass and leaves later files until the next tick.
                        x.Delete();
                    });
                }
                catch (Exception ex)
                {
                    Trace.TraceError("日志文件删除失败：\n" + ex.ToString());
                }
            }
        }

    }


    /// <summary>
    /// MySQL 自动备份服务
    /// </summary>
    public class MySQLDBAutoBackupService
    {
        /// <summary>
        /// Built once at type initialization, so later changes to strStoreDiskID are not picked up.
        /// </summary>
        public static string DBBackupDir = ConfigManager.strStoreDiskID + "/BIMS_DATA_HARFS/MysqlBackup";
        /// <summary>
        /// Empty until CreateBatScriptFile first looks it up; after that the cached value serves
        /// both databases.
        /// </summary>
        public static string mysqlSetupPath = "";

        /// <summary>
        /// 系统的清理定时器
        /// </summary>
        public static Timer _taskTimer = null;

        /// <summary>
        /// 清理服务类的事件句柄
        /// </summary>
        public static EventHandler hEventDoClearOnce = null;
        public static EventHandler hEventServiceStart = null;
        public static EventHandler hEventServiceStop = null;

        public static void init()
        {
            if (null == _taskTimer)
            {
                _taskTimer = new Timer();
                // 1000 * 60 * 100 = 6,000,000 ms.
                _taskTimer.Interval = 1000 * 60 * 100;// 以100分钟的间期运行 备份任务  
                _taskTimer.Elapsed += (sender, e) =>
                {
                    BackupDB();
                };
                _taskTimer.AutoReset = true;// false = timer will raise the Elapsed event only once, true = Elapsed will be raised repeatedly. 
            }
        }

        public static void Start()
        {
            init();
            _taskTimer.Start();
        }

        public static void Stop()
        {
            _taskTimer.Stop();
        }
        

        /// <summary>
        /// Starts two backup tasks without waiting for them; each writes its script and runs it
        /// synchronously inside its own task.
        /// </summary>
        public static void BackupDB()
        {
            Task.Factory.StartNew(() => 
            {
                // The local database is dumped with is_center_db false, which picks
                // LocalConnectionString if the install path still needs looking up.
                string temp_file1 = CreateBatScriptFile(ConnectionString.DBName, false);
                if (File.Exists(temp_file1))
                {
                    ExecuBATCommand(temp_file1);
                }
            });
            Thread.Sleep(2000);//两个备份任务间不应有太大的间隔，否则在中心备份未完成前的状态下进行地方备份，将可能导致地方数据备份不完整。

            Task.Factory.StartNew(() =>
            {
                string temp_file2 = CreateBatScriptFile(ConnectionString.ServerDBName, true);
                if (File.Exists(temp_file2))
                {
                    ExecuBATCommand(temp_file2);
                }
            });

            // Logged once both tasks are queued, not when the dumps finish.
            Trace.TraceInformation("执行一次数据库备份(执行时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ")");
        }

        // 使用bat的自动备份方案，是由于OdbcConnection在该服务中访问db时，
        //可能会因为mysql客户端80秒的不活动访问后注销链接（关闭port 3306），导致备份异步任务异常killed
        static void ExecuBATCommand(string batFile)
        {
            // FileName is just the script name, resolved against WorkingDirectory set to the
            // script's folder; any launch error is logged and swallowed.
            try
            {
                if (File.Exists(batFile))
                {
                    var workPath = Path.GetDirectoryName(batFile);
                    var batName = Path.GetFileName(batFile);
                    var p = new Process();
                    p.StartInfo.WorkingDirectory = workPath;
                    p.StartInfo.FileName = batName;
                    p.StartInfo.Arguments = "10";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.Start();
                    // Blocks the calling task until the dump exits, so each task lives as long as
                    // its backup.
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// 创建数据备份.bat脚本，并返回执行数据库备份脚本文件命完整路径
        /// </summary>
        /// <param name="db_name"></param>
        /// <returns></returns>
        public static string CreateBatScriptFile(string db_name, bool is_center_db)
        {
            // Example: db_name "x" gives folder DBBackupDir/x and script ApplicationBase +
            // "bp_x.bat". The path is returned even if writing failed, and BackupDB checks
            // File.Exists before running it.
            string bck_cmd_file_path = "";
            string bck_dir = DBBackupDir + "/" + db_name;
            if (!Directory.Exists(bck_dir))
                Directory.CreateDirectory(bck_dir);
            bck_cmd_file_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "bp_" + db_name + ".bat";
            try
            {
                // Removing the old script first means a failed write leaves no stale file to run.
                File.Delete(bck_cmd_file_path);
                // Whichever call finds the cache empty decides which connection is used for the
                // lookup.
                if (String.IsNullOrEmpty(mysqlSetupPath))
                    mysqlSetupPath = PermissionBLL.GetMySQLSetupPath(is_center_db? ConnectionString.connectionString : ConnectionString.LocalConnectionString);
                // Placeholders: {0} install directory with "bin/" appended, {1} backup folder, {2}
                // database name, {3} and {4} the server SQL user and password. The dump name adds
                // a date stamp cut from %date%, so a same-day rerun replaces that day's file.
                string shContents = String.Format
                (
@"
@echo on
echo 开始备份MySQL数据库

set ""mysql_dir = {0}bin/mysqldump.exe""
set ""dir={1}/""
set ""center_db={2}""
set ""Ymd=%date:~,4%%date:~5,2%%date:~8,2%""

set ""cc_bp = %dir%%center_db%_%Ymd%.sql""

IF NOT EXIST ""%mysql_dir%"" echo not exist!


IF NOT EXIST ""%dir%"" MD %dir%
IF EXIST ""%cc_bp%"" DEL ""%cc_bp%""

""{0}bin/mysqldump.exe"" -u{3} -p{4} --databases ""%center_db%"" -R -q -x > ""%dir%%center_db%_%Ymd%.sql""
echo 备份完成，文件名：""%dir%%center_db%_%Ymd%.sql""

echo .  
echo 已执行完毕(退出请按任意键或直接关闭窗体)-----------------------  
echo .  
@echo off
", mysqlSetupPath, bck_dir, db_name, ConfigManager.ServerSQLUser, ConfigManager.ServerSQLPassword
                );
                // The file is emptied first, then the script is appended in GB2312 rather than the
                // default UTF-8.
                File.WriteAllText(bck_cmd_file_path, "");
                File.AppendAllText(bck_cmd_file_path, shContents, Encoding.GetEncoding("GB2312"));
            }
            catch
            {
            }
            return bck_cmd_file_path;
        }

    }


}
