/*
 * Lists the outcomes of checking whether the WebDAV library can be added to a project, and only
 * WebDavCanBeAdded enables the menu commands.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

using VSLangProj;
using Microsoft.VisualStudio.Shell;


namespace GalsaZa.WebDav.Server.Vsix5_7_3670
{
    public enum ProjectStatus
    {        
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
