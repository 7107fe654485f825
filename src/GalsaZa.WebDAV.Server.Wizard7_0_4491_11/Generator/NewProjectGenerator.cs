/*
 * Builds a new WebDAV or CalDAV/CardDAV server project from the sample model and, when a Visual
 * Studio automation object is supplied, places it in a solution. The constructor fills the
 * inherited Params from its arguments and from Config paths, choosing the connection string and
 * feature flags by hosting type and by the CalDAV switch. Generate then hands Params to
 * TemplateProcessor, optionally runs npm, patches the generated project file and adds it to the
 * solution. When automation cannot add the project, AddNewProject edits the .sln text directly
 * using the two template constants. Progress and rollback messages go from the processor to a
 * StepFinal view when one is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;

using System.IO;
using System.Text;
using System.Xml;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;


namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator
{
    /// <summary>
    /// Generates a new WebDAV or CalDAV/CardDAV server project.
    /// </summary>
    public class NewProjectGenerator : GeneratorBase
    {
        /// <summary>
        /// Visual Studio automation object; when it is null, solution creation, adding the project
        /// and the IIS debug settings in Generate are all skipped.
        /// </summary>
        private readonly DTE dte;
        /// <summary>
        /// Null or empty means no solution name was given: the solution file name is then derived
        /// from the project name, and the solution sits in the output folder itself instead of its
        /// parent.
        /// </summary>
        private readonly string solutionName;
        /// <summary>
        /// Appended right after the solution's Global line; each [PUT-GUID-HERE] becomes the new
        /// project's instance GUID, so the Debug and Release configurations map to that project.
        /// </summary>
        private const string globalSectionPart = @"    GlobalSection(SolutionConfigurationPlatforms) = preSolution
		Debug|Any CPU = Debug|Any CPU
		Release|Any CPU = Release|Any CPU
	EndGlobalSection
	GlobalSection(ProjectConfigurationPlatforms) = postSolution
		{[PUT-GUID-HERE]}.Debug|Any CPU.ActiveCfg = Debug|Any CPU
		{[PUT-GUID-HERE]}.Debug|Any CPU.Build.0 = Debug|Any CPU
		{[PUT-GUID-HERE]}.Release|Any CPU.ActiveCfg = Release|Any CPU
		{[PUT-GUID-HERE]}.Release|Any CPU.Build.0 = Release|Any CPU
	EndGlobalSection";

        /// <summary>
        /// Written just before the Global line: [PROJECT-GUID] is the type GUID read from the
        /// project file, [PROJ-NAME] the project name, [PROJ-PATH] its solution-relative path, and
        /// [PUT-GUID-HERE] the same instance GUID used in the global section.
        /// </summary>
        private const string projPart = @"Project(""{[PROJECT-GUID]}"") = ""[PROJ-NAME]"", ""[PROJ-PATH]"", ""{[PUT-GUID-HERE]}""
EndProject";


        /// <summary>
        /// Holds the view passed to Generate when that view is a StepFinal; while it is null,
        /// StepForward and RollBackStep do nothing.
        /// </summary>
        private StepFinal stepFinal;
        
        /// <summary>
        /// Constructs generator.
        /// </summary>
        public NewProjectGenerator(DTE dte,string projectName, string projectPath, string solutionName, string targetFramework, string license, HostingEnvironment hosting, LanguageType languageType, bool isCalDav)
        {
            this.solutionName = solutionName;

            
            this.dte = dte; //can be null

            Params.Hosting = hosting;
            Params.Language = languageType;
            Params.PackageVersionName = "7.0.4491-Beta";

            Params.ProjectName = projectName;

            Params.OutputDir = projectPath;

            Params.License = license;
            // The packages folder is a sibling of the project folder, e.g. C:\Work\Site gives
            // C:\Work\Site\..\packages.
            Params.PackagesFolder = projectPath + @"\..\packages";

            Params.PathToGalsaZaCollabDll = Config.PathToGalsaZaCollabDll;
            Params.PathToGalsaZaWebDavDll = Config.PathToGalsaZaWebDavDll;
            Params.PathToRefactoringEssentialsDll = Config.PathToRefactoringEssentialsDll;  
            // Tools are found two folder levels above the calling assembly's folder, the same base
            // Config uses for its DLL paths.
            Params.PathToNugetExe = string.Format(@"{0}\..\..\Tools\nuget.exe", Config.PathToCallingAssembly);
            Params.PathToConverterExe = string.Format(@"{0}\..\..\Tools\GalsaZa.ConvertToVB.exe", Config.PathToCallingAssembly); 
            Params.ProjectRootFolder = projectPath;
            Params.AuthStorage = AuthenticationStorage.Web_config;
            Params.SampleModelPath = Config.SampleModelPath;

            Params.LogPath = Path.Combine(projectPath,@"App_Data\WebDav\Logs");
            Params.GenerateStorage = true;
            Params.TargetFramework = targetFramework;
            // The null-conditional keeps construction working without Visual Studio; the version
            // is then null.
            Params.VisualStudioVersion = dte?.Version;
            Params.BuildType = BuildType.Release;
 
            if (Params.Hosting == HostingEnvironment.LocalHost)
            {
                // Local hosting gets a free TCP port and a LocalDB instance database.
                Params.SamplePort = WizardUtil.GetFreeTcpPort(Params);
                Params.SqlConnectionString = @"Server=(localdb)\\mssqllocaldb;Database=WebDav;Trusted_Connection=True;MultipleActiveResultSets=true";
            }
            else
            {
                // Other hosting types attach an .mdf file from the data directory; the server
                // instance depends on whether Params reports Visual Studio 2010.
                Params.SqlConnectionString = Params.IsVisualStudio2010
                    ? @"data source=.\SQLEXPRESS;Integrated Security=SSPI;"+
                                              @"AttachDBFilename=|DataDirectory|\WebDav\DB\webdav.mdf;"+
                                              @"User Instance=true"
                    : @"Server=(localdb)\v11.0;Integrated Security=SSPI;AttachDbFileName=|DataDirectory|"+
                                              @"\WebDav\DB\WebDav.mdf";
                if (Params.Hosting == HostingEnvironment.Azure)
                {
                    // Azure moves the database under App_Data and replaces the |DataDirectory|
                    // token with the literal project root, e.g. root C:\Site turns
                    // |DataDirectory|\WebDav\DB\WebDav.mdf into
                    // C:\Site\App_Data\WebDav\DB\WebDav.mdf.
                    Params.SqlConnectionString = Params.SqlConnectionString.Replace(@"\WebDav\", @"\App_Data\WebDav\");
                    Params.SqlConnectionString = Params.SqlConnectionString.Replace(@"|DataDirectory|", Params.ProjectRootFolder);
                }
            }

            // CalDAV mode enables CalDAV, CardDAV and ACL with file-system storage under
            // App_Data\WebDav\Repository and disables Class 2 and Microsoft extensions; plain
            // WebDAV mode only adds WebSockets and DASL to the ProcessingParams defaults.
            if (isCalDav)
            {
                Params.CalDav = true;
                Params.CardDav = true;
                Params.ACL = true;
                Params.Class2 = false;
                Params.MicrosoftExtensions = false;
                Params.Storage = StorageType.File_system;
                Params.AuthenticationType = AuthenticationType.Application;
                Params.RepositoryPath = Path.Combine(Params.OutputDir, @"App_Data\WebDav\Repository");
                Params.PopulateWithSampleData = false;
                Params.AddCustomGetHandler = true;//add HTML content handler (Required to copy and paste address).
            }
            else
            {
                Params.WebSockets = true;
                Params.DASL = true;
            }
            
        }

        /// <summary>
        /// Same as StepForward but prefixes the message with a minus sign; both post through
        /// BeginInvoke, so generation does not wait for the view to update.
        /// </summary>
        private void RollBackStep(string message)
        {
            stepFinal?.BeginInvoke(new Action<string>(stepFinal.Forward), "-" + message);
        }

        private void StepForward(string message)
        {
            stepFinal?.BeginInvoke(new Action<string>(stepFinal.Forward), message);
        }

        /// <summary>
        /// Execute generation.
        /// Before this step, all parameters of this class must be filled.
        /// </summary>
        /// <returns>false if generation was cancelled.</returns>
        public override bool Generate(object view)
        {
            // Reset on each call so a failure from an earlier run is not reported again.
            NpmCommandFailed = false;
            //generate
            TemplateProcessor processor = new TemplateProcessor();

            // Without a view the processor events are never subscribed, so progress and rollback
            // messages are not shown.
            if (view != null) //debug
            {
                stepFinal = view as StepFinal;
                processor.OnMessage += StepForward;
                processor.OnRollback += RollBackStep;
            }

            // On any exception the processor first undoes its partial output, then the original
            // exception is rethrown with its stack trace intact.
            try
            {
                processor.ProcessTemplate(Params);
            }
            catch
            {
                processor.RollBack(); //before throwing exception
                throw;
            }

            // npm runs only for a plain WebDAV project with the custom GET handler; CalDAV
            // projects set that handler but skip this step. With root C:\Site\ the prefix becomes
            // "C:\Site\wwwroot\js", and "& exit" closes cmd once npm finishes.
            if (Params.AddCustomGetHandler && !Params.CalDav && !Params.CardDav)
            {
                StepForward("Getting client scripts from npm");
                string cmdArgs;
                cmdArgs = @"npm install webdav.client --prefix """ + Params.ProjectRootFolder.TrimEnd('\\') + @"\wwwroot\js"" & exit";
                // Any nonzero exit code sets NpmCommandFailed; the third argument is true only for
                // release builds.
                NpmCommandFailed = 0 != processor.ExecuteCommand("cmd.exe", cmdArgs, Params.BuildType == BuildType.Release);
            }

            //in visual studio
            //add project to solution
            //--------------------           
            string solutionFile = GetSolutionFileName(solutionName, Params.ProjectName);
            // A solution is created only when the IDE has no projects open; its folder follows
            // oneFolderHigher, so a named solution goes one level above the output folder.
            if (dte != null && dte.Solution.Projects.Count < 1)
            {
                dte.Solution.Create(oneFolderHigher(Params.OutputDir, solutionName),solutionFile);
            }
            // E.g. project name Site in C# gives <root>\Site.csproj; any other language gives
            // Site.vbproj.
            string projectFile = Path.Combine(Params.ProjectRootFolder,Params.ProjectName +
                (Params.Language == LanguageType.CSharp ? ".csproj": ".vbproj"));
               
            if (Params.Language == LanguageType.CSharp) 
            {
                // Only C# projects get the property group and import changes; VB project files are
                // left as generated.
                ConvertProjectTo2012(projectFile, Params);
            }
            // The hosting process is disabled only for Azure projects under Visual Studio 2013.
            if (Params.IsVisualStudio2013 && Params.Hosting == HostingEnvironment.Azure)
                DisableVSHostingProcess(projectFile);
            //--------------------
            if (dte != null)
            {
                // If automation refuses the project, the solution is saved to disk and
                // AddNewProject edits its text directly.
                try
                {
                    dte.Solution.AddFromFile(projectFile, false);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    //http://stackoverflow.com/questions/20007487/add-a-project-to-a-non-existing-sln-like-devenv-sln-projectpath-doesnt-work
                    string totalPath = Path.Combine(oneFolderHigher(Params.OutputDir,solutionName), solutionFile);

                    //This should be case for: After unit test runs. First test creates  new project.
                    dte.Solution.SaveAs(totalPath);//solution
                    AddNewProject(totalPath, projectFile, Params.ProjectName);


                }

                //on debug project run
                if (Params.Hosting == HostingEnvironment.IIS)
                {
                    // COM collections are 1-based. This takes the last project, the one just added.
                    Project proj = dte.Solution.Projects.Item(dte.Solution.Projects.Count);
                    // Only IIS hosting changes the debug start action and opens Web.config in a
                    // text view, both on the project found at the last index.
                    proj.Properties.Item("WebApplication.DebugStartAction").Value = 1;
                    ProjectItem webConfig = proj.ProjectItems.Item("Web.config");
                    webConfig.Open(Constants.vsViewKindTextView);
                    //not to wait
                }
                
            }
                       
            return true;
        }

        /// <summary>
        /// Scans every PropertyGroup with a Condition in the MSBuild 2003 namespace; in those whose
        /// condition mentions Debug it sets UseVSHostingProcess to false, appending the element in
        /// that namespace when absent. Finding the element already present in a Debug group ends
        /// the whole scan, so later groups stay unchanged.
        /// </summary>
        private void DisableVSHostingProcess(string projectFile)
        {
            const string ns = "http://schemas.microsoft.com/developer/msbuild/2003";
            XmlDocument doc = new XmlDocument();
            // External resources such as DTDs are not resolved while loading the project file.
            doc.XmlResolver = null;
            doc.Load(projectFile);
            List<XmlElement> elements = new List<XmlElement>();
            //Define the namespace and path used to find the element(s).
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("x", ns);
            // Matches are copied into a list before any element is changed.
            elements.AddRange(doc.SelectNodes("//x:PropertyGroup[@Condition]", nsManager).Cast<XmlElement>());
            foreach (XmlElement element in elements)
            {
                string config = element.Attributes["Condition"].Value;
                if (config.Contains("Debug"))
                {
                    bool exist = false;
                    foreach (XmlElement node in element.ChildNodes)
                        if (node.Name == "UseVSHostingProcess")
                        {
                            node.InnerText = "false";
                            exist = true;
                            break;
                        }
                    if (exist)
                        break;
                    XmlElement newNode = doc.CreateElement("UseVSHostingProcess", ns);
                    newNode.InnerText = "false";
                    element.AppendChild(newNode);
                }
            }
            doc.Save(projectFile);
        }

        /// <summary>
        /// Rewrites the C# project line by line from a temporary copy: it inserts the
        /// VisualStudioVersion/VSToolsPath property group before the Microsoft.CSharp.targets
        /// import line and disables the v10.0 WebApplication.targets import.
        /// </summary>
        private static void ConvertProjectTo2012(string projectFile, ProcessingParams param)
        {
            const string propertyGroup =
@"  <PropertyGroup>
    <VisualStudioVersion Condition=""'$(VisualStudioVersion)' == ''"">10.0</VisualStudioVersion>
    <VSToolsPath Condition=""'$(VSToolsPath)' == ''"">$(MSBuildExtensionsPath32)\Microsoft\VisualStudio\v$(VisualStudioVersion)</VSToolsPath>
  </PropertyGroup>";
                //C#:
                string tmpPath = projectFile + "copy";

                // The original is moved aside so the rewritten file can take its name; the copy is
                // deleted only after both streams have closed.
                File.Move(projectFile,tmpPath);

                using (StreamReader reader = new StreamReader(tmpPath))
                {
                    using (StreamWriter writer = new StreamWriter(projectFile, false, Encoding.UTF8))
                    {
                        while (!(reader.Peek() < 0))
                        {
                            string line = reader.ReadLine();
                            
                            //In VS2010 project import is:
                            //<Import Project="$(MSBuildExtensionsPath)\Microsoft\VisualStudio\v10.0\
                            //   WebApplications\Microsoft.WebApplication.targets" />
                            //For VS2012 we need:
    //<VisualStudioVersion Condition="" '$(VisualStudioVersion)' == '' "">10.0</VisualStudioVersion>
    //<VSToolsPath Condition="" '$(VSToolsPath)' == '' "">
    //      $(MSBuildExtensionsPath32)\Microsoft\VisualStudio\v$(VisualStudioVersion)
    //</VSToolsPath>
 

                            if (line.Contains(@"<Import Project=""$(MSBuildToolsPath)\Microsoft.CSharp.targets"" />"))
                            {
                                writer.WriteLine(propertyGroup);
                            }
                            if (line.Contains("v10.0\\WebApplications\\Microsoft.WebApplication.targets"))
                            {
                                // E.g. ...Microsoft.WebApplication.targets" /> becomes
                                // ...Microsoft.WebApplication.targets" Condition="false" />.
                                line = line.Replace(@".targets"" />", @".targets"" Condition=""false"" />");
                            }
                            // Writing stops at the line holding </Project>, which is written
                            // without a trailing newline; any lines after it are dropped.
                            if (line.Contains("</Project>"))
                            {
                                writer.Write(line);
                                break;
                            }
                            writer.WriteLine(line);

                        }
                    }
                }
                File.Delete(tmpPath);
        }


        /// <summary>
        /// Converts the project files to the supported by Visual Studio 2010 format if needed and adds new projet
        /// to existed solution. 
        /// It is a workaround for EnvDTE.Solution.AddFromFile(projectFile) method. This method automatically 
        /// upgrades project file format version.
        /// </summary>
        /// <param name="solutionFile">The path to solution file</param>
        /// <param name="projectFile">The path to project file</param>
        /// <param name="projName">
        /// Project name used in solution file to name project and 
        /// used as root namespace and assembly name in the csproj/vbproj
        /// </param>
        private static void AddNewProject(string solutionFile, string projectFile, string projName)
        {
            // Works like ConvertProjectTo2012: the solution is moved to a temporary copy,
            // rewritten line by line into its original name, and the copy is deleted at the end.
            string tmpPath = solutionFile + "copy";
            //add project to existed solution
            File.Move(solutionFile,tmpPath);

            // Instance GUID for the project inside the solution, uppercased; the same value goes
            // into the project entry and every configuration line.
            string projectGuid = Guid.NewGuid().ToString().ToUpper();

            using (StreamReader reader = new StreamReader(tmpPath))
            {
                using (StreamWriter writer = new StreamWriter(solutionFile,false,Encoding.UTF8))
                {
                    while (!(reader.Peek() < 0))
                    {
                        string line = reader.ReadLine();

                        //insert project info
                        if (line.Equals("Global"))
                        {
                            // The project entry is written before the Global line, and the
                            // configuration sections directly after it, both while the Global line
                            // is processed.
                            string part = projPart.Replace("[PROJECT-GUID]", DetectProjGuid(projectFile));
                            part = part.Replace("[PROJ-NAME]", projName);
                            part = part.Replace("[PROJ-PATH]", GetShortPath(solutionFile, projectFile));
                            writer.WriteLine(part.Replace("[PUT-GUID-HERE]", projectGuid));
                            line += Environment.NewLine + globalSectionPart.Replace("[PUT-GUID-HERE]", projectGuid);
                        }
                        //insert build config

                        writer.WriteLine(line); //then 
                       
                    }
                }
            }

            File.Delete(tmpPath);
        }

        /// <summary>
        /// Returns solution relative path
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <param name="projectFile">full project path</param>
        /// <returns>solution relative path</returns>
        private static string GetShortPath(string solutionFile, string projectFile)
        {
            // E.g. solution C:\Work\WebDavSolution.sln and project C:\Work\Site\Site.csproj give
            // Site\Site.csproj; the directory text is removed wherever it occurs in the path.
            string solutionDir = Path.GetDirectoryName(solutionFile);
            projectFile = projectFile.Replace(solutionDir,"");
            return projectFile.TrimStart('\\');
        }

        /// <summary>
        /// Returns the last GUID on the first line that ends a ProjectTypeGuids element, without
        /// braces and uppercased; e.g. &lt;ProjectTypeGuids&gt;{A};{B}&lt;/ProjectTypeGuids&gt;
        /// yields B. Returns null when no such line exists.
        /// </summary>
        private static string DetectProjGuid(string projectFile)
        {
            using (StreamReader reader = new StreamReader(projectFile))
            {
                while (!(reader.Peek() < 0))
                {
                    string line = reader.ReadLine();
                    if (line.Contains("}</ProjectTypeGuids>"))
                    {
                        int openBrace = line.LastIndexOf('{');
                        int closeBrace = line.LastIndexOf('}');
                        return line.Substring(openBrace + 1, closeBrace - openBrace - 1).ToUpper();
                    }
                }
            }
            return null;
        }

        private string oneFolderHigher(string folder, string solutName)
        {
            // With a solution name the solution lives in the parent of folder; otherwise it shares
            // folder with the project.
            if (!string.IsNullOrEmpty(solutName))
            {
                return Path.GetDirectoryName(folder);
            }
            return folder;
        }

        private string GetSolutionFileName(string solutName, string projectName)
        {
            if (!string.IsNullOrEmpty(solutName))
            {
                return solutName + ".sln";
            }
            // Without a solution name, trailing digits of the project name are kept: Site12 gives
            // WebDavSolution12.sln, while Site gives WebDavSolution.sln.
            if (char.IsDigit(projectName[projectName.Length-1]))
            {
                int i = projectName.Length - 1;
                // The loop stops at the last non-digit; when every character is a digit, i ends at
                // -1 and the whole name is used.
                for (; i >= 0; i--)
                {
                    if (!char.IsDigit(projectName[i]))
                        break;
                }
                return "WebDavSolution" + projectName.Substring(i + 1) + ".sln";
            }
            return "WebDavSolution.sln";
        }
    }
}
