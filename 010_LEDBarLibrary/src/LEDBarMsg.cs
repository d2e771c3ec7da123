using System;

namespace LEDBarLibrary
{
    public class LEDBarMsg
    {
        /// <summary>
        /// Window-message id for lighting-bar commands; CmdType values travel with it, while the
        /// stored mode uses the separate Mode numbering.
        /// </summary>
        public const int CmdMessageID = 1195;
        /// <summary>
        /// Command numbers do not match Mode numbers past RGB_lightning, e.g. RGB_Marquee is 13
        /// here but 10 in Mode, so always go through Convert rather than casting.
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
             /// <summary>
             /// Numbered 13, after the S3 and turn-off commands, so the Mode numbering below
             /// diverges from here on.
             /// </summary>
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
        /// Dense numbering used for the stored LED mode; a Mode value cast to CmdType selects the
        /// wrong command above 9.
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
            UserDefine = 19
        }

        /// <summary>
        /// Maps a command to its display mode; S3ModeEnable, S3ModeDisable, LEDBarTurnOff,
        /// DynamicColorSetting, LEDRemoteOn and LEDRemoteOff have no case and yield Mode.None.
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
        /// Reverse of the mapping above, e.g. Mode.WaterDrop (11) becomes CmdType.WaterDrop (17);
        /// unknown or None modes yield CmdType.None.
        /// </summary>
        public static CmdType Convert(Mode mode)
        {
            CmdType cmd = CmdType.None;
            switch (mode)
            {
                case Mode.Audio:
                    cmd= CmdType.Audio;
                    break;
                case Mode.Breath:
                    cmd = CmdType.Breath;
                    break;
                case Mode.Color:
                    cmd = CmdType.Color;
                    break;
                case Mode.GradientColor:
                    cmd = CmdType.GradientColor;
                    break;
                case Mode.CPUTemp:
                    cmd =CmdType.CPUTemp;
                    break;
                case Mode.Random:
                    cmd =CmdType.Random;
                    break;
                case Mode.Ranbow:
                    cmd =CmdType.Ranbow;
                    break;
                case Mode.RGB_Meteor_shower:
                    cmd =CmdType.RGB_Meteor_shower;
                    break;
                case Mode.RGB_lightning:
                    cmd =CmdType.RGB_lightning;
                    break;
                case Mode.RGB_Marquee:
                    cmd =CmdType.RGB_Marquee;
                    break;
                case Mode.WaterDrop:
                    cmd =CmdType.WaterDrop;
                    break;
                case Mode.AudioPop:
                    cmd = CmdType.AudioPop;
                    break;
                case Mode.AudioRap:
                    cmd = CmdType.AudioRap;
                    break;
                case Mode.AudioJazz:
                    cmd = CmdType.AudioJazz;
                    break;
                case Mode.AudioPlay:
                    cmd = CmdType.AudioPlay;
                    break;
                case Mode.AudioMovie:
                    cmd = CmdType.AudioMovie;
                    break;
                case Mode.Flashing:
                    cmd = CmdType.Flashing;
                    break;
                case Mode.DoubleFlashing:
                    cmd = CmdType.DoubleFlashing;
                    break;
                case Mode.UserDefine:
                    cmd = CmdType.UserDefine;
                    break;
            }
            return cmd;
        }
    }
}
