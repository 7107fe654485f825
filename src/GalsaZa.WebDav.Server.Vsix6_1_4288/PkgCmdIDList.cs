/*
 * Command IDs for the WebDAV and CalDAV/CardDAV menu items within that command set.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4288
{
    internal static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
