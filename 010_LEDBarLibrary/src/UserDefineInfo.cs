/*
 * Holds one user-defined LED record as four strings, set once by the constructor and exposed
 * through read-only properties.
 */
namespace LEDBarLibrary
{
    /// <summary>
    /// ElmerexLED.SwitchMode converts Time with Convert.ToInt32 and both colors with
    /// ColorConverter, and SettingRecord matches LedMode against fixed names, so values must be in
    /// those formats to be uploaded.
    /// </summary>
    public class UserDefineInfo
    {
        string ledMode;
        string time;
        string startColor;
        string stopColor;

        public string LedMode
        {
            get { return ledMode; }
        }
        public string Time
        {
            get { return time; }
        }
        public string StartColor
        {
            get { return startColor; }
        }
        public string StopColor
        {
            get { return stopColor; }
        }

        /// <summary>
        /// 使用者自訂義模式下儲存自訂義模式資料
        /// </summary>
        /// <param name="_ledMode"></param>
        /// <param name="_time"></param>
        /// <param name="_startColor"></param>
        /// <param name="_stopColor"></param>
        public UserDefineInfo(string _ledMode,string _time,string _startColor,string _stopColor)
        {
            ledMode = _ledMode;
            time = _time;
            startColor = _startColor;
            stopColor = _stopColor;
        }
    }
}
