/*
 * Defines the shape of the XML configuration and the installer that registers the service.
 * ServiceConfiguration is the root type that ServiceController deserializes from
 * ServiceConfiguration.xml, with its public fields mapping to XML elements. Installer is found by
 * the .NET install tools through RunInstaller and registers the service under LocalSystem with
 * automatic start. Command-line parameters can override the service name and add a single
 * dependency.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Collections;
using System.Configuration;
using System.Security.Principal;
using System.Xml.Serialization;
using WELSANEX.SERVICES.BL;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using WELSANEX.DAL.WELSANEX;
using DevExpress.Xpo.Metadata;
using WELSANEX.BL;
using DevExpress.Data.Filtering;
using WELSANEX.BL.Mgr;
using WELSANEX.BL.Common;
using System.Dynamic;
using WELSANEX.RESOURCES;

namespace WELSANEX.SERVICES
{
    public class ServiceConfiguration
    {
        /// <summary>
        /// Given to XPO to build the connection provider; when logged, any value after "d=" is
        /// masked.
        /// </summary>
        public string ConnectionString;
        public string Language;
        /// <summary>
        /// Optional; when null, ServiceController skips assembly loading. Each path is relative to
        /// the executable's folder.
        /// </summary>
        public AssemblyCfg[] Assemblies;
        /// <summary>
        /// Each enabled entry becomes a ServiceDispatcher in ServiceController.Init.
        /// </summary>
        public DispatcherCfg[] Dispatchers;
    }

    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;
        private System.ComponentModel.IContainer components = null;

        public Installer()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            //Service will run under system account
            processInstaller.Account = ServiceAccount.LocalSystem;
            //Service will have Start Type of Automatic
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // Default name. Install and Uninstall replace it when /ServiceName is supplied, so "-i
            // name" and "-u name" must use the same name.
            serviceInstaller.ServiceName = ServiceMgr.ServiceName;
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }

        public override void Install(System.Collections.IDictionary savedState)
        {
            // Context.Parameters holds the /key=value switches given to InstallHelper. A missing
            // key yields null and an empty value is ignored, so the default is kept in both cases.
            string param = Context.Parameters["ServiceName"];
            if (param != null)
            {
                if (!param.Equals(""))
                    serviceInstaller.ServiceName = param;
            }
            // Only one dependency can be set this way; for example,
            // /ServicesDependedOn=MSSQLSERVER gives a one-element array.
            param = Context.Parameters["ServicesDependedOn"];
            if (param != null)
            {
                if (!param.Equals(""))
                    serviceInstaller.ServicesDependedOn = new string[] { param };
            }
            base.Install(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // The same override as Install, so the service removed is the one registered under
            // that name.
            string param = Context.Parameters["ServiceName"];
            if (param != null)
            {
                if (!param.Equals(""))
                    serviceInstaller.ServiceName = param;
            }
            base.Uninstall(savedState);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
