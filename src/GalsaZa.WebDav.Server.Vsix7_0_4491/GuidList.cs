/*
 * Holds the package GUID string and the command-set GUID. The parsed command-set Guid is paired
 * with the command IDs to identify the package's two menu commands.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_0_4491
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "950a965f-9044-47aa-88fa-ddecaeb28abf";
        public const string guidVSPackage2012CmdSetString = "2cf5eb7d-f4a6-4782-953b-0056d5f5aa88";
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
