using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using System.Security.Permissions;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.CommandBars;
using System.Reflection;
using System.Diagnostics;

namespace GalsaZa.WebDav.Server.Vsix5_7_3625 {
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
  [PackageRegistrationAttribute(UseManagedResourcesOnly = true)]
  [InstalledProductRegistration("#110", "#112", "5.7.3625", IconResourceID = 400)]
  // This attribute is needed to let the shell know that this package exposes some menus.
  [Microsoft.VisualStudio.Shell.ProvideMenuResource("Menus.ctmenu", 1)]
  [Guid(GuidList.guidVSPackage2012PkgString)]
  [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
  public sealed class VSixPackage5_7_3625 : Package {
    private static string startOfCaption;
    private const string regVersionKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET\5.7.3625";

    /// <summary>
    /// Default constructor of the package.
    /// Inside this method you can place any initialization code that does not require 
    /// any Visual Studio service because at this point the package object is created but 
    /// not sited yet inside Visual Studio environment. The place to do all the other 
    /// initialization is the Initialize method.
    /// </summary>
    public VSixPackage5_7_3625() {
      Debug.WriteLine("Entering constructor for: {0}", this.ToString());
    }

    /////////////////////////////////////////////////////////////////////////////
    // Overriden Package Implementation

    /// <summary>
    /// Initialization of the package; this method is called right after the package is sited, so this is the place
    /// where you can put all the initialization code that rely on services provided by VisualStudio.
    /// </summary>
    protected override void Initialize() {
      Debug.WriteLine("Entering Initialize() of: {0}", new object[] { this });
      base.Initialize();

      OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
      if (null != mcs) {
        
        CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
        OleMenuCommand menuItem = new OleMenuCommand(
          new EventHandler(MenuItemCallback), menuCommandID);
        menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
        mcs.AddCommand(menuItem);

        CommandID caldavMenuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
        OleMenuCommand caldavMenuItem = new OleMenuCommand(
          new EventHandler(MenuItemCallback), caldavMenuCommandID);
        caldavMenuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
        mcs.AddCommand(caldavMenuItem);

        //Resort the menu after the package is opened the first time
        try {
          DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
          if (!IsConfiguredDuringFirstRun(dte.Version)) {
            SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 5.7.3625...");
            SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 5.7.3625...");
            SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 5.7.3625...");
            SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 5.7.3625...");
          }
        } catch (Exception exc) {
          System.Windows.Forms.MessageBox.Show(exc.ToString());
        }
      }
    }

    private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText) {
      Microsoft.VisualStudio.CommandBars.CommandBars commandBars = (Microsoft.VisualStudio.CommandBars.CommandBars)dte.CommandBars;
      CommandBar projectMenu = commandBars[commandBarName];
      // Keeps the first 15 characters, e.g. "Add WebDAV Serv" or "Add CalDAV/Card"; throws if
      // commandText is shorter than 15 characters.
      startOfCaption = commandText.Remove(15);
      int initialItemIndex = 0;
      CommandBarControl itemToSort = null;

      // This code finds the proper index for the new item
      foreach (CommandBarControl control in projectMenu.Controls) {
        if (control.Caption.Equals(commandText)) {
          initialItemIndex = control.Index;
          itemToSort = control;
          // Controls are 1-based, so a match at index 1 has no control above it.
          if (itemToSort.BeginGroup && initialItemIndex > 1 && IsGalsaZaControl(projectMenu.Controls[initialItemIndex - 1])) {
            itemToSort.BeginGroup = false;
          }
          break;
        }
      }
      // If no caption matched, the start index stays 0 and itemToSort stays null, so nothing is
      // moved below.
      int newItemIndex = initialItemIndex;

      // Walks forward while the next control also starts with the shared caption prefix and sorts
      // after this text, so the item only moves within its own block; it stops at the last
      // control.
      while (newItemIndex < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[newItemIndex + 1]) &&
        commandText.CompareTo(projectMenu.Controls[newItemIndex + 1].Caption) > 0) {
        newItemIndex++;
      }

      // If the two indexes are the same, the item is in the correct spot.
      // If they're different, the item is moved.
      if (initialItemIndex != newItemIndex) {
        if (itemToSort != null) {
          itemToSort.Move(projectMenu, newItemIndex);
        }
      }

      // Runs after every sort, so the registry value for this Visual Studio version is removed
      // even when nothing moved.
      SetMenuWasCustomized(dte.Version);
      RemoveExtraSeparators(projectMenu);
    }

