/*
 * A console host that loads local data, starts the timing, clearing, backup and upload services,
 * and stops them in reverse order after a line is read from standard input.
 */
using System;
using BIMS_RuntimeService;

namespace BIMS_ServerHostClient
{
    class Program
    {
        /// <summary>
        /// 启动各运行服务，按回车键停止
        /// </summary>
        static void Main(string[] args)
        {
            TimeCountService.StartService();
            DataClearService.StartService();
            MySQLDBAutoBackupService.Start();
            SQLServiceHARFS.load_data_from_local();
            SQLServiceHARFS.thread_upload_start();

            Console.ReadLine();

            SQLServiceHARFS.thread_upload_stop();
            MySQLDBAutoBackupService.Stop();
            DataClearService.StopService();
            TimeCountService.StopService();
        }
    }
}
