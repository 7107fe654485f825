using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using VSLangProj;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using System.ComponentModel.Design;
using ProjectItem = EnvDTE.ProjectItem;

namespace GalsaZa.WebDav.Server.Vsix5_7_3602
{
	/// <summary>
	/// Enumerated list of project file status codes
	/// </summary>
	public enum ProjectStatus
	{
		/// <summary>
		/// Identifies that the project already contains a list of required references.
		/// </summary>
		WebDavAlreadyAdded,
		/// <summary>
		/// Identifies that the file can be added to the script.
		/// </summary>
		WebDavCanBeAdded,
		/// <summary>
		/// Identifies that it's non web project type or it isn't loaded.
		/// </summary>
		WrongProjectType,

		WrongLanguage,
	}

	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	/// </summary>
	/// <remarks>
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside the Managed Package Framework (MPF)
	/// to do it: it derives from the Package class that provides the implementation of the
	/// IVsPackage interface and uses the registration attributes defined in the framework to
	/// register itself and its components with the shell.
	/// </remarks>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration("#110", "#112", "5.7.3602", IconResourceID = 400)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[Guid(GuidList.guidVSPackage2012PkgString)]
	[ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
	public sealed class VSixPackage5_7_3602 : Package
	{
		private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.7.3602";
		private static string startOfCaption;

		/// <summary>
		/// Default constructor of the package.
		/// Inside this method you can place any initialization code that does not require 
		/// any Visual Studio service because at this point the package object is created but 
		/// not sited yet inside Visual Studio environment. The place to do all the other 
		/// initialization is the Initialize method.
		/// </summary>
		public VSixPackage5_7_3602()
		{
			Debug.WriteLine($"Entering constructor for: {ToString()}");
		}


		/////////////////////////////////////////////////////////////////////////////
		// Overridden Package Implementation

		#region Package Members

		/// <summary>
		/// Initialization of the package; this method is called right after the package is sited, so this is the place
		/// where you can put all the initialization code that rely on services provided by VisualStudio.
		/// </summary>
		protected override void Initialize()
		{
			Debug.WriteLine($"Entering Initialize() of: {this}");
			base.Initialize();

			OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			if (mcs != null)
			{
				// Create the command for the menu item.
				CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
				OleMenuCommand newMenu = new OleMenuCommand(MenuItemCallback, menuCommandID);
				newMenu.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
				mcs.AddCommand(newMenu);

				CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
				OleMenuCommand newMenu2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);
				newMenu2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
				mcs.AddCommand(newMenu2);

				try
				{
					DTE2 dte = GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;
					if (!IsConfiguredDuringFirstRun(dte.Version))
					{
						SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.7.3602...");
						SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.7.3602...");
						SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.7.3602...");
						SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.7.3602...");
					}
				}
				catch (Exception exc)
				{
					System.Windows.Forms.MessageBox.Show(exc.ToString());
				}

			}
		}

		private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
		{
			CommandBars commandBars = (CommandBars)dte.CommandBars;
			CommandBar commandBar = commandBars[commandBarName];

			// Keeps the first 15 characters, "Add WebDAV Serv" or "Add CalDAV/Card", as the shared
			// prefix. IsGalsaZaControl reads this static field, so it must be set before any
			// comparison runs.
			startOfCaption = commandText.Remove(15);

			int indexItem = 0;
			CommandBarControl webDavServerControlToMove = null;
			foreach (CommandBarControl control in commandBar.Controls)
			{
				if (control.Caption.Equals(commandText))
				{
					indexItem = control.Index;
					webDavServerControlToMove = control;
					// CommandBar controls are 1-based; an item first in the menu has none above it.
					if (webDavServerControlToMove.BeginGroup && indexItem > 1 && IsGalsaZaControl(commandBar.Controls[indexItem - 1]))
					{
						webDavServerControlToMove.BeginGroup = false;
					}
					break;
				}
			}

			int indexItemToMove = indexItem;
			// This walks past the following package items while this caption sorts after them, so
			// the item ends up in ordinal order among them. It stops at the first control whose
			// caption has a different prefix, or at the last control.
			while (indexItemToMove < commandBar.Controls.Count && IsGalsaZaControl(commandBar.Controls[indexItemToMove + 1])
					&& commandText.CompareTo(commandBar.Controls[indexItemToMove + 1].Caption) > 0)
			{
				indexItemToMove++;
			}
			if (indexItem != indexItemToMove)
			{
				webDavServerControlToMove?.Move(commandBar, indexItemToMove);

			}

			// Sorting runs once per Visual Studio version. The registry marker for this version is
			// removed after the first sort, so later loads skip it.
			SetMenuWasCustomized(dte.Version);
			RemoveExtraSeparators(commandBar);
		}

		private static void RemoveExtraSeparators(CommandBar projectMenu)
		{
			for (int i = 2; i <= projectMenu.Controls.Count; i++)
			{
				CommandBarControl control = projectMenu.Controls[i];
				// The first control has no previous control. The rule here is that a package item that
				// follows another package item should not start a new group.
				if (control.BeginGroup && IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))
				{
					control.BeginGroup = false;
				}
			}
		}

