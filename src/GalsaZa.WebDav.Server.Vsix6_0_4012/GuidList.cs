/*
 * GUID strings for the package and its command set; the command-set string is also parsed into a
 * Guid for building the menu CommandIDs.
 */
namespace GalsaZa.WebDav.Server.Vsix6_0_4012
{
    using System;

    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "bf68bb80-5514-4f71-ac8b-d84c240893b0";
        public const string guidVSPackage2012CmdSetString = "3c33aa2e-8bc0-4bd8-9ab2-4343141edb89";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
