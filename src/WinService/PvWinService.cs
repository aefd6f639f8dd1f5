/*
 * Hosts a worker thread either as a Windows service or, when interactive, as a console program
 * that can also install or uninstall the service. Run stores the worker delegate first, and both
 * StartService and OnStart read it to launch a background thread. OnStop waits up to thirty
 * seconds for that thread before interrupting it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using qualara.Helpers;
using NLog;
using ILogger = NLog.ILogger;

namespace dornenix.WinService
{
    internal class PvWinService : ServiceBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        public static Thread WorkerThread;
        public static ThreadStart WorkerProc { get; set; }

        /// <summary>
        /// Mono's Environment.UserInteractive is always false, so under Mono the program counts as
        /// interactive unless mono-service hosts it.
        /// </summary>
        internal static bool UserInteractive => Type.GetType("Mono.Runtime") == null
            ? Environment.UserInteractive
            : !Environment.GetCommandLineArgs()[0].EndsWith("mono-service.exe", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Exceptions from flushing are swallowed, so callers never see an error from this call.
        /// </summary>
        internal static void FlushLog()
        {
            try
            {
                LogManager.Flush();
            }
            catch
            {
            }
        }
        public static bool CheckInstallUninstall(params string[] args)
        {
            return CheckInstallUninstall(Assembly.GetExecutingAssembly(), args);
        }
        public static bool CheckInstallUninstall(Assembly asm, params string[] args)
        {
            if (args == null) return false;
            // Arguments are joined before matching, so "-I" matches, and so do split forms like
            // "-" and "i"; empty arguments or any other combination fall to default.
            var mode = String.Concat(args).ToLowerInvariant();

            switch (mode)
            {
                case "-i":
                    InstallService(asm);
                    return true;
                case "-u":
                    UninstallService(asm);
                    return true;
                default:
                    return false;
            }
        }
        private static void InstallService(Assembly asm)
        {
            try
            {
                using (var installer = GetInstaller(asm))
                {
                    IDictionary state = new Hashtable();
                    // If Install or Commit throws, Rollback undoes partial work; a failure inside
                    // Rollback is swallowed so the original exception is rethrown.
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch
                    {
                        try { installer.Rollback(state); } catch { }
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        private static void UninstallService(Assembly asm)
        {
            try
            {
                using (var installer = GetInstaller(asm))
                {
                    IDictionary state = new Hashtable();
                    installer.Uninstall(state);
                }
            }
            catch
            {
                throw;
            }
        }
        private static AssemblyInstaller GetInstaller(Assembly asm)
        {
            // The assembly installer runs the RunInstaller-marked installer classes of the given
            // assembly, such as InternalInstaller.
            return new AssemblyInstaller(asm, null)
            {
                UseNewContext = true
            };
        }
        internal static void StartService()
        {
            // IsBackground lets the process exit without waiting for the worker, for example once
            // Console.ReadLine returns in interactive mode.
            WorkerThread = new Thread(WorkerProc) { IsBackground = true };
            WorkerThread.Start();
        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            // Requests 60 seconds from the service controller, which covers the 30-second join
            // with margin.
            RequestAdditionalTime(60000);
            var t = WorkerThread;
            if (t == null)
                return;
            // Clearing the static field before joining makes a repeated OnStop call return early.
            WorkerThread = null;
            if (!t.Join(30000))
                t.Interrupt();
        }
        public static void Run(string[] args, ThreadStart workerProc)
        {
            WorkerProc = workerProc;

            if (UserInteractive)
            {
                try
                {
                    // Install or uninstall failures are only logged, after which the worker still
                    // starts.
                    if (CheckInstallUninstall(args))
                        return;
                }
                catch (Exception ex)
                {
                    QualaraHelper.WriteException(Log, ex);
                }

                StartService();
                // The console run lasts until a line is entered, then Run returns.
                Console.ReadLine();
            }
            else
                ServiceBase.Run(new PvWinService());
        }
    }
}
