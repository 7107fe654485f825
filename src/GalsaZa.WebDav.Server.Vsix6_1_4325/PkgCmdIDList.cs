/*
 * Menu command numbers; RunMethod turns each into a wizard action name.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4325
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;        
    };
}
