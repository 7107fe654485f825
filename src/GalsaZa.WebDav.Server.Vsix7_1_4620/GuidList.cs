/*
 * Holds the package GUID used by the Guid attribute and the command-set GUID from which both menu
 * command IDs are built.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_1_4620 {
	static class GuidList {
        public const string guidVSPackage2012PkgString = "3ea830dc-16ca-4d65-8e8d-9919313c3c91";
        public const string guidVSPackage2012CmdSetString = "1ce9aa0f-ad89-40ad-944f-9d455da04030";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
	};
}
