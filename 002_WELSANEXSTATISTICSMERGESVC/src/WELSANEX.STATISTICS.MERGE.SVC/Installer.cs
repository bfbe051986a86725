/*
 * Installer for the statistics service: it runs the service as LocalSystem with automatic start,
 * and lets install or uninstall pass a ServiceName parameter that overrides the name taken from
 * the Service class.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace WELSANEX.SVC.STATISTICS
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        public Installer()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            //Service will run under system account
            processInstaller.Account = ServiceAccount.LocalSystem;
            //Service will have Start Type of Automatic
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // A Service instance is created and disposed only to read its default name.
            using (Service service = new Service())
                serviceInstaller.ServiceName = service.ServiceName;
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }

        public override void Install(System.Collections.IDictionary savedState)
        {
            // The name must be set before base.Install registers the service under it; uninstall
            // needs the same name to find the service again.
            ApplyServiceName();
            base.Install(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            ApplyServiceName();
            base.Uninstall(savedState);
        }

        private void ApplyServiceName()
        {
            // A missing or empty ServiceName parameter keeps the default name; /ServiceName=Stats
            // gives Stats.
            string param = Context.Parameters["ServiceName"];
            if (param != null)
            {
                if (!param.Equals(""))
                    serviceInstaller.ServiceName = param;
            }
        }
    }
}
