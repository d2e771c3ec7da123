/*
 * Defines the LED bar's message identifier and two numbering schemes for lighting effects: CmdType
 * values for commands, and Mode values, which LEDBarSetting uses for its stored defaults. Command
 * and StaticMode are named subsets of CmdType. The same effect has different numbers in CmdType
 * and Mode, so the two Convert overloads translate between them. Mode also carries many extra
 * names, and Convert(Mode) folds each of them onto one CmdType; any value it does not match
 * becomes None.
 */
using System;

namespace LEDBarLibrary
{
    public class LEDBarMsg
    {
        /// <summary>
        /// Identifier for LED bar messages, distinct from HDDLEDMsg.CmdMessageID.
        /// </summary>
        public const int CmdMessageID = 1195;
        /// <summary>
        /// Values 10 to 12 belong to the S3 and turn-off switches, so RGB_Marquee takes 13. Values
        /// 14 to 16 are the dynamic-colour and remote switches, and the later effects resume at 17.
        /// </summary>
        public enum CmdType
        {
            None = 0,
            Color = 1,
            Audio = 2,
            Breath = 3,
             GradientColor = 4,
             CPUTemp = 5,
             Random = 6,
             Ranbow = 7,
             RGB_Meteor_shower = 8,
             RGB_lightning = 9,
             RGB_Marquee = 13,
            /// <summary> control Color in S3/S4 mode </summary>
            S3ModeEnable = 10,   
            S3ModeDisable = 11,
            LEDBarTurnOff = 12,
            DynamicColorSetting = 14,
            LEDRemoteOn = 15,
            LEDRemoteOff = 16,
            WaterDrop = 17,
            AudioPop = 18,
            AudioRap = 19,
            AudioJazz = 20,
            AudioPlay = 21,
            AudioMovie = 22,
            Flashing = 23,
            DoubleFlashing =24,
            UserDefine =25
        }

        /// <summary>
        /// Mode numbering differs from CmdType's: values 0 to 19 carry the effect names without
        /// gaps, so RGB_Marquee is 10 here but 13 as a CmdType. Cross between the two through
        /// Convert rather than a cast.
        /// </summary>
        public enum Mode
        {
            None = 0,
            Color = 1,
            Audio = 2,
            Breath = 3,
            GradientColor = 4,
            CPUTemp = 5,
            Random = 6,
            Ranbow = 7,
            RGB_Meteor_shower = 8,
            RGB_lightning = 9,
            RGB_Marquee = 10,
            WaterDrop = 11,
            AudioPop = 12,
            AudioRap = 13,
            AudioJazz = 14,
            AudioPlay = 15,
            AudioMovie = 16,
            Flashing = 17,
            DoubleFlashing = 18,
            UserDefine = 19,
            /// <summary>
            /// Rainbow, Static, User, Stack, Wave and Rotation reuse an existing value, so they are
            /// the same enum value as the name they copy and need no case of their own in Convert.
            /// Enum.ToString on such a value may print either name.
            /// </summary>
            Rainbow = Ranbow,
            /// <summary>
            /// Each new name takes a number that follows its position in the list. The gaps at 20,
            /// 22, 23, 26, 29 and 31 are the positions held by the aliases.
            /// </summary>
            Meteor = 21,
            Static = Color,
            User = UserDefine,
            Marquee = 24,
            Lightning = 25,
            Stack = WaterDrop,
            Quick = 27,
            Breathing = 28,
            Wave = RGB_Marquee,
            Lighting = 30,
            Rotation = GradientColor,
            REMOTE_CONTROL = 32,
            RAINBOW = 33,
            /// <summary>
            /// Off and OFF, like the lower-case Audio names below, are separate values, not
            /// aliases, so each needs its own case in Convert(Mode).
            /// </summary>
            Off = 34,
            OFF = 35,
            LINER_COLOR = 36,
            LIGHTING = 37,
            GRADIENT = 38,
            FLASH = 39,
            DOUBLE_FLASH = 40,
            COLOR = 41,
            BREATHING = 42,
            BREAK_WAVE = 43,
            Audiorap = 44,
            Audiopop = 45,
            Audioplay = 46,
            Audiomovie = 47,
            Audiojazz = 48,
            AUDIO = 49,
            On = 50,
            ColorStream = 51,
            C2 = 52,
            C1 = 53,
            BI_colorBreath = 54,
            WipeOn = 55,
            UserProfiles = 56,
            UserPorfile = 57,
            TripleFixColor = 58,
            TopStripRightCyclic = 59,
            TopStripLeftCyclic = 60,
            TopButtomReverse = 61,
            SingleColor = 62,
            SevenFixColor = 63,
            SavedLEDs = 64,
            Rotating = 65,
            RingingBlood = 66,
            Planet = 67,
            Music = 68,
            LandscapeLight = 69,
            LampLight = 70,
            HeartbeatDesign = 71,
            Gradient = 72,
            Glint = 73,
            EverColorful = 74,
            CycleEverColorful = 75,
            Customize = 76,
            ColorBreath = 77,
        }

