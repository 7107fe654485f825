namespace GalsaZa.WebDav.Server.Vsix6_0_4185
{
    using System;

    /// <summary>
    /// The Visual Studio solution project type.
    /// </summary>
    /// <seealso href="http://msdn.microsoft.com/en-us/library/bb165177.aspx">Visual Studio solution project types</seealso>
    static class EnvDTEProjectType
    {
        /// <summary>
        /// Project type GUIDs that mark web sites and web applications.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
