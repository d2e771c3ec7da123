/*
 * Builds one UserControl and one intro control for each entry of the provider's control list, keys
 * both by control type, and hands them out, selects them, notifies them and closes them by that
 * type. The constructor creates the provider, fills both dictionaries through Init, and then
 * stores itself in a static field that the static OCFanKnob members read, so a CtrlContext must be
 * constructed before those members are used. Lookups by type or by text name return null when the
 * type has no control, and most calls that reach into a control catch and ignore any exception.
 * SelectControl remembers the last selected type so it can unselect the previous tab before
 * selecting the new one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using GamingCenter.Interface;
using GamingCenter.CtrlDaulMonitor.Control;
using GamingCenter.CtrlOCFanKnob;
using GamingCenter.ScenaMax.Control;
using GamingCenter.Control;

namespace GamingCenter
{
    public class CtrlContext
    {
        // Singleton demand for specific functionality
        private static CtrlContext _instance = null;
        /// <summary>
        /// Created in the constructor before Init runs; Init and the broadcast methods walk its
        /// ControlInfoList, so that list's order decides the order in which controls are built,
        /// notified and closed.
        /// </summary>
        public CtrlInfoProvider CtrlInfoProvider { get; private set; }

        /// <summary>
        /// Holds at most one control per type; AddControl skips nulls and keeps the first control
        /// added for a type, so a type whose factory returned null has no entry and lookups for it
        /// return null.
        /// </summary>
        private Dictionary<ControlInfo.ControlType, UserControl> ControlDictionary
            = new Dictionary<ControlInfo.ControlType, UserControl>();

        /// <summary>
        /// Filled once by DictionaryToList in the dictionary's enumeration order and then passed to
        /// CtrlHelper.Init; nothing in this class changes it afterwards.
        /// </summary>
        private List<UserControl> ControlList = new List<UserControl>();

        /// <summary>
        /// Starts as the provider's default type rather than EMPTY, so the first SelectControl call
        /// unselects the default control if one exists.
        /// </summary>
        private ControlInfo.ControlType LastSelectedCtrlType = CtrlInfoProvider.DefaultType;

        /// <summary>
        /// Constructor
        /// </summary>
        public CtrlContext()
        {
            // The provider must exist before Init, which reads its control list.
            CtrlInfoProvider = new CtrlInfoProvider();
            Init();
            // Stored only after Init has finished, so the static OCFanKnob members see a fully
            // built instance; each new CtrlContext replaces the previous one here.
            _instance = this;
        }

        /// <summary>
        /// This method is used to acquire control instance.
        /// </summary>
        /// <param name="type">control type</param>
        /// <returns>control instance</returns>
        public UserControl GetControl(ControlInfo.ControlType type)
        {
            // Returns null for a type with no entry; any exception during the lookup is swallowed
            // and also yields null.
            try
            {
                if (ControlDictionary.ContainsKey(type))
                    return ControlDictionary[type];
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Converts the text with ControlInfo.ToControlType and then looks it up as the type
        /// overload does, so text that maps to a type with no control gives null.
        /// </summary>
        public UserControl GetControl(string ctrlTypeText)
        {
            ControlInfo.ControlType type = ControlInfo.ToControlType(ctrlTypeText);
            try
            {
                if (ControlDictionary.ContainsKey(type))
                    return ControlDictionary[type];
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetControl, but against IntroDictionary, which Init fills from
        /// CtrlFactory.newIntroCtrl.
        /// </summary>
        public UserControl GetIntroCtrl(ControlInfo.ControlType type)
        {
            try
            {
                if (IntroDictionary.ContainsKey(type))
                    return IntroDictionary[type];
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        public UserControl GetIntroCtrl(string ctrlTypeText)
        {
            ControlInfo.ControlType type = ControlInfo.ToControlType(ctrlTypeText);
            try
            {
                if (IntroDictionary.ContainsKey(type))
                    return IntroDictionary[type];
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Select & unselect the tab control
        /// </summary>
        /// <param name="selectedCtrlText"></param>
        public void SelectControl(string selectedCtrlText)
        {
            // If the text names no control, or the control does not implement IControl, the method
            // returns without touching the current selection or LastSelectedCtrlType.
            IControl selectedCtrl = GetControl(selectedCtrlText) as IControl;
            if (selectedCtrl == null) return;

            // Unselect last selected ctrl
            if (LastSelectedCtrlType != ControlInfo.ControlType.EMPTY)
            {
                // The stored type is turned back into its name so the text overload of GetControl
                // can be reused.
                string textLastSelectedCtrl = ControlInfo.GetName(LastSelectedCtrlType);
                IControl unselectedCtrl = GetControl(textLastSelectedCtrl) as IControl;
                if (unselectedCtrl != null)
                {
                    unselectedCtrl.Unselect();
                }
            }

            // Selecting the tab that is already selected unselects it above and then selects it
            // again. Example: with LastSelectedCtrlType set to ScenaMax, SelectControl with the
            // ScenaMax name calls Unselect and then Select on the same control.
            selectedCtrl.Select();
            // Taken from the text rather than from the control, and stored only after Select has
            // been called.
            LastSelectedCtrlType = ControlInfo.ToControlType(selectedCtrlText);
        }

        /// <summary>
        /// Update UI 的值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        public void UpdateDevSetting(IntPtr type, int value)
        {
            // If there is no WMIHookFn control, casting null succeeds and the Update call then
            // throws; that exception is caught here, so the call does nothing. The same happens if
            // the control is not a FnSettingControl.
            try
            {
                ((FnSettingControl)GetControl(ControlInfo.ControlType.WMIHookFn))
                          .Update(type, value);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Session变化通知
        /// </summary>
        /// <param name="isConnected"></param>
        public void SessionChanged(bool isConnected)
        {
            // Walks the provider list, not the dictionary; NotifySessionChanged skips types that
            // have no control or whose control does not implement INotifySessionChanged.
            foreach (var ctrl in CtrlInfoProvider.ControlInfoList)
            {
                ControlInfo.ControlType type = ctrl.Type;
                NotifySessionChanged(type, isConnected);
            }
        }

        /// <summary>
        /// Close all controls in our control dictionary.
        /// </summary>
        public void Close()
        {
            // CloseControl closes each control inside its own try, so one control that throws does
            // not stop the rest from closing.
            foreach (var ctrl in CtrlInfoProvider.ControlInfoList)
            {
                ControlInfo.ControlType type = ctrl.Type;
                CloseControl(type);
            }
        }
        public static ControlInfo.ControlType GetDefaultControlType()
        {
            // Static, so it reads DefaultType from the provider type rather than from an instance.
            return CtrlInfoProvider.DefaultType;
        }
        public void UpdateVRstatus(bool state)
        {
            // Both calls share one try, so if the control is missing or the first call throws,
            // SetVRStatus is never reached.
            try
            {
                ((DaulMonitorControl)GetControl(ControlInfo.ControlType.DaulMonitor)).UpdateUI_VR(state);
                ((DaulMonitorControl)GetControl(ControlInfo.ControlType.DaulMonitor)).SetVRStatus(state);
            }
            catch (Exception ex)
            {
            }
        }

        public void UpdateTabList()
        {
            // Also called at the end of Init, after CtrlHelper has received the control list.
            CtrlInfoProvider.Update_UI_VRDevice();
        }

        #region ScenaMax: Single Monitor
        public void UpdateScenaMaxStatus(bool Enable)
        {
            // Each control is updated only when it exists; the lookup is repeated for the call
            // itself.
            if ((ScenaMaxControl)GetControl(ControlInfo.ControlType.ScenaMax) != null)
                ((ScenaMaxControl)GetControl(ControlInfo.ControlType.ScenaMax)).updateUI_Monitor(Enable);

            if (((DaulMonitorControl)GetControl(ControlInfo.ControlType.DaulMonitor)) != null)
                ((DaulMonitorControl)GetControl(ControlInfo.ControlType.DaulMonitor)).UpdateUI_Monitor(Enable);

        }
        #endregion

        /// <summary>
        /// Returns the default type until a SelectControl call succeeds.
        /// </summary>
        public ControlInfo.ControlType GetLastSelectCtrlType()
        {
            return LastSelectedCtrlType;
        }

        #region Private Methods
        private void Init()
        {
            // For each provider entry, builds the control and its intro control through
            // CtrlFactory; the Add methods drop any nulls.
            foreach (var ctrl in CtrlInfoProvider.ControlInfoList)
            {
                ControlInfo.ControlType type = ctrl.Type;
                AddControl(type, CtrlFactory.newInstance(type));
                AddIntroCtrl(type, CtrlFactory.newIntroCtrl(type));
            }
            // Must run after every control has been added, because the list is a one-time copy of
            // the dictionary values.
            DictionaryToList();

            // CtrlHelper receives the list only once it is complete.
            CtrlHelper.Init(ControlList);
            UpdateTabList();
        }

        private void DictionaryToList()
        {
            foreach (var pair in ControlDictionary)
            {
                ControlList.Add(pair.Value);
            }
        }

        private void AddControl(ControlInfo.ControlType type, UserControl control)
        {
            if (control == null)
                return;
            try
            {
                // If the provider list holds a type twice, the first control is kept and the later
                // one is dropped.
                if (!ControlDictionary.ContainsKey(type))
                    ControlDictionary.Add(type, control);
            }
            catch (Exception ex)
            {
            }
        }
        private void AddIntroCtrl(ControlInfo.ControlType type, UserControl control)
        {
            if (control == null)
                return;
            try
            {
                if (!IntroDictionary.ContainsKey(type))
                    IntroDictionary.Add(type, control);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only controls that implement IControl are closed; others are left untouched.
        /// </summary>
        private void CloseControl(ControlInfo.ControlType type)
        {
            try
            {
                if (ControlDictionary.ContainsKey(type))
                {
                    var control = ControlDictionary[type] as IControl;
                    if (control != null)
                    {
                        control.Close();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The catch stops one failing control from interrupting the SessionChanged loop.
        /// </summary>
        private void NotifySessionChanged(ControlInfo.ControlType type, bool isConnected)
        {
            try
            {
                if (ControlDictionary.ContainsKey(type))
                {
                    var control = ControlDictionary[type] as INotifySessionChanged;
                    if (control != null)
                    {
                        control.SessionChanged(isConnected);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region OCFanKnob
        /// <summary>
        /// A field initializer, so it exists before the constructor calls Init, which fills it
        /// through AddIntroCtrl.
        /// </summary>
        private Dictionary<ControlInfo.ControlType, UserControl> IntroDictionary
        = new Dictionary<ControlInfo.ControlType, UserControl>();
        /// <summary>
        /// Reads _instance, so it needs a constructed CtrlContext; returns false when there is no
        /// OCFanKnob control or that control is not an OCFanKnobControl.
        /// </summary>
        public static bool OCFanKnobControl_IsCpuOCSupported
        {
            get
            {
                var ctrl = _instance.GetControl(ControlInfo.ControlType.OCFanKnob) as OCFanKnobControl;
                return ctrl != null && ctrl.IsCpuOCSupported;
            }
        }
        /// <summary>
        /// Does nothing if the OCFanKnob control is absent.
        /// </summary>
        public static void OCFanKnobControl_SetKnobMode(string mode)
        {
            var ctrl = _instance.GetControl(ControlInfo.ControlType.OCFanKnob) as OCFanKnobControl;
            if (ctrl != null)
            {
                ctrl.SetKnobMode(mode);
            }
        }

        /// <summary>
        /// The default of 0 is passed unchanged to ReloadConfigFile.
        /// </summary>
        public static void OCFanKnobControl_ReloadConfigFile(int lParamKnobType = 0)
        {
            var ctrl = _instance.GetControl(ControlInfo.ControlType.OCFanKnob) as OCFanKnobControl;
            if (ctrl != null)
            {
                ctrl.ReloadConfigFile(lParamKnobType);
            }
        }

        /// <summary>
        /// Subscribes the target's Invoke to KnobModeChanged. If the control is absent, the target
        /// is never registered; registering the same target twice subscribes it twice.
        /// </summary>
        public static void OCFanKnobControl_RegisterKnobModeChangedEvent(Action<object, RoutedEventArgs> target)
        {
            var ctrl = _instance.GetControl(ControlInfo.ControlType.OCFanKnob) as OCFanKnobControl;
            if (ctrl != null)
            {
                ctrl.KnobModeChanged += target.Invoke;
            }
        }
        #endregion
    }
}
