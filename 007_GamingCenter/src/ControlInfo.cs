/*
 * Maps each ControlType to a display name and a pack-URI image for the button list, and maps a
 * name back to a type. The name fields start with English defaults that Init overwrites from
 * LanguageProvider. Both lookups read the fields at call time, so they give localized results only
 * after Init has run. Image paths are fixed and never localized.
 */
using GamingCenter.MultiLanguage;

namespace GamingCenter
{
  public class ControlInfo
  {
    /// <summary>
    /// VGA_OCText is loaded from the same resource as UtilText, so the two stay equal after Init.
    /// VRText is not reloaded and keeps its default.
    /// </summary>
    public static void Init()
    {
      WMIHookFnText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuDeviceSetting);
      SysMonitorText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuSystemMonitor);
      UtilText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuUtility);
      ScenaMaxText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuScenaMax);
      InternetSharingText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuInternetSharing);
      VGA_OCText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuUtility);
      LEDBarText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuLEDBar);
      DaulMonitorText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuDaulMonitor);
      OCFanKnobText = LanguageProvider.FindString(LanguageProvider.ResourceType.MenuOCFanKnob);
    }

    /// <summary>
    /// The values are explicit. EMPTY is an alias of None (0), so the two compare equal and both
    /// get an empty name and image.
    /// </summary>
    public enum ControlType
    {
      None = 0,
      EMPTY = None,
      WMIHookFn = 1,
      Utility = 2,
      InternetSharing = 3,
      ScenaMax = 4,
      SystemMonitor = 5,
      DaulMonitor = 6,
      VGA_OC = 7,
      LEDBar = 8,
      OCFanKnob = 9,
    }



    /// <summary>
    /// Tests the fields in order and returns the first match, so when two fields hold the same
    /// string the earlier branch wins. For example, "Utility" equals VGA_OCText and there is no
    /// Utility branch, so it yields VGA_OC. VRText maps to DaulMonitor, the type whose button shows
    /// the VR label. Null or unknown names give None.
    /// </summary>
    public static ControlInfo.ControlType ToControlType(string name)
    {
      if (name == WMIHookFnText)
        return ControlInfo.ControlType.WMIHookFn;
      else if (name == SysMonitorText)
        return ControlInfo.ControlType.SystemMonitor;
      else if (name == ScenaMaxText)
        return ControlInfo.ControlType.ScenaMax;
      else if (name == InternetSharingText)
        return ControlInfo.ControlType.InternetSharing;
      else if (name == DaulMonitorText)
        return ControlInfo.ControlType.DaulMonitor;
      else if (name == VGA_OCText)
        return ControlInfo.ControlType.VGA_OC;
      else if (name == LEDBarText)
        return ControlInfo.ControlType.LEDBar;
      else if (name == VRText)
        return ControlInfo.ControlType.DaulMonitor;
      else if (name == OCFanKnobText)
        return ControlInfo.ControlType.OCFanKnob;
      return ControlInfo.ControlType.None;
    }

    /// <summary>
    /// Mutable defaults that Init replaces, except VRText.
    /// </summary>
    public static string WMIHookFnText = "Device Setting";
    public static string SysMonitorText = "System Monitor";
    public static string UtilText = "Utility";
    public static string ScenaMaxText = "ScenaMax";
    public static string InternetSharingText = "Internet Sharing";
    public static string DaulMonitorText = "EZ Profile";
    public static string VGA_OCText = "Utility";
    public static string LEDBarText = "Mystic Light";
    /// <summary>
    /// Shown instead of DaulMonitorText when a VR device is enabled; Init never sets it.
    /// </summary>
    public static string VRText = "VR ready";
    public static string OCFanKnobText = "System Tuner";

    /// <summary>
    /// Pack URIs into this assembly's resources. Utility has no image path.
    /// </summary>
    public static string WMIHookFnImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_bg_btn_devicesetting.png";
    public static string SysMonitorImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_bg_btn_systemmonitor.png";
    public static string ScenaMaxImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_bg_btn_scenamax.png";
    public static string InternetSharingImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_bg_btn_internetsharing.png";
    public static string DaulMonitorImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/btn_daulmonitor.png";
    public static string VGA_OCImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_bg_btn_vgaoc.png";
    public static string LEDBarImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_LED_bg_btn_LEDsetting.png";
    public static string VRImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming center_v2_bg_btn_vrready.png";
    public static string OCFanKnobImagePath = "pack://application:,,,/GamingCenter;component/Resource/Image/gaming_center_btn_ocfanknob.png";

    /// <summary>
    /// Returns the field's current value, so the result reflects Init. None, Utility's counterpart
    /// VR and unlisted values: None and unlisted values give an empty string, and VRText is never
    /// returned.
    /// </summary>
    public static string GetName(ControlInfo.ControlType type)
    {
      if (type == ControlInfo.ControlType.WMIHookFn)
        return WMIHookFnText;
      else if (type == ControlInfo.ControlType.SystemMonitor)
        return SysMonitorText;
      else if (type == ControlInfo.ControlType.Utility)
        return UtilText;
      else if (type == ControlInfo.ControlType.ScenaMax)
        return ScenaMaxText;
      else if (type == ControlInfo.ControlType.InternetSharing)
        return InternetSharingText;
      else if (type == ControlInfo.ControlType.DaulMonitor)
        return DaulMonitorText;
      else if (type == ControlInfo.ControlType.VGA_OC)
        return VGA_OCText;
      else if (type == ControlInfo.ControlType.LEDBar)
        return LEDBarText;
      else if (type == ControlInfo.ControlType.OCFanKnob)
        return OCFanKnobText;
      return string.Empty;
    }

    /// <summary>
    /// Utility, None and unlisted values fall through to an empty string, which then becomes the
    /// model's ControlImage.
    /// </summary>
    public static string GetControlImagePath(ControlInfo.ControlType type)
    {
      if (type == ControlInfo.ControlType.WMIHookFn)
        return WMIHookFnImagePath;
      else if (type == ControlInfo.ControlType.SystemMonitor)
        return SysMonitorImagePath;
      else if (type == ControlInfo.ControlType.ScenaMax)
        return ScenaMaxImagePath;
      else if (type == ControlInfo.ControlType.InternetSharing)
        return InternetSharingImagePath;
      else if (type == ControlInfo.ControlType.DaulMonitor)
        return DaulMonitorImagePath;
      else if (type == ControlInfo.ControlType.VGA_OC)
        return VGA_OCImagePath;
      else if (type == ControlInfo.ControlType.LEDBar)
        return LEDBarImagePath;
      else if (type == ControlInfo.ControlType.OCFanKnob)
        return OCFanKnobImagePath;

      return string.Empty;
    }
  }
}
