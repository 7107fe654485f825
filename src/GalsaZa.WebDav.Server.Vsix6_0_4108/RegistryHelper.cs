#region Using Directives

using Microsoft.Win32;
using System.Security;

#endregion

namespace GalsaZa.WebDav.Server.Vsix6_0_4108
{
}
