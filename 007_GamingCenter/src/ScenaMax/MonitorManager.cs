/*
 * Tracks whether scene selection is in ScenaMax mode or Monitor mode, and keeps one selected scene
 * for each mode. Setters cache the scene and write it as an int registry value under the WMIHook
 * subkey. Getters read back from the machine registry and fall back to the cached field when the
 * read fails. SelectSceneByMonitor converts a scene to its counterpart for the current mode.
 * LoadScenaMaxMode returns the stored scene for the current mode and replaces STANDARD with a
 * per-mode default.
 */
using GamingCenter.Helper;

namespace GamingCenter.ScenaMax
{
    class MonitorManager
    {
        public enum ScenaMaxStatus
        {
            ScenaMax,
            Monitor
        }

        /// <summary>
        /// Only in memory and not persisted; it starts as the first member, ScenaMax, until
        /// SetStatus is called.
        /// </summary>
        private ScenaMaxStatus CurrentStatus;
        private ScenaMaxManager.SceneSelection ScenaMaxScene;
        private ScenaMaxManager.SceneSelection MonitorScene;

        public void SetStatus(ScenaMaxStatus status)
        {
            CurrentStatus = status;
        }

        public ScenaMaxStatus GetStatus()
        {
            return CurrentStatus;
        }

        public void SetScenaMaxScene(ScenaMaxManager.SceneSelection scene)
        {
            ScenaMaxScene = scene;
            RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxKeyValue, (int)scene);
        }

        public void SetMonitorScene(ScenaMaxManager.SceneSelection scene)
        {
            MonitorScene = scene;
            RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorKeyValue, (int)scene);
        }

        /// <summary>
        /// If the registry read fails, the last value set here or read earlier is returned; before
        /// either happens, that is the enum's default value.
        /// </summary>
        public ScenaMaxManager.SceneSelection GetScenaMaxScene()
        {
            int key_value = 0;
            if (RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxKeyValue, out key_value))
            {
                ScenaMaxScene = (ScenaMaxManager.SceneSelection)key_value;
            }
            return ScenaMaxScene;
        }

        public ScenaMaxManager.SceneSelection GetMonitorScene()
        {
            int key_value = 0;
            if (RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorKeyValue, out key_value))
            {
                MonitorScene = (ScenaMaxManager.SceneSelection)key_value;
            }
            return MonitorScene;
        }

        /// <summary>
        /// Scenes without a case in the branch for the current status come back as STANDARD. For
        /// example, FPS in Monitor status gives STANDARD.
        /// </summary>
        public ScenaMaxManager.SceneSelection SelectSceneByMonitor(ScenaMaxManager.SceneSelection scene)
        {
            ScenaMaxManager.SceneSelection target_sence = ScenaMaxManager.SceneSelection.STANDARD;
            if (GetStatus() == ScenaMaxStatus.Monitor)
            {
                switch (scene)
                {
                    case ScenaMaxManager.SceneSelection.CINEMA:
                        target_sence = ScenaMaxManager.SceneSelection.CINEMA_M;
                        break;
                    case ScenaMaxManager.SceneSelection.EYECARE:
                        target_sence = ScenaMaxManager.SceneSelection.EYECARE_M;
                        break;
                    case ScenaMaxManager.SceneSelection.CUSTOM:
                        target_sence = ScenaMaxManager.SceneSelection.CUSTOM_M;
                        break;
                    case ScenaMaxManager.SceneSelection.GAMING:
                        target_sence = ScenaMaxManager.SceneSelection.RTS;
                        break;
                }
            }
            else
            {
                // In ScenaMax status, the CUSTOM2, CUSTOM3 and CUSTOM_M variants all collapse to
                // CUSTOM, and both RTS and FPS collapse to GAMING. A scene that is already a
                // ScenaMax scene, such as CINEMA, has no case and so becomes STANDARD.
                switch (scene)
                {
                    case ScenaMaxManager.SceneSelection.CINEMA_M:
                        target_sence = ScenaMaxManager.SceneSelection.CINEMA;
                        break;
                    case ScenaMaxManager.SceneSelection.EYECARE_M:
                        target_sence = ScenaMaxManager.SceneSelection.EYECARE;
                        break;
                    case ScenaMaxManager.SceneSelection.CUSTOM2:
                    case ScenaMaxManager.SceneSelection.CUSTOM3:
                    case ScenaMaxManager.SceneSelection.CUSTOM_M:
                        target_sence = ScenaMaxManager.SceneSelection.CUSTOM;
                        break;
                    case ScenaMaxManager.SceneSelection.RTS:
                    case ScenaMaxManager.SceneSelection.FPS:
                        target_sence = ScenaMaxManager.SceneSelection.GAMING;
                        break;
                }
            }
            return target_sence;
        }

        /// <summary>
        /// STANDARD is never returned from here: in Monitor status a stored STANDARD becomes RTS,
        /// and in ScenaMax status it becomes GAMING. Any other stored scene is returned as read,
        /// without being mapped through SelectSceneByMonitor.
        /// </summary>
        public ScenaMaxManager.SceneSelection LoadScenaMaxMode()
        {
            if (GetStatus() == ScenaMaxStatus.Monitor)
            {
                ScenaMaxManager.SceneSelection selection = GetMonitorScene();
                return selection != ScenaMaxManager.SceneSelection.STANDARD ? selection : ScenaMaxManager.SceneSelection.RTS;
            }
            else
            {
                ScenaMaxManager.SceneSelection selection = GetScenaMaxScene();
                return selection != ScenaMaxManager.SceneSelection.STANDARD ? selection : ScenaMaxManager.SceneSelection.GAMING;
            }
        }
    }
}
