namespace GalsaZa.WebDav.Server.Vsix6_0_3893
{
    /// <summary>
    /// This enum described the wizard menu status.
    /// </summary>
    public enum ProjectStatus
    {
        /// <summary>
        /// Only WebDavCanBeAdded enables the menu commands; the other values choose the message
        /// shown.
        /// </summary>
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