    private static void RemoveExtraSeparators(CommandBar projectMenu) {
      CommandBarControl control;
      // Controls are 1-based, and the check below reads the previous control, so this starts
      // at the second.
      for (int i = 2; i <= projectMenu.Controls.Count; i++) {
        control = projectMenu.Controls[i];
        // Drops the separator between two adjacent controls that share the prefix, so entries
        // grouped by sorting show as one group.
        if (control.BeginGroup && (IsGalsaZaControl(control) && IsGalsaZaControl(projectMenu.Controls[i - 1]))) {
          control.BeginGroup = false;
        }
      }
    }

    /// <summary>
    /// True when the key or the value for this version is missing. Sorting in Initialize runs only
    /// when the value exists, and SetMenuWasCustomized then deletes it, so sorting happens once per
    /// value written.
    /// </summary>
    private static bool IsConfiguredDuringFirstRun(string dteversion) {
      using (RegistryKey verKey = Registry.CurrentUser.OpenSubKey(regVersionKey)) {
        if (verKey == null) return true;
        return verKey.GetValue(dteversion) == null;
      }
    }

    private static void SetMenuWasCustomized(string dteversion) {
      bool huskNeedsToBeRemoved = false;
      using (RegistryKey verKey = Registry.CurrentUser.CreateSubKey(regVersionKey)) {
        if (verKey != null) {
          if (verKey.GetValue(dteversion) != null) verKey.DeleteValue(dteversion);
          // Once the last version value is gone, the key is empty and gets deleted below.
          huskNeedsToBeRemoved = verKey.GetValueNames().Length == 0;
        }
      }
      //Remove the version key if it will be empty
      //to avoid re-sorting of the menu after Visual Studio upgrade
      if (huskNeedsToBeRemoved) {
        //Regedit can't open HKEY_CURRENT_USER\SOFTWARE\GalsaZa, so
        //using of "Parent key name\Nested key name" syntax in RegistryKey.DeleteSubKey
        //does not work and throws an exception: ArgumentException: 'value' can't be null or empty
        int slashIdx = regVersionKey.LastIndexOf('\\');
        string parentKeyName = regVersionKey.Remove(slashIdx);
        string nestedKeyName = regVersionKey.Substring(slashIdx + 1);
        using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parentKeyName, true)) {
          if (parentKey != null) parentKey.DeleteSubKey(nestedKeyName);
        }        
      }
    }

    private static bool IsGalsaZaControl(CommandBarControl control) {
      // Uses startOfCaption from the most recent SortCurrentItem call, so it only gives meaningful
      // results inside that method.
      return control.Caption.StartsWith(startOfCaption);
    }

    /// <summary>
    /// This function is the callback used to execute a command when the a menu item is clicked.
    /// See the Initialize method to see how the menu item is associated to this function using
    /// the OleMenuCommandService service and the MenuCommand class.
    /// </summary>
    private void MenuItemCallback(object sender, EventArgs e) {
      try {
        // Checks the project again on click, because the status seen when the menu was shown can
        // be out of date.
        ProjectStatus status = WebDavCanBeAdded();

        if (status != ProjectStatus.WebDavCanBeAdded) {
          switch (status) {
            case ProjectStatus.WebDavAlreadyAdded:
              System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "GalsaZa WebDAV Server Engine v5.7.3625");
              break;
            case ProjectStatus.WrongLanguage:
              System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3625");
              break;
            case ProjectStatus.WrongProjectType:
              System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "GalsaZa WebDAV Server Engine v5.7.3625");
              break;
          }
          return;
        }

        string path;
        // include version for VS2008
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GalsaZa\WebDAV Server Engine .NET")) {
          // Picks the wizard folder by the Visual Studio version in the registry root name, e.g.
          // "...\15.0" gives InstallPath + "v5.7.3625\VSWizard15". InstallPath is joined without a
          // separator, so it must end in a backslash. If the key is missing, key is null and the
          // exception is shown by the catch below.
          if (this.ApplicationRegistryRoot.Name.IndexOf("15.0") != -1) path = (string)key.GetValue("InstallPath") + "v5.7.3625\\VSWizard15";
          else if (this.ApplicationRegistryRoot.Name.IndexOf("14.0") != -1) path = (string)key.GetValue("InstallPath") + "v5.7.3625\\VSWizard14";
          else if (this.ApplicationRegistryRoot.Name.IndexOf("12.0") != -1) path = (string)key.GetValue("InstallPath") + "v5.7.3625\\VSWizard12";
          else if (this.ApplicationRegistryRoot.Name.IndexOf("11.0") != -1) path = (string)key.GetValue("InstallPath") + "v5.7.3625\\VSWizard11";
          else path = (string)key.GetValue("5.7.3625");
        }

        // Only the fallback branch can give null here; the other branches always produce a string.
        if (path == null) {
          System.Windows.Forms.MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\GalsaZa\\WebDAV Server Engine .NET key: 5.7.3625" + Environment.NewLine + "Please reinstall.", "GalsaZa WebDAV Wizard");
          return;
        }

        string asmPath = Path.Combine(path, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");

        if (!System.IO.File.Exists(asmPath)) {
          System.Windows.Forms.MessageBox.Show("Probably GalsaZa WebDAV Server Engine v5.7.3625 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.", "GalsaZa WebDAV Server Engine v5.7.3625");
          return;
        }

        Assembly asmImpl = Assembly.LoadFrom(asmPath);
        Type[] types = asmImpl.GetTypes();
        // Every type in the wizard assembly whose name matches the prefix and ends in "Connect" is
        // created and called, so more than one matching type would run the wizard more than once.
        foreach (Type type in types) {
          if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
            RunMethod(type, "RunVsix", ((sender as OleMenuCommand).CommandID.ID));
        }
      }
      catch (Exception exc) {
        System.Windows.Forms.MessageBox.Show(exc.ToString());

      }
    }

    private void RunMethod(Type t, String methodName, int commandId) {
      MethodInfo method = t.GetMethod(methodName);
      object connect = Activator.CreateInstance(t);
      // Passes the wizard a command name string, not the numeric ID; any ID other than the WebDAV
      // one maps to CalDAV/CardDAV.
      method.Invoke(connect, new object[] { Package.GetGlobalService(typeof(DTE)) as DTE2, (commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl) ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
    }

    private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e) {
      OleMenuCommand menuCommand = sender as OleMenuCommand;
      if (null != menuCommand) {
        // Visual Studio calls this each time the menu is shown, so the menu entry is disabled for
        // any project status other than WebDavCanBeAdded.
        menuCommand.Enabled = WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded;
      }
    }

    private ProjectStatus WebDavCanBeAdded() {
      DTE2 dte = (DTE2)GetService(typeof(DTE));
      Project project = getActiveProject(dte);
      if (project != null) return GetProjectStatus(project, dte);
      // No project could be found, so the status is treated as a wrong project type.
      return ProjectStatus.WrongProjectType; // in case project is not in the list      
    }

    private Project getActiveProject(DTE2 dte) {
      Array projectsArray = dte.ActiveSolutionProjects as Array;
      if (projectsArray == null || projectsArray.Length == 0) {
        //In VS2008 ActiveSolutionProjects become empty some time after the active project in Solution Explorer was changed and re-opening of the solution
        //Replacing with the statup project
        projectsArray = dte.Solution.SolutionBuild.StartupProjects as Array;
        if (projectsArray == null || projectsArray.Length == 0) {
          //If the startup project was not set (e.g. website projects), take the 1st item in SolutionExplorer
          Projects projects = dte.Solution.Projects;
          if (projects == null || projects.Count == 0) return null;
          // Uses Item(1) for the first project.
          return projects.Item(1);
        }
        return dte.Solution.Item(projectsArray.GetValue(0)); // a startup project is named by its unique name
      }
      return projectsArray.GetValue(0) as Project;
    }

    public static ProjectStatus GetProjectStatus(EnvDTE.Project project, EnvDTE80.DTE2 dte) {

      List<Guid> projectTypeGuids = GetProjectTypeGuids(project);
      // If the solution lookup fails, the GUID list is empty and the project counts as the wrong
      // type.
      if (!projectTypeGuids.Contains(EnvDTEProjectType.WebSite) && !projectTypeGuids.Contains(EnvDTEProjectType.WebApplication)) {
        return ProjectStatus.WrongProjectType;
      }

      // The web site project kind; the language check below is skipped when CodeModel is null.
      if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") {
        if (project.CodeModel != null && project.CodeModel.Language != "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") // C#
          return ProjectStatus.WrongLanguage;
        if (Directory.Exists(project.FullName)) {
          //Web site in File System
          string binPath = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
          if (File.Exists(Path.Combine(binPath, "GalsaZa.WebDAV.Server.dll"))) {
            return ProjectStatus.WebDavAlreadyAdded;
          }
        } else {
          //Website in HTTP
          //Find references in the solution
          string[] slnLines = File.ReadAllLines(dte.Solution.FullName);
          foreach (string line in slnLines) {
            if (line.Contains("SlnRelativePath")) {
              // Takes the text between the first pair of double quotes on the line.
              string slnRelativePath = line.Split('"')[1];
              string siteFolder = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), slnRelativePath);
              if (Directory.EnumerateFiles(siteFolder, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any()) return ProjectStatus.WebDavAlreadyAdded;
            }
          }
        }
        return ProjectStatus.WebDavCanBeAdded;
      }
      else if(project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") {
        if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
        //C# project either in file system or in HTTP
        //Find references in the project
        //{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC} is a C# project guid
        //{F184B08F-C81C-45F6-A57F-5ABD9991F28F} is a VB project guid
        bool noWebReference = true;
        VSLangProj.VSProject prj = (VSLangProj.VSProject)project.Object;
        foreach (VSLangProj.Reference reference in prj.References) {
          if (reference.Name == "GalsaZa.WebDAV.Server") {
            return ProjectStatus.WebDavAlreadyAdded;
          }
          // The implementation can be added only to projects that reference System.Web or System.Web.Mvc
          if(reference.Name == "System.Web" || reference.Name == "System.Web.Mvc") {
            noWebReference = false;
          }
        }
        // A C# project with neither reference falls through to WrongProjectType.
        if (!noWebReference) return ProjectStatus.WebDavCanBeAdded;
      }
      return ProjectStatus.WrongProjectType;
    }

    ///<summary>Returns project aggregate Guid list </summary>
    public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj) {
      if (proj == null) {
        return null;
      }
      string projectTypeGuids = "";
      IVsSolution solution = null;
      IVsHierarchy hierarchy = null;
      IVsAggregatableProject aggregatableProject = null;
      int result = 0;
      solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
      result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
      if (result == VSConstants.S_OK) {
        if (hierarchy is IVsAggregatableProject) {
          aggregatableProject = (IVsAggregatableProject)hierarchy;
          result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
        }
      }

      // When the project is not aggregatable, the string stays empty and the result is an empty
      // list.
      var guids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        var list = new List<Guid>(guids.Length);
      foreach (var guid in guids)
        list.Add(new Guid(guid));
      return list;
    }

    private static object GetService(object serviceProvider, Type type) {
      return GetService(serviceProvider, type.GUID);
    }

    private static object GetService(object serviceProviderObject, Guid guid) {
      object service = null;
      Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
      IntPtr serviceIntPtr;
      int hr = 0;
      Guid serviceGuid = guid;
      Guid riid = serviceGuid;
      serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
      // The same GUID is used both as the service ID and as the interface ID.
      hr = serviceProvider.QueryService(ref serviceGuid, ref riid, out serviceIntPtr);
      if (hr != VSConstants.S_OK) {
        Marshal.ThrowExceptionForHR(hr);
      } else if (!serviceIntPtr.Equals(IntPtr.Zero)) {
        service = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(serviceIntPtr);
        // Releases the reference returned by QueryService; the object returned by
        // GetObjectForIUnknown keeps its own reference.
        System.Runtime.InteropServices.Marshal.Release(serviceIntPtr);
      }
      return service;
    }
    public static string GetFullPath(EnvDTE.Project project) {
      string fullPath = project.Properties.Item("FullPath").Value.ToString();
      if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase)) {
        fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
      } else {
        // Non-.csproj paths get exactly one trailing backslash, e.g. "C:\site" and "C:\site\" both
        // become "C:\site\".
        fullPath = fullPath.TrimEnd('\\') + '\\';
      }
      return fullPath;
    }
  }

  internal static class EnvDTEProjectType {
    internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
    internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
  }
}
