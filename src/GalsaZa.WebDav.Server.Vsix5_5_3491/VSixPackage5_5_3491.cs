using Microsoft.VisualStudio.Shell;
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using VSLangProj;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Linq;

namespace GalsaZa.WebDav.Server.Vsix5_5_3491
{
    #region Package Members
    //! [InstalledProductRegistration]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", // Our Visual Studio Extension
                                    "#112",
                                    "5.5.3491",
                                    IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // Package guid. 
    [Guid(GuidList.guidVSPackage2012PkgString)]
    // The next line tells Visual Studio to automatically load our package whenever it needs to execute one of these commands. 
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    //! [InstalledProductRegistration]
    public sealed class VSixPackage5_5_3491 : Package
    {
        private static string startOfCaption = null;
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.5.3491";
            
        public VSixPackage5_5_3491()
        {
            Debug.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }

        protected override void Initialize()
        {
            Debug.Print("Entering Initialize() of: {0}", this);
            base.Initialize();
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (mcs != null)
            {

                //
                // Add command handler for "Add WebDAV server implementation" menu item.
                //
                CommandID mnuItemAddWebDAVServer = new CommandID(GuidList.guidWizardPackage2010Project,
                                                                (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                var menuCommand1 = new OleMenuCommand(MenuItemCallback, mnuItemAddWebDAVServer);
                menuCommand1.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuCommand1);

                //
                // Add command handler for "Add CalDAV/CardDAV server implementation" menu item.
                //
                CommandID mnuItemAddCalDAVCardDAVServer = new CommandID(GuidList.guidWizardPackage2010Project,
                                                                (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                var menuCommand2 = new OleMenuCommand(MenuItemCallback, mnuItemAddCalDAVCardDAVServer);
                menuCommand2.BeforeQueryStatus += queryStatusMenuCommand_BeforeQueryStatus;
                mcs.AddCommand(menuCommand2);

                try
                {
                    // dte.Version is used as the registry value name, so each VS version keeps its
                    // own flag.
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;

                    // Sorting runs only when HKCU holds a value named after the DTE version under
                    // regVersionKey. A missing key counts as already configured.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Sorting the "Add WebDAV Server Implementation" menu item.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.5.3491...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.5.3491...");

                        // Sorting the "Add CalDAV/CardDAV Server Implementation" menu item.
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.5.3491...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.5.3491...");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while sorting is shown to the user but does not stop
                    // initialization. The two commands are already registered above.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            var commandBars = (CommandBars)dte.CommandBars;
            var bar = commandBars[commandBarName];

            // Keeps only the first 15 characters of the caption, which the same item of every
            // version shares, so every control whose caption starts with that prefix counts as one
            // of this package's items. IsGalsaZaControl reads this static field, so it must be set before any
            // comparison. A caption shorter than 15 characters would throw here.
            startOfCaption = commandText.Remove(15);

            int pos = 0;
            CommandBarControl control = null;

            // Browsing controls to get index and control.
            foreach (CommandBarControl currControl in bar.Controls)
            {
                // Exact match only. A caption that carries an accelerator mark such as "&" will
                // not match, and then control stays null and nothing is moved.
                if (currControl.Caption.Equals(commandText))
                {
                    pos = currControl.Index;
                    control = currControl;
                    // pos is at least 1 here; the first control has no previous control. The
                    // separator is dropped only when the previous control is a sibling item, so
                    // the two items stay in one group.
                    if (control.BeginGroup && pos > 1 &&
                        IsGalsaZaControl(bar.Controls[pos - 1]))
                        control.BeginGroup = false; // Removing the separator.
                    break;
                }
            }

            // Shifting the command to the bottom of the list.
            int newPos = pos;
            // CommandBar controls are 1-based. The loop walks down while the next control is also
            // one of this package's items and sorts before commandText, so the item ends up
            // ordinally placed among its siblings. If the item was not found, pos stays 0, and the
            // loop starts by reading Controls[1]. It stops at the last control.
            while (newPos < bar.Controls.Count && IsGalsaZaControl(bar.Controls[newPos + 1]) &&
                    commandText.CompareTo(bar.Controls[newPos + 1].Caption) > 0)
            {
                newPos++;
            }

            //  Sometimes Caption = "Add WebDAV Server Imple&mentation 5.3.3393..."); 
            // Bug submitted to Microsoft at
            // http://connect.microsoft.com/VisualStudio/feedback/details/727863/vs2012-isitemchecked-cannot-determine-if-the-calling-object-has-been-deactivated
            // But Microsoft developers couln't reproduce it.

            if (pos != newPos)
                control?.Move(bar, newPos);

            // Called after every sort. It removes this VS version's registry value, so
            // IsConfiguredDuringFirstRun returns true on later loads and the sorting is not
            // repeated.
            SetMenuWasCustomized(dte.Version);

            // A move can leave a separator between two adjacent items of this package. It is
            // cleared after the move so the group stays contiguous.
            RemoveExtraSeparators(bar);
        }

        // While sorting the "Add WebDAV server implementation" and
        // "Add CalDAV/CardDAV server implementation" menu items
        // we can acidentally get extra separators.
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            CommandBarControl control;
            // Starts at 2 because Controls is 1-based and Controls[i - 1] must be a control.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) &&
                    IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    // Found extra separator.
                    control.BeginGroup = false;
                }
            }
        }

        // The package is re-registering every time VS restarts.
        static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey verkey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (verkey == null) return true; // First run.
                // A null value means no customization is pending for this VS version.
                return verkey.GetValue(dteversion) == null;
            }
        }

