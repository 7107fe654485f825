using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using System.Windows.Forms;
using System.Linq;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Runtime.InteropServices;


namespace GalsaZa.WebDav.Server.Vsix6_1_4325
{
    [PackageRegistration(UseManagedResourcesOnly = true)]    
    [InstalledProductRegistration("#110", "#112", "6.1.4325", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]    
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage6_1_4325 : Package
    {
        private static string startOfCaption;
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.1.4325";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_1_4325()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {                
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                var queryStatusMenuCommand = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                queryStatusMenuCommand.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand);

                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                var queryStatusMenuCommand2 = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID2);
                queryStatusMenuCommand2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand2);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.1.4325...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.1.4325...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.1.4325...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.1.4325...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString()); ;
                }
            }
        }

        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            var commandBars = (CommandBars)dte.CommandBars;

            var commandBar = commandBars[commandBarName];

            // Keeps the first 15 characters of the caption as the shared prefix that
            // IsGalsaZaControl matches; commandText shorter than 15 characters throws. This is
            // static state, so it reflects the most recent call.
            startOfCaption = commandText.Remove(15);
            int index = 0;
            CommandBarControl addButton = null;

            foreach (CommandBarControl button in commandBar.Controls)
            {
                if (button.Caption.Equals(commandText))
                {
                    // CommandBarControl.Index is 1-based; when the command is first in the bar,
                    // there is no control above it.
                    index = button.Index;
                    addButton = button;

                    // If this command starts a group but the control above it is also one of this
                    // package's commands, the separator would split the package's own commands, so
                    // it is dropped.
                    if (addButton.BeginGroup && index > 1 && IsGalsaZaControl(commandBar.Controls[index - 1]))
                        addButton.BeginGroup = false;
                    
                    break;
                }
            }

            // If no caption matched, index stays 0 and addButton stays null, so no move happens,
            // but the loop below still starts at Controls[1].
            int insertToIndex = index;

            // Walks forward while the next control is also one of this package's commands and
            // sorts after commandText, so the commands end up in ordinal caption order within
            // their group, up to the last control.
            while (insertToIndex < commandBar.Controls.Count && IsGalsaZaControl(commandBar.Controls[insertToIndex + 1]) && commandText.CompareTo(commandBar.Controls[insertToIndex + 1].Caption) > 0)
            {
                insertToIndex++;
            }

            // Move is only called when a later position was found and the command exists in this
            // bar.
            if (index != insertToIndex)
                if (addButton != null)
                    addButton.Move(commandBar, insertToIndex);

            // Runs on every call even when nothing moved, so the registry marker is cleared after
            // the first sort pass.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(commandBar);
        }

        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {            
            // Controls is 1-based, and the check reads the previous control, so i runs from 2 to
            // Count.
            for (int i=2; i <= projectMenu.Controls.Count; i++)
            {
                var control = projectMenu.Controls[i];
                if(control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i-1]))
                {
                    control.BeginGroup = false;
                }
            }
                
        }

        /// <summary>
        /// Returns true when the key is missing or has no value named after the DTE version, and
        /// then Initialize skips sorting. Sorting happens only while a value for this version is
        /// still present.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (null == regkey)
                    return true;
                return regkey.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes this Visual Studio version's value, and deletes the whole version key once no
        /// values remain, so other installed versions keep their markers until they sort too.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool removeVersionsKey = false;
            using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regkey != null)
                {
                    if (regkey.GetValue(dteversion) != null)
                        regkey.DeleteValue(dteversion);
                    removeVersionsKey = (regkey.GetValueNames().Length == 0);
                }
            }
            if (removeVersionsKey)
            {
                // Splits regVersionKey at its last backslash into the parent path and the leaf
                // name, so the leaf key is deleted from its parent.
                int lastindex = regVersionKey.LastIndexOf(@"\");
                string parentKeyName = regVersionKey.Remove(lastindex);
                string removedKeyName = regVersionKey.Substring(lastindex + 1);
                
                using (Microsoft.Win32.RegistryKey parentkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (parentkey != null)
                        parentkey.DeleteSubKey(removedKeyName);
                }
            }

        }

        /// <summary>
        /// Matches by caption prefix only, so any menu item whose caption begins with the same 15
        /// characters counts as one of this package's commands.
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
                // Checks again at click time, because the selection may have changed since
                // BeforeQueryStatus enabled the command.
                ProjectStatus ps = WebDavCanBeAdded();
                if (ps != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (ps)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.1.4325"); break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4325"); break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.1.4325"); break;
                    }
                    return;
                }

                string wizardInstallPath;
                using (Microsoft.Win32.RegistryKey mainKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Picks the wizard folder from the shell's registry root version, such as
                    // "14.0", which maps to VSWizard14. Any other version reads a value named
                    // after the package version instead, which may be null. A missing HKLM key
                    // makes mainKey null and throws, and that is caught below.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardInstallPath = (string)mainKey.GetValue("InstallPath") + "v6.1.4325" + "\\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardInstallPath = (string)mainKey.GetValue("InstallPath") + "v6.1.4325" + "\\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardInstallPath = (string)mainKey.GetValue("InstallPath") + "v6.1.4325" + "\\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardInstallPath = (string)mainKey.GetValue("InstallPath") + "v6.1.4325" + "\\VSWizard11";
                    else
                        wizardInstallPath = (string)mainKey.GetValue("6.1.4325");
                }

                if (null == wizardInstallPath)
                {
                    MessageBox.Show(String.Format("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.1.4325") + Environment.NewLine
                        + "Please reinstall.", "GalsaZa WebDAV Wizard"); return;
                }

                string wizardPath = Path.Combine(wizardInstallPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.1.4325 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.1.4325");
                    return;
                }                

                Assembly wizardAssembly = Assembly.LoadFrom(wizardPath);
                Type[] types = wizardAssembly.GetTypes();

                // Every type whose full name matches the namespace prefix and ends with "Connect"
                // gets RunVsix invoked, so several matches would run the wizard more than once.
                foreach (Type t in types)
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString()); ;
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo mi = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            // The wizard receives the DTE2 plus a command name string; any id other than the
            // WebDAV one is passed as the CalDAV/CardDAV command.
            mi.Invoke(o, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            var menu = (sender as OleMenuCommand);
            if (menu != null)
            {
                // Both commands share this handler, so each is enabled under the same project
                // check regardless of which server it adds.
                menu.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Determined wether the WebDAV server implementation can be added to the curently selected project.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = GetService(typeof(DTE)) as DTE2;
            Project project = getActiveProject(dte);
            if (project != null)
                return GetProjectStatus(project, dte);
            return ProjectStatus.WrongProjectType;
        }


        private Project getActiveProject(DTE2 dte)
        {
            // Falls back from the selected projects to the startup projects, then to the
            // solution's first project.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    // Projects.Item takes a 1-based index.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }


        /// <summary>
        /// Determines whether the providede project is a WebSite/WebApplication project that can be enhanced with the WebDAV server implementation.
        /// </summary>
        /// <param name="project"><see cref="EnvDTE.Project"/> to check.</param>
        /// <param name="dte"><see cref="EnvDTE80.DTE2"/> DTE2 object.</param>
        /// <returns><see cref="ProjectStatus"/> of the project.</returns>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> ProjectTypeGuids = GetProjectTypeGuids(project);

            // GetProjectTypeGuids returns an empty list when the hierarchy is not aggregatable,
            // and such projects are always rejected here.
            if (!ProjectTypeGuids.Contains(EnvDTEProjectType.WebSite) && !ProjectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // The code model's language GUID is compared against a fixed value; any other
                // language is rejected as WrongLanguage.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;

                else
                {
                    // Check if project has already been enhanced:
                    if (System.IO.Directory.Exists(project.FullName))
                    {
                        // Looks for bin under the folder containing project.FullName.
                        string binPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), "bin");
                        if (System.IO.File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {
                        // Fallback that parses the .sln text; the SlnRelativePath value is taken
                        // as the second field when the line is split on double quotes, resolved
                        // against the solution folder, and searched recursively for the server
                        // assembly.
                        foreach (string line in System.IO.File.ReadAllLines(dte.Solution.FullName))
                            if (line.Contains("SlnRelativePath"))
                            {
                                string projectFolderName = line.Split('"')[1];
                                string siteFolder = System.IO.Path.Combine(
                                    System.IO.Path.GetDirectoryName(dte.Solution.FullName), projectFolderName);
                                if(System.IO.Directory.EnumerateFiles(siteFolder,
                                    "GalsaZa.WebDAV.Server.dll", System.IO.SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }

                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || 
                project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;

                // tell whether or not the specified project is an MVC project:
                VSLangProj.VSProject vsproject = (VSLangProj.VSProject)project.Object;

                foreach (VSLangProj.Reference r in vsproject.References)
                {
                    if (r.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;                        
                    }

                    // A System.Web or System.Web.Mvc reference is what qualifies a
                    // class-library-kind project; without one the project falls through to
                    // WrongProjectType.
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }

                if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns list of project type GUIDs
        /// </summary>
        /// <param name="proj">EnvDTE Project</param>
        /// <returns>List of project type GUIDs</returns>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            // A null project yields null rather than an empty list.
            if (null == proj)
            {
                return null;
            }

            string projectTypeGuidString = string.Empty;
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // First, we check whether the project is an aggregatable project. If so, it's
            // highly likely that this is a flavored project, so we cast it as an 
            // IVsAggregatableProject and call GetAggregateProjectTypeGuids
            if ((result == VSConstants.S_OK) && 
                (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidString);                
            }

            // Split the resulting string into a list of Guids
            string[] guidStrings = 
            projectTypeGuidString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Create a new list, of length = number of project type GUIDs, to hold the results
            List<Guid> guids = new List<Guid>(guidStrings.Length);

            foreach (string guidString in guidStrings)
            {
                // A malformed entry makes the Guid constructor throw.
                guids.Add(new Guid(guidString));
            }

            return guids;
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceProvider">Service provider to look in.</param>
        /// <param name="type">Type of service to search.</param>
        /// <returns>Service requested or null if not found.</returns>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceProviderObject">Service provider to look in.</param>
        /// <param name="guid">GUID of service to search.</param>
        /// <returns>Service requested or null if not found.</returns>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;            

            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr serviceIntPtr;
            int hr = 0;

            // Create local reference to avoid a race with revoker
            Guid serviceGuid = guid;
            // The same GUID is passed as both the service id and the requested interface id.
            Guid interopGuid = serviceGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref serviceGuid, ref interopGuid, out serviceIntPtr);

            if (hr != VSConstants.S_OK)
            {
                // A failing HRESULT becomes an exception instead of a null return.
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                // A non-zero value means we found a service, so marshal accordingly
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                // Releases the reference QueryService added; GetObjectForIUnknown holds its own
                // reference through the runtime wrapper.
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }

        /// <summary>
        /// Gets full path to the project or solution.
        /// </summary>
        /// <param name="project">EnvDTE Project</param>
        /// <returns>Full project or solution path.</returns>
        public static string GetFullPath(EnvDTE.Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            // For .csproj projects the result is the project file path; for others it is the
            // folder with exactly one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                fullPath = System.IO.Path.Combine(fullPath, System.IO.Path.GetFileName(project.FullName));
            }
            else
            {
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }

            return fullPath;
        }
    }
}
