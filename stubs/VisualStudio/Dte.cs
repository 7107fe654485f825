// Stand-in for Visual Studio (see StandIn.cs): the DTE object and its solution.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    public class Dte
    {
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        public readonly DTE2 Object;
        public readonly SolutionModel SolutionModel;

        public Dte(string version = "15.0")
        {
            Version = version;
            Object = StandIn.Create<DTE2>(this, typeof(DTE), typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
            SolutionModel = new SolutionModel(this);
            Solution = SolutionModel.Object;
            ActiveSolutionProjects = new object[0];
            // Only these two command bars exist in this stub, while Visual Studio has many more.
            CommandBarsModel.Add("Project");
            CommandBarsModel.Add("Web Project Folder");
        }

        /// <summary>
        /// Visual Studio as it stands with path open: a .sln with its projects, or a project file
        /// or web-site folder alone, which is then the active project.
        /// </summary>
        public static Dte Open(string path, string version = "15.0")
        {
            Dte dte = new Dte(version);
            if (path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
                dte.SolutionModel.Open(path);
            else
                dte.ActiveSolutionProjects = new object[] { dte.SolutionModel.Add(path).Object };
            return dte;
        }

        public string Version { get; set; }

        public Solution Solution { get; private set; }

        /// <summary>The command bars: "Project" and "Web Project Folder".</summary>
        public readonly CommandBarsModel CommandBarsModel = new CommandBarsModel();

        public object CommandBars { get { return StandIn.Create<Microsoft.VisualStudio.CommandBars.CommandBars>(CommandBarsModel); } }

        public object ActiveSolutionProjects { get; set; }

        /// <summary>
        /// OLE IServiceProvider: IVsSolution, asked for by its interface GUID as the packages do.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (guidService != typeof(IVsSolution).GUID)
                return E_NOINTERFACE;
            ppvObject = Marshal.GetIUnknownForObject(StandIn.Create<IVsSolution>(SolutionModel));
            return 0;
        }
    }

    public class SolutionModel
    {
        private readonly Dte dte;
        public readonly Solution Object;
        public readonly ProjectsModel ProjectsModel = new ProjectsModel();

        public SolutionModel(Dte dte)
        {
            this.dte = dte;
            Object = StandIn.Create<Solution>(this);
            Projects = StandIn.Create<Projects>(ProjectsModel);
            SolutionBuild = StandIn.Create<SolutionBuild>(new SolutionBuildModel());
            FullName = "";
        }

        public string FullName { get; set; }

        public Projects Projects { get; private set; }

        public SolutionBuild SolutionBuild { get; private set; }

        /// <summary>Solution.Item: a project by its 1-based index or its unique name.</summary>
        public Project Item(object index)
        {
            return ProjectsModel.Item(index);
        }

        /// <summary>
        /// Reads the projects of a .sln; a web site's entry gives its SlnRelativePath folder.
        /// </summary>
        public void Open(string solutionFile)
        {
            FullName = Path.GetFullPath(solutionFile);
            string folder = Path.GetDirectoryName(FullName);
            Regex entry = new Regex(@"^Project\(""\{(?<type>[^}]+)\}""\)\s*=\s*""[^""]*"",\s*""(?<path>[^""]*)""");
            ProjectModel site = null;
            foreach (string line in File.ReadAllLines(FullName))
            {
                Match m = entry.Match(line);
                if (m.Success && !m.Groups["type"].Value.Equals("2150E333-8FDC-42A3-9474-1A3956D46DE8", StringComparison.OrdinalIgnoreCase))
                {
                    string path = m.Groups["path"].Value;
                    site = Add(path.Contains("://") ? path : Path.Combine(folder, path.Replace('\\', Path.DirectorySeparatorChar)));
                }
                else if (site != null && line.Contains("SlnRelativePath"))
                    site.SiteFolder = Path.Combine(folder, line.Split('"')[1].Replace('\\', Path.DirectorySeparatorChar));
            }
        }

        public ProjectModel Add(string path)
        {
            ProjectModel project = new ProjectModel(dte, path);
            ProjectsModel.Items.Add(project.Object);
            return project;
        }

        /// <summary>Solution.Create: a new, empty solution, written at once.</summary>
        public void Create(string Destination, string Name)
        {
            ProjectsModel.Items.Clear();
            SaveAs(Path.Combine(Destination, Name));
        }

        /// <summary>Solution.AddFromFile: the project joins the solution and its file.</summary>
        public Project AddFromFile(string FileName, bool Exclusive)
        {
            // Exclusive is ignored here, so the project always joins the open solution and the
            // .sln is rewritten at once; in Visual Studio, true closes the current solution first.
            Project project = Add(FileName).Object;
            if (FullName != "")
                SaveAs(FullName);
            return project;
        }

        /// <summary>Solution.SaveAs: writes the solution file with its projects.</summary>
        public void SaveAs(string FileName)
        {
            FullName = Path.GetFullPath(FileName);
            string folder = Path.GetDirectoryName(FullName) + Path.DirectorySeparatorChar;
            StringBuilder sln = new StringBuilder("Microsoft Visual Studio Solution File, Format Version 12.00\r\n");
            foreach (Project project in ProjectsModel.Items)
            {
                string path = project.FullName.StartsWith(folder) ? project.FullName.Substring(folder.Length) : project.FullName;
                // Each save gives every project a new GUID and writes an empty Global section,
                // unlike Visual Studio, which keeps a project's GUID and writes its
                // configurations.
                sln.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{{{3}}}\"\r\nEndProject\r\n",
                    project.Kind.ToUpper(), project.Name, path.Replace(Path.DirectorySeparatorChar, '\\'), Guid.NewGuid().ToString().ToUpper());
            }
            sln.Append("Global\r\nEndGlobal\r\n");
            File.WriteAllText(FullName, sln.ToString());
        }

        /// <summary>
        /// IVsSolution.GetProjectOfUniqueName: the hierarchy of a project, which is also its
        /// IVsAggregatableProject.
        /// </summary>
        public int GetProjectOfUniqueName(string uniqueName, out IVsHierarchy hierarchy)
        {
            Project project = ProjectsModel.Items.FirstOrDefault(p => p.UniqueName == uniqueName);
            hierarchy = project == null ? null
                : StandIn.Create<IVsHierarchy>(StandIn.ModelOf<ProjectModel>(project), typeof(IVsAggregatableProject));
            return project == null ? unchecked((int)0x80004005) : 0;
        }
    }

    public class ProjectsModel : Collection<Project>
    {
        protected override string NameOf(Project item)
        {
            return item.UniqueName;
        }
    }

    public class SolutionBuildModel
    {
        public object StartupProjects { get; set; }
    }
}
