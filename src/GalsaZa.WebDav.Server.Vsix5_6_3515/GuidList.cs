/*
 * Package and command-set GUID strings, with the command-set string also parsed into a Guid that
 * pairs with each menu command ID.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix5_6_3515 {
    static class GuidList {
        public const string guidVSPackage2012PkgString = "030d873f-f84d-446f-9024-cb153ff80a90";
        public const string guidVSPackage2012CmdSetString = "9f090b8a-58e5-4794-b3a8-5955b2094a90";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
