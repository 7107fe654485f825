/*
 * Outcome of the project check; only WebDavCanBeAdded enables the menu commands.
 */
namespace GalsaZa.WebDav.Server.Vsix5_7_3625 {
  public enum ProjectStatus {
    WebDavAlreadyAdded = 0,
    WebDavCanBeAdded = 1,
    WrongProjectType = 2,
    WrongLanguage = 3,
  }
}
