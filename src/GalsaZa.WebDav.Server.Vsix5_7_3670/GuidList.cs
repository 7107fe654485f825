/*
 * Holds the package GUID and the command-set GUID as strings, and parses the command-set string
 * into the Guid that both menu commands are registered under.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix5_7_3670
{
    internal static class GuidList
    {
        public const string guidVSPackage2012PkgString = "1c089725-fd92-4041-a961-f5cd6d28af78";
        public const string guidVSPackage2012CmdSetString = "a123328c-e764-4dd4-b78f-0b2bd8a5ba63";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    }
}
