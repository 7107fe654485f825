/*
 * Registers two Visual Studio menu commands that add a WebDAV or a CalDAV/CardDAV server
 * implementation to the active project, by loading a wizard assembly found through the registry
 * and invoking it. Before each command is shown, the active project is sorted into a
 * ProjectStatus, and the command is enabled only when that status allows adding. On package load,
 * a per-user registry value keyed by the Visual Studio version acts as a pending flag. While that
 * value exists, the package reorders its menu items among items with the same caption prefix,
 * clears extra group separators, and then deletes the value. Helper types hold the command IDs and
 * the project type and kind GUIDs.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4830
{
    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.CommandBars;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.Win32;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.Reflection;
    using System.Linq;
    using System.Collections.Generic;
    using VSLangProj;

    /// <summary>
    /// ProvideAutoLoad lets the package load in the UI context named by that GUID, so Initialize
    /// can reorder menus before either command is used.
    /// </summary>
    [PackageRegistrationAttribute(UseManagedResourcesOnly = true)]
    [InstalledProductRegistrationAttribute("#110", "#112", "7.1.4830", IconResourceID = 400)]
    [ProvideMenuResourceAttribute("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoadAttribute("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage7_1_4830 : Package
    {
        /// <summary>
        /// SortCurrentItem sets this and IsGalsaZaControl reads it, so IsGalsaZaControl gives
        /// results only after SortCurrentItem has run; while it is still null, StartsWith would
        /// throw.
        /// </summary>
        private static string startOfCaption;
        /// <summary>
        /// This HKCU subkey holds one value per Visual Studio version string. A value that is
        /// present means the menu reorder is still pending for that version, and the subkey is
        /// removed once it has no values left.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\7.1.4830";

        public VSixPackage7_1_4830()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();
            // If the service is not an OleMenuCommandService, no commands are registered and the
            // menu reorder below is skipped too.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Both commands share the command-set GUID and the same pair of handlers;
                // MenuItemCallback and RunMethod tell them apart by CommandID.ID, 0x100 or 0x101.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                var queryStatusMenuCommand = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                queryStatusMenuCommand.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand);

                menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                queryStatusMenuCommand = new OleMenuCommand(new EventHandler(MenuItemCallback), menuCommandID);
                queryStatusMenuCommand.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(queryStatusMenuCommand);

                try
                {
                    // A null DTE or any COM failure during the reorder lands in the catch below
                    // and is shown to the user, and the commands stay registered.
                    var dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // The reorder runs only when this version's registry value exists. The first
                    // SortCurrentItem call deletes that value, but all four calls still run
                    // because the check is made once, here.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.1.4830...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.1.4830...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.1.4830...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.1.4830...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the control whose caption equals commandText on the named bar and moves it right,
        /// past neighbouring controls that share its 15-character prefix and whose captions sort
        /// before it. Example: ours is at index 5 and index 6 reads "Add WebDAV Server
        /// Implementation 6.0...". The comparison is positive, so targetIndex becomes 6 and the
        /// control is moved. If no caption matches, nothing moves, but the registry value is still
        /// cleared and separators are still tidied.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            // Keeps the first 15 characters, "Add WebDAV Serv" or "Add CalDAV/Card", which
            // IsGalsaZaControl matches as a prefix. This static field is overwritten on every
            // call, so only captions from the current command count as ours.
            startOfCaption = commandText.Remove(15);

            // Stays 0 when no caption matches; control indexes start at 1, so 0 never names a
            // control.
            int galsaZaIndex = 0;
            CommandBarControl galsaZaMenu = null;
            foreach (CommandBarControl control in projectMenu.Controls)
            {
                // Exact, case-sensitive caption match; the first match wins.
                if (control.Caption.Equals(commandText))
                {
                    galsaZaIndex = control.Index;
                    galsaZaMenu = control;

                    // Set BeginGroup to false (to remove line) for the first item if 
                    // previous element is also one of ours
                    if (galsaZaMenu.BeginGroup && galsaZaIndex > 1 && IsGalsaZaControl(projectMenu.Controls[galsaZaIndex - 1]))
                        galsaZaMenu.BeginGroup = false;
                    break;
                }
            }

            // Starts at our own index; each step moves past one same-prefix control whose caption
            // sorts before commandText.
            int targetIndex = galsaZaIndex;
            // Reads one past the current index, up to the last control in the menu.
            while (targetIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[targetIndex + 1]) &&
                    commandText.CompareTo(projectMenu.Controls[targetIndex + 1].Caption) > 0)
            {
                targetIndex++;
            }

            // The move is skipped when the item is already in place or was not found.
            if (galsaZaIndex != targetIndex && galsaZaMenu != null)
                galsaZaMenu.Move(projectMenu, targetIndex);

            // Clears the pending flag for this Visual Studio version whether or not a move took
            // place.
            SetMenuWasCustomized(dte.Version);
            // Runs after the move, because moving can place a group-start item right after another
            // item of ours.
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on each control that starts a group while following a control with the
        /// current caption prefix, so no separator splits adjacent items. Only captions matching
        /// startOfCaption count, so WebDAV and CalDAV items are tidied in separate calls.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Starts at 2, since Controls[i - 1] is read and the first control has none before it.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                CommandBarControl control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) &&
                    IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }

        }

        /// <summary>
        /// Returns true when either the subkey or this version's value is missing, which makes
        /// Initialize skip the reorder; it returns false only when the pending value exists.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey rVersion = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (rVersion == null)
                    return true;

                return rVersion.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Removes this version's pending value, creating the subkey first if needed, and deletes
        /// the whole subkey once no values remain in it.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool deleteKey = false;
            using (RegistryKey rVersion = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (rVersion != null)
                {
                    if (rVersion.GetValue(dteversion) != null)
                        rVersion.DeleteValue(dteversion);

                    // Computed while the key is open and used after it is disposed, so the delete
                    // below runs with the subkey handle already closed.
                    deleteKey = rVersion.GetValueNames().Length == 0;
                }
            }

            if (deleteKey)
            {
                // Splits at the last backslash: the parent is SOFTWARE\GalsaZa\WebDAV Server
                // Engine .NET and the subkey name is 7.1.4830. The parent is opened writable
                // because DeleteSubKey needs write access.
                int index = regVersionKey.LastIndexOf('\\');
                string parentKey = regVersionKey.Remove(index);
                string subKey = regVersionKey.Substring(index + 1);

                using (RegistryKey rParentKey = Registry.CurrentUser.OpenSubKey(parentKey, true))
                {
                    if (rParentKey != null)
                        rParentKey.DeleteSubKey(subKey);
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Any caption that begins with the prefix SortCurrentItem stored last counts,
            // including items from other versions of the same command.
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// Handles both commands. It checks the active project again, resolves the wizard folder
        /// for the running Visual Studio version from HKLM, loads the wizard assembly and calls
        /// RunVsix on matching types with the clicked command's ID. Any failure is shown in a
        /// message box and does not reach the shell.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            try
            {
                // Any status other than WebDavCanBeAdded ends the click here; WrongLanguage and
                // WrongProjectType share one message.
                ProjectStatus projectStatus = WebDavCanBeAdded();
                if (projectStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (projectStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v7.1.4830");
                            break;
                        case ProjectStatus.WrongLanguage:
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show(
"WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.1.4830");
                            break;
                    }

                    return;
                }
                string installPath;
                using (RegistryKey rLocal = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
                {
                    // The folder is chosen by which version string appears in the registry root
                    // name, tested from 15.0 down; for example, a root ending in 14.0 gives
                    // InstallPath plus v7.1.4830\VSWizard14. The suffix is appended directly, so
                    // InstallPath must end with a separator. A missing InstallPath still yields a
                    // non-null relative string.
                    if (rLocal == null)
                        installPath = null;
                    else if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        installPath = ((string)rLocal.GetValue("InstallPath")) + @"v7.1.4830\VSWizard15";
                    else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        installPath = ((string)rLocal.GetValue("InstallPath")) + @"v7.1.4830\VSWizard14";
                    else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        installPath = ((string)rLocal.GetValue("InstallPath")) + @"v7.1.4830\VSWizard12";
                    else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        installPath = ((string)rLocal.GetValue("InstallPath")) + @"v7.1.4830\VSWizard11";
                    else
                        installPath = ((string)rLocal.GetValue("7.1.4830"));
                }

                // Null here means the key is missing or, for an unmatched version, the 7.1.4830
                // value is missing.
                if (installPath == null)
                {
                    MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 7.1.4830" +
                        Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
                    return;
                }

                string wizardPath = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                if (!File.Exists(wizardPath))
                {
                    MessageBox.Show(@"Probably GalsaZa WebDAV Server Engine v7.1.4830 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.1.4830");
                    return;
                }
                // GetTypes throws if any type in the assembly cannot be loaded; the catch below
                // reports it.
                Assembly wizard = Assembly.LoadFrom(wizardPath);
                Type[] types = wizard.GetTypes();

                // Every type whose full name starts with the wizard prefix and ends in Connect is
                // invoked, so more than one match runs RunVsix more than once.
                foreach (Type t in types)
                {
                    if (t.FullName.StartsWith(@"GalsaZa.WebDAV.Server.Wizard") &&
                        t.FullName.EndsWith("Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Creates the type through its public parameterless constructor and calls the public
        /// method by name, passing the DTE2 and a command name string. If the method is missing, m
        /// is null and the call throws into the caller's catch.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo m = t.GetMethod(methodName);
            Object o = Activator.CreateInstance(t);
            // commandId is an int and the constant is a uint, so both are widened to long and
            // 0x100 matches. Any other ID maps to the CalDAV/CardDAV name.
            m.Invoke(o, new Object[] { GetGlobalService(typeof(DTE)) as DTE2, 
                commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : 
                "AddGalsaZaCalDAVCardDAVServerImpl"});
        }

        /// <summary>
        /// Runs each time the shell queries the command's state, so the full project check,
        /// including file system scans for web sites, runs on every query.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            var cmd = sender as OleMenuCommand;
            if (null != cmd)
            {
                cmd.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte;
            // Uses the package's own service provider, unlike the static GetService helpers below,
            // which query the DTE object as an OLE service provider.
            dte = (DTE2)this.GetService(typeof(DTE));

            // When no project is found, the command is disabled as WrongProjectType.
            Project prj = getActiveProject(dte);
            if (prj != null)
                return GetProjectStatus(prj, dte);
            else
                return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Fallback order: the first selected project, then the first startup project, then
        /// Projects.Item(1), the first project of the 1-based collection.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array projects = dte.ActiveSolutionProjects as Array;

            if (projects == null || projects.Length == 0)
            {
                projects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (projects == null || projects.Length == 0)
                {
                    Projects solutionProjects = dte.Solution.Projects;
                    if (solutionProjects == null || solutionProjects.Count <= 0)
                    {
                        return null;
                    }
                    else
                    {
                        return solutionProjects.Item(1);
                    }
                }
                return dte.Solution.Item(projects.GetValue(0)); // a startup project is named by its unique name
            }

            return projects.GetValue(0) as Project;
        }

        /// <summary>
        /// A project qualifies only if its aggregate type GUIDs include web site or web
        /// application. Web sites must be C#, or have no code model, and must not already hold the
        /// server DLL. C# projects need a System.Web or System.Web.Mvc reference and no
        /// GalsaZa.WebDAV.Server reference.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // A project without a web site or web application type GUID is rejected before its
            // kind is examined.
            var projectTypeGuids = GetProjectTypeGuids(project);
            if (!(projectTypeGuids.Contains(EnvDTEProjectType.WebSite) || projectTypeGuids.Contains(EnvDTEProjectType.WebApplication)))
                return ProjectStatus.WrongProjectType;
            else if (project.Kind == EnvDTEProjectKind.WebSite)
            {
                // A web site with no code model passes the language check.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;
                else
                {
                    if (Directory.Exists(project.FullName))
                    {
                        // When FullName is an existing directory, the DLL is looked for in a bin
                        // folder under Path.GetDirectoryName(FullName).
                        var binFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                        if (File.Exists(Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                        {
                            return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    else
                    {
                        // Find in the site folders that the solution file lists
                        var slnLines = File.ReadAllLines(dte.Solution.FullName);
                        // Every line containing SlnRelativePath is checked, so the DLL found
                        // anywhere under any listed site folder counts as already added.
                        foreach (var line in slnLines)
                            if (line.Contains("SlnRelativePath"))
                            {
                                // Takes the text between the first pair of double quotes: for
                                // SlnRelativePath = "WebSite1\" the part at index 1 is WebSite1\,
                                // which is then resolved against the solution folder.
                                var relPath = line.Split(new char[] { '"' })[1];
                                var slnDir = Path.GetDirectoryName(dte.Solution.FullName);
                                var siteDir = Path.Combine(slnDir, relPath);
                                if (Directory.EnumerateFiles(siteDir, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                    return ProjectStatus.WebDavAlreadyAdded;
                            }
                    }
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            else if (project.Kind == EnvDTEProjectKind.CsharpProject ||
                project.Kind == EnvDTEProjectKind.VBProject)
            {
                if (project.Kind == EnvDTEProjectKind.VBProject) return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool canBeAdded = false;
                VSProject proj = (VSProject)project.Object;

                // A GalsaZa.WebDAV.Server reference returns at once, even if a System.Web
                // reference came earlier; names are compared exactly.
                foreach (Reference reference in proj.References)
                {
                    if (reference.Name == @"GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    else if (reference.Name == @"System.Web" || reference.Name == @"System.Web.Mvc")
                        canBeAdded = true;
                }

                // A C# project without System.Web or System.Web.Mvc falls through to
                // WrongProjectType, as do all other project kinds.
                if (canBeAdded)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Reads the project's aggregate type GUIDs from its IVsAggregatableProject hierarchy. A
        /// failed lookup or a project that is not aggregatable gives an empty list, and a malformed
        /// entry makes the Guid constructor throw.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            //
            // Return null on an error.
            //
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuidString = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            // Queries the DTE object itself, used as an OLE service provider, for IVsSolution.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));

            // The hierarchy is found by the project's unique name; a failing HRESULT leaves the
            // GUID string empty.
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            //
            // First, see if this is an aggregatable project.
            // 
            if (result == VSConstants.S_OK && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidString);
            }

            //
            // Split the list of GUIDs.
            //
            string[] guidStrArray = projectTypeGuidString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            //
            // Convert the list of strings into a list of guids.
            //
            List<Guid> guidList = new List<Guid>(guidStrArray.Length);
            foreach (string guidStr in guidStrArray)
                guidList.Add(new Guid(guidStr));

            return guidList;
        }

        /// <summary>
        /// Uses the type's GUID as both the service ID and the requested interface ID.
        /// </summary>
        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// A failing HRESULT is rethrown as an exception; success with a zero pointer returns null.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePtr;
            int hr = 0;

            Guid serviceGuid = guid;
            Guid riid = serviceGuid; ;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref serviceGuid, ref riid, out servicePtr);

            if (hr != VSConstants.S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePtr.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePtr);
                // The runtime callable wrapper holds its own reference, so the reference returned
                // by QueryService is released here to keep the COM count balanced.
                Marshal.Release(servicePtr);
            }

            return service;
        }


        /// <summary>
        /// Builds a path from the FullPath property. For a .csproj in any case, the project file
        /// name is appended, so C:\Src\App\ becomes C:\Src\App\App.csproj. Otherwise the folder
        /// gets exactly one trailing backslash, so C:\Sites\Web1 becomes C:\Sites\Web1\.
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
                fullPath = fullPath.TrimEnd('\\') + @"\";
            }

            return fullPath;
        }


    }

    /// <summary>
    /// Type GUIDs compared with the output of GetProjectTypeGuids; WebSite is the same GUID as
    /// EnvDTEProjectKind.WebSite, held here as a Guid.
    /// </summary>
    internal static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// Compared to Project.Kind as plain strings, so equality depends on matching the case that
    /// Kind returns.
    /// </summary>
    internal static class EnvDTEProjectKind
    {
        public const string WebSite = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";
        public const string CsharpProject = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBProject = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
    }

    /// <summary>
    /// IDs used to build each CommandID and read back from OleMenuCommand.CommandID.ID in the click
    /// path.
    /// </summary>
    internal static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }

    /// <summary>
    /// Only WebDavCanBeAdded enables the commands; each of the other three produces a message when
    /// a command is clicked.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
