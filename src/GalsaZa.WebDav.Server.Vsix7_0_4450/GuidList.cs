/*
 * Package and command-set identifiers. The package string feeds the package's Guid attribute.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_0_4450
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "4a1c98b8-a40d-4ca6-9c36-7a55875fb163";
        public const string guidVSPackage2012CmdSetString = "0f9f84fb-7096-42ab-9bad-23174e89dd42";
        /// <summary>
        /// Pairs with each PkgCmdIDList value to build the two menu CommandIDs.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    }
}
