/*
 * Menu command IDs; RunMethod treats any ID other than 0x100 as CalDAV/CardDAV.
 */
namespace GalsaZa.WebDav.Server.Vsix6_0_4012
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
}
