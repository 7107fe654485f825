/*
 * Numeric IDs that, with the command-set GUID, identify the two menu commands.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4285
{
    static class PkgCmdIDList
    {

        public const uint AddGalsaZaWebDAVServerImpl = 0x100; //256
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101; //257
    };
}
