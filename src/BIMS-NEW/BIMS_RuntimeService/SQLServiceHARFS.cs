/*
 * Keeps in-memory lookups of employees, assessment standards and card-to-work-ID bindings filled
 * from the local database. It runs two background loops that each hold
 * ConfigManager.globalThreadSemaphore while they work. The data-update loop checks the local
 * modify-time log about every 5 seconds, reloads the lookups when a table is newer than the last
 * load, raises hEventUpdateData, and writes this station's process status to the center database.
 * The upload loop replays queued failed inserts and modifies every 30 minutes, and this station's
 * rows of the center failed-SQL table every 60 minutes. The static constructor only builds the
 * dictionaries and workers, so nothing runs until thread_upload_start is called.
 */
using BIMS_DBA.BLL;
using BIMS_DBA.Helper;
using BIMS_DBA.Model;
using BIMS_DBA.DAL;
using BIMS_RuntimeObject;
using BIMS_RuntimeObject.XMLConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BIMS_GlobalHelper.GHelper_NetBase;
using BIMS_GlobalHelper.GHelper_WinBase;
using BIMS_HardwareDevice.TerminalDevice;
using System.IO;

namespace BIMS_RuntimeService
{
    public static class SQLServiceHARFS
    {
        #region 字段及属性

        #region 与数据库交互的相关操作

        public static String temp_connectionstring = null;

        /// <summary>
        /// 员工名录
        /// </summary>
        public static Dictionary<string, NDBRecord_EmployeeDetails> Dic_EMPLOYEE = null;
        /// <summary>
        /// 有考评或者的员工名录
        /// </summary>
        public static Dictionary<string,NDBRecord_STD_HARFS> Dic_STD_HARFS = null;
        /// <summary>
        /// 卡号和工号的对应关系字典
        /// </summary>
        public static Dictionary<string, string> Dic_CardID_WorkID = null;

        /// <summary>
        /// Raised only by the data-update loop, on its worker thread, with a null sender and null
        /// arguments, after a reload has refilled the dictionaries.
        /// </summary>
        public static event EventHandler hEventUpdateData = null;

        /// <summary>
        /// 数据上传后台线程
        /// </summary>
        private static BackgroundWorker worker_upload = null;

        /// <summary>
        /// 数据更新后台线程
        /// </summary>
        private static BackgroundWorker worker_dataUpdate = null;

        /// <summary>
        /// 上一次修改电子文件的时间
        /// </summary>
        private static DateTime lastmodifytime = DateTime.Now;

        #endregion

        #region 线程调度的相关操作

        /// <summary>
        /// 数据更新操作
        /// </summary>
        private static DateTime lastUpdateTime = DateTime.MinValue;

        /// <summary>
        /// DateTime.MinValue means the 30-minute replay has not run yet, so the first connected
        /// pass of the upload loop runs it at once.
        /// </summary>
        private static DateTime lastUploadTime = DateTime.MinValue;
        /// <summary>
        /// Same rule for the 60-minute failed-SQL pass: MinValue makes the first connected
        /// iteration run it immediately.
        /// </summary>
        private static DateTime lastDownloadTime = DateTime.MinValue;

        #endregion

        #endregion

        #region 与数据库交互的相关操作

        #region 初始化

        /// <summary>
        /// 初始化数据库处理线程
        /// </summary>
        static SQLServiceHARFS()
        {
            // These dictionaries are created once here and are later only cleared and refilled in
            // place by load_data_from_local. A reference that other code holds stays the same
            // object across reloads.
            Dic_EMPLOYEE = new Dictionary<string, NDBRecord_EmployeeDetails>();
            Dic_STD_HARFS = new Dictionary<string, NDBRecord_STD_HARFS>();
            Dic_CardID_WorkID = new Dictionary<string, string>();

            // Cancellation support is required because thread_upload_stop calls CancelAsync. Each
            // DoWork loop polls CancellationPending at the top of every iteration.
            worker_upload = new BackgroundWorker();
            worker_upload.WorkerReportsProgress = true;
            worker_upload.WorkerSupportsCancellation = true;
            worker_upload.DoWork += worker_upload_DoWork;

            worker_dataUpdate = new BackgroundWorker();
            worker_dataUpdate.WorkerReportsProgress = true;
            worker_dataUpdate.WorkerSupportsCancellation = true;
            worker_dataUpdate.DoWork += worker_dataUpdate_DoWork;
        }

