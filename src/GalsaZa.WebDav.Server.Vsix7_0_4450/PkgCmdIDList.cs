/*
 * Menu command IDs. RunMethod passes the WebDAV action for 0x100 and the CalDAV/CardDAV action
 * otherwise.
 */
namespace GalsaZa.WebDav.Server.Vsix7_0_4450
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
