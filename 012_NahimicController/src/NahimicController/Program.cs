using System;

using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;

namespace NahimicController
{
    class Program
    {
        Task namedPipeRoutineTask;
        CancellationTokenSource cts;

        static void StopProgram()
        {
            Program p = new Program();
            p.SendPipeMessage("stopNamedPipe");
        }

        static void Main(string[] args)
        {
            if(args.Length >= 1 && args[0].ToLowerInvariant().StartsWith("-stop"))
            {
                StopProgram();
                return;
            }

            bool createNew;
            Mutex mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name, out createNew);
            if(!createNew)
            {
                Log.WriteLine("avoid duplicated startup");
                return;
            }


            Log.DeleteFile(30);


            Program program = new Program();

            program.startNamedPipeRoutineTask();

            program.waitNamedPipeRoutineTask();
        }

        string SendPipeMessage(string message)
        {
            string message_to_ret = null;
            try
            {
                using (var pipeClient = new NamedPipeClientStream(".", "pelravelNahimicHelperPipe",
                                                     PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    pipeClient.Connect(1000);
                    pipeClient.ReadMode = PipeTransmissionMode.Message;

                    byte[] message_bytes = Encoding.UTF8.GetBytes(message);
                    pipeClient.Write(message_bytes, 0, message_bytes.Length);

                    message_to_ret = ReadMessage(pipeClient);
                }
               
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            return message_to_ret;
        }

        async Task<string> SendPipeMessageAsync(string message)
        {
            string message_to_ret = null;
            try
            {
                using (var namedPipeStream = new NamedPipeClientStream(".", "pelravelNahimicHelperPipe",
                                                     PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    namedPipeStream.Connect(100);
                    namedPipeStream.ReadMode = PipeTransmissionMode.Message;

                    byte[] message_bytes = Encoding.UTF8.GetBytes(message);
                    namedPipeStream.Write(message_bytes, 0, message_bytes.Length);
                    
                    message_to_ret = await Task.Run(()=> { return ReadMessage(namedPipeStream); });
                }

            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            return message_to_ret;
        }

        MethodInfo GetNahimicClientMethod(string message,out string[] args)
        {
            args = null;
            string[] pa = message.Split(',');
            if(pa.Length == 0)
            {
                return null;
            }

            string method = pa[0];

            Type[] param = { };
            if (pa.Length > 1)
            {
                args = new string[pa.Length - 1];
                param = new Type[pa.Length - 1];
                for (int i = 1; i < pa.Length; ++i)
                {
                    args[i - 1] = pa[i];
                    param[i - 1] = typeof(string);
                }

            }

            MethodInfo methodInfo = null;
            
            try
            {
                methodInfo = typeof(NahimicClient).GetMethod(method, param);
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            return methodInfo;
        }

        private static string ReadMessage(PipeStream pipe)
        {
            byte[] buffer;
            string message = null;
            using (var ms = new MemoryStream())
            {
                var readBuffer = new byte[1024];
                do
                {
                    var count = pipe.Read(readBuffer, 0, readBuffer.Length);
                    ms.Write(readBuffer, 0, count);
                } while (!pipe.IsMessageComplete);
                buffer = ms.ToArray();

            }

            if (buffer != null)
            {
                message = Encoding.UTF8.GetString(buffer);
            }

            return message;
        }
        private void startNamedPipeRoutineTask()
        {
            if(namedPipeRoutineTask != null)
            {
                return;
            }

            cts = new CancellationTokenSource();

            namedPipeRoutineTask = Task.Factory.StartNew(()=> {

                NahimicClient nahimic_client = null;

                PipeSecurity ps = new PipeSecurity();
                ps.SetAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    PipeAccessRights.ReadWrite, AccessControlType.Allow));


                while (!cts.Token.IsCancellationRequested)
                {
                    string message = "";
                    try
                    {
                        
                        using (var pipe = new NamedPipeServerStream("pelravelNahimicHelperPipe",PipeDirection.InOut, 1, PipeTransmissionMode.Message,PipeOptions.Asynchronous,4096,4096,ps))
                        {
                            pipe.WaitForConnection();


                            message = ReadMessage(pipe);


                            if (message.Equals("stopNamedPipe"))
                            {
                                Log.WriteLine("stopNamedPipe message received");
                                if (!cts.IsCancellationRequested)
                                {
                                    cts.Cancel();
                                }
                                break;
                            }

                            if (cts.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            string[] args;
                            var method_info = this.GetNahimicClientMethod(message, out args);
                            if (method_info == null)
                            {
                                Log.WriteLine("unresolved message: " + message);
                                continue;
                            }


                            object result = null;
                            try
                            {
                                if (nahimic_client == null)
                                {
                                    nahimic_client = NahimicClient.CreateClient();
                                }
                                result = method_info.Invoke(nahimic_client, args);
                            }
                            catch (Exception e)
                            {
                                Log.WriteLine("invoke failed:" + e.Message + "\n" + e.StackTrace);
                            }


                            if (result != null)
                            {
                                byte[] response = Encoding.UTF8.GetBytes(result.ToString());
                                pipe.Write(response, 0, response.Length);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(e.Message + "\n" + e.StackTrace);
                    }
                    
                }

                Log.WriteLine("namedPipeRoutineTask while loop exited");
            }, cts.Token);

            namedPipeRoutineTask.Wait();

        }

        void waitNamedPipeRoutineTask()
        {
            if(namedPipeRoutineTask == null)
            {
                return;
            }
            try
            {
                namedPipeRoutineTask.Wait();
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                namedPipeRoutineTask = null;
            }

            Log.WriteLine("namedPipeRoutineTask should be disposed");
        }

        void stopNamedPipeRoutineTask()
        {
            if(namedPipeRoutineTask == null)
            {
                return;
            }

            SendPipeMessage("stopNamedPipe");
            try
            {
                namedPipeRoutineTask.Wait(500);
                namedPipeRoutineTask.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                namedPipeRoutineTask = null;
            }

            Log.WriteLine("namedPipeRoutineTask should be disposed");
        }
    }
}
