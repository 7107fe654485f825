/*
 * Adds two Visual Studio menu commands that load an external wizard assembly, which adds a WebDAV
 * or a CalDAV/CardDAV server implementation to the current project. Initialize registers both
 * commands with one click handler and one status handler. The status handler enables the commands
 * only when GetProjectStatus, applied to the project from getActiveProject, returns
 * WebDavCanBeAdded; the click handler repeats that check before it calls the wizard's RunVsix.
 * When an HKCU value named after the DTE version exists, Initialize also reorders the commands
 * alphabetically within their caption group on two command bars, and then removes that value. The
 * static startOfCaption is shared state between SortCurrentItem and the helpers that group menu
 * controls by caption.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using VSLangProj;
using Microsoft.VisualStudio.CommandBars;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Diagnostics;
using EnvDTE;
using EnvDTE80;

namespace GalsaZa.WebDav.Server.Vsix8_1_5257
{
    /// <summary>
    /// ProvideAutoLoad loads the package when the given UI context becomes active, so Initialize,
    /// including the menu sort, can run before either command is used.
    /// </summary>
    [PackageRegistrationAttribute(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "8.1.5257", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoadAttribute("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage8_1_5257 : Package
    {

        /// <summary>
        /// Set by SortCurrentItem from the first 15 characters of the command text;
        /// IsGalsaZaControl reads it, so sorting must set it first.
        /// </summary>
        static string startOfCaption;
        /// <summary>
        /// HKCU subkey whose values, one per DTE version string, mark a pending menu sort;
        /// SetMenuWasCustomized deletes the subkey once it holds no values.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\8.1.5257";

        public VSixPackage8_1_5257()
        {
            // Inside this method you can place any initialization code that does not require
            // any Visual Studio service because at this point the package object is created but
            // not sited yet inside Visual Studio environment. The place to do all the other
            // initialization is the Initialize method.
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());

        }

        /// <summary>
        /// Both commands share MenuItemCallback and the status handler; the two differ only by
        /// CommandID.ID, which the callback reads from the sender and passes on to RunMethod.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this.ToString());
            base.Initialize();

            // Without the menu command service, neither command is registered and the menu sort is
            // skipped.
            OleMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                //// Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                // Create the second command for the menu item.
                CommandID menuCommandIDCaldav = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItemCaldav = new OleMenuCommand(MenuItemCallback, menuCommandIDCaldav);
                menuItemCaldav.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItemCaldav);


                // Exceptions from the sort, such as a null DTE reaching dte.Version, go to a
                // message box, so the commands registered above stay in place.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // The registry value named after dte.Version marks that sorting is still
                    // pending; SetMenuWasCustomized clears it after the first pass.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // The registry check runs once, so all four calls run even though the
                        // first one already deletes the version value. Each call sets its own
                        // caption prefix, so WebDAV items are grouped only with other WebDAV
                        // items, and CalDAV items only with CalDAV items.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 8.1.5257...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 8.1.5257...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 8.1.5257...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 8.1.5257...");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            }
        }


        /// <summary>
        /// Sorts current item in GalsaZa group
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            // The command bars are looked up by name, and the same command text is sorted
            // separately on each bar.
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];

            // Keeps the first 15 characters, so commandText must be longer than that; "Add WebDAV
            // Server Implementation 8.1.5257..." gives "Add WebDAV Serv", and the CalDAV text
            // gives "Add CalDAV/Card".
            startOfCaption = commandText.Remove(15);

            // When no caption matches, the index stays 0 and commandBarControl stays null, so the
            // loop below may still scan but Move is skipped.
            int originalCommandIndex = 0;
            CommandBarControl commandBarControl = null;
            foreach (CommandBarControl item in projectMenu.Controls)
            {
                // Needs an exact, case-sensitive match on the whole caption; only the first match
                // is used.
                if (item.Caption.Equals(commandText))
                {
                    originalCommandIndex = item.Index;
                    commandBarControl = item;
                    // Controls are 1-based, so this reads the control just above the match; a
                    // match at index 1 has none.
                    if (commandBarControl.BeginGroup && originalCommandIndex > 1 && IsGalsaZaControl(projectMenu.Controls[originalCommandIndex - 1]))
                    {
                        // Clearing BeginGroup removes the separator above this item when the
                        // control above belongs to the same caption group, so the group is not
                        // split.
                        commandBarControl.BeginGroup = false;
                    }
                    break;
                }
            }


            // Moves the item down past following same-prefix controls whose captions sort before
            // it, using culture-sensitive CompareTo. For example, with a match at 3, controls 4
            // and 5 in the group sorting lower and control 6 outside the group, the index becomes
            // 5. Controls above the item are never compared, so the item can only move down.
            int newCommandIndex = originalCommandIndex;
            // Each step reads the control one past the current one, up to the last menu entry.
            while (newCommandIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newCommandIndex + 1])
                && commandText.CompareTo(projectMenu.Controls[newCommandIndex + 1].Caption) > 0)
            {
                newCommandIndex++;
            }
            if (originalCommandIndex != newCommandIndex)
            {
                if (commandBarControl != null)
                {
                    // Moves the control within the same command bar to the index found above.
                    commandBarControl.Move(projectMenu, newCommandIndex);
                }
            }

            // Runs on every call, even when nothing moved or no caption matched.
            SetMenuWasCustomized(dte.Version);
            // Uses the prefix set above, so only separators inside this command's caption group
            // are cleared.
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears the separator before any control whose predecessor has the same caption prefix,
        /// so that moving an item does not leave a separator between two group members; separators
        /// before the first group member stay.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // The loop reads index i - 1, so it starts at the second control.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl item = projectMenu.Controls[i];
                if (item.BeginGroup && IsGalsaZaControl(item) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    item.BeginGroup = false;
                }
            }
        }


        /// <summary>
        /// Returns true when the key or the value is missing; Initialize sorts only when this
        /// returns false, that is, when a value named after the current DTE version is present.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            // OpenSubKey opens the key read-only and returns null when the key does not exist.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null) return true;
                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes this version's value and, if no values remain under the key, deletes the key
        /// itself, so values written for other versions keep the key alive.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool isEmpty = false;
            // CreateSubKey creates the key if it is missing, so a call without a pending value
            // leaves an empty key that the step below then removes.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null) key.DeleteValue(dteversion);
                    isEmpty = key.GetValueNames().Length == 0;
                }
            }
            if (isEmpty)
            {
                // Splits the key path at the last backslash, for example parent
                // "SOFTWARE\GalsaZa\WebDAV Server Engine .NET" and child "8.1.5257".
                int pos = regVersionKey.LastIndexOf('\\');
                string parent = regVersionKey.Remove(pos);
                string key = regVersionKey.Substring(pos + 1);
                // The parent key is opened writable because DeleteSubKey needs write access to it.
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parent, true))
                {
                    if (parentKey != null) parentKey.DeleteSubKey(key);
                }
            }
        }

        /// <summary>
        /// Uses culture-sensitive StartsWith against the prefix from the latest SortCurrentItem
        /// call, so the same control can count as part of the group for one command and not for the
        /// other.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// Repeats the project check because the project may have changed since the menu status was
        /// computed. It then picks a wizard folder for the running Visual Studio version, loads the
        /// wizard assembly, and invokes RunVsix. Every exception ends in a message box.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus projectStatus = WebDavCanBeAdded();
                if (projectStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    string message = null;
                    // WebDavCanBeAdded was already excluded above; WrongLanguage and
                    // WrongProjectType show the same text.
                    switch (projectStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            message = "WebDAV server implementation cannot be added to this project because it was already added.";
                            break;
                        case ProjectStatus.WrongLanguage:
                            message = "WebDAV server implementation can be added to C# Web applications and Web sites only.";
                            break;
                        case ProjectStatus.WrongProjectType:
                            message = "WebDAV server implementation can be added to C# Web applications and Web sites only.";
                            break;
                    }
                    MessageBox.Show(message, "GalsaZa WebDAV Server Engine v8.1.5257");
                    return;
                }

                string pathWizard;

                using (RegistryKey keyLM = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The registry root name carries the Visual Studio version, and the first
                    // matching substring wins; for example, a root containing "14.0" gives
                    // InstallPath + "v8.1.5257\VSWizard14". InstallPath is joined by plain
                    // concatenation, so it has to end with a backslash.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        pathWizard = (string)keyLM.GetValue("InstallPath") + @"v8.1.5257\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        pathWizard = (string)keyLM.GetValue("InstallPath") + @"v8.1.5257\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        pathWizard = (string)keyLM.GetValue("InstallPath") + @"v8.1.5257\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        pathWizard = (string)keyLM.GetValue("InstallPath") + @"v8.1.5257\VSWizard11";
                    else
                        pathWizard = (string)keyLM.GetValue("8.1.5257");
                }

                // Only the fallback branch can yield null here; in the other branches a missing
                // InstallPath concatenates to a relative path, which then fails the File.Exists
                // check below.
                if (pathWizard == null)
                {
                    MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 8.1.5257" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                // The wizard assembly is expected in the bin subfolder of the chosen wizard
                // folder.
                string wizardFilePath = Path.Combine(pathWizard, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardFilePath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v8.1.5257 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v8.1.5257");
                    return;
                }

                Assembly wizard = Assembly.LoadFrom(wizardFilePath);
                Type[] types = wizard.GetTypes();

                foreach (Type t in types)
                {
                    // Each type whose full name matches both tests gets its own instance and
                    // RunVsix call, so several matches run the wizard several times.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// Creates the type through its parameterless constructor and calls the named public method
        /// with the DTE2 and a command name. 0x100 maps to "AddGalsaZaWebDAVServerImpl"; any other
        /// ID, such as 0x101, maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object obj = Activator.CreateInstance(t);
            method.Invoke(obj, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Runs before a command's menu state is shown. Only Enabled is set, so a command that
        /// fails the check still appears, but greyed out.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand cmdAddWizard = sender as OleMenuCommand;
            if (null != cmdAddWizard)
            {
                cmdAddWizard.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;

            }
        }

        /// <summary>
        /// With no project found, the result is WrongProjectType. This uses the package's own
        /// service provider, while Initialize and RunMethod use GetGlobalService.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));

            Project project = getActiveProject(dte);
            if (project != null)
                return GetProjectStatus(project, dte);

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Tries projects in this order: the projects selected in Solution Explorer, then the
        /// startup projects, then the first project in the solution. Only the first element of each
        /// array is used.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projs = dte.Solution.Projects;
                    if (projs == null || projs.Count == 0)
                        return null;
                    // Passes index 1, the first project, to the 1-based DTE Projects collection.
                    return projs.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// A web site is accepted only when it uses this language GUID and holds no server assembly
        /// yet; a C# project is accepted only with a System.Web or System.Web.Mvc reference
        /// and without a GalsaZa.WebDAV.Server reference.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // An empty GUID list, as returned when the hierarchy is not aggregatable, ends in
            // WrongProjectType. The type GUID test comes first; Kind then chooses between the web
            // site path and the project path.
            List<System.Guid> guids = GetProjectTypeGuids(project);
            if (!guids.Contains(EnvDTEProjectType.WebSite) && !guids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null CodeModel skips the language test, and the web site is accepted as far as
                // language goes.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                {
                    return ProjectStatus.WrongLanguage;
                }

                // GetDirectoryName drops only the last path segment; for a FullName of
                // C:\Sites\MySite\ the bin folder is C:\Sites\MySite\bin.
                if (System.IO.Directory.Exists(project.FullName))
                {
                    string binFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), "bin");
                    if (System.IO.File.Exists(System.IO.Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // When FullName is not a local folder, the .sln text is scanned instead; every
                    // SlnRelativePath entry is searched recursively, so a server assembly in any
                    // listed web site counts as already added.
                    foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                    {
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the text between the first pair of quotes; for example,
                            // SlnRelativePath = "MySite\" yields MySite\.
                            string relativeProjectPath = line.Split('"')[1];
                            string projectFilePath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativeProjectPath);
                            if (Directory.EnumerateFiles(projectFilePath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                            {
                                return ProjectStatus.WebDavAlreadyAdded;
                            }
                        }
                    }
                }


                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" // CSharp
                || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")  // VB
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;

                // project.Object is cast to the VSLangProj project so its references can be read.
                VSProject proj = (VSProject)project.Object;
                foreach (Reference reference in proj.References)
                {
                    // A GalsaZa.WebDAV.Server reference returns at once, whatever references
                    // follow it; a web reference only matters if the loop finishes.
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                // A C# project passes only with a System.Web or System.Web.Mvc reference.
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
                return ProjectStatus.WrongProjectType;
            }
            else
            {
                return ProjectStatus.WrongProjectType;
            }
        }

        /// <summary>
        /// Returns null for a null project; otherwise it returns an empty list unless the
        /// solution's hierarchy for the project is aggregatable. The semicolon-separated GUID
        /// string is split so that "{A};{B};" yields two Guids; RemoveEmptyEntries drops the empty
        /// piece after the trailing semicolon.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuids = "";

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int returnValue = 0;

            // Calls the static COM-based GetService below with the project's DTE as the service
            // provider, not the package's own GetService.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            returnValue = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            if (returnValue == VSConstants.S_OK && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                returnValue = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            string[] projectTypeGuidsArray = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            List<Guid> guidList = new List<Guid>(projectTypeGuidsArray.Length);
            foreach (string projectTypeGuid in projectTypeGuidsArray)
            {
                // A malformed entry makes the Guid constructor throw a FormatException.
                guidList.Add(new Guid(projectTypeGuid));
            }
            return guidList;
        }

        /// <summary>
        /// Uses the interface's Guid attribute value, read through Type.GUID, as the service ID.
        /// </summary>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Queries the COM service provider with the same GUID as both service ID and interface ID.
        /// A failure HRESULT throws; a positive success code such as S_FALSE passes
        /// ThrowExceptionForHR without throwing, and null is returned.
        /// </summary>
        private static object GetService(object serviceProviderObject, System.Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;
            int returnValue = 0;
            System.Guid SIDGuid;
            System.Guid IIDGuid;

            SIDGuid = guid;
            IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            returnValue = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out servicePointer);

            if (returnValue != 0)
            {
                Marshal.ThrowExceptionForHR(returnValue);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                // The runtime wrapper takes its own reference, so releasing the pointer from
                // QueryService leaves the wrapper holding the only added reference.
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }
            return service;
        }

        /// <summary>
        /// Reads the FullPath property. For a .csproj project it appends the project file name, for
        /// example C:\Src\App\ plus App.csproj gives C:\Src\App\App.csproj.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value
                .ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = System.IO.Path.Combine(path, System.IO.Path.GetFileName(project.FullName));
            }
            else
            {
                // TrimEnd removes every trailing backslash before one is added back, so
                // C:\Sites\MySite\\ becomes C:\Sites\MySite\.
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }


    }
}
