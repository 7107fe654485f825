/*
 * Registers two menu commands in a Visual Studio package: one adds a WebDAV server implementation
 * to the active project, the other a CalDAV/CardDAV one. Both commands share one status check,
 * which enables them only while the active project is a C# web application or web site that does
 * not yet contain the GalsaZa.WebDAV.Server library. They also share one click handler, which
 * finds the wizard install folder in HKLM, loads the wizard assembly and calls RunVsix on its
 * Connect types. During Initialize, if an HKCU value named after the IDE version exists, the
 * command controls are reordered on two command bars and that value is then removed. The
 * reordering routines share the static startOfCaption, which each SortCurrentItem call sets before
 * any helper reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Reflection;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.CommandBars;
using CommandBar=Microsoft.VisualStudio.CommandBars.CommandBar;
using CommandBarControl=Microsoft.VisualStudio.CommandBars.CommandBarControl;
using EnvDTE80;
using EnvDTE;
using Microsoft.Win32;

namespace GalsaZa.WebDav.Server.Vsix7_0_4491
{
    /// <summary>
    /// ProvideAutoLoad makes the IDE load the package in the given UI context, so Initialize, and
    /// with it the one-time menu reordering, can run before either command is used.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "7.0.4491", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage7_0_4491:Package
    {
        /// <summary>
        /// Holds the first 15 characters of the caption being sorted; IsGalsaZaControl compares
        /// against it, so it is valid only after SortCurrentItem has set it.
        /// </summary>
        static string startOfCaption;
        /// <summary>
        /// HKCU key whose values, named after the DTE version string, ask for the menu reordering;
        /// SetMenuWasCustomized removes the value after use.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\7.0.4491";
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage7_0_4491()
        {
            Debug.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));
            // Must run before GetService, because the menu command service is only available once
            // the base package is initialized.
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file).
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the command service, neither command is registered and no reordering is
            // attempted.
            if (mcs != null)
            {
                // Create the command for the menu item.
                CommandID projectMenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand projectMenuItem = new OleMenuCommand(MenuItemCallback, projectMenuCommandID);
                // The same status handler serves both commands, so they are always enabled or
                // disabled together.
                projectMenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(projectMenuItem);

                // Create the command for the menu item.
                CommandID projectMenuCommand2ID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand projectMenuItem2 = new OleMenuCommand(MenuItemCallback, projectMenuCommand2ID);
                projectMenuItem2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(projectMenuItem2);
                try
                {
                    // If the DTE is not available, dte.Version throws and the catch below shows
                    // the exception.
                    DTE2 dte = Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;
                    // The check is made once, before all four calls; the first SortCurrentItem
                    // call already deletes the registry value, yet the remaining three still run.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // since we are adding menu items to the ProjectNode and WebProjectNode and 
                        // these item are added firstly, our menues will be at the end - we move it above.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.0.4491...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.0.4491...");
                        // since we are adding menu items to the ProjectNode and WebProjectNode and 
                        // these item are added firstly, our menues will be at the end - we move it above.
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.0.4491...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.0.4491...");
                    }

                }
                catch (Exception ex)
                {
                    // Any failure while reordering is shown to the user instead of breaking
                    // package initialization; the commands added above stay registered.
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the control captioned commandText down past adjacent controls of ours whose
        /// captions sort before it, then clears the registry request and removes redundant group
        /// lines. commandText must be at least 15 characters long, or Remove throws.
        /// </summary>
        static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars bars = (CommandBars)dte.CommandBars;

            CommandBar projectMenu = bars[commandBarName];
            // For the WebDAV caption this gives "Add WebDAV Serv" and for the CalDAV caption "Add
            // CalDAV/Card", so while one item is being sorted the other does not count as ours.
            startOfCaption = commandText.Remove(15);
            int newIndex = 0;

            // Exact caption match; if no control matches, newIndex stays 0 and no move happens.
            CommandBarControl controlToMove = (from CommandBarControl c in projectMenu.Controls where c.Caption.Equals(commandText) select c).FirstOrDefault();
            if (controlToMove != null)
            {
                newIndex = controlToMove.Index;
                // Controls is 1-based, so Index 1 has no item above; the group line is dropped
                // only when the item above is also one of ours.
                if (controlToMove.BeginGroup && newIndex > 1 && IsGalsaZaControl(projectMenu.Controls[newIndex - 1]))
                    controlToMove.BeginGroup = false;
            }

            // Worked case: our item at index 5, with items 6 and 7 also ours and sorting before
            // it, gives currentIndex 7 and a Move to 7. With index 0, Controls[1] is still
            // inspected, but the null check below stops the move.
            int currentIndex = newIndex;
            // Walks down past neighbouring items of ours that sort before commandText, so our
            // items end up in ordinal caption order; the walk stops at the last control.
            while (currentIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[currentIndex + 1]) && commandText.CompareTo(projectMenu.Controls[currentIndex + 1].Caption) > 0)
            {
                currentIndex++;
            }
            if (newIndex != currentIndex && controlToMove != null)
                controlToMove.Move(projectMenu, currentIndex);

            // Runs on every call, even when nothing moved, so the request value is deleted on the
            // first of the four calls.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears the group line on each control of ours whose preceding control is also ours,
        /// leaving one separator before a run of our items. Which controls count as ours depends on
        /// startOfCaption at call time.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl cur;
            // Starts at 2, the same lower bound as the check above.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                // Count is re-read on every pass; changing BeginGroup does not alter the number of
                // controls.
                cur = projectMenu.Controls[i];
                if (cur.BeginGroup && IsGalsaZaControl(cur) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    cur.BeginGroup = false;
                }
            }

        }

        /// <summary>
        /// Returns true, meaning the reordering is skipped, when the HKCU key or the value named
        /// dteversion is absent; only the value's presence is checked, not its content.
        /// </summary>
        static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null)
                    return true;

                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Opens the key, creating it if needed, and deletes the value for this IDE version. If the
        /// key is then left with no values, it is deleted through its parent, so other IDE
        /// versions' requests keep the key alive.
        /// </summary>
        static void SetMenuWasCustomized(string dteversion)
        {
            bool toDeleteSubKey = false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null)
                        key.DeleteValue(dteversion);

                    // Counts only values; subkeys are not considered here.
                    toDeleteSubKey = key.GetValueNames().Length == 0;
                }
            }

            if (toDeleteSubKey)
            {
                // Splits regVersionKey at the last backslash: parent "SOFTWARE\GalsaZa\WebDAV
                // Server Engine .NET", child "7.0.4491".
                int lastSlashEntry = regVersionKey.LastIndexOf('\\');
                string parent = regVersionKey.Remove(lastSlashEntry);
                string child = regVersionKey.Substring(lastSlashEntry + 1);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parent, true))
                {
                    if (key != null)
                        key.DeleteSubKey(child);
                }
            }
        }

        /// <summary>
        /// Prefix test against the caption set by the latest SortCurrentItem call.
        /// </summary>
        static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        #endregion
        #region Menu handler
        /// <summary>
        /// Handles a click on either command. It re-runs the project check, chooses the wizard
        /// folder for the running IDE version, verifies that the wizard DLL exists, then hands the
        /// DTE and the command name to the wizard. Every failure ends in a message box.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // The status is computed again at click time instead of relying on the enabled
                // state set when the menu was shown.
                ProjectStatus status = WebDavCanBeAdded();
                if (status != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v7.0.4491");
                            break;
                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.0.4491");
                            break;
                        // Gives the same message as WrongLanguage, so the user cannot tell the two
                        // cases apart.
                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.0.4491");
                            break;
                        default:
                            break;
                    }
                    return;
                }

                String wizardFolder;
                // regKey is null when the HKLM key is missing, and the GetValue calls then throw
                // into the catch below.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The IDE registry root name carries its version. For example, a root
                    // containing "14.0" gives InstallPath followed by "v7.0.4491\VSWizard14", so
                    // InstallPath must end with a backslash. The order of the checks decides the
                    // result when several version strings occur in the name.
                    if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        wizardFolder = (String)regKey.GetValue("InstallPath") + @"v7.0.4491\VSWizard15";

                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        wizardFolder = (String)regKey.GetValue("InstallPath") + @"v7.0.4491\VSWizard14";

                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        wizardFolder = (String)regKey.GetValue("InstallPath") + @"v7.0.4491\VSWizard12";

                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        wizardFolder = (String)regKey.GetValue("InstallPath") + @"v7.0.4491\VSWizard11";

                    else
                        wizardFolder = (String)regKey.GetValue("7.0.4491");
                }

                // A null InstallPath concatenated with the suffix yields the suffix alone, not
                // null, so only the final branch can reach this message.
                if (wizardFolder == null)
                {
                    System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 7.0.4491" + System.Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                // Path.Combine appends "bin\GalsaZa.WebDAV.Server.Wizard.dll" to the chosen
                // folder.
                string wizardPath = System.IO.Path.Combine(wizardFolder, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!System.IO.File.Exists(wizardPath))
                {
                    System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v7.0.4491 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.0.4491");
                    return;
                }
                // LoadFrom loads the assembly from the install location; its own dependencies are
                // then also looked up beside it.
                Assembly assembly = Assembly.LoadFrom(wizardPath);

                // If some types fail to load, GetTypes throws, and the outer catch shows the
                // error.
                Type[] types = assembly.GetTypes();
                foreach (Type t in types)
                {
                    // Every type named GalsaZa.WebDAV.Server.Wizard...Connect gets a new instance
                    // and a RunVsix call, so several matches run the wizard several times.
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Finds the public method by name, creates an instance through the parameterless
        /// constructor and invokes it with the IDE's DTE2 and a command name. ID 0x100 maps to
        /// "AddGalsaZaWebDAVServerImpl"; any other ID maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo methodInfo = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            methodInfo.Invoke(instance, new object[] { Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }



        /// <summary>
        /// Runs each time the IDE queries the command's state. This repeats the whole project
        /// check, including the file and solution scans for web sites.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (null != menuCommand)
            {
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Resolves the project the user is working on; when there is none, it reports
        /// WrongProjectType, which disables both commands.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 _applicationObject = (DTE2)GetService(typeof(DTE));
            EnvDTE.Project project = getActiveProject(_applicationObject);
            if (project != null)
                return GetProjectStatus(project, _applicationObject);
            else
                return ProjectStatus.WrongProjectType;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Picks the first selected project, or else the first startup project, or else the first
        /// project in the solution, and returns null for an empty solution.
        /// </summary>
        private EnvDTE.Project getActiveProject(DTE2 dte)
        {
            // Get the active projects of the IDE. There can be multiple active projects
            // in a multi-project environment, so use the project that the user has chosen.
            Array arrActiveProjects = dte.ActiveSolutionProjects as Array;
            if (arrActiveProjects == null || arrActiveProjects.Length == 0)
            {
                // If there are no active projects chosen by the user, then fall
                // back to the startup projects.
                arrActiveProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (arrActiveProjects == null || arrActiveProjects.Length == 0)
                {
                    // If we can't find any as of yet, just pick the first project in
                    // the solution.
                    EnvDTE.Projects projs = dte.Solution.Projects;
                    // Projects.Item on the DTE collection is 1-based.
                    if (projs == null || projs.Count == 0)
                        return null;
                    return projs.Item(1);
                }
                return dte.Solution.Item(arrActiveProjects.GetValue(0)); // a startup project is named by its unique name
            }
            // as returns null if the selected item is not a Project.
            return arrActiveProjects.GetValue(0) as EnvDTE.Project;
        }

        /// <summary>
        /// First requires the WebSite or WebApplication type GUID among the project's aggregate
        /// types. Then it checks by project Kind: web sites by language and by a search for the
        /// library on disk, C# projects by their references. Anything else falls through to
        /// WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> projectTypes = GetProjectTypeGuids(project);
            if (!projectTypes.Contains(EnvDTEProjectType.WebSite) && !projectTypes.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")//ProjectKind.WebSite
            {
                // If no code model is available, the language check is skipped and the site is
                // treated as acceptable.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") //CodeModelLanguageConstants.vsCMLanguageCSharp  
                    return ProjectStatus.WrongLanguage;

                // When FullName names an existing folder, only the "bin" folder under
                // GetDirectoryName(FullName) is checked for the DLL.
                if (System.IO.Directory.Exists(project.FullName))
                {
                    string binFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), "bin");
                    if (System.IO.File.Exists(System.IO.Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // Otherwise the solution file is read line by line. Each SlnRelativePath value
                    // is the text inside the first pair of quotes, and that folder is searched
                    // recursively for the DLL. Every web site entry in the solution is searched,
                    // not only this project's.
                    foreach (string line in System.IO.File.ReadAllLines(dte.Solution.FullName))
                        if (line.Contains("SlnRelativePath"))
                        {
                            string slnRelativePath = line.Split('"')[1];

                            string siteFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dte.Solution.FullName), slnRelativePath);
                            if (System.IO.Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", System.IO.SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }

                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") //web application
            {
                // Only the C# project kind goes on to the reference check; the other web
                // application kind is reported as WrongLanguage.
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool webReferenceFound = false;
                VSLangProj.VSProject vsproject = (VSLangProj.VSProject)project.Object;
                // A GalsaZa.WebDAV.Server reference returns at once, whatever order the references
                // come in. Otherwise, System.Web or System.Web.Mvc must be present, or the project
                // falls through to WrongProjectType.
                foreach (VSLangProj.Reference r in vsproject.References)
                {
                    if (r.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
                    {
                        webReferenceFound = true;
                    }
                }
                if (webReferenceFound)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Resolves the project's IVsHierarchy by its unique name and, if the hierarchy is
        /// aggregatable, reads its semicolon-separated type GUID string. For example,
        /// "{349C5851-...};{FAE04EC0-...}" gives two Guids. A non-aggregatable project gives an
        /// empty list, and a null project gives null.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuids = "";
            Microsoft.VisualStudio.Shell.Interop.IVsSolution ivsSolution = null;
            Microsoft.VisualStudio.Shell.Interop.IVsHierarchy ivsHierarchy = null;
            Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            ivsSolution = (Microsoft.VisualStudio.Shell.Interop.IVsSolution)GetService(proj.DTE, typeof(Microsoft.VisualStudio.Shell.Interop.IVsSolution));

            result = ivsSolution.GetProjectOfUniqueName(proj.UniqueName, out ivsHierarchy);

            if (result == 0 && ivsHierarchy is Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject)
            {
                aggregatableProject = (Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject)ivsHierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // RemoveEmptyEntries turns an empty string or a trailing ';' into no entries rather
            // than an invalid Guid.
            string[] projectTypes = projectTypeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guidList = new List<Guid>(projectTypes.Length);

            foreach (string typeGuid in projectTypes)
                guidList.Add(new Guid(typeGuid));

            return guidList;
        }
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Queries the OLE service provider, using the same GUID as both the service ID and the
        /// interface ID. A failing HRESULT is rethrown as an exception, and a zero pointer on
        /// success yields null.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer = IntPtr.Zero;
            int hr = 0;
            Guid SIDGuid = guid;
            Guid IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out servicePointer);

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                // Wraps the raw pointer in a runtime callable wrapper, which keeps its own
                // reference. The reference returned by QueryService is then released so it is not
                // leaked.
                service = Marshal.GetObjectForIUnknown(servicePointer);
                Marshal.Release(servicePointer);
            }

            return service;
        }

        /// <summary>
        /// Returns a full path to the project directory with a back slash appended.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns></returns>
        public static string GetFullPath(EnvDTE.Project project)
        {
            // For a .csproj project, the result is the FullPath property joined with the project
            // file name. Otherwise, trailing backslashes are trimmed and exactly one is added, so
            // "C:\Site\\" becomes "C:\Site\".
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                fullPath = System.IO.Path.Combine(fullPath, System.IO.Path.GetFileName(project.FullName));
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
    /// Compared against the aggregate project type GUIDs returned by GetProjectTypeGuids; the
    /// WebSite value also equals the web site project Kind tested in GetProjectStatus.
    /// </summary>
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// Each ID is combined with the command-set GUID to form a CommandID, and RunMethod maps the ID
    /// back to the command name passed to the wizard.
    /// </summary>
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
    /// <summary>
    /// Only WebDavCanBeAdded enables the commands and lets a click reach the wizard; each other
    /// value selects a message or a silent return.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0,
        WebDavCanBeAdded = 1,
        WrongProjectType = 2,
        WrongLanguage = 3
    }
}
