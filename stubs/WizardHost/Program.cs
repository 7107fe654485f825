// The example, standing in for Visual Studio's part of a click on a package's command: it opens
// a project file or web-site folder on the Visual Studio stand-in as the active project and calls
// RunVsix(dte, action) on each ...Connect type of the wizard dll beside it, as a package's
// RunMethod does.
using System;
using System.IO;
using System.Reflection;

namespace VisualStudioStandIn
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WizardHost <project file or web-site folder> <AddGalsaZaWebDAVServerImpl|AddGalsaZaCalDAVCardDAVServerImpl>");
                return 1;
            }
            Dte dte = Dte.Open(args[0]);
            Assembly wizard = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaZa.WebDAV.Server.Wizard.dll"));
            foreach (Type t in wizard.GetTypes())
                if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                    t.GetMethod("RunVsix").Invoke(Activator.CreateInstance(t), new object[] { dte.Object, args[1] });
            return 0;
        }
    }
}
