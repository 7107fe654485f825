/*
 * These tests drive the project wizard end to end. Generators for new and existing projects write
 * into a temporary Workspace folder and register the result with a Dte object, and the tests then
 * read the written project, Web.config and solution files back. A private static method reached
 * through reflection is checked for how it rewrites a solution file, and a failing template run is
 * checked for rollback. Windows opened by the code under test are closed by a 200 ms WinForms
 * timer, and the "Registry and windows" collection keeps xUnit from running these tests in
 * parallel with the others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard;
using VisualStudioStandIn;
using Xunit;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// Jobs 5 and 6: the wizard, behind the licence check (the licence text is handed to the
    /// generator; no test here stores one).
    /// </summary>
    [Collection("Registry and windows")]
    public class WizardTests
    {
        /// <summary>
        /// The ampersand and angle brackets make this a check on escaping: the first test expects
        /// them as &amp;amp;, &amp;lt; and &amp;gt; inside a Web.config attribute.
        /// </summary>
        private const string License = "<License><Owner>Test & Co</Owner></License>";

        /// <summary>
        /// The project name is the folder's last path segment, and framework "4.5.1", C# and the
        /// licence above are fixed. An empty solutionName lets the generator choose the solution
        /// name, as the first test shows.
        /// </summary>
        private static NewProjectGenerator NewProject(Dte dte, string folder, string solutionName, HostingEnvironment hosting, bool isCalDav)
        {
            return new NewProjectGenerator((DTE)dte.Object, Path.GetFileName(folder), folder, solutionName, "4.5.1", License, hosting, LanguageType.CSharp, isCalDav);
        }

        [Fact]
        public void NewProjectIsWrittenAndAddedToANewSolution()
        {
            using (Workspace ws = new Workspace())
            {
                Dte dte = new Dte("15.0");
                string folder = Path.Combine(ws.Root, "Server12");
                // Generate returns true on success, and null is passed as its only argument.
                Assert.True(NewProject(dte, folder, "", HostingEnvironment.IIS, false).Generate(null));

                string projectFile = Path.Combine(folder, "Server12.csproj");
                string project = File.ReadAllText(projectFile);
                Assert.Contains("<AssemblyName>Server12</AssemblyName>", project);
                // The VSToolsPath property group must come before the C# targets import, so its
                // index has to be positive and lower.
                int group = project.IndexOf("<VSToolsPath Condition=");
                Assert.True(group > 0 && group < project.IndexOf(@"<Import Project=""$(MSBuildToolsPath)\Microsoft.CSharp.targets"" />"));
                // The web application targets import stays in the file but is switched off with
                // Condition="false".
                Assert.Contains(@"v10.0\WebApplications\Microsoft.WebApplication.targets"" Condition=""false"" />", project);
                Assert.Contains("value=\"&lt;License&gt;&lt;Owner&gt;Test &amp; Co&lt;/Owner&gt;&lt;/License&gt;\"", File.ReadAllText(Path.Combine(folder, "Web.config")));

                // With no solution open and an empty name, the solution file is written inside the
                // project folder.
                Assert.Equal(Path.Combine(folder, "WebDavSolution12.sln"), dte.Solution.FullName);
                Assert.Contains("\"Server12\", \"Server12.csproj\"", File.ReadAllText(dte.Solution.FullName));
                Project added = dte.Solution.Projects.Item(1);
                Assert.Equal(projectFile, added.FullName);
                Assert.Equal(1, added.Properties.Item("WebApplication.DebugStartAction").Value);
                // The generator opens Web.config in the editor, which shows up as a non-null
                // OpenedIn on the item's model.
                Assert.NotNull(StandIn.ModelOf<ProjectItemModel>(added.ProjectItems.Item("Web.config")).OpenedIn);
            }
        }

        [Fact]
        public void NewProjectJoinsAnOpenSolutionOrNone()
        {
            using (Workspace ws = new Workspace())
            {
                // The open solution already holds one project, so the new one becomes item 2. Only
                // the new project gets DebugStartAction 1, and the existing one keeps a null
                // value.
                Dte dte = Dte.Open(ws.SolutionWithOneWebApplication());
                NewProject(dte, Path.Combine(ws.Root, "Server"), "", HostingEnvironment.IIS, false).Generate(null);
                Project added = dte.Solution.Projects.Item(2);
                Assert.Equal(Path.Combine(ws.Root, "Server", "Server.csproj"), added.FullName);
                Assert.Equal(1, added.Properties.Item("WebApplication.DebugStartAction").Value);
                Assert.Null(dte.Solution.Projects.Item(1).Properties.Item("WebApplication.DebugStartAction").Value);

                // With no Visual Studio object the project is only written.
                string folder = Path.Combine(ws.Root, "Alone");
                // A null DTE skips the solution step, but Generate still succeeds and writes the
                // project file.
                Assert.True(new NewProjectGenerator(null, "Alone", folder, "", "4.5.1", License, HostingEnvironment.IIS, LanguageType.CSharp, false).Generate(null));
                Assert.True(File.Exists(Path.Combine(folder, "Alone.csproj")));
            }
        }

        [Fact]
        public void CalDavOnAzureUnderVisualStudio2013()
        {
            using (Workspace ws = new Workspace())
            {
                Dte dte = new Dte("12.0");
                string folder = Path.Combine(ws.Root, "Calendar");
                NewProject(dte, folder, "Mine", HostingEnvironment.Azure, true).Generate(null);

                // A non-empty solution name puts Mine.sln in the workspace root, one level above
                // the project folder.
                Assert.Equal(Path.Combine(ws.Root, "Mine.sln"), dte.Solution.FullName);
                string webConfig = File.ReadAllText(Path.Combine(folder, "Web.config"));
                // Setting isCalDav turns on both the CalDav and the CardDav keys.
                Assert.Contains("<add key=\"CalDav\" value=\"true\" />", webConfig);
                Assert.Contains("<add key=\"CardDav\" value=\"true\" />", webConfig);
                Assert.Contains(@"Calendar\App_Data\WebDav\DB\WebDav.mdf", webConfig);
                Assert.Contains(@"App_Data\WebDav\Repository", webConfig);

                XmlDocument project = new XmlDocument();
                project.Load(Path.Combine(folder, "Calendar.csproj"));
                // XPath 1.0 has no default namespace, so the MSBuild namespace needs a prefix
                // before the queries can match.
                XmlNamespaceManager ns = new XmlNamespaceManager(project.NameTable);
                ns.AddNamespace("x", "http://schemas.microsoft.com/developer/msbuild/2003");
                // UseVSHostingProcess is set to false in the Debug group only; the Release group
                // must not contain it.
                Assert.Equal("false", project.SelectSingleNode("//x:PropertyGroup[contains(@Condition,'Debug')]/x:UseVSHostingProcess", ns).InnerText);
                Assert.Null(project.SelectSingleNode("//x:PropertyGroup[contains(@Condition,'Release')]/x:UseVSHostingProcess", ns));
            }
        }

        [Fact]
        public void SolutionRewriteGivesTheProjectOneGuid()
        {
            using (Workspace ws = new Workspace())
            {
                string projectFile = ws.Project("Web", Workspace.WebApplicationGuids);
                // The solution has only a header and an empty Global section, so every entry found
                // afterwards was written by AddNewProject.
                string sln = ws.Write("Web.sln", "Microsoft Visual Studio Solution File, Format Version 12.00\nGlobal\nEndGlobal\n");
                // AddNewProject is private and static, so it is invoked by reflection with the
                // solution path, the project path and the project name.
                typeof(NewProjectGenerator).GetMethod("AddNewProject", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { sln, projectFile, "Web" });

                string text = File.ReadAllText(sln);
                // The project path may have a leading slash and either separator; the entry's
                // third GUID is captured for the counts below.
                Match entry = Regex.Match(text, @"Project\(""\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC\}""\) = ""Web"", ""/?Web[\\/]Web.csproj"", ""\{([0-9A-F-]{36})\}""");
                Assert.True(entry.Success, text);
                // The captured GUID followed by a dot appears four times, so those entries reuse
                // the GUID of the Project line.
                Assert.Equal(4, Regex.Matches(text, Regex.Escape("{" + entry.Groups[1].Value + "}.")).Count);
                // Not counting the leading GUID, exactly five GUIDs remain: the entry's own plus
                // the four above. No other GUID is introduced. Only uppercase GUIDs match this
                // pattern.
                Assert.Equal(5, Regex.Matches(text, @"\{[0-9A-F-]{36}\}").Cast<Match>().Count(m => m.Value != "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"));
                // A single *.sln* match means the rewrite leaves no extra copy next to the
                // solution.
                Assert.Single(Directory.GetFiles(ws.Root, "*.sln*"));
            }
        }

        [Fact]
        public void AddToExistingProjectsLeavesThemWithAServer()
        {
            Type package = PackageStatusTests.PackageType("GalsaZa.WebDav.Server.Vsix6_0_4108");
            using (Workspace ws = new Workspace())
            {
                string projectFile = ws.Project("Web", Workspace.WebApplicationGuids, "System", "System.Web");
                // After generation the package status must report the project as already holding
                // the server, and Web.config must be listed as Content.
                new AddToExistingProjectGenerator(Dte.Open(projectFile).Solution.Projects.Item(1), License, false, "").Generate(null);
                Assert.Equal("WebDavAlreadyAdded", PackageStatusTests.Status(package, projectFile));
                Assert.Contains(@"<Content Include=""Web.config"" />", File.ReadAllText(projectFile));

                string site = Path.Combine(ws.Root, "Site");
                // Site has no project file, only a Web.config with its own appSetting, so Dte.Open
                // here opens a folder.
                ws.Write("Site/Web.config", "<?xml version=\"1.0\"?>\n<configuration>\n  <appSettings>\n    <add key=\"Mine\" value=\"1\" />\n  </appSettings>\n</configuration>\n");
                Dte dte = Dte.Open(site);
                AddToExistingProjectGenerator generator = new AddToExistingProjectGenerator(dte.Solution.Projects.Item(1), License, true, "");
                // The target framework for this folder site is "4.0", read from Params before
                // Generate runs.
                Assert.Equal("4.0", generator.Params.TargetFramework);
                generator.Generate(null);
                Assert.Equal("WebDavAlreadyAdded", PackageStatusTests.Status(package, site));
                string webConfig = File.ReadAllText(Path.Combine(site, "Web.config"));
                // The existing key must survive the merge, and the CalDav key is added because
                // isCalDav is true.
                Assert.Contains("<add key=\"Mine\" value=\"1\" />", webConfig);
                Assert.Contains("<add key=\"CalDav\" value=\"true\" />", webConfig);
            }
        }

        [Fact]
        public void FailingTemplateRollsBackWhatItWrote()
        {
            using (Workspace ws = new Workspace())
            {
                // The model tree holds a file with a placeholder under A and a valid B.config,
                // while the output folder already has a B.config that is not XML.
                ws.Write("Model/CSharp/A/First.txt", "[PROJ-NAME]");
                ws.Write("Model/CSharp/B.config", "<configuration />");
                string broken = ws.Write("Out/B.config", "not xml");
                NewProjectGenerator generator = NewProject(new Dte(), Path.Combine(ws.Root, "Out"), "", HostingEnvironment.IIS, false);
                // The model path has to be set before Generate so the generator reads this tree.
                generator.Params.SampleModelPath = Path.Combine(ws.Root, "Model");

                // Merging into the broken B.config throws. The A folder must not remain
                // afterwards, and the existing file must keep its text.
                Assert.ThrowsAny<XmlException>(() => generator.Generate(null));
                Assert.False(Directory.Exists(Path.Combine(ws.Root, "Out", "A")));
                Assert.Equal("not xml", File.ReadAllText(broken));
            }
        }

        [Fact]
        public void WithNoLicenceRunVsixOpensNoWindow()
        {
            // This is a precondition: the test only holds when no licence is stored.
            Assert.Null(LicenseManager.GetLicense(false));
            using (Workspace ws = new Workspace())
            {
                Dte dte = Dte.Open(ws.Project("Web", Workspace.WebApplicationGuids, "System.Web"));
                // The packages' name test finds the one entry.
                Type connect = typeof(Connect).Assembly.GetTypes().Single(t => t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"));
                // RunVsix gets the DTE object and a command name. With no licence it must open no
                // window and write no Web.config.
                Assert.Empty(ClosingWindows(() => connect.GetMethod("RunVsix").Invoke(Activator.CreateInstance(connect), new object[] { dte.Object, "AddGalsaZaWebDAVServerImpl" })));
                Assert.False(File.Exists(Path.Combine(ws.Root, "Web", "Web.config")));
            }
        }

        /// <summary>
        /// Runs action, closing each window that it opens; returns their captions.
        /// </summary>
        public static System.Collections.Generic.List<string> ClosingWindows(Action action)
        {
            System.Collections.Generic.List<string> opened = new System.Collections.Generic.List<string>();
            // A WinForms timer ticks on the calling thread's message loop, so the windows are only
            // closed while the action pumps messages, for example inside a modal dialog.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // OpenForms is copied to a list first, because closing a form changes that
                    // collection during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        opened.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            // The timer has been disposed by now, so no tick can add more captions after the list
            // is returned.
            return opened;
        }

        [Fact]
        public void DialogFinishRunsTheGeneratorAndListsItsSteps()
        {
            using (Workspace ws = new Workspace())
            using (WizardDialogWindow wizard = new WizardDialogWindow(WizardType.WebDav))
            using (Timer timer = new Timer { Interval = 200 })
            {
                string folder = Path.Combine(ws.Root, "Dialog");
                wizard.ProjectFile = Path.Combine(folder, "Dialog.csproj");
                wizard.Generator = NewProject(new Dte(), folder, "", HostingEnvironment.IIS, false);
                // Load prepares the dialog and must come before ShowModal.
                wizard.Load();
                bool clicked = false;
                string message = null;
                // The first tick clicks finish exactly once. Each later tick closes any other open
                // form and keeps its caption.
                timer.Tick += (sender, e) =>
                {
                    if (!clicked)
                    {
                        clicked = true;
                        ((Button)wizard.Controls["finish"]).PerformClick();
                    }
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != wizard).ToList())
                    {
                        message = form.Text;
                        form.Close();
                    }
                };
                timer.Start();
                // Finish must end the modal loop with OK only after the generator has run.
                Assert.Equal(DialogResult.OK, wizard.ShowModal());

                // The dialog closed by the timer carries the wizard's own title as its caption.
                Assert.Equal(wizard.Text, message);
                // The final step page lists the generator's steps as strings, and "Writing
                // Web.config" must be among them.
                Assert.Contains("Writing Web.config", wizard.StepFinal.Steps.Cast<string>());
                Assert.True(File.Exists(Path.Combine(folder, "Dialog.csproj")));
            }
        }
    }
}
