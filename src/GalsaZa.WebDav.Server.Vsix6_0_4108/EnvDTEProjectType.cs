/*
 * Holds the two project-type GUIDs that GetProjectStatus looks for in a project's aggregate type
 * GUID list to accept only web sites and web applications.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.CommandBars;

namespace GalsaZa.WebDav.Server.Vsix6_0_4108
{
    static class EnvDTEProjectType
    {
        /// <summary>
        /// The same value is compared with project.Kind to pick the web-site branch.
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");

        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
