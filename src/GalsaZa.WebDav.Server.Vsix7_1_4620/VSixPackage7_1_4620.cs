/*
 * Visual Studio package that adds two project context-menu commands, one per server kind, which
 * launch a wizard assembly located through the registry. Initialize registers both commands with
 * one shared click callback and one shared status handler. It then reorders their menu entries
 * when a value named after the DTE version exists under a per-user key, and clears that value.
 * Before each menu display and on each click, the active project is found and classified into a
 * ProjectStatus from its type GUIDs, Kind, language, and references or bin files. On click, the
 * wizard DLL is loaded from the install path, and RunVsix is invoked on every matching Connect
 * type with the DTE and the command name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;
using EnvDTE;
using Microsoft.Win32;

namespace GalsaZa.WebDav.Server.Vsix7_1_4620 {

    /// <summary>
    ///     This is the class that implements the package exposed by this assembly.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "7.1.4620", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]             //Constants.vsContextGuidVCSProject
    public sealed class VSixPackage7_1_4620 : Package {
        /// <summary>
        /// Shared by SortCurrentItem and IsGalsaZaControl, so it holds the prefix of the caption
        /// sorted last.
        /// </summary>
        static string startOfCaption;

        /// <summary>
        /// Per-user key whose values are named after DTE versions; a value's presence means the
        /// menu entries for that version still need reordering, and SetMenuWasCustomized removes
        /// it.
        /// </summary>
        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\7.1.4620";
        /// <summary>
        /// Initializes a new instance of the <see cref="VSixPackage7_1_4620"/> class.
        /// </summary>
        public VSixPackage7_1_4620() {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize() {
            Debug.WriteLine(String.Format("Entering Initialize() of: {0}", this));
            base.Initialize();

            // If the service is not an OleMenuCommandService, neither command is registered and
            // the menu reordering below is skipped too.
            OleMenuCommandService mcs =
                GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs) {
                // Both commands share MenuItemCallback and the same status handler; the callback
                // tells them apart by CommandID.ID, which RunMethod maps to a wizard command name.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                CommandID caldavMenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                var caldavMenuItem = new OleMenuCommand(MenuItemCallback, caldavMenuCommandID);
                caldavMenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(caldavMenuItem);

                try {
                    var dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // IsConfiguredDuringFirstRun returns false only when a value named after this
                    // DTE version exists; the first SortCurrentItem call deletes that value, but
                    // the check is made once here, so all four calls still run.
                    if (!IsConfiguredDuringFirstRun(dte.Version)) {
                        // Changing menu order if it was not already changed by RunVsix.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.1.4620...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.1.4620...");

                        // Each call sets its own caption prefix, so WebDAV entries are compared
                        // only with captions starting 'Add WebDAV Serv' and CalDAV entries only
                        // with those starting 'Add CalDAV/Card'.
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.1.4620...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.1.4620...");
                    }
                } catch (Exception ex) {
                    // Any exception from the reordering, such as one from a null DTE, is shown in
                    // a message box and initialization continues.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the control captioned exactly commandText down past the following controls that
        /// share its prefix and sort before it, then clears the registry marker and merges
        /// separators.
        /// </summary>
        static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText) {
            CommandBars projectCommandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = projectCommandBars[commandBarName];

            // Keeps the first 15 characters; IsGalsaZaControl reads this static field, so it gives
            // meaningful results only after this assignment has run.
            startOfCaption = commandText.Remove(15);

            int from = 0;
            CommandBarControl itemControl = null;
            // CommandBar controls are indexed from 1; if no caption matches, from stays 0 and
            // itemControl stays null, so nothing is moved.
            for (int i = 1; i <= projectMenu.Controls.Count; i++) {
                CommandBarControl ctrl = projectMenu.Controls[i];
                if (ctrl.Caption.Equals(commandText)) {
                    from = ctrl.Index;
                    itemControl = ctrl;

                    // Clears the group separator when the preceding control has the same prefix;
                    // an item that is first has no preceding control.
                    if (itemControl.BeginGroup && from > 1 && IsGalsaZaControl(projectMenu.Controls[from - 1]))
                        itemControl.BeginGroup = false; // remove extra separator
                    // Only the first exact caption match is used.
                    break;
                }
            }
            // Walks forward while neighbours share the prefix and sort before commandText; for
            // example, an item at index 3 with controls 4 and 5 sorting earlier and control 6 not
            // matching gives to = 5.
            int to = from;
            for (int i = from + 1; i <= projectMenu.Controls.Count; i++) {
                if (IsGalsaZaControl(projectMenu.Controls[i]) &&
                    commandText.CompareTo(projectMenu.Controls[i].Caption) > 0) {
                    to++;
                } else {
                    break;
                }
            }
            if (from != to && itemControl != null) {
                itemControl.Move(projectMenu, to);
            }

            // Runs on every sort, even when nothing moved, so the marker for this DTE version is
            // cleared after the first call.
            SetMenuWasCustomized(dte.Version);

            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on any control whose predecessor shares the current startOfCaption
        /// prefix, so consecutive entries of one command group sit under a single separator.
        /// </summary>
        static void RemoveExtraSeparators(CommandBar projectMenu) {
            // remove the separator between adjacent items of this package
            for (int i = 2; i <= projectMenu.Controls.Count; i++) {
                CommandBarControl itemControl = projectMenu.Controls[i];
                // The first control has no previous one; controls with the same prefix are kept
                // under one separator.
                if (itemControl.BeginGroup && IsGalsaZaControl(itemControl) &&
                    IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    itemControl.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when either the key or this version's value is absent, meaning no
        /// reordering is pending; only an existing value yields false.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion) {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey)) {
                if (key == null)
                    return true;
                return key.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            // CreateSubKey opens the key writable, creating it if it is missing; the version value
            // is deleted, and a key left with no values is then removed through its parent.
            bool removeKey = false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey)) {
                if (key != null) {
                    if (key.GetValue(dteversion) != null)
                        key.DeleteValue(dteversion);
                    removeKey = key.GetValueNames().Length == 0;
                }
            }
            if (removeKey) {
                // Splits regVersionKey at its last backslash into the parent
                // 'SOFTWARE\GalsaZa\WebDAV Server Engine .NET' and the subkey '7.1.4620'.
                int lastSlash = regVersionKey.LastIndexOf('\\');
                string parentKeyName = regVersionKey.Remove(lastSlash);
                string subKey = regVersionKey.Substring(lastSlash + 1);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parentKeyName, true)) {
                    if (key != null)
                        key.DeleteSubKey(subKey);
                }
            }
        }

        /// <summary>
        /// A caption counts as a sibling when it starts with the prefix from the latest
        /// SortCurrentItem call; StartsWith with a string argument compares using the current
        /// culture.
        /// </summary>
        static bool IsGalsaZaControl(CommandBarControl control) {
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        void MenuItemCallback(object sender, EventArgs e) {
            try {
                // The status is computed again here rather than taken from the BeforeQueryStatus
                // result; any result other than WebDavCanBeAdded shows a message and returns.
                ProjectStatus status = WebDavCanBeAdded();

                switch (status) {
                    case ProjectStatus.WebDavCanBeAdded:
                        break;
                    case ProjectStatus.WebDavAlreadyAdded:
                        MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.",
                                        "GalsaZa WebDAV Server Engine v7.1.4620");
                        return;
                    case ProjectStatus.WrongLanguage:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                        "GalsaZa WebDAV Server Engine v7.1.4620");
                        return;
                    // WrongLanguage and WrongProjectType show the same message.
                    case ProjectStatus.WrongProjectType:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                        "GalsaZa WebDAV Server Engine v7.1.4620");
                        return;
                }

                string wizardPath;
                // A missing HKLM key leaves regKey null, and the resulting exception is caught
                // below and shown.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET")) {
                    // The wizard folder is chosen from the version number in the package's
                    // registry root, tested from 15.0 down to 11.0, and the first match wins.
                    // InstallPath is joined without a separator, so it must end in a backslash.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardPath = (string)regKey.GetValue("InstallPath") + @"v7.1.4620\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardPath = (string)regKey.GetValue("InstallPath") + @"v7.1.4620\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardPath = (string)regKey.GetValue("InstallPath") + @"v7.1.4620\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardPath = (string)regKey.GetValue("InstallPath") + @"v7.1.4620\VSWizard11";
                    else
                        wizardPath = (string) regKey.GetValue("7.1.4620");
                }
                
                // Only the fallback branch can give null here, because a missing InstallPath plus
                // the suffix is still a non-null string.
                if (wizardPath == null) {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 7.1.4620" + Environment.NewLine + "Please reinstall.",
                                    "GalsaZa WebDAV Wizard");
                    return;
                }

                // For example, wizardPath 'C:\X\v7.1.4620\VSWizard15' gives
                // 'C:\X\v7.1.4620\VSWizard15\bin\GalsaZa.WebDAV.Server.Wizard.dll'.
                var dllPath = Path.Combine(wizardPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dllPath)) {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v7.1.4620 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.1.4620");
                    return;
                }

                // GetTypes throws ReflectionTypeLoadException if any type cannot be loaded, and
                // that exception lands in the catch below.
                Assembly assembly = Assembly.LoadFrom(dllPath);
                Type[] types = assembly.GetTypes();
                // Every type named GalsaZa.WebDAV.Server.Wizard…Connect is run, so more than one
                // match runs the wizard more than once.
                foreach (Type t in types) {
                    // sender is the OleMenuCommand that was clicked, so its CommandID.ID decides
                    // which wizard command RunMethod requests.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Creates the type through its public parameterless constructor and invokes the named
        /// public method with the DTE2 and a command name; only 0x100 maps to
        /// AddGalsaZaWebDAVServerImpl, and any other ID maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId) {
            MethodInfo mi = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            mi.Invoke(o, new object[] { GetGlobalService(typeof(EnvDTE.DTE)) as DTE2, 
                                        commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? 
                                            "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e) {
            OleMenuCommand oleMenuCommand = sender as OleMenuCommand;
            if (oleMenuCommand == null) return;
            // Runs before each display of either item, so every display repeats the project lookup
            // and classification, including the file and solution reads for web sites.
            oleMenuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
        }

        private ProjectStatus WebDavCanBeAdded() {
            // No project at all is reported as WrongProjectType, which disables the commands.
            var dte2 = ((DTE2)GetService(typeof(EnvDTE.DTE)));
            var proj = getActiveProject(dte2);

            if (proj != null) {
                return GetProjectStatus(proj, dte2);
            } else {
                return ProjectStatus.WrongProjectType;
            }
        }

        /// <summary>
        /// Falls back in order from the projects selected in Solution Explorer to the startup
        /// projects and then the solution's first project; the result is null only when the
        /// solution has no projects.
        /// </summary>
        private EnvDTE.Project getActiveProject(DTE2 dte) {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0) {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;

                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0) {
                    var projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    // Item(1) on the Projects collection, which is indexed from 1.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            // The first selected entry is cast to Project; an entry of any other type yields null.
            return activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        /// <summary>
        /// Aggregate type GUIDs must include WebSite or WebApplication, and then Kind decides
        /// between the web site checks and the reference checks. Any other Kind, or a web
        /// application without a System.Web or System.Web.Mvc reference, is WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte) {
            var projTypeGuids = GetProjectTypeGuids(project);

            if (!projTypeGuids.Contains(EnvDTEProjectType.WebSite) && !projTypeGuids.Contains(EnvDTEProjectType.WebApplication)) {
                return ProjectStatus.WrongProjectType;
            }

            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") {
                // A null CodeModel skips the language check; a non-null one must report exactly
                // this language GUID.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;
                // Web site
                if (Directory.Exists(project.FullName)) {
                    // GetDirectoryName drops what follows the last backslash, so for FullName
                    // 'C:\Sites\Shop\' binDir is 'C:\Sites\Shop\bin'.
                    var binDir = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binDir, "GalsaZa.WebDAV.Server.dll"))) {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                } else {
                    // Every SlnRelativePath line in the solution file is checked, so a copy of the
                    // DLL found under any listed site counts as already added.
                    foreach (var line in File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath")) {
                            // Takes the text between the first two quotes, for example Shop\ from
                            // SlnRelativePath = "Shop\", then resolves it against the solution's
                            // folder and searches it recursively.
                            var path = line.Split(new[] {'"'})[1];
                            var siteDir = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), path);
                            if (Directory.EnumerateFiles(siteDir, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }

                }
                return ProjectStatus.WebDavCanBeAdded;
            } else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Web application project.
                bool noWebReference = true;
                // project.Object is cast to VSProject to reach References; the first reference
                // named GalsaZa.WebDAV.Server returns at once, whether or not System.Web has been
                // seen.
                var vsProj = (VSProject)project.Object;
                foreach (Reference r in vsProj.References) {
                    if (r.Name == "GalsaZa.WebDAV.Server") {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc") {
                        noWebReference = false;
                    }
                }
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns null only for a null project; otherwise the list is empty when the hierarchy
        /// lookup fails or the hierarchy is not aggregatable.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj) {
            if (proj == null) {
                return null;
            }

            string projectTypeGuidsString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;

            int result = 0;

            // proj.DTE is used as a COM service provider through the helper below.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            if (result == 0 && hierarchy is IVsAggregatableProject) {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsString);
            }

            // The string is semicolon-separated, and the trailing empty entry after a final
            // semicolon is dropped; a malformed entry makes new Guid throw FormatException.
            var guidStrings = projectTypeGuidsString.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            var projGuids = new List<Guid>(guidStrings.Length);
            foreach (var id in guidStrings)
                projGuids.Add(new Guid(id));
            return projGuids;
        }


        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static object GetService(object serviceProvider, Type type) {
            // The interface type's GUID serves as both the service ID and the interface ID.
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Gets the specified global service.
        /// </summary>
        /// <param name="serviceProviderObject">The service provider object.</param>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        private static object GetService(object serviceProviderObject, Guid guid) {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr serviceIntPtr;
            int hr = 0;

            Guid SIDGuid = guid;
            Guid IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out serviceIntPtr);

            // ThrowExceptionForHR throws only for failure HRESULTs, so a nonzero success code
            // returns null.
            if (hr != 0) {
                Marshal.ThrowExceptionForHR(hr);
            } else if (!serviceIntPtr.Equals(IntPtr.Zero)) {
                // The runtime callable wrapper holds its own reference, so releasing the raw
                // pointer balances the reference QueryService handed back.
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }

        /// <summary>
        /// For a .csproj, matched case-insensitively, the file name is appended, so 'C:\Proj\' with
        /// 'App.csproj' gives 'C:\Proj\App.csproj'. Otherwise trailing backslashes collapse to one,
        /// so 'C:\Sites\Shop' becomes 'C:\Sites\Shop\'.
        /// </summary>
        public static string GetFullPath(EnvDTE.Project project) {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase)) {
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            } else {
                // Web site.
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }
    }
}
