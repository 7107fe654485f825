/*
 * Result of GetProjectStatus; only WebDavCanBeAdded enables the menu commands and lets the wizard
 * run.
 */
using EnvDTE80;
using EnvDTE;

namespace GalsaZa.WebDav.Server.Vsix5_5_3486
{
    public enum ProjectStatus {WebDavAlreadyAdded, WebDavCanBeAdded, WrongProjectType, WrongLanguage};
}
