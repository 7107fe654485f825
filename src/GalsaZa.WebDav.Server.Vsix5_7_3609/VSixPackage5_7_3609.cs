/*
 * A Visual Studio package that loads once a solution exists and adds two menu commands for adding
 * a WebDAV or a CalDAV/CardDAV server implementation to the active project. Both commands share
 * one status handler, which enables them only when GetProjectStatus returns WebDavCanBeAdded. When
 * an HKCU registry value named after the running DTE version is present, Initialize reorders the
 * commands' menu entries by caption and removes separators between them, then clears that value so
 * later loads skip the step. A click checks the project again, finds the wizard folder under the
 * HKLM install path, loads the wizard assembly and invokes its RunVsix method with the DTE and a
 * command name. SortCurrentItem sets the static caption prefix that IsGalsaZaControl reads, so it
 * must run before any prefix test.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE;
using EnvDTE80;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix5_7_3609
{
    // This attribute registers the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "5.7.3609", IconResourceID = 400)]

    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]

    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This is the GUID used by the package.

    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}"/*UICONTEXT_SolutionExists*/)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    public sealed class VSixPackage5_7_3609 : Package
    {
        /// <summary>
        /// The first 15 characters of the caption passed to the latest SortCurrentItem call, such
        /// as "Add WebDAV Serv" or "Add CalDAV/Card"; IsGalsaZaControl matches against whichever
        /// was set last.
        /// </summary>
        static string startOfCaption;
        /// <summary>
        /// Under HKCU, values named by DTE version mark a pending menu sort; SetMenuWasCustomized
        /// deletes the value and, once the key holds no values, deletes the key.
        /// </summary>
        const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.7.3609";
        public VSixPackage5_7_3609()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // With no menu command service, neither command is added and the menu sorting is
            // skipped.
            if (null != mcs)
            {
                // Create the command for the menu item AddGalsaZaWebDAVServerImpl
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menu = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                // Status is computed each time the shell queries the command, so enablement
                // follows the project that is currently selected.
                menu.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menu);

                // Create the command for the menu item AddGalsaZaCalDAVCardDAVServerImpl
                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menu2 = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID2);
                menu2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menu2);

                // Errors from menu sorting are shown in a message box; both commands were already
                // added before this point, so they stay registered.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;

                    // Sorting runs only when a registry value for this DTE version exists;
                    // IsConfiguredDuringFirstRun returns true when the key or the value is absent.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // The version check runs once, so all four calls run even though the first
                        // one already clears the registry value through SetMenuWasCustomized.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.7.3609...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.7.3609...");

                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.7.3609...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.7.3609...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the control whose caption equals commandText, then walks down past adjacent
        /// entries with the same prefix that sort before it, and moves the control to that position
        /// so the entries end up in caption order.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars bars = (CommandBars)dte.CommandBars;
            Microsoft.VisualStudio.CommandBars.CommandBar commandBar = bars[commandBarName];

            // Remove(15) keeps the first 15 characters, so commandText must be at least that long;
            // both captions passed in Initialize are.
            startOfCaption = commandText.Remove(15);

            int indexStart = 0;
            CommandBarControl galsaZaMenu = null;
            foreach (CommandBarControl control in commandBar.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    // CommandBarControl.Index is 1-based, so Controls[indexStart - 1] is the entry
                    // just above this one, if it is not the first.
                    indexStart = control.Index;
                    galsaZaMenu = control;

                    // Clears the separator on the found entry when the entry above it shares the
                    // prefix, so two related entries are not split by a group line.
                    if (galsaZaMenu.BeginGroup && indexStart > 1 && IsGalsaZaControl(commandBar.Controls[indexStart - 1]))
                    {
                        galsaZaMenu.BeginGroup = false;
                    }

                    break;
                }
            }

            // If the caption was not found, indexStart stays 0 and the move below is skipped
            // because galsaZaMenu is null.
            int indexEnd = indexStart;
            // The check indexEnd < Count keeps indexEnd + 1 within the 1-based range; for example,
            // if the entry at index 6 shares the prefix and compares below commandText, indexEnd
            // becomes 6 and the next entry is tested.
            while (indexEnd < commandBar.Controls.Count && IsGalsaZaControl(commandBar.Controls[indexEnd + 1]) && commandText.CompareTo(commandBar.Controls[indexEnd + 1].Caption) > 0)
            {
                indexEnd++;
            }
            if (indexStart != indexEnd)
            {
                if (galsaZaMenu != null)
                {
                    // indexEnd is passed as the target position on the same command bar.
                    galsaZaMenu.Move(commandBar, indexEnd);
                }
            }
            // Runs whether or not anything moved, so the registry marker is cleared after every
            // call.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(commandBar);
        }

        /// <summary>
        /// Clears BeginGroup on each prefix-matching control that sits directly below another
        /// matching control, so a run of matching entries keeps at most the separator on its first
        /// entry.
        /// </summary>
        private static void RemoveExtraSeparators(Microsoft.VisualStudio.CommandBars.CommandBar projectMenu)
        {
            // Controls is 1-based; the first entry has none above it, so the loop runs from 2
            // through Count.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                var control = projectMenu.Controls[i];

                if (control.BeginGroup && IsGalsaZaControl(control))
                {
                    if (IsGalsaZaControl(projectMenu.Controls[i - 1]))
                    {
                        control.BeginGroup = false;
                    }
                }
            }
        }

        static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            // Opened read-only; a missing key means no sort is pending, which is reported as true.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (regKey == null)
                    return true;
                return regKey.GetValue(dteversion) == null;
            }
        }

        static void SetMenuWasCustomized(string dteversion)
        {
            bool removeVersionKey = false;
            // CreateSubKey opens the key, or creates it if missing, with write access so that the
            // value can be deleted.
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (regKey != null)
                {
                    if (regKey.GetValue(dteversion) != null)
                        regKey.DeleteValue(dteversion);
                    // Only values are counted here, so subkeys under the version key do not stop
                    // the key from being removed.
                    removeVersionKey = (regKey.GetValueNames().Length == 0);
                }
            }
            if (removeVersionKey)
            {
                // Splits the key path at its last backslash, giving parent
                // "SOFTWARE\GalsaZa\WebDAV Server Engine .NET" and child "5.7.3609".
                int indexOfLevel = regVersionKey.LastIndexOf('\\');
                string parentKeyPath = regVersionKey.Remove(indexOfLevel);
                string subKeyName = regVersionKey.Substring(indexOfLevel + 1);
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(parentKeyPath, true))
                {
                    if (regKey != null)
                        regKey.DeleteSubKey(subKeyName);
                }
            }
        }
        
        static bool IsGalsaZaControl(CommandBarControl control)
        {
            // A culture-sensitive, case-sensitive prefix test against the prefix stored by the
            // latest SortCurrentItem call.
            return control.Caption.StartsWith(startOfCaption);
        }

        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // Status is checked again at click time; any result other than WebDavCanBeAdded
                // shows a message and stops.
                ProjectStatus result = WebDavCanBeAdded();
                switch (result)
                {
                    case ProjectStatus.WebDavAlreadyAdded:
                        MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.7.3609");
                        return;
                    case ProjectStatus.WrongLanguage:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3609");
                        return;
                    case ProjectStatus.WrongProjectType:
                        MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3609");
                        return;
                    default:
                        break;
                }

                string vswizardPath;
                // If this HKLM key is absent, hklm is null and the GetValue call below throws,
                // which ends in the catch block's message box.
                using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The version number in the shell's registry root selects the wizard folder;
                    // for example, a root name containing "14.0" gives InstallPath +
                    // "v5.7.3609\VSWizard14", so InstallPath must end with a backslash.
                    if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        vswizardPath = (string)hklm.GetValue("InstallPath") + @"v5.7.3609\VSWizard15";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        vswizardPath = (string)hklm.GetValue("InstallPath") + @"v5.7.3609\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        vswizardPath = (string)hklm.GetValue("InstallPath") + @"v5.7.3609\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        vswizardPath = (string)hklm.GetValue("InstallPath") + @"v5.7.3609\VSWizard11";
                    else
                        vswizardPath = (string)hklm.GetValue("5.7.3609");
                }
                // Null when the chosen registry value does not exist.
                if (vswizardPath == null)
                {
                    MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 5.7.3609" +
                                Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string wizardAssemblyPath = Path.Combine(vswizardPath, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardAssemblyPath))
                {
                    MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.7.3609 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.7.3609");
                    return;
                }

                // Every type whose full name starts with the wizard namespace and ends with
                // "Connect" gets RunVsix invoked, so several matching types would each run.
                Assembly assembly = Assembly.LoadFrom(wizardAssemblyPath);
                Type[] types = assembly.GetTypes();
                foreach (Type t in types)
                {
                    if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Looks up a public method by name, creates the type through its parameterless constructor
        /// and invokes the method with the DTE and a command name; any ID other than the WebDAV
        /// command maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo methodInfo = t.GetMethod(methodName);
            object classInstance = Activator.CreateInstance(t);
            //we suppose that DTE != null
            methodInfo.Invoke(classInstance, new object[] { GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand command = sender as OleMenuCommand;
            if (null != command)
            {
                // Only Enabled changes here; the command stays visible whatever the status.
                command.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        /// <summary>
        /// Without any project to inspect, the result is WrongProjectType, which disables both
        /// commands.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            EnvDTE.Project proj = getActiveProject(dte);

            if (proj != null)
                return GetProjectStatus(proj, dte);
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Chooses, in order, the first project selected in Solution Explorer, then the first
        /// startup project, then the first project in the solution, and returns null if none exist.
        /// </summary>
        private EnvDTE.Project getActiveProject(DTE2 dte)
        {
            System.Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;

                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    EnvDTE.Projects projects = dte.Solution.Projects;

                    if (projects == null || projects.Count == 0)
                        return null;
                    else
                        return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        /// <summary>
        /// Requires a web site or web application type GUID, then branches on project.Kind; kinds
        /// not handled below fall through to WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> guidTypes = GetProjectTypeGuids(project);
            if (!guidTypes.Contains(EnvDTEProjectType.WebSite) && !guidTypes.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null CodeModel is not treated as a language mismatch and continues to the
                // installed-assembly check.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;
                else
                {
                    if (Directory.Exists(project.FullName))
                    {
                        // Looks for the server assembly in a bin folder under
                        // Path.GetDirectoryName of the project's FullName.
                        string binPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {
                        // Reads the solution file as text; for each line containing
                        // "SlnRelativePath", the text between the first pair of double quotes is
                        // joined to the solution folder and searched recursively for the server
                        // assembly.
                        string[] lines = File.ReadAllLines(dte.Solution.FullName);
                        foreach (string line in lines)
                            if (line.Contains("SlnRelativePath"))
                            {
                                // For example, a line ending in = "Site1\" splits on quotes to
                                // give "Site1\" at index 1.
                                string relativePath = line.Split('"')[1];
                                string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                                // Every web-site entry in the solution file is searched, not only
                                // the entry for this project.
                                if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool canBeAdded = false;
                // A reference named GalsaZa.WebDAV.Server returns WebDavAlreadyAdded at once,
                // wherever it appears in the list; otherwise at least one System.Web or
                // System.Web.Mvc reference is needed.
                VSProject vsProject = (VSProject)project.Object;
                foreach (Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }

                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        canBeAdded = true;
                    }
                }
                // With neither web reference, control falls through to WrongProjectType.
                if (canBeAdded)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// Gets the project type guids stored for a project.
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuids = "";

            // Use IVsAggregatableProject to get the list of project type GUIDs, if
            // the project implements it.
            // DTE projects don't expose ProjectTypeGuids directly, so we have to get the project's
            // IVsHierarchy and cast it to IVsAggregatableProject.

            Microsoft.VisualStudio.Shell.Interop.IVsSolution solution = null;
            Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchy = null;
            Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            // Asks the DTE, used as an OLE service provider, for IVsSolution so that the project
            // can be resolved to its hierarchy.
            solution = (Microsoft.VisualStudio.Shell.Interop.IVsSolution)GetService(proj.DTE, typeof(Microsoft.VisualStudio.Shell.Interop.IVsSolution));

            // A result of 0 (S_OK) together with an aggregatable hierarchy is needed before the
            // type GUIDs can be read.
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // If the cast succeeds, get the list of project type GUIDs.

            if (result == 0 && hierarchy is Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject)
            {
                aggregatableProject = (Microsoft.VisualStudio.Shell.Interop.IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // If the hierarchy is not aggregatable, the string stays empty and an empty list is
            // returned, which GetProjectStatus treats as WrongProjectType; "{A};{B}" would give
            // two GUIDs.
            string[] typesArray = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            List<Guid> guids = new List<Guid>(typesArray.Length);
            foreach (string typeString in typesArray)
                guids.Add(new Guid(typeString));

            return guids;
        }

        /// <summary>
        /// Uses the GUID of the interface type as both the service ID and the interface ID.
        /// </summary>
        private static object GetService(object serviceProvider, System.Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, System.Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr ppvObject = IntPtr.Zero;
            int hr = 0;
            Guid SIDGuid;
            Guid IIDGuid;
            SIDGuid = guid;
            IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            // A failing HRESULT is thrown as the matching exception; on success a non-zero pointer
            // is wrapped in a runtime callable wrapper.
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out ppvObject);

            if (hr != 0)
            {
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
            }

            else if (!ppvObject.Equals(IntPtr.Zero))
            {
                service = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(ppvObject);
                // The wrapper keeps its own COM reference, so the reference returned by
                // QueryService is released here.
                System.Runtime.InteropServices.Marshal.Release(ppvObject);
            }

            return service;
        }

        /// <summary>
        /// For a .csproj project, joins the FullPath property with the project file name; for any
        /// other project, returns FullPath with exactly one trailing backslash.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                // Trims all trailing backslashes and adds one back, so "C:\Site\\" becomes
                // "C:\Site\".
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }

    }

    /// <summary>
    /// Result of GetProjectStatus; only WebDavCanBeAdded enables the commands, and every other
    /// value makes MenuItemCallback show a message.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }

    /// <summary>
    /// Type GUIDs compared against the project's aggregate type list; the WebSite value is also the
    /// Kind that GetProjectStatus checks for web sites.
    /// </summary>
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
