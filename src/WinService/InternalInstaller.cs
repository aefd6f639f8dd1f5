/*
 * Registers a Windows service that starts automatically and runs as LocalSystem, using one shared
 * name for its service name, display name and description.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace dornenix.WinService
{
    [RunInstaller(true)]
    public class InternalInstaller : Installer
    {
        /// <summary>
        /// Static and writable, so a new value only takes effect if set before an installer
        /// instance is built.
        /// </summary>
        public static string ServiceName = @"Generic Service";

        public InternalInstaller()
        {
            var spi = new ServiceInstaller
            {
                StartType = ServiceStartMode.Automatic,
                ServiceName = ServiceName,
                DisplayName = ServiceName,
                Description = ServiceName
            };
            Installers.Add(spi);
            var spp = new ServiceProcessInstaller {Account = ServiceAccount.LocalSystem};
            Installers.Add(spp);
        }
    }
}
