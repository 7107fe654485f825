namespace GalsaZa.WebDav.Server.Vsix6_0_4108
{
    /// <summary>
    /// Project status.
    /// </summary>
    public enum ProjectStatus
    {
        /// <summary>
        /// Project with WebDAV server.
        /// </summary>
        WebDavAlreadyAdded = 0,
        /// <summary>
        /// WebDAV server can be installed.
        /// </summary>
        WebDavCanBeAdded = 1,
        /// <summary>
        /// The project is not a web project.
        /// </summary>
        WrongProjectType = 2,
        /// <summary>
        /// The project of the wrong language (not a C# site).
        /// </summary>
        WrongLanguage = 3
    }
}
