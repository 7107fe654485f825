// Stand-in for Visual Studio (see StandIn.cs): a project read from its file, or a web site
// read from its folder.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE;
using VSLangProj;

namespace VisualStudioStandIn
{
    public class ProjectModel
    {
        public const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        public const string WebSiteKind = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";
        public const string CSharpLanguage = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";
        public const string VBLanguage = "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}";

        private readonly Dte dte;
        public readonly Project Object;
        public readonly ReferencesModel ReferencesModel = new ReferencesModel();
        public readonly ProjectItemsModel ProjectItemsModel;
        /// <summary>A web site's local folder (its own, or its SlnRelativePath).</summary>
        public string SiteFolder;

        public ProjectModel(Dte dte, string path)
        {
            this.dte = dte;
            Object = StandIn.Create<Project>(this);
            ProjectItemsModel = new ProjectItemsModel(this);
            if (path.EndsWith("proj", StringComparison.OrdinalIgnoreCase))
            {
                FullName = Path.GetFullPath(path);
                Kind = path.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? VBKind : CSharpKind;
                XDocument file = XDocument.Load(FullName);
                Sdk = (string)file.Root.Attribute("Sdk");
                TypeGuids = file.Descendants().Where(e => e.Name.LocalName == "ProjectTypeGuids").Select(e => e.Value).FirstOrDefault() ?? Kind;
                TargetFramework = file.Descendants().Where(e => e.Name.LocalName == "TargetFrameworkVersion" || e.Name.LocalName == "TargetFramework").Select(e => e.Value).FirstOrDefault();
                foreach (XElement reference in file.Descendants().Where(e => e.Name.LocalName == "Reference"))
                    ReferencesModel.AddName(((string)reference.Attribute("Include")).Split(',')[0]);
                foreach (XElement item in file.Descendants().Where(e => e.Name.LocalName == "Compile" || e.Name.LocalName == "Content"))
                    ProjectItemsModel.Add(Path.Combine(Path.GetDirectoryName(FullName), ((string)item.Attribute("Include")).Replace('\\', Path.DirectorySeparatorChar)));
                ReferencesModel.Project = this;
                vsProject = StandIn.Create<VSProject>(this);
            }
            else
            {
                Kind = WebSiteKind;
                TypeGuids = WebSiteKind;
                FullName = path.Contains("://") ? path.TrimEnd('/') + "/" : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!path.Contains("://")) SiteFolder = FullName;
                string webConfig = SiteFolder == null ? null : Path.Combine(SiteFolder, "Web.config");
                TargetFramework = "v" + ((webConfig != null && File.Exists(webConfig)
                    ? (string)XDocument.Load(webConfig).Descendants("compilation").Select(c => c.Attribute("targetFramework")).FirstOrDefault() : null) ?? "4.0");
            }
            Properties = StandIn.Create<Properties>(new PropertiesModel(this));
        }

        public string Kind { get; private set; }
        public string FullName { get; private set; }
        public string UniqueName { get { return FullName; } }
        public string Name { get { return Path.GetFileNameWithoutExtension(FullName.TrimEnd('/', Path.DirectorySeparatorChar)); } }
        public DTE DTE { get { return (DTE)dte.Object; } }
        public Properties Properties { get; private set; }
        /// <summary>The root's Sdk attribute of an SDK-style project file.</summary>
        public string Sdk { get; private set; }
        public string TypeGuids { get; private set; }
        public string TargetFramework { get; private set; }

        private object vsProject;
        /// <summary>Project.Object: the VSProject of a project file.</summary>
        public object get_Object() { return vsProject; }

        /// <summary>The code model's language: a project file's, or a web site's code files'.</summary>
        public CodeModel CodeModel
        {
            get
            {
                bool vb = Kind == VBKind || (Kind == WebSiteKind && SiteFolder != null && Directory.Exists(SiteFolder)
                    && Directory.EnumerateFiles(SiteFolder, "*.vb", SearchOption.AllDirectories).Any()
                    && !Directory.EnumerateFiles(SiteFolder, "*.cs", SearchOption.AllDirectories).Any());
                return StandIn.Create<CodeModel>(new CodeModelModel { Language = vb ? VBLanguage : CSharpLanguage });
            }
        }

        /// <summary>IVsAggregatableProject.GetAggregateProjectTypeGuids.</summary>
        public int GetAggregateProjectTypeGuids(out string guids)
        {
            guids = TypeGuids;
            return 0;
        }

        public ProjectItems ProjectItems { get { return StandIn.Create<ProjectItems>(ProjectItemsModel); } }

