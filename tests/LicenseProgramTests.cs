/*
 * Runs the licence program's non-public Main in this process by reflection and drives its window
 * from a Windows Forms timer. The test then checks that the licence typed into that window is what
 * LicenseManager.GetLicense reads back. It is the only test that stores a licence, so its finally
 * block removes the value, and the key if it is left empty.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard;
using Microsoft.Win32;
using Xunit;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// Job 7: SetGalsaZaWebDAVServerLicense runs the registration wizard, which stores the
    /// licence that the wizard reads. The only test that stores a licence, and it removes it.
    /// </summary>
    [Collection("Registry and windows")]
    public class LicenseProgramTests
    {
        private static int Main(params string[] args)
        {
            // Loaded by assembly name, so the program's dll must sit beside the tests.
            MethodInfo main = Assembly.Load("SetGalsaZaWebDAVServerLicense").GetType("SetGalsaZaWebDAVServerLicense.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main's string[] is wrapped in an object[], since Invoke takes the whole parameter
            // list as one array.
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void WithNoArgumentItExitsWithOne()
        {
            int exitCode = 0;
            // Called with no arguments, Main is expected to show no window and return 1.
            Assert.Empty(WizardTests.ClosingWindows(() => exitCode = Main()));
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void LicenseOpensTheRegistrationWizardThatStoresTheLicence()
        {
            Assert.Null(LicenseManager.GetLicense(false));
            string shown = null;
            try
            {
                // A Windows Forms timer ticks through this thread's message loop, so the handler
                // can run while Main has its window open. Each tick looks for the first open form
                // and does nothing until one exists.
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                        if (form == null)
                            return;
                        shown = form.Text;
                        // Find searches nested controls. Single fails the handler if the "license"
                        // or "register" control is missing or duplicated.
                        form.Controls.Find("license", true).Single().Text = "<License>entered in the test</License>";
                        ((Button)form.Controls.Find("register", true).Single()).PerformClick();
                    };
                    timer.Start();
                    Assert.Equal(0, Main("license"));
                }
                // The caption recorded by the timer shows that the registration wizard was the
                // window driven.
                Assert.Contains("Registration", shown);
                Assert.Equal("<License>entered in the test</License>", LicenseManager.GetLicense(false));
            }
            finally
            {
                // throwOnMissingValue false lets cleanup run even when registration failed. The
                // key itself is removed only when nothing else remains in it.
                string engineKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET";
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(engineKey, true))
                    if (key != null)
                        key.DeleteValue("License", false);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(engineKey))
                    if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0)
                        Workspace.RemoveKey(engineKey);
            }
        }
    }
}
