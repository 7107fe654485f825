using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

using EnvDTE;
using EnvDTE80;
using System.IO.Compression;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix5_5_3486
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </summary>
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")] // Load in No Solution context - empty environment

    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [InstalledProductRegistration("#110", "#112", "5.5.3486", IconResourceID = 400)]
    public sealed class VSixPackage5_5_3486 : Package
    {
        // Fields to distinguish between our menu items and other menu items
        static string startOfCaption;
        // Registry key that holds the menu sorting flags per Visual Studio version.
        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\5.5.3486";
        

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage5_5_3486()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }


        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // Set up the "Add New Item" menu command
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuAddWebDAVCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);

                OleMenuCommand menuAddWebDAVItem = new OleMenuCommand(MenuItemCallback, menuAddWebDAVCommandID);
                menuAddWebDAVItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuAddWebDAVItem);

                // Create the command for the submenu item.
                CommandID menuAddCalDAVCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);

                OleMenuCommand menuAddCalDAVItem = new OleMenuCommand(MenuItemCallback, menuAddCalDAVCommandID);
                menuAddCalDAVItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuAddCalDAVItem);

                //Sort our commands on the project and Web site folder. Do this only once at first load.
                try {
                    // A null DTE makes the next line throw; the catch below shows the exception
                    // instead of failing package load.
                    var dte = GetGlobalService(typeof(DTE)) as DTE2;

                    // Sorting only runs when IsConfiguredDuringFirstRun returns false, that is,
                    // when a value for this Visual Studio version exists.
                    if (!IsConfiguredDuringFirstRun(dte.Version)) {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.5.3486...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.5.3486...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.5.3486...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.5.3486...");
                    }
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Sorts our menu item in correct position, alphabetically
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText) {
            CommandBars cmdBars = dte.CommandBars as CommandBars;
            CommandBar cmdBar = cmdBars[commandBarName];
            // Keeps the first 15 characters of the caption as the prefix that marks our controls,
            // so each command is sorted among the same command of the other versions; a caption
            // shorter than 15 characters throws here.
            startOfCaption = commandText.Remove(15);
            int index = 0;
            CommandBarControl moveControl = null;
            // If no control has this caption, index stays 0 and moveControl stays null, so nothing
            // is moved.
            foreach (CommandBarControl ctrl in cmdBar.Controls) {
              if (ctrl.Caption.Equals(commandText)) {
                //save draged menu item index
                index = ctrl.Index;
                moveControl = ctrl;
                //remove separator if it was set on the moved control
                if (moveControl.BeginGroup && index > 1 && IsGalsaZaControl(cmdBar.Controls[index-1])) 
                  moveControl.BeginGroup = false;
                break;
              }
            }
            int destIndex = index;
            //compare draged element caption with all elements moving draged element to its correct position
            while (destIndex < cmdBar.Controls.Count && IsGalsaZaControl(cmdBar.Controls[destIndex + 1]) && commandText.CompareTo(cmdBar.Controls[destIndex + 1].Caption) > 0) {
              destIndex++;
            }
            //if destIndex not changed than draged element is placed in correct position
            if (index != destIndex)
              if (moveControl != null)
                moveControl.Move(cmdBar, destIndex);

            // Runs on every call, even when nothing moved, so the registry flag is reset once
            // sorting has been attempted.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(cmdBar);
        }

        /// <summary>
        /// After item was moved it may appear that we have items divided by several separators.
        /// By removing or setting on separators we want to make all items connected in view of one group.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu) {
          CommandBarControl control;

          // Starts at 2 because Controls is 1-based and the check reads the control before.
          for (int i = 2; i <= projectMenu.Controls.Count; i++)
          {
              control = projectMenu.Controls[i];
              // A separator is dropped only when both this control and the one before it are ours,
              // so our items stay in one group.
              if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
              {
                  control.BeginGroup = false;
              }
              
          }
        }

        /// <summary>
        /// Returns true when the menu needs no sorting for this Visual Studio version.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion) {
          // A missing key or a missing value for this Visual Studio version counts as already
          // sorted.
          using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regVersionKey)) {
            if (key == null)
              return true;
            else
              return key.GetValue(dteversion) == null;
          }
        }

        /// <summary>
        /// On first run of menu customization program will make menu items order correct and set customization 
        /// flag, so menu will be sorted no more. We need menu to be sorted only once - after fist run, when item
        /// is added. After menu was sorted we must remember user changes and not to resort it after change has been made.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion) {
          bool emptyRegistryFolder = false;
          // Deletes this version's value so the sort is not repeated on later loads.
          using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regVersionKey)) {
            if (key != null) {
              if (key.GetValue(dteversion) != null)
                key.DeleteValue(dteversion);
              emptyRegistryFolder = key.GetValueNames().Length == 0;
            }
          }
          //if this is empty registry folder - delete
          if (emptyRegistryFolder) {
            // Splits the key path at the last backslash, for example "...\\WebDAV Server Engine
            // .NET" and "5.5.3486".
            int index = regVersionKey.LastIndexOf('\\');
            string rootKeyPath = regVersionKey.Remove(index);
            string versionKeyName = regVersionKey.Substring(index + 1);
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(rootKeyPath, true)) {
              if (key != null)
                key.DeleteSubKey(versionKeyName);
            }
          }
        }

        /// <summary>
        /// Determines whether the given CommandBarControl is GalsaZa control.
        /// </summary>
        /// <param name="control">The CommandBarControl to check</param>
        /// <returns>true if the control is GalsaZa</returns>
        private static bool IsGalsaZaControl(CommandBarControl control) {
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
                // The status is checked again on click, because the menu state may be stale.
                ProjectStatus status = WebDavCanBeAdded();
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.",
                                "GalsaZa WebDAV Server Engine v5.5.3486");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                "GalsaZa WebDAV Server Engine v5.5.3486");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                "GalsaZa WebDAV Server Engine v5.5.3486");
                            break;

                    }
                    return;
                }
                
                string wizardPath, wizardAssemblyPath;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET"))
                {
                    // Picks the wizard folder from the registry root name of the running Visual
                    // Studio; any version not matched falls back to a per-version value.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                    {
                        // VS 2017
                        wizardPath = (regKey.GetValue("InstallPath") as string) + "v5.5.3486\\VSWizard15";
                    } else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                    {
                        // VS 2015
                        wizardPath = (regKey.GetValue("InstallPath") as string) + "v5.5.3486\\VSWizard14";
                    }
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                    {
                        // VS 2013
                        wizardPath = (regKey.GetValue("InstallPath") as string) + "v5.5.3486\\VSWizard12";
                    }
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                    {
                        // VS 2012
                        wizardPath = (regKey.GetValue("InstallPath") as string) + "v5.5.3486\\VSWizard11";
                    }
                    else
                    {
                        // VS 2010
                        wizardPath = regKey.GetValue("5.5.3486") as string;
                    }
                }

                // Covers a missing value; a missing HKLM key makes regKey null and throws above,
                // which the outer catch reports.
                if (wizardPath == null)
                {
                    MessageBox.Show(String.Format("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: {0}{1}Please reinstall.", "5.5.3486", Environment.NewLine), "GalsaZa WebDAV Wizard");
                    return;
                }

                wizardAssemblyPath = Path.Combine(wizardPath, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardAssemblyPath))
                {
                        MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.5.3486 was uninstalled. Please, uninstall this package from" +
                        " your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.5.3486");
                    return;
                }

                // Loads the installed wizard at runtime and calls RunVsix on every type in its
                // namespace whose name ends in "Connect".
                Assembly wizardAssembly = Assembly.LoadFrom(wizardAssemblyPath);
                Type[] types = wizardAssembly.GetTypes();
                foreach (Type type in types)
                {
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object obj = Activator.CreateInstance(t);
            // Passes the command name as a string, so any command id other than the WebDAV one is
            // treated as the CalDAV/CardDAV command.
            method.Invoke(obj, new object[] { GetGlobalService(typeof(DTE)) as DTE2, 
                    commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }
        /// <summary>
        /// Item status handler. Defines whether this item should be shown as enabled and visible on this particular Web site.
        /// Items are added only in Visual C# Web sites. WebDAV server engine is already added to the Web site or is not supported 
        /// for other languages or project types.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs args)
        {
            OleMenuCommand command = sender as OleMenuCommand;
            if (null != command)
            {
                // Called before each display of either menu item, so this check runs often and
                // reads the file system for Web sites.
                command.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// This menu item can be added if:
        /// 1. The current project is Visual C# Web Application or Web site project.
        /// 2. WebDAV server engine is not added to the project yet.
        /// </summary>
        /// <returns></returns>
        private ProjectStatus WebDavCanBeAdded()
        {
            EnvDTE80.DTE2 dte = (EnvDTE80.DTE2)GetService(typeof(EnvDTE.DTE));

            Project project = getActiveProject(dte);
            if (null != project)
                return GetProjectStatus(project, dte);

            return ProjectStatus.WrongProjectType;
        }


        /// <summary>
        /// This method gets the active project (project that is selected by user in Solution Explorer).
        /// If user did not select any project, we return the startup project or the first project.
        /// </summary>
        private EnvDTE.Project getActiveProject(EnvDTE80.DTE2 dte)
        {
            // This returns Array even tough it is declared as object
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projs = dte.Solution.Projects;
                    // Falls back to the first project when nothing is selected and no startup
                    // project exists; null means no project at all.
                    if (projs == null || projs.Count == 0) return null;
                    // Projects.Item is 1-based in the automation model.
                    return projs.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }


        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, EnvDTE80.DTE2 dte)
        {
            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);

            // A project must carry a Web site or Web application type GUID before its Kind is
            // examined.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) &&
                        !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") // Web Site 
            {
                // If this is Visual Studio 2012 Web site create as file system or local IIS, we can not identify language, because it selects
                // "Choose location" window for new projects. Continue executing and add references to Web.config.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") // C#
                    return ProjectStatus.WrongLanguage;
                
                // We don't want to add WebDAV engine twice.
                if (Directory.Exists(project.FullName)) // Web site was created as files system site
                {
                    // Check folder, if necessary create in Application path\bin folder
                    string binFolderPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binFolderPath, @"GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else // Web application was created as HTTP or was converted from Web site
                {
                    // project.ConfigurationManager doesn't work
                    string[] slnContent = File.ReadAllLines(dte.Solution.FullName);
                    foreach (string line in slnContent)
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the text between the first pair of double quotes on the line;
                            // a line without quotes throws.
                            string slnRelPath = line.Split(new char[] { '"' })[1];
                            string webSitePath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelPath);
                            if (Directory.EnumerateFiles(webSitePath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
   
                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") // Web Application 4.0 or 4.5
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Stays true, and the project is rejected, unless it references System.Web or
                // System.Web.Mvc.
                bool noWebReference = true;
                VSProject proj = (VSProject)project.Object;
                foreach (Reference r in proj.References)
		        {
            		// An existing engine reference returns at once, even before a later System.Web
            		// reference is seen.
            		if (r.Name == "GalsaZa.WebDAV.Server")
		            {
		            	return ProjectStatus.WebDavAlreadyAdded;
        		    }
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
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
        /// Returns a list of Guids that represent project type for the given project.
        /// Returns null if the given project is null and an empty list if
        /// the project is unloaded.
        /// </summary>
        /// <returns></returns>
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
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            // A nonzero result means the project is unloaded or not found; the type string then
            // stays empty and an empty list is returned.
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // if the project is not unloaded
            if (result == 0)
            {
                // Cast to the 'aggregatable project interface'
                if (hierarchy is IVsAggregatableProject)
                {
                    aggregatableProject = (IVsAggregatableProject)hierarchy;

                    // get the project type guids
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
                }

            }

            var guids = projectTypeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var guidList = new List<Guid>(guids.Length);
            foreach (string guid in guids)
                guidList.Add(new Guid(guid));
            return guidList;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;
            int returnValue = 0;

            Guid guidService = guid;
            Guid guidInterface = guidService;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            // The service GUID is also passed as the interface GUID, so the pointer returned is
            // for the service's own interface.
            returnValue = serviceProvider.QueryService(ref guidService, ref guidInterface, out servicePointer);
            if (returnValue != 0)
            {
                Marshal.ThrowExceptionForHR(returnValue);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePointer);
                // Releases the reference QueryService added; the runtime callable wrapper keeps
                // its own.
                Marshal.Release(servicePointer);
            }

            return service;
        }

        public static string GetFullPath(Project project)
        {
            string result = project.Properties.Item("FullPath").Value.ToString();

            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                // this is added for csproj type project because there is no "\" appended to FullPath property.
                result = Path.Combine(result, Path.GetFileName(project.FullName));
            }
            else
            {
                // Makes sure a non-csproj path ends with exactly one backslash, for example
                // "C:\\Site" and "C:\\Site\\" both become "C:\\Site\\".
                result = result.TrimEnd('\\') + '\\';
            }
            return result;
        }


        #endregion
    }
}
