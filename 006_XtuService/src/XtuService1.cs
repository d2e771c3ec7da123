/*
 * Hosts a core server as a Windows service. The constructor links the server's stop request to
 * Stop, and OnStart initializes the server with a runningAsService flag and starts it. OnStop, or
 * the end of the user session, stops and disposes it. The server is static, so every instance of
 * the class shares it.
 */
namespace XtuService
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ServiceProcess;
  using BravaRex.Core.Server;
  using Microsoft.Win32;
  using BravaRex.Common;

  public class XtuService1 : ServiceBase
  {
    private IContainer components;

    private static CoreServer coreServer = new CoreServer();

    private static List<ConfigurationParameter> defaultLibraryConfiguration = new List<ConfigurationParameter>()
    {
      new ConfigurationParameter()
      {
        LibraryName   = null,
        ParameterName = "runningAsService",
        ParameterValue = true
      }
    };

    public XtuService1()
    {
      // Lets the core server end the service itself by calling Stop.
      coreServer.ServiceStopRequested += () =>
        {
          this.Stop();
        };
      InitializeComponent();
    }

    protected override void OnStart(string[] args)
    {
      coreServer.Initialize(defaultLibraryConfiguration);
      SystemEvents.SessionEnded += SessionEnded;
      coreServer.Start();
    }

    protected override void OnStop()
    {
      coreServer.Stop();
      coreServer.Dispose();
      this.Dispose();
    }

    private void SessionEnded(object sender, SessionEndedEventArgs e)
    {
      // Unsubscribes first so the stop sequence runs once per subscription.
      SystemEvents.SessionEnded -= SessionEnded;
      OnStop();
    }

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
      this.components = new System.ComponentModel.Container();
      this.ServiceName = "XTU3SERVICE";
    }
  }
}
