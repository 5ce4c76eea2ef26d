using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SydaVio.Tests
{
    public class DialogServiceTests
    {
        private static Control ControlAtPlaceOf(Form form, Control control) =>
            form.GetChildAtPoint(new Point(control.Left + control.Width / 2,
                control.Top + control.Height / 2));

        private static Button ButtonOf(Form form, string text) =>
            form.Controls.OfType<Button>().Single(b => b.Text == text);

        [Fact]
        public void MessageDialogOkButtonIsOnTopAndClosesTheDialog()
        {
            Control atOk = null;
            UiThread.Run(() => DialogService.ShowInfo("Token found"), dialog =>
            {
                Button ok = ButtonOf(dialog, "OK");
                atOk = ControlAtPlaceOf(dialog, ok);
                // Clicks what lies at the button's place; a covered button is clicked directly,
                // so that the dialog still closes.
                ((atOk as Button) ?? ok).PerformClick();
            });

            Assert.IsType<Button>(atOk);
        }

        [Fact]
        public void LoadingDialogShowsItsProgressBar()
        {
            UiThread.Run(() =>
            {
                using (Form loading = DialogService.ShowLoading("Signing..."))
                {
                    Assert.True(loading.Visible);
                    ProgressBar bar = loading.Controls.OfType<ProgressBar>().Single();
                    Assert.Same(bar, ControlAtPlaceOf(loading, bar));
                }
            }, dialog => { });
        }

        [Theory]
        [InlineData(false, "Update Now", DialogResult.Yes)]
        [InlineData(false, "Later", DialogResult.No)]
        [InlineData(true, "Update Now", DialogResult.Yes)]
        public void UpdatePromptReturnsTheAnswerAndHidesLaterWhenMandatory(bool mandatory,
            string button, DialogResult expected)
        {
            DialogResult result = DialogResult.None;
            bool laterVisible = false;
            UiThread.Run(() => result = DialogService.ShowUpdate("A new version", "Fixes", mandatory),
                dialog =>
                {
                    laterVisible = ButtonOf(dialog, "Later").Visible;
                    ButtonOf(dialog, button).PerformClick();
                });

            Assert.Equal(expected, result);
            Assert.Equal(!mandatory, laterVisible);
        }

        [Fact]
        public void SummaryShowsBothCountsAndTheExtraLineAndOkClosesIt()
        {
            var texts = new List<string>();
            UiThread.Run(() => DialogService.ShowSummary(3, 1, "Took 2 s"), dialog =>
            {
                texts.AddRange(dialog.Controls.Cast<Control>()
                    .SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
                    .Select(c => c.Text));
                ButtonOf(dialog, "OK").PerformClick();
            });

            Assert.Contains("✔ Successful Documents : 3", texts);
            Assert.Contains("✖ Failed Documents     : 1", texts);
            Assert.Contains("⏱ Took 2 s", texts);
        }
    }
}
