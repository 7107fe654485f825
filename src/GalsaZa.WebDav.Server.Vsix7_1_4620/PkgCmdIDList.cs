/*
 * Defines the menu command IDs; RunMethod maps 0x100 to the WebDAV wizard command name.
 */
namespace GalsaZa.WebDav.Server.Vsix7_1_4620 {
	static class PkgCmdIDList {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
	};
}
