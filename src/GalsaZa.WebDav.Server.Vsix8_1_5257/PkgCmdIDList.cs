/*
 * IDs of the two menu commands; RunMethod maps each to a wizard command name.
 */
namespace GalsaZa.WebDav.Server.Vsix8_1_5257
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;

    };
}
