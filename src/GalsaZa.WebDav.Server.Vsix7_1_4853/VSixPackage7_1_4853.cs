/*
 * A Visual Studio package that registers two menu commands, one that adds a WebDAV server
 * implementation to the selected project and one that adds a CalDAV/CardDAV one. On load,
 * Initialize registers both commands with one shared click handler and one shared status handler.
 * When a per-user registry value for the running DTE version exists, it also reorders the items on
 * two command bars and removes extra separators, then deletes that value. The status handler
 * enables a command only when GetProjectStatus judges the project to be a C# web site or web
 * application that does not yet contain the server library. On click, the check runs again, the
 * wizard folder is found through the machine registry, and each matching wizard type is created
 * and its RunVsix method invoked.
 */
using EnvDTE80;
using Microsoft.Win32;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

using VSLangProj;
using System.Collections.Generic;
using System.Reflection;



namespace GalsaZa.WebDav.Server.Vsix7_1_4853
{
    /// <summary>
    /// The package loads automatically in the UI context given by ProvideAutoLoad, and Initialize
    /// then runs. The menu layout comes from the Menus.ctmenu resource.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "7.1.4853", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage7_1_4853 : Package
    {

        #region private members

        /// <summary>
        /// The caption prefix that marks group members. SortCurrentItem writes it and
        /// IsGalsaZaControl reads it, so it must be set before any membership test runs.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// Per-user registry key. Its values are named after DTE version strings and decide whether
        /// Initialize reorders the menus.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\7.1.4853";

        #endregion
        #region public members

        public VSixPackage7_1_4853()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        #endregion

        #region Package Members
        /// <summary>
        /// base.Initialize runs first so that services are available. Both commands are registered
        /// before the sorting block, so a failure while sorting does not remove them.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs =
                    GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuWebDAVCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands share one callback and one status handler. The callback tells them
                // apart by CommandID.ID.
                var menuItemWebDAV = new OleMenuCommand(MenuItemCallback, menuWebDAVCommandID);
                menuItemWebDAV.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuItemWebDAV);

