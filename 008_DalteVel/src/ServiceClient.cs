/*
 * Wraps a ServiceController for one named service on the local machine and sends it custom control
 * codes. The constructor throws NullReferenceException when no installed service has exactly that
 * name, so a created instance always holds a controller.
 */
using System;
using System.ServiceProcess;

namespace DalteVel.Service
{
    public class ServiceClient
    {
        private ServiceController _SvcCtrller = null ;

        public ServiceClient( String name ) {
            ServiceController[] services = ServiceController.GetServices();

            foreach( ServiceController svc in services ) {
                // ServiceName is compared exactly and case-sensitively.
                if( svc.ServiceName == name ) {
                    _SvcCtrller = new ServiceController( name, Environment.MachineName );

                    return;
                }
            }

            throw new NullReferenceException() ;
        }

        public void Execute( ServiceCommand command )
        {
            // Enum.GetName and then Enum.Parse give back the member's integer value. For a value
            // with no named member, GetName returns null, and Parse then throws outside the try.
            String svc_cmd = Enum.GetName( typeof( ServiceCommand ), command ) ;
            int cmd = (int)Enum.Parse( typeof( ServiceCommand ), svc_cmd ) ;

            // Every exception from sending is swallowed, such as a stopped service or missing
            // rights, so the caller gets no sign of failure.
            try {
                _SvcCtrller.ExecuteCommand( cmd ) ;
            }
            catch( System.InvalidOperationException ) {
            }
            catch( System.Threading.WaitHandleCannotBeOpenedException ) {
            }
            catch( Exception ) {
            }
        }

        /// <summary>
        /// Blocks until the service reaches the status, with no time limit. The overload below
        /// throws System.ServiceProcess.TimeoutException when its timeout passes.
        /// </summary>
        public void WaitForStatus( ServiceControllerStatus desiredStatus )
        {
            _SvcCtrller.WaitForStatus( desiredStatus ) ;
        }

        public void WaitForStatus( ServiceControllerStatus desiredStatus, TimeSpan timeout )
        {
            _SvcCtrller.WaitForStatus( desiredStatus, timeout ) ;
        }
    }
}
