/*
 * Holds the package and command-set GUID strings, plus a Guid parsed from the command-set string
 * that both menu commands are built on.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix5_7_3628
{
    internal static class GuidList
    {
        public const string guidVSPackage2012PkgString = "86a67d7c-54a2-4699-b513-378cf99ec1f8";
        public const string guidVSPackage2012CmdSetString = "572d48fe-101b-4a0b-8a8c-3a8bebe39f7f";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);

    };
}
