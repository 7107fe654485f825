using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;



using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Collections.Generic;
using System.Linq;
using Debugger = System.Diagnostics.Debugger;
using Microsoft.Win32;
using System.Reflection;

namespace GalsaZa.WebDav.Server.Vsix6_1_4285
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
    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is
    // a package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "6.1.4285", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]

    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]

    public sealed class VSixPackage6_1_4285 : Package
    {

        /// <summary>
        /// Shared across calls and reset by each SortCurrentItem call; IsGalsaZaControl reads it,
        /// so it must be set before any control test runs.
        /// </summary>
        static private string startOfCaption;
        
        /// <summary>
        /// One value per Visual Studio version under this key marks that the menu still needs
        /// sorting for that version; the key is removed once no values remain.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.1.4285";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_1_4285()
        {
            Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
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

            Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
            base.Initialize();


            

            // Commands are registered only when the menu command service is available; without it
            // the package loads with no commands and no menu sorting.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                if (null != mcs)
                {
                    // WebDAV server command
                    {
                        CommandID contextCommandIdWebDav = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                        OleMenuCommand menuCommandWebDav = new OleMenuCommand(this.MenuItemCallback, contextCommandIdWebDav);
                        menuCommandWebDav.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                        mcs.AddCommand(menuCommandWebDav);
                    }

                    // CalDAV/CardDAV server command
                    {

                        CommandID contextCommandIdCalDav = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                        OleMenuCommand menuCommandCalDav = new OleMenuCommand(this.MenuItemCallback, contextCommandIdCalDav);
                        menuCommandCalDav.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                        mcs.AddCommand(menuCommandCalDav);
                    }


                    // Menu sorting failures are shown rather than thrown, so a sorting error
                    // cannot stop the commands registered above from working.
                    try
                    {
                        DTE2 dte2 = GetGlobalService(typeof(DTE)) as DTE2;
                        // Sorting runs only while a registry value for this Visual Studio version
                        // exists, and SortCurrentItem deletes that value, so it normally happens
                        // once per version.
                        if (!IsConfiguredDuringFirstRun(dte2.Version))
                        {
                            // Each command is placed on both the project and web project folder
                            // context menus, so all four combinations are sorted.
                            SortCurrentItem(dte2, "Project", "Add WebDAV Server Implementation 6.1.4285...");
                            SortCurrentItem(dte2, "Web Project Folder", "Add WebDAV Server Implementation 6.1.4285...");
                            SortCurrentItem(dte2, "Project", "Add CalDAV/CardDAV Server Implementation 6.1.4285...");
                            SortCurrentItem(dte2, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.1.4285...");
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.ToString());                        
                    }
                }

        }

        /// <summary>
        /// Place WebDAV menu item and the following separator to its proper place in the menu.
        /// </summary>
        /// <param name="dte">A DTE2 instance.</param>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar commandBar = commandBars[commandBarName];

            //Get the WebDAV control, that is looking to insert itself.
            startOfCaption = commandText.Remove(15);

            int index = 0;
            CommandBarControl controlToMove = null;
            foreach (CommandBarControl aControl in commandBar.Controls)
            {

                if (aControl.Caption.Equals(commandText))
                {
                    index = aControl.Index;
                    controlToMove = aControl;

                    // A separator directly after another package entry is dropped so the package
                    // entries form one group; a command first in the menu has no entry above it.
                    if (controlToMove.BeginGroup && index > 1 && IsGalsaZaControl(commandBar.Controls[index - 1]))
                        controlToMove.BeginGroup = false;

                    break;
                }
            }

            // Command bar indexes are 1-based. When the caption is not found, ind stays 0 and the
            // loop starts from the first control.
            int newIndex = index;
            // Walks past following package entries that sort before this caption, up to the last
            // control. For example, an older "Add WebDAV ... 5.x..." entry compares lower, so this
            // WebDAV entry moves below it.
            while (newIndex < commandBar.Controls.Count && IsGalsaZaControl(commandBar.Controls[newIndex + 1]) &&
                   commandText.CompareTo(commandBar.Controls[newIndex + 1].Caption) > 0)
            {
                newIndex++;
            }

            if (index != newIndex)
                if (controlToMove != null)
                    controlToMove.Move(commandBar, newIndex);

            // Clearing the flag here stops Initialize from sorting again for this Visual Studio
            // version, even if the control was not found.
            SetMenuWasCustomized(dte.Version);

            RemoveExtraSeparators(commandBar);
        }

        /// <summary>
        /// Clears the separator on any package entry that directly follows another package entry.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // The loop starts at 2 because indexes are 1-based and the first control has no
            // entry before it.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl cbc = projectMenu.Controls[i];
                if (cbc.BeginGroup && IsGalsaZaControl(cbc))
                {
                    if (IsGalsaZaControl(projectMenu.Controls[i - 1]))
                    {
                        cbc.BeginGroup = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to sort, that is when the key or this version's value
        /// is missing. The name reads opposite to the condition that triggers sorting.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (rootKey == null)
                    return true;
                return rootKey.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            bool removeVersionKeyCompletely = false;
            // CreateSubKey recreates the key when it is missing; the deletion step below then
            // removes it again if it is left empty.
            using (RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (rootKey != null)
                {
                    if (rootKey.GetValue(dteversion) != null)
                        rootKey.DeleteValue(dteversion);
                    // The key is deleted only when no other version's flag remains, so values for
                    // other Visual Studio versions are kept.
                    removeVersionKeyCompletely = rootKey.GetValueNames().Length == 0;
                }
            }

            if (removeVersionKeyCompletely)
            {

                // Splits the path into parent and leaf, for example "SOFTWARE\GalsaZa\WebDAV Server
                // Engine .NET" and "6.1.4285", because DeleteSubKey is called on the parent key.
                int ind = regVersionKey.LastIndexOf('\\');
                string keypath = regVersionKey.Remove(ind);
                string keyname = regVersionKey.Substring(ind + 1);

                using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(keypath, true))
                {
                    if (rootKey != null)
                        rootKey.DeleteSubKey(keyname);
                }
            }
        }

        /// <summary>
        /// Returns true if the specified control is one of this package's controls.
        /// </summary>
        /// <param name="control">The control to check</param>
        /// <returns>True if it is one of this package's controls, otherwise false</returns>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // The prefix comes from the last SortCurrentItem call. A control with a null caption
            // would throw here.
            return control.Caption.StartsWith(startOfCaption);
        }


        #endregion

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {

            try
            {
                // The project is checked again when the command runs, because its state may have
                // changed since the menu was enabled.
                ProjectStatus status = WebDavCanBeAdded();

                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show(
                                "WebDAV server implementation cannot be added to this project because it was already added.",
                                "GalsaZa WebDAV Server Engine v6.1.4285");
                            break;


                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show(
                                "WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                "GalsaZa WebDAV Server Engine v6.1.4285");
                            break;



                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show(
                                "WebDAV server implementation can be added to C# Web applications and Web sites only.",
                                "GalsaZa WebDAV Server Engine v6.1.4285");
                            break;

                        default:
                            break;


                    }
                    return;
                }


                string wizardFolder;
                string wizardPath;


                // The wizard folder is InstallPath plus the version and a folder chosen by the
                // Visual Studio registry root. The version strings are joined with no separator,
                // so InstallPath is expected to end with a backslash.
                using (RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    if (mainKey == null)
                        wizardFolder = null;
                    else if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardFolder = (string)mainKey.GetValue("InstallPath") + "v6.1.4285" + @"\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardFolder = (string)mainKey.GetValue("InstallPath") + "v6.1.4285" + @"\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardFolder = (string)mainKey.GetValue("InstallPath") + "v6.1.4285" + @"\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardFolder = (string)mainKey.GetValue("InstallPath") + "v6.1.4285" + @"\VSWizard11";
                    else
                        wizardFolder = (string)mainKey.GetValue("6.1.4285");
                }


                if (wizardFolder == null)
                {
                    System.Windows.Forms.MessageBox.Show("Registry record cannot be found: "
                        + @"HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 6.1.4285" + Environment.NewLine+ "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

 
                // A missing wizard DLL is taken to mean the server engine was uninstalled while
                // this extension remained.
                wizardPath = Path.Combine(wizardFolder, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(wizardPath))
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Probably GalsaZa WebDAV Server Engine v6.1.4285 was uninstalled. Please, uninstall this package"
                        + " from your Visual Studio TOOLS -> Extensions and Updates menu.",
                                "GalsaZa WebDAV Server Engine v6.1.4285");
                    return;
                }

                var wizardAssembly = System.Reflection.Assembly.LoadFrom(wizardPath);
                var types = wizardAssembly.GetTypes();
                foreach (var t in types)
                {
                    // Every type whose full name has this prefix and ends in "Connect" is run, so
                    // more than one match would start the wizard more than once.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix",
                          (sender as OleMenuCommand).CommandID.ID);
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());

            }
        }

        /// <summary>
        /// Passes the wizard DTE2 and the command name as strings, keeping this package free of
        /// compile-time references to the wizard assembly. The type needs a public parameterless
        /// constructor and a public method with that name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo runMethod = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            runMethod.Invoke(o,
             new object[] { 
                 GetGlobalService(typeof(DTE)) as DTE2,
                 commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl"
             });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                // This runs on every menu display, so the project check runs each time the menu
                // opens.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte2 = (DTE2)GetService(typeof(DTE));

            Project actProject = getActiveProject(dte2);

            if (actProject != null)
                return GetProjectStatus(actProject, dte2);
            else
                return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Falls back from the selected projects to the startup projects and then to the first
        /// project in the solution. Projects.Item uses 1-based indexes.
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

                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }

            return activeSolutionProjects.GetValue(0) as Project;
        }

        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {

            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);

            // The type GUIDs must include Web Site or Web Application before the language or
            // existing-install checks run.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite)
                && !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))

            {
                return ProjectStatus.WrongProjectType;
            }
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")       // Web site
            {
                // Web sites must use the C# code model; when no code model is available the
                // language check is skipped.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;
                else
                {
                    // A file-system web site's FullName is its folder, so its bin folder is
                    // checked for the server assembly.
                    if (Directory.Exists(project.FullName))
                    {
                        string webApplicationPath = Path.GetDirectoryName(project.FullName);

                        string binPath = Path.Combine(webApplicationPath, @"bin");
                        if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {

                        // Otherwise the solution file is scanned for SlnRelativePath entries, and
                        // every folder named in a quoted path is searched recursively for the
                        // server DLL.
                        foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                            {
                                if (line.Contains("SlnRelativePath"))
                                {
                                    string relativePath = line.Split('"')[1];
                                    string webSitePath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                                    if (Directory.EnumerateFiles(webSitePath, "GalsaZa.WebDAV.Server.dll",
                                         SearchOption.AllDirectories).Any())
                                        return ProjectStatus.WebDavAlreadyAdded;

                                }

                            }

                    }

                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"   // C# project
                        || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")   // VB.NET project
            {
                    if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                    bool noWebReference = true;
                    VSLangProj.VSProject vsproj = (VSLangProj.VSProject)project.Object;
                    foreach (VSLangProj.Reference reference in vsproj.References)
                    {
                        if (reference.Name == "GalsaZa.WebDAV.Server")
                            return ProjectStatus.WebDavAlreadyAdded;
                        // A System.Web or System.Web.Mvc reference clears the flag, and that is
                        // the case treated as addable. A project with neither reference counts
                        // as the wrong type.
                        if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                            noWebReference = false;
                    }
                    if (!noWebReference)
                        return ProjectStatus.WebDavCanBeAdded;

            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns the project's aggregate type GUIDs, or an empty list when the hierarchy is not
        /// aggregatable. A null project gives null, which GetProjectStatus does not check.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }
            string projectTypeGuidsData = string.Empty;
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            if ((result == VSConstants.S_OK) && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsData);
            }
            string[] typeGuidsArray = projectTypeGuidsData.Split(new char[] { ';' },
                StringSplitOptions.RemoveEmptyEntries);
            List<Guid> typeGuids = new List<Guid>(typeGuidsArray.Length);
            foreach (string typeGuid in typeGuidsArray)
                typeGuids.Add(new Guid(typeGuid));
            return typeGuids;
        }


        // <summary>
        // A method to getting services.
        // </summary>
        // <param name="serviceProvider">
        // Service provider object to get service from.
        // </param>
        // <param name="type">
        // Type of service.
        // </param>
        // <returns>
        // Service object.
        // </returns>
        static private object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        static private object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;

            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr serviceIntPtr;
            int hr = 0;
            Guid riid = guid;
            Guid guidService = riid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            // The same GUID is passed as both service and interface, which works for services
            // whose interface GUID matches their service GUID.
            hr = serviceProvider.QueryService(ref guidService,
                                              ref riid,
                                              out serviceIntPtr);

            if (hr != VSConstants.S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(serviceIntPtr);

                // The runtime wrapper holds its own reference, so the pointer returned by
                // QueryService is released here.
                Marshal.Release(serviceIntPtr);
            }

            return service;
        }


        public static string GetFullPath(Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            {
                // Non-csproj paths are given exactly one trailing backslash, for example
                // "C:\site\\" becomes "C:\site\".
                fullPath = fullPath.TrimEnd(new char[] { '\\' }) + "\\";
            }

            return fullPath;
        }

    }


    static class EnvDTEProjectType
    {
        // Project type GUIDs
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }


    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    };

}
