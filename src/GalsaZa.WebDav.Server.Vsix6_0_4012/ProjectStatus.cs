namespace GalsaZa.WebDav.Server.Vsix6_0_4012
{
    /// <summary>
    /// The outcome of the availability check; only WebDavCanBeAdded enables the commands.
    /// </summary>
    public enum ProjectStatus
    {
        //Availability and reason why not
        WebDavAlreadyAdded, //Already installed in this project
        WebDavCanBeAdded, //WebDav can be installed in this project
        WrongProjectType, //NOT available because it is not a web project
        WrongLanguage,//NOT available because it is not a project in C#
    }
}
