/*
 * Reads a remote JSON manifest entry for this application and, according to its flags and
 * versions, shows a server message, blocks the app, or downloads and installs an MSI update.
 * StartAsync drives the flow: fetch the entry, handle the message and block flags, then compare
 * the hard-coded current version with the minimum and latest versions. When an update is due, it
 * downloads through EnsureDownloaded and hands off to HandlePostDownload. Download and install
 * both use the single path from GetTempPath, and the file's SHA-256 must match the manifest before
 * use. Dialogs in StartAsync and HandlePostDownload run on the first open form's thread, and
 * starting an installer exits the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace SydaVio
{
    internal class UpdateManager
    {
        private readonly string updateUrl;
        private readonly string appId;

        public UpdateManager()
        {
            // The environment variable overrides the manifest address, and the built-in address is
            // used only when the variable is unset.
            updateUrl = Environment.GetEnvironmentVariable("SYDAVIO_UPDATE_URL") ?? "https://updates.example/Production/updates.json";
            appId = "SydaVio";
        }

        private Version GetCurrentVersion()
        {
            // The version comparisons in StartAsync use this literal, not the assembly version.
            return new Version("1.7.0.8");
        }

        public async Task StartAsync()
        {
            OPPLogger.Log("Update check started");

            var app = await GetUpdateInfoAsync(updateUrl, appId);

            // A null result covers every failure in GetUpdateInfoAsync: a network error, a
            // timeout, unreadable JSON or no entry for this app id.
            if (app == null)
            {
                OPPLogger.Log("Update check failed (no internet or invalid JSON)");
                return;
            }
            
            // The message is shown before the block check, so a blocked app can show both the
            // server message and the maintenance notice.
            if (app.showMessage)
            {
                OPPLogger.Log("Showing server message");

                string msg = !string.IsNullOrWhiteSpace(app.message)
                    ? app.message
                    : "Information from server.";

                ShowUI(() => DialogService.ShowInfo(msg, "Information"));
            }

            // 🚫 Block check
            if (app.block)
            {
                OPPLogger.Log("App blocked via config");

                // Exit is requested inside the UI action, after the error dialog is dismissed. If
                // no form is open, ShowUI runs nothing and the app keeps running.
                ShowUI(() =>
                {
                    DialogService.ShowError(
                        "Application is under maintenance. Please try again later.",
                        "Maintenance"
                    );

                    Application.Exit();
                });

                return;
            }

            // 🔢 Version check
            Version currentVersion = GetCurrentVersion();
            Version latestVersion = new Version(app.version);
            Version minVersion = new Version(app.minSupportedVersion);

            OPPLogger.Log($"Current version: {currentVersion}, Latest: {latestVersion}");

            // 🚨 Force update (below min version)
            if (currentVersion < minVersion)
            {
                OPPLogger.Log("Minimum version not supported. Forcing update.");

                if (!await EnsureDownloaded(app))
                        return;

                // Setting mandatory sends HandlePostDownload into the mandatory branch whatever
                // the manifest said, unless silent is also set, because silent is tested first.
                app.mandatory = true;
                HandlePostDownload(app);
                return;
            }

            // 🔄 Normal update
            if (latestVersion > currentVersion)
            {
                OPPLogger.Log("Update available. Starting download...");

                if (!await EnsureDownloaded(app))
                        return;
            
                // Here the manifest's own mandatory flag decides whether the user is asked.
                HandlePostDownload(app);
            }
            else
            {
                OPPLogger.Log("Application is up to date");
            }
        }
        
        private async Task<AppInfo> GetUpdateInfoAsync(string url, string appId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // After ten seconds the request fails into the catch block, which returns
                    // null.
                    client.Timeout = TimeSpan.FromSeconds(10);

                    string json = await client.GetStringAsync(url);

                    Root data = JsonConvert.DeserializeObject<Root>(json);

                    // The app id is looked up as a dictionary key, and the default string comparer
                    // matches keys case-sensitively.
                    if (data == null || data.apps == null || !data.apps.ContainsKey(appId))
                        return null;

                    return data.apps[appId];
                }
            }
            catch (Exception ex)
            {
                OPPLogger.Log("Error fetching update JSON: " + ex.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Returns true when the file at the fixed path matches the manifest hash. An earlier
        /// download that already matches is reused and not fetched again.
        /// </summary>
        private async Task<bool> EnsureDownloaded(AppInfo app)
        {
            string tempPath = GetTempPath();

            if (File.Exists(tempPath))
            {
                // CalculateSHA256 yields lowercase hex with no separators and the comparison is
                // ordinal, so the manifest hash must use the same form to match.
                if (CalculateSHA256(tempPath) == app.hash)
                {
                    OPPLogger.Log("Update already verified");
                    return true;
                }

                File.Delete(tempPath);
                OPPLogger.Log("Old update file deleted (hash mismatch)");
            }

            OPPLogger.Log("Downloading update...");
            using (HttpClient client = new HttpClient())
            {
                byte[] data = await client.GetByteArrayAsync(app.url);
                // The whole installer is held in memory before it is written, and it replaces any
                // file already at the path.
                File.WriteAllBytes(tempPath, data);
            }
            
            OPPLogger.Log("Download completed. Verifying hash...");

            if (CalculateSHA256(tempPath) != app.hash)
            {
                File.Delete(tempPath);
                OPPLogger.Log("Hash verification failed,MSI Deleted");

                DialogService.ShowError(
                    "Downloaded MSI verification Failed and was removed.\n\nPlease contact support.",
                    "Update Error");

                // Returning false after the file is removed stops StartAsync before any install
                // step.
                return false;
            }

            OPPLogger.Log("Update file verified successfully");
            return true;
        }
        
        private void HandlePostDownload(AppInfo app)
        {
            string path = GetTempPath();

            ShowUI(() =>
            {
                // Silent is tested first, so a silent update installs without any dialog even when
                // it is mandatory.
                if (app.silent)
                {
                    OPPLogger.Log("Silent install");
                    StartInstallerAndWait(path, app);
                }
                else if (app.mandatory)
                {
                    OPPLogger.Log("Mandatory update");

                    // The notice blocks until dismissed, and installation then starts with no
                    // option to decline.
                    DialogService.ShowError("Update required to continue.", "Error");
                    StartInstallerAndWait(path, app);
                }
                else
                {
                    // Passing false keeps the Later button. Any result other than Yes leaves the
                    // verified file in place, so the next check can reuse it by hash.
                    var result = DialogService.ShowUpdate(
                        "A new version is available.",
                        app.changelog ?? "",
                        false
                    );

                    if (result == DialogResult.Yes)
                    {
                        StartInstallerAndWait(path, app);
                    }
                }
            });
        }
        
        private void StartInstallerAndWait(string path, AppInfo app)
        {
            // If the file is missing, nothing is started and the application keeps running.
            if (!File.Exists(path))
            {
                OPPLogger.Log("MSI not found, skipping install");
                return;
            }
            string args;

            if (app.silent)
            {
                // 🔥 Completely silent, no UI
                args = $"/i \"{path}\" /passive /norestart";
            }
            else if (app.mandatory)
            {
                // 🔥 Force install without user choice
                args = $"/i \"{path}\" /passive /norestart";
            }
            else
            {
                // Normal install (UI shown)
                args = $"/i \"{path}\"";
            }
            
            Process.Start(new ProcessStartInfo
            {
                FileName = "msiexec",
                Arguments = args,
                UseShellExecute = true
            });

            // The code does not wait for msiexec to finish. It sleeps one second and then asks the
            // application to exit.
            System.Threading.Thread.Sleep(1000);
            Application.Exit();
        }

        private string GetTempPath() => OPPLogger.GetFile("LordeNiaTokensUtility.msi");
        
        private string CalculateSHA256(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                var hash = sha.ComputeHash(stream);
                // BitConverter produces dash-separated uppercase pairs, so removing the dashes and
                // lowering the case gives a 64-character lowercase hex string.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
        private void ShowUI(Action action)
        {
            // UI work is routed through the first open form, and with no open form the action is
            // dropped. Invoke blocks the caller until the action finishes on the UI thread,
            // including any modal dialog in it.
            if (Application.OpenForms.Count > 0)
            {
                var form = Application.OpenForms[0];

                if (form.InvokeRequired)
                    form.Invoke(action);
                else
                    action();
            }
        }
        /// <summary>
        /// Mirrors the manifest's top level: a map from app id to its update entry.
        /// </summary>
        public class Root
        {
            public Dictionary<string, AppInfo> apps { get; set; }
        }

        /// <summary>
        /// The version fields are strings that StartAsync parses, url is the installer download
        /// address, and hash is compared as lowercase hex.
        /// </summary>
        public class AppInfo
        {
            public string version { get; set; }
            public string minSupportedVersion { get; set; }
            public string url { get; set; }
            public bool mandatory { get; set; }
            public bool silent { get; set; }
            public bool block { get; set; }
            public bool showMessage { get; set; }
            public string message { get; set; }
            public string changelog { get; set; }
            public string hash { get; set; }
        }
    }
}
