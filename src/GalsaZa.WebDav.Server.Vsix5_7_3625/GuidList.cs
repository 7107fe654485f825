/*
 * Holds the package GUID string and the command-set GUID, both as a string and as a parsed Guid.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix5_7_3625
{
  static class GuidList
  {
    public const string guidVSPackage2012PkgString    = "f4391521-0313-4554-8e6e-0255169c4302";
    public const string guidVSPackage2012CmdSetString = "57487fe0-aa15-4ab7-a971-174b3afe5f9d";   

    /// <summary>
    /// Parsed from the command-set string, not the package one.
    /// </summary>
    public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);

  }
}
