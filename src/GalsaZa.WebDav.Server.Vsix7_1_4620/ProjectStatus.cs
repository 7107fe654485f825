/*
 * Lists the results of classifying the active project; only WebDavCanBeAdded enables the commands.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4620
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded, WebDavCanBeAdded,
        WrongProjectType, WrongLanguage
    }
}
