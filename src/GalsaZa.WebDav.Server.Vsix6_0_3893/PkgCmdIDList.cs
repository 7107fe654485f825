/*
 * Command IDs in the package's command set, registered by Initialize.
 */
namespace GalsaZa.WebDav.Server.Vsix6_0_3893
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
}
