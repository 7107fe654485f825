using System;
using EnvDTE;
using EnvDTE80;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11
{
    /// <summary>
    /// The entry that the Visual Studio packages call after a click on their commands.
    /// </summary>
    public class Connect
    {
        /// <summary>
        /// Opens the wizard that adds a server implementation to the active project;
        /// "AddGalsaZaCalDAVCardDAVServerImpl" asks for CalDAV/CardDAV, any other action for
        /// WebDAV. Without a licence nothing opens.
        /// </summary>
        public void RunVsix(DTE2 dte, string action)
        {
            string license = LicenseManager.GetLicense(false);
            if (license == null)
                return;

            Array active = dte.ActiveSolutionProjects as Array;
            Project project = active != null && active.Length > 0 ? active.GetValue(0) as Project : dte.Solution.Projects.Item(1);
            bool isCalDav = action == "AddGalsaZaCalDAVCardDAVServerImpl";

            using (WizardDialogWindow wizard = new WizardDialogWindow(isCalDav ? WizardType.CalDavCardDav : WizardType.WebDav))
            {
                wizard.ProjectFile = project.FullName;
                wizard.Generator = new AddToExistingProjectGenerator(project, license, isCalDav, dte.Solution.FullName);
                wizard.Project = project;
                wizard.Load();
                wizard.ShowModal();
            }
        }
    }
}
