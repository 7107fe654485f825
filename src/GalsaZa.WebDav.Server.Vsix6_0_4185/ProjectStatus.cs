/*
 * Result of checking the active project; menu commands are enabled only for WebDavCanBeAdded, and
 * the other values pick the message shown.
 */
namespace GalsaZa.WebDav.Server.Vsix6_0_4185
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
