/*
 * Checks each Vsix package's public GetProjectStatus against projects, web-site folders and a
 * solution written into a Workspace. The same class also checks GetFullPath and the non-public
 * getActiveProject. Packages() supplies the theory data, and PackageType finds the package class
 * in each assembly. Status results are compared by enum name, so no package's enum type is
 * referenced here. AlneVioTests and PackageMenuTests reuse Packages, PackageType and Status.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using VisualStudioStandIn;
using Xunit;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// Job 2: each package enables its commands only for a C# web application or web site that has
    /// no WebDAV server yet.
    /// </summary>
    public class PackageStatusTests
    {
        public static IEnumerable<object[]> Packages()
        {
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            // Sorted by file name so the theory cases keep a stable order.
            return Directory.GetFiles(folder, "GalsaZa.WebDav.Server.Vsix*.dll").OrderBy(f => f)
                .Select(f => new object[] { Path.GetFileNameWithoutExtension(f) });
        }

        /// <summary>
        /// The package class: the type that holds the public GetProjectStatus.
        /// </summary>
        public static System.Type PackageType(string assemblyName)
        {
            // Single throws when no type, or more than one, declares a public static
            // GetProjectStatus.
            return Assembly.Load(assemblyName).GetTypes().Single(t => t.GetMethod("GetProjectStatus", BindingFlags.Public | BindingFlags.Static) != null);
        }

        private static string Status(System.Type package, Dte dte, Project project)
        {
            // ToString on the returned enum gives its name, e.g. "WrongLanguage".
            return package.GetMethod("GetProjectStatus").Invoke(null, new object[] { project, dte.Object }).ToString();
        }

        /// <summary>
        /// The package's status of the first project that Visual Studio has open from path.
        /// </summary>
        public static string Status(System.Type package, string path)
        {
            // Projects are 1-based, so Item(1) is the project or site opened from path.
            Dte dte = Dte.Open(path);
            return Status(package, dte, dte.Solution.Projects.Item(1));
        }

        [Theory]
        [MemberData(nameof(Packages))]
        public void GetProjectStatusTellsWhetherWebDavCanBeAdded(string assemblyName)
        {
            System.Type package = PackageType(assemblyName);
            using (Workspace ws = new Workspace())
            {
                Assert.Equal("WebDavCanBeAdded", Status(package, ws.Project("Web", Workspace.WebApplicationGuids, "System", "System.Web")));
                // A System.Web reference plus a GalsaZa.WebDAV.Server reference with a version is
                // expected to count as added.
                Assert.Equal("WebDavAlreadyAdded", Status(package, ws.Project("Added", Workspace.WebApplicationGuids, "System.Web", "GalsaZa.WebDAV.Server, Version=7.0.0.0")));
                Assert.Equal("WrongProjectType", Status(package, ws.Project("Library", "{fae04ec0-301f-11d3-bf4b-00c04f79efbc}", "System")));
                // The file written for a VB web application is copied under a .vbproj name, which
                // gives WrongLanguage.
                Assert.Equal("WrongLanguage", Status(package, ws.Write("VbWeb/VbWeb.vbproj", File.ReadAllText(ws.Project("VbWeb", Workspace.VBWebApplicationGuids, "System.Web")))));

                ws.Write("VbSite/Default.aspx.vb", "Partial Class _Default\nEnd Class\n");
                // A folder opened as a web site whose code-behind is VB is expected to give
                // WrongLanguage.
                Assert.Equal("WrongLanguage", Status(package, Path.Combine(ws.Root, "VbSite")));

                ws.Write("Site/Default.aspx.cs", "public partial class _Default {}\n");
                Assert.Equal("WebDavCanBeAdded", Status(package, Path.Combine(ws.Root, "Site")));
                // A zero-byte dll of that name in the site's bin folder is enough for
                // WebDavAlreadyAdded.
                ws.Write("Site/bin/GalsaZa.WebDAV.Server.dll", "");
                Assert.Equal("WebDavAlreadyAdded", Status(package, Path.Combine(ws.Root, "Site")));

                ws.Write("Remote/App_Code/Deep/bin/GalsaZa.WebDAV.Server.dll", "");
                string sln = ws.Write("Remote.sln",
                    "Project(\"{E24C65DC-7377-472B-9ABA-BC803B73C61A}\") = \"Remote\", \"http://localhost/Remote\", \"{11111111-2222-3333-4444-555555555555}\"\n"
                    + "\tProjectSection(WebsiteProperties) = preProject\n\t\tSlnRelativePath = \"Remote\\\"\n\tEndProjectSection\nEndProject\n");
                // The solution entry has an http URL and SlnRelativePath "Remote\"; a dll in a bin
                // folder nested deep under that site is expected to yield WebDavAlreadyAdded.
                Assert.Equal("WebDavAlreadyAdded", Status(package, sln));
            }
        }

        [Theory]
        [MemberData(nameof(Packages))]
        public void GetFullPathGivesTheProjectFileOrTheSiteFolder(string assemblyName)
        {
            MethodInfo getFullPath = PackageType(assemblyName).GetMethod("GetFullPath");
            using (Workspace ws = new Workspace())
            {
                string projectFile = ws.Project("Web", Workspace.WebApplicationGuids, "System.Web");
                Assert.Equal(projectFile, getFullPath.Invoke(null, new object[] { Dte.Open(projectFile).Solution.Projects.Item(1) }));

                string site = Path.Combine(ws.Root, "Site");
                Directory.CreateDirectory(site);
                // For a site, the expected value is the folder, then the separator, then a
                // backslash; on Windows "C:\w\Site" gives "C:\w\Site\\".
                Assert.Equal(site + Path.DirectorySeparatorChar + "\\", getFullPath.Invoke(null, new object[] { Dte.Open(site).Solution.Projects.Item(1) }));
            }
        }

        [Theory]
        [MemberData(nameof(Packages))]
        public void WithNoActiveProjectTheStartupProjectOrElseTheFirstIsTaken(string assemblyName)
        {
            System.Type package = PackageType(assemblyName);
            using (Workspace ws = new Workspace())
            {
                Dte dte = Dte.Open(ws.SolutionWithOneWebApplication());
                // getActiveProject is an instance method, so an instance is made without running
                // the package's constructor; its fields keep their default values.
                object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(package);
                MethodInfo getActiveProject = package.GetMethod("getActiveProject", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Same(dte.Solution.Projects.Item(1), getActiveProject.Invoke(instance, new object[] { dte.Object }));
                // As in AlneVioTests, ws.StartupProject(dte) is evaluated before this second call
                // to getActiveProject.
                Assert.Same(ws.StartupProject(dte), getActiveProject.Invoke(instance, new object[] { dte.Object }));
            }
        }
    }
}
