/*
 * GUID strings identifying the package and the command set its menu items belong to.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_0_4185
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "7f014d8f-2e42-4eef-89e4-12e54cec2b31";
        public const string guidVSPackage2012CmdSetString = "78759b9a-dfcc-4e2d-829c-d5fb524a8fe4";
        /// <summary>
        /// Command group GUID for both menu commands, parsed from the command-set string.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
