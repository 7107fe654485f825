namespace GalsaZa.WebDav.Server.Vsix8_0_5051
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.CommandBars;
    using EnvDTE;
    using EnvDTE80;
    using VSLangProj;


    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    ///
    /// <remarks>
    /// <para>The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell. This package uses the
    /// helper classes defined inside the Managed Package Framework (MPF) to do it: it derives from the
    /// Package class that provides the implementation of the IVsPackage interface and uses the
    /// registration attributes defined in the framework to register itself and its components with the shell.
    /// These attributes tell the pkgdef creation utility what data to put into .pkgdef file.</para>
    /// <para>To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.</para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute registers a icon to use when displaying information about the package.
    [InstalledProductRegistration("#110", "#112", "8.0.5051", IconResourceID = 400)] 

    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // Register the wizard guid
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")] 
    public sealed class VSixPackage8_0_5051 : Package
    {
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        /// 
        private static string startOfCaption;
        /// <summary>
        /// Per-user key, one value per Visual Studio version; a present value means that version's
        /// menu still needs ordering.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\8.0.5051";

        public VSixPackage8_0_5051()
        {
            Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }



        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// Sort "GalsaZa WebDAV Server Engine" if it is not sorted.
        /// Add menuitem.
        /// </summary>
        
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)

            OleMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            if (null != mcs)
            {
                // Create the command for the menu item, project.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand queryStatusMenuCommand = new OleMenuCommand(MenuItemCallback, menuCommandID);
                queryStatusMenuCommand.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(queryStatusMenuCommand);

                // Create the command for the menu item, project folder.
                menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                queryStatusMenuCommand = new OleMenuCommand(MenuItemCallback, menuCommandID);
                queryStatusMenuCommand.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(queryStatusMenuCommand);

                try
                {
                    DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
                    // Ordering runs only when the per-user key holds a value named by this DTE
                    // version; a missing key or value skips it.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Sort "GalsaZa WebDAV Server Engine" for this hive if it is not sorted yet.
                        // If it is sorted - we cannot recognize this and resort next time.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 8.0.5051...");
                        // Each caption is ordered on both the project and web folder context
                        // menus, so both menus keep the same order.
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 8.0.5051...");

                        // The CalDAV/CardDAV items are ordered after the WebDAV ones, so each call
                        // sees the order left by the calls before it.
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 8.0.5051...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 8.0.5051...");
                    }
                }
                catch (Exception exc)
                {
                    System.Windows.Forms.MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Sort our menu items.
        /// </summary>
        /// <param name="dte">This application object.</param>
        /// <param name="commandBarName">Name of the command bar to find.</param>
        /// <param name="commandText">String that caption of our menu item starts with.</param>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            // Sort "GalsaZa WebDAV Server Engine"
            // http://msdn.microsoft.com/en-us/library/envdte.commandbarcontrol.caption.aspx
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectCommandBar = commandBars[commandBarName];
            // Keeps the first 15 characters of the caption as the prefix shared by this package's
            // items; the caption must be at least 15 characters or Remove throws.
            startOfCaption = commandText.Remove(15);
            int indexOfCurrentItem = 0;
            CommandBarControl projectMenuItem = null;
            // Get index of the current menu item.
            foreach (CommandBarControl commandBarControl in projectCommandBar.Controls)
            {
                if (commandBarControl.Caption.Equals(commandText))
                {
                    // CommandBarControl.Index is 1-based, which is why Controls is indexed with it
                    // directly.
                    indexOfCurrentItem = commandBarControl.Index;
                    projectMenuItem = commandBarControl;
                    // Drops the separator above the item when the control just above also belongs
                    // to this package, so the group is not split.
                    if (projectMenuItem.BeginGroup && indexOfCurrentItem > 1 && IsGalsaZaControl(projectCommandBar.Controls[indexOfCurrentItem - 1]))
                        projectMenuItem.BeginGroup = false;
                    break;
                }
            }
            // Get index of our last menu item.
            int indexOfLastGalsaZaMenuItem = indexOfCurrentItem;
            int indexSaved = indexOfCurrentItem;
            // Walks down past adjacent items of this package whose captions sort before this one;
            // the new index is where the item belongs in ordinal-by-culture order.
            while (indexSaved < projectCommandBar.Controls.Count && IsGalsaZaControl(projectCommandBar.Controls[indexSaved + 1]) && (commandText.CompareTo(projectCommandBar.Controls[indexSaved + 1].Caption) > 0))
            {
                indexSaved++;
            }
            if (indexOfCurrentItem != indexSaved)
            {
                indexOfLastGalsaZaMenuItem = indexSaved;
            }
            // If menu item needs to be sorted - sort it.
            if (indexOfCurrentItem != indexOfLastGalsaZaMenuItem)
            {
                if (projectMenuItem != null)
                {
                    // Move is skipped when the caption was never found, because indexOfCurrentItem
                    // then stays 0.
                    projectMenuItem.Move(projectCommandBar, indexOfLastGalsaZaMenuItem);
                }
            }

            // Clears this version's value after every call, so later starts skip ordering even if
            // only some items were moved.
            SetMenuWasCustomized(dte.Version);
            // Separators are cleaned across the whole bar, which also covers separators left by
            // earlier moves.
            RemoveExtraSeparators(projectCommandBar);
        }

        /// <summary>
        /// Remove extra separators between WebDAV server engine items.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl projectMenuItem;
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                projectMenuItem = projectMenu.Controls[i];
                // Starts at 2: the first control has no control before it.
                if (projectMenuItem.BeginGroup && IsGalsaZaControl(projectMenuItem) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    projectMenuItem.BeginGroup = false;
                }
            }
        }
        
        /// <summary>
        /// Sharing different computers - if registry record exists - config is needed.
        /// If record does not exist then config is not needed.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (registryKey == null)
                    return true;
                else
                {
                    return (registryKey.GetValue(dteversion) == null);
                }
            }
        }

        /// <summary>
        /// Delete version key from registry because menu was customized.
        /// If there is no version keys - delete folder with the current DAV version.
        /// </summary>
        /// <param name="dteversion">Version number of DTE.</param>
        private static void SetMenuWasCustomized(string dteversion)
        {
            // The version key is dropped once its last value is gone, so no empty key is left
            // behind.
            bool needToDeletePathFolder = false;
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (registryKey != null)
                {
                    if (registryKey.GetValue(dteversion) != null)
                        registryKey.DeleteValue(dteversion);
                    // True only when no per-version value remains under the key.
                    needToDeletePathFolder = (registryKey.GetValueNames().Length == 0);
                }
            }
            if (needToDeletePathFolder)
            {
                // Splits the key path at its last backslash: the parent path and the version leaf
                // "8.0.5051" under it.
                int lastSlash = regVersionKey.LastIndexOf('\\');
                string path = regVersionKey.Remove(lastSlash);
                string folderToDelete = regVersionKey.Substring(lastSlash + 1);
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (registryKey != null)
                        registryKey.DeleteSubKey(folderToDelete);
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Depends on startOfCaption, which SortCurrentItem sets; calling it earlier gives
            // StartsWith a null argument.
            return control.Caption.StartsWith(startOfCaption);
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// Run AddGalsaZaWebDAVServer wizard if this project can be updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus projectStatus = WebDavCanBeAdded();
                // Every other status shows a message, or nothing, and stops before the wizard is
                // looked up.
                if (projectStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    // If project is unsuitable - show message.
                    switch (projectStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v8.0.5051");
                            break;
                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v8.0.5051");
                            break;
                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v8.0.5051");
                            break;
                        default:
                            break;
                    }
                    return;
                }

                string wizardFolder, connectPath;

                // Get registry record.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {   // Assuming both 32 bit and 64 bit platforms install to the same key as iis7.
                    // Picks the wizard folder from the version number in this instance's registry
                    // root; versions not listed fall back to a value named "8.0.5051".
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardFolder = (string)key.GetValue("InstallPath") + "v8.0.5051" + "\\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardFolder = (string)key.GetValue("InstallPath") + "v8.0.5051" + "\\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardFolder = (string)key.GetValue("InstallPath") + "v8.0.5051" + "\\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardFolder = (string)key.GetValue("InstallPath") + "v8.0.5051" + "\\VSWizard11";
                    else
                        wizardFolder = (string)key.GetValue("8.0.5051");
                }

                // A null here means the install record lacks the value; a missing HKLM key throws
                // earlier instead and is shown by the catch.
                if (wizardFolder == null)
                {
                    System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: " + "8.0.5051" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                // Build path to Connect module.
                connectPath = Path.Combine(wizardFolder, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                // Check wether the file exists.
                if (!File.Exists(connectPath))
                {
                    System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v8.0.5051 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v8.0.5051");
                    return;
                }

                // Call Connect module.
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.LoadFrom(connectPath);
                //Get all types available in this assembly.
                Type[] types = myAssembly.GetTypes();
                foreach (Type t in types)
                {
                    // Every loaded type whose full name starts with the wizard namespace and ends
                    // with "Connect" is run, so more than one match runs the wizard more than
                    // once.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && (t.FullName.EndsWith("Connect")))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString());
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            System.Reflection.MethodInfo method = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            // The command ID picks which wizard mode string is passed; any ID other than the
            // WebDAV one chooses the CalDAV/CardDAV mode.
            method.Invoke(instance, new object[] { Package.GetGlobalService(typeof(DTE)) as DTE2, (commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl) ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                // Enabled if project may be updated.
                menuCommand.Enabled = (WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded);
            }
        }

        /// <summary>
        /// Is this project suitable to add WebDAV component to it?
        /// </summary>
        /// <returns>If we can add WebDAV server component.</returns>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            // get the selection in the solution explorer
            Project project = getActiveProject(dte);
            if (project != null)
                return GetProjectStatus(project, dte);
            // No project at all is reported as the wrong project type.
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Gets the active project from the user context.
        /// </summary>
        /// <param name="dte">Automation object.</param>
        /// <returns>Active project or null if there are no projects in the solution.</returns>
        private Project getActiveProject(DTE2 dte)
        {
            // get the selection in the solution explorer
            Array selectedProjects = dte.ActiveSolutionProjects as Array;
            // Order of choice: Solution Explorer selection first, then the startup projects, then
            // the first project in the solution.
            if (selectedProjects == null || selectedProjects.Length == 0)
            {
                // solution explorer selection is empty, let's try startup projects
                selectedProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (selectedProjects == null || selectedProjects.Length == 0)
                {
                    // we have no selected project
                    // check if there are any projects in the solution
                    EnvDTE.Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null; // There are no projects at all in the solution.

                    // return the first project in the solution.
                    return projects.Item(1);
                }
                return dte.Solution.Item(selectedProjects.GetValue(0)); // a startup project is named by its unique name
            }
            // return the first selected project
            return selectedProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Gets whether the specified project is a website project or an other project type.
        /// </summary>
        /// <param name="project">The project to test.</param>
        /// <param name="dte">Automation object.</param>
        /// <returns>Project type.</returns>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);

            // Only project types reported by the aggregated type GUIDs count, so flavored web
            // projects are recognized too.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) &&
                !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            // http://www.visualstudio.com/en-us/downloads#other
            // Can check project language for Web sites in Visual Studio 11 Beta.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {   // Web Site

                // A null CodeModel skips the language check, so the site is treated as C#.
                if ((project.CodeModel != null) && (project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}"))
                    return ProjectStatus.WrongLanguage;

                // Check whether there is a compiled website with this DAV version in bin folder.
                string path = project.FullName;

                // If Web Site directory exists - it is a file based website.
                if (Directory.Exists(path))
                {
                    // The bin folder is taken next to the directory part of FullName.
                    string binPath = Path.Combine(Path.GetDirectoryName(path), "bin");
                    if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // Other web sites are found through SlnRelativePath lines in the .sln file;
                    // the path is the first quoted value on each line.
                    string[] lines = File.ReadAllLines(dte.Solution.FullName);
                    foreach (string line in lines)
                        if (line.Contains("SlnRelativePath"))
                        {
                            string relativePath = line.Split('\"')[1];
                            string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                            // Any copy of the server assembly anywhere under the site folder
                            // counts as already added.
                            if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }

                return ProjectStatus.WebDavCanBeAdded;
            }
            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {   // C# Web Application, VB Web Application
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;
                VSProject vsProject = (VSProject)project.Object;
                foreach (Reference asmref in vsProject.References)
                {
                    // A reference to the server assembly wins over all others, even if it is
                    // listed after System.Web.
                    if (asmref.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    // The only way to recognixe that it is an ASP.NET application.
                    if (asmref.Name == "System.Web" || asmref.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Get project type using IVsAggregatableProject.
        /// It's the only way to get project type with some VS plugins. (PageSpeed)
        /// </summary>
        /// <param name="proj">Requested project.</param>
        /// <returns>List of guids for project.</returns>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            // Null input gives null, which GetProjectStatus would then dereference.
            if (proj == null)
            {
                return null;
            }
            string projectKinds = "";

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // Non-aggregatable hierarchies, or a failed lookup, leave projectKinds empty, which
            // gives an empty list and so WrongProjectType.
            if (result == 0 && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectKinds);
            }

            // Example: "{A};{B};" gives two GUIDs; empty entries are dropped.
            string[] kindsArray = projectKinds.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> kindGuids = new List<Guid>(kindsArray.Length);

            foreach (string guid in kindsArray)
                kindGuids.Add(new Guid(guid));

            return kindGuids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider =
                null;
            IntPtr serviceIntPtr;
            int hr = 0;
            Guid serviceGuid = guid;
            // The service GUID is also used as the interface ID, so the returned pointer is that
            // type's interface.
            Guid iidGuid = serviceGuid;

            serviceProvider =
                (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)
              serviceProviderObject;

            hr = serviceProvider.QueryService(ref serviceGuid,
                ref iidGuid, out serviceIntPtr);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                // The reference from QueryService is released once the runtime wrapper holds its
                // own.
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }

        /// <summary>
        /// Get path to project folder or to folder that contains .csproj file.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            // If path to csproj file is not valid () dir is taken from "FullPath".
            string path = project.Properties.Item("FullPath").Value.ToString();
            // For a .csproj the returned path names the project file; otherwise it is the folder
            // with exactly one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }

        #endregion
    }

    static class EnvDTEProjectType
    {
        /// <summary>
        /// Web site project kind; the same GUID is also compared as a string against project.Kind.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    static class PkgCmdIDList
    {
        /// <summary>
        /// Must match the command IDs in the .vsct file; the WebDAV ID also picks the wizard mode
        /// in RunMethod.
        /// </summary>
        public const UInt32 AddGalsaZaWebDAVServerImpl      = 0x00100;
        public const UInt32 AddGalsaZaCalDAVCardDAVServerImpl = 0x00101;
    }

    /// <summary>
    /// Possible values returned by method WebDavCanBeAdded.
    /// </summary>
    public enum ProjectStatus
    {
        /// <summary>
        /// Project has the version of WebDAV in bin directory.
        /// </summary>
        WebDavAlreadyAdded,
        /// <summary>
        /// WebDAV can be added.
        /// </summary>
        WebDavCanBeAdded,
        /// <summary>
        /// Project is not a Web application or Web site or there is neither bin folder nor "GalsaZa.WebDAV.Server.dll" reference in the project.
        /// </summary>
        WrongProjectType,
        /// <summary>
        /// Project is not a C# Web application or Web site.
        /// </summary>
        WrongLanguage
    }
}
