namespace DalteVel
{
    /// <summary>
    /// The custom commands of the hotkey service (ServiceController.ExecuteCommand takes 128-255):
    /// the Smart actions, then a command for each of the eight Hotkeys slots to take up its
    /// settings from Hotkeys.cfg, and one to give it up.
    /// </summary>
    public enum ServiceCommand
    {
        WM_SMART_CC_CLOCKUP = 128,
        WM_SMART_CC_CLOCKDOWN,
        WM_SMART_CC_OCGENIE,
        WM_SMART_GA_OC,
        WM_SMART_GA_GAMING,
        WM_SMART_GA_SILENT,
        WM_SMART_GA_EXIT,
        WM_SMART_LU_SCAN,
        WM_SMART_FB_GO2BIOS,
        _HK1 = 144,
        _HK2,
        _HK3,
        _HK4,
        _HK5,
        _HK6,
        _HK7,
        _HK8,
        UnregisterHK0 = 160,
        UnregisterHK1,
        UnregisterHK2,
        UnregisterHK3,
        UnregisterHK4,
        UnregisterHK5,
        UnregisterHK6,
        UnregisterHK7,
    }
}
