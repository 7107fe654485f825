/*
 * Registers two Visual Studio menu commands, one for WebDAV and one for CalDAV/CardDAV, which
 * share one click handler and one status handler. The status handler enables them only when
 * GetProjectStatus finds that the active project is a C# web application or web site that does not
 * yet carry the GalsaZa.WebDAV.Server library. A click checks this again, locates the wizard
 * assembly through HKLM and calls RunVsix on its matching Connect types. During Initialize, a
 * pending HKCU value for the running Visual Studio version triggers one pass that reorders the
 * entries among same-prefix captions in two command bars and then deletes that value.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Linq;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE;
using EnvDTE80;
using VSLangProj;
using Microsoft.VisualStudio;


namespace GalsaZa.WebDav.Server.Vsix5_7_3628
{
    /// <summary>
    /// Command IDs registered in Initialize under the command-set Guid; RunMethod sends 0x100 to
    /// the wizard as the WebDAV choice and any other ID as CalDAV/CardDAV.
    /// </summary>
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };

    /// <summary>
    /// ProvideAutoLoad makes Visual Studio load the package when the given UI context becomes
    /// active, not only on first command use, so Initialize and its one-time menu reordering run at
    /// that point.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "5.7.3628", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage5_7_3628 : Package
    {
        /// <summary>
        /// Set by each SortCurrentItem call and read by IsGalsaZaControl, so it is only valid
        /// after SortCurrentItem has run for the menu being inspected.
        /// </summary>
        static string startOfCaption;
        /// <summary>
        /// HKCU key whose value names are Visual Studio versions; a value present for the running
        /// version marks the menus as still to be reordered, and SetMenuWasCustomized removes it
        /// afterwards.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.7.3628";

        public VSixPackage5_7_3628()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this.ToString()));
            base.Initialize();

            // GetService yields null when the service is absent, and the as cast yields null for
            // any other service type; either case skips command registration and the menu
            // reordering, since both sit inside the null check.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Both commands share the command-set Guid and differ only by ID, which is how
                // RunMethod later tells them apart through CommandID.ID.
                CommandID menuItemCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuCommand = new OleMenuCommand(this.MenuItemCallback, menuItemCommandID);
                // BeforeQueryStatus fires each time Visual Studio is about to show the item, so
                // enablement follows whichever project is active at that moment.
                menuCommand.BeforeQueryStatus += new EventHandler(this.queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuCommand);

                CommandID menuItemCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuCommand2 = new OleMenuCommand(MenuItemCallback, menuItemCommandID2);
                menuCommand2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuCommand2);

                try
                {
                    // Any exception in this block, from the DTE, registry or CommandBars calls, is
                    // shown in a message box, while the commands registered above stay registered.
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;

                    // IsConfiguredDuringFirstRun returns false only when the HKCU value for this
                    // dte.Version exists, which is the one case that triggers the reordering.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // The first call already deletes the registry value, but the other three
                        // still run because the check is made once; each caption is placed in both
                        // command bars.
                        SortCurrentItem(dte, "Project", @"Add WebDAV Server Implementation 5.7.3628...");
                        SortCurrentItem(dte, "Web Project Folder", @"Add WebDAV Server Implementation 5.7.3628...");

                        SortCurrentItem(dte, "Project", @"Add CalDAV/CardDAV Server Implementation 5.7.3628...");
                        SortCurrentItem(dte, "Web Project Folder", @"Add CalDAV/CardDAV Server Implementation 5.7.3628...");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            }
        }


        /// <summary>
        /// Finds the control whose caption equals commandText in the named command bar, walks down
        /// past following entries that share its 15-character prefix and compare lower than it, and
        /// moves it there. It then clears the registry value and redundant group separators. If no
        /// caption matches, itemToSort stays null and nothing is moved.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];

            // Keeps the first 15 characters as the group prefix: "Add WebDAV Server Implementation
            // 5.7.3628..." gives "Add WebDAV Serv", and the CalDAV text gives "Add CalDAV/Card".
            // Remove(15) throws if commandText is shorter than 15 characters.
            startOfCaption = commandText.Remove(15);

            // find menu item and its index
            int indexOfGalsaZa = 0;
            CommandBarControl itemToSort = null;
            foreach (CommandBarControl control in projectMenu.Controls)
                if (control.Caption.Equals(commandText))
                {
                    // Control indexes are 1-based, matching the Controls indexer used below.
                    indexOfGalsaZa = control.Index;
                    itemToSort = control;
                    // When the item starts a group but the entry just above shares its prefix, the
                    // separator would split the group, so it is dropped; index 1 is excluded
                    // because nothing is above it.
                    if (itemToSort.BeginGroup && indexOfGalsaZa > 1 && IsGalsaZaControl(projectMenu.Controls[indexOfGalsaZa - 1]))
                        itemToSort.BeginGroup = false;
                    break;
                }

            // find the last GalsaZa menu item 
            int maxindex = indexOfGalsaZa;
            // Walks down while the next entry belongs to the group and sorts before this caption,
            // e.g. an older "Add WebDAV ... 5.5..." stays above, up to the last entry.
            while (maxindex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[maxindex + 1]) &&
                commandText.CompareTo(projectMenu.Controls[maxindex + 1].Caption) > 0)
            {
                ++maxindex;
            }

            // move the item up the GalsaZa list:
            if (indexOfGalsaZa != maxindex)
                if (itemToSort != null)
                    itemToSort.Move(projectMenu, maxindex);

            // Runs on every SortCurrentItem call, so the value is gone after the first call and
            // later calls find nothing to delete.
            SetMenuWasCustomized(dte.Version);

            // Moving a control can leave a group separator between two same-prefix entries, so a
            // final pass over the whole bar clears them.
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on every control that shares the current startOfCaption prefix with
        /// the control right above it, so the group shows without inner separators; it depends on
        /// startOfCaption having been set by the caller.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            for (int i = 2; i <= projectMenu.Controls.Count; i++) // 1 based, the first has no previous 
            {
                CommandBarControl control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the HKCU key or the value named dteversion is missing. For example,
        /// with only a value named "14.0" present, a "14.0" instance gets false and reorders its
        /// menus, while any other version gets true.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            // OpenSubKey without a writable flag opens the key read-only, which is enough for this
            // lookup.
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (subKey == null)
                    return true;

                return subKey.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key, creating it if absent, and the value for this version is
        /// deleted. When no values remain, the version key itself is removed from its parent.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool isEmpty = false;

            using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (subKey != null)
                {
                    if (subKey.GetValue(dteversion) != null)
                        subKey.DeleteValue(dteversion);

                    // Counted inside the using block because the key is disposed before the
                    // parent-level delete below.
                    isEmpty = subKey.GetValueNames().Length == 0;
                }
            }

            // when there are no more versions - 
            // remove empty Version Key
            if (isEmpty)
            {
                // Splits regVersionKey at its last backslash into the parent
                // "SOFTWARE\GalsaZa\WebDAV Server Engine .NET" and the child "5.7.3628"; the
                // parent is opened writable because DeleteSubKey needs write access.
                int lastIndex = regVersionKey.LastIndexOf('\\');
                string parentKeyName = regVersionKey.Remove(lastIndex);
                string subKeyName = regVersionKey.Substring(lastIndex + 1);
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (subKey != null)
                        subKey.DeleteSubKey(subKeyName);
                }
            }
        }

        /// <summary>
        /// Prefix test against startOfCaption; any control whose caption starts with the same 15
        /// characters counts as part of the group, whatever version its caption names.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption); // this control has caption, not... just separator
        }

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            // Exceptions from the registry, assembly loading or the wizard itself all end in one
            // message box showing the exception text.
            try
            {
                // Status is checked again at click time because the project may have changed since
                // the menu was shown; WrongLanguage and WrongProjectType show the same message.
                ProjectStatus status = WebDavCanBeAdded();
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.7.3628");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3628");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3628");
                            break;
                    }
                    return;
                }


                //Locate wizard path in HKLM/Software/GalsaZa/WebDAV Server Engine .NET
                string wizardPath = null;
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The Visual Studio version is read from the package's ApplicationRegistryRoot
                    // path: a root containing "14.0" yields InstallPath + "v5.7.3628\VSWizard14",
                    // joined with no separator added. Other roots fall back to a value named
                    // "5.7.3628" that holds the whole wizard path.
                    if (base.ApplicationRegistryRoot.Name.IndexOf(@"15.0") != -1)
                        wizardPath = (string)registryKey.GetValue("InstallPath") + @"v5.7.3628\VSWizard15";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf(@"14.0") != -1)
                        wizardPath = (string)registryKey.GetValue("InstallPath") + @"v5.7.3628\VSWizard14";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf(@"12.0") != -1)
                        wizardPath = (string)registryKey.GetValue("InstallPath") + @"v5.7.3628\VSWizard12";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf(@"11.0") != -1)
                        wizardPath = (string)registryKey.GetValue("InstallPath") + @"v5.7.3628\VSWizard11";
                    else
                        wizardPath = (string)registryKey.GetValue("5.7.3628");
                }

                if (wizardPath == null)
                {
                    MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 5.7.3628" + Environment.NewLine + @"Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                // The wizard assembly is looked for in a bin subfolder of wizardPath; a missing
                // file is reported as the engine having been uninstalled while this package
                // remained.
                string dll = Path.Combine(wizardPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dll))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.7.3628 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.7.3628");
                    return;
                }

                // LoadFrom uses the load-from context, so the wizard's own dependencies can
                // resolve from its folder.
                Assembly assembly = Assembly.LoadFrom(dll);
                Type[] types = assembly.GetTypes();

                foreach (var type in types)
                {
                    // Each type whose full name starts with "GalsaZa.WebDAV.Server.Wizard" and
                    // ends with "Connect" gets its own RunVsix call; the clicked command's ID
                    // decides which implementation is requested.
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Needs t to have a public parameterless constructor and a public method named methodName
        /// that takes a DTE2 and a string; a command ID of 0x100 sends VSW_IT_WEB_DAV, and any
        /// other ID sends VSW_IT_CAL_CARD_DAV.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo mInfo = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            mInfo.Invoke(instance, new object[] {
				GetGlobalService(typeof(DTE)) as DTE2,
				commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? VSW_IT_WEB_DAV : VSW_IT_CAL_CARD_DAV });
        }

        /// <summary>
        /// Only Enabled is set, and each query reruns the full project check through
        /// WebDavCanBeAdded.
        /// </summary>
        void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                menuCommand.Enabled = (WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded);
            }
        }


        /// <summary>
        /// When no active project is resolved, reports WrongProjectType, which disables both
        /// commands.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project proj = getActiveProject(dte);

            if (null != proj)
                return GetProjectStatus(proj, dte);

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Picks the project in three steps: the first entry of ActiveSolutionProjects, else the
        /// first startup project looked up by its unique name through Solution.Item, else item 1 of
        /// Solution.Projects; returns null when the solution has no projects.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                // if there are no opened documents - we have nothing in ActiveSolutionProjects
                // Take first from StartupProjects for these cases...
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    // Well. simple case - just one startup project... (or no projects...)
                    // Let's try Projects:
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;

                    // Projects.Item is 1-based, so this is the first project.
                    return projects.Item(1); // Should be simple heuristic for these cases...
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }


        /// <summary>
        /// Requires the WebSite or WebApplication flavor among the project's aggregate type GUIDs,
        /// then branches on project.Kind. Web sites are checked by language and by the library file
        /// on disk, C# projects by their references, and VB projects are rejected as WrongLanguage.
        /// Any other kind, and a C# project with neither System.Web nor System.Web.Mvc referenced,
        /// falls through to WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> projectTypes = GetProjectTypeGuids(project);

            if (!(projectTypes.Contains(EnvDTEProjectType.WebSite
                                        ) || projectTypes.Contains(EnvDTEProjectType.WebApplication)))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") // WebSite Project
            {
                //WebSite project CodeModel is null while project is unloaded.
                if ((project.CodeModel != null) && (project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}"))
                    return ProjectStatus.WrongLanguage;
                else
                {
                    // A loaded web site's FullName is tested as a directory; when it is not one,
                    // the solution file is scanned instead.
                    if (Directory.Exists(project.FullName))
                    {
                        // detect if already added
                        string binFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else // unloaded 
                    {
                        // For each line containing SlnRelativePath, the first double-quoted text
                        // is taken as a folder relative to the solution: SlnRelativePath =
                        // "Site1\" gives Site1\ under the solution folder, which is searched
                        // recursively. Every such line is checked, so the library found under any
                        // of them returns WebDavAlreadyAdded.
                        string[] lines = File.ReadAllLines(dte.Solution.FullName);
                        foreach (string line in lines)
                            if (line.Contains("SlnRelativePath"))
                            {
                                string relativePath = line.Split('"')[1];
                                string path = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                                if (Directory.EnumerateFiles(path, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }

                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || // C# project
                     project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")  // VB project
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Starts true and turns false once a web reference is seen; a
                // GalsaZa.WebDAV.Server reference returns at once, whatever came before it.
                bool noWebReference = true;
                VSProject vsProject = (VSProject)project.Object;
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

                // Reaching this point without System.Web or System.Web.Mvc drops to
                // WrongProjectType below.
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }



        /// <summary>
        /// Resolves the project's hierarchy through IVsSolution by unique name and, when that
        /// hierarchy is aggregatable, reads its semicolon-separated type GUID string; two braced
        /// GUIDs joined by ';' become a two-element list. A failed lookup or a non-aggregatable
        /// hierarchy leaves the string empty and gives an empty list; a null project returns null.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null) return null;

            string projectTypeGuids = "";

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;
            // proj.DTE is used as a COM service provider, hence the private static GetService
            // overloads rather than the package's own instance GetService.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            // If found and IVsHierarchy is aggregatable, project type Guids
            if (result == 0 && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            string[] guids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> output = new List<Guid>(guids.Length);

            foreach (string guid in guids)
                output.Add(new Guid(guid));

            return output;
        }

        /// <summary>
        /// Queries by the type's GUID, which for an interop interface type is its interface ID.
        /// </summary>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Uses the same GUID as both the service ID and the requested interface ID. A failing
        /// HRESULT is thrown as an exception. On success the raw pointer is wrapped in a runtime
        /// callable wrapper and the pointer's own reference is released, since the wrapper holds
        /// its own; a zero pointer yields null.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;
            int hr = 0;
            Guid serviceGuid = guid;
            Guid riid = serviceGuid;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref serviceGuid, ref riid, out servicePointer);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }
            return service;
        }

        //get the FullPath for 4.0, 3.5, vc++ projects
        public static string GetFullPath(EnvDTE.Project project)
        {
            // Reads the FullPath project property. For a .csproj, matched case-insensitively, the
            // project file name is appended; otherwise the result ends in exactly one backslash,
            // so "Web\\" and "Web" both become "Web\".
            string result = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                result = Path.Combine(result, Path.GetFileName(project.FullName));
            }
            else
            {
                result = result.TrimEnd('\\') + "\\";
            }
            return result;
        }


        #region " WebsitePackage "
		/// <summary>
		/// Passed to RunVsix as the second argument to choose which server implementation the
		/// wizard adds.
		/// </summary>
		private const string VSW_IT_WEB_DAV                = @"AddGalsaZaWebDAVServerImpl"; 
		private const string VSW_IT_CAL_CARD_DAV           = @"AddGalsaZaCalDAVCardDAVServerImpl"; 
		#endregion
	}

	/// <summary>
	/// Flavor GUIDs searched for in GetProjectTypeGuids' result; when neither is present,
	/// GetProjectStatus returns WrongProjectType.
	/// </summary>
	static class EnvDTEProjectType
	{
		internal static Guid WebSite        = new Guid(@"{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
		internal static Guid WebApplication = new Guid(@"{349C5851-65DF-11DA-9384-00065B846F21}");
	}

    /// <summary>
    /// Result of GetProjectStatus: only WebDavCanBeAdded enables the commands, and the click
    /// handler turns the other values into messages.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }

}
