/*
 * Registers and runs the Aldaro Windows service. ProjectInstaller configures it to run as
 * LocalSystem, start automatically and start right after installation. Main hands one Aldaro
 * instance to ServiceBase.Run. FinishStatus lists the result codes of a run.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;

using System.Data.SqlClient;
using Verifide.ServiceUtils;

namespace Aldaro
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstallerEx serviceInstaller;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Three Restart failure actions, each with a delay of 0, are added. Each of the first
        /// three failures therefore triggers an immediate restart.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new Verifide.ServiceUtils.ServiceInstallerEx();
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Aldaro";
            this.serviceInstaller.FailCountResetTime = ((uint)(345600u));
            this.serviceInstaller.FailureActions.Add(new Verifide.ServiceUtils.FailureAction(Verifide.ServiceUtils.RecoverAction.Restart, 0));
            this.serviceInstaller.FailureActions.Add(new Verifide.ServiceUtils.FailureAction(Verifide.ServiceUtils.RecoverAction.Restart, 0));
            this.serviceInstaller.FailureActions.Add(new Verifide.ServiceUtils.FailureAction(Verifide.ServiceUtils.RecoverAction.Restart, 0));
            this.serviceInstaller.StartOnInstall = true;
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // ServiceInstaller
            // 
            this.serviceInstaller.ServiceName = "Aldaro";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});

        }

        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// LastRunStatus codes of a run, as the GUI draws them; restores use the tens.
    /// </summary>
    public enum FinishStatus
    {
        Abort = 1,
        Success = 2,
        Warning = 3,
        Failed = 4,
        Partly = 5,
        /// <summary>
        /// Each restore code is its backup code times ten plus one: Abort 1 becomes 11, and Failed
        /// 4 becomes RestoreFailed 41.
        /// </summary>
        RestoreAbort = 11,
        RestoreSuccess = 21,
        RestoreWarning = 31,
        RestoreFailed = 41,
        RestorePartly = 51
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
                new Aldaro()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }

    
}
