/*
 * Menu command IDs; RunMethod treats 0x100 as WebDAV and any other as CalDAV/CardDAV.
 */
namespace GalsaZa.WebDav.Server.Vsix5_6_3515 {
    static class PkgCmdIDList {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
}
