/*
 * Registers two project context-menu commands that share one enable check and one click handler,
 * and hands the click to a wizard assembly located through the registry. Before either command
 * shows, BeforeQueryStatus resolves the active project and GetProjectStatus classifies it, and the
 * command is enabled only for WebDavCanBeAdded. On click the same classification runs again and a
 * message explains any refusal. Otherwise the wizard DLL is loaded from the install path, and its
 * Connect types are invoked with the DTE and a command name. On load, a registry value named after
 * the running Visual Studio version triggers a reordering of the menu items and their separators,
 * and that value is then removed.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4841
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.ComponentModel.Design;
	using System.Reflection;
	using System.IO;
	using System.Diagnostics;
	using System.Windows.Forms;

	using Microsoft.Win32;

	using EnvDTE;
	using EnvDTE80;
	using VSLangProj;

	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.CommandBars;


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
	[PackageRegistrationAttribute(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration("#110", "#112", "7.1.4841", IconResourceID = 400)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[Guid(GuidList.guidVSPackage2012PkgString)]
	[ProvideAutoLoad(UIContextGuids.SolutionExists)]
	public sealed class VSixPackage7_1_4841 : Package
	{
        /// <summary>
        /// Prefix shared by this extension's menu captions, set by SortCurrentItem and read by
        /// IsGalsaZaControl; it must be set before any caption check.
        /// </summary>
        private static string startOfCaption;
		/// <summary>
		/// HKCU key whose values are named after a DTE version; a value present for the running
		/// version means the menu items still need sorting, and SetMenuWasCustomized removes it.
		/// </summary>
		private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\7.1.4841";
		
		/// <summary>
		/// Default constructor of the package.
		/// Inside this method you can place any initialization code that does not require 
		/// any Visual Studio service because at this point the package object is created but 
		/// not sited yet inside Visual Studio environment. The place to do all the other 
		/// initialization is the Initialize method.
		/// </summary>
        public VSixPackage7_1_4841()
		{
			Debug.WriteLine("Entering constructor for: {0}", this.ToString());
		}
		#region Package Members

		/// <summary>
		/// Initialization of the package. It's called right after the package is sited, so this
		/// is the place where you can put all the initialization code that relies on services
		/// provided by Visual Studio.
		/// </summary>
		protected override void Initialize()
		{
			Debug.WriteLine("Entering Initialize() of: {0}", this);
			base.Initialize();

			// Add our command handler for menu (commands must exist in the .vsct file)
			OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			// Without the menu command service, neither command is registered and the menu sorting
			// below is skipped as well.
			if (null != mcs)
			{
				// Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
				OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
				mcs.AddCommand(menuItem);

                CommandID menuCommandIDCalDAV = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItemCalDAV = new OleMenuCommand(MenuItemCallback, menuCommandIDCalDAV);
                menuItemCalDAV.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItemCalDAV);

                // Menu sorting has its own try, so a failure there only shows a message; both
                // commands have already been added by then.
                try
                {
                    DTE2 dte = (GetGlobalService(typeof(DTE)) as DTE2);
                    // Sorting runs only while a value named after this DTE version exists under
                    // regVersionKey; after SortCurrentItem clears it, later loads skip this block.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Sort new items by name in the project context menus.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 7.1.4841...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 7.1.4841...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 7.1.4841...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 7.1.4841...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
			}
		}

        /// <summary>
        /// Finds the control whose caption equals commandText and moves it past following own
        /// controls whose captions sort before it; it then clears the version value and tidies
        /// separators. Each call resets startOfCaption to the first 15 characters, so for "Add
        /// WebDAV Server Implementation 7.1.4841..." it becomes "Add WebDAV Serv". During that
        /// call, only WebDAV captions count as own controls.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = commandBars[commandBarName];
            startOfCaption = commandText.Remove(15);
            // currentPos stays 0 and foundControl stays null when no caption matches, and the null
            // check before Move relies on that.
            int currentPos = 0;
            CommandBarControl foundControl = null;
            foreach (CommandBarControl currentControl in projectMenu.Controls)
            {
                if (currentControl.Caption.Equals(commandText))
                {
                    currentPos = currentControl.Index;
                    foundControl = currentControl;
                    // Controls are 1-based; if the found control opens a group directly after
                    // another own control, its separator is dropped so the two items stay
                    // together.
                    if (foundControl.BeginGroup && currentPos > 1)
                        if (IsGalsaZaControl(projectMenu.Controls[currentPos - 1]))
                            foundControl.BeginGroup = false;
                    break;
                }
            }
            int newPosition = currentPos;
            // Advances while the next control is an own control and commandText sorts after its
            // caption, so the found control ends up behind its alphabetically smaller siblings.
            while (newPosition < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newPosition + 1]) && commandText.CompareTo(projectMenu.Controls[newPosition + 1].Caption) > 0)
            {
                newPosition++;
            }
            if (currentPos != newPosition)
                if (foundControl != null)
                    foundControl.Move(projectMenu, newPosition);
            // Runs on every call, so the version value is gone after the first sort; on later
            // calls CreateSubKey recreates the key empty, and it is deleted again.
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on any own control that directly follows another own control, so
        /// matching items are not split by separators; "own" follows the startOfCaption set by the
        /// current SortCurrentItem call.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Command bar controls are 1-based, and the first has no control before it.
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
        /// Returns true, meaning no sorting is needed, when either the key or the value for this
        /// DTE version is absent; only a present value returns false.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey reg_pkg_key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (reg_pkg_key == null)
                    return true;
                return reg_pkg_key.GetValue(dteversion) == null;
            }
        }

        /// <summary>
        /// Deletes the value for this DTE version, then deletes the key itself from its parent if
        /// no values remain; CreateSubKey opens the key for writing and creates it if it is absent.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool needToRemoveVsVersionKey = false;
            using (RegistryKey reg_pkg_key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (reg_pkg_key != null)
                {
                    if (reg_pkg_key.GetValue(dteversion) != null)
                        reg_pkg_key.DeleteValue(dteversion);
                    needToRemoveVsVersionKey = reg_pkg_key.GetValueNames().Length == 0;
                }
            }
            if (needToRemoveVsVersionKey)
            {
                // Splits regVersionKey at its last backslash into the parent
                // SOFTWARE\GalsaZa\WebDAV Server Engine .NET and the child 7.1.4841; the parent is
                // opened writable because DeleteSubKey needs write access to it.
                int delimitersAt = regVersionKey.LastIndexOf('\\');
                string parentKeyName = regVersionKey.Remove(delimitersAt);
                string childKeyName = regVersionKey.Substring(delimitersAt + 1);
                using (RegistryKey reg_pkg_key = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (reg_pkg_key != null)
                        reg_pkg_key.DeleteSubKey(childKeyName);
                }
            }
        }

        /// <summary>
        /// StartsWith here is a culture-sensitive comparison against the prefix stored by the most
        /// recent SortCurrentItem call.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

		/// <summary>
		/// Callback method on menu item click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItemCallback(object sender, EventArgs e)
		{
			// Any exception from the status check, the registry, file access or the wizard call is
			// shown in a message box instead of reaching the shell.
			try
			{
				// The status is checked again on click, not only in BeforeQueryStatus; a refusal
				// ends with a message and no wizard call.
				ProjectStatus res = WebDavCanBeAdded();
				if (res != ProjectStatus.WebDavCanBeAdded)
				{
					switch (res)
					{
						case ProjectStatus.WebDavAlreadyAdded:
							System.Windows.Forms.MessageBox.Show(@"WebDAV server implementation cannot be added to this project because it was already added.", @"GalsaZa WebDAV Server Engine v7.1.4841");
							break;

						// WrongLanguage and WrongProjectType show the same text.
						case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show(@"WebDAV server implementation can be added to C# Web applications and Web sites only.", @"GalsaZa WebDAV Server Engine v7.1.4841");
							break;
						
						case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show(@"WebDAV server implementation can be added to C# Web applications and Web sites only.", @"GalsaZa WebDAV Server Engine v7.1.4841");
							break;
					}

					return;
				}
				
				string installPath;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
				{
                    // The shell's registry root name selects the wizard folder: a root containing
                    // "14.0" gives InstallPath + "v7.1.4841\VSWizard14". InstallPath is joined
                    // without a separator, so it must end in a backslash; any other root reads the
                    // value named "7.1.4841" directly.
                    if (base.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1)
                        installPath = (string)key.GetValue("InstallPath") + "v7.1.4841\\VSWizard15";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        installPath = (string)key.GetValue("InstallPath") + "v7.1.4841\\VSWizard14";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        installPath = (string)key.GetValue("InstallPath") + "v7.1.4841\\VSWizard12";
                    else if (base.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        installPath = (string)key.GetValue("InstallPath") + "v7.1.4841\\VSWizard11";
                    else
                        installPath = (string)key.GetValue("7.1.4841");
				}

				// Only the fallback branch can leave this null, because concatenating a null
				// InstallPath with a literal still yields a string.
				if (installPath == null)
				{
					MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 7.1.4841" + Environment.NewLine + @"Please reinstall.", @"GalsaZa WebDAV Wizard");
					return;

				}

				// With installPath C:\W\v7.1.4841\VSWizard14, this gives
				// C:\W\v7.1.4841\VSWizard14\bin\GalsaZa.WebDAV.Server.Wizard.dll.
				string dllName = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
				if (!File.Exists(dllName))
				{
					MessageBox.Show(@"Probably GalsaZa WebDAV Server Engine v7.1.4841 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", @"GalsaZa WebDAV Server Engine v7.1.4841");
					return;

				}

				// Every type whose full name starts with the wizard namespace and ends with
				// Connect is invoked, so several matches would each run; the sender's command ID
				// selects the command.
				Assembly assembly = Assembly.LoadFrom(dllName);
				Type[] types = assembly.GetTypes();
				foreach (Type t in types)
				{
					if (t.FullName.StartsWith(@"GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith(@"Connect"))
                        RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}
        /// <summary>
        /// Looks up a public method by name, creates the type through its parameterless
        /// constructor, and passes the DTE2 plus a command name. Any ID other than
        /// AddGalsaZaWebDAVServerImpl maps to the CalDAV/CardDAV name.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo methodInfo = t.GetMethod(methodName);
            object oInst = Activator.CreateInstance(t);

            methodInfo.Invoke(oInst, new object[] { (GetGlobalService(typeof(DTE)) as DTE2), commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Runs before the shell shows either command; the command is enabled only when the active
        /// project classifies as WebDavCanBeAdded.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand command = sender as OleMenuCommand;
            if (null != command)
            {
                command.Enabled =  (WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded);
            }
        }

        /// <summary>
        /// Having no project at all is reported as WrongProjectType.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 _applicationObject = (DTE2)GetService(typeof(DTE));
            Project proj = getActiveProject(_applicationObject);
            if (proj != null)
                return GetProjectStatus(proj, _applicationObject);

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Falls back in order to the first selected project, the first startup project, then the
        /// first project in the solution; an empty solution gives null.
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
                    // Projects.Item is 1-based, so 1 is the first project.
                    return projects.Item(1);
                }
                return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// Classifies a project in stages. Its aggregate type GUIDs must include the web site or
        /// web application GUID, and its Kind then picks the web site branch or the project-file
        /// branch. Each branch checks the language and looks for an earlier GalsaZa.WebDAV.Server
        /// install.
        /// </summary>
        public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
        {
            List<Guid> projTypeGuids = GetProjectTypeGuids(project);
            if (!projTypeGuids.Contains(EnvDTEProjectType.WebSite) && !projTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            else if (project.Kind == @"{E24C65DC-7377-472b-9ABA-BC803B73C61A}") // Web site
            {
                // A null CodeModel skips the language check; any other language GUID string,
                // compared exactly, rejects the site.
                if (project.CodeModel != null && project.CodeModel.Language != @"{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
					return ProjectStatus.WrongLanguage;

                // For a folder-based site the DLL is looked for in bin: with FullName
                // C:\Sites\Demo\, GetDirectoryName returns C:\Sites\Demo and binFolder is
                // C:\Sites\Demo\bin.
                if (Directory.Exists(project.FullName))
                {
                    string binFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(binFolder, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else //checking a file based web-site 4.0 and above
                {
                    // Every SlnRelativePath line in the solution file is checked, not only this
                    // site's, so the DLL under any listed site directory reports
                    // WebDavAlreadyAdded.
                    var lines = File.ReadAllLines(dte.Solution.FullName);
                    foreach (var line in lines)
                        if (line.Contains(@"SlnRelativePath"))
                        {
                            //selecting a substring that equals a directory of a web site and checking if a relevant file exist there
                            string relativePath = line.Split('"')[1];
                            // For a line SlnRelativePath = "Site1\", the text between the first
                            // two quotes is Site1\, which is resolved against the solution folder;
                            // the search covers all subfolders.
                            string siteDir = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), relativePath);
                            if (Directory.EnumerateFiles(siteDir, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }
            else if (project.Kind == @"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == @"{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                // Only a project that references System.Web or System.Web.Mvc is accepted.
                bool noWebReference = true;

                VSProject prj = (VSProject) project.Object;
                foreach (VSLangProj.Reference reference in prj.References)
                {
                    // A GalsaZa.WebDAV.Server reference returns WebDavAlreadyAdded at once,
                    // wherever it appears among the references.
                    if (reference.Name == @"GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (reference.Name == @"System.Web" || reference.Name == @"System.Web.Mvc")
                    {
                        noWebReference = false;
                    }

                }

                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            
            // Reached by a web-typed project whose Kind matches neither branch, or by a
            // project-file project with no web reference.
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Asks IVsSolution, obtained through the project's DTE, for the hierarchy with the
        /// project's unique name, then reads its semicolon-separated aggregate type GUIDs. A failed
        /// lookup, or a hierarchy that is not IVsAggregatableProject, leaves the string empty and
        /// gives an empty list. A string holding two GUIDs and a trailing semicolon yields two
        /// entries, because RemoveEmptyEntries drops the empty piece.
        /// </summary>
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

            if ((result == 0) && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            var guids = projectTypeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var typeGuids = new List<Guid>(guids.Length);
            foreach (string guid in guids)
                typeGuids.Add(new Guid(guid));

            return typeGuids;
        }
        
        /// <summary>
        /// Uses the interface type's GUID as the service ID.
        /// </summary>
        private static object GetService(object serviceProvider, System.Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }

        /// <summary>
        /// Queries a COM service provider, using the same GUID as both service ID and interface ID.
        /// A failing HRESULT is raised as an exception, and a success with a null pointer returns
        /// null.
        /// </summary>
        private static object GetService(object serviceProviderObject, System.Guid guid)
        {
            object service = null;
            var serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            IntPtr pointer;
            var sid = guid;
            var iid = sid;
            int hr = serviceProvider.QueryService(ref sid, ref iid, out pointer);

            if (hr != 0) { Marshal.ThrowExceptionForHR(hr); }
            else if (!pointer.Equals(IntPtr.Zero))
            {
                // GetObjectForIUnknown gives a runtime callable wrapper that holds its own
                // reference, so the reference added by QueryService is released here.
                service = Marshal.GetObjectForIUnknown(pointer);
                Marshal.Release(pointer);
            }
            return service;
        }

        /// <summary>
        /// For a .csproj project, returns the FullPath property joined with the project file name.
        /// Otherwise it returns FullPath with exactly one trailing backslash, so C:\Web\\ and
        /// C:\Web both become C:\Web\.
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
                path = path.TrimEnd('\\')+ @"\";
            }
            return path;
        }
		#endregion


	}
}
