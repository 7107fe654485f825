/*
 * Menu command IDs; RunMethod sends 0x100 to the WebDAV wizard and any other ID to the
 * CalDAV/CardDAV one.
 */
namespace GalsaZa.WebDav.Server.Vsix6_0_4185
{
    internal static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
