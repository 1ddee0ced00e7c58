/*
 * Polls the Win32 GetLastInputInfo call from a BackgroundWorker loop and, once no mouse or
 * keyboard input has arrived for 20 minutes, clears the current user identity in ConfigManager.
 * The static constructor wires the worker once. StartService is a no-op when already running, and
 * StopService only requests cancellation, which the loop checks after its first sleep, so stopping
 * can take up to about 20 seconds.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using BIMS_RuntimeObject;

namespace BIMS_RuntimeService
{
    /// <summary>
    /// 无操作监控服务(20秒执行一次服务逻辑)
    /// </summary>
    public class TimeCountService
    {
        private static BackgroundWorker mServiceWorker = null;
        /// <summary>
        /// 获取输入信息 结构体
        /// </summary>
        private struct LASTINPUTINFO
        {    
            /// <summary>
            /// Must hold the struct size (8 bytes) before each call, as GetLastInputInfo requires.
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// Millisecond tick count at the moment of the last input.
            /// </summary>
            public uint dwTime;
        }
        /// <summary>  
        ///  获取最后的输入事件(鼠标，键盘)  
        /// </summary>  
        /// <param name="plii"></param>  
        /// <returns></returns>  
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        /// <summary>
        /// Reused on every poll; only the worker loop touches it.
        /// </summary>
        private static LASTINPUTINFO lastInput = new LASTINPUTINFO();

        static TimeCountService()
        {
            mServiceWorker = new BackgroundWorker();
            mServiceWorker.WorkerSupportsCancellation = true;
            mServiceWorker.WorkerReportsProgress = true;
            mServiceWorker.DoWork += new DoWorkEventHandler(mServiceWorker_DoWork);
            mServiceWorker.ProgressChanged += new ProgressChangedEventHandler(mServiceWorker_ProgressChanged);
            mServiceWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mServiceWorker_RunWorkerCompleted);
        }

        public static bool IsBusy()
        {
            return mServiceWorker.IsBusy;
        }

        /// <summary>
        /// Returns true when already running; false only if RunWorkerAsync throws.
        /// </summary>
        public static bool StartService()
        {
            if (mServiceWorker.IsBusy)
            {
                return true;
            }
            try
            {
                mServiceWorker.RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("执行TimeCountService.StartService()时发生异常：{0}", ex);
                return false;
            }

        }

        /// <summary>
        /// Returns immediately; RunWorkerCompleted logs the stop once the loop sees the request.
        /// </summary>
        public static void StopService()
        {
            if (!mServiceWorker.IsBusy)
            {
                return;
            }
            mServiceWorker.CancelAsync();
        }


        private static void mServiceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Trace.TraceInformation("无操作监控服务已开启");
            while (true)
            {
                Thread.Sleep(10 * 1000);
                if (mServiceWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
                GetLastInputInfo(ref lastInput);
                // Casting TickCount to uint and subtracting unchecked survives the 32-bit wrap:
                // TickCount 1,000 after wrap and dwTime 4,294,966,296 give 2,000 ms.
                long elapsedMs = unchecked((uint)Environment.TickCount - lastInput.dwTime);

                // 20*60*1000 = 1,200,000 ms; while idle, the fields are cleared again on every
                // poll.
                if (elapsedMs >= 20 * 60 * 1000)//用户20分钟无操作
                {
                    //清空当前的用户身份
                    ConfigManager.WorkID = string.Empty;
                    ConfigManager.WorkName = string.Empty;
                    ConfigManager.Station = string.Empty;
                }

                // Two 10-second sleeps make each cycle about 20 seconds.
                Thread.Sleep(10 * 1000);
            }
        }

        /// <summary>
        /// Left empty because progress is never reported.
        /// </summary>
        private static void mServiceWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        private static void mServiceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Trace.TraceInformation("无操作监控服务已停止");
        }

    }

}
