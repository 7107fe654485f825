/*
 * Gives the command IDs within the command set, which the package maps to wizard command names.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3670
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
