/*
 * Holds the package GUID string used by the package's Guid attribute and the command set GUID,
 * which is parsed into guidWizardPackage2010Project for both menu CommandIDs.
 */
using System;
namespace GalsaZa.WebDav.Server.Vsix8_1_5257
{
    static class GuidList
    {
		public const string guidVSPackage2012PkgString = "9f8a3507-16e1-4013-9dc0-ae12ce7688bd";
		public const string guidVSPackage2012CmdSetString = "41adc0f0-1be8-4908-8e91-7f60a4ffccbd";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
