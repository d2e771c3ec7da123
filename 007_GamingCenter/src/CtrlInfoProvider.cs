/*
 * Builds the observable list of button models that the UI binds to. Construction runs
 * ControlInfo.Init for localized names, then fills the list from DefaultTypeList in order. Types
 * whose support check fails are dropped, DefaultType is checked, and the device-setting button is
 * collapsed on unsupported models. Update_UI_VRDevice clears and rebuilds the same collection,
 * leaving out ScenaMax while a VR device is enabled. ChangeControlButtonInfo edits items in place.
 */
using GamingCenter.Control;
using GamingCenter.CtrlDaulMonitor.Control;
using GamingCenter.CtrlInternetSharing.Control;
using GamingCenter.CtrlInternetSharing.Resource.Helper;
using GamingCenter.CtrlIntroduction.Control;
using GamingCenter.CtrlLEDBar.Control;
using GamingCenter.CtrlOCFanKnob;
using GamingCenter.CtrlVGA_OC.Control;
using GamingCenter.CtrlVGA_OC.Helper;
using GamingCenter.ScenaMax.Control;
using GamingCenter.Utility.Control;
using LEDBarLibrary;
using OCFanKnobUserControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace GamingCenter
{
	public class CtrlInfoProvider : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The same collection instance is kept and mutated, because nothing in this class uses the
		/// private setter. Bindings therefore follow Clear and Add through collection-change
		/// events.
		/// </summary>
		private ObservableCollection<ControlInfoModel> controlInfoList = new ObservableCollection<ControlInfoModel>();
		public ObservableCollection<ControlInfoModel> ControlInfoList
		{
			get { return controlInfoList; }
			private set
			{
				controlInfoList = value;
				OnPropertyChanged("ControlInfoList");
			}
		}

		public CtrlInfoProvider()
		{
			Init();
		}



		void Init()
		{
			ControlInfo.Init();
			UpdateDefaultControlList();
		}



		/// <summary>
		/// Returns false only for VGA_OC, InternetSharing or LEDBar when their checks fail. For
		/// OCFanKnob the controller check is called, but the type is kept whatever it does. All
		/// other types pass.
		/// </summary>
		bool checkFunctionSupport(ControlInfo.ControlType type)
		{
			switch (type)
			{
				case ControlInfo.ControlType.VGA_OC:
					if (GamingCenter.CtrlVGA_OC.Helper.CheckSupport.CheckAppExist() == false)
						return false;
					break;
				case ControlInfo.ControlType.InternetSharing:
					if (GamingCenter.CtrlInternetSharing.Resource.Helper.CheckSupport.IsNotSupport(AppSetting.CurrentModeName))
						return false;
					break;
				case ControlInfo.ControlType.LEDBar:
					if (!LEDUtil.IsSupport() && !LEDUtil.IsSupportMCU())
						return false;
					break;
				case ControlInfo.ControlType.OCFanKnob:
					OCFanKnobUserControl.CheckOCFanKnobController();
					break;

				default:
					break;
			}
			return true;
		}

		bool IsDefault(ControlInfo.ControlType ctrlType)
		{
			if (ctrlType == DefaultType)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Only WMIHookFn can be hidden, and only by model name. Hidden items stay in the list
		/// collapsed, so lookups by type still find them.
		/// </summary>
		bool IsVisable(ControlInfo.ControlType type)
		{
			if (type == ControlInfo.ControlType.WMIHookFn && GamingCenter.CtrlDeviceSetting.Resource.Helper.Utility.CheckNotSupport(AppSetting.CurrentModeName))
				return false;

			return true;
		}

		/// <summary>
		/// This order is the button order. Utility and InternetSharing are not listed, so neither
		/// ever gets a button.
		/// </summary>
		private static readonly List<ControlInfo.ControlType> DefaultTypeList = new List<ControlInfo.ControlType>() { ControlInfo.ControlType.OCFanKnob, ControlInfo.ControlType.DaulMonitor, ControlInfo.ControlType.VGA_OC, ControlInfo.ControlType.ScenaMax, ControlInfo.ControlType.LEDBar, ControlInfo.ControlType.WMIHookFn, ControlInfo.ControlType.SystemMonitor };
		/// <summary>
		/// Gets IsChecked only because it is also in DefaultTypeList, where it is the first entry.
		/// </summary>
		public static readonly ControlInfo.ControlType DefaultType = ControlInfo.ControlType.OCFanKnob;

		/// <summary>
		/// Runs once at construction. With a VR device enabled, the DaulMonitor entry takes VRText
		/// and VRImagePath instead of its own name and image. Unlike UpdateControlList, it keeps
		/// the ScenaMax entry either way.
		/// </summary>
		void UpdateDefaultControlList()
		{
			foreach (ControlInfo.ControlType type in DefaultTypeList)
			{
				if (checkFunctionSupport(type))
				{
					string picPath = string.Empty;
					string tempText = string.Empty;

					if (LEDBarSetting.GetVRDeviceEnable() && (type == ControlInfo.ControlType.DaulMonitor))
					{
						picPath = ControlInfo.VRImagePath;
						tempText = ControlInfo.VRText;
					}
					else
					{
						picPath = ControlInfo.GetControlImagePath(type);
						tempText = ControlInfo.GetName(type);
					}

					ControlInfoModel temp = new ControlInfoModel(tempText, type, picPath);
					if (IsDefault(type))
						temp.IsChecked = true;
					if (IsVisable(type) == false)
						temp.Visibility = Visibility.Collapsed;

					ControlInfoList.Add(temp);
				}
			}
		}

		/// <summary>
		/// Same steps as UpdateDefaultControlList, except that the continue drops ScenaMax while VR
		/// is enabled. The VR state is queried again for each type rather than once.
		/// </summary>
		void UpdateControlList()
		{
			foreach (ControlInfo.ControlType type in DefaultTypeList)
			{
				if (checkFunctionSupport(type))
				{
					string picPath = string.Empty;
					string tempText = string.Empty;

					if (LEDBarSetting.GetVRDeviceEnable() && (type == ControlInfo.ControlType.DaulMonitor))
					{
						picPath = ControlInfo.VRImagePath;
						tempText = ControlInfo.VRText;
					}
					else if (LEDBarSetting.GetVRDeviceEnable() && (type == ControlInfo.ControlType.ScenaMax))
					{
						continue;
					}
					else
					{
						picPath = ControlInfo.GetControlImagePath(type);
						tempText = ControlInfo.GetName(type);
					}

					ControlInfoModel temp = new ControlInfoModel(tempText, type, picPath);
					if (IsDefault(type))
						temp.IsChecked = true;
					if (IsVisable(type) == false)
						temp.Visibility = Visibility.Collapsed;

					ControlInfoList.Add(temp);
				}
			}
		}

		/// <summary>
		/// Updates every item of that type and does nothing when there is none. The setters raise
		/// PropertyChanged, so bound buttons refresh. A later Update_UI_VRDevice recreates the
		/// items and loses these edits.
		/// </summary>
		public void ChangeControlButtonInfo(ControlInfo.ControlType btnType, string iconPath, string btnName)
		{
			foreach (ControlInfoModel info in ControlInfoList)
			{
				if (info.Type == btnType)
				{
					info.ControlImage = iconPath;
					info.Name = btnName;
				}
			}
		}

		/// <summary>
		/// Clears first so the rebuild does not append duplicates. New items are checked only for
		/// DefaultType, so any other selection is reset.
		/// </summary>
		public void Update_UI_VRDevice()
		{
			ControlInfoList.Clear();
			UpdateControlList();
		}

		#region INotifyPropertyChanged
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		#endregion
	}
}
