/*
 * Defines the package GUID and the command-set GUID, which is parsed once into a Guid for menu
 * command IDs.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_1_4806
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "bb57dfb5-35bd-4db5-96b6-114b34f4e34a";
        public const string guidVSPackage2012CmdSetString = "f7a30015-2583-4339-8234-be50509ed911";
        /// <summary>
        /// Built from the command-set string, not the package string.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
