/*
 * Two project type GUIDs that GetProjectStatus looks for in a project's aggregate type list.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix6_1_4325
{
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
