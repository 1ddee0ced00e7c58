/*
 * Checks that TimeCountService clears the operator's work ID, name and station once the file named
 * by BIMS_INPUT has gone unaccessed for over 20 minutes. Parallel tests are disabled for the
 * assembly because these tests share static settings, databases and files.
 */
using System;
using System.IO;
using System.Threading;
using BIMS_RuntimeObject;
using BIMS_RuntimeService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BIMS_ServerHostClient.Tests
{
    public class TimeCountServiceTest
    {
        [Fact]
        public void ClearsOperatorAfterTwentyMinutesWithoutInput()
        {
            string input = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("BIMS_INPUT", input);
            ConfigManager.WorkID = "1001";
            ConfigManager.WorkName = "张三";
            ConfigManager.Station = "1";

            Assert.True(TimeCountService.StartService());
            Thread.Sleep(12 * 1000);
            Assert.Equal("1001", ConfigManager.WorkID);

            // Twenty-one minutes back passes the limit. The 20-second sleep gives the service time
            // to notice.
            File.SetLastAccessTime(input, DateTime.Now.AddMinutes(-21));
            Thread.Sleep(20 * 1000);
            TimeCountService.StopService();
            Assert.Equal("", ConfigManager.WorkID);
            Assert.Equal("", ConfigManager.WorkName);
            Assert.Equal("", ConfigManager.Station);
            File.Delete(input);
        }
    }
}
