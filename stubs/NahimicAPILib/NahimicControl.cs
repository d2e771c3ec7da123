// Stand-in for the audio-effect vendor's COM API (NahimicAPILib): the NahimicControl interface as
// 012's NahimicClient calls it, and a plain in-process implementation that keeps a profile list, the
// current profile and the global effect, and tells the registered notifiers of each change.
using System;
using System.Collections.Generic;

namespace NahimicAPILib
{
    public interface NahimicControl
    {
        void IsHTCViveOptimized(out bool optimized);
        void SetCurrentProfile(string name);
        void GetCurrentProfile(out string name);
        void GetAllProfiles(out Array profiles, out int count);
        void RegisterNotifierClient(ref INahimicNotifierClient client);
        void UnregisterNotifierClient(ref INahimicNotifierClient client);
        void GetGlobalFx(out bool state);
        void SetGlobalFx(bool state);
    }

    public class NahimicControlClass : NahimicControl
    {
        readonly string[] profiles = { "Music", "Gaming", "Movie", "Communication", "Shooter", "Strategy", "Roleplay", "Racing" };
        readonly List<INahimicNotifierClient> notifiers = new List<INahimicNotifierClient>();
        string current = "Music";
        bool globalFx = true;

        public void IsHTCViveOptimized(out bool optimized) => optimized = false;

        public void SetCurrentProfile(string name)
        {
            if (Array.IndexOf(profiles, name) < 0)
                throw new ArgumentException("no profile " + name);
            current = name;
            notifiers.ForEach(n => n.OnProfileChanged(name));
        }

        public void GetCurrentProfile(out string name) => name = current;

        public void GetAllProfiles(out Array all, out int count)
        {
            all = (string[])profiles.Clone();
            count = profiles.Length;
        }

        public void RegisterNotifierClient(ref INahimicNotifierClient client) => notifiers.Add(client);

        public void UnregisterNotifierClient(ref INahimicNotifierClient client) => notifiers.Remove(client);

        public void GetGlobalFx(out bool state) => state = globalFx;

        public void SetGlobalFx(bool state)
        {
            globalFx = state;
            notifiers.ForEach(n => n.OnGlobalFxChanged(state));
        }
    }
}
