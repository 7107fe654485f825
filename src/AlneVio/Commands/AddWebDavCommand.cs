/*
 * Registers the plain WebDAV menu command and runs the shared callback that opens the server
 * wizard for the active project. At registration and before each menu display, the command is
 * enabled only when DTEHelper reports that WebDAV can be added. On click, MenuItemCallback checks
 * the status again, finds the active project and a licence, then builds and shows the wizard
 * modally. The CalDAV/CardDAV command calls the same callback with its own CommandID, and the
 * callback uses that id to choose the wizard type and the CalDAV flag.
 */
using AlneVio.Helpers;

using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;

using Microsoft.VisualStudio.Shell;

using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

using ProjectStatus = AlneVio.ProjectStatus;

namespace AlneVio.Commands
{
    public class AddWebDavCommand
    {

        /// <summary>
        /// MenuItemCallback compares command.ID with this id, so only this command gets
        /// WizardType.WebDav; any other id gets CalDavCardDav.
        /// </summary>
        private const int _commandId = (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl;
        private static readonly Guid _commandSet = new Guid(PkgCmdSetID.SetID);

        public static async Task InitializeAsync(AsyncPackage package, EnvDTE.DTE dte)
        {
            var commandService = await package.GetServiceAsync(typeof(IMenuCommandService)) as IMenuCommandService;
            var cmdId = new CommandID(_commandSet, _commandId);
            var cmd = new OleMenuCommand((s, e) => Execute(package, dte, cmdId), cmdId);
            cmd.Enabled = DTEHelper.WebDavCanBeAdded(dte) == ProjectStatus.WebDavCanBeAdded;

            cmd.BeforeQueryStatus += (s, e) => {
                if (s is OleMenuCommand menuCommand)
                {
                    menuCommand.Enabled = DTEHelper.WebDavCanBeAdded(dte) == ProjectStatus.WebDavCanBeAdded;
                }
            };

            // When the menu command service is not returned, the command is never registered and
            // no error is raised.
            commandService?.AddCommand(cmd);
        }


        private static void Execute(Package package, EnvDTE.DTE dte, CommandID command)
        {
            MenuItemCallback(dte, command);
        }

        /// <summary>
        /// The status is checked again here, since the project may have changed after the menu
        /// state was computed.
        /// </summary>
        internal static void MenuItemCallback(EnvDTE.DTE dte, CommandID command)
        {
            try
            {
                ProjectStatus status = DTEHelper.WebDavCanBeAdded(dte);
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    // A status with no case below returns without showing any message.
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "Contoso WebDAV Server Engine");
                            break;

                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "Contoso WebDAV Server Engine");
                            break;

                        // This shows the same text as WrongLanguage, so the user cannot tell the
                        // two statuses apart.
                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "Contoso WebDAV Server Engine");

                            break;
                    }
    						// Every status other than WebDavCanBeAdded ends here, after any
    						// message has been shown.
    						return;
                }

                EnvDTE.Project activeProject = DTEHelper.getActiveProject(dte);
				// The solution's full path goes to the generator together with the project and
				// licence.
				string solutionName = dte.Solution.FullName;

				// getActiveProject returns null when there are no selected, startup or solution
				// projects, so the callback stops quietly.
				if (null == activeProject) return;

                // A null licence ends the command without a message.
                string license = GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard.LicenseManager.GetLicense(false);

                if (null == license)
                {
                    return;
                }

                // The wizard type is chosen by comparing with this class's id, and the CalDAV flag
                // by comparing with the CalDAV/CardDAV command's id.
                WizardDialogWindow wizard = new WizardDialogWindow(command.ID == _commandId ? WizardType.WebDav : WizardType.CalDavCardDav);
                // For a .csproj this is the project file path; for other projects it is the folder
                // with a trailing backslash.
                wizard.ProjectFile = DTEHelper.GetFullPath(activeProject);
                wizard.Generator = new GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator.AddToExistingProjectGenerator(activeProject, license, command.ID == PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl, solutionName);
                wizard.Project = activeProject;
                // This is an ordinal string comparison, not a numeric one, so "4.5" is below
                // "4.5.1" while "4.6" and "4.8" are not. .NET Core projects skip this check.
                if (string.Compare(wizard.Generator.Params.TargetFramework, "4.5.1") < 0 && false == wizard.Generator.Params.IsNetCore)
                {
                    System.Windows.Forms.MessageBox.Show("Only framework 4.5.1 and above is supported");
                }
                else
                {
                    wizard.Load();
                    wizard.ShowModal();
                }
			}
#pragma warning disable CA1031 // Do not catch general exception types
			catch (System.Exception e)
            {
                // Every exception from the status checks, the generator or the wizard ends here
                // and is shown as its full text instead of being rethrown.
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
