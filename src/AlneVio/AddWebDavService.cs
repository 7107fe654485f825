/*
 * Holds the Visual Studio DTE automation object for a service the package creates; callers must
 * await InitializeAsync, which reaches the main thread before asking the provider for DTE.
 */
using EnvDTE;

using AlneVio.Commands;

using Microsoft.VisualStudio.Shell;

using System;
using System.Threading;
using System.Threading.Tasks;

using Task = System.Threading.Tasks.Task;


namespace AlneVio
{

    public class AddWebDavService 
    {

        /// <summary>
        /// Visual Studio DTE instance.
        /// </summary>
        private DTE _dte;

        public async Task InitializeAsync(IAsyncServiceProvider provider, CancellationToken cancellationToken)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            // The as cast leaves _dte null when the provider returns no DTE or some other type.
            _dte = await provider.GetServiceAsync(typeof(DTE)) as DTE;
        }
    }
}
