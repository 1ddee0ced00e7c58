/*
 * Keeps insert and modify statements that could not be run in an XML file in the application
 * directory, so they survive restarts. Every public method takes one lock, reloads the file,
 * changes it and writes it back; the file, not memory, holds the only copy. A reader calls
 * SeekAllRecord, replays what it got, then calls ClearAllRecord with the counts it read and the
 * records that failed again. Records appended in between are kept after those.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BIMS_RuntimeObject.XMLConfig
{
    /// <summary>
    /// 访问不到数据库而执行失败的SQL语句的缓存文件(程序目录下的 SQLFailedRecord.xml，重启后仍保留)
    /// 由数据上传线程重新执行
    /// </summary>
    public static class SQLFailedRecord
    {
        /// <summary>
        /// Public, so callers can delete the file to empty the queue.
        /// </summary>
        public static readonly string FilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "SQLFailedRecord.xml";

        /// <summary>
        /// Serialises the load-modify-save sequences between threads of this process.
        /// </summary>
        private static readonly object mLock = new object();
        private static readonly XmlSerializer mSerializer = new XmlSerializer(typeof(Records));

        /// <summary>
        /// 插入失败的记录：INSERT INTO {name_tab} {param_insert};
        /// </summary>
        public class InsertRecord
        {
            /// <summary>
            /// Public fields are what XmlSerializer writes. param_insert holds the text after the
            /// table name, such as InsertEmployeeAssessSql output with withTable false.
            /// </summary>
            public string ip_sql, name_db, user_sql, pwd_sql, name_tab, param_insert;
        }

        /// <summary>
        /// 修改失败的记录：{param_modify};
        /// </summary>
        public class ModifyRecord
        {
            public string ip_sql, name_db, user_sql, pwd_sql, param_modify;
        }

        /// <summary>
        /// 缓存文件的内容
        /// </summary>
        public class Records
        {
            /// <summary>
            /// Initialised, so the Records created when no file exists has lists ready to add to.
            /// </summary>
            public List<InsertRecord> Inserts = new List<InsertRecord>();
            public List<ModifyRecord> Modifies = new List<ModifyRecord>();
        }

        private static Records Load()
        {
            // A missing file means an empty queue. Malformed XML makes Deserialize throw, and
            // nothing here catches it.
            if (!File.Exists(FilePath)) return new Records();
            using (FileStream fs = File.OpenRead(FilePath))
                return (Records)mSerializer.Deserialize(fs);
        }

        /// <summary>
        /// 保存一条插入失败的记录
        /// </summary>
        public static void AddInsertRecord(InsertRecord record)
        {
            lock (mLock)
            {
                Records all = Load();
                all.Inserts.Add(record);
                Save(all);
            }
        }

        private static void Save(Records all)
        {
            // File.Create truncates, so the whole file is rewritten on every save.
            using (FileStream fs = File.Create(FilePath))
                mSerializer.Serialize(fs, all);
        }

        /// <summary>
        /// 读出全部记录(filter 为保留参数，未使用)
        /// </summary>
        public static void SeekAllRecord(List<InsertRecord> inserts, List<ModifyRecord> modifies, object filter)
        {
            lock (mLock)
            {
                Records all = Load();
                // Appends to the caller's lists instead of replacing them, so they should start
                // empty for their counts to match what ClearAllRecord removes.
                inserts.AddRange(all.Inserts);
                modifies.AddRange(all.Modifies);
            }
        }

        /// <summary>
        /// 清除已读出的全部记录(前 readInserts/readModifies 条)，保留其中重新执行仍失败的记录及读出后新增的记录
        /// </summary>
        public static void ClearAllRecord(int readInserts, int readModifies, List<InsertRecord> failedInserts, List<ModifyRecord> failedModifies)
        {
            lock (mLock)
            {
                Records all = Load();
                // Removing from the front works because records are only appended. With 3 read, 1
                // added since and 1 failing again, the result is the failing one followed by the
                // new one. A count larger than the list throws.
                all.Inserts.RemoveRange(0, readInserts);
                all.Inserts.InsertRange(0, failedInserts);
                all.Modifies.RemoveRange(0, readModifies);
                all.Modifies.InsertRange(0, failedModifies);
                Save(all);
            }
        }
    }
}
