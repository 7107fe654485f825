/*
 * Holds the package GUID string used by the package's Guid attribute, and the command set GUID
 * that Initialize pairs with each command ID.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_0_3893
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "abf1cb6b-a00d-4624-93f3-c8f075bf7c06";
        public const string guidVSPackage2012CmdSetString = "b9a485c3-df88-4a00-983e-ee6353292fcd";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
