using System;
using System.IO;
using Xunit;

namespace SydaVio.Tests
{
    public class UsbTokenScannerTests
    {
        [Fact]
        public void ScanFindsEachConnectedSupportedTokenOnce()
        {
            string devices = Path.GetTempFileName();
            File.WriteAllLines(devices, new[]
            {
                @"USB\VID_0529&PID_0620&REV_0100",
                @"USB\VID_046D&PID_C077&REV_7200",
                @"USB\VID_0529&PID_0620&REV_0100",
                @"USB\VID_096E&PID_0807&REV_0100"
            });
            Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", devices);

            var found = UsbTokenScanner.ScanConnectedTokens();

            Assert.Equal(new[] { "VID_0529&PID_0620", "VID_096E&PID_0807" }, found);
            File.Delete(devices);
        }
    }
}
