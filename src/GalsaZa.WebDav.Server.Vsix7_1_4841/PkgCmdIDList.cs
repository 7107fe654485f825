/*
 * Command IDs within the command set; RunMethod turns them into wizard command names.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4841
{
	static class PkgCmdIDList
	{
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
	};
}
