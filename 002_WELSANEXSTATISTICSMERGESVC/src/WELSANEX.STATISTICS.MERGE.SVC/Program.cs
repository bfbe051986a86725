/*
 * Starts the service under the service control manager, or, when run interactively with a switch,
 * runs it in the console, installs it or uninstalls it. The switch is taken from the first
 * argument, and a second argument, when present, sets the service name passed to the installer.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;


namespace WELSANEX.SVC.STATISTICS
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main(string[] args)
        {
            Service service = new Service();
            if (Environment.UserInteractive && (args.Contains("-u") || args.Contains("-i") || args.Contains("-c")))
            {
                switch (args[0])
                {
                    case "-c":
                        // Sends Debug output to the console so trace messages can be seen in
                        // console mode.
                        System.Diagnostics.Debug.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(System.Console.Out));

                        service.StartConsole(args);
                        // Ctrl+C stops the service that StartConsole began.
                        Console.CancelKeyPress += delegate
                        {
                            service.StopConsole();
                        };
                        break;
                    case "-i":
                        // With exactly two arguments, the second becomes the installer's service
                        // name; otherwise the installer's default name is used.
                        if (args.Length == 2)
                            ManagedInstallerClass.InstallHelper(new[] { "/ServiceName=" + args[1], Assembly.GetExecutingAssembly().Location });
                        else
                            ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                        break;
                    case "-u":
                        if (args.Length == 2)
                            ManagedInstallerClass.InstallHelper(new[] { "/u", "/ServiceName=" + args[1], Assembly.GetExecutingAssembly().Location });
                        else
                            ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                }
            }
            else
            {
                // Without an interactive session or a recognized switch, control goes to the
                // service control manager.
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
            { 
                new Service() 
            };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
