using System.IO;
using Xunit;

namespace SydaVio.Tests
{
    public class UpdateManagerTests
    {
        [Fact]
        public void NewerVersionIsDownloadedVerifiedAndOffered()
        {
            var check = UpdateCheck.Run(UpdateCheck.Manifest("1.7.1.0", UpdateCheck.MsiHash));

            Assert.Equal(UpdateCheck.Msi, File.ReadAllBytes(UpdateCheck.MsiPath));
            string prompt = Assert.Single(check.Dialogs);
            Assert.StartsWith("Update Available:", prompt);
            Assert.Contains("Fixes", prompt);
            Assert.Equal("", check.Installs);
            Assert.False(check.Exited);
        }

        [Fact]
        public void UpdateNowInstallsWithTheInstallerUiAndExits()
        {
            var check = UpdateCheck.Run(UpdateCheck.Manifest("1.7.1.0", UpdateCheck.MsiHash),
                "Update Now");

            Assert.Equal($"msiexec /i {UpdateCheck.MsiPath}\n", check.Installs);
            Assert.True(check.Exited);
        }

        [Theory]
        [InlineData("1.8.0.0", "", true)]
        [InlineData("1.7.0.0", ",\"silent\":true", false)]
        public void ForcedOrSilentUpdateInstallsPassivelyAndExits(string minVersion, string flags,
            bool forced)
        {
            var check = UpdateCheck.Run(UpdateCheck.Manifest("1.8.0.0", UpdateCheck.MsiHash, flags,
                minVersion));

            if (forced)
            {
                string error = Assert.Single(check.Dialogs);
                Assert.StartsWith("Error:", error);
                Assert.Contains("Update required to continue.", error);
            }
            else
            {
                Assert.Empty(check.Dialogs);
            }
            Assert.Equal($"msiexec /i {UpdateCheck.MsiPath} /passive /norestart\n", check.Installs);
            Assert.True(check.Exited);
        }

        [Fact]
        public void WrongHashDeletesTheFileAndShowsTheErrorWithoutInstalling()
        {
            var check = UpdateCheck.Run(UpdateCheck.Manifest("1.7.1.0", new string('0', 64)));

            Assert.False(File.Exists(UpdateCheck.MsiPath));
            Assert.StartsWith("Update Error:", Assert.Single(check.Dialogs));
            Assert.Contains("Hash verification failed", check.Log);
            Assert.Equal("", check.Installs);
            Assert.False(check.Exited);
        }

        [Fact]
        public void BlockShowsTheMaintenanceErrorThenExitsBeforeTheVersionCheck()
        {
            var check = UpdateCheck.Run(UpdateCheck.Manifest("1.7.1.0", UpdateCheck.MsiHash,
                ",\"block\":true"));

            Assert.StartsWith("Maintenance:", Assert.Single(check.Dialogs));
            Assert.True(check.Exited);
            Assert.DoesNotContain("Current version", check.Log);
        }

        [Theory]
        [InlineData("{\"apps\":{\"Other\":{\"version\":\"9.0.0.0\"}}}",
            "Update check failed (no internet or invalid JSON)")]
        [InlineData("{\"apps\":{\"SydaVio\":{\"version\":\"1.7.0.8\",\"minSupportedVersion\":\"1.7.0.0\"}}}",
            "Application is up to date")]
        public void NoEntryOrNoNewerVersionOnlyLogs(string manifest, string logged)
        {
            var check = UpdateCheck.Run(manifest);

            Assert.Contains(logged, check.Log);
            Assert.DoesNotContain("Error fetching", check.Log);
            Assert.Empty(check.Dialogs);
            Assert.False(File.Exists(UpdateCheck.MsiPath));
        }
    }
}
