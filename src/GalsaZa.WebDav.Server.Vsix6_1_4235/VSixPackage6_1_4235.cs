/*
 * Registers two Visual Studio menu commands that add a WebDAV or a CalDAV/CardDAV server
 * implementation to the selected project, and keeps their menu entries sorted. Initialize gives
 * both commands one status handler and one callback. Each time a menu is shown, the status handler
 * runs the project checks in GetProjectStatus and enables the commands only for a suitable
 * project. While a per-version value exists under a current-user registry key, Initialize reorders
 * the entries in two command bars and deletes that value, so the reordering happens once per
 * value. The callback finds a wizard assembly through a machine registry path, loads it and
 * invokes RunVsix on its matching types, passing the DTE and the command's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System.ComponentModel.Design;
using Microsoft.VisualStudio;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.OLE.Interop;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace GalsaZa.WebDav.Server.Vsix6_1_4235
{
    /// <summary>
    /// Holds the package GUID string used by the Guid attribute, and the command set GUID from
    /// which both menu CommandIDs are built.
    /// </summary>
    internal static class GuidList
    {
        public const string guidVSPackage2012PkgString = "81e41d33-419b-40ce-a123-bf73406a972f";
        public const string guidVSPackage2012CmdSetString = "cfd86ff1-f33b-4a43-abec-beec2fccbb62";
        /// <summary>
        /// Parsed once from the command set string; Initialize pairs it with the IDs in
        /// PkgCmdIDList, so both must belong to the same command set.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };

    /// <summary>
    /// Project type GUIDs that GetProjectStatus looks for in the aggregate type list; a project
    /// must carry at least one of them to pass the first check.
    /// </summary>
    internal static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// The auto-load attribute makes the shell load the package when the given UI context becomes
    /// active, rather than on first command use, so Initialize and its menu sorting run early.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "6.1.4235", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    [SuppressMessage("Microsoft.Design", "CA1014:MarkAssembliesWithClsCompliant")]

    public sealed class VSixPackage6_1_4235 : Package
    {
        /// <summary>
        /// Static state shared between calls: SortCurrentItem assigns it and IsGalsaZaControl reads
        /// it, including from RemoveExtraSeparators, so family tests only make sense after
        /// SortCurrentItem has set it.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// Opened under HKEY_CURRENT_USER; each value name under it is a DTE version string, and
        /// its presence requests a one-time sorting of the menu entries.
        /// </summary>
        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\6.1.4235";

        public VSixPackage6_1_4235()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

       
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // When the command service is unavailable, nothing is registered and the menu sorting
            // below is skipped as well.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands share MenuItemCallback, which tells them apart through the
                // CommandID.ID of the sender.
                OleMenuCommand menuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                menuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                // Any failure in the sorting, including a null DTE, is shown in a message box
                // instead of stopping package load; the commands registered above stay in place.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // IsConfiguredDuringFirstRun returns true when no value exists for this
                    // version, so sorting runs only while the value is still present; the first
                    // SortCurrentItem call removes it through SetMenuWasCustomized.
                    if ( ! IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Each caption is sorted in both command bars; the text must equal the
                        // menu caption exactly, otherwise no entry is found and nothing moves.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.1.4235...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.1.4235...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.1.4235...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.1.4235...");
                     }
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the entry whose caption equals commandText, moves it among its family neighbours,
        /// records that the customization is done and clears separators inside the family.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            // The first 15 characters of the caption become the family prefix that
            // IsGalsaZaControl tests, so each command is sorted among the same command of the
            // other versions. Any text shorter than 15 characters makes Remove throw.
            startOfCaption = commandText.Remove(15);

            // Get index of current item
            int oldIndex = 0;
            // Stays null when no caption matches; the move is then skipped, but the registry
            // update and separator cleanup still run.
            CommandBarControl oldControl = null;
            for (int index = 0; index < projectMenu.Controls.Count; index++)
            {
                CommandBarControl control = projectMenu.Controls[index + 1];
                if (control.Caption.Equals(commandText))
                {
                    oldIndex = control.Index;
                    oldControl = control;
                    // When the matched entry starts a group but the entry above it belongs to the
                    // same family, the separator would split the family, so it is cleared. An
                    // entry at index 1 has no entry above it.
                    if ((oldControl.BeginGroup) && oldIndex > 1 && IsGalsaZaControl(projectMenu.Controls[oldIndex - 1]))
                    {
                        oldControl.BeginGroup = false; // No separator bar above
                    }
                    break;
                }
            }

            // Get index to insert
            int newIndex = oldIndex;
            // This advances past neighbouring entries of the same family whose captions sort
            // before commandText, so the entry ends up in ordinal caption order among them.
            // CommandBar controls are 1-based, so Controls[newIndex + 1] is the entry below
            // position newIndex, up to the last entry.
            while (newIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newIndex + 1]) &&
                   commandText.CompareTo(projectMenu.Controls[newIndex + 1].Caption) > 0)
            {
                newIndex++;
            }

            // Move it ...
            if (oldIndex != newIndex)
                if (oldControl != null) 
                    oldControl.Move(projectMenu, newIndex);

            // Workaround to stop VS from verifying commandbars by comparing with values from DTE2.vsk
            SetMenuWasCustomized(dte.Version);

            // Remove unneeded separator
            RemoveExtraSeparators(projectMenu);
        }

        // Remove extra separators after moving the item to another position.
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;
            // Runs through every entry after the first, 1-based, and clears the group separator between two
            // adjacent entries of the same family, for example after an earlier entry has been
            // moved next to this one.
            for (int n = 2; n <= projectMenu.Controls.Count; n++)
            {
                control = projectMenu.Controls[n];
                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[n - 1]))
                {
                    control.BeginGroup = false; // No separator bar above
                }
            }
        }

        /// <summary>
        /// Returns true when the version key is missing or has no value named after dteversion;
        /// only a present value returns false.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (regkey == null)
                    return true;
                else
                    return regkey.GetValue(dteversion) == null; // Customization already done for this VSShell version,
            }
        }

        /// <summary>
        /// Deletes the value for this version, then removes the whole version key once no values
        /// remain. CreateSubKey recreates the key if an earlier call already removed it, so later
        /// calls recreate it empty and delete it again.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool removeRegKey = false;
            using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regkey != null)
                {
                    if (regkey.GetValue(dteversion) != null)
                        regkey.DeleteValue(dteversion);     // We don't need it anymore
                    // True only when no values at all remain, including values written for other
                    // DTE versions; those keep the key alive.
                    removeRegKey = regkey.GetValueNames().Length == 0;
                }
            }
            if (removeRegKey)
            {
                // This splits the key path at the last backslash. For "SOFTWARE\GalsaZa\WebDAV
                // Server Engine .NET\6.1.4235" the parent becomes "SOFTWARE\GalsaZa\WebDAV Server
                // Engine .NET" and the name to delete becomes "6.1.4235". DeleteSubKey throws if
                // the key still has subkeys.
                int index = regVersionKey.LastIndexOf('\\');	// Delete Version Key
                string parentKey = regVersionKey.Remove(index);
                string name = regVersionKey.Substring(index + 1);
                using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (regkey != null)
                        regkey.DeleteSubKey(name);
                }
            }
        }

        /// <summary>
        /// Example: for the caption "Add WebDAV Server Implementation 6.1.4235..." the prefix is
        /// "Add WebDAV Serv", so WebDAV entries of any version match, while the CalDAV/CardDAV
        /// entries, which start with "Add CalDAV/Card", form a separate family.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Just to check that this button belongs to GalsaZa family of buttons
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// Checks the status again before running the wizard; each status that forbids adding shows
        /// its own message and stops. Any failure after that, including exceptions thrown by the
        /// wizard, ends in the message box of the outer catch.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus projectStatus = WebDavCanBeAdded();
                switch (projectStatus)
                {
                    case ProjectStatus.WebDavAlreadyAdded:
                        MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.1.4235");
                        return;
                    case ProjectStatus.WrongLanguage:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4235");
                        return;
                    case ProjectStatus.WrongProjectType:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4235");
                        return;
                }

                string path;
                // The subfolder depends on which shell version's registry root the package runs
                // under, tested from "15.0" down. For a root containing "14.0" and an InstallPath
                // of "D:\Engine\", the path becomes "D:\Engine\v6.1.4235\VSWizard14". InstallPath
                // is concatenated without a separator, so it must end with a backslash; a missing
                // InstallPath leaves only the relative suffix. Any other root reads a value named
                // after the version instead.
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET"))
                {
                    if (rk == null)
                        path = null;
                    else if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        path = (string)rk.GetValue("InstallPath") + "v6.1.4235\\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        path = (string)rk.GetValue("InstallPath") + "v6.1.4235\\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        path = (string)rk.GetValue("InstallPath") + "v6.1.4235\\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        path = (string)rk.GetValue("InstallPath") + "v6.1.4235\\VSWizard11";
                    else
                        path = (string)rk.GetValue("6.1.4235");
                }
                // Null here means either that the machine key is missing or that the fallback
                // branch found no value named after the version.
                if (path == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.1.4235" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }
                string dllPath = Path.Combine(path, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dllPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.1.4235 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.1.4235");
                    return; // DLL is not installed
                }

                // GetTypes returns every type in the wizard; each type whose full name has the
                // wizard namespace prefix and ends in "Connect" gets its own RunVsix call, so
                // several matching types mean several runs.
                Assembly dll = System.Reflection.Assembly.LoadFrom(dllPath);
                System.Type[] dllClasses = dll.GetTypes();

                foreach (System.Type t in dllClasses)
                {
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                       RunMethod(t, "RunVsix", ((OleMenuCommand)sender).CommandID.ID); // Execute method
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString());
            }
        }

        /// <summary>
        /// Creates an instance through the public parameterless constructor and invokes the named
        /// public method with the DTE and a command name. The WebDAV command's ID maps to its own
        /// name, and any other ID maps to the CalDAV/CardDAV name. A missing method leaves
        /// dllMethod null, so Invoke throws into the caller's catch.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo dllMethod = t.GetMethod(methodName);
                object dllClassObject = Activator.CreateInstance(t);
                dllMethod.Invoke(dllClassObject, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId==PkgCmdIDList.AddGalsaZaWebDAVServerImpl?"AddGalsaZaWebDAVServerImpl":"AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Runs each time the shell queries the command state, so the checks in GetProjectStatus
        /// repeat on every menu display.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Calls the package's own one-argument GetService, not the static two-argument overloads
        /// below. When no project can be found, the commands report WrongProjectType.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 _applicationObject = (DTE2)GetService(typeof(DTE));

            // Get the current project
            Project project = getActiveProject(_applicationObject);
            if (project != null)
                return GetProjectStatus(project, _applicationObject);

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Picks a project in this order: the first selected project, then the first startup
        /// project looked up by the unique name the build lists, then the first project of the
        /// solution (the collection is 1-based), and finally null.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    else
                        return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Requires the aggregate type GUIDs to include a web site or web application type, then
        /// branches on Kind. A web site is checked for C# and for a server assembly already on
        /// disk; the other accepted kinds are checked for C# and for their references. Any other
        /// kind returns WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> projectType = GetProjectTypeGuids(project);
            if (!projectType.Contains(EnvDTEProjectType.WebSite) && !projectType.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {	// Web site
                // A web site without a code model passes the language check.
                if (project.CodeModel != null && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                    return ProjectStatus.WrongLanguage;

                // Example: for a FullName of "D:\Sites\Shop\" the bin folder is
                // "D:\Sites\Shop\bin", and an existing server assembly there counts as already
                // added.
                if (Directory.Exists(project.FullName))
                {   // File based web site
                    string binFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                    {	// Already added
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else  //http based web site
                { 
                    // Fix for Visual Studio 2012
                    // Find all "SlnRelativePath"
                    foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath"))
                        {
                            //Find one existing file "GalsaZa.WebDAV.Server.dll"
                            string currentProjectPath = line.Split('"')[1];
                        // Each solution line naming SlnRelativePath contributes the text between
                        // its first pair of quotes as a folder relative to the solution, so
                        // SlnRelativePath = "Shop\" gives the solution folder plus Shop\. A match
                        // in any such folder or its subfolders counts as already added, not only
                        // in the current site.
                        string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), currentProjectPath);
                            if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // The flag turns false when System.Web or System.Web.Mvc is referenced, and only
                // then can the server be added. A reference to GalsaZa.WebDAV.Server returns
                // immediately, even if it appears after other references.
                bool noWebReference = true;
                VSLangProj.VSProject vsProject = (VSLangProj.VSProject)project.Object;
                foreach (VSLangProj.Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                // A project with neither web reference falls through to WrongProjectType, as does
                // any Kind not handled above.
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Asks the solution for the project's hierarchy by unique name and, when that hierarchy
        /// supports aggregation, reads its semicolon-separated type GUID list. A string ending in a
        /// semicolon yields no extra entry, because empty pieces are dropped. A non-zero result or
        /// a non-aggregatable hierarchy leaves the string empty, which returns an empty list; a
        /// null project returns null.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }
            else
            {
                string projectTypeGuidsString = "";
                IVsSolution solution = null;
                IVsHierarchy hierarchy = null;
                IVsAggregatableProject aggregatableProject = null;
                int result = 0;

                // proj.DTE is passed to the static overload as a COM service provider, because
                // this static method cannot use the package's GetService.
                solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
                result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

                if (result == 0)
                {
                    if (hierarchy is IVsAggregatableProject)
                    {
                        aggregatableProject = (IVsAggregatableProject)hierarchy;
                        result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsString);
                    }
                }

                string[] projectTypes = projectTypeGuidsString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<Guid> parsedProjectTypeGuids = new List<Guid>(projectTypes.Length);
                foreach (string projectTypeGuid in projectTypes)
                    parsedProjectTypeGuids.Add(new Guid(projectTypeGuid));
                return parsedProjectTypeGuids;
            }
        }
        /// <summary>
        /// Resolves a service by the interface type's GUID, which then serves as both the service
        /// ID and the interface ID.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }
        /// <summary>
        /// Queries the object as an OLE IServiceProvider. A failing HRESULT is thrown as the
        /// matching exception, and a zero pointer returns null. The raw pointer from QueryService
        /// is released once GetObjectForIUnknown has taken its own reference to the object.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr objPtr = IntPtr.Zero;
            int hr = 0;

            Guid SIDguid = guid;
            Guid IIDguid = SIDguid;

            // The cast throws InvalidCastException when the object does not implement the OLE
            // IServiceProvider.
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDguid, ref IIDguid, out objPtr);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!objPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(objPtr);
                Marshal.Release(objPtr);
            }

            return service;
        }

        /// <summary>
        /// Example: a FullPath of "D:\Proj\" and a FullName ending in "Web.csproj" give
        /// "D:\Proj\Web.csproj"; the .csproj test ignores case. Otherwise the folder path is
        /// returned with exactly one trailing backslash, so "D:\Site" and "D:\Site\\" both become
        /// "D:\Site\".
        /// </summary>
        public static string GetFullPath(EnvDTE.Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            else
                fullPath = fullPath.TrimEnd('\\') + "\\";   // If it is a file based web site (not .web.csproj).
            return fullPath;
        }
    }

    /// <summary>
    /// Result of GetProjectStatus; only WebDavCanBeAdded enables the commands, and each of the
    /// other three selects the message MenuItemCallback shows.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }

    /// <summary>
    /// Command IDs within the command set from GuidList; Initialize registers one command per ID,
    /// and RunMethod turns the ID into the name passed to the wizard.
    /// </summary>
    internal static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x0100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x0101;
    }
}
