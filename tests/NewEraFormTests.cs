/*
 * Tests NewEraForm by clicking its OK and Cancel buttons and checking three results: the message
 * box shown, the NEXT_HEISEI registry value, and whether the form was disposed. Each test first
 * calls a shell stub to set up the conditions it needs, such as "install" or "run". The registry
 * points at a fresh temporary directory per test run. The constructor clears the key before each
 * test. Click captures any message box the click raises.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NewEra;
using Xunit;

namespace NewEraSetting.Tests
{
    public class NewEraFormTests : IDisposable
    {
        private const string REGISTRY_PATH = @"SOFTWARE\Zalritra\Kouteizu";
        private static readonly string Stub = Path.GetFullPath(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/kouteizu.sh"));
        private readonly NewEraForm form = new NewEraForm();

        /// <summary>
        /// The MONO_REGISTRY_PATH variable is set once in the static constructor, before any
        /// registry access, so registry reads and writes land in an empty temporary directory for
        /// this run.
        /// </summary>
        static NewEraFormTests() => Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);

        public NewEraFormTests()
        {
            // xUnit builds a new instance for each test, so every test starts without the key
            // tree; passing false means a missing tree is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Zalritra", false);
            this.form.Show();
        }

        public void Dispose() => this.form.Dispose();

        private static void StandIn(string job) => Process.Start("sh", Stub + " " + job).WaitForExit();

        private static object EraValue() => Registry.LocalMachine.OpenSubKey(REGISTRY_PATH)?.GetValue("NEXT_HEISEI");

        // Clicks the button and returns the title and text of the message box it shows.
        private string[] Click(string button)
        {
            string[] box = null;
            // A modal message box runs a nested message loop inside PerformClick, so this
            // UI-thread timer still ticks while the click is blocked. It checks for the box every
            // 100 ms.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than the tested one is taken to be the message box; the text
                // is read from its private msgbox_text field through reflection.
                var shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != this.form);
                if (shown == null) return;
                timer.Stop();
                box = new[] { shown.Text, (string)shown.GetType()
                    .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shown) };
                shown.Close();
            };
            timer.Start();
            ((Button)this.form.Controls.Find(button, true)[0]).PerformClick();
            timer.Stop();
            // Stays null when no box appeared, which the Cancel test relies on.
            return box;
        }

        [Fact]
        public void OkWhenInstalledWritesTheEraAndCloses()
        {
            StandIn("install");
            Assert.Equal(new[] { "Information", "The new era is set." }, this.Click("okButton"));
            Assert.Equal("令和_令_Reiwa_R", EraValue());
            Assert.True(this.form.IsDisposed);
        }

        [Fact]
        public void OkWhenNotInstalledRefuses()
        {
            Assert.Equal(new[] { "System Error", "The application is not installed." }, this.Click("okButton"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(REGISTRY_PATH));
            Assert.False(this.form.IsDisposed);
        }

        [Fact]
        public void OkWhileRunningRefuses()
        {
            StandIn("install");
            StandIn("run");
            try
            {
                // Waits up to 5000 ms for the stub's process to appear, so the click sees the
                // application as running.
                SpinWait.SpinUntil(() => Process.GetProcessesByName("KOUTEIZU").Length > 0, 5000);
                Assert.Equal(new[] { "System Error", "The application is running. Close it and try again." },
                    this.Click("okButton"));
                Assert.Null(EraValue());
            }
            finally
            {
                // Kills the process by exact name and waits for it to exit, so it cannot make
                // later tests report a running application.
                Process.Start("pkill", "-x KOUTEIZU").WaitForExit();
                SpinWait.SpinUntil(() => Process.GetProcessesByName("KOUTEIZU").Length == 0, 5000);
            }
        }

        [Fact]
        public void CancelClosesAndWritesNothing()
        {
            StandIn("install");
            Assert.Null(this.Click("cancelButton"));
            Assert.True(this.form.IsDisposed);
            Assert.Null(EraValue());
        }
    }
}
