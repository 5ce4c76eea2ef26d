/*
 * Builds WinForms dialogs in code, creating a new fixed-size window centred on screen on every
 * call. Info, success and error notices all go through one shared private builder that varies only
 * the title colour, and info and error play a system sound first. The update prompt returns its
 * dialog result so the caller can decide whether to install. The summary sizes its panel and
 * window from whether an extra line is given. The loading window is the exception: it is shown
 * without blocking and handed back, so the caller must close and dispose it.
 */
using System.Drawing;
using System.Media;
using System.Windows.Forms;

public static class DialogService
{
    // ✅ INFO
    public static void ShowInfo(string message, string title = "Information")
    {
        // The sound plays before the dialog opens because ShowCustom does not return until the
        // window is closed.
        SystemSounds.Asterisk.Play();
        ShowCustom(message, title, Color.DarkBlue);
    }

    // ✅ SUCCESS
    public static void ShowSuccess(string message, string title = "Success")
    {
        // Unlike info and error, no system sound is played here.
        ShowCustom(message, title, Color.DarkGreen);
    }

    // ❌ ERROR
    public static void ShowError(string message, string title = "Error")
    {
        SystemSounds.Hand.Play();
        ShowCustom(message, title, Color.DarkRed);
    }

    // 🔥 REUSABLE CUSTOM DIALOG
    private static void ShowCustom(string message, string title, Color titleColor)
    {
        // The same title string feeds both the caption bar and the large title label, so it
        // appears twice, and TopMost keeps the notice above other windows.
        Form form = new Form
        {
            Text = title,
            Size = new Size(500, 250),
            StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.White,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            TopMost = true
        };

        Label lblTitle = new Label
        {
            Dock = DockStyle.Top,
            Height = 60,
            Font = new Font("Segoe UI", 16, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = titleColor,
            Text = title
        };

        // Fill docking takes whatever client area the top-docked title leaves, so a long message
        // stays centred inside that area rather than resizing the form.
        Label lblMsg = new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 11),
            TextAlign = ContentAlignment.MiddleCenter,
            Text = message
        };

