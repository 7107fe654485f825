/*
 * Copies every file of the language's sample model folder into OutputDir in sorted order.
 * Placeholders are replaced in each relative path and, XML-escaped, in each file's text. Project
 * files are skipped when adding to an existing project. A target that already exists is merged
 * with the template's settings, and its old text is kept. New files, old texts and created folders
 * are all recorded so RollBack can undo them, which ties one instance to one run. The events
 * report each step to whoever subscribes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace GalsaZa.WebDav.Server.SampleGenerator7_0_4491
{
    /// <summary>
    /// Writes a project from the sample model: the files of the chosen language's folder, with
    /// the params' values put in place of placeholders such as [PROJ-NAME], in file names and
    /// contents alike. Everything written can be rolled back.
    /// </summary>
    public class TemplateProcessor
    {
        /// <summary>
        /// Reports each step.
        /// </summary>
        public event Action<string> OnMessage;

        /// <summary>
        /// Reports each step of a rollback.
        /// </summary>
        public event Action<string> OnRollback;

        /// <summary>
        /// Filled in order as ProcessTemplate goes: writtenFiles holds only new files, updatedFiles
        /// maps each updated path to its text before the update, and createdFolders lists folders
        /// made, outermost first.
        /// </summary>
        private readonly List<string> writtenFiles = new List<string>();
        private readonly List<string> createdFolders = new List<string>();
        private readonly Dictionary<string, string> updatedFiles = new Dictionary<string, string>();

        /// <summary>
        /// The files that the template wrote anew.
        /// </summary>
        public IList<string> WrittenFiles
        {
            get { return writtenFiles; }
        }

        public void ProcessTemplate(ProcessingParams prms)
        {
            // For example SampleModelPath\CSharp, named after the LanguageType member.
            string model = Path.Combine(prms.SampleModelPath, prms.Language.ToString());
            if (!Directory.Exists(model))
                throw new DirectoryNotFoundException("The sample model is missing: " + model);

            // A fresh GUID for each run; a null value becomes an empty string at the replace
            // below.
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "[PROJ-NAME]", prms.ProjectName },
                { "[PROJECT-GUID]", Guid.NewGuid().ToString().ToUpper() },
                { "[TARGET-FRAMEWORK]", prms.TargetFramework },
                { "[SERVER-DLL]", prms.PathToGalsaZaWebDavDll },
                { "[LICENSE]", prms.License },
                { "[STORAGE]", prms.Storage.ToString() },
                { "[REPOSITORY-PATH]", prms.RepositoryPath },
                { "[LOG-PATH]", prms.LogPath },
                { "[CONNECTION-STRING]", prms.SqlConnectionString },
                { "[PORT]", prms.SamplePort.ToString() },
                { "[CALDAV]", prms.CalDav.ToString().ToLower() },
                { "[CARDDAV]", prms.CardDav.ToString().ToLower() },
                { "[ACL]", prms.ACL.ToString().ToLower() },
                { "[WEBSOCKETS]", prms.WebSockets.ToString().ToLower() },
                { "[DASL]", prms.DASL.ToString().ToLower() },
            };

            foreach (string source in Directory.GetFiles(model, "*", SearchOption.AllDirectories).OrderBy(f => f))
            {
                // Cuts off the model folder and its separator: with model "C:\m\CSharp" and
                // project Foo, "C:\m\CSharp\App_Data\[PROJ-NAME].config" gives
                // "App_Data\Foo.config"; only [PROJ-NAME] is replaced in names.
                string relative = source.Substring(model.Length + 1).Replace("[PROJ-NAME]", prms.ProjectName);
                // Any name ending in "proj", in any case, such as .csproj or .vbproj, is skipped.
                if (prms.AddToExistingProject && relative.EndsWith("proj", StringComparison.OrdinalIgnoreCase))
                    continue;

                // The templates are XML, so the values are escaped for it.
                string text = File.ReadAllText(source);
                foreach (KeyValuePair<string, string> value in values)
                    text = text.Replace(value.Key, SecurityElement.Escape(value.Value ?? ""));

                string target = Path.Combine(prms.OutputDir, relative);
                CreateFolder(Path.GetDirectoryName(target));
                // The old text is kept before the merge so RollBack can restore it; both texts
                // must parse as XML, or the exception ends the run.
                if (File.Exists(target))
                {
                    Message("Updating " + relative);
                    updatedFiles[target] = File.ReadAllText(target);
                    text = MergeSettings(updatedFiles[target], text);
                }
                else
                {
                    Message("Writing " + relative);
                    writtenFiles.Add(target);
                }
                File.WriteAllText(target, text);
            }

            // Runs after the files, and goes through CreateFolder so these folders are recorded
            // for rollback too.
            foreach (string folder in new[] { prms.LogPath, prms.RepositoryPath })
                if (!string.IsNullOrEmpty(folder))
                    CreateFolder(folder);
        }

        /// <summary>
        /// A configuration file that exists gains the settings of the template that it lacks.
        /// </summary>
        private static string MergeSettings(string existing, string template)
        {
            XDocument target = XDocument.Parse(existing);
            // Only add elements set directly in a section under the root take part; deeper ones,
            // such as those in system.webServer/handlers, are left out. Example: a template
            // appSettings add with key "X" goes into the existing appSettings, which is created if
            // missing, unless an add there has key or name "X"; such an add keeps its value.
            foreach (XElement add in XDocument.Parse(template).Root.Elements().Elements("add"))
            {
                string section = add.Parent.Name.LocalName;
                XElement targetSection = target.Root.Element(section);
                if (targetSection == null)
                    target.Root.Add(targetSection = new XElement(section));
                // Null when the add has neither attribute, and then it matches an existing add
                // that has neither.
                string key = (string)add.Attribute("key") ?? (string)add.Attribute("name");
                if (!targetSection.Elements("add").Any(e => ((string)e.Attribute("key") ?? (string)e.Attribute("name")) == key))
                    targetSection.Add(add);
            }
            // XDocument.ToString leaves out the declaration, so it is put back in front; without
            // one the text starts with a newline.
            return target.Declaration + Environment.NewLine + target.ToString();
        }

        private void CreateFolder(string folder)
        {
            if (Directory.Exists(folder))
                return;
            // Parents are made first, so they come before their children in createdFolders.
            CreateFolder(Path.GetDirectoryName(folder));
            Directory.CreateDirectory(folder);
            createdFolders.Add(folder);
        }

        /// <summary>
        /// Removes what ProcessTemplate wrote and puts back the files it updated.
        /// </summary>
        public void RollBack()
        {
            // New files go in reverse order, then updated files get their old text, then created
            // folders go innermost first, each with all it holds. The Exists check skips folders
            // already gone. Clearing at the end makes a second call do nothing; an exception part
            // way leaves the lists as they are.
            foreach (string file in Enumerable.Reverse(writtenFiles))
            {
                Rollback("Removing " + file);
                File.Delete(file);
            }
            foreach (KeyValuePair<string, string> file in updatedFiles)
            {
                Rollback("Restoring " + file.Key);
                File.WriteAllText(file.Key, file.Value);
            }
            foreach (string folder in Enumerable.Reverse(createdFolders))
            {
                if (!Directory.Exists(folder))
                    continue;
                Rollback("Removing " + folder);
                Directory.Delete(folder, true);
            }
            writtenFiles.Clear();
            updatedFiles.Clear();
            createdFolders.Clear();
        }

        /// <summary>
        /// Runs a program to its end and returns its exit code.
        /// </summary>
        public int ExecuteCommand(string exe, string args, bool hidden)
        {
            // With UseShellExecute off, exe is started directly; the call blocks until it exits.
            ProcessStartInfo info = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = hidden,
                WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
            };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void Message(string message)
        {
            if (OnMessage != null)
                OnMessage(message);
        }

        private void Rollback(string message)
        {
            if (OnRollback != null)
                OnRollback(message);
        }
    }
}
