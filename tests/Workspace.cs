using System;
using System.IO;
using System.Linq;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// A temporary folder in which a test writes the projects that the stand-in opens.
    /// </summary>
    public sealed class Workspace : IDisposable
    {
        public const string WebApplicationGuids = "{349c5851-65df-11da-9384-00065b846f21};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}";
        public const string VBWebApplicationGuids = "{349c5851-65df-11da-9384-00065b846f21};{f184b08f-c81c-45f6-a57f-5abd9991f28f}";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));

        public Workspace()
        {
            Directory.CreateDirectory(Root);
        }

        public string Write(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// An old-style project file with the given type GUIDs and references.
        /// </summary>
        public string Project(string name, string typeGuids, params string[] references)
        {
            return Write(name + "/" + name + ".csproj",
                "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n"
                + "  <PropertyGroup>\n    <ProjectTypeGuids>" + typeGuids + "</ProjectTypeGuids>\n"
                + "    <TargetFrameworkVersion>v4.5.1</TargetFrameworkVersion>\n  </PropertyGroup>\n  <ItemGroup>\n"
                + string.Concat(references.Select(r => "    <Reference Include=\"" + r + "\" />\n"))
                + "  </ItemGroup>\n</Project>\n");
        }

        /// <summary>
        /// A solution file whose only project is the web application "Web".
        /// </summary>
        public string SolutionWithOneWebApplication()
        {
            Project("Web", WebApplicationGuids, "System.Web");
            return Write("Web.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Web\", \"Web\\Web.csproj\", \"{11111111-2222-3333-4444-555555555555}\"\nEndProject\n");
        }

        /// <summary>
        /// Adds the web application "Second" to the solution and makes it the startup project,
        /// which Visual Studio names by its unique name.
        /// </summary>
        public EnvDTE.Project StartupProject(VisualStudioStandIn.Dte dte)
        {
            EnvDTE.Project startup = dte.SolutionModel.Add(Project("Second", WebApplicationGuids, "System.Web")).Object;
            VisualStudioStandIn.StandIn.ModelOf<VisualStudioStandIn.SolutionBuildModel>(dte.Solution.SolutionBuild).StartupProjects = new object[] { startup.UniqueName };
            return startup;
        }

        /// <summary>
        /// Removes a registry key of the current user and then each parent left empty, up to
        /// SOFTWARE.
        /// </summary>
        public static void RemoveKey(string key)
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key, false);
            for (string parent = key.Remove(key.LastIndexOf('\\')); parent.Contains('\\'); parent = parent.Remove(parent.LastIndexOf('\\')))
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(parent))
                    if (k != null && k.SubKeyCount == 0 && k.ValueCount == 0)
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(parent);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