        /// <summary>
        /// The commands 007 sends for the LED bar's switches: the same numbers as their CmdType.
        /// </summary>
        public enum Command
        {
            S3_On = CmdType.S3ModeEnable,
            S3_Off = CmdType.S3ModeDisable,
            Off = CmdType.LEDBarTurnOff,
            RemoteOn = CmdType.LEDRemoteOn,
            RemoteOff = CmdType.LEDRemoteOff,
        }

        /// <summary>
        /// The static-colour choices of the Elmerex panel, sent as their CmdType.
        /// </summary>
        public enum StaticMode
        {
            Off = CmdType.LEDBarTurnOff,
            Static = CmdType.Color,
            User = CmdType.UserDefine,
        }

        /// <summary>
        /// Maps each effect CmdType to the Mode of the same name; for example, CmdType.RGB_Marquee
        /// (13) gives Mode.RGB_Marquee (10). None, the S3 and turn-off switches,
        /// DynamicColorSetting and the two remote commands all fall through to Mode.None.
        /// </summary>
        public static Mode Convert(CmdType cmd)
        {
            Mode mode = Mode.None;
            switch (cmd)
            {
                case CmdType.Audio:
                    mode = Mode.Audio;
                    break;
                case CmdType.Breath:
                    mode = Mode.Breath;
                    break;
                case CmdType.Color:
                    mode = Mode.Color;
                    break;
                case CmdType.GradientColor:
                    mode = Mode.GradientColor;
                    break;
                case CmdType.CPUTemp:
                    mode = Mode.CPUTemp;
                    break;
                case CmdType.Random:
                    mode = Mode.Random;
                    break;
                case CmdType.Ranbow:
                    mode = Mode.Ranbow;
                    break;
                case CmdType.RGB_Meteor_shower:
                    mode = Mode.RGB_Meteor_shower;
                    break;
                case CmdType.RGB_lightning:
                    mode = Mode.RGB_lightning;
                    break;
                case CmdType.RGB_Marquee:
                    mode = Mode.RGB_Marquee;
                    break;
                case CmdType.WaterDrop:
                    mode = Mode.WaterDrop;
                    break;
                case CmdType.AudioPop:
                    mode = Mode.AudioPop;
                    break;
                case CmdType.AudioRap:
                    mode = Mode.AudioRap;
                    break;
                case CmdType.AudioJazz:
                    mode = Mode.AudioJazz;
                    break;
                case CmdType.AudioPlay:
                    mode = Mode.AudioPlay;
                    break;
                case CmdType.AudioMovie:
                    mode = Mode.AudioMovie;
                    break;
                case CmdType.Flashing:
                    mode = Mode.Flashing;
                    break;
                case CmdType.DoubleFlashing:
                    mode = Mode.DoubleFlashing;
                    break;
                case CmdType.UserDefine:
                    mode = Mode.UserDefine;
                    break;
            }
            return mode;
        }

