using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Task = System.Threading.Tasks.Task;
using IVsThreadedWaitDialog2 = Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2;
using System.Diagnostics;
using EnvDTE80;
using EnvDTE;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using System.Linq;

namespace GalsaZa.WebDav.Server.Vsix7_1_4806
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </summary>
    /// <remarks>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "7.1.4806", IconResourceID = 400)] 
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage7_1_4806 : Package
    {
        /// <summary>
        /// Per-user key; each value name is a Visual Studio DTE version whose menus were already
        /// sorted.
        /// </summary>
        private const string regVersionKey = "SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET\\7.1.4806";
        private static string startOfCaption;

        public VSixPackage7_1_4806()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        #region Package Members
        
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuImplCommandIDWebDav = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuImplItemWebDav = new OleMenuCommand(new EventHandler(MenuItemCallback), menuImplCommandIDWebDav);
                menuImplItemWebDav.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuImplItemWebDav);

                CommandID menuImplCommandIDCalDav = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuImplItemCalDav = new OleMenuCommand(new EventHandler(MenuItemCallback), menuImplCommandIDCalDav);
                menuImplItemCalDav.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuImplItemCalDav);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // Sorting runs only while the registry holds a value for this DTE version;
                    // SetMenuWasCustomized deletes that value, so later loads skip sorting.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Sort menu items. Previous versions menu positions are not saved and they are overridden by new ones.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.1.4806...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.1.4806...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.1.4806...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.1.4806...");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while sorting is shown to the user but does not stop package
                    // initialization; the commands are already registered above.
                    MessageBox.Show(ex.ToString());
                }
            }
        }


        /// <summary>
        /// Sorts control in command bar. Executed during package load. Can be slow if items count is big.
        /// </summary>
        /// <param name="dte"></param>
        /// <param name="commandBarName"></param>
        /// <param name="commandText"></param>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            // get the Command Bars object.
            CommandBars commandbars = (CommandBars)dte.CommandBars;
            // Get the Project Add_In Command Bar
            CommandBar projectMenu = commandbars[commandBarName];

            // Get first symbols of caption. Caption can be changed to x&amp;64...
            startOfCaption = commandText.Remove(15);

            // If the caption is not found, index stays 0 and the control stays null, so the later
            // Move is skipped.
            int index = 0;
            CommandBarControl currentCommandBarControl = null;

            // Search for current item. Resore group to its usual position.
            foreach (CommandBarControl commandBarControl in projectMenu.Controls)
            {
                if (commandBarControl.Caption.Equals(commandText))
                {
                    index = commandBarControl.Index;
                    currentCommandBarControl = commandBarControl;

                    // Controls are indexed from 1, so index - 1 is the preceding control; a group
                    // break between two controls of this package is dropped.
                    if (currentCommandBarControl.BeginGroup && index > 1 && IsGalsaZaControl(projectMenu.Controls[index - 1]))
                        currentCommandBarControl.BeginGroup = false;
                    break;
                }
            }

            // Walks forward past neighbouring controls of this package whose captions sort before
            // commandText, so the entries end up in ordinal caption order.
            int place = index;

            // Search for place for sorting
            while(place < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[place + 1]) && string.Compare(commandText, projectMenu.Controls[place + 1].Caption) > 0)
            {
                place++;
            }

            // Move if needed
            if (index != place)
                currentCommandBarControl?.Move(projectMenu, place);

            // First time we sort, don't want to restore settings in the Vsix Upgrade Tool after a crash.
            SetMenuWasCustomized(dte.Version);
            // Separators are cleaned only after the move, because moving controls can shift a
            // BeginGroup flag onto the neighbouring control.
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// We remove separators if:
        ///     - current menu item has a separator;
        ///     - previous menu item is from this GalsaZa VSIX package.
        /// We can't do it during sorting, because if we sort controls upside down we will
        /// remove separator from next control during Controls.Move().
        /// </summary>
        /// <param name="projectMenu"></param>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Starts at 2: the first control has no previous control.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl currentControl = projectMenu.Controls[i];
                if (currentControl.BeginGroup && IsGalsaZaControl(currentControl) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    currentControl.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// True when the key or this version's value is missing, so a missing key counts as already
        /// configured; Initialize negates this to decide on sorting.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                // if there is no reg settings version key OR version key is absent for the required dteversion
                if (k == null)
                    return true;
                else
                    return k.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Mark version as newer than sorting had been done. Now we can restore menus after Vsix Upgrade Tool crash.
        /// </summary>
        /// <param name="dteversion"></param>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool noVersionsLeft = false;

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (k != null)
                {
                    // overwrite
                    if (k.GetValue(dteversion) != null)
                        k.DeleteValue(dteversion);

                    // After removing this version's value, an empty key means every version is
                    // done and the whole key is removed.
                    noVersionsLeft = k.GetValueNames().Length == 0;
                }
            }

            if (noVersionsLeft)
            {
                // delete entire key because Vsix Upgrade tool skips keys marked as REG_NONE
                int index = regVersionKey.LastIndexOf('\\');
                // Splits the key path at the last backslash, e.g.
                // "SOFTWARE\\GalsaZa\\...\\7.1.4806" gives parent "SOFTWARE\\GalsaZa\\WebDAV
                // Server Engine .NET" and child "7.1.4806".
                string parentKey = regVersionKey.Remove(index);
                string currentKey = regVersionKey.Substring(index + 1);

                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (k != null)
                        k.DeleteSubKey(currentKey);
                }
            }
        }


        /// <summary>
        /// Matches by the first 15 caption characters stored by the latest SortCurrentItem call, so
        /// it depends on that call running first.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }


        #endregion

        /// <summary>
        /// Rechecks the project status on click because the enabled state set before the menu
        /// opened may no longer hold.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus status = WebDavCanBeAdded();

                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case (ProjectStatus.WebDavAlreadyAdded):
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v7.1.4806");
                            break;
                        case (ProjectStatus.WrongLanguage):
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.1.4806");
                            break;
                        case (ProjectStatus.WrongProjectType):
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.1.4806");
                            break;
                        default:
                            break;
                    }
                    return;
                }

                string installPath;
                using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The wizard folder is chosen by the Visual Studio version in the registry
                    // root name; an unknown version reads a value named after the package version
                    // instead.
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                    {
                        // InstallPath must end with a separator because the folder name is
                        // appended by string concatenation.
                        installPath = (string)k.GetValue("InstallPath") + "v7.1.4806\\VSWizard15";
                    }
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                    {
                        installPath = (string)k.GetValue("InstallPath") + "v7.1.4806\\VSWizard14";
                    }
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                    {
                        installPath = (string)k.GetValue("InstallPath") + "v7.1.4806\\VSWizard12";
                    }
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                    {
                        installPath = (string)k.GetValue("InstallPath") + "v7.1.4806\\VSWizard11";
                    }
                    else
                    {
                        installPath = (string)k.GetValue("7.1.4806");
                    }
                }

                // A missing HKLM key makes k null and throws inside the using, so this branch
                // covers only a missing value.
                if (installPath == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 7.1.4806" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string dllPathWizard = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dllPathWizard))
                {
                    // In case of newer wizard was not installed, that might happen for ints versions.
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v7.1.4806 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.1.4806");
                    return;
                }

                Assembly assembly = Assembly.LoadFrom(dllPathWizard);
                Type[] types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    // Every loaded type whose full name fits this prefix and suffix gets RunVsix
                    // invoked, so several matches run the wizard several times.
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo methodInfo = t.GetMethod(methodName);
            object obj = Activator.CreateInstance(t);
            // Any command ID other than the WebDAV one is passed as the CalDAV/CardDAV command
            // name.
            methodInfo.Invoke(obj, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl"});
        }

        /// <summary>
        /// Runs each time the menu is about to show, so the status check must stay fast.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project prj = getActiveProject(dte);
            if (prj != null)
                return GetProjectStatus(prj, dte);
            else
                return ProjectStatus.WrongProjectType;
        }


        /// <summary>
        /// Fallback order: selected projects, then startup projects, then the first project in the
        /// solution; null only when the solution has no projects.
        /// </summary>
        EnvDTE.Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = (dte.Solution).SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    EnvDTE.Projects projects = (dte.Solution).Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    // EnvDTE Projects.Item uses 1-based indexes.
                    return projects.Item(1);
                }
                return (dte.Solution).Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> guids = GetProjectTypeGuids(project);
            // Type GUIDs come from the aggregated project flavours, so a Web Application is
            // recognised even when its Kind is a plain C# project.
            if (!guids.Contains(EnvDTEProjectType.WebSite) && !guids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType; // No WebSite or WebApplication GUID. Wrong project type.
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // Website
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage; // Not in C#
                else
                {
                    // A web site's FullName is its folder, so the bin folder is looked for beside
                    // it.
                    if (Directory.Exists(project.FullName))
                    {
                        string dirPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(dirPath, "GalsaZa.WebDAV.Server.dll")))
                        {
                            // ASP.NET website will have Kind "{E24C65DC-7377-472b-9ABA-BC803B73C61A}" and FullName will contain path to the folder. No ".csproj" in the fullname.                            
                            return ProjectStatus.WebDavAlreadyAdded; // WebDAV Server already added to this Web Site
                        }
                    }
                    else
                    {
                        // Otherwise the site path is read from the solution file, and the first
                        // quoted value on each SlnRelativePath line is taken as a path relative to
                        // the solution.
                        string[] solutionLines = File.ReadAllLines(dte.Solution.FullName);
                        foreach (string line in solutionLines)
                            if (line.Contains("SlnRelativePath"))
                            {
                                string projectPath = line.Split('"')[1];
                                string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), projectPath);
                                // A search through every subfolder, so a large site makes the menu
                                // slow to open.
                                if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded; 
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded; // C# WebSite, no WebDAV Server
                }
            }
            else
            {
                if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||  // WebApplication 
                    project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")    // VB project
                {
                    if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                    // C# WebApplication
                    bool noWebReference = true;
                    // The cast throws when the project object is not a VSLangProj project, and the
                    // exception reaches the caller.
                    VSLangProj.VSProject vsProject = (VSLangProj.VSProject)project.Object;
                    foreach (VSLangProj.Reference reference in vsProject.References)
                    {
                        if (reference.Name == "GalsaZa.WebDAV.Server")
                        {
                            return ProjectStatus.WebDavAlreadyAdded; // WebDAV Server already added to this Web App
                        }
                        if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                        {
                            noWebReference = false;
                        }
                    }
                    // Only projects that reference System.Web or System.Web.Mvc are offered the
                    // server.
                    if (!noWebReference) // C# with System.Web or System.Web.Mvc reference
                        return ProjectStatus.WebDavCanBeAdded; // C# WebApplication, no WebDAV Server
                }
                return ProjectStatus.WrongProjectType; // We don't suggest to add WebDAV to this type of WebApplication
            }
        }


        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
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

            // Cast to an IVsAggregatableProject and get the list of projects guids
            if (result == 0 && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // When the hierarchy is not aggregatable the string stays empty and an empty list is
            // returned.
            string[] guidStrings = projectTypeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guids = new List<Guid>(guidStrings.Length);
            foreach (string guidString in guidStrings)
                guids.Add(new Guid(guidString));
            return guids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// QueryService hands back an AddRef'd pointer; it is released after the runtime wrapper
        /// takes its own reference.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            IServiceProvider serviceProvider = null;
            IntPtr servicePointer;
            int hr = 0;
            Guid SIDGuid, IIDGuid;
            SIDGuid = IIDGuid = guid;

            serviceProvider = (IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out servicePointer);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }

            return service;
        }

        /// <summary>
        /// Retrieves a project file path (the URL for a web project) from an instance of a <see cref="Project"/> class.
        /// </summary>
        /// <param name="project">An instance of a <see cref="Project"/> class representing a web site or web application.</param>
        /// <returns>A path to the project. Examples: <c>http://localhost:PortNumber/VirtualDirectory/</c>,
        /// <c>file://UncServer/UncShare/VirtualDirectory/</c>, and <c>C:\PhysicalPath\</c>.</returns>
        public static string GetFullPath(Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            // A project file keeps its file name on the path; a folder-based site gets exactly one
            // trailing backslash.
            if (project.FullName.EndsWith(".csproj", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // local .NET website: show .csproj path
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            {
                // IIS website (trim backslashes)
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }

    }

    internal static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// Only WebDavCanBeAdded enables the menu commands.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0,
        WebDavCanBeAdded = 1,
        WrongProjectType = 2,
        WrongLanguage = 3
    }

}
