using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms; // required if the package have to show message box to a user

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;

using EnvDTE;
using EnvDTE80;
using VSLangProj;
using System.ComponentModel.Design;

namespace GalsaZa.WebDav.Server.Vsix5_6_3502
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// The minimum requirement for a class to be considered a valid package for Visual Studio is to implement the IVsPackage interface
    /// and register itself with the shell. This package uses the helper classes defined inside the Managed Package Framework (MPF) to do it:
    /// it derives from the Package class that provides the implementation of the IVsPackage interface and uses the registration attributes
    /// defined in the framework to register itself and its components with the shell.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "5.6.3502", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)] // This attribute is needed to let the shell know that this package exposes some menus.
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoadAttribute("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage5_6_3502 : Package
    {
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage5_6_3502()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this.ToString()));
            base.Initialize();

            // Commands are only registered when the menu service is available; without it neither
            // menu entry is wired up.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                CommandID webDavCmd = new CommandID(
                    GuidList.guidWizardPackage2010Project,
                    (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand webDavMenu = new OleMenuCommand(MenuItemCallback, webDavCmd);
                // Both commands share one status handler, so both are enabled or disabled by the
                // same project check.
                webDavMenu.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(webDavMenu);

                CommandID calDavCmd = new CommandID(
                    GuidList.guidWizardPackage2010Project,
                    (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand calDavMenu = new OleMenuCommand(MenuItemCallback, calDavCmd);
                calDavMenu.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(calDavMenu);

                // Any failure while reordering menus is shown to the user instead of aborting
                // package initialization.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;
                    // Sorting runs only when the registry holds a value named after this Visual
                    // Studio version; once sorted, the value is deleted so later loads skip this
                    // block.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.6.3502...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.6.3502...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.6.3502...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.6.3502...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Set by SortCurrentItem and read by IsGalsaZaControl, so it must be assigned before any
        /// control is tested.
        /// </summary>
        static string startOfCaption;

        /// <summary>
        /// Moves the given item down past neighbouring items with the same caption prefix whose
        /// captions sort before it, keeping this package's entries in ordinal order.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];

            //Using these votes have whether some more effective check whether (in future) menu item caption will be the same as here (15 - symbols number to check)
            startOfCaption = commandText.Remove(15);

            int oldIndex = 0;
            CommandBarControl currentItem = null;
            foreach (CommandBarControl control in projectMenu.Controls)
                if (control.Caption.Equals(commandText))
                {
                    oldIndex = control.Index;
                    currentItem = control;

                    // Remove current item start of group flag only if GalsaZa item was first in the list
                    if (currentItem.BeginGroup && oldIndex > 1 && IsGalsaZaControl(projectMenu.Controls[oldIndex - 1]))
                        currentItem.BeginGroup = false;

                    break;
                }

            int newIndex = oldIndex;
            // Stops at the last control; an item missing from the menu leaves oldIndex at 0 and
            // nothing is moved.
            while (newIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newIndex + 1]) && commandText.CompareTo(projectMenu.Controls[newIndex + 1].Caption) > 0)
            {
                newIndex += 1;
            }

            if (oldIndex != newIndex && currentItem != null)
                currentItem.Move(projectMenu, newIndex);

            // Clears the first-run flag for this version even when no item was moved.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;

            // We cannot use for i = 0 to controls count, because items can be removed in process
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                control = projectMenu.Controls[i];
                // The first control has no neighbour above it, so i starts at 2.
                if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.6.3502";

        /// <summary>
        /// Returns true when sorting is already done (key or version value absent), so the caller
        /// negates it to decide whether to sort.
        /// </summary>
        static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey vswebdavkey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (vswebdavkey == null)
                    return true;
                return vswebdavkey.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            // The version key is removed once its last value is gone, leaving no empty key behind.
            bool needToDelete = false;
            // create/update version sub key
            using (RegistryKey vswebdavkey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (vswebdavkey != null)
                {
                    // Delete VS version value
                    if (vswebdavkey.GetValue(dteversion) != null)
                        vswebdavkey.DeleteValue(dteversion);

                    needToDelete = vswebdavkey.GetValueNames().Length == 0;
                }
            }

            // Delete version key as well if it does not have any values
            if (needToDelete)
            {
                // Splits the key path at the last backslash: the parent key and the leaf name
                // "5.6.3502".
                int lastSlash = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(lastSlash);
                string keyName = regVersionKey.Substring(lastSlash + 1);

                using (RegistryKey vswebdavkey = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (vswebdavkey != null)
                        vswebdavkey.DeleteSubKey(keyName);
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Identifies this package's items by the first 15 characters of the caption last
            // passed to SortCurrentItem.
            return control.Caption.StartsWith(startOfCaption);
        }

        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                ProjectStatus codeStatus = WebDavCanBeAdded();
                // Unknown statuses return silently without a message.
                if (codeStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    string msg;
                    switch (codeStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            msg = "WebDAV server implementation cannot be added to this project because it was already added.";
                            break;
                        case ProjectStatus.WrongLanguage:
                        case ProjectStatus.WrongProjectType:
                            msg = "WebDAV server implementation can be added to C# Web applications and Web sites only.";
                            break;
                        default:
                            return;
                    }
                    MessageBox.Show(msg, "GalsaZa WebDAV Server Engine v5.6.3502");
                    return;
                }
                string installDirectory;
                using (RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // Picks the wizard folder from the Visual Studio version in the registry root
                    // name; other versions fall back to a value named after the package version.
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        installDirectory = (string)hklm.GetValue("InstallPath") + @"v5.6.3502\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        installDirectory = (string)hklm.GetValue("InstallPath") + @"v5.6.3502\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        installDirectory = (string)hklm.GetValue("InstallPath") + @"v5.6.3502\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        installDirectory = (string)hklm.GetValue("InstallPath") + @"v5.6.3502\VSWizard11";
                    else
                        installDirectory = (string)hklm.GetValue("5.6.3502");
                }
                // Only the fallback value can be absent here; the other branches always append a
                // folder, so they never yield null.
                if (installDirectory == null)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 5.6.3502" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string wizardPath = Path.Combine(installDirectory, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.6.3502 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.6.3502");
                    return;
                }

                Assembly wizardAssembly = Assembly.LoadFrom(wizardPath);
                Type[] types = wizardAssembly.GetTypes();
                // Every type whose full name starts with the wizard namespace and ends with
                // "Connect" is run, so several matches run the wizard several times.
                foreach (Type t in types)
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo mi = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);

            // The command id becomes a command name string; any id other than the WebDAV one maps
            // to the CalDAV/CardDAV command.
            string action = commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl";

            mi.Invoke(o, new object[] { GetGlobalService(typeof(EnvDTE.DTE)) as DTE2, action });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                // Evaluated each time the menu is shown, so the project check runs on every menu
                // display.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte2 = (DTE2)GetService(typeof(EnvDTE.DTE));
            Project project = getActiveProject(dte2);

            if (project != null)
                return GetProjectStatus(project, dte2);
            else
                return ProjectStatus.WrongProjectType;
        }

        private Project getActiveProject(DTE2 dte)
        {
            // Falls back to startup projects, then to the first project in the solution;
            // Projects.Item is 1-based.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                // In large solutions dte.ActiveSolutionProjects can be null or 0 since VS2008
                // We don't know exactly why it happens, but following workaround fixes this problem
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    // Return first element.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);
            // The type GUID list must contain the web site or web application GUID; anything else
            // is rejected first.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) &&
                !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null code model is not treated as the wrong language.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;

                // Directory.Exists on FullName separates folder-based web sites from file-based
                // projects.
                if (Directory.Exists(project.FullName)) // Web application or old-style web site
                {
                    string binDir = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binDir, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else // New-style web site
                {
                    // Scans the solution file for SlnRelativePath lines and searches each
                    // referenced folder recursively for the server assembly.
                    string[] solutionLines = File.ReadAllLines(dte.Solution.FullName);
                    foreach (string line in solutionLines)
                    {
                        if (line.Contains("SlnRelativePath"))
                        {
                            // Takes the text between the first pair of double quotes on the line.
                            string relative = line.Split('"')[1];
                            string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relative);
                            if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||
                        project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") // Web application or new-style web site
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;
                VSProject vsProject = (VSProject)project.Object;
                foreach (Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    // The result is WebDavCanBeAdded only when a System.Web or System.Web.Mvc
                    // reference exists; without one the project counts as the wrong type.
                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        public static List<System.Guid> GetProjectTypeGuids(Project proj)
        {
            // The null result reaches GetProjectStatus, whose Contains call would then throw.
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
            // On failure, or for a hierarchy that is not aggregatable, the GUID string stays empty
            // and an empty list is returned.
            if ((result == 0))
            {
                if ((hierarchy is IVsAggregatableProject))
                {
                    aggregatableProject = (IVsAggregatableProject)hierarchy;
                    result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
                }
            }
            string[] guids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> outputGuids = new List<Guid>(guids.Length);
            foreach (string strGuid in guids)
                outputGuids.Add(new Guid(strGuid));
            return outputGuids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, (type.GUID));
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr objPtr = default(IntPtr);
            int hr = 0;
            // The same GUID is used as both service id and interface id.
            Guid iid = guid;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref guid, ref iid, out objPtr);
            if ((hr != 0))
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!objPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(objPtr);
                // The object wrapper holds its own reference, so the raw pointer from QueryService
                // is released here.
                Marshal.Release(objPtr);
            }
            return service;
        }

        public static string GetFullPath(Project project)
        {
            var path = project.Properties.Item("FullPath").Value.ToString();
            // Project files get the file name appended; folder-based sites get exactly one
            // trailing backslash, so "C:\Site" and "C:\Site\\" both become "C:\Site\".
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }
    }

    internal static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
