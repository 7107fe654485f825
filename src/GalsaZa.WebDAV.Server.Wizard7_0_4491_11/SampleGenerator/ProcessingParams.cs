/*
 * Holds the settings that a generator fills in and TemplateProcessor reads. Several become the
 * values of template placeholders, and Language, SampleModelPath and OutputDir choose where files
 * are read from and written to. Nothing here checks the values. The only members that work
 * something out are the two Visual Studio version tests.
 */
namespace GalsaZa.WebDav.Server.SampleGenerator7_0_4491
{
    /// <summary>
    /// Values the generators fill in before <see cref="TemplateProcessor.ProcessTemplate"/> writes
    /// the project from the sample model.
    /// </summary>
    public class ProcessingParams
    {
        public HostingEnvironment Hosting { get; set; }
        /// <summary>
        /// Its name, "CSharp" or "VB", is the sample model subfolder that TemplateProcessor reads.
        /// </summary>
        public LanguageType Language { get; set; }
        public string PackageVersionName { get; set; }
        /// <summary>
        /// Replaces [PROJ-NAME] both in file contents and in the relative paths of written files.
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// Each template file's relative path is combined with this folder; a file already there is
        /// merged, not replaced.
        /// </summary>
        public string OutputDir { get; set; }
        public string License { get; set; }
        public string PackagesFolder { get; set; }
        public string PathToGalsaZaCollabDll { get; set; }
        public string PathToGalsaZaWebDavDll { get; set; }
        public string PathToRefactoringEssentialsDll { get; set; }
        public string PathToNugetExe { get; set; }
        public string PathToConverterExe { get; set; }
        public string ProjectRootFolder { get; set; }
        public AuthenticationStorage AuthStorage { get; set; }
        public string SampleModelPath { get; set; }
        public string LogPath { get; set; }
        public bool GenerateStorage { get; set; }
        /// <summary>
        /// The version number without a leading "v", such as "4.7.2", put in place of
        /// [TARGET-FRAMEWORK].
        /// </summary>
        public string TargetFramework { get; set; }
        public string VisualStudioVersion { get; set; }
        public BuildType BuildType { get; set; }
        /// <summary>
        /// Put into [PORT] as a number; it is 0 when left unset.
        /// </summary>
        public int SamplePort { get; set; }
        public string SqlConnectionString { get; set; }
        public bool CalDav { get; set; }
        public bool CardDav { get; set; }
        public bool ACL { get; set; }
        public bool Class2 { get; set; }
        public bool MicrosoftExtensions { get; set; }
        /// <summary>
        /// The member's name, such as "File_system", is written into [STORAGE] as it stands.
        /// </summary>
        public StorageType Storage { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        /// <summary>
        /// Like LogPath, it is created as a folder after the files are written, unless it is null
        /// or empty.
        /// </summary>
        public string RepositoryPath { get; set; }
        public bool PopulateWithSampleData { get; set; }
        public bool AddCustomGetHandler { get; set; }
        public bool WebSockets { get; set; }
        public bool DASL { get; set; }

        /// <summary>
        /// An SDK-style (.NET Core) project.
        /// </summary>
        public bool IsNetCore { get; set; }

        /// <summary>
        /// Only the server files are written, into a project that exists: no project file.
        /// </summary>
        public bool AddToExistingProject { get; set; }

        /// <summary>
        /// Visual Studio 2010 is version "10.0".
        /// </summary>
        public bool IsVisualStudio2010
        {
            // An exact string test, so "10" or null gives false.
            get { return VisualStudioVersion == "10.0"; }
        }

        /// <summary>
        /// Visual Studio 2013 is version "12.0".
        /// </summary>
        public bool IsVisualStudio2013
        {
            get { return VisualStudioVersion == "12.0"; }
        }
    }

    public enum HostingEnvironment
    {
        IIS,
        LocalHost,
        Azure
    }

    public enum LanguageType
    {
        CSharp,
        VB
    }

    public enum AuthenticationStorage
    {
        Web_config
    }

    public enum BuildType
    {
        Release
    }

    public enum StorageType
    {
        File_system
    }

    public enum AuthenticationType
    {
        Application
    }
}