		/// <summary>
		/// Returns true when the key or this version's value is missing. Initialize sorts only when
		/// this returns false, that is, while the marker value is still present.
		/// </summary>
		private static bool IsConfiguredDuringFirstRun(string dteversion)
		{
			using (RegistryKey versionKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
			{
				if (versionKey == null)
				{
					return true;
				}

				// The value name is the DTE version string, so each Visual Studio version is
				// tracked on its own.
				return versionKey.GetValue(dteversion) == null;
			}
		}

		private static void SetMenuWasCustomized(string dteversion)
		{
			bool isMenuCustomized = false;

			using (RegistryKey versionKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
			{
				if (versionKey != null)
				{
					if (versionKey.GetValue(dteversion) != null)
					{
						versionKey.DeleteValue(dteversion);
					}

					// When the last version marker has been removed, the whole version key is
					// deleted from its parent. This stops an empty key from being left behind.
					isMenuCustomized = (versionKey.GetValueNames().Length == 0);
				}
			}

			if (isMenuCustomized)
			{
				int slash = regVersionKey.LastIndexOf('\\');
				string parentRegVersionKey = regVersionKey.Remove(slash);
				string subKeyToDelete = regVersionKey.Substring(slash + 1);
				using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parentRegVersionKey, true))
				{
					if (parentKey != null)
					{
						parentKey.DeleteSubKey(subKeyToDelete);
					}
				}
			}
		}

		private static bool IsGalsaZaControl(CommandBarControl control)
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
				// The status is checked again at click time, because the project selection may
				// have changed since the menu was shown.
				ProjectStatus isAvailable = WebDavCanBeAdded();
				if (isAvailable != ProjectStatus.WebDavCanBeAdded)
				{
					switch (isAvailable)
					{
						case ProjectStatus.WebDavAlreadyAdded:
							System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.7.3602");
							break;
						case ProjectStatus.WrongLanguage:
							System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3602");
							break;
						case ProjectStatus.WrongProjectType:
							System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3602");
							break;
					}
					return;
				}

