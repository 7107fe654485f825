/*
 * Holds the package and command-set GUIDs, as strings and one parsed Guid.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_1_4285

{

    static class GuidList

    {

        


        public const string guidVSPackage2012PkgString = "b6bd2489-7cfd-412f-98cd-195aa986f54f";


        public const string guidVSPackage2012CmdSetString = "4ffde421-6cad-4516-b702-c26efcdc5f6c";

        /// <summary>
        /// Pairs with the PkgCmdIDList IDs to form each menu command's CommandID.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);

    };

}
