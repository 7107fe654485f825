/*
 * Fills ProcessingParams from a Visual Studio project in the constructor, so the constructor must
 * run before Generate. Generate then runs a TemplateProcessor that writes the server files into
 * the project's folder, and hooks the result into the project. A web site only gets the engine dll
 * copied into its bin folder. A project file gets the written files as items, then either a
 * PackageReference written into its XML (SDK-style) or an assembly reference. Any exception rolls
 * back the processor's file changes and is thrown again.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;
using VSLangProj;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator
{
    /// <summary>
    /// Adds a WebDAV or CalDAV/CardDAV server implementation to a project that is open in Visual
    /// Studio: a web application's project file, an SDK-style web project or a web site.
    /// </summary>
    public class AddToExistingProjectGenerator : GeneratorBase
    {
        private const string webSiteKind = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";
        private const string vbKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";

        private readonly Project project;
        /// <summary>
        /// Set by Generate; it is null before that and whenever the view is not a StepFinal, and
        /// then StepForward drops its messages.
        /// </summary>
        private StepFinal stepFinal;

        public AddToExistingProjectGenerator(Project project, string license, bool isCalDav, string solutionName)
        {
            this.project = project;
            bool webSite = project.Kind == webSiteKind;
            string folder = project.Properties.Item("FullPath").Value.ToString();

            Params.AddToExistingProject = true;
            Params.ProjectName = project.Name;
            Params.OutputDir = folder;
            Params.ProjectRootFolder = folder;
            Params.Language = project.Kind == vbKind ? LanguageType.VB : LanguageType.CSharp;
            // The && skips the XML load for a web site; for a project file, an Sdk attribute on
            // the root marks it SDK-style, which picks a package over a plain reference in
            // Generate.
            Params.IsNetCore = !webSite && XDocument.Load(project.FullName).Root.Attribute("Sdk") != null;
            string moniker = project.Properties.Item("TargetFrameworkMoniker").Value as string ?? "";
            // Keeps the part after "=v": in ".NETFramework,Version=v4.7.2" "=v" is at index 21, so
            // Substring(23) gives "4.7.2". Without "=v", IndexOf gives -1 and the text from index
            // 1 remains; an empty moniker makes Substring throw.
            Params.TargetFramework = moniker.Substring(moniker.IndexOf("=v", StringComparison.Ordinal) + 2);
            Params.License = license;
            Params.PackageVersionName = "7.0.4491-Beta";
            Params.SampleModelPath = Config.SampleModelPath;
            Params.PathToGalsaZaWebDavDll = Config.PathToGalsaZaWebDavDll;
            Params.AuthStorage = AuthenticationStorage.Web_config;
            // TemplateProcessor creates this folder after writing the files and puts the path in
            // place of [LOG-PATH].
            Params.LogPath = Path.Combine(folder, @"App_Data\WebDav\Logs");
            Params.VisualStudioVersion = project.DTE.Version;
            Params.BuildType = BuildType.Release;

            // These fill the template's [CALDAV], [CARDDAV], [ACL], [STORAGE] and
            // [REPOSITORY-PATH]; in the WebDAV branch RepositoryPath stays null, so that
            // placeholder becomes empty and no repository folder is made.
            if (isCalDav)
            {
                Params.CalDav = true;
                Params.CardDav = true;
                Params.ACL = true;
                Params.Storage = StorageType.File_system;
                Params.AuthenticationType = AuthenticationType.Application;
                Params.RepositoryPath = Path.Combine(folder, @"App_Data\WebDav\Repository");
                Params.AddCustomGetHandler = true;
            }
            else
            {
                Params.WebSockets = true;
                Params.DASL = true;
            }
        }

        /// <summary>
        /// Generate runs off the UI thread, so messages reach the view through BeginInvoke, which
        /// returns without waiting for it.
        /// </summary>
        private void StepForward(string message)
        {
            if (stepFinal != null)
                stepFinal.BeginInvoke(new Action<string>(stepFinal.Forward), message);
        }

        /// <summary>
        /// Writes the server files into the project's folder, adds them to the project and adds
        /// the server to it: a reference, a package reference for an SDK-style project, or the
        /// engine in a web site's bin folder.
        /// </summary>
        public override bool Generate(object view)
        {
            stepFinal = view as StepFinal;
            TemplateProcessor processor = new TemplateProcessor();
            processor.OnMessage += StepForward;
            // The leading "-" is what StepFinal.Forward shows as a rollback line.
            processor.OnRollback += message => StepForward("-" + message);
            try
            {
                processor.ProcessTemplate(Params);

                // A web site returns here, so its written files are not added as project items and
                // it gets no reference; the copy overwrites an engine already in bin.
                if (project.Kind == webSiteKind)
                {
                    StepForward(@"Copying the server engine to bin\");
                    string bin = Path.Combine(Params.ProjectRootFolder, "bin");
                    Directory.CreateDirectory(bin);
                    File.Copy(Params.PathToGalsaZaWebDavDll, Path.Combine(bin, Path.GetFileName(Params.PathToGalsaZaWebDavDll)), true);
                    return true;
                }

                // Only files written anew; files the processor updated are not added again.
                foreach (string file in processor.WrittenFiles)
                    project.ProjectItems.AddFromFile(file);
                if (Params.IsNetCore)
                {
                    StepForward("Adding the GalsaZa.Server package");
                    XDocument file = XDocument.Load(project.FullName);
                    // Each run appends a new ItemGroup without looking at PackageReferences
                    // already there.
                    file.Root.Add(new XElement("ItemGroup", new XElement("PackageReference",
                        new XAttribute("Include", "GalsaZa.Server"), new XAttribute("Version", Params.PackageVersionName))));
                    file.Save(project.FullName);
                }
                else
                {
                    StepForward("Adding a reference to the server engine");
                    ((VSProject)project.Object).References.Add(Params.PathToGalsaZaWebDavDll);
                }
            }
            catch
            {
                // RollBack undoes the processor's own writes, updates and folders; the rethrow
                // faults the caller's task, so the dialog shows the error.
                processor.RollBack();
                throw;
            }
            return true;
        }
    }
}
