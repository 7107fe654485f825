namespace GalsaZa.WebDav.Server.Vsix6_0_4185
{
    using System;
    using System.ComponentModel.Design;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.VisualStudio.OLE.Interop;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.CommandBars;
    using VSLangProj;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </remarks>
    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the informations needed to show the this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "6.0.4185", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage6_0_4185 : Microsoft.VisualStudio.Shell.Package
    {
        /// <summary>
        /// Set by SortCurrentItem to the first 15 characters of the command caption;
        /// IsGalsaZaControl compares against it, so it must be set before any caption test runs.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// Per-user key holding one value per DTE version; a missing value means the menu for that
        /// version has already been reordered.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.0.4185";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_4185()
        {
            Debug.WriteLine(string.Format(
                global::System.Globalization.CultureInfo.CurrentCulture, 
                "Entering constructor for: {0}", 
                this.ToString()));
        }



        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine (
                string.Format(global::System.Globalization.CultureInfo.CurrentCulture, 
                "Entering Initialize() of: {0}", this.ToString()));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the menu command service no commands are registered and the menu reordering
            // is skipped as well.
            if ( null != mcs )
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands share one callback and one status handler; they are told apart
                // later only by CommandID.ID.
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand( menuItem );

                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItem2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);
                menuItem2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand( menuItem2 );


                // Update menu list order after install
                try
                {
                    DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
                    // Reordering runs only while the registry still holds a value for this DTE
                    // version, so it happens once per version after installation.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.0.4185...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.0.4185...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.4185...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.4185...");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reordering is shown to the user but does not stop package
                    // loading; the commands are already registered.
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the named command down past adjacent controls whose captions share the same
        /// 15-character prefix and sort before it, keeping those commands alphabetical.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            Microsoft.VisualStudio.CommandBars.CommandBars commandBars = (Microsoft.VisualStudio.CommandBars.CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            // Throws if commandText is shorter than 15 characters. For "Add WebDAV Server
            // Implementation 6.0.4185..." the prefix is "Add WebDAV Serv".
            startOfCaption = commandText.Remove(15);
            // Stays 0 when no caption matches; curControl then stays null and no move happens.
            int index = 0;
            CommandBarControl curControl = null;
            foreach (CommandBarControl control in projectMenu.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    index = control.Index;
                    curControl = control;
                    // Drops the separator when the preceding control is one of these commands, so
                    // they stay in one group.
                    if (curControl.BeginGroup && index > 1 && IsGalsaZaControl(projectMenu.Controls[index-1]))
                        curControl.BeginGroup = false;
                    break;
                }
            }
            int newIndex = index;
            // Controls are indexed from 1; the loop stops on the first control that is not one of
            // these commands or that sorts after commandText, or at the last control.
            while (newIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newIndex + 1]) && commandText.CompareTo(projectMenu.Controls[newIndex + 1].Caption) > 0)
            {
                newIndex++;
            }
            if (index != newIndex)
                if (curControl != null)
                    curControl.Move(projectMenu, newIndex);

            // Clears the first-run marker after every call, so the later calls in Initialize find
            // it already gone; only the Initialize check gates them.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears the group separator on any of these commands that directly follows another one,
        /// leaving at most one separator before the block.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl control = projectMenu.Controls[i];
                // Starts at 2: the first control has none before it in the 1-based range.
                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }


        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                // A missing key also counts as already configured, so no reordering occurs.
                if (key == null) return true;
                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Removes this version's marker and, once the key holds no values, deletes the whole
        /// version key.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool remove = false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null)
                        key.DeleteValue(dteversion);
                    // Checked inside the using block because the key must be closed before its
                    // parent deletes it.
                    remove = key.GetValueNames().Length == 0;
                }
            }
            if (remove)
            {
                // Splits the key path at the last backslash: parent "SOFTWARE\GalsaZa\WebDAV Server
                // Engine .NET", child "6.0.4185".
                int lastindex = regVersionKey.LastIndexOf('\\');
                string keyPath = regVersionKey.Remove(lastindex);
                string subKeyName = regVersionKey.Substring(lastindex + 1);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                        key.DeleteSubKey(subKeyName);
                }
            }
        }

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
            // Any exception, including from the loaded wizard, ends in a message box instead of
            // reaching the shell.
            try
            {
                ProjectStatus projectStatus = WebDavCanBeAdded();
                // Recomputes the status at click time because the project may have changed since
                // the menu status was queried.
                if (projectStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (projectStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.0.4185");
                            break;
                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4185");
                            break;
                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4185");
                            break;
                    }
                    return;
                }

                // Get the installation path.
                string strInstallPath;
                // The wizard folder depends on which IDE hosts the package, taken from the
                // registry root name, e.g. InstallPath + "v6.0.4185\VSWizard15" when the name
                // contains "15.0".
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    if (key == null)
                        strInstallPath = null;
                    // VS2017
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"15.0") != -1)
                        strInstallPath = (string)key.GetValue("InstallPath") + @"v6.0.4185\VSWizard15";
                    // VS2015
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"14.0") != -1)
                        strInstallPath = (string)key.GetValue("InstallPath") + @"v6.0.4185\VSWizard14";
                    // VS2013
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"12.0") != -1)
                        strInstallPath = (string)key.GetValue("InstallPath") + @"v6.0.4185\VSWizard12";
                    // VS2012
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"11.0") != -1)
                        strInstallPath = (string)key.GetValue("InstallPath") + @"v6.0.4185\VSWizard11";
                    else
                        strInstallPath = (string)key.GetValue("6.0.4185");
                }

                // Null when the key is missing or the chosen value is absent.
                if (strInstallPath == null)
                {
                    System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.0.4185" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                // Construct the location of GalsaZa.WebDAV.Server.Wizard.dll
                string strAssemblyToLoad = Path.Combine(strInstallPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                // The install key can outlive the installed files.
                if (!System.IO.File.Exists(strAssemblyToLoad))
                {
                    System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.4185 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.0.4185");
					return;
                }

                // Load the run-time.
                Assembly asmWizard = Assembly.LoadFrom(strAssemblyToLoad);

                // Get all types in the assembly.
                Type[] typeArrAssemblyTypes = asmWizard.GetTypes();

                // Loop through all assembly types to locate Connect class.
                foreach (Type t in typeArrAssemblyTypes)
                {
                    // Look for Connect class, because it containts the RunVsix method.
                    if (t.FullName.StartsWith(@"GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith(@"Connect"))
                        // Run the RunVsix method.
                        RunMethod(t, @"RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Runs required method from required type.
        /// </summary>
        /// <param name="t">The Type to call static method from.</param>
        /// <param name="methodName">Name of the method.</param>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            // Locate the method.
            MethodInfo methodInfo = t.GetMethod(methodName);

            // Create instance of the Connect class.
            object connectObject = Activator.CreateInstance(t);

            // Call the method.
            methodInfo.Invoke(connectObject, new object[] { Package.GetGlobalService(typeof(DTE)) as DTE2, commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Runs each time the shell queries the menu, so the command is greyed out unless the
        /// wizard can apply to the current project.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand command = sender as OleMenuCommand;
            if (command != null)
            {
                command.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            // Casting throws if the DTE service is missing.
            DTE2 dte = (DTE2)this.GetService(typeof(DTE));
            Project activeProject = getActiveProject(dte);
            if (activeProject != null)
                return GetProjectStatus(activeProject, dte); 
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Gets the active project.
        /// </summary>
        /// <param name="dte">The DTE2.</param>
        /// <returns>The active project if there is an active project, </returns>
        private Project getActiveProject(DTE2 dte)
        {
            // Falls back from the selected projects, to the startup projects, to the first
            // solution project; returns null only when the solution has no projects.
            System.Array activeSolutionProjects = dte.ActiveSolutionProjects as System.Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as System.Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Gets the status of the WebDAV server engine for the specified project.
        /// </summary>
        /// <param name="project">Project to check.</param>
        /// <returns>The status.</returns>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> guids = GetProjectTypeGuids(project);

            // Only web sites and web applications pass; every other project is WrongProjectType.
            if (!guids.Contains(EnvDTEProjectType.WebSite) && !guids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            // This Kind is the web site project type; web sites are checked through their folder
            // on disk instead of references.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null code model does not block; only a non-C# language does.
                if (project.CodeModel != null && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                    return ProjectStatus.WrongLanguage;

                // [WebSite] bin folder.
                if (Directory.Exists(project.FullName))
                {
                    // Looks for the server assembly in the site's bin folder.
                    string binFolderPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (System.IO.File.Exists(Path.Combine(binFolderPath, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                // [WebApplication]
                else
                {
                    // Otherwise scans the solution file for SlnRelativePath entries and searches
                    // every listed folder recursively for the server assembly.
                    foreach (string line in System.IO.File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the text between the first pair of quotes on that line as the
                            // folder path.
                            string projectRelativePath = line.Split('"')[1];
                            string projectFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), projectRelativePath);
                            if (Directory.EnumerateFiles(projectFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }
            else 
            if (project.Kind == PrjKind.prjKindCSharpProject || project.Kind == PrjKind.prjKindVBProject)
            {
                if (project.Kind == PrjKind.prjKindVBProject) return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;
                VSProject vsProject = (VSProject)project.Object;
                // An existing reference to the server assembly wins over any web reference; the
                // first match returns.
                foreach (Reference reference in vsProject.References)
                {
                    if (reference.Name == @"GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if (reference.Name == @"System.Web" || reference.Name == @"System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                // A C# project without a web reference is WrongProjectType.
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns null for a null project and an empty list when the hierarchy does not expose
        /// aggregate type GUIDs.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null) { return null; }

            string projectTypeGuids = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            if (result == 0 && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // The aggregate GUIDs arrive as one semicolon-separated string; empty pieces are
            // skipped.
            var guidStrings = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guids = new List<Guid>(guidStrings.Length);
            foreach (var guidString in guidStrings)
                guids.Add(new Guid(guidString));
            return guids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Uses the service GUID as the interface id too, so the returned object is the service's
        /// own interface.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr serviceIntPtr;
            int hr = 0;

            Guid SIDGuid;
            Guid IIDGuid;

            SIDGuid = guid;
            IIDGuid = SIDGuid;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out serviceIntPtr);

            // A failing HRESULT becomes an exception; a success with a null pointer returns null.
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                // Releases the reference from QueryService; the runtime wrapper holds its own.
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }

        /// <summary>
        /// For .csproj projects the result is the project file path; for others it is the folder
        /// path with exactly one trailing backslash.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd(new char[] { '\\' }) + "\\";
            }
            return path;
        }
    }
}
