/*
 * Registers the CalDAV/CardDAV menu command under the shared command set and sends its execution
 * to the same callback the WebDAV command uses. Whether it is enabled is decided once at
 * registration and again in BeforeQueryStatus each time the shell asks, by checking whether the
 * active project can take the server.
 */
using AlneVio.Helpers;

using Microsoft.VisualStudio.Shell;

using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

using ProjectStatus = AlneVio.ProjectStatus;

namespace AlneVio.Commands
{
    public class AddCalDavCommand
    {

        private const int _commandId = (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl;
        private static readonly Guid _commandSet = new Guid(PkgCmdSetID.SetID);

        public static async Task InitializeAsync(AsyncPackage package, EnvDTE.DTE dte)
        {
            var commandService = await package.GetServiceAsync(typeof(IMenuCommandService)) as IMenuCommandService;
            var cmdId = new CommandID(_commandSet, _commandId);
            var cmd = new OleMenuCommand((s, e) => Execute(package, dte, cmdId), cmdId);
            // Sets an initial state so the command is right even before the first status query
            // arrives.
            cmd.Enabled = DTEHelper.WebDavCanBeAdded(dte) == ProjectStatus.WebDavCanBeAdded;

            cmd.BeforeQueryStatus += (s, e) => {
                if (s is OleMenuCommand menuCommand)
                {
                    menuCommand.Enabled = DTEHelper.WebDavCanBeAdded(dte) == ProjectStatus.WebDavCanBeAdded;
                }
            };

            // When the menu command service is not available, the command is silently not added.
            commandService?.AddCommand(cmd);
        }


        private static void Execute(Package package, EnvDTE.DTE dte, CommandID command)
        {
            // The package argument is unused; only dte and this command's id reach the shared
            // callback.
            AddWebDavCommand.MenuItemCallback(dte, command);
        }
    }
}
