/*
 * Results of DTEHelper's check of whether the active project can take the server.
 */
namespace AlneVio
{
    public enum ProjectStatus
    {
        WebDavAlreadyAdded,
        WebDavCanBeAdded,
        WrongProjectType,
        WrongLanguage
    }
}
