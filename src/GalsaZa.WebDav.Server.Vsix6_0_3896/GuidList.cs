/*
 * Holds the package GUID used for registration and the command-set GUID that both menu commands
 * are built on.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_0_3896
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "ae7fd98b-bb8f-4e8b-8b70-365601e296f6";
        public const string guidVSPackage2012CmdSetString = "4a68d929-77ae-4b7f-877f-2e164ea0cf93";
        /// <summary>
        /// Parsed once from the command-set string; Initialize pairs it with each command number.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
