using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Win32;
using VisualStudioStandIn;
using Xunit;

namespace GalsaZaWebDav.Tests
{
    /// <summary>
    /// Jobs 1 and 4: each package's menu resource, and the sorting of its items on first load.
    /// </summary>
    [Collection("Registry and windows")]
    public class PackageMenuTests
    {
        /// <summary>
        /// Lets reflection find private and static members, such as the constants and
        /// SortCurrentItem.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        private static object Constant(Assembly assembly, string typeName, string name)
        {
            // Takes the first type (restricted by name, or any when typeName is null) that
            // declares the field. GetValue(null) requires it to be static or const, and First
            // throws when no type has it.
            return assembly.GetTypes().Where(t => typeName == null || t.Name == typeName)
                .Select(t => t.GetField(name, Any)).First(f => f != null).GetValue(null);
        }

        [Theory]
        [MemberData(nameof(PackageStatusTests.Packages), MemberType = typeof(PackageStatusTests))]
        public void MenuResourceMatchesTheCode(string assemblyName)
        {
            Type package = PackageStatusTests.PackageType(assemblyName);
            Assembly assembly = package.Assembly;
            // The source folder is named after the package's namespace, four levels up from the
            // test binaries.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src", package.Namespace);
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
            XDocument vsct = XDocument.Load(Path.Combine(folder, "Menus.vsct"));
            Func<string, XElement> symbol = name => vsct.Descendants(ns + "GuidSymbol").Single(e => (string)e.Attribute("name") == name);

            Assert.Equal(new Guid(package.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value),
                new Guid((string)symbol((string)vsct.Root.Element(ns + "Commands").Attribute("package")).Attribute("value")));
            XElement commandSet = symbol("guidVSPackage2012CmdSet");
            // The command-set symbol must carry the GUID held in
            // GuidList.guidWizardPackage2010Project.
            Assert.Equal((Guid)Constant(assembly, "GuidList", "guidWizardPackage2010Project"), new Guid((string)commandSet.Attribute("value")));

            // All .cs files in the folder are searched as one text. The regex captures the third
            // literal of calls like SortCurrentItem(dte, "Project", "Add X..."), verbatim or not,
            // giving "Add X...".
            string source = string.Concat(Directory.GetFiles(folder, "*.cs").Select(File.ReadAllText));
            string[] captions = Regex.Matches(source, @"SortCurrentItem\(\w+, ""Project"", @?""([^""]+)""\)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            foreach (XElement button in vsct.Descendants(ns + "Button"))
            {
                string id = (string)button.Attribute("id");
                // Each button's id names a hex IDSymbol, which must equal the PkgCmdIDList
                // constant of the same name.
                uint value = Convert.ToUInt32((string)commandSet.Elements(ns + "IDSymbol").Single(e => (string)e.Attribute("name") == id).Attribute("value"), 16);
                Assert.Equal(Convert.ToUInt32(Constant(assembly, "PkgCmdIDList", id)), value);
                Assert.Contains(button.Descendants(ns + "ButtonText").Single().Value, captions);
                Assert.Equal("GalsaZaMenuGroup", (string)button.Element(ns + "Parent").Attribute("id"));
            }
            // Exactly two buttons are expected. Their shell parents, in document order, are the
            // project-node menu and then the web-project menu.
            Assert.Equal(2, vsct.Descendants(ns + "Button").Count());
            Assert.Equal(new[] { "IDM_VS_CTXT_PROJNODE", "IDM_VS_CTXT_WEBPROJECT" },
                vsct.Descendants(ns + "Parent").Where(e => (string)e.Attribute("guid") == "guidSHLMainMenu").Select(e => (string)e.Attribute("id")));
        }

        [Theory]
        [MemberData(nameof(PackageStatusTests.Packages), MemberType = typeof(PackageStatusTests))]
        public void FirstLoadSortsTheItemsAmongOtherVersions(string assemblyName)
        {
            Type package = PackageStatusTests.PackageType(assemblyName);
            // The version is the last segment of regVersionKey, e.g. "a\b\c" gives "c".
            string key = (string)Constant(package.Assembly, null, "regVersionKey");
            string version = key.Substring(key.LastIndexOf('\\') + 1);
            Func<string, bool> isConfigured = v => (bool)package.GetMethod("IsConfiguredDuringFirstRun", Any).Invoke(null, new object[] { v });
            Dte dte = new Dte("15.0");
            string webDav = "Add WebDAV Server Implementation ", calDav = "Add CalDAV/CardDAV Server Implementation ";
            // Other items around this package's items on the project menu; on the web-project
            // menu its items are the first and the last.
            CommandBarModel project = dte.CommandBarsModel.Bars[0], webProject = dte.CommandBarsModel.Bars[1];
            project.Add("Open");
            foreach (CommandBarModel bar in dte.CommandBarsModel.Bars)
            {
                // The second argument of Add marks an item as starting a group. Several items in
                // the package's block start out that way, so the sort has to regroup them.
                bar.Add(webDav + version + "...", true);
                bar.Add(webDav + "0.0.0001...", true);
                bar.Add(webDav + "9.9.9999...");
                bar.Add(calDav + version + "...", true);
                bar.Add(calDav + "0.0.0001...");
            }
            project.Add("Properties", true);
            // After sorting, each caption's items are expected in ascending version order, with
            // WebDAV before CalDAV; this relies on the package's version lying between 0.0.0001
            // and 9.9.9999.
            string[] expected = { webDav + "0.0.0001...", webDav + version + "...", webDav + "9.9.9999...", calDav + "0.0.0001...", calDav + version + "..." };
            try
            {
                // A value named "15.0" under the package's version key; while it exists,
                // IsConfiguredDuringFirstRun is expected to report false.
                Registry.CurrentUser.CreateSubKey(key).SetValue("15.0", "");
                Assert.False(isConfigured("15.0"));

                // As Initialize does, once the flag is there.
                MethodInfo sort = package.GetMethod("SortCurrentItem", Any);
                // Sorts the package's own caption on both bars, once for each command.
                foreach (string caption in new[] { webDav, calDav })
                    foreach (string bar in new[] { "Project", "Web Project Folder" })
                        sort.Invoke(null, new object[] { dte.Object, bar, caption + version + "..." });

                Assert.Equal(new[] { "Open" }.Concat(expected).Concat(new[] { "Properties" }), project.Captions());
                // Only the first item of the sorted block starts a group; "Properties", outside
                // the block, keeps its own group start.
                Assert.Equal(new[] { false, true, false, false, false, false, true }, project.ControlsModel.Items.Select(c => c.BeginGroup));
                Assert.Equal(expected, webProject.Captions());
                Assert.Equal(new[] { true, false, false, false, false }, webProject.ControlsModel.Items.Select(c => c.BeginGroup));
                // The sort is expected to delete the version key and to leave the version marked
                // as configured.
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
                Assert.True(isConfigured("15.0"));
            }
            finally
            {
                // Removes the key even when an assertion failed, so later runs start from the same
                // registry state.
                Workspace.RemoveKey(key);
            }
        }
    }
}
