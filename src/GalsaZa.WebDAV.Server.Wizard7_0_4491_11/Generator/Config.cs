using System;
using System.IO;


namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator
{
    /// <summary>
    /// Provides configuration to Generator project.
    /// </summary>
    class Config
    {
        /// <summary>
        /// Path to generator's exe folder.
        /// </summary> 
        public static string PathToCallingAssembly
        {
            get
            {
                // EscapedCodeBase is turned into a local path so folders with spaces or escaped
                // characters resolve. The result is the folder of whichever assembly calls this
                // getter.
                return Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetCallingAssembly().EscapedCodeBase).LocalPath);
            }
        }

        private static string pathToGalsaZaWebDavDll = null;

        /// <summary>
        /// Returns path to GalsaZa.WebDav.Server Dll
        /// </summary>
        public static string PathToGalsaZaWebDavDll
        {
            get        
            {
                // Computed on first read and cached for the rest of the process.
                if (!string.IsNullOrEmpty(pathToGalsaZaWebDavDll))
                    return pathToGalsaZaWebDavDll;

                //we are in Wizard\bin\SampleGenerator
                string dll = Path.Combine(TwoFoldersHigher(PathToCallingAssembly), @"Server\bin\.Net 4.5.1\GalsaZa.WebDAV.Server.dll");
                pathToGalsaZaWebDavDll = dll;
                return dll;
            }
        }

        /// <summary>
        /// Returns path to RefactoringEssentials.dll
        /// </summary>
        public static string PathToRefactoringEssentialsDll
        {
            // Unlike the other paths, this one is recomputed on every read.
            get {
                //we are in Wizard\bin\SampleGenerator

                return Path.Combine(TwoFoldersHigher(PathToCallingAssembly), @"Tools\RefactoringEssentials.dll");
            }
        }

        private static string sampleModelPath = null;

        /// <summary>
        /// Path to a folder with a demo WebProject to autogenerate.
        /// </summary>
        public static string SampleModelPath
        {
            get
            {
                if (!string.IsNullOrEmpty(sampleModelPath))
                    return sampleModelPath;

                //we are in Wizard\bin\SampleGenerator
                string path = Path.Combine(TwoFoldersHigher(PathToCallingAssembly),"VSWizardSampleModel");
                sampleModelPath = path;
                return path;
            }
        }

        private static string pathToGalsaZaCollabDll = null;

        /// <summary>
        /// Returns path to GalsaZa.Collab Dll
        /// </summary>
        public static string PathToGalsaZaCollabDll
        {
            get
            {
                if (!string.IsNullOrEmpty(pathToGalsaZaCollabDll))
                    return pathToGalsaZaCollabDll;

                //we are in Wizard\bin\SampleGenerator
                string dll = Path.Combine(TwoFoldersHigher(PathToCallingAssembly), @"GalsaZa.Collab\bin\.Net 4.5\GalsaZa.Collab.dll");
                pathToGalsaZaCollabDll = dll;
                return dll;
            }
        }

        /// <summary>
        /// Get path two folders higher from <paramref name="path"/>
        /// </summary>
        /// <param name="path">
        /// Initial path.
        /// </param>
        private static string TwoFoldersHigher(string path)
        {
            // For "C:\Wizard\bin\SampleGenerator" this gives "C:\Wizard". With a trailing
            // backslash only one level is removed, giving "C:\Wizard\bin".
            return Path.GetDirectoryName(Path.GetDirectoryName(path));
        }
    }
}
