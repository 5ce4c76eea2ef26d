using System;
using System.Windows.Forms;

namespace SydaVio
{
    internal static class Program
    {
        /// <summary>
        /// Lists the connected supported tokens in the main window, then checks for updates once
        /// the window is shown, because UpdateManager shows no dialog while no form is open.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            Form form = new Form { Text = "SydaVio" };
            ListBox list = new ListBox { Dock = DockStyle.Fill };

            foreach (string token in UsbTokenScanner.ScanConnectedTokens())
                list.Items.Add(token);

            form.Controls.Add(list);
            form.Shown += async (s, e) => await new UpdateManager().StartAsync();

            Application.Run(form);
        }
    }
}
