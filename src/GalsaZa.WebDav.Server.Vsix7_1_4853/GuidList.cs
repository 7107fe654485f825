/*
 * Defines the package GUID string and the command-set GUID string. The command-set string is also
 * parsed into the Guid that, paired with a numeric ID, identifies each menu command.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_1_4853
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "563c1a20-29dc-4677-aee2-3dc804d07754";
        public const string guidVSPackage2012CmdSetString = "84a482d7-b4c4-4ca1-8ea3-8af1d7b28c97";
        public static readonly Guid guidWizardPackage2010Project =
            new Guid(guidVSPackage2012CmdSetString);
    }
}
