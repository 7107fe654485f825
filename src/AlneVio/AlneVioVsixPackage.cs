using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using EnvDTE;

using AlneVio.Commands;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace AlneVio
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideAutoLoad("{10534154-102D-46E2-ABA8-A6BFA25BA0BE}", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [InstalledProductRegistration("#110", "#112", "13.3.12932", IconResourceID = 400)] // Info on this package for Help/About
    [Guid(AlneVioVsixPackage.PackageGuidString)]
    public sealed class AlneVioVsixPackage : AsyncPackage
    {
        /// <summary>
        /// AlneVioVsixPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "B9B55A08-BCFD-4FCB-9389-01F44914540E";

        private async Task<object> CreateWebDavServiceServiceAsync(IAsyncServiceContainer container, CancellationToken cancellationToken, Type serviceType)
        {
            var svc = new AddWebDavService();
            await svc.InitializeAsync(this, cancellationToken);
            return svc;
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
#if !DEBUG
            try
            {
#endif

            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            DTE dte = await GetServiceAsync(typeof(DTE)) as DTE;

            base.InitializeAsync(cancellationToken, progress);
            AddService(typeof(AddWebDavService), CreateWebDavServiceServiceAsync, true);

            #pragma warning restore VSSDK006 // Check services exist
            await AddWebDavCommand.InitializeAsync(this, dte);
            await AddCalDavCommand.InitializeAsync(this, dte);

#if DEBUG
#else
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
#endif
        }
    }

    static class EnvDTEProjectType
    {
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }
}
