/*
 * Stores one employee's face feature in the face-info table through a parameterised ODBC
 * statement, taking a general database record and acting only when it is a face record.
 */
using BIMS_DBA.DAL;
using BIMS_DBA.Model;

namespace BIMS_DBA.BLL
{
    public static class FaceRecognitionBLL
    {
        /// <summary>
        /// 写入一条人脸信息，返回写入的行数(失败返回 -1)
        /// </summary>
        public static int InsertFaceInfo(NDBRecord_Model record, string connStr)
        {
            NDBRecord_EmployeeFaceInfo face = record as NDBRecord_EmployeeFaceInfo;
            // A record of any other model type, or null, yields 0 and no statement is run.
            if (null == face) return 0;
            // REPLACE INTO overwrites any existing row with the same unique key; the two ?
            // placeholders are bound in order, WorkID then FaceFeature.
            return OdbcHelper.ExecuteNonQuery("REPLACE INTO " + ConnectionString.TABEmployeeFaceInfo + " (WorkID, FaceFeature) VALUES (?, ?)", connStr, face.WorkID, face.FaceFeature);
        }
    }
}
