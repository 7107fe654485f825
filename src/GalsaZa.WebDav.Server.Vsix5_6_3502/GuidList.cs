namespace GalsaZa.WebDav.Server.Vsix5_6_3502
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    static class GuidList
    {
        /// <summary>
        /// VSPackage2012 GUID.
        /// </summary>
        public const string guidVSPackage2012PkgString = "cb3bf204-8995-4136-967f-ddb17a956c8e";
        /// <summary>
        /// VSPackage2012 Command Set GUID.
        /// </summary>
        public const string guidVSPackage2012CmdSetString = "0d3f3597-9d28-456b-87f4-c0dce385c326";

        /// <summary>
        /// The project menu commands are registered under the command set GUID, so this value must
        /// match the command set declared for the menu resource.
        /// </summary>
        public static readonly System.Guid guidWizardPackage2010Project = new System.Guid(guidVSPackage2012CmdSetString);
    }
}
