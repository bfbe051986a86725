/*
 * Entry point that picks how the process runs. In an interactive session it either runs the
 * service logic in the console (no arguments or "-c") or installs or uninstalls the service
 * through the .NET installer ("-i" or "-u"). Otherwise it hands the same Service object to the
 * Service Control Manager. An optional second argument is forwarded as /ServiceName, which the
 * Installer class reads to override its default name.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;

namespace WELSANEX.SERVICES
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        static void Main(string[] args)
        {
            // One instance serves both paths, so console runs and SCM runs execute the same
            // OnStart and OnStop code.
            Service service = new Service();
            // Debug - uruchom w wersji aplikacji konsolowej.
            if (Environment.UserInteractive)
            {
                // No arguments behaves exactly like "-c".
                if (args.Count() == 0)
                {
                    service.StartConsole(args);
                    // The Ctrl+C handler is attached only after StartConsole returns, and it calls
                    // StopConsole on the same instance.
                    Console.CancelKeyPress += (sender, e) => {
                        service.StopConsole();
                    };
                }
                else
                {
                    switch (args[0])
                    {
                        case "-c":
                            {
                                service.StartConsole(args);
                                Console.CancelKeyPress += (sender, e) => {
                                    service.StopConsole();
                                };
                            }
                            break;
                        case "-i":
                            {
                                // Instalacja usługi.
                                if (args.Length == 2)
                                {
                                    // "-i name" installs under the given name; plain "-i" keeps
                                    // the installer's default taken from ServiceMgr.ServiceName.
                                    ManagedInstallerClass.InstallHelper(new string[] { "/ServiceName=" + args[1], Assembly.GetExecutingAssembly().Location });
                                }
                                else
                                {
                                    ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                                }
                            }
                            break;
                        case "-u":
                            {
                                // Odinstalowanie usługi.
                                if (args.Length == 2)
                                {
                                    // "/u" switches InstallHelper to uninstall; the name must
                                    // match the one used at install.
                                    ManagedInstallerClass.InstallHelper(new string[] { "/u", "/ServiceName=" + args[1], Assembly.GetExecutingAssembly().Location });
                                }
                                else
                                {
                                    ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                                }

                            }
                            break;
                        // Unknown switches do nothing, and the process then exits.
                        default:
                            break;
                    }
                }
            }
            // W przeciwnym wypadku uruchom usługę.
            else
            {
                // Blocks until the SCM stops the service.
                ServiceBase.Run(service);
            }
        }
    }

}
