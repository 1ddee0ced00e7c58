/*
 * Defines plain data records that mirror database tables, all derived from an empty base class so
 * data-access methods can accept any of them as one type, plus query-condition classes that carry
 * the filters for selecting them. Property names are what ModelHandler matches against column
 * names when it fills records, so renaming a property stops that column being loaded. Two records
 * offer copy constructors, and they copy only WorkID.
 */
using System;

namespace BIMS_DBA.Model
{
    /// <summary>
    /// 数据库记录的基类
    /// </summary>
    public class NDBRecord_Model
    {
    }

    /// <summary>
    /// 员工信息
    /// </summary>
    public class NDBRecord_EmployeeDetails : NDBRecord_Model
    {
        public string WorkID { get; set; }

        public NDBRecord_EmployeeDetails()
        {
        }

        /// <summary>
        /// Copies only WorkID; other must not be null.
        /// </summary>
        public NDBRecord_EmployeeDetails(NDBRecord_EmployeeDetails other)
        {
            WorkID = other.WorkID;
        }
    }

    /// <summary>
    /// 员工的考核记录
    /// </summary>
    public class NDBRecord_HARFSObjectAssessment : NDBRecord_Model
    {
        public int OnlyKey { get; set; }
        public string RecordPath { get; set; }
        public DateTime RecordTime { get; set; }
        public int IsStandard { get; set; }
        /// <summary>
        /// Same flag that the assessment query filters on, where -1 in the query means no
        /// restriction.
        /// </summary>
        public int FileHasDelete { get; set; }
    }

    /// <summary>
    /// 有考评标准的员工
    /// </summary>
    public class NDBRecord_STD_HARFS : NDBRecord_Model
    {
        public string WorkID { get; set; }

        public NDBRecord_STD_HARFS()
        {
        }

        public NDBRecord_STD_HARFS(NDBRecord_STD_HARFS other)
        {
            // Copies only WorkID; other must not be null.
            WorkID = other.WorkID;
        }
    }

    /// <summary>
    /// 员工的人脸信息
    /// </summary>
    public class NDBRecord_EmployeeFaceInfo : NDBRecord_Model
    {
        public string WorkID { get; set; }
        /// <summary>
        /// Raw feature bytes, also what FaceFeatureTemplate keeps in memory per WorkID.
        /// </summary>
        public byte[] FaceFeature { get; set; }
    }

    /// <summary>
    /// 一卡通信息
    /// </summary>
    public class NDBRecord_CARD : NDBRecord_Model
    {
        public string CardID { get; set; }
        public string StationIP { get; set; }
    }

    /// <summary>
    /// 站点软件运行状态(0 = 运行中，1 = 未运行)
    /// </summary>
    public class NDBRecord_ServerMonitor_Station : NDBRecord_Model
    {
        public string StationIP { get; set; }
        public int ServerHostClientStatus { get; set; }
        public int FTServerHostClientStatus { get; set; }
        public string Descb { get; set; }
    }

    /// <summary>
    /// 待重新执行的SQL语句(table_failed_sql)
    /// Sql_StrDetail 为 "1>>查询语句" 时，表示将中心数据库的人脸信息写入该数据库
    /// </summary>
    public class NDBRecord_FAILEDSQL : NDBRecord_Model
    {
        public int OnlyKey { get; set; }
        public string Sql_IP { get; set; }
        public string Sql_DBName { get; set; }
        public string Sql_DBUser { get; set; }
        public string Sql_DBPassword { get; set; }
        /// <summary>
        /// Either a statement to replay or, with the "1&gt;&gt;" prefix, a query whose face data
        /// goes to the database given by the other fields.
        /// </summary>
        public string Sql_StrDetail { get; set; }
    }

    /// <summary>
    /// 标准考核录像的备份
    /// </summary>
    public class NDBRecord_STDVideoFileBackup : NDBRecord_Model
    {
        public int OnlyKey { get; set; }
        public string cCode { get; set; }
        public string WorkID { get; set; }
        public string WorkName { get; set; }
        public string OldPath { get; set; }
        public string BackupPath { get; set; }
    }

    /// <summary>
    /// 电子工号牌(Pipad 外屏)的显示内容
    /// </summary>
    public class NDBRecord_WorkNumberCard : NDBRecord_Model
    {
        public int NeedUpdateFlag { get; set; }
        /// <summary>
        /// Image and video content are held as raw bytes rather than file paths.
        /// </summary>
        public byte[] BackgroundImageDATA { get; set; }
        public DateTime CreatedTime { get; set; }
        public byte[] ADVideoDATA { get; set; }
        public int ShowTypeFlag { get; set; }
        public string ADContentText { get; set; }
        public string MonitorHotline { get; set; }
        public DateTime ADTextEndTime { get; set; }
    }

    /// <summary>
    /// 员工信息查询条件
    /// </summary>
    public class NDBQuery_HARFSObjectBaseInfo
    {
        /// <summary>
        /// 是否参加考核，"" 为全部
        /// </summary>
        public string IfCheck = "";
    }

    /// <summary>
    /// 考核记录查询条件
    /// </summary>
    public class NDBQuery_HARFSObjectAssessment
    {
        /// <summary>
        /// Reset does not clear the two dates, so a reused query keeps its last range.
        /// </summary>
        public DateTime recordTime1;
        public DateTime recordTime2;
        public bool bUseDateTime;
        /// <summary>
        /// Reset leaves IsStandard unchanged as well.
        /// </summary>
        public int IsStandard;
        public bool bUseStandardFlag;
        /// <summary>
        /// 录像文件是否已删除，-1 为不限
        /// </summary>
        public int FileHasDelete;

        /// <summary>
        /// Constructing runs Reset, so a new query starts with both use-flags off and FileHasDelete
        /// at -1.
        /// </summary>
        public NDBQuery_HARFSObjectAssessment()
        {
            Reset();
        }

        /// <summary>
        /// Clears only the two flags and FileHasDelete; call it before reusing a query for
        /// different conditions.
        /// </summary>
        public void Reset()
        {
            bUseDateTime = false;
            bUseStandardFlag = false;
            FileHasDelete = -1;
        }
    }

    /// <summary>
    /// 考评标准查询条件(查询全部)
    /// </summary>
    public class NDBQuery_STD_HARFS
    {
    }

    /// <summary>
    /// 待重新执行的SQL语句查询条件：目标数据库地址
    /// </summary>
    public class NDBQuery_FAILEDSQL
    {
        public string Sql_IP;
    }

    /// <summary>
    /// 标准考核录像备份查询条件：0 = 待备份，1 = 已备份，-1 = 待删除
    /// </summary>
    public class NDBQuery_STDVideoFileBackup
    {
        /// <summary>
        /// Takes one of the three codes listed above.
        /// </summary>
        public int Flag;
    }
}
