using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using Microsoft.Win32;

namespace GalsaZa.WebDav.Server.Vsix5_6_3515 {
    /// <summary>
    /// This attribute tells the registration utility (regpkg.exe) that this class needs
    /// to be registered as package.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "5.6.3515", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage5_6_3515 : Package {

        /// <summary>
        /// Start of the caption shared by the wizard menu items.
        /// </summary>
        static string startOfCaption;

        /// <summary>
        /// Registry record created after wizard was run first time.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.6.3515";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage5_6_3515() {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize() {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs) {

                // Create the command for the menu item.
                CommandID menuCommandID1 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand queryStatusMenuCommand = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID1);
                queryStatusMenuCommand.BeforeQueryStatus += new System.EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand);
                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand queryStatusMenuCommand2 = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID2);
                queryStatusMenuCommand2.BeforeQueryStatus += new System.EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand2);

                //Bring all GalsaZa Wizards that a displayed in the bottom of the menu into alphabetical order.
                try {
                    DTE2 dte = GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;

                    // Do not sort menu items after the wizard was run first time just to make sure we do not do it unexpectedly for the user.
                    if (!IsConfiguredDuringFirstRun(dte.Version)) {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.6.3515...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.6.3515...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.6.3515...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.6.3515...");
                    }
                } catch (Exception ex) {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText) {
            CommandBars _commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = _commandBars[commandBarName];

            // Keeps the first 15 characters of the caption as the prefix that marks this
            // extension's menu items; a caption shorter than 15 characters would make Remove
            // throw.
            startOfCaption = commandText.Remove(15);

            int _currentIndex = 0;
            CommandBarControl control = null;

            //We cannot use projectMenu.Controls.Find() because of a bug in VPC discussed here http://stackoverflow.com/questions/1292100/missing-find-functionality-and-name-generation-in-visual-studio-2008-2010-envdt.
            foreach (CommandBarControl tempControl in projectMenu.Controls) {
                if (tempControl.Caption.Equals(commandText)) {
                    _currentIndex = tempControl.Index;
                    control = tempControl;
                    
                    // A separator in front of this item is dropped when the item above it is also
                    // one of ours, so the group of our entries stays together.
                    if (control.BeginGroup && _currentIndex > 1 && IsGalsaZaControl(projectMenu.Controls[_currentIndex - 1])) {
                        control.BeginGroup = false;
                    }
                    break;
                }
            }

            // Walks down while the next control is ours and sorts before commandText; i ends at
            // the index where this item belongs.
            int i = _currentIndex;
            // Controls is 1-based; the loop stops before i + 1 runs past Count.
            while (i < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[i + 1]) && commandText.CompareTo(projectMenu.Controls[i + 1].Caption) > 0) {
                i++;
            }

            // When the caption was not found, control stays null and _currentIndex stays 0, so
            // nothing is moved.
            if (_currentIndex != i && control != null) {
                control.Move(projectMenu, i); //i might be the same as currenIndex => just changing the value will not change the actual position.
            }

            //Remember IDE default item position is customized and should not be changed again.
            SetMenuWasCustomized(dte.Version);

            //Remove remaining separators..
            RemoveExtraSeparators(projectMenu);
        }

        private static void RemoveExtraSeparators(CommandBar projectMenu) {
            // Starts at 2 because CommandBar controls are 1-based and the first has no control
            // before it.
            for (int i = 2; i <= projectMenu.Controls.Count; i++) {
                CommandBarControl control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i-1])) {
                    control.BeginGroup = false;
                }
            }
        }

        private static bool IsConfiguredDuringFirstRun(string dteversion) {
            // Returns true when the key or the value for this IDE version is missing, so sorting
            // runs only while the value for this version is present.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey)) {
                if (key == null) {
                    return true;
                }
                // Each IDE version has its own value name under the shared key, so one version's
                // state does not affect another's.
                return key.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(String dteversion) {
            bool isEmpty = false;
            // Deletes this version's value so later loads skip sorting; the key is removed once no
            // versions are left.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey)) {
                if (key != null) {
                    if (key.GetValue(dteversion) != null) {
                        key.DeleteValue(dteversion);
                    }
                    isEmpty = key.GetValueNames().Length == 0;
                }
            }
            // The subkey is deleted through its parent after the using block has closed the handle
            // that was opened on it.
            if (isEmpty) {
                //Cannot delete in key in use.
                int pos = regVersionKey.LastIndexOf('\\');
                // Splits the path at the last backslash into the parent path and the leaf name
                // that DeleteSubKey takes.
                String key = regVersionKey.Remove(pos);
                String subKey = regVersionKey.Substring(pos + 1);

                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(key, true)) {
                    if (registryKey != null) {
                        registryKey.DeleteSubKey(subKey);
                    }
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control) {
            // Depends on startOfCaption being set by SortCurrentItem first; before that it is null
            // and StartsWith throws.
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// Actions after menu is clicked.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e) {
            try {
                // The project is checked again on click because its state may have changed since
                // the menu was shown.
                switch (WebDavCanBeAdded()) {
                    case ProjectStatus.WebDavAlreadyAdded:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.6.3515");
                        break;
                    case ProjectStatus.WrongLanguage:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.6.3515");
                        break;
                    case ProjectStatus.WrongProjectType:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.6.3515");
                        break;
                    default: //ProjectStatus.WebDavCanBeAdded:
                        String wizardFolder;

                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET")) {
                            if (key == null) {
                                wizardFolder = null;
                            } else if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1) {
                                wizardFolder = (String)key.GetValue("InstallPath") + @"v5.6.3515\VSWizard15";
                            } else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1) {
                                wizardFolder = (String)key.GetValue("InstallPath") + @"v5.6.3515\VSWizard14";
                            } else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1) {
                                wizardFolder = (String)key.GetValue("InstallPath") + @"v5.6.3515\VSWizard12";
                            } else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1) {
                                wizardFolder = (String)key.GetValue("InstallPath") + @"v5.6.3515\VSWizard11";
                            } else  {
                                wizardFolder = (String)key.GetValue("5.6.3515");
                            }
                        }

                        if (wizardFolder == null) {
                            System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 5.6.3515" + System.Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                            return;
                        }

                        // Combining a null InstallPath with the suffix gives only the suffix, so
                        // such a case is caught here by the missing file instead of by the null
                        // check above.
                        String fileName = System.IO.Path.Combine(wizardFolder, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                        if (!File.Exists(fileName)) {
                            System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.6.3515 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.6.3515");
                            return;
                        }

                        // Run the wizard.
                        Assembly theAssembly = Assembly.LoadFrom(fileName);
                        Type[] types = theAssembly.GetTypes();
                        foreach (Type t in types) {
                            // Every exported type whose name has this prefix and ends in "Connect"
                            // is invoked, so one click can run more than one wizard entry.
                            if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect")) {
                                RunMethod(t, "RunVsix", ((sender as OleMenuCommand).CommandID.ID));
                            }
                        }
                        break;
                }

            } catch (Exception exc) {
                System.Windows.Forms.MessageBox.Show(exc.ToString());
            }
        }

        // Runs connect class methods.
        void RunMethod(Type t, string methodName, int commandId) {
            System.Reflection.MethodInfo m = t.GetMethod(methodName);
            object connection = Activator.CreateInstance(t);
            // Passes the DTE and a command name; any command id other than the WebDAV one is
            // treated as CalDAV/CardDAV.
            m.Invoke(connection, new object[] { GetGlobalService(typeof(EnvDTE.DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Enables or disables GalsaZa menu item depending on whether we can add GalsaZa WebDAV to this project.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e) {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand) {
                // Runs every time the menu is shown, so this check costs time on each display.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Checks whether project type is supported and if we can add GalsaZa WebDAV.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded() {
            DTE2 dte = (DTE2)base.GetService(typeof(DTE));
            EnvDTE.Project project = getActiveProject(dte);

            if (project != null) {
                return GetProjectStatus(project, dte);
            } else {
                return ProjectStatus.WrongProjectType;
            }
        }

        /// <summary>
        /// Gets ActiveProject - the project that is currently selected.
        /// </summary>
        EnvDTE.Project getActiveProject(DTE2 dte) {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            // Falls back from the selected projects to the first startup project and then to the
            // solution's projects, in that order.
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0) {
                // Cannot determine project that is active now. Getting first startup project.

                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0) {
                    Projects projs = dte.Solution.Projects;

                    if (projs == null || projs.Count == 0) {
                        return null;
                    } else {
                        // DTE collections are indexed from 1.
                        return projs.Item(1);
                    }

                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        /// <summary>
        /// Checks whether project is valid for adding GalsaZa WebDAV.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte) {
            // Returns null only for a null project, so the project passed in must not be null.
            List<Guid> projectTypes = GetProjectTypeGuids(project);

            // http://msdn.microsoft.com/en-us/library/ms229488(v=VS.80).aspx
            //Microsoft.VisualStudio.Shell.Interop.VSConstants.cs
            if (!projectTypes.Contains(EnvDTEProjectType.WebSite)
                && !projectTypes.Contains(EnvDTEProjectType.WebApplication)) {
                // Project type does not match.
                return ProjectStatus.WrongProjectType;

            } else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") {

                // A null CodeModel is let through as if it were C#, so only a known non-C#
                // language is turned away.
                if (project.CodeModel != null
                    && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") { //C#, we cannot match this guid enum as EnvDTE.Language strings do not work.
                    // Cannot determine project language or not C#.
                    return ProjectStatus.WrongLanguage;

                } else {
                    // http://msdn.microsoft.com/en-us/library/ms228923(v=VS.80).aspx
                    if (Directory.Exists(project.FullName)) {

                        // WebSite located on the path, can check one folder inside.
                        string binPath = Path.Combine(Path.GetDirectoryName(project.FullName), @"bin\");
                        if (File.Exists(Path.Combine(binPath, @"GalsaZa.WebDAV.Server.dll"))) {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    } else {
                        // WebSite located in a different location. Checking whether the assembly exists under Solution folder.
                        // There is not API to get solution relative path. http://stackoverflow.com/questions/20168880/how-to-get-solution-relative-path-of-a-project
                        foreach (string line in File.ReadAllLines(dte.Solution.FullName).Where(t => t.Contains("SlnRelativePath"))) {
                            string[] parameters = line.Split('"');
                            // A matching line with no quote makes parameters[1] throw.
                            string slnRelativeProjectPath = parameters[1];
                            string projectDir = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelativeProjectPath);

                            // Searches the whole tree under each listed folder, which can be slow
                            // on large sites.
                            if (Directory.EnumerateFiles(projectDir, @"GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any()) {
                                return ProjectStatus.WebDavAlreadyAdded;
                            }
                        }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }

            } else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported

                bool isWebReferenceOrMvcProject = false;
                VSLangProj.VSProject proj = (VSLangProj.VSProject)project.Object;
                foreach (VSLangProj.Reference r in proj.References) {

                    // An existing reference to the server library wins, even if it comes before
                    // the web references in the list.
                    if (r.Name == "GalsaZa.WebDAV.Server") {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc") {
                        isWebReferenceOrMvcProject = true;
                    }
                }

                if (isWebReferenceOrMvcProject) {
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            return ProjectStatus.WrongProjectType;
        }

        //http://msdn.microsoft.com/en-us/library/bb166441
        //http://stackoverflow.com/questions/10612833/how-do-i-tell-if-a-project-created-with-visual-studio-will-be-disabled-in-the-s/10792167#10792167
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj) {
            // Validate input.
            if (proj == null) {
                return null;
            }

            // Starts empty so a failed lookup gives an empty list, not null.
            string projectTypeGuids = "";

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // If it is a project in the current solution it should succeed.
            if (result == 0) {
                aggregatableProject = hierarchy as IVsAggregatableProject;

                if (aggregatableProject != null) {
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
                }
            }

            // The aggregate types come as a semicolon-separated string; RemoveEmptyEntries drops
            // the empty parts left by ";;" or a trailing ';'.
            string[] guids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guidList = new List<Guid>(guids.Length);
            foreach (String guid in guids) {
                guidList.Add(new Guid(guid));
            }
            return guidList;
        }

        private static object GetService(object serviceProvider, Type type) {
            //https://support.microsoft.com/kb/302902
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid) {
            object service = null;
            IntPtr ppvObject = IntPtr.Zero;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            int hr = 0;
            Guid serviceGuid = guid;
            // The service GUID is also used as the interface id, so the returned pointer is for
            // that interface.
            Guid iidResult = guid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            hr = serviceProvider.QueryService(ref serviceGuid, ref iidResult, out ppvObject);


            if (hr != 0) {
                // Any failed HRESULT becomes an exception, so callers never get a null from a
                // failed query.
                Marshal.ThrowExceptionForHR(hr);
            } else if (!ppvObject.Equals(IntPtr.Zero)) {
                service = Marshal.GetObjectForIUnknown(ppvObject);
                // GetObjectForIUnknown holds its own reference, so the one from QueryService is
                // released to keep the count balanced.
                Marshal.Release(ppvObject);
            }

            return service;
        }

        public static String GetFullPath(EnvDTE.Project project) {
            String retPath = project.Properties.Item("FullPath").Value.ToString();
            // For a .csproj, the project file name is appended to the folder path; otherwise the
            // path is given exactly one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase)) {
                //WebApp. We need to find where "bin folder can be located."
                retPath = Path.Combine(retPath, Path.GetFileName(project.FullName));
            } else {
                retPath = retPath.TrimEnd('\\') + '\\';
            }
            return retPath;
        }
    }

    internal static class EnvDTEProjectType {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    public enum ProjectStatus {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
