/*
 * Package and command-set GUIDs for the menu package.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_1_4325
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "f045ab49-4aff-469a-922c-b35c51ff5de7";
        public const string guidVSPackage2012CmdSetString = "94e21642-b408-450c-9339-35f29393d6fe";

        /// <summary>
        /// Parsed from the command-set string, so CommandIDs in Initialize use that same GUID.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
