using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using EnvDTE80;
using EnvDTE;
using GalsaZa.WebDav.Server.Vsix6_0_4108;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.Win32;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix6_0_4108
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef
    /// creation utility what data to put into .pkgdef file.
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "6.0.4108", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(Microsoft.VisualStudio.Shell.Interop.UIContextGuids80.SolutionExists)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Pending")]
    public sealed class VSixPackage6_0_4108 : Package
    {
        /// <summary>
        /// Prefix shared by both command captions; SortCurrentItem sets it and IsGalsaZaControl
        /// reads it.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// Per-user key holding one value for each editor version whose menu still needs sorting.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.0.4108";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_4108()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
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
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand queryStatusmenuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                queryStatusmenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusmenuItem);

                // Create the command for the menu item.
                CommandID CalDAVCardDAVmenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand queryStatuCalDAVCardDAVmenuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), CalDAVCardDAVmenuCommandID);
                queryStatuCalDAVCardDAVmenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatuCalDAVCardDAVmenuItem);

                try
                {
                    DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
                    // Sorting runs only while a value for this editor version exists under the
                    // key. SortCurrentItem deletes that value, so each version is sorted once.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.0.4108...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.0.4108...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.4108...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.4108...");
                    }
                }
                catch (Exception ex)
                {
                    // Sorting failures are shown to the user and are not rethrown, so the commands
                    // stay registered.
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        #endregion

        #region Sorting menu items

        /// <summary>
        /// Moves one command within a command bar so that adjacent commands from this package stay
        /// in ascending caption order. It also drops separators that would split them.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars cmdBars = (CommandBars)dte.CommandBars;
            CommandBar itemsBar = cmdBars[commandBarName];

            // The first 15 characters become the prefix, "Add WebDAV Serv" or "Add CalDAV/Card",
            // so each command is sorted among the same command of the other versions.
            startOfCaption = commandText.Remove(15);

            // Find the index of the item to check if it needs to be moved at all
            int correctItemIndex = 0;
            CommandBarControl currentItem = null;
            foreach (CommandBarControl item in itemsBar.Controls)
            {
                if (item.Caption.Equals(commandText))
                {
                    // Command bar indexes are 1-based. When the caption is not found, the index
                    // stays 0 and currentItem stays null, so nothing is moved.
                    correctItemIndex = item.Index;
                    currentItem = item;

                    // Only perform the check the first time we move, so that we don't get into a movement-fight with ourselves:
                    if (currentItem.BeginGroup && correctItemIndex > 1 && IsGalsaZaControl(itemsBar.Controls[correctItemIndex - 1]))
                    {
                        currentItem.BeginGroup = false;
                    }
                    break;
                }
            }

            int currentItemIndex = correctItemIndex;
            // Walks forward past each following package item whose caption sorts before this one.
            // The final index is the slot to move into.
            while (currentItemIndex < itemsBar.Controls.Count && IsGalsaZaControl(itemsBar.Controls[currentItemIndex + 1])
                && commandText.CompareTo(itemsBar.Controls[currentItemIndex + 1].Caption) > 0)
            {
                currentItemIndex++;
            }

            // Move is called only when the target slot differs from the current one, which avoids
            // needless reordering.
            if (correctItemIndex != currentItemIndex)
            {
                if (currentItem != null)
                {
                    currentItem.Move(itemsBar, currentItemIndex);
                }
            }

            // Runs for every bar and caption pair, but the registry value is deleted on the first
            // call, so later calls only tidy the key.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(itemsBar);
        }

        /// <summary>
        /// A separator is cleared only when it sits between two package items, so the group is not
        /// split. Separators before or after the group are kept.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;
            for (int menuItemIndex = 2; menuItemIndex <= projectMenu.Controls.Count; ++menuItemIndex)
            {
                control = projectMenu.Controls[menuItemIndex];
                if (control.BeginGroup
                    && IsGalsaZaControl(control)
                    && IsGalsaZaControl(projectMenu.Controls[menuItemIndex - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when this version is already done, meaning no key or no value for it. The
        /// name reads the opposite way to its use.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey configurationRegKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (configurationRegKey == null) return true;
                return configurationRegKey.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Clears this version's pending flag. When no version is left, the version subkey is
        /// removed from its parent so no empty key remains.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool versionsListEmpty = false;
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regKey != null)
                {
                    if(regKey.GetValue(dteversion) != null) regKey.DeleteValue(dteversion);
                    versionsListEmpty = (regKey.GetValueNames().Length == 0);
                }
            }

            if (versionsListEmpty)
            {
                // Splits the key path at its last backslash; for example "...\Engine
                // .NET\6.0.4108" gives the parent path "...\Engine .NET" and the name "6.0.4108".
                int index = regVersionKey.LastIndexOf('\\');
                string path = regVersionKey.Remove(index);
                string name = regVersionKey.Substring(index + 1);
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (parentKey != null) parentKey.DeleteSubKey(name);
                }
            }
        }

        /// <summary>
        /// Prefix match against the caption prefix of the most recent SortCurrentItem call.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }
        #endregion

        #region MenuItemCallback and RunMethod

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // The project is checked again on click, because the enabled state from the
                // query-status handler may be stale.
                ProjectStatus canBeAdded = WebDavCanBeAdded();
                if (canBeAdded != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (canBeAdded)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.0.4108");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4108");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4108");
                            break;
                    }
                    return;
                }

                string instalPath;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Picks the wizard folder from the editor version found in the package
                    // registry root. The check order matters, because the first matching version
                    // string wins.
                    if (base.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                    {
                        instalPath = (string)key.GetValue("InstallPath") + @"v6.0.4108\VSWizard15";
                    }
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                    {
                        instalPath = (string)key.GetValue("InstallPath") + @"v6.0.4108\VSWizard14";
                    }
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                    {
                        instalPath = (string)key.GetValue("InstallPath") + @"v6.0.4108\VSWizard12";
                    }
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                    {
                        instalPath = (string)key.GetValue("InstallPath") + @"v6.0.4108\VSWizard11";
                    }
                    else
                    {
                        // For any other editor version the install path is read directly from a
                        // value named after the product version.
                        instalPath = (string)key.GetValue("6.0.4108");
                    }
                }

                // A null path here means the registry value was missing. Concatenation with a
                // suffix never yields null, so on the versioned branches a missing value ends up
                // at the File.Exists check instead.
                if (instalPath == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.0.4108"
                        + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string wizardPath = Path.Combine(instalPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(wizardPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.4108 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.0.4108");
                    return;
                }

                // Loads the wizard from its install folder and calls RunVsix on every type in the
                // wizard namespace whose name ends with "Connect".
                Assembly assembly = Assembly.LoadFrom(wizardPath);
                Type[] types = assembly.GetTypes();
                foreach (Type t in types)
                {
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// The command ID becomes the action name passed to the wizard: the WebDAV command's ID gives
        /// the WebDAV action and any other ID gives the CalDAV/CardDAV action.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            method.Invoke(o, new object[]{Package.GetGlobalService(typeof(DTE)) as DTE2
            , commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }
        #endregion

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                // Both commands share this handler, so both are enabled only when a server can be
                // added to the current project.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }


        #region Project Manage

        /// <summary>
        /// A solution with no resolvable project is reported as the wrong project type.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 _applicationObject = (DTE2)GetService(typeof(DTE));

            EnvDTE.Project project = getActiveProject(_applicationObject);
            if (project != null) return GetProjectStatus(project, _applicationObject);

            return ProjectStatus.WrongProjectType;
        }

        private Project getActiveProject(DTE2 dte)
        {
            // Active solution projects contemplates projects for which the current active solution configuration is set to 
            // build the project.
            // The first project in ActiveSolutionProjects is usually the active project. 
            // If no active solution project is found, the first entry from StartupProjects is used instaed.
            // If no project is configured for build in the current configuration, then use the first project from the solution.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;

                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;

                    if (projects == null || projects.Count == 0)
                        return null;

                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }

            // Only the first entry is used, and it may not be the project the user right-clicked.
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Gets project status.
        /// </summary>
        /// <param name="project">Project</param>
        /// <param name="dte">Indicator object for check DTE project existence</param>
        /// <returns>ProjectStatus</returns>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // A web project is identified by its aggregate type GUIDs. The Kind checks below then
            // separate web sites from C# project files.
            List<Guid> projTypeGuids = GetProjectTypeGuids(project);

            if (projTypeGuids.Contains(EnvDTEProjectType.WebSite)
                || projTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                // Web site projects have no project file. The language is read from the code
                // model, and the existing server is detected by its assembly on disk.
                if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
                {
                    if (project.CodeModel != null
                        && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                        return ProjectStatus.WrongLanguage;
                    // A site whose FullName is a folder is local. Otherwise the solution file is
                    // scanned for SlnRelativePath entries, and each referenced folder is searched
                    // recursively.
                    if (Directory.Exists(project.FullName))
                    {
                        string binPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                            return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else 
                    {
                        foreach (string s in File.ReadAllLines(dte.Solution.FullName))
                            if (s.Contains("SlnRelativePath"))
                            {
                                // Takes the text between the first pair of quotes on the line as
                                // the site's folder relative to the solution.
                                string relPath = s.Split('"')[1];
                                string fPath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relPath);
                                if (Directory.EnumerateFiles(fPath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any()) return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }
                else if ((project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") ||
                    (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"))
                {
                    if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                    // A project file qualifies only when it references System.Web or
                    // System.Web.Mvc. An existing server reference takes priority and is returned
                    // at once.
                    bool noWebReference = true;
                    VSProject vsProj = (VSProject)project.Object;
                    foreach (Reference r in vsProj.References)
                    {
                        if (r.Name == "GalsaZa.WebDAV.Server")
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                        if (r.Name == "System.Web" || r.Name == "System.Web.Mvc") { noWebReference = false; }
                    }

                    if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
                }

                return ProjectStatus.WrongProjectType;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Gets project type guids.
        /// </summary>
        /// <param name="proj">Project</param>
        /// <returns>Project type guids.</returns>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            // Callers index the result directly, so a null project would fail there.
            if (proj == null)
            {
                return null;
            }

            // Stays empty when the hierarchy cannot be aggregated, which gives an empty list and
            // so "wrong project type".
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

            string[] guids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guidList = new List<Guid>(guids.Length);
            foreach (string g in guids) guidList.Add(new Guid(g));
            return guidList;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Queries a COM service provider and wraps the returned pointer as an RCW. The extra
        /// reference from QueryService is then released.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;

            int retval = 0;
            System.Guid sidGuid = guid;
            // The interface ID is the same as the service ID, so the service is requested through
            // its own interface.
            System.Guid iidGuid = sidGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            retval = serviceProvider.QueryService(ref sidGuid, ref iidGuid, out servicePointer);
            if (retval != 0)
            {
                // A failed HRESULT is thrown as an exception. A successful query with a null
                // pointer returns null.
                Marshal.ThrowExceptionForHR(retval);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }

            return service;
        }

        /// <summary>
        /// Indicates web project location.
        /// </summary>
        /// <param name="project">Project</param>
        /// <returns>Project path.</returns>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            // Project files get the file name appended. Folder-based sites get exactly one
            // trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = System.IO.Path.Combine(path, System.IO.Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd('\\') + "\\";
            }

            return path;
        }
        #endregion
    }
}
