/*
 * Holds process-wide settings: database addresses, credentials, retention and cleanup intervals
 * and the storage root are read from appSettings when the class is first touched, while operator
 * identity and several paths are plain fields filled in at run time. A semaphore created with two
 * free slots lets at most two holders work at once.
 */
using System.Configuration;
using System.Threading;

namespace BIMS_RuntimeObject
{
    /// <summary>
    /// 系统配置(从程序的 App.config appSettings 中加载)
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 本地数据库地址
        /// </summary>
        public static string SQLIP = ConfigurationManager.AppSettings["SQLIP"];
        /// <summary>
        /// 中心数据库地址、用户及密码(同一用户用于本地数据库)
        /// </summary>
        public static string ServerSQLIP = ConfigurationManager.AppSettings["ServerSQLIP"];
        public static string ServerSQLUser = ConfigurationManager.AppSettings["ServerSQLUser"];
        public static string ServerSQLPassword = ConfigurationManager.AppSettings["ServerSQLPassword"];

        /// <summary>
        /// 非标准考核录像的保存时间(月)
        /// </summary>
        public static int iStoreTimeRequire = int.Parse(ConfigurationManager.AppSettings["iStoreTimeRequire"]);
        /// <summary>
        /// 录像文件、日志文件的清理间隔(小时)
        /// </summary>
        public static int iPlanClearInterval = int.Parse(ConfigurationManager.AppSettings["iPlanClearInterval"]);
        /// <summary>
        /// int.Parse throws when a key is missing or not a number, which surfaces as a
        /// TypeInitializationException on first use of ConfigManager; the same holds for the two
        /// interval settings above.
        /// </summary>
        public static int iPlanClearLogFileInterval = int.Parse(ConfigurationManager.AppSettings["iPlanClearLogFileInterval"]);
        /// <summary>
        /// 存储根目录
        /// </summary>
        public static string strStoreDiskID = ConfigurationManager.AppSettings["strStoreDiskID"];

        /// <summary>
        /// 当前登录的操作员身份
        /// </summary>
        public static string WorkID = string.Empty;
        /// <summary>
        /// Identity fields start as empty strings rather than null.
        /// </summary>
        public static string WorkName = string.Empty;
        public static string Station = string.Empty;

        /// <summary>
        /// 各服务工作时持有的全局信号量
        /// (数据上传线程休眠时也持有一个，故可同时有两个服务工作)
        /// </summary>
        public static Semaphore globalThreadSemaphore = new Semaphore(2, 2);

        /// <summary>
        /// 标准录像备份目录、电子工号牌图片目录及格式、广告视频目录
        /// </summary>
        public static string STDVideoFileBackupPath;
        /// <summary>
        /// These paths and the image format stay null until assigned.
        /// </summary>
        public static string elecWorkCardImgPath;
        public static string ImgFormat;
        public static string ADFilePath;
    }
}
