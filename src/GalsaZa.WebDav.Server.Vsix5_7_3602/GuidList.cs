using System;

namespace GalsaZa.WebDav.Server.Vsix5_7_3602
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "b39615fc-cb4a-41a2-a24e-7716e323f646";
        /// <summary>
        /// The command set GUID has the same value as guidWizardPackage2010Project, which is the
        /// GUID Initialize uses to build both menu CommandIDs.
        /// </summary>
        public const string guidVSPackage2012CmdSetString = "dedaac87-dd8e-44b8-afa3-49d83e24085c";

		// A GUID representing WebDAV Server Implementation for v2010+ project.
		public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
	}
}
