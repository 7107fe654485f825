/*
 * Holds the package GUID string used by the package's Guid attribute, and the command-set GUID
 * that both menu commands use in their CommandIDs.
 */
namespace GalsaZa.WebDav.Server.Vsix6_1_4288
{
    using System;

    internal static class GuidList
    {
        public const string guidVSPackage2012PkgString = "f55ac80a-f418-4a5c-bcaf-70b6a5ce7aa0";
        public const string guidVSPackage2012CmdSetString = "04be7935-e27d-468e-984a-816dcbf6f2e0";

        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
