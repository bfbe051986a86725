/*
 * Windows service wrapper that delegates start and stop to ServiceMgr, lets Program run the same
 * handlers from a console, and writes entries to the service's event log.
 */
using System.ServiceProcess;
using System.Xml.Serialization;
using WELSANEX.SERVICES.BL;
using System.Diagnostics;

namespace WELSANEX.SERVICES
{
    public class Service : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;
        public Service()
        {
            InitializeComponent();
        }
        protected override void OnStart(string[] args)
        {
            // Passes this instance so ServiceMgr can reach it.
            ServiceMgr.StartAllServices(this);
        }
        protected override void OnStop()
        {
            ServiceMgr.StopAllServices();
        }
        /// <summary>
        /// OnStart is protected, so this public method lets Program drive it directly; args are
        /// forwarded unchanged.
        /// </summary>
        public void StartConsole(string[] args)
        {
            OnStart(args);
        }
        /// <summary>
        /// Counterpart of StartConsole, called from the Ctrl+C handler.
        /// </summary>
        public void StopConsole()
        {
            OnStop();
        }
        /// <summary>
        /// Writes through ServiceBase.EventLog at Information level; LogError below uses Error
        /// level.
        /// </summary>
        public void LogInfo(string message)
        {
            this.EventLog.WriteEntry(message, EventLogEntryType.Information);
        }
        public void LogError(string message)
        {
            this.EventLog.WriteEntry(message, EventLogEntryType.Error);
        }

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
            this.ServiceName = "WELSANEX.Services";
        }

        #endregion
    }
}
