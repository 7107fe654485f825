using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using EnvDTE80;
using EnvDTE;
using System.Linq;
using VSLangProj;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace GalsaZa.WebDav.Server.Vsix6_0_3890
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    internal static class GuidList
    {
        /// <summary>
        /// VSix guid
        /// </summary>
        public const string guidVSPackage2012PkgString = "b28a11f1-faad-47a4-b444-1a852d6ee445";
        /// <summary>
        /// Menu GUID,set in VSPackage.resx file and in *.vsct file
        /// </summary>
        public const string guidVSPackage2012CmdSetString = "04ab8bef-9ffa-421a-ac9a-57c8c02fd2d9";
        /// <summary>
        /// WebDAV Wizard GUID,set in VSPackage.resx file and in *.vsct file
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    }


    /// <summary>
    /// Provides registration for use with the VSPackage developer
    /// </summary>
    /// <remarks>
    /// When a VSPackage is installed onto a user's machine, Visual Studio needs to be
    /// made aware of the existence of the package. Specifically, the Visual Studio environment:
    /// 1. Locates the VSPackage in the system.
    /// 2. Reads the name of the VSPackage from the GUID.
    /// 3. Loads the VSPackage assigned the GUID into Visual Studio at startup.
    /// 4. Uses the values to provide any user interface, online, name resources or other 
    ///    requirements.
    /// 
    /// Building and registering VSPackages for use with Visual Studio:
    ///    Compile the project, sign the project and then use regpkg.exe to register it. (Project Configuration:Release, Platform:Any CPU)
    /// </remarks>


    // This attribute tells the registration utility that this class is a package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "6.0.3890", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // This GUID is used to register the package with Visual Studio. 
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoadAttribute("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage6_0_3890 : Package
    {
        // Registry key for the server engine version
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\6.0.3890";
        private static string startOfCaption;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage6_0_3890()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }
        
        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation
        #region Package Members


        /// <summary>
        /// Initialization of the package;  this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that relies on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the WebDAV menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuItem);

                // Create the command for the CalDAV/CardDAV menu item.
                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItem2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);
                menuItem2.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuItem2);

                try
                {
                    // Menu sorting failures are caught below and shown in a message box, so the
                    // commands stay registered even when sorting throws.
                    DTE2 dte2 = GetGlobalService(typeof(DTE)) as DTE2;
                    string version = dte2.Version;

                    // Sorting runs only when the registry holds a value named after the DTE
                    // version, meaning the menu has not yet been customized for that version.
                    if (!IsConfiguredDuringFirstRun(version))
                    {
                        SortCurrentItem(dte2, "Project", "Add WebDAV Server Implementation 6.0.3890...");
                        SortCurrentItem(dte2, "Web Project Folder", "Add WebDAV Server Implementation 6.0.3890...");

                        SortCurrentItem(dte2, "Project", "Add CalDAV/CardDAV Server Implementation 6.0.3890...");
                        SortCurrentItem(dte2, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 6.0.3890...");
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// This function sorts the WebDAV menu items alphabetically.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            // Keeps the first 15 characters of the caption as the prefix every IsGalsaZaControl
            // call checks, so each call overwrites the shared prefix before it is used. With "Add
            // WebDAV Server Implementation 6.0.3890..." the prefix is "Add WebDAV Serv", so a
            // CalDAV item started with a different prefix is not treated as a neighbour here. A
            // caption shorter than 15 characters makes Remove throw.
            startOfCaption = commandText.Remove(15);

            /*Change CommandBars Order*/
            int oldPos = 0;
            CommandBarControl toBeMoved = null;
            foreach (CommandBarControl item in projectMenu.Controls)
            {
                if (item.Caption.Equals(commandText))
                {
                    oldPos = item.Index;
                    toBeMoved = item;
                    
                    // Drops the group separator above the item when the control just above it
                    // shares the prefix, so items of this package stay in one group. An item at
                    // index 1 has no control above it.
                    if (toBeMoved.BeginGroup && oldPos > 1 && IsGalsaZaControl(projectMenu.Controls[oldPos - 1]))
                        toBeMoved.BeginGroup = false;
                    break;
                }
            }

            int newPos = oldPos;

            // Walks down while the next control shares the prefix and sorts before this caption,
            // so the item lands in ordinal-then-culture order among its siblings; it stops at the
            // last control.
            while (newPos < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newPos + 1]) && commandText.CompareTo(projectMenu.Controls[newPos + 1].Caption) > 0)
            {
                newPos++;
            }
             
            // Only moves when the position changed; if no caption matched, toBeMoved stays null
            // and nothing is moved.
            if (oldPos != newPos)
                toBeMoved?.Move(projectMenu, newPos);

            // Clears the per-version registry marker right after the first sort, so later loads of
            // the same Visual Studio version skip the sorting in Initialize.
            SetMenuWasCustomized(dte.Version);
            // Moving items can leave a separator between two controls of this package; this pass
            // removes them.
            RemoveExtraSeparators(projectMenu);
        }

        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;

            // CommandBar controls are indexed from 1; the first control has no previous control.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                control = projectMenu.Controls[i];

                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true, meaning no sorting is needed, when the key is absent or has no value for
        /// this DTE version; only a present value triggers sorting.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (regKey == null)
                    return true;
                // A value named after the DTE version, for example "14.0", marks that version as
                // still needing its menu sorted.
                return regKey.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes the marker value for this DTE version, then removes the whole version key once
        /// no marker values remain.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool deleteKey = false;

            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regKey != null)
                {
                    if (regKey.GetValue(dteversion) != null)
                        regKey.DeleteValue(dteversion);

                    // Only an empty key is deleted, so markers for other Visual Studio versions
                    // survive until their own first run.
                    deleteKey = regKey.GetValueNames().Length == 0;
                }
            }

            if (deleteKey)
            {
                // Splits the key path at its last backslash: the parent is opened writable and the
                // final segment "6.0.3890" is deleted as its subkey.
                int lastSlash = regVersionKey.LastIndexOf('\\');
                string keyToDelete = regVersionKey.Remove(lastSlash);
                string cleanup = regVersionKey.Substring(lastSlash + 1);

                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyToDelete, true))
                {
                    if (regKey != null)
                        regKey.DeleteSubKey(cleanup);
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// This function is called when user clicks a menu item.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // The same check that enables the menu runs again on click, since the project
                // state may change between the query and the click.
                switch (WebDavCanBeAdded())
                {
                    case ProjectStatus.WebDavAlreadyAdded:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v6.0.3890");
                        return;
                    case ProjectStatus.WrongLanguage:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3890");
                        return;
                    case ProjectStatus.WrongProjectType:
                        System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v6.0.3890");
                        return;
                    default:
                        break;
                }


                string wizardFolder;
                using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Chooses the wizard folder by the Visual Studio registry root; versions 15.0,
                    // 14.0, 12.0 and 11.0 use InstallPath plus a per-version folder, anything else
                    // reads a value named after the engine version. If the HKLM key is missing,
                    // registryKey is null and the exception is shown by the handler below.
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardFolder = (string)registryKey.GetValue("InstallPath") + "v6.0.3890\\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardFolder = (string)registryKey.GetValue("InstallPath") + "v6.0.3890\\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardFolder = (string)registryKey.GetValue("InstallPath") + "v6.0.3890\\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardFolder = (string)registryKey.GetValue("InstallPath") + "v6.0.3890\\VSWizard11";
                    else
                        wizardFolder = (string)registryKey.GetValue("6.0.3890");
                }

                // Reached when the chosen registry value is absent.
                if (wizardFolder == null)
                {
                    System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 6.0.3890" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string wizardPath = Path.Combine(wizardFolder, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(wizardPath))
                {
                    System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v6.0.3890 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v6.0.3890");
                    return;
                }

                Assembly wizardAssembly = Assembly.LoadFrom(wizardPath);
                Type[] types = wizardAssembly.GetTypes();

                // Runs RunVsix on every type in the wizard assembly whose full name starts with
                // the wizard namespace and ends in "Connect", so more than one match runs more
                // than once.
                foreach (Type type in types)
                {
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        
        private void RunMethod(Type t, string methodName, int commandId)
        {
            // Create an instance of the Wizard type and call the requested method
            MethodInfo mi = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            // The wizard receives the DTE and a command name; any command ID other than the WebDAV
            // one selects the CalDAV/CardDAV action.
            mi.Invoke(o, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// This function ensures that WebDAV menu is enabled only if WebDAV can be added to the current project.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                // The menu item is enabled only for ProjectStatus.WebDavCanBeAdded; every other
                // status leaves it disabled.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }
               
        /// <summary>
        /// Ensures that WebDAV can be added to the current project.
        /// Returns the status of the current project, or WrongProjectType if there is no project.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            var dte = (DTE2)GetService(typeof(DTE));
            Project selectedProject = getActiveProject(dte);

            // If current solution has no projects - option is not available
            if (selectedProject != null)
                return GetProjectStatus(selectedProject, dte);
            else
                return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Gets the active project open in Solution Explorer.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            // Falls back from the selected projects to the startup projects and then to the
            // solution's project list, so a project is found even when nothing is selected.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;

            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;

                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;

                    if (projects == null || projects.Count == 0)
                    {
                        // There is no solution, or no project currently opened.
                        return null;
                    }

                    // Projects.Item is 1-based: 1 is the first project of the solution.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }

            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Gets ProjectStatus object by EnvDTE project
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);

            // A project whose aggregate type GUIDs include neither web site nor web application is
            // rejected before its Kind is checked.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) &&
                  !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            if (
                    /*VS2005 Web Site*/
                    project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}"
                    )
            {
                // Only a C# web site passes; a null CodeModel is accepted and goes on to the
                // already-added checks.
                if (project.CodeModel != null && project.CodeModel.Language != /*CSharp Web Site*/ "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;
                else
                {
                    // A file system web site is recognised by FullName being an existing folder;
                    // its bin folder is taken from the parent of that path.
                    if (Directory.Exists(project.FullName))
                    {
                        // File System Website
                        string webSiteBin = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");

                        if (File.Exists(Path.Combine(webSiteBin, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {
                        // Local IIS Web Site
                        foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                        {
                            if (line.Contains("SlnRelativePath"))
                            {
                                string webSiteRelativePath = line.Split('"')[1];
                                string webSiteRoot = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), webSiteRelativePath);

                                if (Directory.EnumerateFiles(webSiteRoot, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                        }
                    }

                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (
                /*CSharp project*/ project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||
                  project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}" /*VB project*/
                  )
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;
                VSProject prj = (VSProject)project.Object;

                // A reference to the server assembly means the server was already added; otherwise
                // at least one System.Web or System.Web.Mvc reference is needed for the project to
                // count as a web project.
                foreach (Reference reference in prj.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    // Web application project
                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                        noWebReference = false;
                }

                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }
       
        /// <summary>
        /// Gets the project's type guids from the project. The list is return in order.
        /// </summary>        
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            // A null project returns null, not an empty list, and callers that call Contains on
            // the result would throw.
            if (proj == null)
            {
                return null;
            }

            // Starts empty so that a failed hierarchy lookup or a non-aggregatable project yields
            // an empty list instead of null.
            string typeGuidString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            if ((result == VSConstants.S_OK))
            {
                if ((hierarchy is IVsAggregatableProject))
                {
                    aggregatableProject = (IVsAggregatableProject)hierarchy;
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out typeGuidString);
                }
            }

            // The aggregate type GUIDs come as one semicolon-separated string; empty entries are
            // dropped before each one is parsed.
            string[] typeGuidStrings = typeGuidString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> typeGuids = new List<Guid>(typeGuidStrings.Length);
            foreach (string typeGuid in typeGuidStrings)
                typeGuids.Add(new Guid(typeGuid));

            return typeGuids;
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="type">Type to look provider for.</param>
        /// <returns>Service instance.</returns>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceProviderObject">Service provider.</param>
        /// <param name="guid">Type identifier.</param>
        /// <returns>Service instance.</returns>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;

            IntPtr servicePtr = IntPtr.Zero;
            int hr = 0;
            Guid serviceGuid = guid;
            // The same GUID is used as both service ID and interface ID.
            Guid iid = serviceGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            hr = serviceProvider.QueryService(ref serviceGuid, ref iid, out servicePtr);

            // A failing HRESULT is thrown as an exception; a null pointer with S_OK returns null.
            if (hr != VSConstants.S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePtr);
                // GetObjectForIUnknown keeps its own reference to the object, so the raw pointer
                // from QueryService is released here.
                Marshal.Release(servicePtr);
            }

            return service;
        }

        /// <summary>
        /// Gets full path to the Visual Studio project.
        /// Returns existing folder if project is a Web site type, 
        /// project file path if project is regular local or ASP.NET development server project
        /// </summary>
        /// <param name="project">Active project</param>
        /// <returns>Absolute path to the project file or to the folder with added WebDAV server</returns>
        public static string GetFullPath(Project project)
        {
            /* Initializing with project root folder. */
            string path = project.Properties.Item("FullPath").Value.ToString();
            // A .csproj path means a web application project, so the project file path is
            // returned; any other project is treated as a web site, and its folder path gets
            // exactly one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                // Web Application Project
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                // Web Site
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }
        #endregion
    }


    // These are the values of the buttons. The values sould be used in calls to GetService(typeof(IMenuCommandService)).FindCommand(id)
    internal static class PkgCmdIDList
    {
        /// <summary>
        /// Command trigger ID for menu's item "Add WebDAV Server Implementation"
        /// </summary>
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        /// <summary>
        /// Command trigger ID for menu's item "Add CalDAV/CardDAV Server Implementation"
        /// </summary>
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }


    /// <summary>
    /// ProjectStatus enumeration
    /// </summary>
    public enum ProjectStatus
    {
        /// <summary>
        /// WebDAV has been already added to this web project
        /// </summary>
        WebDavAlreadyAdded,

        /// <summary>
        /// WebDAV can be added to this Asp.Net web project
        /// </summary>
        WebDavCanBeAdded,

        /// <summary>
        /// WebDAV server impl cannot be added because selected project is not a supported C# web project.
        /// </summary>
        WrongProjectType,

        /// <summary>
        /// WebDAV cannot be added because selected project is written in unsupported programming language (Supported languages: C#)
        /// </summary>
        WrongLanguage
    }



    internal static class EnvDTEProjectType
    {
        /// <summary>
        /// Used by GetProjectStatus against the project's aggregate type GUIDs; this web site GUID
        /// is also the Kind string the web site branch matches.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");   
    }
}
