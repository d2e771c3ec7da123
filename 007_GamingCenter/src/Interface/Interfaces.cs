namespace GamingCenter.Interface
{
    /// <summary>A page of the main window: shown, hidden and closed by CtrlContext.</summary>
    public interface IControl
    {
        void Select();
        void Unselect();
        void Close();
    }

    /// <summary>A page told when the user's session is locked or unlocked.</summary>
    public interface INotifySessionChanged
    {
        void SessionChanged(bool isConnected);
    }

    /// <summary>The Mystic Light page, switched from EZ Profile.</summary>
    public interface ILEDBar
    {
        void SwitchLEDMode(LEDBarLibrary.LEDBarMsg.Mode mode);
    }

    /// <summary>The utility launcher page.</summary>
    public interface IVGA_OC
    {
        void SetOC(string mode);
    }

    /// <summary>The ScenaMax page, switched from EZ Profile.</summary>
    public interface IScenaMax
    {
        void SetVisualEffect(ScenaMax.ScenaMaxManager.SceneSelection mode);
        void Disable();
    }

    /// <summary>The Device Setting page's speaker volume, used by EZ Profile.</summary>
    public interface IFnSettingManager
    {
        void ChangeVolumeValue(int value);
        void ChangeVolumeMute(bool isMute);
        bool CheckVolumeAvailable();
        bool GetVolumeMute();
        int GetVolumeValue();
        void StartManager();
        void PauseManager();
    }

    /// <summary>The EZ Profile page's overclocking switch.</summary>
    public interface IEZWAP
    {
        void ApplyOCSetting(bool ocEnable);
    }
}
