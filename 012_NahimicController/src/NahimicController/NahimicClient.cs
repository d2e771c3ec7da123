using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using NahimicAPILib;

namespace NahimicController
{
    public class NahimicClient : INahimicNotifierClient
    {
        private static NahimicClient _instance;

        private NahimicControl _controller;

        private List<string> Nahimic3Profiles = new List<string>();
        public bool IsSupport = false;
        public bool IsVRSupport = false;
        private bool isMonitoring = false;

        public event EventHandler OnProfileChangedEvent;
        public event EventHandler OnGlobalFxChangedEvent;

        public void SetProfile(string typeName)
        {
            Log.WriteLine("method called: SetProfile(" + typeName + ")");
            if (!IsSupport)
            {
                return;
            }

            var profile = AudioType.Null;
            if (Enum.TryParse<AudioType>(typeName,true,out profile))
            {
                SetProfile(profile);
            }
            else
            {
                Log.WriteLine("type parse failed: " + typeName);
            }
        }

        public string GetAllNahimicProfiles()
        {
            Log.WriteLine("method called: GetAllNahimicProfiles()");
            if(!IsSupport || Nahimic3Profiles.Count == 0)
            {
                return null;
            }

            string fullString = "";
            foreach( var profile in Nahimic3Profiles)
            {
                fullString = fullString + profile + ",";
            }

            if(!String.IsNullOrEmpty(fullString))
            {
                fullString = fullString.Substring(0, fullString.Length - 1);
            }

            Log.WriteLine("result: " + fullString);
            return fullString;
        }

        public void SetGlobalFxOnOff(string bFxOnOffString)
        {
            Log.WriteLine("method called: SetGlobalFxOnOff(" + bFxOnOffString + ")");
            if (!IsSupport)
            {
                return;
            }

            bool bOnOff = Boolean.Parse(bFxOnOffString);
            SetGlobalFxOnOff(bOnOff);
        }

        private NahimicClient()
        {
        }

        public static NahimicClient CreateClient()
        {
            if (_instance == null)
            {
                _instance = new NahimicClient();
                _instance.InitNahimic3();
                _instance.StartMonitoringNahimicState();
            }

            return _instance;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private void InitNahimic3()
        {
            bool isHTCViveOptimized = false;

            try
            {
                this._controller = (NahimicControl)Activator.CreateInstance(
                    System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("683E7DCE-B813-4A2C-9EB8-DE0BC9442E25")));
                this.IsSupport = true;

                Nahimic3Profiles = this.GetAllProfiles();
                _controller.IsHTCViveOptimized(out isHTCViveOptimized);
                if (isHTCViveOptimized)
                {
                    IsVRSupport = true;
                }

            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
        }

        public bool GetIsSupport()
        {
            Log.WriteLine("method called: GetIsSupport() return: " + IsSupport.ToString());

            return this.IsSupport;
        }

        public bool GetIsVRSupport()
        {
            Log.WriteLine("method called: GetIsVRSupport() return: " + IsVRSupport.ToString());

            return this.IsVRSupport;
        }

        public void SetProfile(AudioType type)
        {
            if (!IsSupport)
            {
                return;
            }

            foreach (string profile in Nahimic3Profiles)
            {
                if (profile.ToUpperInvariant().Equals(type.ToString().ToUpperInvariant()) ||
                    profile.ToUpperInvariant().StartsWith(type.ToString().ToUpperInvariant()))
                {
                    try
                    {
                        _controller.SetCurrentProfile(profile);
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(e.Message + "\n" + e.StackTrace);
                        return;
                    }
                }
            }

            //set failed
        }

        public string GetCurrentProfile()
        {
            Log.WriteLine("method called: GetCurrentProfile()");

            if (!IsSupport)
            {
                return null;
            }

            string profile = null;

            try
            {
                _controller.GetCurrentProfile(out profile);

            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            Log.WriteLine("result: " + profile);

            return profile;
        }

        public List<string> GetAllProfiles()
        {
            if (!IsSupport)
            {
                return new List<string>();
            }

            var _profiles = new List<string>();

            Array profiles = Array.CreateInstance(typeof(int), 0);
            int numProfiles = 0;

            try
            {
                _controller.GetAllProfiles(out profiles, out numProfiles);

            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            for (int i = 0; i < numProfiles; i++)
            {
                string profile = profiles.GetValue(i) as string;
                _profiles.Add(profile);
            }

            return _profiles;
        }

        public void StartMonitoringNahimicState()
        {
            Log.WriteLine("method called: StartMonitoringNahimicState()");
            if (!IsSupport)
            {
                return;
            }

            if(isMonitoring == true)
            {
                return;
            }

            try
            {
                INahimicNotifierClient client = this;
                _controller.RegisterNotifierClient(ref client);
                isMonitoring = true;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
        }

        public void StopMonitoringNahimicState()
        {
            Log.WriteLine("method called: StopMonitoringNahimicState()");
            if (!IsSupport)
            {
                return;
            }

            if(isMonitoring == false)
            {
                return;
            }

            try
            {
                INahimicNotifierClient client = this;
                _controller.UnregisterNotifierClient(ref client);
                isMonitoring = false;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
        }

        public bool GetGlobalFxState()
        {
            Log.WriteLine("method called: GetGlobalFxState()");
            if (!IsSupport)
            {
                return false;
            }

            bool bGlobalFxState = false;

            try
            {
                _controller.GetGlobalFx(out bGlobalFxState);
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            Log.WriteLine("result: " + bGlobalFxState.ToString());
            return bGlobalFxState;
        }

        public void SetGlobalFxOnOff(bool bFxOnOff)
        {
            if (!IsSupport)
            {
                return;
            }

            try
            {
                _controller.SetGlobalFx(bFxOnOff);
            }
            catch (Exception e)
            {
                Log.WriteLine(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnProfileChanged(string sName)
        {
            OnProfileChangedEvent?.Invoke(sName, null);
        }

        public void OnGlobalFxChanged(bool bState)
        {
            OnGlobalFxChangedEvent?.Invoke(bState, null);
        }
    }
}
