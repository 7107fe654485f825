/*
 * Result of GetProjectStatus; only WebDavCanBeAdded enables the menu items and lets a click
 * proceed.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4288
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
