/*
 * Result of GetProjectStatus; only WebDavCanBeAdded enables the menu commands.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4325
{
    /*Project Status*/
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
