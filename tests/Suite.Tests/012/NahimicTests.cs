using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NahimicAPILib;
using NahimicController;
using Xunit;

namespace Suite.Tests.Nahimic
{
    public class NahimicTests
    {
        static readonly string LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/PELRAVEL/NahimicController/";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A client over the API stand-in, set up as InitNahimic3 and CreateClient do once the COM
        /// object is made (COM activation aborts Mono).
        /// </summary>
        static NahimicClient Client()
        {
            var client = (NahimicClient)typeof(NahimicClient).GetConstructor(Private, null, Type.EmptyTypes, null).Invoke(null);
            typeof(NahimicClient).GetField("_controller", Private).SetValue(client, new NahimicControlClass());
            client.IsSupport = true;
            typeof(NahimicClient).GetField("Nahimic3Profiles", Private).SetValue(client, client.GetAllProfiles());
            client.StartMonitoringNahimicState();
            return client;
        }

        static string TodaysLog() => File.ReadAllText(LogFolder + "Log_" + DateTime.UtcNow.ToString("yyMMdd") + ".txt");

        [Fact]
        public void ProfilesAndTheGlobalEffectAreSetReadAndNotified()
        {
            var client = Client();
            var changes = new List<object>();
            client.OnProfileChangedEvent += (s, e) => changes.Add(s);
            client.OnGlobalFxChangedEvent += (s, e) => changes.Add(s);

            Assert.True(client.GetIsSupport());
            Assert.False(client.GetIsVRSupport());
            Assert.Equal("Music,Gaming,Movie,Communication,Shooter,Strategy,Roleplay,Racing", client.GetAllNahimicProfiles());
            client.SetProfile("com");
            Assert.Equal("Communication", client.GetCurrentProfile());
            client.SetProfile("Karaoke");
            Assert.Equal("Communication", client.GetCurrentProfile());
            Assert.Contains("type parse failed: Karaoke", TodaysLog());
            client.SetGlobalFxOnOff("false");
            Assert.False(client.GetGlobalFxState());
            client.StopMonitoringNahimicState();
            client.SetGlobalFxOnOff("true");

            Assert.Equal(new object[] { "Communication", false }, changes);
        }

        [Fact]
        public void APipeRequestRunsTheClientMethodItNames()
        {
            var client = Client();
            Type programType = typeof(NahimicClient).Assembly.GetType("NahimicController.Program");
            object program = Activator.CreateInstance(programType, true);
            MethodInfo resolve = programType.GetMethod("GetNahimicClientMethod", Private);

            object Request(string message)
            {
                var parameters = new object[] { message, null };
                var method = (MethodInfo)resolve.Invoke(program, parameters);
                return method == null ? "unresolved" : method.Invoke(client, (object[])parameters[1]);
            }

            Assert.Null(Request("SetProfile,Gaming"));
            Assert.Equal("Gaming", Request("GetCurrentProfile"));
            Assert.Equal(true, Request("GetGlobalFxState"));
            Assert.Equal("unresolved", Request("Reboot,now"));
        }

        [Fact]
        public void TheLogTakesLinesWithTheirCallerAndOldLogsAreDeleted()
        {
            Log.WriteLine("hello");
            Assert.Contains("NahimicTests.cs:TheLogTakesLinesWithTheirCallerAndOldLogsAreDeleted:", TodaysLog());

            string old = LogFolder + "Log_000101.txt";
            File.WriteAllText(old, "");
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-31));
            Log.DeleteFile(30);
            Assert.False(File.Exists(old));
            Assert.Contains("hello", TodaysLog());
        }
    }
}
