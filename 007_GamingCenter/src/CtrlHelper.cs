/*
 * Relays calls to page controls for code that has no reference to them. Init scans the created
 * controls and caches each one that implements one of five interfaces. The other methods forward
 * to the cached instance; when no matching control was registered, they do nothing or return a
 * fallback. Init must therefore run with the created controls before any forwarding has an effect.
 */
using GamingCenter.Control;
using GamingCenter.CtrlDaulMonitor.Control;
using GamingCenter.CtrlInternetSharing.Control;
using GamingCenter.CtrlInternetSharing.Resource.Helper;
using GamingCenter.CtrlLEDBar.Control;
using GamingCenter.CtrlOCFanKnob;
using GamingCenter.CtrlVGA_OC.Control;
using GamingCenter.ScenaMax.Control;
using GamingCenter.Utility.Control;
using System.Collections.Generic;
using System.Windows.Controls;

namespace GamingCenter
{
  public class CtrlHelper
  {
    /// <summary>
    /// One slot per interface. A later Init overwrites a slot, and nothing here clears it.
    /// </summary>
    static Interface.IScenaMax iScenaMax;
    static Interface.IFnSettingManager iFnSettingManager;
    static Interface.IVGA_OC iVGA_OC;
    static Interface.ILEDBar iLEDBar;
    static Interface.IEZWAP iEZSWAP;
    public static void Init(List<UserControl> list)
    {
      foreach (var ctrl in list)
      {
        ControlToInterface(ctrl);
      }
    }
    /// <summary>
    /// Checks the interfaces in a fixed order and stops at the first match. A control implementing
    /// several interfaces fills only the first matching slot. When the list holds two controls of
    /// one kind, the later one wins.
    /// </summary>
    static void ControlToInterface(UserControl ctrl)
    {
      if (ctrl is Interface.IScenaMax)
      {
        iScenaMax = ctrl as Interface.IScenaMax;
        return;
      }
      if (ctrl is Interface.IFnSettingManager)
      {
        iFnSettingManager = ctrl as Interface.IFnSettingManager;
        return;
      }
      if (ctrl is Interface.IVGA_OC)
      {
        iVGA_OC = ctrl as Interface.IVGA_OC;
        return;
      }

      if (ctrl is Interface.ILEDBar)
      {
        iLEDBar = ctrl as Interface.ILEDBar;
        return;
      }

      if (ctrl is Interface.IEZWAP)
      {
        iEZSWAP = ctrl as Interface.IEZWAP;
        return;
      }

    }

    public static void SetScenaMaxEffect(GamingCenter.ScenaMax.ScenaMaxManager.SceneSelection mode)
    {
      if (iScenaMax != null)
        iScenaMax.SetVisualEffect(mode);
    }

    public static void DisableScenaMaxEffect()
    {
      if (iScenaMax != null)
        iScenaMax.Disable();
    }

    public static void SetVolumeValue(int value)
    {
      if (iFnSettingManager != null)
        iFnSettingManager.ChangeVolumeValue(value);
    }
    public static void SetVolumeMute(bool isMute)
    {
      if (iFnSettingManager != null)
        iFnSettingManager.ChangeVolumeMute(isMute);
    }

    /// <summary>
    /// False when no volume-capable control is registered, so callers can test this before reading
    /// or setting volume.
    /// </summary>
    public static bool CheckVolumeAvailable()
    {
      if (iFnSettingManager != null)
        return iFnSettingManager.CheckVolumeAvailable();
      return false;
    }
    public static bool GetVolumeMuteState()
    {
      if (iFnSettingManager != null)
        return iFnSettingManager.GetVolumeMute();
      return false;
    }
    /// <summary>
    /// Without a registered control this returns a fixed 10, not a value read from any device.
    /// </summary>
    public static int GetVolumeValue()
    {
      if (iFnSettingManager != null)
        return iFnSettingManager.GetVolumeValue();
      return 10;
    }
    public static void StartSoundManager()
    {
      if (iFnSettingManager != null)
        iFnSettingManager.StartManager();
    }
    public static void PauseSoundManager()
    {
      if (iFnSettingManager != null)
        iFnSettingManager.PauseManager();
    }
    public static void SetOC(string mode)
    {
      if (iVGA_OC != null)
        iVGA_OC.SetOC(mode);
    }

    public static void SwitchLEDBarMode(LEDBarLibrary.LEDBarMsg.Mode mode)
    {
      if (iLEDBar != null)
        iLEDBar.SwitchLEDMode(mode);
    }

    public static void ApplyOCSetting(bool ocEnable)
    {
      if (iEZSWAP != null)
        iEZSWAP.ApplyOCSetting(ocEnable);
    }
  }
}
