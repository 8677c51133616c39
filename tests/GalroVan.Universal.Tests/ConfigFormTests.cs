/*
 * Drives the WinForms settings dialog Config on real forms. Each test instance gets a fresh
 * database folder and blanks DatabaseType and PathToDatabase in the shared IniFileController
 * instance, so any value read back from the ini comes from that test alone. Switching the provider
 * radio buttons is checked on a shown dialog. Verify runs inside a modal ShowDialog, where two
 * timers on the dialog's message loop type the path, press the button and read and close the
 * message box it raises.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.DataProvider;
using VelvaTo.DataProvider.Forms;
using Xunit;

namespace GalroVan.Universal.Tests
{
    /// <summary>
    /// The settings dialog, made as Service.Init makes it. Its Verify shows the result in a message
    /// box; the test reads the text of that box and closes it as a user would.
    /// </summary>
    public class ConfigFormTests : IDisposable
    {
        private readonly string _directory = UniversalService.NewDirectory();
        /// <summary>
        /// GetInstance hands back one shared controller that the dialog's Verify also writes to,
        /// hence the reset in the constructor.
        /// </summary>
        private readonly IniFileController _ini = IniFileController.GetInstance();

        public ConfigFormTests()
        {
            foreach (var key in new[] { "DatabaseType", "PathToDatabase" })
                _ini.Write(key, string.Empty);
        }

        private static Config NewConfig() => new Config(new SmartAppInitParameters(string.Empty, UniversalService.AppName, "1.0.0", false, true, false, false));

        /// <summary>
        /// Searches child controls recursively and demands exactly one match, so a renamed or
        /// duplicated control fails at once.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void The_provider_buttons_switch_the_panel_and_the_size()
        {
            using (var config = NewConfig())
            {
                // Show is enough here: visibility and size follow the radio buttons without a
                // modal loop.
                config.Show();
                Assert.True(Find<Control>(config, "ConfigSQLite").Visible);
                // SQLite is the selected provider on a fresh dialog whose ini keys are blank.
                Assert.Equal(config.SizeSQLLite, config.Size);

                // Setting Checked runs the button's change handler just as a click would.
                Find<RadioButton>(config, "RbSQLServer").Checked = true;
                Assert.Equal((false, true, false), (Find<Control>(config, "ConfigSQLite").Visible, Find<Control>(config, "ConfigSQLServer").Visible, Find<Control>(config, "ConfigOracle").Visible));
                Assert.Equal(config.SizeSQLServer, config.Size);

                Find<RadioButton>(config, "RbOracle").Checked = true;
                Assert.Equal((false, false, true), (Find<Control>(config, "ConfigSQLite").Visible, Find<Control>(config, "ConfigSQLServer").Visible, Find<Control>(config, "ConfigOracle").Visible));
                Assert.Equal(config.SizeOracle, config.Size);
                Assert.Equal(VelvaTo.Core.Enums.Enums.DatabaseTypeUniversal.Oracle, config.DatabaseType);
            }
        }

        [Fact]
        public void Verify_with_a_good_SQLite_path_saves_the_settings_and_closes_with_OK()
        {
            var db = UniversalService.CreateDatabase(_directory);
            using (var config = NewConfig())
            {
                var (result, message, openAfterVerify) = VerifyInDialog(config, db);

                // A successful Verify closes the dialog itself with OK, so the press handler finds
                // it already closed.
                Assert.False(openAfterVerify);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal("Initialization successful. Database is valid.", message);
                Assert.IsType<VelvaTo.SQLite.SmartApp>(config.SmartApp);
            }
            // Read after the dialog is disposed, showing the values were saved to the ini and not
            // only held by the form.
            Assert.Equal(("SQLite", db), (_ini.Read("DatabaseType"), _ini.Read("PathToDatabase")));
            // A separate check reads the same saved settings and accepts them.
            Assert.Equal(HttpStatusCode.OK, LocalConfigVerifier.Verify(UniversalService.AppName).Status);
        }

        [Fact]
        public void Verify_with_an_empty_path_shows_the_engines_message_and_the_dialog_stays_open()
        {
            using (var config = NewConfig())
            {
                var (result, message, openAfterVerify) = VerifyInDialog(config, string.Empty);

                // The engine's error keeps the dialog open, so the helper closes it and ShowDialog
                // returns Cancel.
                Assert.True(openAfterVerify);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Equal("Parameter PathToDatabase cannot be empty.", message);
                Assert.Null(config.SmartApp);
            }
            Assert.Equal(string.Empty, _ini.Read("DatabaseType"));
        }

        /// <summary>
        /// Shows the dialog, types the path and presses Verify; the message box it shows is read and
        /// closed. A dialog still open after that is closed by the test (Cancel).
        /// </summary>
        private static (DialogResult, string, bool) VerifyInDialog(Config config, string path)
        {
            string message = null;
            var openAfterVerify = false;
            // WinForms timers tick on the UI thread within ShowDialog's message loop, the only
            // place code can run while the modal call blocks.
            var press = new Timer { Interval = 100 };
            var answer = new Timer { Interval = 100 };
            // PerformClick blocks until Verify's message box closes; the answer timer, started
            // just before, ticks inside that box's own loop and closes it, after which the
            // dialog's state is read.
            press.Tick += (sender, e) =>
            {
                press.Stop();
                answer.Start();
                Find<TextBox>(config, "TxtPathToDatabase").Text = path;
                Find<Button>(config, "ButtonVerify").PerformClick();
                // A visible form with DialogResult None means Verify did not close the dialog.
                openAfterVerify = config.Visible && config.DialogResult == DialogResult.None;
                if (openAfterVerify)
                    config.Close();
            };
            answer.Tick += (sender, e) =>
            {
                // The box is matched by its type name and its text read from a non-public field
                // through reflection.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                // Until Verify raises the box the tick returns and the timer keeps running.
                if (box == null)
                    return;
                answer.Stop();
                message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            press.Start();
            var result = config.ShowDialog();
            press.Dispose();
            answer.Dispose();
            return (result, message, openAfterVerify);
        }

        public void Dispose()
        {
            // A failed deletion is ignored, for instance when a database file is still open.
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }
    }
}
