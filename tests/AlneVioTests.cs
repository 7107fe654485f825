using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlneVio;
using AlneVio.Commands;
using AlneVio.Helpers;
using EnvDTE;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard;
using Microsoft.VisualStudio.TemplateWizard;
using VisualStudioStandIn;
using Xunit;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// Jobs 8 and 9: the newer package's commands, its template wizard and SDK-style web projects.
    /// </summary>
    [Collection("Registry and windows")]
    public class AlneVioTests
    {
        /// <summary>
        /// Resolved from the test binaries' folder by climbing four levels, so a change in the
        /// output folder's depth breaks every test here that reads a template or Menus.vsct.
        /// </summary>
        private static readonly string Templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/AlneVio/ProjectTemplates");

        /// <summary>
        /// Each call opens the file afresh, so the status reflects what is on disk at that moment,
        /// including anything a generator has just written.
        /// </summary>
        private static ProjectStatus Status(string projectFile)
        {
            Dte dte = Dte.Open(projectFile);
            return DTEHelper.GetProjectStatus(dte.Solution.Projects.Item(1), (DTE)dte.Object);
        }

        [Fact]
        public void SdkStyleWebProjects()
        {
            using (Workspace ws = new Workspace())
            {
                // An Sdk.Web project with no GalsaZa package reference is expected to be addable.
                string core = ws.Write("Core/Core.csproj", "<Project Sdk=\"Microsoft.NET.Sdk.Web\">\n  <PropertyGroup>\n    <TargetFramework>net8.0</TargetFramework>\n  </PropertyGroup>\n</Project>\n");
                Assert.Equal(ProjectStatus.WebDavCanBeAdded, Status(core));
                // Params.IsNetCore must come out true for Sdk.Web. Generate(null) then writes into
                // the project, which the following status check sees as WebDavAlreadyAdded.
                AddToExistingProjectGenerator generator = new AddToExistingProjectGenerator(Dte.Open(core).Solution.Projects.Item(1), "licence text", false, "");
                Assert.True(generator.Params.IsNetCore);
                generator.Generate(null);
                Assert.Equal(ProjectStatus.WebDavAlreadyAdded, Status(core));

                // A PackageReference to GalsaZa.Server alone, with no other change, is expected to
                // count as already added.
                Assert.Equal(ProjectStatus.WebDavAlreadyAdded, Status(ws.Write("Added/Added.csproj",
                    "<Project Sdk=\"Microsoft.NET.Sdk.Web\">\n  <ItemGroup>\n    <PackageReference Include=\"GalsaZa.Server\" Version=\"1.0.0\" />\n  </ItemGroup>\n</Project>\n")));

                // Another Sdk falls through to the project type GUIDs and references.
                string other = "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <ProjectTypeGuids>{0}</ProjectTypeGuids>\n  </PropertyGroup>\n  <ItemGroup>\n    <Reference Include=\"System.Web\" />\n  </ItemGroup>\n</Project>\n";
                // With the plain Sdk, the web-application GUIDs plus a System.Web reference still
                // give WebDavCanBeAdded.
                Assert.Equal(ProjectStatus.WebDavCanBeAdded, Status(ws.Write("Web/Web.csproj", string.Format(other, Workspace.WebApplicationGuids))));
                // The same project carrying only the GUID of the library projects used in these
                // tests gives WrongProjectType.
                Assert.Equal(ProjectStatus.WrongProjectType, Status(ws.Write("Lib/Lib.csproj", string.Format(other, "{fae04ec0-301f-11d3-bf4b-00c04f79efbc}"))));
                // VB web-application GUIDs in a .vbproj give WrongLanguage rather than
                // WrongProjectType.
                Assert.Equal(ProjectStatus.WrongLanguage, Status(ws.Write("Vb/Vb.vbproj", string.Format(other, Workspace.VBWebApplicationGuids))));
            }
        }

        [Fact]
        public void CommandsShowTheStatusOrStopAtTheLicence()
        {
            // Precondition: with no licence stored, both commands stop before generating anything.
            Assert.Null(LicenseManager.GetLicense(false));
            using (Workspace ws = new Workspace())
            {
                Dte library = Dte.Open(ws.Project("Library", "{fae04ec0-301f-11d3-bf4b-00c04f79efbc}", "System"));
                // ClosingWindows returns the captions of the windows it closed, so a library
                // project is expected to raise exactly one window, captioned as shown.
                Assert.Equal(new[] { "Contoso WebDAV Server Engine" },
                    WizardTests.ClosingWindows(() => AddWebDavCommand.MenuItemCallback((DTE)library.Object, new CommandID(new Guid(PkgCmdSetID.SetID), 0x0100))));

                string web = ws.Project("Web", Workspace.WebApplicationGuids, "System.Web");
                Dte dte = Dte.Open(web);
                // For a web application the command raises no window. The missing Web.config shows
                // that no generation ran either.
                Assert.Empty(WizardTests.ClosingWindows(() => AddWebDavCommand.MenuItemCallback((DTE)dte.Object, new CommandID(new Guid(PkgCmdSetID.SetID), 0x0101))));
                Assert.False(File.Exists(Path.Combine(ws.Root, "Web", "Web.config")));
            }
        }

        /// <summary>
        /// Mimics what Visual Studio hands the wizard: the template's CustomParameter values plus
        /// three reserved keys. Unlike WizardHost, ToDictionary throws on a duplicated parameter
        /// name, and no $targetframeworkversion$ is added.
        /// </summary>
        private static Dictionary<string, string> TemplateValues(string templateFile, string destination)
        {
            XDocument template = XDocument.Load(templateFile);
            // Checks the template names this wizard class, so the test exercises the wizard the
            // template really uses.
            Assert.Equal("AlneVio.WizardImplementation", template.Descendants(template.Root.Name.Namespace + "FullClassName").Single().Value);
            Dictionary<string, string> values = template.Descendants(template.Root.Name.Namespace + "CustomParameter")
                .ToDictionary(p => (string)p.Attribute("Name"), p => (string)p.Attribute("Value"));
            // The last folder of the destination becomes the project name, e.g. ".../New" gives
            // "New" and so the New.csproj checked below.
            values["$safeprojectname$"] = Path.GetFileName(destination);
            values["$destinationdirectory$"] = destination;
            values["$specifiedsolutionname$"] = "";
            return values;
        }

        [Fact]
        public void TemplateWizardWithNoLicenceOpensNothing()
        {
            using (Workspace ws = new Workspace())
            {
                string destination = Path.Combine(ws.Root, "New");
                IWizard wizard = new WizardImplementation();
                // RunStarted only receives the values. The licence check shows its effect in
                // ProjectFinishedGenerating, where no window opens and the destination folder is
                // never created.
                wizard.RunStarted(new Dte().Object, TemplateValues(Path.Combine(Templates, "WebDav/WebDav.vstemplate"), destination), WizardRunKind.AsNewProject, new object[0]);
                Assert.Empty(WizardTests.ClosingWindows(() => wizard.ProjectFinishedGenerating(null)));
                Assert.False(Directory.Exists(destination));
            }
        }

        [Theory]
        [InlineData("WebDav", "false")]
        [InlineData("CalDavCardDav", "true")]
        public void TemplateValuesBuildAGeneratorThatWritesTheProject(string template, string calDav)
        {
            // Runs once per template. calDav is the literal written into Web.config's CalDav
            // setting: "false" for WebDav, "true" for CalDavCardDav.
            using (Workspace ws = new Workspace())
            {
                string destination = Path.Combine(ws.Root, "New");
                Dictionary<string, string> values = TemplateValues(Path.Combine(Templates, template, template + ".vstemplate"), destination);
                // As WizardImplementation parses them, behind the licence.
                WizardType wizardType = (WizardType)Enum.Parse(typeof(WizardType), values["$wizardtype$"]);
                // Passing licence text and a fixed "4.6" framework lets the generator run
                // directly, with the hosting and language enums parsed from the template's own
                // parameters.
                new NewProjectGenerator((DTE)new Dte().Object, values["$safeprojectname$"], values["$destinationdirectory$"], values["$specifiedsolutionname$"], "4.6", "licence text",
                    (HostingEnvironment)Enum.Parse(typeof(HostingEnvironment), values["$hostingenvironment$"]),
                    (LanguageType)Enum.Parse(typeof(LanguageType), values["$languagetype$"]),
                    wizardType == WizardType.CalDavCardDav).Generate(null);

                Assert.True(File.Exists(Path.Combine(destination, "New.csproj")));
                Assert.Contains("<add key=\"CalDav\" value=\"" + calDav + "\" />", File.ReadAllText(Path.Combine(destination, "Web.config")));
            }
        }

        [Fact]
        public void MenuResourceMatchesTheCommands()
        {
            // Menus.vsct uses the VSCT command-table namespace, so every element lookup needs it.
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
            XDocument vsct = XDocument.Load(Path.Combine(Templates, "../Menus.vsct"));
            // Single throws when a GuidSymbol name is missing or duplicated, which fails the test
            // instead of matching the wrong symbol.
            Func<string, XElement> symbol = name => vsct.Descendants(ns + "GuidSymbol").Single(e => (string)e.Attribute("name") == name);
            // The Commands element's package attribute names a GuidSymbol, whose value must equal
            // the package's GUID constant.
            Assert.Equal(new Guid(AlneVioVsixPackage.PackageGuidString), new Guid((string)symbol((string)vsct.Root.Element(ns + "Commands").Attribute("package")).Attribute("value")));
            XElement commandSet = symbol("guidPkgCmdSet");
            Assert.Equal(new Guid(PkgCmdSetID.SetID), new Guid((string)commandSet.Attribute("value")));
            // IDSymbol values are parsed as hex; Convert.ToUInt32 with base 16 accepts a "0x"
            // prefix, so "0x0100" gives 256.
            Func<string, uint> id = name => Convert.ToUInt32((string)commandSet.Elements(ns + "IDSymbol").Single(e => (string)e.Attribute("name") == name).Attribute("value"), 16);
            Assert.Equal(PkgCmdIDList.AddGalsaZaWebDAVServerImpl, id("AddGalsaZaWebDAVServerImpl"));
            Assert.Equal(PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl, id("AddGalsaZaCalDAVCardDAVServerImpl"));
            // Compared in document order, so reordering the buttons in the VSCT fails this test.
            Assert.Equal(new[] { "Add WebDAV Server Implementation...", "Add CalDAV/CardDAV Server Implementation..." }, vsct.Descendants(ns + "ButtonText").Select(e => e.Value));
        }

        [Fact]
        public void WithNoActiveProjectTheStartupProjectOrElseTheFirstIsTaken()
        {
            using (Workspace ws = new Workspace())
            {
                Dte dte = Dte.Open(ws.SolutionWithOneWebApplication());
                Assert.Same(dte.Solution.Projects.Item(1), DTEHelper.getActiveProject((DTE)dte.Object));
                // C# evaluates arguments left to right, so ws.StartupProject(dte) runs before
                // getActiveProject is asked again.
                Assert.Same(ws.StartupProject(dte), DTEHelper.getActiveProject((DTE)dte.Object));
            }
        }
    }
}
