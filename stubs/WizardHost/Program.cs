// The example, standing in for Visual Studio's part of a click on a package's command: it opens
// a project file or web-site folder on the Visual Studio stand-in as the active project and calls
// RunVsix(dte, action) on each ...Connect type of the wizard dll beside it, as a package's
// RunMethod does. Given a project template and a destination instead, it runs the template's
// wizard as Visual Studio does when it creates a project from the template.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TemplateWizard;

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
                Console.Error.WriteLine("       WizardHost <.vstemplate> <destination folder>");
                return 1;
            }
            if (args[0].EndsWith(".vstemplate", StringComparison.OrdinalIgnoreCase))
            {
                RunTemplateWizard(args[0], Path.GetFullPath(args[1]));
                return 0;
            }
            Dte dte = Dte.Open(args[0]);
            Assembly wizard = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaZa.WebDAV.Server.Wizard.dll"));
            foreach (Type t in wizard.GetTypes())
                if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                    t.GetMethod("RunVsix").Invoke(Activator.CreateInstance(t), new object[] { dte.Object, args[1] });
            return 0;
        }

        /// <summary>
        /// The replacement values that Visual Studio gives a template's wizard, then its calls.
        /// </summary>
        static void RunTemplateWizard(string templateFile, string destination)
        {
            XDocument template = XDocument.Load(templateFile);
            XNamespace ns = template.Root.Name.Namespace;
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "$safeprojectname$", Path.GetFileName(destination) },
                { "$destinationdirectory$", destination },
                { "$specifiedsolutionname$", "" },
                { "$targetframeworkversion$", "4.5.1" },
            };
            foreach (XElement parameter in template.Descendants(ns + "CustomParameter"))
                values[(string)parameter.Attribute("Name")] = (string)parameter.Attribute("Value");
            XElement extension = template.Root.Element(ns + "WizardExtension");
            IWizard wizard = (IWizard)Assembly.Load((string)extension.Element(ns + "Assembly")).CreateInstance((string)extension.Element(ns + "FullClassName"));

            Directory.CreateDirectory(destination);
            wizard.RunStarted(new Dte().Object, values, WizardRunKind.AsNewProject, new object[0]);
            wizard.ProjectFinishedGenerating(null);
            wizard.RunFinished();
        }
    }
}