        /// <summary>
        /// Folds every Mode name for an effect onto one CmdType; for example, Mode.AUDIO (49) and
        /// Mode.Music (68) both give CmdType.Audio (2). Unmatched values such as Rotating or Planet
        /// return CmdType.None. This is not the inverse of Convert(CmdType): Off maps to
        /// LEDBarTurnOff, but LEDBarTurnOff maps back to Mode.None.
        /// </summary>
        public static CmdType Convert(Mode mode)
        {
            CmdType cmd = CmdType.None;
            switch (mode)
            {
                case Mode.Audio:
                case Mode.AUDIO:
                case Mode.Music:
                    cmd= CmdType.Audio;
                    break;
                case Mode.Breath:
                case Mode.Breathing:
                case Mode.BREATHING:
                    cmd = CmdType.Breath;
                    break;
                case Mode.Color:
                // Mode.Quick selects the plain colour command, the same as Color and its alias
                // Static.
                case Mode.Quick:
                case Mode.COLOR:
                    cmd = CmdType.Color;
                    break;
                case Mode.GradientColor:
                case Mode.Gradient:
                case Mode.GRADIENT:
                    cmd = CmdType.GradientColor;
                    break;
                case Mode.CPUTemp:
                    cmd =CmdType.CPUTemp;
                    break;
                case Mode.Random:
                    cmd =CmdType.Random;
                    break;
                case Mode.Ranbow:
                case Mode.RAINBOW:
                    cmd =CmdType.Ranbow;
                    break;
                case Mode.RGB_Meteor_shower:
                case Mode.Meteor:
                    cmd =CmdType.RGB_Meteor_shower;
                    break;
                case Mode.RGB_lightning:
                case Mode.Lightning:
                // Lightning, Lighting and LIGHTING are three distinct values that all select the
                // lightning command.
                case Mode.Lighting:
                case Mode.LIGHTING:
                    cmd =CmdType.RGB_lightning;
                    break;
                case Mode.RGB_Marquee:
                case Mode.Marquee:
                    cmd =CmdType.RGB_Marquee;
                    break;
                case Mode.WaterDrop:
                    cmd =CmdType.WaterDrop;
                    break;
                case Mode.AudioPop:
                case Mode.Audiopop:
                    cmd = CmdType.AudioPop;
                    break;
                case Mode.AudioRap:
                case Mode.Audiorap:
                    cmd = CmdType.AudioRap;
                    break;
                case Mode.AudioJazz:
                case Mode.Audiojazz:
                    cmd = CmdType.AudioJazz;
                    break;
                case Mode.AudioPlay:
                case Mode.Audioplay:
                    cmd = CmdType.AudioPlay;
                    break;
                case Mode.AudioMovie:
                case Mode.Audiomovie:
                    cmd = CmdType.AudioMovie;
                    break;
                case Mode.Flashing:
                case Mode.FLASH:
                    cmd = CmdType.Flashing;
                    break;
                case Mode.DoubleFlashing:
                case Mode.DOUBLE_FLASH:
                    cmd = CmdType.DoubleFlashing;
                    break;
                case Mode.UserDefine:
                // UserProfiles, UserPorfile and SavedLEDs all select the user-defined command,
                // alongside UserDefine and its alias User.
                case Mode.UserPorfile:
                case Mode.UserProfiles:
                case Mode.SavedLEDs:
                    cmd = CmdType.UserDefine;
                    break;
                // Off, OFF and REMOTE_CONTROL are the only Mode values here that produce switch
                // commands instead of effects.
                case Mode.Off:
                case Mode.OFF:
                    cmd = CmdType.LEDBarTurnOff;
                    break;
                case Mode.REMOTE_CONTROL:
                    cmd = CmdType.LEDRemoteOn;
                    break;
            }
            return cmd;
        }
    }
}
