global using AudioType = NahimicController.AudioType;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace GamingCenter.AudioEffect.APIs
{
    /// <summary>
    /// Client of NahimicController (012), which runs the audio-effect API: one request
    /// "Method[,arg]" a connection on its pipe, answered with the result as text. The server is
    /// started when it does not answer. It pushes nothing, so profile and effect changes are
    /// polled and raised as events on the thread that created this client.
    /// </summary>
    public class NahimicAPIs
    {
        const string PipeName = "pelravelNahimicHelperPipe";

        public static bool isSupport;
        public static bool isVRSupport;
        public static IEnumerable<string> Nahimic3Profiles = new string[0];

        public event EventHandler OnProfileChangedEvent;
        public event EventHandler OnGlobalFxChangedEvent;

        Timer monitor;
        readonly SynchronizationContext creator = SynchronizationContext.Current;
        string currentProfile;
        string globalFx;

        public NahimicAPIs()
        {
            if (Request("GetIsSupport") == null)
            {
                ProcessHelper.LaunchWithArgForOC(AppDomain.CurrentDomain.BaseDirectory + "NahimicController.exe", "");
                Thread.Sleep(1000);
            }
            isSupport = Request("GetIsSupport") == bool.TrueString;
            isVRSupport = Request("GetIsVRSupport") == bool.TrueString;
            Nahimic3Profiles = (Request("GetAllNahimicProfiles") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (isSupport)
            {
                currentProfile = Request("GetCurrentProfile");
                globalFx = Request("GetGlobalFxState");
                monitor = new Timer(state => Poll(), null, 1000, 1000);
            }
        }

        /// <summary>
        /// The answer of the server; "" for a method that returns nothing, null when it does not answer.
        /// </summary>
        static string Request(string message)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    pipe.Connect(1000);
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    pipe.Write(bytes, 0, bytes.Length);
                    return new StreamReader(pipe, Encoding.UTF8).ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        void Poll()
        {
            string profile = Request("GetCurrentProfile");
            if (profile != null && profile != currentProfile)
            {
                currentProfile = profile;
                Raise(OnProfileChangedEvent, profile);
            }
            string fx = Request("GetGlobalFxState");
            if (fx != null && fx != globalFx)
            {
                globalFx = fx;
                Raise(OnGlobalFxChangedEvent, fx == bool.TrueString);
            }
        }

        void Raise(EventHandler handler, object sender)
        {
            if (creator == null)
                handler?.Invoke(sender, EventArgs.Empty);
            else
                creator.Post(state => handler?.Invoke(sender, EventArgs.Empty), null);
        }

        /// <summary>
        /// The audio type of a mode's display name (ModeFeatures' Nahimic*Mode); Null when none fits.
        /// </summary>
        public AudioType GetModeType(string localizedMode)
        {
            var modes = new[]
            {
                (CtrlDaulMonitor.ModeFeatures.NahimicMusicMode, AudioType.Music),
                (CtrlDaulMonitor.ModeFeatures.NahimicMovieMode, AudioType.Movie),
                (CtrlDaulMonitor.ModeFeatures.NahimicComMode, AudioType.Com),
                (CtrlDaulMonitor.ModeFeatures.NahimicGamingMode, AudioType.Gaming),
                (CtrlDaulMonitor.ModeFeatures.NahimicShooterMode, AudioType.Shooter),
                (CtrlDaulMonitor.ModeFeatures.NahimicStrategyMode, AudioType.Strategy),
                (CtrlDaulMonitor.ModeFeatures.NahimicRoleplayMode, AudioType.Roleplay),
                (CtrlDaulMonitor.ModeFeatures.NahimicRacingMode, AudioType.Racing),
            };
            foreach (var (name, type) in modes)
            {
                if (name == localizedMode)
                    return type;
            }
            return Enum.TryParse(localizedMode, true, out AudioType parsed) ? parsed : AudioType.Null;
        }

        public void SetProfile(AudioType type)
        {
            Request("SetProfile," + type);
        }

        public void NVRSetGlobalSetting(bool onOff)
        {
            Request("SetGlobalFxOnOff," + onOff);
        }

        public void StopMonitoringNahimicNotifier()
        {
            monitor?.Dispose();
            monitor = null;
            Request("StopMonitoringNahimicState");
        }
    }
}
