/*
 * Builds the UserControl for a ControlType and, for three types, an introduction control. The LED
 * control and intro chosen depend on LEDUtil support and AppSetting.CurrentModeName, so the mode
 * name must already be loaded; App does this at startup. Unlisted types return null, which callers
 * must handle.
 */
using GamingCenter.Control;

using GamingCenter.CtrlDaulMonitor.Control;
using GamingCenter.CtrlInternetSharing.Control;
using GamingCenter.CtrlInternetSharing.Resource.Helper;
using GamingCenter.CtrlIntroduction.Control;
using GamingCenter.CtrlLEDBar.Control;
using GamingCenter.CtrlOCFanKnob;
using GamingCenter.CtrlVGA_OC.Control;
using GamingCenter.ScenaMax.Control;
using GamingCenter.Utility.Control;
using LEDBarLibrary;

namespace GamingCenter {
	class CtrlFactory {
		/// <summary>
		/// InternetSharing and ScenaMax controls get Init called before they are returned; the
		/// others come back as constructed. None gives null.
		/// </summary>
		public static System.Windows.Controls.UserControl newInstance(ControlInfo.ControlType type) {
			switch (type) {
				case ControlInfo.ControlType.WMIHookFn:
					return new FnSettingControl();
				case ControlInfo.ControlType.Utility:
					return new UtilityControl();
				case ControlInfo.ControlType.SystemMonitor:
					return new SystemMonitorControl();
				case ControlInfo.ControlType.InternetSharing:
					InternetSharingControl internetSharingCtrl = new InternetSharingControl();
					internetSharingCtrl.Init();
					return internetSharingCtrl;
				case ControlInfo.ControlType.ScenaMax:
					ScenaMaxControl scenaMaxCtrl = new ScenaMaxControl();
					scenaMaxCtrl.Init();
					return scenaMaxCtrl;
				case ControlInfo.ControlType.DaulMonitor:
					return new DaulMonitorControl();
				case ControlInfo.ControlType.VGA_OC:
					return new VGA_OCControl();
				case ControlInfo.ControlType.LEDBar:
					// When LEDUtil reports support, the generic LED control is used for any model.
					// Otherwise specific model names select their own control, and every other
					// model falls back to the MCU variant.
					if (LEDUtil.IsSupport()) {
						return new LEDBarControl();
					}
					else {
						if (AppSetting.CurrentModeName == "B910") {
							return new LEDBarControl_B910();
						} else if (AppSetting.CurrentModeName == "B912" || AppSetting.CurrentModeName == "B909") {
							return new ElmerexLEDBarControl();
						}
						return new LEDBarControl_MCU();
					}
				case ControlInfo.ControlType.OCFanKnob:
					return new OCFanKnobControl();
				default:
					return null;
			}
		}
		/// <summary>
		/// Unlike newInstance, this consults only the model name and not LEDUtil support. Every
		/// type other than ScenaMax, LEDBar and DaulMonitor returns null.
		/// </summary>
		public static System.Windows.Controls.UserControl newIntroCtrl(ControlInfo.ControlType type)
		{
			switch (type)
			{
				case ControlInfo.ControlType.ScenaMax:
					return new ScenaMaxIntro();
				case ControlInfo.ControlType.LEDBar:
					if (AppSetting.CurrentModeName == "B912" || AppSetting.CurrentModeName == "B909") {
						return new MysticLightIntroNightMode();
					} else if (AppSetting.CurrentModeName == "B910") {
						return new MysticLightIntroSixMode();
					}
					return new MysticLightIntro();
				case ControlInfo.ControlType.DaulMonitor:
					return new EZProfileIntro();
				default:
					return null;
			}
		}
	}
}
