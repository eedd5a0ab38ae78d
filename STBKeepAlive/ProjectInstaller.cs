/*
 * Installer found through RunInstaller(true) that registers the program as an automatically
 * starting service named STBKeepAlive under LocalSystem. That is the same name the Service class
 * and the ServiceController calls use. The service is started right after installation, and
 * stopping it is attempted before uninstalling. Each step first switches the current directory to
 * the folder of the assembly being installed, taken from the "assemblypath" context parameter.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using System.ComponentModel;

namespace STBKeepAlive
{
  [RunInstaller(true)]
  public class ProjectInstaller : Installer
  {
    private IContainer components;
    private ServiceProcessInstaller serviceProcessInstaller1;
    private ServiceInstaller serviceInstaller1;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.serviceProcessInstaller1 = new ServiceProcessInstaller();
      this.serviceInstaller1 = new ServiceInstaller();
      this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
      this.serviceProcessInstaller1.Password = null;
      this.serviceProcessInstaller1.Username = null;
      this.serviceInstaller1.Description = "veltaTec STBKeepALive NT Service";
      this.serviceInstaller1.DisplayName = "STBKeepAlive";
      this.serviceInstaller1.ServiceName = "STBKeepAlive";
      this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
      this.serviceInstaller1.AfterInstall += new InstallEventHandler(this.serviceInstaller1_AfterInstall);
      this.Installers.AddRange(new Installer[] {
        this.serviceProcessInstaller1,
        this.serviceInstaller1});
    }

    public ProjectInstaller()
    {
      InitializeComponent();
    }

    public override void Install(IDictionary mySavedState)
    {
      FileInfo fileInfo = new FileInfo(Context.Parameters["assemblypath"]);
      Directory.SetCurrentDirectory(fileInfo.DirectoryName);
      base.Install(mySavedState);

      RegistryKey serviceKey = null;

      try
      {
        // Writes the description into the service's registry key directly; any error, such as the
        // key not opening, is swallowed so it does not fail the install.
        serviceKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Services\\" + serviceInstaller1.ServiceName, true);
        serviceKey.SetValue("Description", "veltaTec STBKeepALive NT Service");
        serviceKey.Close();
      }
      catch (Exception)
      {
      }
    }

    protected override void OnBeforeUninstall(IDictionary savedState)
    {
      FileInfo fileInfo = new FileInfo(Context.Parameters["assemblypath"]);
      Directory.SetCurrentDirectory(fileInfo.DirectoryName);

      try
      {
        // lets try and stop the service before we uninstall it.
        ServiceController sc = new ServiceController("STBKeepAlive");
        // Stop throws when the service is not running; that is ignored so uninstalling goes ahead
        // either way.
        sc.Stop();
      }
      catch
      {
      }

      base.OnBeforeUninstall(savedState);
    }

    private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
    {
      FileInfo fileInfo = new FileInfo(Context.Parameters["assemblypath"]);
      Directory.SetCurrentDirectory(fileInfo.DirectoryName);

      ServiceController sc = new ServiceController("STBKeepAlive");
      sc.Start();
    }
  }
}
