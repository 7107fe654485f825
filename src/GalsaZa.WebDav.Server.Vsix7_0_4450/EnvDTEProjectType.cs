/*
 * Project-type GUIDs that the project-status check looks for among a project's aggregate type
 * GUIDs.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix7_0_4450
{
    static class EnvDTEProjectType// http://msdn.microsoft.com/en-us/library/bb166441.aspx
    {
        /// <summary>
        /// The same GUID, as a string literal, is compared against Project.Kind to choose the
        /// web-site branch.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
