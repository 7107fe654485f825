/*
 * Holds the package GUID string used for registration and the command set GUID under which both
 * menu commands are created, parsed once into guidWizardPackage2010Project.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4841
{
	using System;

	static class GuidList
	{
		public const string guidVSPackage2012PkgString = "e333af91-978f-4c1a-a712-a49f736fc67d";
		public const string guidVSPackage2012CmdSetString = "7578021a-66db-4f31-baa4-1157157d16a9";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
	}
}
