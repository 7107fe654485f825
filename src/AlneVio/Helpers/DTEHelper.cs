using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AlneVio.Helpers
{
    internal class DTEHelper
    {
        internal static ProjectStatus WebDavCanBeAdded(DTE dte)
        {
			Project project = getActiveProject(dte);

            if (project != null)
                return DTEHelper.GetProjectStatus(project, dte);
            else return ProjectStatus.WrongProjectType;
		}

        /// <summary>
        /// Picks a project in this order: the first selected project, else the first startup
        /// project, else item 1, the first, of the solution's projects. It returns null when none of these
        /// gives one.
        /// </summary>
        internal static Project getActiveProject(DTE dte)
        {
			Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
			if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
			{
				activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
				if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
				{
					Projects projects = dte.Solution.Projects;
					if (projects == null || projects.Count == 0)
						return null;
					return projects.Item(1);
				}
				return dte.Solution.Item(activeSolutionProjects.GetValue(0)); // a startup project is named by its unique name
			}

			return activeSolutionProjects.GetValue(0) as Project;
		}

        /// <summary>
        /// A project counts as SDK-style web only when its file exists and the root Project element
        /// has Sdk exactly "Microsoft.NET.Sdk.Web". A PackageReference to GalsaZa.Server then marks
        /// it as already added. An empty path, a missing file or any other Sdk gives
        /// WrongProjectType.
        /// </summary>
        private static ProjectStatus GetNetCoreProjectStatus(string filePath)
        {
            if (false == string.IsNullOrEmpty(filePath))
            {
                FileInfo file = new FileInfo(filePath);
                if (false == file.Exists)
                {
                    return ProjectStatus.WrongProjectType;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                XmlNode projectNode = doc.SelectSingleNode("Project");
                string sdk = projectNode?.Attributes?.GetNamedItem("Sdk")?.Value;

                if (false == string.IsNullOrEmpty(sdk) && sdk == "Microsoft.NET.Sdk.Web")
                {
                    XmlNode webdavNode = projectNode.SelectSingleNode("ItemGroup/PackageReference[@Include='GalsaZa.Server']");
                    if (webdavNode != null)
                        return ProjectStatus.WebDavAlreadyAdded;
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// The SDK-style check runs first. Only when it gives WrongProjectType are the project type
        /// GUIDs and the assembly references examined.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE dte)
        {
            ProjectStatus status = GetNetCoreProjectStatus(project.FullName);
            if(status != ProjectStatus.WrongProjectType)
            {
                return status;
            }

            List<Guid> projectTypeGuids = GetProjectTypeGuids(project);
            if (!projectTypeGuids.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }

            // Only the C# project kind goes on to the reference scan; the VB kind is
            // WrongLanguage. Any other kind is WrongProjectType even when it has the web
            // application type GUID.
            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}")
            {
                if (project.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") return ProjectStatus.WrongLanguage; // only C# projects are supported
                bool noWebReference = true;
                VSLangProj.VSProject vsProject = (VSLangProj.VSProject)project.Object;
                // An GalsaZa.WebDAV.Server reference returns at once, whatever comes before it.
                // Otherwise the project needs a System.Web or System.Web.Mvc reference to qualify.
                foreach (VSLangProj.Reference reference in vsProject.References)
                {
                    if (reference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (reference.Name == "System.Web" || reference.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            return ProjectStatus.WrongProjectType;
        }

		public static List<Guid> GetProjectTypeGuids(Project proj)
		{
			if (proj == null)
			{
				return null;
			}

			string projectTypeGuids = "";
            #pragma warning disable VSSDK006 // Check services exist
            IVsSolution solution = (IVsSolution)DTEHelper.GetService(proj.DTE, typeof(IVsSolution));
            #pragma warning restore VSSDK006 // Check services exist
			IVsHierarchy hierarchy;
			int result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

			if (result == VSConstants.S_OK && hierarchy is IVsAggregatableProject)
			{
				// Get the project type guids
				IVsAggregatableProject aggregatableProject = (IVsAggregatableProject)hierarchy;
				result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
			}

			// The aggregate GUIDs come as one semicolon-separated string, for example "{A};{B}",
			// which gives two Guids. An empty string gives an empty list.
			string[] guidStrings = projectTypeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			List<Guid> guids = new List<Guid>(guidStrings.Length);
			foreach (string g in guidStrings)
				guids.Add(new Guid(g));

			return guids;
		}

        internal static object GetService(object serviceProvider, Type type)
		{
			return GetService(serviceProvider, type.GUID);
		}

		/// <summary>
		/// Gets a service defined by the serviceProviderObject using its GUID.
		/// <para>
		/// Functions even if serviceProviderObject is not an COM object. Currently serviceProvider can only
		/// be an IServiceProvider object.
		/// </para>
		/// </summary>
		/// <param name="serviceProviderObject">
		/// A service provider object that implements .NET IServiceProvider or OLE IServiceProvider interface.
		/// </param>
		/// <param name="guid">GUID of the service to be retrieved.</param>
		/// <returns>
		/// The service if the service provider is queried on the service GUID successfully or null otherwise.
		/// </returns>
		private static object GetService(object serviceProviderObject, Guid guid)
		{
			object service = null;
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;

			serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
			IntPtr servicePtr;

			Guid sid = guid;
			Guid iidServiceType = sid;
			// The service GUID is used both as the service id and as the interface id. A failing
			// HRESULT is raised as an exception instead of returning null.
			int hr = serviceProvider.QueryService(ref sid, ref iidServiceType, out servicePtr);
			if (hr != VSConstants.S_OK)
			{
				System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
			}
			else if (IntPtr.Zero != servicePtr)
			{
				// Convert the pointer into an object
				service = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(servicePtr);
				// GetObjectForIUnknown adds its own reference, so the reference returned by
				// QueryService is released here.
				System.Runtime.InteropServices.Marshal.Release(servicePtr);
			}

			return service;
		}

        /// <summary>
        /// For a .csproj this returns the folder joined with the project file name. Otherwise it
        /// returns the folder with exactly one trailing backslash.
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string fullPath = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                fullPath = Path.Combine(fullPath, Path.GetFileName(project.FullName));
            }
            else
            {
                fullPath = fullPath.TrimEnd('\\') + "\\";
            }
            return fullPath;
        }
    }
}
