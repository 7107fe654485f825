/*
 * Adds two Visual Studio project menu commands that hand a C# web project to a separately
 * installed wizard assembly. Initialize registers both commands against one callback and one
 * status handler. When a registry value for the current Visual Studio version exists under HKCU,
 * it also reorders the four menu entries and then clears that value. Before each menu display, the
 * status handler runs GetProjectStatus on the active project. On a click, the callback repeats
 * that check, finds the wizard DLL through HKLM, loads it and calls RunVsix on each matching
 * Connect type.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix5_7_3670
{
    /// <summary>
    /// The autoload attribute loads the package when its UI context becomes active rather than on
    /// first command use, so Initialize and its menu reordering run early.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]

    [InstalledProductRegistration("#110", "#112", "5.7.3670", IconResourceID = 400)]
    public sealed class VSixPackage5_7_3670 : Package
    {
        public VSixPackage5_7_3670()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }        

        /// <summary>
        /// Set by SortCurrentItem to the first 15 characters of the caption being sorted;
        /// IsGalsaZaControl compares against it, so it must be set before that runs.
        /// </summary>
        static string startOfCaption;

        #region Package Members

        /// <summary>
        /// Registers both commands and may reorder menu entries, showing any exception from the
        /// reordering in a message box so it does not stop the package from loading.
        /// </summary>
        protected override void Initialize()
        {
			
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            OleMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // When the command service is unavailable, neither command is registered and no
            // reordering happens.
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands share MenuItemCallback, which tells them apart later by
                // CommandID.ID.
                OleMenuCommand menuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                // The status handler runs before the menu shows, so the enabled state follows
                // whichever project is current at that moment.
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                CommandID cardDavCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand cardDavMenuItem = new OleMenuCommand(new EventHandler(MenuItemCallback), cardDavCommandID);
                cardDavMenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(cardDavMenuItem);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // dte.Version is the registry value name, so each Visual Studio version is
                    // tracked separately, and reordering runs only when that value exists because
                    // IsConfiguredDuringFirstRun returns true when it is absent.
                    if(!IsConfiguredDuringFirstRun(dte.Version))
                    {                        
                        // Each call sorts one command on one menu, and although the first call
                        // already deletes the registry value, all four still run because the check
                        // above was made once.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.7.3670...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.7.3670...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.7.3670...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.7.3670...");
                    }
                    
                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }

            }
        }        

        /// <summary>
        /// Finds the control captioned commandText on the named bar, moves it forward past
        /// same-prefix neighbours that sort before it, then clears the registry value and extra
        /// separators; if no caption matches, foundControl stays null and nothing is moved.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars bars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = bars[commandBarName];

            // For example, "Add WebDAV Server Implementation..." gives "Add WebDAV Serv" and the
            // CalDAV caption gives "Add CalDAV/Card", so the two kinds of entry are never treated
            // as one block.
            startOfCaption = commandText.Remove(15);

            int itemIndex = 0;
            CommandBarControl foundControl = null;

            foreach (CommandBarControl control in projectMenu.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    itemIndex = control.Index;
                    foundControl = control;
                    // If the entry starts a group right after another same-prefix entry, that
                    // separator is dropped so the entries stay together, and itemIndex > 1 keeps
                    // the lookup within the 1-based range.
                    if(foundControl.BeginGroup && itemIndex > 1 && IsGalsaZaControl(projectMenu.Controls[itemIndex - 1]))
                        foundControl.BeginGroup = false;

                    break;
                }
            }

            int newPosition = itemIndex;
            // Stops at the first neighbour that is not one of this package's entries or that sorts
            // after commandText, or at the last control, keeping the block in ascending order.
            while (newPosition < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newPosition + 1]) &&
                    commandText.CompareTo(projectMenu.Controls[newPosition + 1].Caption) > 0)
            {
                newPosition++;
            }
            // Moves only when the position changed and a control was actually found, so an entry
            // already in order is left untouched.
            if (!(itemIndex == newPosition))
                if (foundControl != null)
                    foundControl.Move(projectMenu, newPosition);

            // Runs after every sort and deletes this version's value, so later loads skip the
            // reordering.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);

        }

        /// <summary>
        /// CommandBar controls are 1-based. The check reads the previous control, so i starts at 2.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl commandBarControl;
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                commandBarControl = projectMenu.Controls[i];
                // Clears a separator only between two adjacent entries that share the current
                // prefix, and Controls.Count is read again on each pass.
                if (commandBarControl.BeginGroup && IsGalsaZaControl(commandBarControl) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    commandBarControl.BeginGroup = false;
                }
            }
        }
        #region Managing first run settings

        /// <summary>
        /// Returns true when the HKCU key or its value named dteversion is missing, and Initialize
        /// reorders the menus only when this returns false.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey child = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (child == null)//the child registry item is not there, so it is a first run
                    return true;

                return child.GetValue(dteversion) == null;
            }
        }
        /// <summary>
        /// This HKCU key holds values named by DTE version strings, and SetMenuWasCustomized splits
        /// it at the last backslash to reach its parent.
        /// </summary>
        const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\5.7.3670";

        /// <summary>
        /// Opens or creates the key, deletes the value for dteversion, and removes the whole key
        /// once it holds no values.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool deleteThisSubKey = false;
            using (RegistryKey childKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (childKey != null)
                {
                    // reset the dteversion if it exists
                    if (childKey.GetValue(dteversion) != null)
                        childKey.DeleteValue(dteversion);
                    deleteThisSubKey = childKey.GetValueNames().Length == 0;
                }
            }

            // The child handle is already closed here; for example, the path splits into the
            // parent "SOFTWARE\GalsaZa\WebDAV Server Engine .NET", opened for writing, and the
            // subkey "5.7.3670".
            if (deleteThisSubKey)
            {
                //delete the subkey
                int index = regVersionKey.LastIndexOf('\\');
                string parentKeyName = regVersionKey.Remove(index);
                string subKeyName = regVersionKey.Substring(index + 1);
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (parentKey != null)
                        parentKey.DeleteSubKey(subKeyName);
                }

            }
        }

        /// <summary>
        /// Depends on startOfCaption from the latest SortCurrentItem call, so it recognises only
        /// entries of the command currently being sorted.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        #endregion


        /// <summary>
        /// Menu item invoke.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            // Rechecks the project because its status can change between menu display and click,
            // and any exception from the lookup, the loading or the wizard call is shown in a
            // message box.
            try
            {
                ProjectStatus state = WebDavCanBeAdded();

                // Only WebDavCanBeAdded continues, and every other status returns, with a message
                // for each of the three failure values.
                switch (state)
                {
                    case ProjectStatus.WebDavCanBeAdded:
                        break;
                    case ProjectStatus.WebDavAlreadyAdded:
                        MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.7.3670");                        
                        return;
                    case ProjectStatus.WrongLanguage:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3670");
                        return;
                    case ProjectStatus.WrongProjectType:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3670");
                        return;
                    default:
                        return;
                }

                // Get the path of wizard files
                string installationFolder, wizardDllPath;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // ApplicationRegistryRoot.Name contains the Visual Studio version, which picks
                    // the subfolder, so a root containing 14.0 gives InstallPath +
                    // "v5.7.3670\VSWizard14", while any other version reads a value named 5.7.3670
                    // instead.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0")!=-1)
                        installationFolder = (string)key.GetValue("InstallPath") + "v5.7.3670\\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        installationFolder = (string)key.GetValue("InstallPath") + "v5.7.3670\\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        installationFolder = (string)key.GetValue("InstallPath") + "v5.7.3670\\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        installationFolder = (string)key.GetValue("InstallPath") + "v5.7.3670\\VSWizard11";
                    else
                        installationFolder = (string)key.GetValue("5.7.3670");
                }

                if (installationFolder == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: " + "5.7.3670" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard"); ;
                    return;
                }

                // For example, a wizard folder F gives F\bin\GalsaZa.WebDAV.Server.Wizard.dll.
                wizardDllPath = Path.Combine(installationFolder, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(wizardDllPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.7.3670 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.7.3670");
                    return;
                }
                
                // Load wizard assembiles and run Connect.RunVsix

                Assembly assembly = Assembly.LoadFrom(wizardDllPath);
                // GetTypes loads every type in the assembly, so a type that fails to load throws
                // here and the exception reaches the message box.
                Type[] types = assembly.GetTypes();

                foreach (Type t in types)
                {
                    // Every type passing both name tests gets its own instance and RunVsix call,
                    // and the sender's command ID decides which wizard command is requested.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
        }

        /// <summary>
        /// Looks up a public method by name, creates the type through its parameterless constructor
        /// and passes the DTE plus a command name, with any ID other than the WebDAV one mapping to
        /// the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            
            MethodInfo method = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            method.Invoke(instance, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Enables the command only for WebDavCanBeAdded, and because this runs each time the menu
        /// opens, the project checks repeat then, including file searches for folder-based
        /// websites.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand command = sender as OleMenuCommand;
            if (command != null)
            {
                ProjectStatus state = WebDavCanBeAdded();

                command.Enabled = state == ProjectStatus.WebDavCanBeAdded;
            }            
        }        
		
        /// <summary>
        /// Returns WrongProjectType when no project can be found at all.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));


            Project proj = getActiveProject(dte);

            if (proj == null)
                return ProjectStatus.WrongProjectType; 
            else
                return GetProjectStatus(proj, dte);
        }        		
        
        /// <summary>
        /// Picks the first project selected in Solution Explorer, then the first startup project,
        /// then the first project in the solution, and returns null when all three are empty.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            System.Array activeSolutionProjects = dte.ActiveSolutionProjects as System.Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                // Startup projects are consulted only when nothing is selected.
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as System.Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if ((projects == null) || (projects.Count == 0))
                        return null;

                    // Passes 1, the first project, to Projects.Item.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;

        }

        /// <summary>
        /// First requires the WebSite or WebApplication type GUID, then checks websites by language
        /// and files on disk and C# projects by their references, returning WrongProjectType for
        /// anything else.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> projTypes = GetProjectTypeGuids(project);
            if (!projTypes.Contains(EnvDTEProjectType.WebSite) && !projTypes.Contains(EnvDTEProjectType.WebApplication))
                return ProjectStatus.WrongProjectType;

            //GalsaZa.WebDAV.Server.dll exist check for both cases: folder based website
            //and project based website;
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")//Website
            {

                //check language.
                //B5E9BD34-6D3E-4B5D-925E-8A43B79820B4 - C# Code model Guid
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                        return ProjectStatus.WrongLanguage;

                if (Directory.Exists(project.FullName))//project based website
                {

                    string binFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }

                }
                else // folder based website
                {
                    string slnFullName = dte.Solution.FullName;
                    foreach (string line in File.ReadAllLines(slnFullName))
                    {
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the text between the first pair of quotes, so SlnRelativePath
                            // = "WebSite1\" gives WebSite1\, which is then resolved against the
                            // solution folder.
                            string websiteSlnRelativePath = line.Split('"')[1];

                            string websiteDirectory = Path.Combine(Path.GetDirectoryName(slnFullName), websiteSlnRelativePath);
                            // The search covers all subfolders, and every SlnRelativePath line is
                            // checked, so the DLL under any website listed in the solution returns
                            // WebDavAlreadyAdded.
                            if (Directory.EnumerateFiles(websiteDirectory, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                }

                return ProjectStatus.WebDavCanBeAdded;
            }
            //GalsaZa.WebDav.Server from project references.
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||//C# project
                project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")//VB project
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Cleared when a System.Web or System.Web.Mvc reference is found; only then can the
                // library be added.
                bool noWebReference = true;
                // project.Object is cast to VSProject to read the project's references.
                VSProject vsProject = (VSProject)project.Object;

                // A GalsaZa.WebDAV.Server reference returns at once, even if no web reference has
                // been seen yet.
                foreach (Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if(reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                // A C# project without a System.Web or System.Web.Mvc reference falls through to
                // WrongProjectType.
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Reads the aggregate project type GUIDs through the project's hierarchy. When the
        /// hierarchy is not found or not aggregatable, the string stays empty and an empty list
        /// results. A string of two semicolon-separated GUIDs yields two entries, empty entries are
        /// dropped, and a malformed entry makes the Guid constructor throw.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null) { return null;  }

            string projectTypeGuids = "";
            IVsSolution sol = null;
            IVsHierarchy hier = null;
            IVsAggregatableProject aggregatableProject = null;	// project flavor CFS
            int hr = 0;

            // proj.DTE is used as an OLE service provider to obtain IVsSolution.
            sol = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            hr = sol.GetProjectOfUniqueName(proj.UniqueName, out hier);

            if (hr == 0 && hier is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hier;
                hr = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);

            }

            string[] prjTypeGuidStrings = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> prjTypeGuids = new List<Guid>(prjTypeGuidStrings.Length);
            foreach (string g in prjTypeGuidStrings) prjTypeGuids.Add(new Guid(g));

            return prjTypeGuids;
        }

        /// <summary>
        /// Uses the interop type's GUID as the service ID.
        /// </summary>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }
        /// <summary>
        /// Queries with one GUID as both service ID and interface ID, turns a failing HRESULT into
        /// an exception, and returns null when the call succeeds with a null pointer.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            IntPtr serviceIntPtr;
            int hr = 0;
            Guid SIDGuid;
            Guid IIDGuid;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider =
                null;

            SIDGuid = guid;
            IIDGuid = SIDGuid;
            serviceProvider =
                (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid,
                out serviceIntPtr);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                // GetObjectForIUnknown keeps its own reference, so the reference returned by
                // QueryService is released here.
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }
	    
        /// <summary>
        /// Returns the project file's full path for a .csproj, and otherwise returns the FullPath
        /// property with exactly one trailing backslash, so C:\Sites\Web1 gives C:\Sites\Web1\.
        /// </summary>
        public static string GetFullPath(Project project)
        {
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
    /// <summary>
    /// Holds the project type GUIDs that GetProjectStatus looks for in the aggregate list.
    /// </summary>
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
