/*
 * Holds the package and command-set GUID strings; the command-set string is also parsed once into
 * a Guid that builds both menu command IDs.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4830
{
	using System;
	using System.Runtime.InteropServices;

	static class GuidList
    {
        public const string guidVSPackage2012PkgString = "9576f5f8-d775-49d6-93f8-c3c73c76d401";
        public const string guidVSPackage2012CmdSetString = "69c9bfa9-79b2-4e41-beee-b41d73d0a4f6";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
