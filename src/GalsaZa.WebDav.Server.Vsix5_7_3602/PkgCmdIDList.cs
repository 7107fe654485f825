/*
 * Menu command IDs, registered in Initialize under the package's command-set GUID.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3602
{
	static class PkgCmdIDList
	{
		public const uint AddGalsaZaWebDAVServerImpl = 0x100;
		public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
	}
}