                // Create the command for the CalDAV menu item.
                CommandID menuCalDAVCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItemCalDAV = new OleMenuCommand(MenuItemCallback, menuCalDAVCommandID);
                menuItemCalDAV.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuItemCalDAV);

                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // IsConfiguredDuringFirstRun returns false only when the registry value for
                    // this DTE version exists, so sorting happens only then. The first
                    // SortCurrentItem call deletes that value, but the remaining three calls still
                    // run because the test was already made.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Move commands in the right order
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.1.4853...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.1.4853...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.1.4853...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.1.4853...");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions during sorting, including a null DTE, are shown in a message box
                    // and do not stop package loading.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            // This looks up the named command bar, finds the control whose caption equals
            // commandText, and moves it past following group members that sort before it. It then
            // deletes the version value and clears surplus separators.
            CommandBars objCommandBars = (CommandBars)dte.CommandBars;
            var commandBar = objCommandBars[commandBarName];

            // Items of this group are recognized by the first characters of the caption
            startOfCaption = commandText.Remove(15);

            // With "Add WebDAV Server Implementation 7.1.4853...", the prefix kept above is "Add
            // WebDAV Serv". Only captions that begin that way count as group members. If no
            // caption matches exactly, currentIndex stays 0 and foundControl stays null.
            int currentIndex = 0;
            CommandBarControl foundControl = null;

            // Get current command index
            foreach (CommandBarControl item in commandBar.Controls)
            {
                // The match is exact and case-sensitive, and the first match wins.
                if (item.Caption.Equals(commandText))
                {
                    currentIndex = item.Index;
                    foundControl = item;

                    // Remove extra separator if present
                    if (foundControl.BeginGroup && currentIndex > 1 && IsGalsaZaControl(commandBar.Controls[currentIndex - 1]))
                        foundControl.BeginGroup = false;

                    break;
                }
            }

            // Move item if needed
            int i = currentIndex;
            // Shifts the item down past following group members whose captions sort before it, so
            // each group ends up ordered by caption. The scan stops at the last control.
            while (i < commandBar.Controls.Count && IsGalsaZaControl(commandBar.Controls[i + 1]) && commandText.CompareTo(commandBar.Controls[i + 1].Caption) > 0)
            {
                i++;
            }
            // Move is skipped when the item was not found or needs no shift. For example, an item
            // at index 5 followed by group members at 6 and 7 whose captions sort before it gives
            // i = 7, and Move is called with index 7.
            if (currentIndex != i && foundControl != null)
                foundControl.Move(commandBar, i);

            // This runs on every call, so the version value is deleted at the first call.
            SetMenuWasCustomized(dte.Version);

            // This scans the whole bar, not just the item that was moved.
            RemoveExtraSeparators(commandBar);
        }

        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Starting at 2 skips the first item, which has no previous one; the loop bound is
            // inclusive because indexes are 1-based.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl currentItem = projectMenu.Controls[i];
                if (currentItem.BeginGroup && IsGalsaZaControl(currentItem) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    currentItem.BeginGroup = false;
                }
            }
        }

        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                // A missing key is treated the same as a missing value: the method returns true
                // and Initialize skips sorting.
                if (key == null) return true;
                return key.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            bool deleteVersionKey = false;
            // CreateSubKey opens or creates the key for writing, so the key may be created here
            // and then removed below if it has no values.
            using (var savedkey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (savedkey != null)
                {
                    if (savedkey.GetValue(dteversion) != null)
                        savedkey.DeleteValue(dteversion);
                    // Only values are counted, not subkeys.
                    deleteVersionKey = savedkey.GetValueNames().Length == 0;
                }
            }

            if (deleteVersionKey)
            {
                // For example, this splits regVersionKey into the parent "SOFTWARE\GalsaZa\WebDAV
                // Server Engine .NET" and the subkey "7.1.4853".
                int lastIndexOfChar = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(lastIndexOfChar);
                string subKey = regVersionKey.Substring(lastIndexOfChar + 1);

                using (var savedkey = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (savedkey != null)
                        savedkey.DeleteSubKey(subKey);
                }
            }
        }

        /// <summary>
        /// Checks if this item belongs to the GalsaZa group.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Membership depends on the prefix left by the last SortCurrentItem call, so WebDAV
            // and CalDAV captions form separate groups. While startOfCaption is still null,
            // StartsWith throws ArgumentNullException.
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
                // This repeats the check that enabled the menu item before any wizard code is
                // loaded.
                ProjectStatus status = WebDavCanBeAdded();
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    if (status == ProjectStatus.WebDavAlreadyAdded)
                        MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v7.1.4853");
                    else if (status == ProjectStatus.WrongLanguage)
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.1.4853");
                    else if (status == ProjectStatus.WrongProjectType)
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.1.4853");

                    return;
                }

                string strGalsaZaBaseLocation = null;
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    if (registryKey != null)
                    {
                        // The wizard folder is chosen by the first version string found in the
                        // package's registry root name. For example, a root containing "14.0"
                        // gives InstallPath + "v7.1.4853\VSWizard14". No separator is inserted, so
                        // InstallPath must end with one.
                        if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                            strGalsaZaBaseLocation = (string)registryKey.GetValue("InstallPath") + "v7.1.4853" + @"\VSWizard15";
                        else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                            strGalsaZaBaseLocation = (string)registryKey.GetValue("InstallPath") + "v7.1.4853" + @"\VSWizard14";
                        else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                            strGalsaZaBaseLocation = (string)registryKey.GetValue("InstallPath") + "v7.1.4853" + @"\VSWizard12";
                        else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                            strGalsaZaBaseLocation = (string)registryKey.GetValue("InstallPath") + "v7.1.4853" + @"\VSWizard11";
                        else
                            strGalsaZaBaseLocation = (string)registryKey.GetValue("7.1.4853");
                    }
                }

                // This is null only when the key is missing, or when the fallback value "7.1.4853"
                // is missing. A missing InstallPath in the versioned branches still concatenates
                // to a non-null, relative string.
                if (strGalsaZaBaseLocation == null)
                {
                    MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 7.1.4853" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }
                string strWizardDllLocation = Path.Combine(strGalsaZaBaseLocation, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                // A missing wizard DLL is reported as an uninstalled engine, and the wizard does
                // not run.
                if (!File.Exists(strWizardDllLocation))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v7.1.4853 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.1.4853");
                    return;
                }

                // LoadFrom loads the wizard assembly into the Visual Studio process, and all of
                // its types are scanned by name.
                Assembly objWizardDll = Assembly.LoadFrom(strWizardDllLocation);
                Type[] arTypes = objWizardDll.GetTypes();
                foreach (Type t in arTypes)
                {
                    // Every type named GalsaZa.WebDAV.Server.Wizard*...Connect is instantiated
                    // and run, so more than one match would start the wizard more than once.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo mi = t.GetMethod(methodName);
            object obj = Activator.CreateInstance(t);
            // The type needs a public parameterless constructor and a public method with this
            // name. The method receives the DTE and a command name: ID 0x100 maps to
            // "AddGalsaZaWebDAVServerImpl" and any other ID maps to the CalDAV/CardDAV name.
            mi.Invoke(obj, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Disables or enables Menu Item
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand myCommand = sender as OleMenuCommand;
            if (null != myCommand)
            {
                // This runs each time the menu is about to be shown, so the full project check,
                // including file-system searches for web sites, runs then too.
                myCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Checks whether or not the WebDAV server implementation can be added to project.
        /// </summary>
        /// <returns>Status that tells whether the WebDAV server implementation can be added to project.</returns>
        private ProjectStatus WebDavCanBeAdded()
        {
            // When no project can be found, the result is WrongProjectType, which disables the
            // command.
            DTE2 dte2 = (DTE2)GetService(typeof(DTE));     //Get the instance of the current Visual Studio environment
            Project currentSelectedProject = getActiveProject(dte2);
            if (currentSelectedProject != null)
                return GetProjectStatus(currentSelectedProject, dte2);

            return ProjectStatus.WrongProjectType;
        }

        private EnvDTE.Project getActiveProject(DTE2 dte)
        {
            // Projects are tried in this order: the projects selected in Solution Explorer, then
            // the startup projects, then the first project in the solution. The first entry of
            // each is used.
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                // Startup projects come back as unique names rather than Project objects, so they
                // are resolved through Solution.Item below.
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;

                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    var projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                        return null;
                    // DTE collections are 1-based.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {

            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);
            // The aggregate type GUIDs must include the web site or the web application flavor.
            // Otherwise the result is WrongProjectType whatever the language.
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) && !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            // Web site projects
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // When no code model is available, the language test is skipped.
                if (project.CodeModel != null && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                {
                    return ProjectStatus.WrongLanguage;
                }

                // When FullName is an existing folder, the library is looked for in a bin folder
                // built from the directory part of FullName. Otherwise the solution file is
                // searched.
                if (Directory.Exists(project.FullName))
                {
                    string bin = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(bin, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    foreach (string line in File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath"))
                        {
                            // The text between the first pair of double quotes is used as the
                            // relative path. For example, SlnRelativePath = "Site1\" gives Site1\
                            // and is combined with the solution folder. The whole tree under it is
                            // then searched.
                            string relativePath = line.Split('\"')[1];
                            string path = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                            if (Directory.EnumerateFiles(path, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }

                return ProjectStatus.WebDavCanBeAdded;

            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool hasWebReference = false;
                VSProject vsProj = (VSProject)project.Object;
                foreach (Reference localReference in vsProj.References)
                {
                    // An existing server reference returns at once, before the rest of the
                    // references are examined.
                    if (localReference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }

                    if (localReference.Name == "System.Web" || localReference.Name == "System.Web.Mvc")
                    {
                        hasWebReference = true;
                    }
                }

                // A C# project counts as a web project only if it references System.Web or
                // System.Web.Mvc.
                if (hasWebReference)
                {
                    return ProjectStatus.WebDavCanBeAdded;
                }
                else
                {
                    return ProjectStatus.WrongProjectType;
                }
            }
            else
            {
                return ProjectStatus.WrongProjectType;
            }

        }

        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }
            string projectTypeGuidsString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;
            // The solution service is obtained through the COM service provider of proj.DTE rather
            // than through the package.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            //Get the project to check its project types (GUIDs)
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            //Get the project type (GUIDs) from hirarchy
            if ((result == Microsoft.VisualStudio.VSConstants.S_OK) && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsString);
            }
            // For example,
            // "{349C5851-65DF-11DA-9384-00065B846F21};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"
            // gives two Guids. A malformed entry makes new Guid throw FormatException.
            string[] guidArray = projectTypeGuidsString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> projectTypeGuids = new List<Guid>(guidArray.Length);
            foreach (string guidString in guidArray)
                projectTypeGuids.Add(new Guid(guidString));
            return projectTypeGuids;
        }

        private static object GetService(Object serviceProvider, Type type)
        {
            // The type's GUID is used both as the service ID and as the interface ID.
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(Object serviceProviderObject, Guid guid)
        {
            object objService = null;
            IntPtr serviceIntPtr;

            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            int hr = 0;

            Guid SIDGuid;
            Guid IIDGuid;

            SIDGuid = guid;
            IIDGuid = SIDGuid;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            // serviceProviderObject must implement the OLE IServiceProvider, or the cast above
            // throws InvalidCastException.
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out serviceIntPtr);
            if (hr != 0)
            {
                // ThrowExceptionForHR throws only for failure codes. A nonzero success code
                // therefore falls through and returns null.
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                objService = Marshal.GetObjectForIUnknown(serviceIntPtr);
                // The RCW holds its own reference, so the raw pointer from QueryService is
                // released here.
                Marshal.Release(serviceIntPtr);
            }

            return objService;
        }

        public static string GetFullPath(Project project)
        {
            // This reads the project's FullPath property.
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                // For a .csproj, the project file name is appended to the folder. For example, a
                // FullPath of C:\Web\App\ with App.csproj gives C:\Web\App\App.csproj.
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            {
                // Other projects get exactly one trailing backslash, so C:\Web\Site and
                // C:\Web\Site\\ both become C:\Web\Site\.
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }

        #endregion
    }

    /// <summary>
    /// Project type GUIDs matched against the aggregate type list in GetProjectStatus: WebSite for
    /// web site projects and WebApplication for the web application flavor.
    /// </summary>
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// Only WebDavCanBeAdded enables the menu commands. The other values choose the message shown
    /// on click, and WrongProjectType and WrongLanguage show the same text.
    /// </summary>
    public enum ProjectStatus{WebDavAlreadyAdded, WebDavCanBeAdded, WrongProjectType, WrongLanguage};
}