        // The button is placed by absolute coordinates: Left 200 plus width 100 reaches 300,
        // roughly centred in the 500-pixel window, and Top 150 keeps it inside the 250-pixel
        // height.
        Button btnOk = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            Width = 100,
            Height = 35,
            Top = 150,
            Left = 200
        };

        form.Controls.Add(lblTitle);
        form.Controls.Add(lblMsg);
        form.Controls.Add(btnOk);
        // The button overlaps the fill-docked message label, so bringing it to the front keeps it
        // visible and clickable.
        btnOk.BringToFront();

        // AcceptButton lets Enter press OK, and the button's DialogResult of OK is what ends
        // ShowDialog.
        form.AcceptButton = btnOk;
        // A form shown modally is hidden, not disposed, when it closes, so the using block
        // releases it once ShowDialog returns.
        using (form)
            form.ShowDialog();
    }

    /// <summary>
    /// Returns a form that is already visible, and nothing here closes it, so the caller owns it.
    /// ControlBox is false, so the user gets no close button.
    /// </summary>
    public static Form ShowLoading(string message, string title = "Please Wait")
    {
        Form form = new Form
        {
            Text = title,
            Size = new Size(450, 220),
            StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.White,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ControlBox = false,
            TopMost = true
        };

        Label lblTitle = new Label
        {
            Dock = DockStyle.Top,
            Height = 60,
            Font = new Font("Segoe UI", 16, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.DarkBlue,
            Text = title
        };

        Label lblMsg = new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 11),
            TextAlign = ContentAlignment.MiddleCenter,
            Text = message
        };

        // Marquee style animates continuously without a value, so no progress has to be reported.
        // Left 70 plus width 300 reaches 370 in the 450-pixel window.
        ProgressBar bar = new ProgressBar
        {
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 30,
            Width = 300,
            Height = 25,
            Top = 130,
            Left = 70
        };

        form.Controls.Add(lblTitle);
        form.Controls.Add(lblMsg);
        form.Controls.Add(bar);
        // As in ShowCustom, the bar overlaps the fill-docked message label and must be brought to
        // the front to be seen.
        bar.BringToFront();

        form.Show(); // ⚠️ non-blocking
        // Show returns at once, so DoEvents processes pending messages and paints the window
        // before the caller starts its work on this thread.
        Application.DoEvents();

        return form;
    }

    /// <summary>
    /// Returns Yes for Update Now and No for Later. Closing from the title bar gives Cancel, the
    /// usual result when a form closes with no DialogResult set.
    /// </summary>
    public static DialogResult ShowUpdate(string message, string changelog, bool isMandatory)
    {
        SystemSounds.Asterisk.Play();

        Form form = new Form
        {
            Text = "Update Available",
            Size = new Size(550, 350),
            StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.White,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false
        };

        // Title
        Label lblTitle = new Label
        {
            Text = "🔄 New Update Available",
            Dock = DockStyle.Top,
            Height = 70,
            Font = new Font("Segoe UI", 18, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.FromArgb(0, 120, 215)
        };

        // Message
        Label lblMsg = new Label
        {
            Text = message,
            Top = 80,
            Left = 20,
            Width = 500,
            Height = 30,
            Font = new Font("Segoe UI", 10)
        };

        // Changelog
        TextBox txt = new TextBox
        {
            Text = changelog,
            Top = 120,
            Left = 20,
            Width = 500,
            Height = 100,
            Multiline = true,
            ReadOnly = true,
            BorderStyle = BorderStyle.FixedSingle
        };

        // Buttons
        Button btnUpdate = new Button
        {
            Text = "Update Now",
            Width = 140,
            Height = 40,
            Top = 240,
            Left = 130,
            BackColor = Color.FromArgb(0, 153, 51),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };

        Button btnLater = new Button
        {
            Text = "Later",
            Width = 140,
            Height = 40,
            Top = 240,
            Left = 290
        };

        // Setting DialogResult on a modal form ends ShowDialog with that value, and it is what
        // this method returns.
        btnUpdate.Click += (s, e) =>
        {
            form.DialogResult = DialogResult.Yes;
            form.Close();
        };

        btnLater.Click += (s, e) =>
        {
            form.DialogResult = DialogResult.No;
            form.Close();
        };

       
        // 🚨 Mandatory update
        if (isMandatory)
        {
            btnLater.Visible = false;
            // With Later hidden, Update Now is the only choice, so it is recentred: for client
            // width W, Left becomes (W - 140) / 2.
            btnUpdate.Left = (form.ClientSize.Width - btnUpdate.Width) / 2;
        }

        form.Controls.Add(lblTitle);
        form.Controls.Add(lblMsg);
        form.Controls.Add(txt);
        form.Controls.Add(btnUpdate);
        form.Controls.Add(btnLater);

        // The result is read before the using block disposes the form.
        using (form)
            return form.ShowDialog();
    }


    // ✅ SUMMARY
    public static void ShowSummary(int success, int fail, string extraMessage = "")
    {
        Form form = new Form
        {
            Text = "Signing Summary",
            Size = new Size(600, 420),
            StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.White,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false
        };

        // 🔥 TITLE
        Label lblTitle = new Label
        {
            Text = "🎉 Signing Completed!",
            Dock = DockStyle.Top,
            Height = 80,
            Font = new Font("Segoe UI", 20, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.FromArgb(0, 150, 0)
        };

        // 📦 GENERIC BOX (dynamic height)
        Panel box = new Panel
        {
            Width = 460,
            Height = string.IsNullOrEmpty(extraMessage) ? 110 : 150,
            BackColor = Color.FromArgb(245, 250, 245),
            BorderStyle = BorderStyle.FixedSingle
        };

        // Centres the box using ClientSize, which excludes the borders. lblTitle.Bottom is the
        // title's height, 80, as the label still sits at Top 0, so the box Top becomes 90.
        box.Left = (form.ClientSize.Width - box.Width) / 2;
        box.Top = lblTitle.Bottom + 10;

        // Child positions are relative to the box. Success sits at Top 10, fail at 50 and the
        // optional extra line at 90, each 420 wide inside the 460-wide box, which is 110 tall for
        // two lines and 150 with the extra line.
        Label lblSuccess = new Label
        {
            Text = $"✔ Successful Documents : {success}",
            Width = 420,
            Height = 35,
            Top = 10,
            Left = 15,
            Font = new Font("Segoe UI", 12, FontStyle.Bold),
            ForeColor = Color.Green
        };

        // The fail line turns red only for a non-zero count, so a clean run shows both lines in
        // green.
        Label lblFail = new Label
        {
            Text = $"✖ Failed Documents     : {fail}",
            Width = 420,
            Height = 35,
            Top = 50,
            Left = 15,
            Font = new Font("Segoe UI", 12, FontStyle.Bold),
            ForeColor = fail == 0 ? Color.Green : Color.Red
        };

        box.Controls.Add(lblSuccess);
        box.Controls.Add(lblFail);

        // 🔥 EXTRA MESSAGE (OPTIONAL)
        if (!string.IsNullOrEmpty(extraMessage))
        {
            // With the box at height 150, this line runs from Top 90 to 120 and stays inside the
            // box.
            Label lblExtra = new Label
            {
                Text = "⏱ " + extraMessage,
                Width = 420,
                Height = 30,
                Top = 90, // fixed position
                Left = 15,
                Font = new Font("Segoe UI", 10, FontStyle.Italic),
                ForeColor = Color.FromArgb(80, 80, 80)
            };

            box.Controls.Add(lblExtra);
        }

        // 💬 FINAL MESSAGE
        Label lblMsg = new Label
        {
            Text = fail == 0
                ? "All documents signed successfully 👍"
                : "Some documents failed. Please review.",
            Width = 500,
            Height = 35,
            Top = box.Bottom + 20,
            Left = (form.ClientSize.Width - 500) / 2,
            Font = new Font("Segoe UI", 10),
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.Gray
        };

        // ✅ OK BUTTON
        Button btnOk = new Button
        {
            Text = "OK",
            Width = 130,
            Height = 40,
            Font = new Font("Segoe UI", 11, FontStyle.Bold),
            BackColor = Color.FromArgb(0, 153, 51),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
        };
        // With the flat border removed, the green fill alone outlines the button.
        btnOk.FlatAppearance.BorderSize = 0;

        btnOk.Left = (form.ClientSize.Width - btnOk.Width) / 2;
        // Each element is stacked below the one above. Without an extra message the box spans 90
        // to 200, the message 220 to 255 and the button 275 to 315, so the form height becomes 315
        // + 70 = 385. With the extra line it becomes 425.
        btnOk.Top = lblMsg.Bottom + 20;

        // Clicking OK only closes the form, since this method returns no result.
        btnOk.Click += (s, e) => form.Close();

        form.Controls.Add(lblTitle);
        form.Controls.Add(box);
        form.Controls.Add(lblMsg);
        form.Controls.Add(btnOk);

        form.AcceptButton = btnOk;

        // adjust height dynamically
        form.Height = btnOk.Bottom + 70;

        using (form)
            form.ShowDialog();
    }
}
