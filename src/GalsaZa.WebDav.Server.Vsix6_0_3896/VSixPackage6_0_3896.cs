using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Microsoft.VisualStudio.CommandBars;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix6_0_3896
{
    /// <summary>
    /// Auto-loads when a solution exists so the one-time menu sorting runs without waiting for a
    /// command to be clicked.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "6.0.3896", IconResourceID=400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed class VSixPackage6_0_3896 : Package
    {
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_3896()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }
        
        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", new object[] { this });
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = this.GetService( typeof(IMenuCommandService) ) as OleMenuCommandService;

            if ( null != mcs )
            {
                // Create the command for the menu item.
				CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
				OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
				menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand( menuItem );

                // Create the command for the menu item.
				CommandID menuCommandID1 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
				OleMenuCommand menuItem1 = new OleMenuCommand(MenuItemCallback, menuCommandID1);
				menuItem1.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
				mcs.AddCommand(menuItem1);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;

                    // Sorting runs only while a registry value for this Visual Studio version
                    // exists; SortCurrentItem deletes that value, so later starts skip it.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.0.3896...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.0.3896...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.3896...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.3896...");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while sorting is shown to the user but does not stop the
                    // package, and the commands stay registered.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Shared by SortCurrentItem and IsGalsaZaControl, so it holds the prefix of whichever
        /// caption was sorted last.
        /// </summary>
        static string startOfCaption;
        
        /// <summary>
        /// Set "Add WebDAV Server Implementation" and "Add CalDAV/CardDAV Server Implementation" menu.
        /// </summary>
        /// <param name="dte">Instance of EnvDTE</param>
        /// <param name="commandBarName">Command bar name</param>
        /// <param name="commandText">Caption of menu command</param>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            //get the project menu
            CommandBar projectMenu = commandBars[commandBarName];

            // Keeps the first 15 characters, "Add WebDAV Serv" for the WebDAV caption, so captions
            // shorter than 15 throw here.
            startOfCaption = commandText.Remove(15);

            int indexOfFirstElement = 0;

            CommandBarControl existingElement = null;

            //find index of the new element
            foreach (CommandBarControl innerControl in projectMenu.Controls)
            {
                if (innerControl.Caption.Equals(commandText))
                {
                    indexOfFirstElement = innerControl.Index;
                    existingElement = innerControl;
                    // Controls are 1-based; drops the separator above this item when the item
                    // above is also one of ours, keeping our entries in one group.
                    if (existingElement.BeginGroup && indexOfFirstElement > 1 && IsGalsaZaControl(projectMenu.Controls[indexOfFirstElement - 1]))
                        existingElement.BeginGroup = false;
                    break;
                }
            }

            // Walks forward past our adjacent items whose captions sort before this one, e.g. from
            // index 5 to 6 when the next item precedes alphabetically.
            int indexOfTheLastElement = indexOfFirstElement;
            //find right place for our new element to add it there. out task is not to perform this operation each time since it's a bit slow
            while (indexOfTheLastElement < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[indexOfTheLastElement + 1]) &&
                   commandText.CompareTo(projectMenu.Controls[indexOfTheLastElement + 1].Caption) > 0)
            {
                ++indexOfTheLastElement;
            }

            // The item is moved only when it was found and its sorted position differs from where
            // it is now.
            if (indexOfFirstElement != indexOfTheLastElement)
	            if (existingElement != null) existingElement.Move(projectMenu, indexOfTheLastElement);

            // Update the registry record for this Visual Studio version.
            SetMenuWasCustomized(dte.Version);
            
            // Remove extra separators, after sorting, if they had earlier not match correct commands order.
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on any of our items directly preceded by another of ours, so sorted
        /// items share one separator.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            //because sorting items not in sorted order was possible at the beginning - delete all extra separators
            for (int i = 2; i <= projectMenu.Controls.Count; ++i)
            {
                CommandBarControl item = projectMenu.Controls[i];
                // Starts at 2, since the first control has no control before it.
                if (item.BeginGroup && IsGalsaZaControl(item) && IsGalsaZaControl(projectMenu.Controls[i-1]))
                {
                    //delete extra separator
                    item.BeginGroup = false;
                }
            }
        }

        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\6.0.3896";

        /// <summary>
        /// Check whether menu items sorting is pending for the specified Visual Studio version.
        /// Return True if no sorting record exists for this version.
        /// </summary>
        /// <param name="dteversion">Current instance of Visual Studio</param>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            // A missing key also counts as sorting done, so a fresh profile without the
            // installer's record is never sorted.
            using (RegistryKey productKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                //regVersionKey does not exist - no subkeys were deleted for all engine versions
                if (productKey == null)
                    return true;

                //if value for specified version does not exist - sorting is not pending for it
                return productKey.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Remove the sorting record for the specified Visual Studio version.
        /// </summary>
        /// <param name="dteversion">Current instance of Visual Studio</param>
        private static void SetMenuWasCustomized(string dteversion)
        {
            // The version key is removed once its last value is gone, so no empty key stays under
            // the current user hive.
            bool versionKeyShouldBeDeleted = false;

            using (RegistryKey productKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (productKey != null)
                {
                    if (productKey.GetValue(dteversion) != null)
                        productKey.DeleteValue(dteversion);

                    // All contents of engine version subkey were removed.
                    versionKeyShouldBeDeleted = (productKey.GetValueNames().Length == 0);                    
                }
            }

            // Delete engine version subkey when it has no values left.
            if (versionKeyShouldBeDeleted)
            {
	            // Splits the path at the last backslash into parent and child, e.g. "...\\WebDAV
	            // Server Engine .NET" and "6.0.3896".
	            int i = regVersionKey.LastIndexOf('\\');
	            string parentKeyName = regVersionKey.Remove(i);
	            string subkeyname = regVersionKey.Substring(i + 1);

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (key != null)
                        key.DeleteSubKey(subkeyname);
                }
            }
        }

        /// <summary>
        /// Determines whether this is a WebDavServerImpl menu item.
        /// </summary>
        /// <param name="control">Control element to determine.</param>
        /// <returns>true if this is a WebDavServerImpl menu item; false otherwise.</returns>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Compares the start of the caption with startOfCaption, so the match depends on which
            // caption set that prefix most recently.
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
                // Checked again on click, since the project state may have changed after
                // BeforeQueryStatus ran.
                ProjectStatus state = WebDavCanBeAdded();
                if (state != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (state)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.0.3896");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3896");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3896");
                            break;
                    }                            

                    return;
                }

                string sInstallPath;
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET"))
                {
                    // The wizard folder is picked by the Visual Studio version in the registry
                    // root, e.g. "15.0" gives InstallPath + "v6.0.3896\\VSWizard15"; other
                    // versions read a value named after the engine version.
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        sInstallPath = (string)registryKey.GetValue("InstallPath") + "v6.0.3896\\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        sInstallPath = (string)registryKey.GetValue("InstallPath") + "v6.0.3896\\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        sInstallPath = (string)registryKey.GetValue("InstallPath") + "v6.0.3896\\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        sInstallPath = (string)registryKey.GetValue("InstallPath") + "v6.0.3896\\VSWizard11";
                    else
                        sInstallPath = (string)registryKey.GetValue("6.0.3896");
                }

                // Handles a missing path value, but a missing HKLM key makes registryKey null and
                // throws earlier, which the catch below reports.
                if (sInstallPath == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.0.3896" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string sWizardDllPath = Path.Combine(sInstallPath, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(sWizardDllPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.3896 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", 
                        "GalsaZa WebDAV Server Engine v6.0.3896");
                    return;
                }

                // The wizard is loaded by path from the separate install, so this package needs no
                // compile-time reference to it.
                Assembly assembly = Assembly.LoadFrom(sWizardDllPath);
                Type[] types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    // Every type whose name matches is invoked, so more than one Connect type
                    // would run the wizard more than once.
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect")) // need to start and end as we don't know connect class namespace precisely
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        
        /// <summary>
        /// Run WebDAV Server implementation wizard.
        /// </summary>
        /// <param name="t">Type of the wizard</param>
        /// <param name="methodName">Method name to run</param>
        /// <param name="commandId">Command ID</param>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            // The command ID becomes the mode string the wizard expects; any ID other than the
            // WebDAV one picks the CalDAV/CardDAV mode.
            method.Invoke(instance, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Before menu call queryStatusMenuCommand_BeforeQueryStatus method initializes menu command state to enabled 
        /// and then calls  this method to update menu command state.
        /// </summary>
        /// <param name="sender">OleMenuCommandService object</param>
        /// <param name="e">Additional event info.</param>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                // Runs on every menu display, so this check touches the solution, and for some web
                // sites reads the .sln file, each time the menu opens.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }
        
        /// <summary>
        /// Determines whether WebDAV server can be added to the active project.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            //Get the active project (it may not be the startup project).
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project proj = getActiveProject(dte);

            // Determine whether selected project type supports WebDAV Server Engine.
            if (proj != null)
                return GetProjectStatus(proj, dte);
            else
                return ProjectStatus.WrongProjectType;
        }

        private Project getActiveProject(DTE2 dte)
        {
            // Falls back from the selected projects to the startup projects, then to the first
            // solution project.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    if (dte.Solution.Projects == null || dte.Solution.Projects.Count == 0)
                        return null;

                    // Solution.Projects uses 1-based indexes.
                    return dte.Solution.Projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }
                
        /// <summary>
        /// Returns projects status.
        /// </summary>
        /// <param name="project">Project to determine whether WebDAV can be added.</param>
        /// <param name="dte">DTE parameter is required to determine solution directory 
        /// for the Web Sites located in the solution folder.</param>
        /// <returns>Whether project can be added to WebDAV engine.</returns>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // Aggregate project type GUIDs cover flavored projects whose Kind alone would not show
            // that they are web projects.
            List<Guid> types = GetProjectTypeGuids(project);

            // Only Web Applications and Web Sites are supported
            if(!types.Contains(EnvDTEProjectType.WebSite) && !types.Contains(EnvDTEProjectType.WebApplication))
                return ProjectStatus.WrongProjectType;

            // project.CodeModel will be null for the projects that do not support it.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // For web site, determine the path on the disk.
                // C# is only one language supported for web sites in our version.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;

                // A web site's FullName is its folder; for a file-system site it exists on disk
                // and the engine DLL is looked up in its bin folder.
                if (Directory.Exists(project.FullName))
                {
                    string projectDir = Path.GetDirectoryName(project.FullName);
                    string dllDir = Path.Combine(projectDir, "bin");
                    string dllPath = Path.Combine(dllDir, "GalsaZa.WebDAV.Server.dll");
                    if (File.Exists(dllPath))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // Web sites located in solution folders contain relative paths that start with .\.
                    // To complete path we need to combine it with solution dir.
                    string[] lines = File.ReadAllLines(dte.Solution.FullName);
                    // Any line mentioning SlnRelativePath is treated as a web site path; a match
                    // in any web site in the solution counts as already added.
                    foreach (string line in lines)
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the first quoted token of the line, so the path must be the
                            // first quoted value on that line.
                            string path = line.Split('"')[1];
                            string fullPath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), path);
                            if (Directory.EnumerateFiles(fullPath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }
            // For Web Applications
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Applies to C# project kinds only; a reference to System.Web or System.Web.Mvc
                // marks it as a web project unless the engine is already referenced.
                bool isAspNetOrMvcProject = false;
                VSProject vsProject = (VSProject)project.Object;
                foreach (VSLangProj.Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }

                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc") // enable for C#/VB Web Apps/MVC
                    {
                        isAspNetOrMvcProject = true;
                    }                    
                }
                if (isAspNetOrMvcProject)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }  

        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            // Stays empty when the hierarchy is not aggregatable, which yields an empty list and
            // so WrongProjectType.
            string projectTypeGuidString = "";

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            if ((result == 0) && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidString);
            }

            // Split the guidString into an array of guidStrings.
            string[] guidStrings = projectTypeGuidString.Split(
                        new[] { ';' },
                        StringSplitOptions.RemoveEmptyEntries
                    );
            var guids = new List<Guid>(guidStrings.Length);
            foreach (string guidString in guidStrings)
                guids.Add(new Guid(guidString));

            return guids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            OleInterop.IServiceProvider serviceProvider = null;
            IntPtr servicePtr;
            int hr = 0;
            Guid serviceGuid = guid;
            // QueryService takes the same GUID as both service and interface ID, so the IUnknown
            // pointer comes back for the runtime to wrap.
            Guid riid = serviceGuid;

            serviceProvider = (OleInterop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref serviceGuid, ref riid, out servicePtr);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePtr);
                // The runtime wrapper keeps its own reference, so the raw pointer from
                // QueryService is released here.
                Marshal.Release(servicePtr);
            }

            return service;
        }
        
        /// <summary>
        /// Get full project path. 
        /// </summary>
        /// <param name="project">Project to get path to.</param>
        /// <returns>Project full path.</returns>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            // For .csproj projects this gives the project file path; otherwise the folder path
            // with one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd('\\') + @"\";
            }
            return path;
        }   

        #endregion
    }

    static class EnvDTEProjectType
    {
        /// <summary>Web Site project type guid.</summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");

        /// <summary>Web Application project type guid.</summary>
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    static class PkgCmdIDList
    {
        /// <summary>
        /// Must match the command IDs in the .vsct file; RunMethod maps these to the wizard's mode
        /// names.
        /// </summary>
        public const uint AddGalsaZaWebDAVServerImpl = 0x0100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x0101;
    };

    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
