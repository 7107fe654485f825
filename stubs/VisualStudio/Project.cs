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
        /// <summary>A web site's local folder (its own, or its SlnRelativePath).</summary>
        public string SiteFolder;

        public ProjectModel(Dte dte, string path)
        {
            this.dte = dte;
            Object = StandIn.Create<Project>(this);
            if (path.EndsWith("proj", StringComparison.OrdinalIgnoreCase))
            {
                FullName = Path.GetFullPath(path);
                Kind = path.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? VBKind : CSharpKind;
                XDocument file = XDocument.Load(FullName);
                Sdk = (string)file.Root.Attribute("Sdk");
                TypeGuids = file.Descendants().Where(e => e.Name.LocalName == "ProjectTypeGuids").Select(e => e.Value).FirstOrDefault() ?? Kind;
                TargetFramework = file.Descendants().Where(e => e.Name.LocalName == "TargetFrameworkVersion" || e.Name.LocalName == "TargetFramework").Select(e => e.Value).FirstOrDefault();
                foreach (XElement reference in file.Descendants().Where(e => e.Name.LocalName == "Reference"))
                    ReferencesModel.Add(((string)reference.Attribute("Include")).Split(',')[0]);
                vsProject = StandIn.Create<VSProject>(this);
            }
            else
            {
                Kind = WebSiteKind;
                TypeGuids = WebSiteKind;
                FullName = path.Contains("://") ? path.TrimEnd('/') + "/" : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!path.Contains("://")) SiteFolder = FullName;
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
            if (!values.TryGetValue((string)name, out property))
            {
                property = new PropertyModel();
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
        public void Add(string name)
        {
            Items.Add(StandIn.Create<Reference>(new ReferenceModel { Name = name }));
        }

        protected override string NameOf(Reference item)
        {
            return item.Name;
        }
    }

    public class ReferenceModel
    {
        public string Name { get; set; }
    }
}
