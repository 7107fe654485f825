/*
 * Launches a registration wizard from a separate library when the first argument is exactly
 * "license", after hooking assembly resolution so that library loads from the calling assembly's
 * folder. Wizard exceptions are shown in a message box. It returns 1 only when no argument is
 * given, otherwise 0.
 */
using System;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace SetGalsaZaWebDAVServerLicense
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {

            if (args.Length < 1)
                return 1;

            // The comparison is ordinal, so "License" does nothing and returns 0.
            if (string.CompareOrdinal(args[0], "license") == 0)
            {
                try
                {
                    // Must be attached before RunRegWizard runs, since the wizard types are
                    // resolved only when that method is compiled.
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);

                    System.Windows.Forms.Application.EnableVisualStyles();
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                    RunRegWizard();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                return 0;
            }

            return 0;
        }

        static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("GalsaZa.WebDAV.Server.Wizard", StringComparison.InvariantCultureIgnoreCase))
            {
                // Any requested name with the wizard prefix maps to the same file beside the
                // calling assembly.
                return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().EscapedCodeBase).LocalPath), "GalsaZa.WebDAV.Server.Wizard.dll"));
            }
            // Null leaves other failed loads to the runtime's own error.
            return null;
        }

        static void RunRegWizard()
        {
            WebDavWizard.RegistrationRun();
        }
    }
}
