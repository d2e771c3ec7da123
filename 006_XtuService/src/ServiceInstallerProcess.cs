/*
 * Sets the installed service to run under the LocalSystem account.
 */
namespace XtuService
{
  using System.ComponentModel;
  using System.ServiceProcess;

  [RunInstaller(true)]
  public sealed class ServiceInstallerProcess : ServiceProcessInstaller
  {
    public ServiceInstallerProcess()
    {
      Account = ServiceAccount.LocalSystem;
    }
  }
}