        #endregion

        #region 静态方法外部操作接口

        /// <summary>
        /// 开启工作线程
        /// </summary>
        public static void thread_upload_start()
        {
            // RunWorkerAsync throws InvalidOperationException on a busy worker, so the IsBusy
            // checks make repeated start calls harmless. Each worker is started independently.
            if (!worker_upload.IsBusy) worker_upload.RunWorkerAsync();
            if (!worker_dataUpdate.IsBusy) worker_dataUpdate.RunWorkerAsync();
        }
        public static void thread_upload_stop()
        {
            // CancelAsync only sets CancellationPending. Each loop exits at its next top-of-loop
            // check, after it finishes its current work and sleep.
            if (worker_upload.IsBusy) worker_upload.CancelAsync();
            if (worker_dataUpdate.IsBusy) worker_dataUpdate.CancelAsync();
        }

        /// <summary>
        /// 工作线程工作状况
        /// </summary>
        /// <returns></returns>
        public static bool thread_upload_is_run()
        {
            // Reflects only the upload worker. The data-update worker's state is not part of the
            // result.
            return worker_upload.IsBusy;
        }

        /// <summary>
        /// 从本地库中加载人员数据
        /// </summary>
        public static void load_data_from_local()
        {
            // Parallel.Invoke runs the four loaders concurrently and returns when all have
            // finished. Each loader clears and fills a different dictionary, so they do not
            // contend with each other. An exception from any loader surfaces as an
            // AggregateException after the others complete.
            Parallel.Invoke(new Action[]{
                ()=>{
                    Dic_EMPLOYEE.Clear();
                    // Only employees matching the IfCheck = "1" query filter are loaded. A null or
                    // empty table leaves Dic_EMPLOYEE empty after the Clear above.
                    DataTable dt = PermissionBLL.SelectEmployeeBaseInfo(new NDBQuery_HARFSObjectBaseInfo() { IfCheck = "1" }, ConnectionString.LocalConnectionString);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        ModelHandler<NDBRecord_EmployeeDetails> mh = new ModelHandler<NDBRecord_EmployeeDetails>();
                        List<NDBRecord_EmployeeDetails> ls = mh.FillModel(dt);
                        dt.Clear();
                        mh.Dispose();
                        foreach (NDBRecord_EmployeeDetails x in ls)
                        {
                            // When WorkIDs repeat, the first row wins and later duplicates are
                            // dropped. A copy made through the constructor is stored, not the list
                            // element itself.
                            if (!Dic_EMPLOYEE.ContainsKey(x.WorkID))
                                Dic_EMPLOYEE.Add(x.WorkID, new NDBRecord_EmployeeDetails(x));
                        }
                        ls.Clear();
                    }
                },
                ()=>{
                    Dic_STD_HARFS.Clear();
                    List<NDBRecord_STD_HARFS> ls2 = PermissionBLL.SelectHarfsStandard(new NDBQuery_STD_HARFS(),ConnectionString.LocalConnectionString);
                    foreach (NDBRecord_STD_HARFS x in ls2)
                    {
                        // Same rule as the employee lookup: the first standard per WorkID is kept
                        // and later duplicates are ignored.
                        if (!Dic_STD_HARFS.ContainsKey(x.WorkID))
                            Dic_STD_HARFS.Add(x.WorkID, new NDBRecord_STD_HARFS(x));
                    }
                    ls2.Clear();
                },
                ()=>{
                    Dic_CardID_WorkID.Clear();
                    DataTable dt = PermissionBLL.SelectIDBinding(string.Empty, string.Empty, ConnectionString.LocalConnectionString);
                    if (null != dt)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string CodeID = dt.Rows[i]["CodeID"].ToString();
                            string WorkID = dt.Rows[i]["WorkID"].ToString();
                            // Unlike the other two lookups, a repeated CodeID is overwritten, so
                            // the last row wins. Rows (C1, W1) then (C1, W2) leave C1 mapped to
                            // W2.
                            if (!Dic_CardID_WorkID.ContainsKey(CodeID))
                            {
                                Dic_CardID_WorkID.Add(CodeID, WorkID);
                            }
                            else
                            {
                                Dic_CardID_WorkID[CodeID] = WorkID;
                            }
                        }
                    }
                    if (null != dt) dt.Clear();
                },
                ()=>{
                    Trace.TraceInformation("startLoadFaceTemplate");
                    // Face templates are loaded through the SDK from the same local connection,
                    // alongside the three dictionary loads.
                    BIMS_HLFaceSDK.FaceFeatureTemplate.startLoadFaceTemplate(ConnectionString.LocalConnectionString);
                }
            });
        }

        /// <summary>
        /// 上传考核结果
        /// 
        /// 上传服务器数据库
        /// </summary>
        /// <param name="id_worker"></param>
        /// <param name="record"></param>
        public static bool upload_record_assess_to_center(String id_worker, NDBRecord_HARFSObjectAssessment record)
        {
            // Each worker has a table named check_prefix + id_worker on the center server, and it
            // is created on demand before the insert.
            if (!PermissionBLL.TableIsExistByTableName(ConnectionString.check_prefix + id_worker, ConnectionString.connectionString)) PermissionBLL.AddEmployeeAssessTable(id_worker, ConnectionString.connectionString);
            // A successful insert returns true at once. On failure the error is traced, the
            // equivalent insert statement is passed to saveResult2DT_Insert_Failed together with
            // the center server address, database and table name, and false is returned.
            if (!PermissionBLL.InsertEmployeeAssess(record, id_worker, ConnectionString.connectionString))
            {
                Trace.TraceError("上传员工(工号=" + id_worker + ")考核记录失败[_EmployeeTable.InsertRecord()==false]");
            }
            else return true;
            PublicDBHelp.saveResult2DT_Insert_Failed(ConfigManager.ServerSQLIP, ConnectionString.ServerDBName, ConnectionString.check_prefix + id_worker,
                ConnectionString.InsertEmployeeAssessSql(record, id_worker, false), "");
            return false;
        }

        /// <summary>
        /// Mirrors upload_record_assess_to_center against the local connection. On failure the
        /// statement is recorded with the local SQL IP and local database name instead.
        /// </summary>
        public static bool upload_record_assess_to_local(String id_worker, NDBRecord_HARFSObjectAssessment record)
        {
            if (!PermissionBLL.TableIsExistByTableName(ConnectionString.check_prefix + id_worker, ConnectionString.LocalConnectionString)) PermissionBLL.AddEmployeeAssessTable(id_worker, ConnectionString.LocalConnectionString);
            if (!PermissionBLL.InsertEmployeeAssess(record, id_worker, ConnectionString.LocalConnectionString))
            {
                Trace.TraceError("上传员工(工号=" + id_worker + ")考核记录失败[_EmployeeTable.InsertRecord()==false]");
            }
            else return true;
            PublicDBHelp.saveResult2DT_Insert_Failed(ConfigManager.SQLIP, ConnectionString.DBName, ConnectionString.check_prefix + id_worker,
                ConnectionString.InsertEmployeeAssessSql(record, id_worker, false), "");
            return false;
        }

        /// <summary>
        /// 上传新发的一卡通信息
        /// </summary>
        /// <param name="cardID"></param>
        /// <param name="imageData"></param>
        public static void upload_newCardDetail_to_center(String cardID,byte[] imageData)
        {
            // The card record sent to the center database carries only CardID and this station's
            // SQL IP as StationIP. The image upload is skipped when imageData is null.
            NDBRecord_CARD record = new NDBRecord_CARD();
            record.CardID = cardID; 
            record.StationIP = ConfigManager.SQLIP;
            PermissionBLL.UpdateEmployeeCardInfo(record, ConnectionString.connectionString);
            if (imageData != null)
            {
                PermissionBLL.UploadImage(cardID, imageData, ConnectionString.connectionString);
            }
        }
        #endregion

        #endregion

        #region 线程调度的相关操作

        #region 资料更新

        /// <summary>
        /// 对比本地数据库元数据中修改时间属性与内存中的修改时间属性，如果不一致便将本地数据更新到内存中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void worker_dataUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            Trace.TraceInformation("数据更新服务已启动。");
            bool bIsConnected = false;//标志与当前要操作的数据库是否已经连接成功
            while (true)
            {
                if (worker_dataUpdate.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                // The semaphore is held while the loop checks, reloads and reports status. Every
                // path back to the loop top, including the ping-failure continue below, must
                // release it first, or other holders of the semaphore would block.
                ConfigManager.globalThreadSemaphore.WaitOne();

                #region 检测数据库连接

                //保证本地数据库的连接
                if (!bIsConnected)
                {
                    // bIsConnected is never set back to false outside this branch. After the first
                    // successful ping, later iterations skip the check, and database errors are
                    // left to the try/catch below.
                    if (!NetBaseHelper.PingIP(ConfigManager.SQLIP, 120))
                    {
                        bIsConnected = false;
                        Trace.TraceWarning("访问本地数据库失败", ConfigManager.SQLIP, ConnectionString.DBName);
                        ConfigManager.globalThreadSemaphore.Release();
                        Thread.Sleep(5000);
                        continue;
                    }
                    bIsConnected = true;
                }

                #endregion

                DateTime dt_now = DateTime.Now;

                #region 实时数据库数据更新到服务器内存

                // The 1-second throttle is always met after the 5-second sleep, so in practice
                // every iteration checks the modify log. MaxValue is treated like MinValue, as
                // never updated.
                if (lastUpdateTime == DateTime.MinValue || lastUpdateTime == DateTime.MaxValue || dt_now.Subtract(lastUpdateTime).TotalSeconds >= 1)
                {
                    lastUpdateTime = dt_now;

                    try
                    {
                        //检测数据库数据是否被修改
                        DataTable dt_modifylog = PermissionBLL.SelectModifyTime(ConnectionString.LocalConnectionString);
                        // Rows of the modify log are filtered by TabName, and only the first match
                        // per table is compared below. A table with no log row never triggers a
                        // reload.
                        DataRow[] rows_EMPLOYEE = dt_modifylog.Select(String.Format(@"TabName='{0}'", ConnectionString.TABEmployeeDetails));
                        DataRow[] rows_STD_HARFS = dt_modifylog.Select(String.Format(@"TabName='{0}'", ConnectionString.TABEmployeeStandard));
                        DataRow[] rows_IDBinding = dt_modifylog.Select(String.Format(@"TabName='{0}'", ConnectionString.TABIDBinding));
                        DataRow[] rows_FaceInfo = dt_modifylog.Select(String.Format(@"TabName='{0}'", ConnectionString.TABEmployeeFaceInfo));

                        bool bNeedUpdate = false;

                        if (rows_EMPLOYEE.Length > 0)
                        {
                            // Three tables parse ModifyTime through its string form with
                            // Convert.ToDateTime. The face-info row uses a direct cast, so that
                            // column must hold a DateTime value.
                            DateTime dtnew = Convert.ToDateTime(rows_EMPLOYEE[0]["ModifyTime"].ToString());
                            // lastmodifytime starts at the moment the class was initialised.
                            // Example: if lastmodifytime is 10:00:00 and a row shows 10:00:05,
                            // bNeedUpdate becomes true. A row stamped 09:59:59 does not.
                            if (dtnew > lastmodifytime) { bNeedUpdate = true; }
                        }
                        if (rows_STD_HARFS.Length > 0)
                        {
                            DateTime dtnew = Convert.ToDateTime(rows_STD_HARFS[0]["ModifyTime"].ToString());
                            if (dtnew > lastmodifytime) { bNeedUpdate = true; }
                        }
                        if (rows_IDBinding.Length > 0)
                        {
                            DateTime dtnew = Convert.ToDateTime(rows_IDBinding[0]["ModifyTime"].ToString());
                            if (dtnew > lastmodifytime) { bNeedUpdate = true; }
                        }
                        if (rows_FaceInfo.Length > 0)
                        {
                            DateTime dtnew = (DateTime)rows_FaceInfo[0]["ModifyTime"];
                            if (dtnew > lastmodifytime) { bNeedUpdate = true; }
                        }

                        if (bNeedUpdate)
                        {
                            load_data_from_local();
                            // The stamp is taken after the reload finishes, so the next reload
                            // needs a ModifyTime later than that moment. Any one table being newer
                            // reloads all four sources.
                            lastmodifytime = DateTime.Now;
                            // Subscribers are notified only after the dictionaries have been
                            // refilled.
                            if (null != hEventUpdateData) hEventUpdateData(null, null);
                        }
                    }
                    catch (Exception ex_connect)
                    {
                        // Any failure in reading or parsing the log is traced, and the loop
                        // carries on to the status report.
                        Trace.TraceError("连接不到本地数据库");
                        Trace.TraceError(ex_connect.ToString());
                    }
                }
                #endregion

                //更新软件状态到数据库
                UpdateStationSoftStatus2CenterDB();

                // The semaphore is released before the 5-second sleep, so other holders can run
                // during the pause.
                ConfigManager.globalThreadSemaphore.Release();
                Thread.Sleep(5000);
            }
            Trace.TraceInformation("数据更新服务已停止。");
        }

        private static void UpdateStationSoftStatus2CenterDB()
        {
            try
            {
                NDBRecord_ServerMonitor_Station r = new NDBRecord_ServerMonitor_Station();
                r.StationIP = ConfigManager.SQLIP;
                // A status of 0 means the named process is running and 1 means it is not. Descb
                // reads normal only when both are 0.
                r.ServerHostClientStatus = WinBaseHelper.ProcessIsRunning("BIMS_ServerHostClient") ? 0 : 1;
                r.FTServerHostClientStatus = WinBaseHelper.ProcessIsRunning("BIMS_FTServerHostClient") ? 0 : 1;
                r.Descb = r.ServerHostClientStatus == 0 && r.FTServerHostClientStatus == 0 ? "正常" : "不正常";
                // The row is written to the center database. Any exception is traced so that the
                // data-update loop keeps running.
                PermissionBLL.InsertServerMonitorData_StationSoft(r, ConnectionString.connectionString);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        #endregion

        #region 数据上传

        /// <summary>
        /// 数据上传线程：用于从器材的缓存文件中读取数据，并重新上传至中心数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void worker_upload_DoWork(object sender, DoWorkEventArgs e)
        {
            Trace.TraceInformation("数据上传/下载服务已启动。");
            bool bIsConnected = false;//标志与当前要操作的数据库是否已经连接成功
            while (true)
            {
                if (worker_upload.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                // The upload loop takes the same global semaphore as the data-update loop, so
                // their iterations do not overlap.
                ConfigManager.globalThreadSemaphore.WaitOne();

                DateTime dt_now = DateTime.Now;

                #region 检测数据库连接

                //保证中心数据库的连接
                if (!bIsConnected)
                {
                    // The center server is pinged before anything is replayed. On failure the
                    // semaphore is released and the ping is retried after 1 second, until one
                    // succeeds.
                    if (!NetBaseHelper.PingIP(ConfigManager.ServerSQLIP, 120))
                    {
                        bIsConnected = false;
                        Trace.TraceWarning("访问连接中心失败", ConfigManager.ServerSQLIP, ConnectionString.ServerDBName);
                        ConfigManager.globalThreadSemaphore.Release();
                        Thread.Sleep(1000);
                        continue;
                    }
                    bIsConnected = true;
                }

                #endregion

                #region 按照记录重新上传到中心数据库：从本地上传器材到中心数据库

                //30分钟
                if (lastUploadTime == DateTime.MinValue || lastUploadTime == DateTime.MaxValue || dt_now.Subtract(lastUploadTime).TotalMinutes >= 30)
                {
                    // The time is stamped before the work starts, so a pass that throws still
                    // waits the full 30 minutes before the next attempt.
                    lastUploadTime = dt_now;

                    List<SQLFailedRecord.InsertRecord> ls_in = new List<SQLFailedRecord.InsertRecord>();
                    List<SQLFailedRecord.ModifyRecord> ls_md = new List<SQLFailedRecord.ModifyRecord>();
                    List<SQLFailedRecord.InsertRecord> ls_in_failed = new List<SQLFailedRecord.InsertRecord>();
                    List<SQLFailedRecord.ModifyRecord> ls_md_failed = new List<SQLFailedRecord.ModifyRecord>();
                    try
                    {
                        // SeekAllRecord fills both lists. Their counts are captured before
                        // processing so that the clean-up step knows how many records this pass
                        // handled.
                        SQLFailedRecord.SeekAllRecord(ls_in, ls_md, null);
                        int count_in = ls_in.Count, count_md = ls_md.Count;

                        #region 逐条处理“插入记录”
                        // Each stored insert is replayed as "INSERT INTO table params;" on a
                        // connection built from its own saved server, database and credentials.
                        // Failures are collected under a lock because List is not thread-safe.
                        Parallel.ForEach(ls_in, (item) =>
                        {
                            String connStr = ConnectionString.GenerateConnectStr(item.ip_sql, item.name_db, item.user_sql, item.pwd_sql);
                            if (!PermissionBLL.RunSql(String.Format(@"INSERT INTO {0} {1};", item.name_tab, item.param_insert), connStr))
                                lock (ls_in_failed) ls_in_failed.Add(item);
                        });
                        ls_in.Clear();
                        #endregion
                        #region 逐条处理“修改记录”
                        Parallel.ForEach(ls_md, (item) =>
                        {
                            String connStr = ConnectionString.GenerateConnectStr(item.ip_sql, item.name_db, item.user_sql, item.pwd_sql);
                            // A modify record stores its whole statement, and only a semicolon is
                            // appended. Failed items are gathered the same way as the inserts.
                            if (!PermissionBLL.RunSql(String.Format(@"{0};", item.param_modify), connStr))
                                lock (ls_md_failed) ls_md_failed.Add(item);
                        });
                        // ClearAllRecord then receives the original counts and the still-failing
                        // items, which stay queued for the next 30-minute pass.
                        ls_md.Clear();
                        #endregion
                        //清除结点数据(重新执行仍失败的记录保留，下次再上传)
                        SQLFailedRecord.ClearAllRecord(count_in, count_md, ls_in_failed, ls_md_failed);
                    }
                    catch (Exception ex)
                    {
                        // An exception here aborts the whole pass, including the clean-up call.
                        // The records stay where SeekAllRecord found them.
                        Trace.TraceError("无法连接到中心数据库，对上传失败的数据执行上传任务失败");
                        Trace.TraceError(ex.ToString());
                    }
                }
                #endregion

                #region 重新执行失败的插入语句：从服务器上传设备数据到中心数据库

                //60分钟
                if (lastDownloadTime == DateTime.MinValue || lastDownloadTime == DateTime.MaxValue || dt_now.Subtract(lastDownloadTime).TotalMinutes >= 60)
                {
                    // Stamped before the work, so a failing pass still waits 60 minutes before the
                    // next attempt.
                    lastDownloadTime = dt_now;
                    List<NDBRecord_Model> failSqlDetails = new List<NDBRecord_Model>();
                    NDBQuery_FAILEDSQL failedSql = new NDBQuery_FAILEDSQL();
                    try
                    {
                        // When the local SQL address is the loopback address, the machine's own
                        // IPv4 address from SeekIPV4 is used as the filter for this station's
                        // failed statements instead.
                        if (ConfigManager.SQLIP == "127.0.0.1")
                        {
                            failedSql.Sql_IP = NetBaseHelper.SeekIPV4();
                        }
                        else
                        {
                            failedSql.Sql_IP = ConfigManager.SQLIP;
                        }
                        failSqlDetails = PermissionBLL.SelectFailedSql(failedSql, ConnectionString.connectionString);

                        Parallel.ForEach(failSqlDetails, (item) =>
                        {
                            // Every returned item is cast to NDBRecord_FAILEDSQL, and its own
                            // server, database and credentials build the target connection.
                            NDBRecord_FAILEDSQL item2 = (NDBRecord_FAILEDSQL)item;
                            String IP_DB_DBUser_Pwd = ConnectionString.GenerateConnectStr(item2.Sql_IP, item2.Sql_DBName, item2.Sql_DBUser, item2.Sql_DBPassword);
                            try
                            {
                                // Text containing "1>>" is split on ">>" with empty parts dropped.
                                // For "1>>SELECT ...", paras is ["1", "SELECT ..."]. The second
                                // part runs as a query on the center database, and its result is
                                // inserted as face information into the target.
                                if (item2.Sql_StrDetail.Contains("1>>"))
                                {
                                    //人脸识别数据上传到本地数据库
                                    #region 上传到本地数据库
                                    string[] paras = item2.Sql_StrDetail.Split(new string[] { ">>" }, StringSplitOptions.RemoveEmptyEntries);
                                    // Only an exact first part of "1" is handled. For text like
                                    // "11>>...", nothing runs and the entry stays in the table.
                                    if (paras[0] == "1")
                                    {
                                        NDBRecord_Model mo = PermissionBLL.RunSql_dt(paras[1], ConnectionString.connectionString);
                                        int rt = FaceRecognitionBLL.InsertFaceInfo(mo, IP_DB_DBUser_Pwd);
                                        // The failed-SQL row is deleted only when InsertFaceInfo
                                        // reports more than zero rows. Otherwise it is retried on
                                        // the next 60-minute pass.
                                        if (rt > 0)
                                        {
                                            PermissionBLL.DelFailedSql(item2.OnlyKey, ConnectionString.connectionString);
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Other statements are rerun on their target and deleted on
                                    // success. Any statement starting with "create table",
                                    // compared case-insensitively, is deleted whether or not the
                                    // rerun succeeded.
                                    if (PermissionBLL.RunSql(item2.Sql_StrDetail, IP_DB_DBUser_Pwd) || item2.Sql_StrDetail.ToLower().StartsWith("create table"))
                                    {
                                        PermissionBLL.DelFailedSql(item2.OnlyKey, ConnectionString.connectionString);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Per-item exceptions are traced so that one bad entry does not
                                // stop the others. That entry stays for the next pass.
                                Trace.TraceError(ex.ToString());
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Reached when the lookup or the parallel loop itself fails. The 60-minute
                        // stamp is already set.
                        Trace.TraceError("执行table_failed_sql表语句失败");
                        Trace.TraceError(ex.ToString());
                    }


                }

                #endregion

                // The 10-second pause comes before the release, so the data-update loop waits
                // through it while the semaphore is held.
                Thread.Sleep(10000);
                ConfigManager.globalThreadSemaphore.Release();
            }
            Trace.TraceInformation("数据上传/下载服务已停止。");
        }

        /// <summary>
        /// Copies each backup video with Flag 0 into a folder named WorkID_WorkName under
        /// STDVideoFileBackupPath, overwriting any existing file. For WorkID 1001 and WorkName A,
        /// the copy lands in backupPath/1001_A/ under the original file name. One path-update
        /// statement is queued per copied file.
        /// </summary>
        private static void TransferSTDVideoFile()
        {
            DataTable dt = PermissionBLL.SelectSTDVideoFileBackup(new NDBQuery_STDVideoFileBackup() { Flag = 0 }, ConnectionString.connectionString);
            if (dt.Rows.Count > 0)
            {
                ModelHandler<NDBRecord_STDVideoFileBackup> mh = new ModelHandler<NDBRecord_STDVideoFileBackup>();
                List<NDBRecord_STDVideoFileBackup> ls = mh.FillModel(dt);
                dt.Clear();
                mh.Dispose();

                String cmd = null;
                List<String> cmdList = new List<String>();
                Parallel.ForEach(ls, (item) =>
                {
                    try
                    {
                        String oldpath = item.OldPath;
                        String newDirPath = ConfigManager.STDVideoFileBackupPath + "/" + item.WorkID + "_" + item.WorkName;
                        if (!Directory.Exists(newDirPath)) Directory.CreateDirectory(newDirPath);
                        // A source file that no longer exists is skipped and queues no update, so
                        // its row keeps Flag 0.
                        if (File.Exists(oldpath))
                        {
                            String newFilePath = newDirPath + "/" + Path.GetFileName(oldpath);
                            File.Copy(oldpath, newFilePath, true);
                            lock (cmdList) cmdList.Add(ConnectionString.UpdateSDTVideoBackupPathSql(item.cCode, newFilePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                });
                ls.Clear();
                cmd = "";
                // The statements are joined with nothing between them and run as one batch on the
                // center database. Each generated statement therefore has to end itself.
                cmdList.ForEach(x => cmd += x);
                cmdList.Clear();
                PermissionBLL.RunSql(cmd, ConnectionString.connectionString);
            }
        }

        /// <summary>
        /// Deletes each backup file for rows with Flag -1 and queues a row-delete statement by
        /// OnlyKey. Rows whose file is already gone get no statement and remain.
        /// </summary>
        private static void DeleteOldSTDVideoFile()
        {
            DataTable dt = PermissionBLL.SelectSTDVideoFileBackup(new NDBQuery_STDVideoFileBackup() { Flag = -1 }, ConnectionString.connectionString);
            if (dt.Rows.Count > 0)
            {
                ModelHandler<NDBRecord_STDVideoFileBackup> mh = new ModelHandler<NDBRecord_STDVideoFileBackup>();
                List<NDBRecord_STDVideoFileBackup> ls = mh.FillModel(dt);
                dt.Clear();
                mh.Dispose();
                String cmd = null;
                List<String> cmdList = new List<String>();
                Parallel.ForEach(ls, (item) =>
                {
                    try
                    {
                        String oldpath = item.BackupPath;
                        if (File.Exists(oldpath))
                        {
                            File.Delete(oldpath);
                            // Only files deleted in this pass contribute statements, and they are
                            // collected under a lock across the parallel iterations.
                            lock (cmdList) cmdList.Add(ConnectionString.DeleteSDTVideoBackupSql(item.OnlyKey));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                });
                ls.Clear();
                dt.Clear();
                cmd = "";
                cmdList.ForEach(x => cmd += x);
                cmdList.Clear();
                PermissionBLL.RunSql(cmd, ConnectionString.connectionString);
            }
        }


        /// <summary>
        /// Pulls the outside-screen settings from the center database and applies them locally. It
        /// writes the background image and the advert video to disk, then pushes the show type,
        /// advert text and hotline to DataExchangeService.
        /// </summary>
        private static void ReadOutSideScreenShowDataInPipad()
        {
            NDBRecord_WorkNumberCard record = PermissionBLL.SelectWorkNumberCardInfo(ConnectionString.connectionString) as NDBRecord_WorkNumberCard;
            if (null != record)
            {
                if (record.NeedUpdateFlag == 1)
                {
                     // The background is written only when NeedUpdateFlag is 1, image data is
                     // present and no file exists yet. An existing file is neither replaced nor
                     // pushed again.
                     String filename = ConfigManager.elecWorkCardImgPath + "//" + @"dzghp_bg" + ConfigManager.ImgFormat;
                     if (record.BackgroundImageDATA != null && record.BackgroundImageDATA.Length > 0)
                     {
                         if (!File.Exists(filename))
                         {
                             FileStream filestream = new FileStream(filename, FileMode.Create);
                             filestream.Write(record.BackgroundImageDATA, 0, record.BackgroundImageDATA.Length);
                             filestream.Close();
                             DataExchangeService.setPipadOutSideScreenBackgroundImage(filename,0);
                         }
                     }
                }
                // The advert file name is CreatedTime as a 14-digit timestamp plus ".avi", so a
                // new record creation time yields a new name.
                String filename2 = record.CreatedTime.ToString("yyyyMMddHHmmss") + ".avi";     
               try
                {
                    FileInfo[] files = new DirectoryInfo(ConfigManager.ADFilePath).GetFiles();
                    // Only the first file in ADFilePath is compared by name. If it differs or the
                    // folder is empty, every file there is deleted, and the video is written when
                    // data is present.
                    if ((files.Length > 0 && !files[0].Name.Equals(filename2)) || files.Length == 0)
                    {
                        files.ToList().ForEach(x =>
                        {
                             File.Delete(x.FullName);
                        });
                        String filename = ConfigManager.ADFilePath + "//" + filename2;                      
                        if (record.ADVideoDATA != null && record.ADVideoDATA.Length > 0)
                        {
                            FileStream filestream = new FileStream(filename, FileMode.Create);
                            filestream.Write(record.ADVideoDATA, 0, record.ADVideoDATA.Length);
                            filestream.Close();
                        }
                    }
                    DataExchangeService.mPipadOutsideScreenShowType = record.ShowTypeFlag;
                    // The hide delay is recomputed only when the text or the hotline has changed.
                    // It is ADTextEndTime minus now, so an end time 30 seconds ahead gives 30, and
                    // a past end time gives a negative value.
                    if (!DataExchangeService.mPipadOutsideScreenADText.Equals(record.ADContentText) || !DataExchangeService.mPipadOutsideScreenMonitorPhone.Equals(record.MonitorHotline))
                        DataExchangeService.mPipadOutsideScreenADTextHideSeconds = record.ADTextEndTime.Subtract(DateTime.Now).TotalSeconds;
                    // The static text is pushed on every call, whether or not it changed.
                    DataExchangeService.setPipadOutSideScreenStaticText(record.ADContentText, record.MonitorHotline);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            }
        }

        #endregion

        #endregion
    }
}