        /// <summary>
        /// Adds an item to a project file, as Visual Studio does when the code asks it to; an
        /// SDK-style project takes its files by itself.
        /// </summary>
        public void AddToFile(string itemType, string include, string hintPath = null)
        {
            if (Kind == WebSiteKind || Sdk != null)
                return;
            XDocument file = XDocument.Load(FullName);
            XNamespace ns = file.Root.Name.Namespace;
            XElement item = new XElement(ns + itemType, new XAttribute("Include", include));
            if (hintPath != null)
                item.Add(new XElement(ns + "HintPath", hintPath));
            file.Root.Add(new XElement(ns + "ItemGroup", item));
            file.Save(FullName);
        }

        /// <summary>VSProject.References.</summary>
        public References References { get { return StandIn.Create<References>(ReferencesModel); } }
    }

    public class CodeModelModel
    {
        public string Language { get; set; }
    }

    public class PropertiesModel
    {
        private readonly ProjectModel project;
        private readonly System.Collections.Generic.Dictionary<string, PropertyModel> values = new System.Collections.Generic.Dictionary<string, PropertyModel>();

        public PropertiesModel(ProjectModel project)
        {
            this.project = project;
        }

        public Property Item(object name)
        {
            PropertyModel property;
            // In this stub any name gives a property, with a null Value unless it is
            // TargetFrameworkMoniker or FullPath, and an int index fails the string cast; Visual
            // Studio's Properties.Item takes a name or a 1-based index and throws for a name the
            // project lacks.
            if (!values.TryGetValue((string)name, out property))
            {
                property = new PropertyModel();
                if ((string)name == "TargetFrameworkMoniker" && project.TargetFramework != null)
                    property.Value = project.TargetFramework.StartsWith("v") ? ".NETFramework,Version=" + project.TargetFramework
                        : project.TargetFramework.Contains(".") ? ".NETCoreApp,Version=v" + project.TargetFramework.Substring(3)
                        : ".NETFramework,Version=v" + string.Join(".", project.TargetFramework.Substring(3).ToCharArray());
                if ((string)name == "FullPath")
                    property.Value = project.FullName.Contains("://") ? project.SiteFolder
                        : Path.GetDirectoryName(project.FullName) + Path.DirectorySeparatorChar;
                values[(string)name] = property;
            }
            return StandIn.Create<Property>(property);
        }
    }

    public class PropertyModel
    {
        public object Value { get; set; }
    }

    public class ReferencesModel : Collection<Reference>
    {
        public ProjectModel Project;

        public void AddName(string name)
        {
            Items.Add(StandIn.Create<Reference>(new ReferenceModel { Name = name }));
        }

        /// <summary>References.Add: an assembly file, written to the project file.</summary>
        public Reference Add(string bstrPath)
        {
            string name = Path.GetFileNameWithoutExtension(bstrPath);
            AddName(name);
            Project.AddToFile("Reference", name, bstrPath);
            return Item(name);
        }

        protected override string NameOf(Reference item)
        {
            return item.Name;
        }
    }

    public class ProjectItemsModel : Collection<ProjectItem>
    {
        private readonly ProjectModel project;

        public ProjectItemsModel(ProjectModel project)
        {
            this.project = project;
        }

        public void Add(string path)
        {
            Items.Add(StandIn.Create<ProjectItem>(new ProjectItemModel { Name = Path.GetFileName(path), Path = path }));
        }

        /// <summary>ProjectItems.AddFromFile: written to the project file.</summary>
        public ProjectItem AddFromFile(string FileName)
        {
            Add(FileName);
            string folder = Path.GetDirectoryName(project.FullName) + Path.DirectorySeparatorChar;
            project.AddToFile(FileName.EndsWith(".cs") || FileName.EndsWith(".vb") ? "Compile" : "Content",
                FileName.StartsWith(folder) ? FileName.Substring(folder.Length).Replace(Path.DirectorySeparatorChar, '\\') : FileName);
            return Items[Items.Count - 1];
        }

        protected override string NameOf(ProjectItem item)
        {
            return item.Name;
        }
    }

    public class ProjectItemModel
    {
        public string Name { get; set; }
        public string Path;
        /// <summary>The view that ProjectItem.Open opened it in, if any.</summary>
        public string OpenedIn;

        /// <summary>
        /// This stub only records the view kind and returns null; Visual Studio opens the item and
        /// returns its window.
        /// </summary>
        public Window Open(string ViewKind)
        {
            OpenedIn = ViewKind;
            return null;
        }
    }

    public class ReferenceModel
    {
        public string Name { get; set; }
    }
}
