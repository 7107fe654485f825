/*
 * Holds the package GUID and the command-set GUID that ties this package's menu commands together.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3609
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "5cdf9e18-d7b8-4d12-b8be-8682e3d9fbdd";
        public const string guidVSPackage2012CmdSetString = "533255e8-676d-42b0-9043-efa51447c74a";

        /// <summary>
        /// Parsed from the command-set string; Initialize pairs it with each command ID to build
        /// the CommandID values.
        /// </summary>
        public static readonly System.Guid guidWizardPackage2010Project = new System.Guid(guidVSPackage2012CmdSetString);
    };
}
