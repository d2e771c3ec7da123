/*
 * Turns a hotkey string into synthetic key presses, program launches or service commands.
 * Analysis_InputKey finds the first entry in DataCenter.List_MyHotkeysList whose Hotkey equals the
 * input and dispatches on its Type to one of four senders. Key presses go through keybd_event, and
 * held keys are released in the reverse order of pressing, so modifiers wrap the final key. The
 * Smart sender passes commands to a Windows service through DataCenter._ServiceClient. For most of
 * its commands it first starts a helper program and waits for it, which can block the calling
 * thread for over a minute.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Win32;
namespace DalteVel
{
    class KeyboardCenter
    {
        /// <summary>
        /// Flag bits for keybd_event. They are ORed together to release a key that was pressed with
        /// the extended flag.
        /// </summary>
        private const int KEYEVENTF_EXTENDEDKEY = 1;
        private const int KEYEVENTF_KEYUP = 2;
        // Polls, 100 ms apart, for a helper program to appear after its loader starts: one minute.
        private const int HelperStartPolls = 600;

        [DllImport("user32.dll")]
        private static extern void keybd_event(Byte bVk, Byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("user32.dll")]
        private static extern short VkKeyScan(char ch);

        /// <summary>
        /// Presses and releases one key. The press carries the extended-key flag, but the release
        /// carries only the key-up flag.
        /// </summary>
        private void Single_InputKey(Byte VKey)
        {
            keybd_event(VKey, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(VKey, 0, KEYEVENTF_KEYUP, 0);
        }
        /// <summary>
        /// Holds Type, taps VKey, then releases Type. For example, (0xA2, 0x43) sends 0xA2 down,
        /// 0x43 down, 0x43 up, 0xA2 up.
        /// </summary>
        private void Double_InputKey(Byte Type, Byte VKey)
        {
            keybd_event(Type, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(VKey, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(VKey, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
            keybd_event(Type, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
        }
        /// <summary>
        /// Same nesting with two held keys: Type and then Type2 go down, VKey is tapped, and they
        /// come up in reverse order, Type2 before Type.
        /// </summary>
        private void Triple_InputKey(Byte Type, Byte Type2, Byte VKey)
        {
            keybd_event(Type, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(Type2, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(VKey, 0, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(VKey, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
            keybd_event(Type2, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
            keybd_event(Type, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
        }
        /// <summary>
        /// Types a character whose code is not its key's virtual-key code: the key that gives it
        /// on the current keyboard layout, under Shift when the layout asks for it. Uppercase
        /// letters and digits keep their code, so letter case follows the keyboard state.
        /// </summary>
        private void Char_InputKey(char c)
        {
            // VkKeyScan puts the virtual-key code in its low byte and the shift state in its high
            // byte, and the 0x100 bit tested below is the Shift flag. For a character typed as
            // Shift plus a digit key, key has 0x100 set, and the byte cast keeps only the digit
            // key's code.
            short key = (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ? (short)c : VkKeyScan(c);
            if ((key & 0x100) != 0)
                Double_InputKey(0xA0, (Byte)key);
            else
                Single_InputKey((Byte)key);
        }

        /// <summary>
        /// Returns true only when a matching entry has one of the four known types; an unknown type
        /// or no match gives false. Only the first entry with an equal Hotkey runs, because the
        /// loop breaks after it. The action runs on the caller's thread, and an exception from it
        /// leaves this method after stop_hook is reset.
        /// </summary>
        public bool Analysis_InputKey(string sInput)
        {
            Console.WriteLine ("sInput: " + sInput);
            // Set for the whole dispatch and cleared when it ends, also when an action throws, so
            // every action below runs with it true.
            DataCenter.stop_hook = true;
            bool result = false;
            try
            {
                foreach (DataCenter.MyHotkeysList x in DataCenter.List_MyHotkeysList)
                {
                    if (x.Hotkey == sInput)
                    {
                        switch (x.Type)
                        {
                            case "Windows":
                                Send_Windows_Keys(x);
                                result = true;
                                break;
                            case "Open":
                                Send_Open_Keys(x);
                                result = true;
                                break;
                            case "Login":
                                Send_Login_Keys(x);
                                result = true;
                                break;
                            case "Smart":
                                Send_Smart_Keys(x);
                                result = true;
                                break;
                            default:
                                result = false;
                                break;
                        }
                        break;
                    }
                }
            }
            finally
            {
                DataCenter.stop_hook = false;
            }
            return result;
        }
        private void Send_Windows_Keys(DataCenter.MyHotkeysList Item)
        {
            // Convert.ToInt32 throws for a value that is not a number. Values outside 1 to 27 do
            // nothing.
            switch (Convert.ToInt32(Item.Type_index))
            {
                // CD/DVD Control
                case 1:
                    Single_InputKey(0xB3);
                    break;
                case 2:
                    // To support early Windows version
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                       Single_InputKey(0xB4);
                    else
                        Process.Start("mailto: ");
                    break;
                case 3:
                    Single_InputKey(0xAD);
                    break;
                case 4:
                    Double_InputKey(0xA2, 0x43);
                    break;
                case 5:
                    Double_InputKey(0xA2, 0xBB);
                    break;
                case 6:
                    Single_InputKey(0xB2);
                    break;
                case 7:
                    Process.Start("explorer", @"http:\\");
                    break;
                // Toggles DataCenter.bosskey. The first press sends a two-key chord, sends the
                // exit command when a service client exists, and hides the main window. The next
                // press sends the same chord with 0xA0 also held, clears the flag and shows the
                // window again. Both branches end with the same single key.
                case 8:
                    if (DataCenter.bosskey == false)
                    {
                        Double_InputKey(0x5B, 0x4D);
                        DataCenter.bosskey = true;

                        if (DataCenter._ServiceClient != null) {
                            DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_GA_EXIT);
                        }

                        // A WPF window can only be used from the thread that owns it, so the
                        // change is marshalled there, and Invoke waits until it is done.
                        DataCenter._MainWindow.Dispatcher.Invoke(() =>
                        {
                            DataCenter._MainWindow.ShowInTaskbar = true;
                            DataCenter._MainWindow.Hide();
                        });
                    }
                    else
                    {
                        Triple_InputKey(0xA0, 0x5B, 0x4D);
                        DataCenter.bosskey = false;
                        DataCenter._MainWindow.Dispatcher.Invoke(() =>
                        {
                            DataCenter._MainWindow.Show();
                            DataCenter._MainWindow.ShowInTaskbar = false;
                        });
                    }
                    Single_InputKey(0xAD);
                    break;
                case 9:
                    Double_InputKey(0xA2, 0x58);
                    break;
                case 10:
                    Double_InputKey(0xA2, 0xBD);
                    break;
                case 11:
                    Single_InputKey(0xB1);
                    break;
                case 12:
                    Process.Start("mplayer2.exe");
                    break;
                case 13:
                    Double_InputKey(0xA4, 0x73);
                    break;
                case 14:
                    Double_InputKey(0xA2, 0x56);
                    break;
                case 15:
                    Double_InputKey(0xA2, 0x60);
                    break;
                case 16:
                    Single_InputKey(0xB0);
                    break;
                case 17:
                    Process.Start("calc.exe");
                    break;
                case 18:
                    Double_InputKey(0xA4, 0x20);
                    // The 150 ms pause lets the first chord take effect before the second key
                    // arrives. Case 23 uses the same pattern.
                    Thread.Sleep(150);
                    Single_InputKey(0x58);
                    break;
                case 19:
                    Double_InputKey(0xA2, 0x5A);
                    break;
                case 20:
                    Single_InputKey(0x09);
                    break;
                case 21:
                    Single_InputKey(0xAE);
                    break;
                case 22:
                    Double_InputKey(0x5B, 0x45);
                    break;
                case 23:
                    Double_InputKey(0xA4, 0x20);
                    Thread.Sleep(150);
                    Single_InputKey(0x4E);
                    break;
                case 24:
                    Double_InputKey(0xA2, 0x59);
                    break;
                case 25:
                    Double_InputKey(0xA0, 0x09);
                    break;
                case 26:
                    Single_InputKey(0xAF);
                    break;
                case 27:
                    Double_InputKey(0x5B, 0x44);
                    break;
            }
        }
        private void Send_Open_Keys(DataCenter.MyHotkeysList Item)
        {
            // Only an existing file or folder is started, through the shell. Errors from
            // Process.Start, such as a file with no associated program, are swallowed, so the
            // hotkey does nothing.
            if (System.IO.Directory.Exists(Item.FilePath) || File.Exists(Item.FilePath))
            {
                try
                {
                    Process UrlProc = Process.Start(Item.FilePath);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Types Item.ID, then TabCount Tab presses, then Item.Password, as virtual-key codes.
        /// Lowercase letters are lowered by 32, so 'a' (97) is sent as 65, the same key as 'A'. No
        /// Shift is pressed for letters, so letter case follows the current keyboard state.
        /// </summary>
        private void Send_Login_Keys(DataCenter.MyHotkeysList Item)
        {
            // Item.ID and Item.Password must not be null, because ToCharArray on null throws out
            // of the dispatch.
            char[] chardata = Item.ID.ToCharArray();
            for (int i = 0; i < Item.ID.Length; i++)
            {
                if (chardata[i] >= 'a' && chardata[i] <= 'z')
                {
                    Single_InputKey((Byte)(chardata[i] - 32));
                }
                else if (chardata[i] == '@')
                {
                    // 50 is the character code of '2'. It is pressed with 0xA0 held, the same key
                    // Char_InputKey holds for a shifted character.
                    Double_InputKey(0xA0, 50);
                }
                else if (chardata[i] == '.')
                {
                    Single_InputKey(0xBE);
                }
                else
                {
                    // Digits and uppercase letters have ASCII values equal to their virtual-key
                    // codes, so they pass through unchanged. Other characters are sent as the key
                    // that types them.
                    Char_InputKey(chardata[i]);
                }

            }
            // TabCount is converted on every pass. Zero or a negative count sends no Tab.
            for (int i = 0; i < Convert.ToInt32(Item.TabCount); i++)
            {
                Single_InputKey(0x09);
            }

            // Only the lowercase shift applies to the password; every other character, '@' and '.'
            // too, is sent as the key that types it.
            chardata = Item.Password.ToCharArray();
            for (int i = 0; i < Item.Password.Length; i++)
            {
                if (chardata[i] >= 'a' && chardata[i] <= 'z')
                {
                    Single_InputKey((Byte)(chardata[i] - 32));
                }
                else
                {
                    Char_InputKey(chardata[i]);
                }
            }
        }
        private void Send_Smart_Keys(DataCenter.MyHotkeysList Item)
        {
            // Cases 1 to 3, 7 and 8 first make sure their helper program runs, and send nothing if
            // it cannot be started or does not appear. Cases 4 to 6 send at once. Values outside 1
            // to 8 do nothing.
            switch (Convert.ToInt32(Item.Type_index))
            {
                // SmartTune
                case 1:
                    if (Check_CommandCenter_Running())
                        DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_CC_CLOCKUP);
                    break;
                case 2:
                    if (Check_CommandCenter_Running())
                        DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_CC_CLOCKDOWN);
                    break;
                case 3:
                    if (Check_CommandCenter_Running())
                        DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_CC_OCGENIE);
                    break;
                // SmartXPerience
                case 4:
                    DataCenter._ServiceClient.Execute (ServiceCommand.WM_SMART_GA_OC);
                    break;
                case 5:
                    DataCenter._ServiceClient.Execute (ServiceCommand.WM_SMART_GA_GAMING);
                    break;
                case 6:
                    DataCenter._ServiceClient.Execute (ServiceCommand.WM_SMART_GA_SILENT);
                    break;
                // Others
                case 7:
                    if (Check_LiveUpdate_Running())
                        DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_LU_SCAN);
                    break;
                case 8:
                    if (Check_Fastboot_Running())
                        DataCenter._ServiceClient.Execute(ServiceCommand.WM_SMART_FB_GO2BIOS);
                    break;
            }
        }
        /// <summary>
        /// Reads the install folder from HKLM, under Wow6432Node on 64-bit Windows. Returns true at
        /// once when a CommandCenter process exists. Otherwise it starts the loader if the path
        /// exists, then polls every 100 ms until such a process appears. It returns false when the
        /// loader is missing or no process appears within HelperStartPolls polls.
        /// </summary>
        private bool Check_CommandCenter_Running()
        {
            string CC_Path = String.Empty;
            if( Environment.Is64BitOperatingSystem )
            {
                CC_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\Wow6432Node\PELRAVEL\CommandCenter", "WorkDir" ) ;
            }
            else
            {
                CC_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\PELRAVEL\CommandCenter", "WorkDir" ) ;
            }
            // When the registry read gives "", the path becomes a bare relative file name, and the
            // existence test resolves it against the working directory.
            CC_Path += @"\CC_LoadingPage.exe";
            Process[] PELRAVEL_Proc = Process.GetProcessesByName("CommandCenter");
            if (PELRAVEL_Proc.Length > 0)
                return true;
            else if (System.IO.Directory.Exists(CC_Path) || File.Exists(CC_Path))
            {
                // The launch itself is not checked. The loop below decides success by whether a
                // process with the expected name appears.
                Process UrlProc = Process.Start(CC_Path);
            }
            else
                return false;
            for (int poll = 0; poll < HelperStartPolls; poll++)
            {
                PELRAVEL_Proc = Process.GetProcessesByName("CommandCenter");
                if (PELRAVEL_Proc.Length > 0)
                {
                    // After the process appears, waits a further 5 s before returning true, so the
                    // command is sent only once the process has run that long.
                    Thread.Sleep(5000);
                    PELRAVEL_Proc = null;
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as Check_CommandCenter_Running with its own registry key, loader
        /// file and process name. Returns true at once if the process is running and false if the
        /// loader is missing. Otherwise it launches the loader, polls up to HelperStartPolls times
        /// and waits 5 s on success.
        /// </summary>
        private bool Check_LiveUpdate_Running()
        {
            string LU_Path = String.Empty;

            if( Environment.Is64BitOperatingSystem )
            {
                LU_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\Wow6432Node\PELRAVEL\Live Update Series", "WorkDir" ) ;
            }
            else
            {
                LU_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\PELRAVEL\Live Update Series", "WorkDir" ) ;
            }
            LU_Path += @"\Live Update.exe";
            Process[] PELRAVEL_Proc = Process.GetProcessesByName("Live Update");
            if (PELRAVEL_Proc.Length > 0)
                return true;
            else if (System.IO.Directory.Exists(LU_Path) || File.Exists(LU_Path))
            {
                Process UrlProc = Process.Start(LU_Path);
            }
            else
                return false;
            for (int poll = 0; poll < HelperStartPolls; poll++)
            {
                PELRAVEL_Proc = Process.GetProcessesByName("Live Update");
                if (PELRAVEL_Proc.Length > 0)
                {
                    Thread.Sleep(5000);
                    PELRAVEL_Proc = null;
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps again with its own registry key, loader file and process name,
        /// with the same one-minute poll limit and 5 s wait after the process appears.
        /// </summary>
        private bool Check_Fastboot_Running()
        {
            string FB_Path = String.Empty;
            if( Environment.Is64BitOperatingSystem )
            {
                FB_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\Wow6432Node\PELRAVEL\FastBoot", "WorkDir" ) ;
            }
            else
            {
                FB_Path = CRegistry.GetKeyValue( Registry.LocalMachine, @"SOFTWARE\PELRAVEL\FastBoot", "WorkDir" ) ;
            }
            FB_Path += @"\StartFastBoot.exe";
            Process[] PELRAVEL_Proc = Process.GetProcessesByName("FastBoot");
            if (PELRAVEL_Proc.Length > 0)
                return true;
            else if (System.IO.Directory.Exists(FB_Path) || File.Exists(FB_Path))
            {
                Process UrlProc = Process.Start(FB_Path);
            }
            else
                return false;
            for (int poll = 0; poll < HelperStartPolls; poll++)
            {
                PELRAVEL_Proc = Process.GetProcessesByName("FastBoot");
                if (PELRAVEL_Proc.Length > 0)
                {
                    Thread.Sleep(5000);
                    PELRAVEL_Proc = null;
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
