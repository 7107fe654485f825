/*
 * Menu command IDs: RunMethod passes the WebDAV action for 0x100, and CalDAV/CardDAV for any other
 * ID.
 */
namespace GalsaZa.WebDav.Server.Vsix5_5_3486
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl =       0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
