using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.OLE.Interop;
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

namespace GalsaZa.WebDav.Server.Vsix6_0_3893
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </para>
    /// </remarks>

    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is
    // a package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the informations needed to show the this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "6.0.3893", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed class VSixPackage6_0_3893 : Package
    {
        static String startOfCaption;
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.0.3893";
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_3893()
        {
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

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (mcs!=null)
            {
                //Common context menu
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                var oleMenuCommand = new OleMenuCommand(MenuItemCallback, menuCommandID);
                oleMenuCommand.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(oleMenuCommand);

                //Common context menu
                CommandID caldavMenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                var caldavOleMenuCommand = new OleMenuCommand(MenuItemCallback, caldavMenuCommandID);
                caldavOleMenuCommand.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(caldavOleMenuCommand);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    //if item was installed purposly using Add New item dialog then don't sort menu
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.0.3893...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.0.3893...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.3893...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.3893...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }
        #endregion

        static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars cmdbars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = cmdbars[commandBarName];
            // Keeps the first 15 characters, for example "Add WebDAV Serv" or "Add CalDAV/CardD",
            // as the prefix that marks our own items; IsGalsaZaControl depends on this being set
            // first.
            startOfCaption = commandText.Remove(15);
            int firstIndex = 0;
            CommandBarControl ctrl = null;
            //Find position of current menu item
            foreach (CommandBarControl c in projectMenu.Controls)
            {
                if (c.Caption.Equals(commandText))
                {
                    firstIndex = c.Index;
                    ctrl = c;
                    //Remove separator if the previous item belongs to the same group
                    if (ctrl.BeginGroup && firstIndex > 1 && IsGalsaZaControl(projectMenu.Controls[firstIndex - 1]))
                    {
                        ctrl.BeginGroup = false;
                    }
                    break;
                }
            }

            int lastIndex = firstIndex;
            // Walks forward over adjacent items with our prefix whose caption sorts before this
            // one, so the command ends up in alphabetical order inside its group. It reads
            // Controls[lastIndex + 1], up to the last control.
            while (lastIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[lastIndex + 1]) && commandText.CompareTo(projectMenu.Controls[lastIndex + 1].Caption) > 0)
            {
                lastIndex++;
            }

            // If the item was not found, firstIndex stays 0 and ctrl stays null, so nothing is
            // moved.
            if (firstIndex != lastIndex)
            {
                if (ctrl != null)
                {
                    ctrl.Move(projectMenu, lastIndex);
                }
            }

            // Clears the registry marker for this Visual Studio version, so sorting runs only on
            // the first load after the marker is set.
            SetMenuWasCustomized(dte.Version);

            // Moving an item can leave a group separator between two of our commands; this clears
            // it.
            RemoveExtraSeparators(projectMenu);

        }

        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // This starts at 2, since the first control has no previous item.
            for (int index = 2; index <= projectMenu.Controls.Count; index++)
            {
                CommandBarControl ctrl = projectMenu.Controls[index];
                if (ctrl.BeginGroup && IsGalsaZaControl(ctrl) &&
                    IsGalsaZaControl(projectMenu.Controls[index - 1]))
                {
                    ctrl.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when there is no marker, both when the key is missing and when the value is
        /// missing. Initialize sorts only when a marker value exists for this DTE version.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null)
                    return true;
                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes this version's value. If that leaves the key empty, it deletes the key as well,
        /// so no empty key stays under HKCU.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool allDeleted = false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null)
                        key.DeleteValue(dteversion);
                    allDeleted = key.GetValueNames().Length == 0;
                }
            }
            if (allDeleted)
            {
                // Splits the key path at its last backslash, for example parent
                // "SOFTWARE\GalsaZa\WebDAV Server Engine .NET" and child "6.0.3893".
                int keyNameLoc = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(keyNameLoc);
                string keyName = regVersionKey.Substring(keyNameLoc + 1);
                //in case if all values are deleted then remove the key itself too
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (key != null)
                        key.DeleteSubKey(keyName);
                }
            }
        }

        /// <summary>
        /// This depends on startOfCaption, which is set only by SortCurrentItem. If it is still
        /// null, StartsWith throws.
        /// </summary>
        static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }
        /////////////////////////////////////////////////////////////////////////////
        // Command Handlers

        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus pstatus = WebDavCanBeAdded();

                // Any status other than WebDavCanBeAdded shows a message and returns, so the
                // wizard never starts for a project that does not qualify.
                if (pstatus != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (pstatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.0.3893");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3893");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3893");
                            break;
                    }
                    return;
                }

                String wizardFolder;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Picks the wizard folder by matching the Visual Studio registry root's
                    // version text. Versions it does not list fall back to a value named after the
                    // package version.
                    if (key == null)
                        wizardFolder = null;
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardFolder = (String)key.GetValue("InstallPath") + @"v6.0.3893\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardFolder = (String)key.GetValue("InstallPath") + @"v6.0.3893\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardFolder = (String)key.GetValue("InstallPath") + @"v6.0.3893\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardFolder = (String)key.GetValue("InstallPath") + @"v6.0.3893\VSWizard11";
                    else
                        wizardFolder = (String)key.GetValue("6.0.3893");
                }
                // This covers a missing HKLM key and also a missing value, because GetValue
                // returns null.
                if (wizardFolder == null)
                {
                    MessageBox.Show("Registry record cannot be found: " + @"HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 6.0.3893" + Environment.NewLine+  "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string path = Path.Combine(wizardFolder, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(path))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.3893 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.0.3893");
                    return;
                }

                var assembly = Assembly.LoadFrom(path);
                foreach (Type t in assembly.GetTypes())
                {
                    // Every type in the wizard assembly whose full name ends in "Connect" is run,
                    // so if several types match, the wizard starts more than once.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
                
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show(x.ToString());
            }

        }

        private void RunMethod(Type t, string methodName, int commandId)
        {

            MethodInfo m = t.GetMethod(methodName);

            var o = Activator.CreateInstance(t);

            // Passes the DTE and a command name, either AddGalsaZaWebDAVServerImpl or
            // AddGalsaZaCalDAVCardDAVServerImpl. Every ID other than the WebDAV one maps to
            // CalDAV/CardDAV.
            m.Invoke(o, new object[] {GetGlobalService(typeof(DTE)) as EnvDTE80.DTE2,
                            (commandId==(int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl)?"AddGalsaZaWebDAVServerImpl":"AddGalsaZaCalDAVCardDAVServerImpl"});

        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand cmd = sender as OleMenuCommand;
            if (cmd != null)
            {
                // This runs on every menu display, so the status check, including reading the .sln
                // file for web sites, runs each time the menu opens.
                cmd.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            EnvDTE.Project proj = getActiveProject(dte);
            if (proj != null)
                return GetProjectStatus(proj, dte);

            return ProjectStatus.WrongProjectType;
        }


        /// <summary>
        /// Fallback order: the selected projects, then the startup projects, then the first project
        /// in the solution. It returns null only when the solution has no projects.
        /// </summary>
        private EnvDTE.Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;

                    // DTE collections are 1-based, so Item(1) is the first project.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }

            return activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        // returns the status telling whether the server implementation can be added to the project
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> projectTypeGuids = VSixPackage6_0_3893.GetProjectTypeGuids(project);
            // Only web site and web application project types qualify; everything else is
            // WrongProjectType before any language check.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) 
                && !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
                return ProjectStatus.WrongProjectType;

            // WebSite
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // The language is checked only when a code model exists, so a web site without one
                // is treated as C#.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") // Visual C#
                    return ProjectStatus.WrongLanguage;

                if (Directory.Exists(project.FullName))
                {
                    string strBinPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(strBinPath, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                /*If sln file was opened there might not exist project folder before wizard file is created, so 
                * we should look for GalsaZa.WebDAV.Server file in every directory that sln file contains*/
                else
                {

                    // Each line containing SlnRelativePath is expected to carry the path between
                    // its first pair of double quotes. A line without a quote makes the [1] index
                    // throw.
                    var lines = File.ReadAllLines(dte.Solution.FullName);
                    //(SlnRelativePath = "Source\Repository\Changes\Repository\")
                    foreach (string s in lines)
                        if (s.Contains("SlnRelativePath"))
                        {
                            string relpath = s.Split('"')[1];
                            string finalpath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relpath);
                            // Searches the whole subtree of each folder, so a DLL anywhere below a
                            // listed path counts as already added.
                            if (Directory.EnumerateFiles(finalpath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }

                }
                return ProjectStatus.WebDavCanBeAdded;
            }

            // C# or VB project with web references
            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool bWebReference = false;
                VSLangProj.VSProject prj = (VSLangProj.VSProject)project.Object;
                foreach (VSLangProj.Reference refnc in prj.References)
                {
                    if (refnc.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    // A project with neither a System.Web nor a System.Web.Mvc reference falls
                    // through to WrongProjectType.
                    if (refnc.Name == "System.Web" || refnc.Name == "System.Web.Mvc")
                    {
                        bWebReference = true;
                    }
                }

                if (bWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// This method finds the guids of the project capabilities.
        /// </summary>
        /// <param name="proj">the requested project</param>
        /// <returns>List of guids identifying project capabilities.</returns>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            if (proj == null) { return null; }

            string projectTypeGuidString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            // On failure, or when the hierarchy is not aggregatable, the string stays empty and an
            // empty list is returned.
            if (result == 0)
            {
                if (hierarchy is IVsAggregatableProject)
                {
                    aggregatableProject = (IVsAggregatableProject)hierarchy;
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidString);
                }
            }

            string[] stringGuids = projectTypeGuidString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guids = new List<Guid>(stringGuids.Length);

            foreach (string stringGuid in stringGuids)
            {
                // new Guid throws on a malformed entry instead of skipping it.
                guids.Add(new Guid(stringGuid));
            }

            return guids;
        }


        private static object GetService(object serviceProvider, System.Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr pointer;
            int hr = 0;
            Guid SIDguid = guid;
            // The interface ID requested is the same as the service ID, so the returned pointer is
            // the service's own interface.
            Guid IIDguid = SIDguid;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDguid, ref IIDguid, out pointer);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!pointer.Equals(System.IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(pointer);
                // GetObjectForIUnknown adds its own reference, so the one from QueryService is
                // released here to avoid a leak.
                Marshal.Release(pointer);
            }

            return service;
        }

        public static string GetFullPath(EnvDTE.Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase)) 
            {
                // For .csproj projects, FullPath is the folder, so the project file name is
                // appended. Otherwise the result is a folder path ending in exactly one backslash.
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            { //it's a web site and folder
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }
    }
}
