/*
 * Supplies the package GUID and the command-set GUID and IDs that Initialize pairs to register
 * both menu commands.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace GalsaZa.WebDav.Server.Vsix6_0_4108
{
    static class GuidList
    {
        /// <summary>
        /// Given to the package class as its Guid attribute.
        /// </summary>
        public const string guidVSPackage2012PkgString =
            "810ae35d-82a0-4b46-a5bd-e41ff654fee3";

        public const string guidVSPackage2012CmdSetString =
            "d0be2a21-4649-45cb-8d8d-2f1a889b7073";

        /// <summary>
        /// Built from the command-set string, so both CommandIDs in Initialize use this command
        /// set.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project =
            new Guid(guidVSPackage2012CmdSetString);
    }

    /// <summary>
    /// Command IDs inside the command set; RunMethod maps AddGalsaZaWebDAVServerImpl to the WebDAV action.
    /// </summary>
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 256u;

        /// <summary>
        /// RunMethod sends any ID other than 256 to the CalDAV/CardDAV action.
        /// </summary>
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 257u;
    }
}
