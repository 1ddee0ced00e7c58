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
        public int FileHasDelete { get; set; }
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
        public DateTime recordTime1;
        public DateTime recordTime2;
        public bool bUseDateTime;
        public int IsStandard;
        public bool bUseStandardFlag;
        /// <summary>
        /// 录像文件是否已删除，-1 为不限
        /// </summary>
        public int FileHasDelete;

        public NDBQuery_HARFSObjectAssessment()
        {
            Reset();
        }

        public void Reset()
        {
            bUseDateTime = false;
            bUseStandardFlag = false;
            FileHasDelete = -1;
        }
    }
}
