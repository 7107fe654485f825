/*
 * Numeric IDs of the two menu commands, each paired with the command-set GUID.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3609
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    }
}
