/*
 * Keeps an in-memory map from work ID to face feature bytes for face comparison, refilled by
 * reading the whole face-info table and mapping its rows with ModelHandler.
 */
using System.Collections.Generic;
using System.Diagnostics;
using BIMS_DBA.DAL;
using BIMS_DBA.Helper;
using BIMS_DBA.Model;

namespace BIMS_HLFaceSDK
{
    /// <summary>
    /// 内存中的人脸特征模板，供人脸比对使用
    /// </summary>
    public static class FaceFeatureTemplate
    {
        /// <summary>
        /// 工号 -> 人脸特征模板
        /// </summary>
        public static Dictionary<string, byte[]> Dic_FaceTemplate = new Dictionary<string, byte[]>();

        /// <summary>
        /// 从数据库的人脸信息表加载人脸特征模板
        /// </summary>
        public static void startLoadFaceTemplate(string connStr)
        {
            // Filling a separate dictionary and swapping the reference at the end means readers
            // see either the old or the complete new map, and a failing query leaves the old map
            // in place.
            Dictionary<string, byte[]> templates = new Dictionary<string, byte[]>();
            using (ModelHandler<NDBRecord_EmployeeFaceInfo> mh = new ModelHandler<NDBRecord_EmployeeFaceInfo>())
            {
                // A repeated WorkID keeps the last row's feature; a null WorkID makes the indexer
                // throw.
                foreach (NDBRecord_EmployeeFaceInfo x in mh.FillModel(OdbcHelper.ExecuteDataTable("SELECT * FROM " + ConnectionString.TABEmployeeFaceInfo, connStr)))
                    templates[x.WorkID] = x.FaceFeature;
            }
            Dic_FaceTemplate = templates;
            Trace.TraceInformation("已加载人脸特征模板{0}个", templates.Count);
        }
    }
}