        static void SetMenuWasCustomized(string dteversion)
        {
            bool delverkey = false;
            using (RegistryKey verkey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (verkey != null)
                {
                    // Removing customization flag.
                    if (verkey.GetValue(dteversion) != null)
                        verkey.DeleteValue(dteversion);
                    // If version key is empty - deleting.
                    delverkey = verkey.GetValueNames().Length == 0;
                }
            }
            if (delverkey)
            {
                // Splits the path into parent and leaf, because DeleteSubKey needs the parent
                // opened writable. For example, "SOFTWARE\GalsaZa\WebDAV Server Engine
                // .NET\5.5.3491" gives the parent "...\WebDAV Server Engine .NET" and the leaf
                // "5.5.3491".
                int pos = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(pos);
                string subkey = regVersionKey.Substring(pos + 1);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (key != null) key.DeleteSubKey(subkey);
                }
            }
        }

        static bool IsGalsaZaControl(CommandBarControl control)
        {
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
                switch (WebDavCanBeAdded())
                {
                    case ProjectStatus.WebDavAlreadyAdded:
                        {
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.5.3491");
                            break;
                        }
                    case ProjectStatus.WrongLanguage:
                        {
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.5.3491");
                            break;
                        }
                    case ProjectStatus.WrongProjectType:
                        {
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.5.3491");
                            break;
                        }
                    case ProjectStatus.WebDavCanBeAdded:
                        {
                            // Launch wizard.
                            string wizardFolder, pathToWizardDll;
                            using (RegistryKey hklm_root = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                            {
                                // Use appropriate version of VS.
                                if (ApplicationRegistryRoot.Name.IndexOf("15.0") > -1)
                                    wizardFolder = (string)hklm_root.GetValue("InstallPath") + @"v5.5.3491\VSWizard15";
                                else
                                    if (ApplicationRegistryRoot.Name.IndexOf("14.0") > -1)
                                    wizardFolder = (string)hklm_root.GetValue("InstallPath") + @"v5.5.3491\VSWizard14";
                                else
                                        if (ApplicationRegistryRoot.Name.IndexOf("12.0") > -1)
                                    wizardFolder = (string)hklm_root.GetValue("InstallPath") + @"v5.5.3491\VSWizard12";
                                else
                                            if (ApplicationRegistryRoot.Name.IndexOf("11.0") > -1)
                                    wizardFolder = (string)hklm_root.GetValue("InstallPath") + @"v5.5.3491\VSWizard11";
                                else
                                    wizardFolder = (string)hklm_root.GetValue("5.5.3491");
                            }
                            // This covers only the fallback branch returning null. If hklm_root
                            // itself is null, the lookups above throw, and the outer catch reports
                            // the exception.
                            if (wizardFolder == null)
                            {
                                MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 5.5.3491" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                                break;
                            }
                            pathToWizardDll = Path.Combine(wizardFolder, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                            if (!File.Exists(pathToWizardDll))
                            {
                                MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.5.3491 was uninstalled." +
                                    " Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.",
                                    "GalsaZa WebDAV Server Engine v5.5.3491");
                                break;
                            }
                            // Loads the wizard from the install folder at run time. Every public
                            // type whose name starts with the wizard namespace and ends with
                            // "Connect" is created and its RunVsix is invoked, so more than one
                            // match runs more than once.
                            Assembly wizardAssembly = Assembly.LoadFrom(pathToWizardDll);
                            Type[] types = wizardAssembly.GetTypes();
                            foreach(Type type in types)
                            {
                                if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                                    RunMethod(type, "RunVsix", ((sender as OleMenuCommand).CommandID.ID));
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo method = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            // The wizard receives the DTE and a command name. Any command ID other than the WebDAV
            // one maps to the CalDAV/CardDAV name.
            method.Invoke(instance, new object[] { GetGlobalService(typeof(DTE)) as DTE2,
                                                            commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ?
                                                                "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            // get the menu that fired the event
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                // Runs each time the menu is shown. The same project check that gates execution is
                // evaluated here, so it must stay cheap.
                menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project project = getActiveProject(dte);
            if (project != null)
                return GetProjectStatus(project, dte);
            // Having no project at all is reported as a wrong project type.
            return ProjectStatus.WrongProjectType;
        }

        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            // The fallback order is the selected projects, then the startup projects, then the
            // first project in the solution.
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                // If a user selects a file in a project, then ActiveSolutinProjects contains nothing
                // but StartupProjects still have a startup project.
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    // If the project is not a startup project we get the project in this way.
                    Projects projects = dte.Solution.Projects;
                    // Could be an empty solution.
                    if (projects == null || projects.Count == 0) return null;
                    // Not startup project, get the first one from the list.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return (activeSolutionProjects.GetValue(0) as Project);
        }

        /// <summary>
        /// Returns Project status.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // Returns an empty list when the hierarchy is not aggregatable. Both checks then fail,
            // and the result is WrongProjectType.
            List<Guid> guids = GetProjectTypeGuids(project);
            if (!guids.Contains(EnvDTEProjectType.WebSite) &&
                !guids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") // Website project kind.
            {
                // A null CodeModel skips the language check, so the site is still treated as C#.
                if (project.CodeModel != null &&
                    project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") // CSharp language.
                    return ProjectStatus.WrongLanguage;
                else
                {
                    // We do not have the way to determine web site address here.
                    // This is a workaround:
                    if (Directory.Exists(project.FullName)) // Multiple solutions project.
                    {
                        string dirpathToWebsite = Path.GetDirectoryName(project.FullName);
                        string binPath = Path.Combine(dirpathToWebsite, "bin");
                        // Checking whether GalsaZa.WebDAV.Server.dll was already added.
                        // Searching a file is much faster than searching references.
                        if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                        {
                            // "WebDAV server implementation cannot be added to this project because it was already added.";
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else // One solution project.
                    {
                        // Checking whether GalsaZa.WebDAV.Server.dll was already added.
                        // Searching a file is much faster than searching references.

                        string slnFullPath = dte.Solution.FullName;
                        // Reads the .sln as text and takes the first quoted token of each line
                        // containing "SlnRelativePath" as the site folder, then searches it
                        // recursively. With no such line, the project counts as addable.
                        foreach (string line in File.ReadAllLines(slnFullPath))
                            if (line.Contains("SlnRelativePath"))
                            {
                                string slnRelativePath = line.Split('"')[1];
                                string websiteDir = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelativePath);
                                if (Directory.EnumerateFiles(websiteDir, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else // Looking for ASP.NET MVC project type.    
                if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || // cs
                    project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") // vb
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // In this branch the flag is cleared when a System.Web or System.Web.Mvc reference
                // is found. Only then does the result become WebDavCanBeAdded. A server reference
                // found first returns WebDavAlreadyAdded.
                bool noWebReference = true;
                VSProject vsProject = (VSProject)project.Object;

                // Collecting references.
                foreach (Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        // "WebDAV server implementation cannot be added to this project because it was already added.";
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if (reference.Name == "System.Web" ||
                                reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Returns list of project types.
        /// </summary>
        public static List<System.Guid> GetProjectTypeGuids(Project proj)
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

            // Is this a subtype (m-s propritary?)
            if (result == 0 && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // An empty string, which is also the value when no aggregate GUIDs are read, yields an
            // empty list. A malformed entry makes new Guid throw.
            string[] guidstrings = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            System.Collections.Generic.List<System.Guid> guids = new List<Guid>(guidstrings.Length);
            foreach (string guidstring in guidstrings)
                guids.Add(new Guid(guidstring));
            return guids;
        }

        /// <summary>
        /// Gets service
        /// </summary>
        private static Object GetService(object serviceProvider, System.Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr objPtr;
            int hr = 0;

            Guid serviceGuid = guid;
            // The interface ID is the same as the service GUID, so the service is queried for the
            // interface that shares its GUID.
            Guid iidObject = serviceGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref serviceGuid, ref iidObject, out objPtr);
            if (hr != 0)
            {
                // A failing HRESULT becomes a managed exception and is not returned as null.
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!objPtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(objPtr);
                // GetObjectForIUnknown holds its own reference, so the reference returned by
                // QueryService is released here.
                Marshal.Release(objPtr);
            }

            return service;
        }


        /// <summary>
        /// Returns the full path to the Project or its Top folder if the topfolder 
        /// property is in place. If the Project is an Enterprise style project the full path
        /// to the project file (.csproj) will be returned.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            // A path ending in ".csproj", compared without regard to case, is joined with the
            // project file name. Any other path gets exactly one trailing backslash.
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                //enterprise library style based
                //we know it will end with '.csproj'
                path = System.IO.Path.Combine(path, System.IO.Path.GetFileName(project.FullName));
            }
            else
            {
                //Web style based
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }


    }
    #region Helpers

    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "06ae4c45-9490-4f7e-80ba-58b15dd60045";
        public const string guidVSPackage2012CmdSetString = "4ec511a0-b805-4c95-b538-ea41503bf824";

        /// <summary>
        /// The commands are registered under the command set GUID, not the package GUID.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };

    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0,
        WebDavCanBeAdded = 1,
        WrongProjectType = 2,
        WrongLanguage = 3
    }

    static internal class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    static class PkgCmdIDList
    {
        /// <summary>
        /// These IDs must match the command IDs in Menus.ctmenu. RunMethod also uses the WebDAV ID
        /// to pick the wizard command name.
        /// </summary>
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
    #endregion
}
