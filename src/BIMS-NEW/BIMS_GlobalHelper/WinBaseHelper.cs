/*
 * Reports whether at least one local process has the given name, which excludes the .exe
 * extension.
 */
using System.Diagnostics;

namespace BIMS_GlobalHelper.GHelper_WinBase
{
    public static class WinBaseHelper
    {
        /// <summary>
        /// 指定名称的进程是否在运行
        /// </summary>
        public static bool ProcessIsRunning(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }
    }
}
