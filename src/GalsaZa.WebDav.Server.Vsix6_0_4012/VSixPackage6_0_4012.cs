using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using ShellConstants = Microsoft.VisualStudio.Shell.Interop.Constants;
using EnvDTE;
using EnvDTE80;
using VSLangProj;
using Microsoft.VisualStudio.CommandBars;

namespace GalsaZa.WebDav.Server.Vsix6_0_4012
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
    ///
    /// [PackageRegistration]: This attribute tells the registration utility (regpkg.exe) that this class
    /// is a package.
    ///
    /// [InstalledProductRegistration]: This attribute is used to register the information needed to
    /// show this package in the Help/About dialog of Visual Studio.
    ///
    /// [ProvideMenuResource]: This attribute is used to indicate that this package provides a menu.
    ///
    /// [Guid]: This attribute is used to provide our package guid to the registration utility so
    /// that the utility can associate this guid with the package. Once the registration
    /// process is completed, we can use this guid to load our package using the shell's
    /// IVsShell.LoadPackage method.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "6.0.4012", IconResourceID = 400)] // Info on this pkg(for Help/About).
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)] // Load VSixPackage while opening VS Visual Studio solution.
    public sealed class VSixPackage6_0_4012 : Package
    {
        /// <summary>
        /// Shared prefix of the caption being sorted, set by SortCurrentItem and read by
        /// IsGalsaZaControl, so it must be assigned before any caption test.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// Per-user key whose values are named by the DTE version; a value present means the menu
        /// still needs sorting for that version.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.0.4012";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_4012()
        {
            Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }



        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));
            base.Initialize();

            // Add our command handlers for menu(commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the menu command service no commands are registered and no sorting is done.
            if (mcs != null)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands share one callback and one status handler; the command ID tells
                // them apart later.
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);

                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItem2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);
                menuItem2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem2);

                // Sorting failures are shown in a message box rather than stopping the package
                // from loading.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // Sorting runs only while the version value exists; SetMenuWasCustomized
                    // removes it, so sorting happens once for each Visual Studio version.
                    if (IsConfiguredDuringFirstRun(dte.Version)) return;

                    // Each entry is sorted in both the project menu and the web project folder
                    // menu, so the two menus match.
                    SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 6.0.4012...");
                    SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 6.0.4012...");

                    SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.4012...");
                    SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.4012...");
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the command with this caption down past neighbouring commands that share its
        /// prefix and sort before it by caption, e.g. "Add CalDAV..." ends up ahead of "Add
        /// WebDAV...".
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            // Keeps the first 15 characters, "Add WebDAV Serv" or "Add CalDAV/Card", so each
            // command is recognised among the same command of the other versions.
            startOfCaption = commandText.Remove(15);
            int commandStartIndex = 0; // marks start of WebDAV Server commands
            CommandBarControl itemControl = null; // WebDAV command to move
            foreach (CommandBarControl control in projectMenu.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    // CommandBar control indices are 1-based; with no match this stays 0 and
                    // nothing is moved.
                    commandStartIndex = control.Index;
                    itemControl = control;

                    // Only the first command of the group should open a separator, so a command
                    // that follows another in the group drops its group start.
                    if (itemControl.BeginGroup && commandStartIndex > 1 && IsGalsaZaControl(projectMenu.Controls[commandStartIndex - 1]))
                        itemControl.BeginGroup = false;

                    break;
                }
            }

            int targetIndex = commandStartIndex;
            // Walks forward while the next control is in the group and sorts before commandText;
            // it stops at the last control.
            while (targetIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[targetIndex + 1]) &&
                commandText.CompareTo(projectMenu.Controls[targetIndex + 1].Caption) > 0)
            {
                targetIndex++;
            }

            if (commandStartIndex != targetIndex)
                if (itemControl != null)
                    itemControl.Move(projectMenu, targetIndex);

            // Cleared even when nothing moved, so the next load skips sorting.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Once the commands are reordered, a separator may be left between two of them; this
        /// removes the group start from every group member that directly follows another.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Controls are 1-based, and the first has no control before it, so this starts at 2.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl itemControl = projectMenu.Controls[i];

                if (itemControl.BeginGroup && IsGalsaZaControl(itemControl) &&
                    IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    itemControl.BeginGroup = false;
                }
            }
        }

        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                // A missing key counts as already configured, so sorting is skipped.
                if (regKey == null) return true;
                return regKey.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            // The version key is deleted only after its last value goes, so no empty key is left
            // behind.
            bool removeSubkey = false;
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regKey != null)
                {
                    if (regKey.GetValue(dteversion) != null) regKey.DeleteValue(dteversion);
                    removeSubkey = regKey.GetValueNames().Length == 0;
                }
            }

            if (removeSubkey)
            {
                // Splits the path into parent "...\WebDAV Server Engine .NET" and child
                // "6.0.4012", because a subkey is deleted through its parent.
                int index = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(index);
                string versionKey = regVersionKey.Substring(index + 1);
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (regKey != null) regKey.DeleteSubKey(versionKey);
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// This callback runs the installed wizard that adds the server implementation to the active project.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try{
                // Checked again when the command runs, because the active project may have changed
                // since the status query.
                ProjectStatus status = WebDavCanBeAdded();
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added." , "GalsaZa WebDAV Server Engine v6.0.4012");
                            break;
                        case ProjectStatus.WrongLanguage:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4012");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.4012");
                            break;
                    }
                    return;
                    
                }
                string installPath;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Chooses the wizard folder from the hive name, e.g. a root containing "14.0"
                    // maps to "<InstallPath>v6.0.4012\VSWizard14"; other versions read a value
                    // named after the version.
                    if (regKey == null)
                        installPath = null;
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        installPath = (string) regKey.GetValue("InstallPath") + @"v6.0.4012\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        installPath = (string) regKey.GetValue("InstallPath") + @"v6.0.4012\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        installPath = (string) regKey.GetValue("InstallPath") + @"v6.0.4012\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        installPath = (string) regKey.GetValue("InstallPath") + @"v6.0.4012\VSWizard11";
                    else
                        installPath = (string) regKey.GetValue("6.0.4012");                    
                }
                if (installPath == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.0.4012" + Environment.NewLine 
                    + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }
                // The wizard DLL sits in the bin folder under the chosen install path.
                string filePath = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(filePath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.4012 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", 
                        "GalsaZa WebDAV Server Engine v6.0.4012");
                    return;
                }
                Assembly wizardAssembly = Assembly.LoadFrom(filePath);
                Type[] classes = wizardAssembly.GetTypes();
                // Runs RunVsix on every type whose full name begins with the wizard namespace and
                // ends in "Connect".
                foreach(Type t in classes){
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                       RunMethod(t, "RunVsix", ((OleMenuCommand)sender).CommandID.ID);
                }
            }catch(Exception exc){
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// RunMethod creates the type through its parameterless constructor and passes the DTE
        /// along with the name of the command that was picked.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object objInstance = Activator.CreateInstance(t);
            method.Invoke(objInstance, new object[] { GetGlobalService(typeof(DTE)) as DTE2, 
                commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Called to dynamically disable/enable the menu item
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (null != menuItem)
            {
                // Web projects that do not have the server yet are the only ones with the command
                // enabled.
                menuItem.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;                
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project proj = getActiveProject(dte);
            if (proj != null)
                return GetProjectStatus(proj, dte);
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Falls back in order: selected projects, then startup projects, then the first project in
        /// the solution; null if the solution holds none.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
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
                    // Projects.Item here is passed 1, the first project.
                    return projects.Item(1);

                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> guids = GetProjectTypeGuids(project);
            if (!guids.Contains(EnvDTEProjectType.WebSite) && !guids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            // Web site projects, which have no project file, are checked by folder contents rather
            // than by references.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A missing code model does not rule the project out.
                if (project.CodeModel != null && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                    return ProjectStatus.WrongLanguage;                                

                if (Directory.Exists(project.FullName))
                {
                    string webRoot = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(webRoot, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // When the project path is not a folder, each SlnRelativePath entry in the
                    // solution file is taken as the text between its first pair of quotes and
                    // searched recursively for the server DLL.
                    foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath"))
                        {
                            string slnRelativeUnitPath = line.Split('"')[1];
                            string projectPath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelativeUnitPath);
                            if (Directory.EnumerateFiles(projectPath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
                return ProjectStatus.WebDavCanBeAdded;

            }
            else if (project.Kind == PrjKind.prjKindCSharpProject || project.Kind == PrjKind.prjKindVBProject)
            {
                if (project.Kind == PrjKind.prjKindVBProject) return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool isWebProject = false;

                // Project-file based projects count as web projects when they reference System.Web
                // or System.Web.Mvc; a reference to the server assembly wins over that.
                VSProject vs = (VSProject)project.Object;
                foreach (Reference r in vs.References)
                {
                    if (r.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
                    {
                        isWebProject = true;
                    }
                }
                if (isWebProject)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns null for a null project and an empty list when the hierarchy cannot be found or
        /// is not aggregatable.
        /// </summary>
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
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            // Requery for the interface since the hierarchy object can change between 
            // calls.
            if (result == Microsoft.VisualStudio.VSConstants.S_OK)
            {
                if (hierarchy is IVsAggregatableProject)
                {
                    aggregatableProject = (IVsAggregatableProject)hierarchy;
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
                }
            }

            // The aggregate type GUIDs come as one string separated by semicolons; empty entries
            // are skipped.
            string[] guidsAsStrings = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guids = new List<Guid>(guidsAsStrings.Length);
            foreach (string guidString in guidsAsStrings)
                guids.Add(new Guid(guidString));

            return guids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }
        /// <summary>
        /// A failing HRESULT throws; a null pointer with success gives null; otherwise the COM
        /// reference is released once the managed wrapper holds it.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr pointer;
            int hr = 0;
            Guid SIDGuid = guid;
            // The service ID is also used as the interface ID.
            Guid IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out pointer);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!pointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(pointer);
                Marshal.Release(pointer);
            }
            return service;
        }

        /// <summary>
        /// For a .csproj this gives the folder plus the file name; for anything else it gives the
        /// folder with exactly one trailing backslash.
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
                fullPath = fullPath.TrimEnd('\\') + '\\';
            }

            return fullPath;
        }
    }
}
