using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using EnvDTE80;
using EnvDTE;
using VSLangProj;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace GalsaZa.WebDav.Server.Vsix7_0_4450
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </para>
    /// </remarks>
    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the informations needed to show the this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "7.0.4450", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class VSixPackage7_0_4450 : Package
    {
        static string startOfCaption;
        private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\7.0.4450";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VSixPackage7_0_4450()
        {
            Debug.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));
            
            base.Initialize();

            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.

                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                
                // Install event handler on "before query status" event.
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                
                mcs.AddCommand(menuItem);


                // Create the command for the menu item.

                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);

                // Install event handler on "before query status" event.
                OleMenuCommand menuItem2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);
                menuItem2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);

                mcs.AddCommand(menuItem2);

                try
                {
                    var dte = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2;

                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.0.4450...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.0.4450...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.0.4450...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.0.4450...");
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the item with the given caption so the product's items stay in caption order, then
        /// records in the registry that sorting was done for this Visual Studio version.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            var comBars = (Microsoft.VisualStudio.CommandBars.CommandBars)dte.CommandBars;

            Microsoft.VisualStudio.CommandBars.CommandBar projectMenu = comBars[commandBarName];
            Int32 ourItemPosition = 0;
            Microsoft.VisualStudio.CommandBars.CommandBarControl ourItem = null;

            // Keeps the first 15 characters, "Add WebDAV Serv" here, as the prefix that marks the
            // product's own menu items.
            startOfCaption = commandText.Remove(15);

            //find our item 
            foreach (Microsoft.VisualStudio.CommandBars.CommandBarControl item in projectMenu.Controls)
            {
                if (item.Caption == commandText)
                {
                    ourItemPosition = item.Index;
                    ourItem = item;
                    // A product item that follows another product item loses its group separator
                    // so the items stay in one group.
                    if (ourItem.BeginGroup && ourItemPosition > 1 && IsGalsaZaControl(projectMenu.Controls[ourItemPosition - 1]))
                        ourItem.BeginGroup = false;
                    break;
                }
            }
            //new our item position
            int newOurItemPosition = ourItemPosition;

            // start from ourItemPosition + 1 in case that this menu was already sorted (= it is).
            for (int i = newOurItemPosition + 1;
                i <= projectMenu.Controls.Count && 
                    IsGalsaZaControl(projectMenu.Controls[i]) &&
                    commandText.CompareTo(projectMenu.Controls[i].Caption) > 0
            ; i++)
            {
                // Walks forward past product items whose captions sort before ours, so
                // newOurItemPosition ends on the last of them.
                newOurItemPosition = i;
            }

            //move our item to new position
            if (ourItemPosition != newOurItemPosition)
                ourItem?.Move(projectMenu, newOurItemPosition);

            // Runs even when no move was needed, so the registry value for this version is removed
            // after any pass.
            SetMenuWasCustomized(dte.Version);

            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on a product item whose predecessor is also a product item, leaving
        /// one separator before the group.
        /// </summary>
        private static void RemoveExtraSeparators(Microsoft.VisualStudio.CommandBars.CommandBar projectMenu)
        {
            // Remove all extra separator/BeginGroup for BeginGroup or if the next is not our Control
            Microsoft.VisualStudio.CommandBars.CommandBarControl item;
            // Controls are 1-based, and the first control has no predecessor.
            for (int i = 2; i <= projectMenu.Controls.Count; i++)
            {
                item = projectMenu.Controls[i];

                if (item.BeginGroup &&
                    IsGalsaZaControl(item) &&
                    IsGalsaZaControl(projectMenu.Controls[i-1])
                    )
                {
                    item.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the version key is absent or holds no value named after this Visual
        /// Studio version; sorting runs only when this returns false.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null)
                    return true;

                // The value's presence is the flag; its content is never read.
                return key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes this version's value and, once no values remain, deletes the whole version key
        /// as well.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            // Remove configuration key if empty
            bool emptyKey = false;

            using (var key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null)
                        key.DeleteValue(dteversion);

                    emptyKey = key.GetValueNames().Length == 0;
                }
            }

            if (emptyKey)
            {
                // Splits the key path at its last backslash: the parent path is opened and the
                // final segment "7.0.4450" is deleted as a subkey.
                int pos = regVersionKey.LastIndexOf('\\');

                string rootKey = regVersionKey.Remove(pos);
                string configVersion = regVersionKey.Substring(pos + 1);

                using (var key = Registry.CurrentUser.OpenSubKey(rootKey, true))
                {
                    if (key != null)
                        key.DeleteSubKey(configVersion);
                }
            }
        }

        /// <summary>
        /// Relies on startOfCaption having been set by SortCurrentItem.
        /// </summary>
        private static bool IsGalsaZaControl(Microsoft.VisualStudio.CommandBars.CommandBarControl control)
        {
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
                // The project is checked again on click, not only in the status query, and each
                // refusal reason gets its own message.
                switch (WebDavCanBeAdded())
                {
                    case ProjectStatus.WebDavCanBeAdded:
                        {
                            string installDir;
                            using (var localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET" /* Make sure that we have GalsaZa shared key already created. And registry for 64bit are reflected to 32bit */))
                            {
                                // The registry root name picks which version folder of the wizard
                                // is loaded; an unmatched version falls back to a value named
                                // after the product version.
                                if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                                {
                                    installDir = (string)localMachineKey.GetValue("InstallPath") + "v7.0.4450\\VSWizard15";
                                }
                                else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                                {
                                    installDir = (string)localMachineKey.GetValue("InstallPath") + "v7.0.4450\\VSWizard14";
                                }
                                else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                                {
                                    installDir = (string)localMachineKey.GetValue("InstallPath") + "v7.0.4450\\VSWizard12";
                                }
                                else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                                {
                                    installDir = (string)localMachineKey.GetValue("InstallPath") + "v7.0.4450\\VSWizard11";
                                }
                                else
                                {
                                    installDir = (string)localMachineKey.GetValue("7.0.4450");
                                }
                            }

                            // A missing install path value gives null; a prefix concatenated with
                            // null is never null, so this check catches only the fallback branch.
                            if (installDir == null)
                            {
                                MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: " + @"7.0.4450" + Environment.NewLine + @"Please reinstall.", "GalsaZa WebDAV Wizard");
                                return;
                            }

                            string wizFileName = Path.Combine(installDir, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");

                            if (!File.Exists(wizFileName))
                            {
                                MessageBox.Show("Probably GalsaZa WebDAV Server Engine v7.0.4450 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v7.0.4450");
                                return;
                            }

                            // Every type whose full name has the wizard namespace prefix and ends
                            // in "Connect" gets a fresh instance and a RunVsix call.
                            Assembly assembly = Assembly.LoadFrom(wizFileName);
                            var assemblyTypes = assembly.GetTypes();

                        
                            foreach (var type in assemblyTypes)
                            {
                                if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith(@"Connect"))
                                    RunMethod(type, "RunVsix", ((sender as OleMenuCommand).CommandID.ID));
                            }

                            break;
                        }

                    case ProjectStatus.WebDavAlreadyAdded:
                        {                 
                            MessageBox.Show(@"WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v7.0.4450");
                            break;
                    } 

                    case ProjectStatus.WrongLanguage:
                    {
                        MessageBox.Show(@"WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.0.4450");
                        break;
                    }

                    case ProjectStatus.WrongProjectType:
                    {
                        MessageBox.Show(@"WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v7.0.4450");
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
            MethodInfo m = t.GetMethod(methodName);
            object o = Activator.CreateInstance(t);
            // Passes the automation object and a command name; any ID other than the WebDAV
            // command is treated as the CalDAV/CardDAV command.
            m.Invoke(o, new object[] { Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2, commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? @"AddGalsaZaWebDAVServerImpl" : @"AddGalsaZaCalDAVCardDAVServerImpl"});
        }

        /// <summary>
        /// The same handler serves both commands, so both are enabled or disabled together.
        /// </summary>
        void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            Microsoft.VisualStudio.Shell.OleMenuCommand myCommand = sender as Microsoft.VisualStudio.Shell.OleMenuCommand;

            if (null != myCommand)
            {
                myCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
            }
        }

        private ProjectStatus WebDavCanBeAdded()
        {
            var dte = (DTE2)this.GetService(typeof(DTE));

            Project project = getActiveProject(dte);
            if (project != null)
                return GetProjectStatus(project, dte);
            else 
                return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Project lookup order: the first selected project, then the first startup project, then
        /// the first project in the solution; null when the solution has none.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array selectedProjects = dte.ActiveSolutionProjects as Array;

            if (selectedProjects == null || selectedProjects.Length == 0)
            {
                // No projects are selected, try getting a startup project
                selectedProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (selectedProjects == null || selectedProjects.Length == 0)
                {
                    // No startup projects configured, try evaluating all projects in the solution
                    Projects projects = dte.Solution.Projects;
                    if (projects == null || projects.Count == 0)
                    {
                        // No projects in the solution
                        return null;
                    }

                    // Use the first project in the solution
                    return projects.Item(1);
                }
                return dte.Solution.Item(selectedProjects.GetValue(0)); // a startup project is named by its unique name
            }

            // Use a startup or selected project, not the solution
            return selectedProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Returns if a project can have WebDAV server implementation added.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="dte"></param>
        /// <returns></returns>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // Only web sites and web applications pass; anything else is reported as the wrong
            // project type.
            List<Guid> guids = GetProjectTypeGuids(project);

            if (!guids.Contains(EnvDTEProjectType.WebSite) &&
                !guids.Contains(EnvDTEProjectType.WebApplication)
                )
            {
                return ProjectStatus.WrongProjectType;
            }

            // Web site
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {

                // A web site without a code model is not rejected here; only a known language
                // other than C# is.
                if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                    return ProjectStatus.WrongLanguage;

                // When web project outside the solution.
                if (Directory.Exists(project.FullName))
                {
                    // CheckExist dll.
                    string bin = Path.Combine(Path.GetDirectoryName(project.FullName), @"bin");

                    if (File.Exists(Path.Combine(bin, @"GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }

                else // Look for web projects into the solution
                {
                    // Otherwise the solution file is scanned as text; each SlnRelativePath line
                    // gives a quoted path whose folder tree is searched for the assembly.
                    string[] lines = File.ReadAllLines(dte.Solution.FullName);

                    foreach (string line in lines)
                        if (line.Contains("SlnRelativePath"))
                        {
                            // read path
                            string path = line.Split('\"')[1];

                            // build full path
                            string fullPath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), path);

                            // get all files recursive
                            
                            if (Directory.EnumerateFiles(fullPath, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }

                return ProjectStatus.WebDavCanBeAdded;
            }

            // Project kinds checked against references; the server reference means already added,
            // and System.Web or System.Web.Mvc is needed for adding.
            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ||
                project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                var hasWebReference = false;
                var vsproj = (VSLangProj.VSProject) project.Object;
                foreach (Reference reference in vsproj.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;

                    }
                    else if (hasWebReference || reference.Name == "System.Web" || reference.Name == "System.Web.Mvc") //should have Asp.NET references
                    {
                        hasWebReference = true;
                    }
                }

                if (hasWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Get the guid for the project
        /// </summary>
        /// <param name="proj"></param>
        /// <returns></returns>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            // Stays empty when the hierarchy cannot be found or is not aggregatable, which gives
            // an empty list.
            string projectTypeGuids = "";
            // Get the project type GUID from project system

            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // First look into the project's hierarchy for project type guids
            if (result == 0 && hierarchy is IVsAggregatableProject)
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            string[] guidStrings = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var guidList = new List<Guid>(guidStrings.Length);
            foreach (string guidString in guidStrings)
            {
                // A malformed entry makes the Guid constructor throw.
                guidList.Add(new Guid(guidString));
            }

            return guidList;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Queries the DTE through COM IServiceProvider with the service GUID reused as the
        /// interface ID; a failing HRESULT is thrown as an exception.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            IntPtr serviceIntPtr;
            int hr = 0;
            Guid SID = guid;
            Guid IID = SID;

            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;

            hr = serviceProvider.QueryService(ref SID, ref IID, out serviceIntPtr);

            if (hr != 0)
            {
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
            }
            else if (!serviceIntPtr.Equals(IntPtr.Zero))
            {
                service = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(serviceIntPtr);
                // GetObjectForIUnknown holds its own reference, so the one from QueryService is
                // released here.
                System.Runtime.InteropServices.Marshal.Release(serviceIntPtr);
            }

            return service;
        }
        
        /// <summary>
        /// GetFullPath returns the full path to the project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public static string GetFullPath(Project project)
        {
            // For a .csproj the project file name is appended to the folder; otherwise the result
            // is the folder with exactly one trailing backslash.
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
    /// Values returned by GetProjectStatus; only WebDavCanBeAdded enables the commands.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0x0,
        WebDavCanBeAdded = 0x1,
        WrongProjectType = 0x2,
        WrongLanguage = 0x3
    }
}
