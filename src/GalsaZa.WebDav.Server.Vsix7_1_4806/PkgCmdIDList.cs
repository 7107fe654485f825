/*
 * Numeric IDs for the two menu commands, paired with the command-set GUID.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4806
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = /*0x0100*/ 256;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = /*0x0101*/ 257;
    }
}
