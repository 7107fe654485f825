using System.Net;
using System.Net.Sockets;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator
{
    public static class WizardUtil
    {
        /// <summary>
        /// A TCP port that no program on this machine listens on now, for the project to run on.
        /// </summary>
        public static int GetFreeTcpPort(ProcessingParams prms)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
