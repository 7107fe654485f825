/*
 * Result of GetProjectStatus; only WebDavCanBeAdded enables the commands and lets the wizard run.
 */
namespace GalsaZa.WebDav.Server.Vsix8_1_5257
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage,
    }
}