				string installPath;
				using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET"))
				{
					// The wizard folder is chosen from the shell's registry root version. For an
					// unrecognised version, the path comes from a value named after the product
					// version.
					if (ApplicationRegistryRoot.Name.IndexOf("15.0") != -1) // Visual Studio 15.0
						installPath = (string)versionKey.GetValue("InstallPath") + @"v5.7.3602\VSWizard15";
					else if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1) // Visual Studio 14.0
						installPath = (string)versionKey.GetValue("InstallPath") + @"v5.7.3602\VSWizard14";
					else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1) // Visual Studio 12.0
						installPath = (string)versionKey.GetValue("InstallPath") + @"v5.7.3602\VSWizard12";
					else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1) // Visual Studio 11.0
						installPath = (string)versionKey.GetValue("InstallPath") + @"v5.7.3602\VSWizard11";
					else // to install 2-nd VSIX
						installPath = (string)versionKey.GetValue("5.7.3602");
				}

				// The path is null when the HKLM value is missing. If the HKLM key itself is
				// missing, versionKey is null and the exception is caught below.
				if (installPath == null)
				{
					System.Windows.Forms.MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\GalsaZa\WebDAV Server Engine .NET key: 5.7.3602" + Environment.NewLine + @"Please reinstall.", "GalsaZa WebDAV Wizard");
					return;
				}

				string componentPath = Path.Combine(installPath, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
				if (!File.Exists(componentPath))
				{
					System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.7.3602 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.7.3602");
					return;
				}

				Assembly assembly = Assembly.LoadFrom(componentPath);

				foreach (Type type in assembly.GetTypes())
				{
					// Every type whose full name starts with the wizard namespace and ends in
					// "Connect" gets RunVsix called on it, so more than one match means more than
					// one run.
					if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
						RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
				}
			}
			catch (Exception exc)
			{
				System.Windows.Forms.MessageBox.Show(exc.ToString());
			}
		}

		private void RunMethod(Type t, string methodName, int commandId)
		{
			// Get a MethodInfo for a specific method.
			MethodInfo methodInfo = t.GetMethod(methodName);
			// Create an instance to obtain a non-null target object.
			object classInstance = Activator.CreateInstance(t);
			// Invoke a public instance method with a non-null target object
			methodInfo.Invoke(classInstance, new object[] { GetGlobalService(typeof(EnvDTE.DTE)) as DTE2, commandId == PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });

		}

		private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
		{
			OleMenuCommand mc = sender as OleMenuCommand;
			if (mc != null)
			{
				// Both commands share this handler, so they are enabled together by the same
				// project check.
				mc.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
			}
		}

		private ProjectStatus WebDavCanBeAdded()
		{
			DTE2 dte = (EnvDTE80.DTE2)GetService(typeof(EnvDTE.DTE));
			Project selectedProject = getActiveProject(dte);
			if (selectedProject != null)
				return GetProjectStatus(selectedProject, dte);

			return ProjectStatus.WrongProjectType;
		}

		/// <summary>
		/// The project is chosen in this order: the first selected project, then the first startup
		/// project, then the first project in the solution. It returns null only when the solution
		/// has no projects.
		/// </summary>
		private EnvDTE.Project getActiveProject(DTE2 dte)
		{
			Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
			if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
			{
				activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
				if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
				{
					Projects objs = dte.Solution.Projects;
					if (objs == null || objs.Count == 0)
						return null;

					// Projects.Item is 1-based in DTE collections.
					return objs.Item(1);
				}
				return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
			}

			return activeSolutionProjects.GetValue(0) as Project;
		}

		/// <summary>
		/// Function that defines if the file can be added to project.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="dte"></param>
		/// <returns>StatusCodes enum</returns>
		public static ProjectStatus GetProjectStatus(EnvDTE.Project project, DTE2 dte)
		{
			List<Guid> projectTypes = GetProjectTypeGuids(project);

			// The project type comes from the aggregate type GUIDs, and must be either a Web Site
			// or a Web Application.
			if (!projectTypes.Contains(EnvDTEProjectType.WebSite) && !projectTypes.Contains(EnvDTEProjectType.WebApplication))
			{
				return ProjectStatus.WrongProjectType;
			}
			else if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
			{
				// A null CodeModel lets the check go on as if the project were C#.
				if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") // is not CSharp Website
					return ProjectStatus.WrongLanguage;

				string _webServerDir;
				// For a file-based web site, FullName is a folder. This branch looks in a "bin"
				// folder next to that folder, not inside it.
				if (Directory.Exists(project.FullName))
				{
					string _projectDir = Path.GetDirectoryName(project.FullName);
					_webServerDir = Path.Combine(_projectDir, "bin");
					if (File.Exists(Path.Combine(_webServerDir, "GalsaZa.WebDAV.Server.dll")))
					{
						return ProjectStatus.WebDavAlreadyAdded;
					}
				}
				else // CSharp WebSite
				{
					// Otherwise the .sln text is scanned. Each SlnRelativePath line is split on
					// quotes and the first quoted value is taken as the site folder. The folder is
					// then searched recursively for the server assembly.
					string[] lines = File.ReadAllLines(dte.Solution.FullName);
					foreach (var line in lines)
					{
						if (line.Contains("SlnRelativePath"))
						{
							var splitted = line.Split('"');
							string slnRelativePath = splitted[1];
							string webSiteRelativeDir = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelativePath);
							if (Directory.EnumerateFiles(webSiteRelativeDir, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any()) return ProjectStatus.WebDavAlreadyAdded;
						}

					}
				}

				return ProjectStatus.WebDavCanBeAdded;
			}
			else
			{
				// Only C# project kinds reach the reference check.
				if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
				{
					if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
					bool noWebReference = true;
					VSLangProj.VSProject cSharpProject = (VSLangProj.VSProject)project.Object;
					foreach (VSLangProj.Reference reference in cSharpProject.References)
					{
						if (reference.Name == "GalsaZa.WebDAV.Server")
						{
							return ProjectStatus.WebDavAlreadyAdded;
						}
						// Only projects that reference System.Web or System.Web.Mvc count as
						// addable here.
						if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
						{
							noWebReference = false;
						}
					}

					// A web application with neither reference falls through to WrongProjectType.
					if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
				}
			}

			return ProjectStatus.WrongProjectType;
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

			// When the hierarchy lookup fails or the project is not aggregatable, the type string
			// stays empty and an empty list is returned.
			if (result == 0)
				if (hierarchy is IVsAggregatableProject)
				{
					aggregatableProject = (IVsAggregatableProject)hierarchy;
					result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
				}

			// Example:
			// "{349C5851-65DF-11DA-9384-00065B846F21};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"
			// gives two GUIDs. Empty entries are dropped.
			string[] projectTypeGuidsArray = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			List<Guid> guids = new List<Guid>(projectTypeGuidsArray.Length);
			foreach (string typeGuid in projectTypeGuidsArray)
				guids.Add(new Guid(typeGuid));

			return guids;
		}

		private static object GetService(object serviceProvider, Type type)
		{
			return GetService(serviceProvider, type.GUID);
		}

		private static object GetService(object serviceProviderObject, Guid guid)
		{
			object service = null;
			IntPtr serviceIntPtr;
			int hr = 0;
			Guid SIDGuid = guid;
			// The same GUID is used as both the service ID and the interface ID.
			Guid IIDGuid = SIDGuid;
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
			serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
			hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out serviceIntPtr);
			if (hr != 0)
			{
				// A failing HRESULT is turned into a managed exception, so null is returned only
				// for a successful call with a null pointer.
				Marshal.ThrowExceptionForHR(hr);
			}
			else if (!serviceIntPtr.Equals(IntPtr.Zero))
			{
				service = Marshal.GetObjectForIUnknown(serviceIntPtr);
				// Releases the reference that QueryService added. The runtime callable wrapper
				// holds its own reference.
				Marshal.Release(serviceIntPtr);
			}

			return service;
		}

		public static string GetFullPath(Project project)
		{
			string fullPath = project.Properties.Item("FullPath").Value.ToString();
			// Example: a FullPath of "C:\Site" with FullName "C:\Site\A.csproj" gives
			// "C:\Site\A.csproj". Otherwise "C:\Site" becomes "C:\Site\".
			if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))// VS2010+ CSharp WEbSite project
			{
				fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
			}
			else// PCSWebSite
			{
				fullPath = $"{fullPath.TrimEnd('\\')}\\";
			}

			return fullPath;
		}
		#endregion
	}
}
