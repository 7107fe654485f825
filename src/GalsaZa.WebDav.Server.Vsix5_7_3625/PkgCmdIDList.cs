/*
 * Command IDs that, paired with the command-set GUID, identify the two menu commands.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3625 {
  static class PkgCmdIDList {
    public const uint AddGalsaZaWebDAVServerImpl      = 0x0100;
    public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x0101;
  };
}
