/*
 * The package GUID feeds the package's Guid attribute; the command-set string is parsed into the
 * Guid that both menu CommandIDs use.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix5_5_3486
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "ef40d869-1d9e-4047-85d3-cfc348179d1b";
        public const string guidVSPackage2012CmdSetString = "53002a6c-5610-42d3-ac6d-747d1ed032e2";
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    }
}
