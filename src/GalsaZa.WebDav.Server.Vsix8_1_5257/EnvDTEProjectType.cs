/*
 * Holds two project type GUIDs that GetProjectStatus looks for among a project's aggregate type
 * GUIDs.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix8_1_5257
{
	static class EnvDTEProjectType
	{
		internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
		internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
	}
}
