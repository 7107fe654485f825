namespace GalsaZa.WebDav.Server.Vsix8_0_5051{
    using System;

    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    internal static class GuidList {
        /// <summary>
        /// Package GUID; the Guid attribute on the package class reads this constant, so it must
        /// stay in step with the registered package.
        /// </summary>
        public const string guidVSPackage2012PkgString = "4e6b412c-3e9c-4e74-b467-e7e28ec566fa";

        /// <summary>
        /// Command set GUID; the commands' CommandIDs are built from it and must match the .vsct
        /// command set.
        /// </summary>
        public const string guidVSPackage2012CmdSetString = "b9e68fb1-326e-460b-bca6-884040248368";
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
