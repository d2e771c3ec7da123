/*
 * Static yes/no checks that decide whether application shortcuts should be shown, using the
 * existence tests in VGAOCSetting. CheckAppExist follows the same visibility rules as
 * VGA_OCControl.UpdateUI_Control and returns true as soon as any one of those panels would be
 * visible.
 */
namespace GamingCenter.CtrlVGA_OC.Helper
{
    class CheckSupport
    {
        /// <summary>
        /// Unlike CheckAppExist, the utility flag comes from the caller rather than from
        /// AppSetting.
        /// </summary>
        public static bool IsShowGamingHotKey(bool isSupportutility)
        {
            if (isSupportutility && VGAOCSetting.CheckGamingHotkeyExist())
            {
                return true;
            }
            return false;
        }

        public static bool IsShowMouseMaster(bool isSupportutility)
        {
            if (isSupportutility && VGAOCSetting.CheckMouseMasterExist())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops at the first hit, so later checks and their side effects (the XSplitPath switch,
        /// creating C:\AIO) run only if the earlier checks failed.
        /// </summary>
        public static bool CheckAppExist()
        {
            if (VGAOCSetting.CheckXSplitExist())
            {
                return true;
            }

            if (VGAOCSetting.CheckDragonEyeExist())
            {
                return true;
            }

            if (VGAOCSetting.CheckLANManagerExist())
            {
                return true;
            }
            if (AppSetting.GetGamingUtilityValue() && VGAOCSetting.CheckMouseMasterExist())
            {
                return true;
            }
            if (AppSetting.GetGamingUtilityValue() && VGAOCSetting.CheckGamingHotkeyExist())
            {
                return true;
            }
            if (VGAOCSetting.CheckBurnRecoveryExist())
            {
                return true;
            }
            return false;
        }
    }

}
