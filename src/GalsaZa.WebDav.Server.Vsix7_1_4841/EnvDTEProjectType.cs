/*
 * Holds the two project type GUIDs, web site and web application; GetProjectStatus requires a
 * project to carry at least one of them.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4841
{
    using System;
    internal static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
