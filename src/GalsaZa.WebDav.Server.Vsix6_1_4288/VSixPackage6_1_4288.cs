/*
 * Adds two Visual Studio menu commands, WebDAV and CalDAV/CardDAV, which insert a server
 * implementation into the active project by running an external wizard assembly. Both commands
 * share one query-status handler, which enables them only when GetProjectStatus reports
 * WebDavCanBeAdded. They also share one click handler, which checks the status again, finds the
 * wizard folder from HKLM for this IDE version, loads the wizard DLL and calls RunVsix on its
 * Connect types. During Initialize, if a per-user registry value for the IDE version exists, the
 * four menu items are reordered among the other items from the same vendor and the value is
 * cleared. The static startOfCaption is set by SortCurrentItem and read by IsGalsaZaControl, so it
 * must be set before any caption test.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4288
{
    using System;
    using System.ComponentModel.Design;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using EnvDTE80;
    using Microsoft.Win32;
    using Microsoft.VisualStudio.CommandBars;
    using System.IO;
	using EnvDTE;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration("#110", "#112", "6.1.4288", IconResourceID = 400)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[Guid(GuidList.guidVSPackage2012PkgString)]
	[ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
	public sealed class VSixPackage6_1_4288 : Package
    {
        /// <summary>
        /// Caption prefix shared by the menu items of this package.
        /// </summary>
        private static string startOfCaption;

        /// <summary>
        /// This per-user key holds one value per IDE version, named by DTE.Version; a present value
        /// means that version's menus still need sorting. SetMenuWasCustomized deletes the value
        /// and then deletes the key once it holds no values.
        /// </summary>
        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\6.1.4288";

        /// <summary>
        /// Initializes a new instance of the <see cref="VSixPackage6_1_4288"/> class.
        /// </summary>
        public VSixPackage6_1_4288()
        {
            // Inside this method you can place any initialization code that does not require
            // any Visual Studio service because at this point the package object is created but
            // not sited yet inside Visual Studio environment. The place to do all the other
            // initialization is the Initialize method.
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // If the menu command service is unavailable, no commands are registered and no menu
            // sorting takes place.
            OleMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            if (mcs != null)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // The callback tells the two commands apart by CommandID.ID, so both can share
                // MenuItemCallback and the BeforeQueryStatus handler.
                var menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                // Create the command for the menu item.
                CommandID caldavmenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                var caldavmenuItem = new OleMenuCommand(MenuItemCallback, caldavmenuCommandID);
                caldavmenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(caldavmenuItem);

                // Any exception while sorting menus, including a failure to get the DTE, is shown
                // in a message box and does not stop package initialization.
                try
                {

                    DTE2 dte2 = GetGlobalService(typeof(DTE)) as DTE2;
                    // The check runs once before all four calls, so clearing the registry value in
                    // the first SortCurrentItem call does not skip the other three.
                    if (!IsConfiguredDuringFirstRun(dte2.Version))
                    {
                        // Each call sets startOfCaption from its own text, for example "Add WebDAV
                        // Serv" here and "Add CalDAV/Card" for the CalDAV calls. Only items with
                        // that same prefix count as neighbours to sort among.
                        SortCurrentItem(dte2, "Project", "Add WebDAV Server Implementation 6.1.4288...");
                        SortCurrentItem(dte2, "Web Project Folder", "Add WebDAV Server Implementation 6.1.4288...");
                        SortCurrentItem(dte2, "Project", "Add CalDAV/CardDAV Server Implementation 6.1.4288...");
                        SortCurrentItem(dte2, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.1.4288...");
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the control whose caption matches commandText exactly and uses its 1-based Index
        /// as from. It walks forward past adjacent controls that share the prefix and whose
        /// captions sort before commandText, then moves the item there. If nothing matches, current
        /// stays null and nothing moves, but the registry value is still cleared and separators are
        /// still tidied.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars bars = (CommandBars)dte.CommandBars;//localized way of accessing main menu
            CommandBar projectMenu = bars[commandBarName];

            // Keeps the first 15 characters of the caption as the prefix shared by this item in
            // every version; IsGalsaZaControl depends on it being set first.
            startOfCaption = commandText.Remove(15);//The swc name must be the same in trial and release versions to identify GalsaZa controls.

            int from = 0;
            CommandBarControl current = null;
            foreach (CommandBarControl control in projectMenu.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    from = control.Index;
                    current = control;
                    // If the found item starts a group and the control just before it (from > 1
                    // ensures one exists) is also one of these items, the separator is dropped so
                    // the block is not split.
                    if (current.BeginGroup && from > 1)//separator before the first item of GalsaZa menu items
                        if (IsGalsaZaControl(projectMenu.Controls[from - 1])) current.BeginGroup = false;//move separator
                    break;
                }
            }
            
            // Worked case: from = 5, controls 6 and 7 share the prefix and their captions compare
            // lower than commandText under culture-sensitive CompareTo, and control 8 does not
            // share the prefix, so to ends at 7.
            int to = from;
            while (to < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[to + 1]) && commandText.CompareTo(projectMenu.Controls[to + 1].Caption) > 0)
            {
                to++;
            }
            // Move is called only when there are items to pass and a matching control was found.
            if (from != to)
                if (current != null) current.Move(projectMenu, to);
            
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on any matching item that directly follows another matching item, so
        /// only one separator stays in front of the block. It relies on the startOfCaption set by
        /// the latest SortCurrentItem call.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;
            // Command bar controls are indexed from 1; index i - 1 reaches the previous control,
            // so the first control is skipped.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                control = projectMenu.Controls[i];
                if (control.BeginGroup)
                { 
                    if (IsGalsaZaControl(control))
                        if (IsGalsaZaControl(projectMenu.Controls[i - 1]))
                        {
                            control.BeginGroup = false;
                        }
                }
            }
        }
        
        /// <summary>
        /// Returns true, meaning nothing to do, when the key or this version's value is missing;
        /// only a present value makes Initialize sort the menus.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null) return true;
                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key for writing or creates it, then this version's value is
        /// removed. When no values remain, the key is deleted from its parent. Worked split: the
        /// parent is "SOFTWARE\GalsaZa\WebDAV Server Engine .NET" and the child is "6.1.4288".
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool keyIsEmpty = false;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null) key.DeleteValue(dteversion);
                    keyIsEmpty = key.GetValueNames().Length == 0;
                }
            }

            // The key is deleted only after the using block has closed it.
            if (keyIsEmpty)
            {
                int lastIndexOfSeparator = regVersionKey.LastIndexOf('\\');
                string regVersionKeyParent = regVersionKey.Remove(lastIndexOfSeparator);
                string regVersionKeychild = regVersionKey.Substring(lastIndexOfSeparator + 1);
                using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(regVersionKeyParent, true))
                {
                    if (parent != null) parent.DeleteSubKey(regVersionKeychild);
                }
            }
        }

        /// <summary>
        /// A culture-sensitive prefix test against startOfCaption, which SortCurrentItem must
        /// already have set.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // The status is checked again on click, because the selection may have changed
                // since the query-status handler ran.
                ProjectStatus state = this.WebDavCanBeAdded();
                if (state != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (state)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.1.4288");
                            break;
                        // WrongLanguage and WrongProjectType show the same message;
                        // WebDavCanBeAdded never reaches this switch.
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4288");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4288");
                            break;
                    }
                    return;
                }

                string installPath;
                // The wizard folder depends on the version found in the IDE registry root name.
                // For example, a root containing "14.0" gives the InstallPath value +
                // "v6.1.4288\VSWizard14". Because the parts are joined without a separator,
                // InstallPath must end with a backslash. Other versions read a value named
                // "6.1.4288" directly.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    if (key == null) installPath = null;
                    else if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1) installPath = (string)key.GetValue("InstallPath") + @"v6.1.4288\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1) installPath = (string)key.GetValue("InstallPath") + @"v6.1.4288\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1) installPath = (string)key.GetValue("InstallPath") + @"v6.1.4288\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1) installPath = (string)key.GetValue("InstallPath") + @"v6.1.4288\VSWizard11";
                    else installPath = (string)key.GetValue("6.1.4288");
                }
                // installPath is null when the HKLM key is missing, or when the fallback value
                // "6.1.4288" is absent.
                if (installPath == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.1.4288" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }
                
                string dllPath = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dllPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.1.4288 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.1.4288");
                    return;
                }

                // LoadFrom loads the wizard into the IDE process. RunVsix is invoked on every type
                // whose full name starts with the wizard namespace and ends with "Connect", so
                // several matches run several times.
                var asm = System.Reflection.Assembly.LoadFrom(dllPath);
                var allTypes = asm.GetTypes();
                foreach (var t in allTypes)
                {
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        /// <summary>
        /// Creates an instance with the parameterless constructor and invokes the public method by
        /// name with the DTE2 and an action name. Command ID 0x100 maps to
        /// "AddGalsaZaWebDAVServerImpl", and any other ID maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            var mi = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            mi.Invoke(o, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl"});
        }

        /// <summary>
        /// Runs before the menu is shown and enables the item only for WebDavCanBeAdded. Each query
        /// runs the full project check again, which for web sites can include file system reads.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            var cmd = sender as OleMenuCommand;

            if (cmd != null)
            {
                cmd.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// When no project can be found, the result is WrongProjectType, so the commands stay
        /// disabled in an empty solution.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte2 = (DTE2)this.GetService(typeof(DTE));
            Project project = getActiveProject(dte2);

            if (project != null) return GetProjectStatus(project, dte2);
            else return ProjectStatus.WrongProjectType;

        }

        /// <summary>
        /// Fallback chain: the first project selected in Solution Explorer, then the first startup
        /// project, then the first project in the solution, then null. Startup projects come back
        /// as unique names and are resolved through Solution.Item; Projects.Item is 1-based.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects solutionProjects = dte.Solution.Projects;

                    if (solutionProjects == null || solutionProjects.Count == 0) return null;

                    return solutionProjects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }

            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// A project must first carry the web site or web application type GUID among its aggregate
        /// type GUIDs. Web sites are then checked by code model language and by whether the server
        /// DLL is already on disk. Other projects must be of the C# kind and reference System.Web
        /// or System.Web.Mvc.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) && !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null CodeModel is treated as C# and goes on to the DLL check.
                if (project.CodeModel != null && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                    return ProjectStatus.WrongLanguage;
                else
                {
                    // If FullName is an existing folder, the DLL is looked for in its bin. For
                    // example, FullName "C:\Sites\Demo\" gives bin "C:\Sites\Demo\bin".
                    if (Directory.Exists(project.FullName))
                    {
                        string bin = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(bin, "GalsaZa.WebDAV.Server.dll"))) 
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {
                        // Otherwise the solution file is scanned line by line. For every line
                        // containing "SlnRelativePath", the text between the first pair of double
                        // quotes is joined to the solution folder and searched recursively for the
                        // DLL. A match in any listed site makes the result WebDavAlreadyAdded.
                        foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                            if (line.Contains("SlnRelativePath"))
                            {
                                string webSiteName = line.Split(new char[] { '"' })[1];
                                string webSitePath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), webSiteName);
                                if (Directory.EnumerateFiles(webSitePath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any()) return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else
            {
                // Only these two kinds can pass; the second is rejected for language, and any
                // other kind falls through to WrongProjectType.
                if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||
                    project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
                {
                    if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                    bool noWebReference = true;
                    VSLangProj.VSProject vsProject = (VSLangProj.VSProject)project.Object;
                    foreach (VSLangProj.Reference r in vsProject.References)
                    {
                        // The loop returns as soon as the server reference is found, even if a web
                        // reference was seen first.
                        if (r.Name == "GalsaZa.WebDAV.Server")
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                        if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
                        {
                            noWebReference = false;
                        }
                    }
                    // The project qualifies only if it references System.Web or System.Web.Mvc and
                    // not GalsaZa.WebDAV.Server.
                    if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
                }
                return ProjectStatus.WrongProjectType;
            }
        }

        /// <summary>
        /// Resolves the project's IVsHierarchy through IVsSolution by its unique name. If the
        /// hierarchy is aggregatable, its semicolon-separated type GUID string is parsed. Example:
        /// "{A};{B};" yields two GUIDs because empty entries are dropped. A failed lookup or a
        /// hierarchy that isn't aggregatable yields an empty list, and a null project yields null.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuidsString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            // proj.DTE is used directly as an OLE service provider through the private GetService
            // overloads.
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

            string[] guidStrings = projectTypeGuidsString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            List<Guid> guids = new List<Guid>(guidStrings.Length);

            // new Guid throws if any entry is not a valid GUID string.
            foreach (string guidString in guidStrings) guids.Add(new Guid(guidString));

            return guids;
        }

        /// <summary>
        /// type.GUID, the interface's COM GUID, serves as both the service ID and the requested
        /// interface ID.
        /// </summary>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;
            int hr = 0;
            Guid guidService = guid;
            Guid riid = guidService;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            // A failing HRESULT is raised as an exception, and a zero pointer with success returns
            // null.
            hr = serviceProvider.QueryService(ref guidService, ref riid, out servicePointer);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                // The runtime callable wrapper holds its own reference to the object, so the raw
                // pointer from QueryService is released right away.
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }

            return service;
        }

        /// <summary>
        /// Returns project full path
        /// </summary>
        public static string GetFullPath(Project project)
        {
            // For a .csproj project the result is the folder plus the project file name. For
            // example, FullPath "C:\App\" and FullName "C:\App\App.csproj" give
            // "C:\App\App.csproj". Otherwise trailing backslashes are trimmed and exactly one is
            // added back.
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            {
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }

        #endregion
    }
}
