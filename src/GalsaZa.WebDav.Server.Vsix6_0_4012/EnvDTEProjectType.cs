/*
 * Project type GUIDs; GetProjectStatus rejects a project whose aggregate type list contains
 * neither of them.
 */
using System;
using EnvDTE;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE80;
using System.ComponentModel.Design;

namespace GalsaZa.WebDav.Server.Vsix6_0_4012
{
    static class EnvDTEProjectType
    {
        /// <summary>
        /// GetProjectStatus also compares project.Kind against this same GUID written as a literal
        /// string, so the two must change together.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
