using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydaVio.Tests
{
    /// <summary>
    /// Runs the update check as Program joins it: a form whose Shown awaits StartAsync, inside
    /// Application.Run on the tests' UI thread, against a manifest served on 127.0.0.1. Each
    /// dialog is answered with OK, the update prompt with promptAnswer. The msiexec stand-in in
    /// stubs/ is on PATH, and Installs holds the lines it logged.
    /// </summary>
    internal sealed class UpdateCheck
    {
        public static readonly byte[] Msi = Encoding.ASCII.GetBytes("placeholder installer");
        public static readonly string MsiHash = string.Concat(
            SHA256.Create().ComputeHash(Msi).Select(b => b.ToString("x2")));
        public static readonly string MsiPath = OPPLogger.GetFile("LordeNiaTokensUtility.msi");

        public readonly List<string> Dialogs = new List<string>();
        public bool Exited;
        public string Log;
        public string Installs;
        private Form main;

        static UpdateCheck()
        {
            Environment.SetEnvironmentVariable("PATH",
                UiThread.Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>The manifest with one SydaVio entry; {url} becomes the served MSI's URL.</summary>
        public static string Manifest(string version, string hash, string flags = "",
            string minVersion = "1.7.0.0") =>
            "{\"apps\":{\"SydaVio\":{\"version\":\"" + version + "\",\"minSupportedVersion\":\"" +
            minVersion + "\",\"url\":\"{url}\",\"hash\":\"" + hash + "\",\"changelog\":\"Fixes\"" +
            flags + "}}}";

        public static UpdateCheck Run(string manifest, string promptAnswer = "Later")
        {
            var check = new UpdateCheck();
            File.Delete(MsiPath);
            string logPath = OPPLogger.GetFile("SydaVio.log");
            File.AppendAllText(logPath, "");
            int logStart = File.ReadAllText(logPath).Length;
            string installLog = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", installLog);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(baseUrl);
                listener.Start();
                string served = manifest.Replace("{url}", baseUrl + "SydaVio.msi");
                new Thread(() => Serve(listener, served)) { IsBackground = true }.Start();
                Environment.SetEnvironmentVariable("SYDAVIO_UPDATE_URL", baseUrl + "updates.json");

                UiThread.Run(check.ShowMainForm, dialog => check.Answer(dialog, promptAnswer));
            }

            check.Log = File.ReadAllText(logPath).Substring(logStart);
            check.Installs = File.ReadAllText(installLog);
            File.Delete(installLog);
            return check;
        }

        private static void Serve(HttpListener listener, string manifest)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                byte[] body = context.Request.Url.AbsolutePath == "/updates.json"
                    ? Encoding.UTF8.GetBytes(manifest)
                    : Msi;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private void ShowMainForm()
        {
            main = new Form { Text = "SydaVio" };
            main.FormClosing += (s, e) => Exited |= e.CloseReason == CloseReason.ApplicationExitCall;
            main.Shown += async (s, e) =>
            {
                await new UpdateManager().StartAsync();
                if (!Exited)
                    main.Close();
            };
            Application.Run(main);
        }

        private void Answer(Form dialog, string promptAnswer)
        {
            if (dialog == main)
                return;

            Dialogs.Add(dialog.Text + ": " + string.Join(" | ",
                dialog.Controls.Cast<Control>().Select(c => c.Text)));
            string button = dialog.Text == "Update Available" ? promptAnswer : "OK";
            dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }
    }
}
