namespace GalsaZa.WebDav.Server.Vsix6_1_4288
{
    using System;

    internal static class EnvDTEProjectType
    {
        // Note: these values can be found in HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\Projects
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        /// <summary>
        /// Project type GUID of web application projects, matched against the aggregate project
        /// type GUIDs.
        /// </summary>
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
