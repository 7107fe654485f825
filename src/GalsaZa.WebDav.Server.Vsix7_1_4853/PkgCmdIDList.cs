/*
 * Numeric command IDs that, paired with the command-set GUID, identify the two menu commands.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4853
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
}
