/*
 * Outcome of GetProjectStatus; only WebDavCanBeAdded enables the menu commands and lets the wizard
 * run.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4841
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage,
    }
}
