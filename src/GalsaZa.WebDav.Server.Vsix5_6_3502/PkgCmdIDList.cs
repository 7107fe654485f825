/*
 * Menu command ids, paired with the command set GUID when commands are registered.
 */
namespace GalsaZa.WebDav.Server.Vsix5_6_3502
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        /// <summary>
        /// RunMethod maps any id other than 0x100 to the CalDAV/CardDAV action.
        /// </summary>
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
