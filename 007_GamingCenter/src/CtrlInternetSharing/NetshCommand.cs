/*
 * Builds the netsh command lines that configure, start and stop the Windows wireless hosted
 * network and that list interfaces. It also judges a command's captured output by searching it for
 * known result phrases. Each phrase table holds one row per output language, as the row comments
 * label them, and CheckResultStr accepts the output when every phrase of any single row occurs in
 * it, so the check works whatever display language Windows uses. IsPrivateSharingDevice separately
 * decides from an adapter name whether it is the hosted network's virtual adapter. Every member is
 * static, and the only state is these tables, which no code here changes.
 */
namespace GamingCenter.CtrlInternetSharing
{
    // 語系相關，這幾個一定要在vista以上windows才找得到
    class NetshCommand
    {
        /// <summary>
        /// Each row lists the three phrases that the set hostednetwork command prints; in the
        /// English row these are mode set to allow, SSID changed and user key passphrase changed.
        /// All three must appear for a row to match. As this is a rectangular array, every row must
        /// hold exactly three strings or the initializer does not compile, so a new language needs
        /// all three phrases.
        /// </summary>
        static string[,] setupSSIDResultStr = new string[,]
        {
             // english
            { "The hosted network mode has been set to allow",
            "The SSID of the hosted network has been successfully changed",
            "The user key passphrase of the hosted network has been successfully changed",
            },
            // zh-TW
            {
            "主控網路模式已設定成允許",
            "已順利變更主控網路的 SSID",
            "已成功變更主控網路的使用者金鑰複雜密碼",
            },
            // de
            {
            "Der Modus f\u0081r das gehostete Netzwerk ist so festgelegt, dass das gehostete Netzwerk zugelassen wird",
            "Die SSID des gehosteten Netzwerks wurde erfolgreich ge„ndert",
            "Die Benutzerschl\u0081sselpassphrase des gehosteten Netzwerks wurde erfolgreich ge„ndert",
            },
            // es
            {
            "El modo de red hospedada se estableci¢ en permitir",
            "Se cambi¢ correctamente el SSID de la red hospedada",
            "Se cambi¢ correctamente la frase de contrase¤a de clave de usuario de la red hospedada",
            },
            // info = fr
            {
            "Le mode r‚seau h‚berg‚ a ‚t‚ autoris‚",
            "Le SSID du r‚seau h‚berg‚ a bien ‚t‚ modifi‚",
            "La phrase secrŠte de la cl‚ utilisateur du r‚seau h‚berg‚ a bien ‚t‚ modifi‚e",
            },
            // it
            {
            "La modalit… rete ospitata Š stata abilitata",
            "Il SSID della rete ospitata Š stato modificato",
            "La passphrase della chiave utente della rete ospitata Š stata modificata",
            },
            // ja
            {
            "ホストされたネットワーク モードは許可に設定されています",
            "ホストされたネットワークの SSID が正常に変更されました",
            "ホストされたネットワークのユーザー キー パスフレーズが正常に変更されました",
            },
            // ko
            {
            "호스트된 네트워크 모드를 허용하도록 설정했습니다",
            "호스트된 네트워크의 SSID를 변경했습니다",
            "호스트된 네트워크의 사용자 키 암호를 변경했습니다",
            },
            // por-BR
            {
            "O modo de rede hospedada foi definido como permitir",
            "O SSID da rede hospedada foi alterado com ˆxito",
            "A senha chave de usu\u00A0rio da rede hospedada foi alterada com ˆxito",
            },
            // ru
            {
            "ђҐ¦Ё¬ а\u00A0§¬ҐйҐ\u00AD\u00AD®© бҐвЁ а\u00A0§аҐиҐ\u00AD ў б«г¦ЎҐ ЎҐбЇа®ў®¤\u00AD®© бҐвЁ",
            "€¤Ґ\u00ADвЁдЁЄ\u00A0в®а SSID а\u00A0§¬ҐйҐ\u00AD\u00AD®© бҐвЁ гбЇҐи\u00AD® Ё§¬Ґ\u00ADҐ",
            "Џ\u00A0а®«м\u00AD\u00A0п да\u00A0§\u00A0 Ї®«м§®ў\u00A0вҐ«мбЄ®Ј® Є«оз\u00A0 а\u00A0§¬ҐйҐ\u00AD\u00AD®© бҐвЁ Ўл«\u00A0 гбЇҐи\u00AD® Ё§¬Ґ\u00ADҐ",
            },
            // zh-CN
            {
            "承载网络模式已设置为允许",
            "已成功更改承载网络的 SSID",
            "已成功更改托管网络的用户密钥密码",
            },
            // cs
            {
            "Re§im hostovan‚ sˇtŘ byl nastaven na hodnotu  povolit",
            "Identifik\u00A0tor SSID hostovan‚ sˇtŘ byl ŁspŘçnŘ zmŘnŘn",
            "Heslo u§ivatele hostovan‚ sˇtŘ bylo ŁspŘçnŘ zmŘnŘno",
            },
            // da
            {
            "Den v‘rtsbaserede netv‘rkstilstand er angivet til at tillade",
            "SSID'et for det v‘rtsbaserede netv‘rk er ‘ndret",
            "Brugerens n›gleadgangsudtryk for det v‘rtsbaserede netv‘rk er ‘ndret",
            },
            // el
            {
            "Ο τρόπος λειτουργίας \"Φιλοξενούμενο δίκτυο\" έχει οριστεί στην αποδοχή.",
            "’¦ SSID «¦¬ ΅\u009C¤«¨\u00A0΅¦η ›\u00A0΅«η¦¬ αΆΆ\u0098¥\u009C £\u009C \u009C§\u00A0«¬®ε\u0098",
            "Ο κωδικός του κλειδιού χρήστη του \"Φιλοξενούμενου δικτύου\" άλλαξε με επιτυχία."
            },
            // fi
            {
            "Is„nn”idyn verkon tila on m„„ritetty sallituksi",
            "Is„nn”idyn verkon SSID-tunnus on muutettu",
            "Is„nn”idyn verkon k„ytt„j„avaimen tunnuslause on muutettu"
            },
            // hu
            {
            "Az \u00A0lland˘ h\u00A0l˘zati m˘d enged‚lyezettre lett \u00A0llˇtva",
            "Az \u00A0lland˘ h\u00A0l˘zat SSID azonosˇt˘j\u00A0t siker\u0081lt megv\u00A0ltoztatni",
            "Siker\u0081lt m˘dosˇtani az \u00A0lland˘ h\u00A0l˘zat felhaszn\u00A0l˘i kulcsŁ hozz\u00A0f‚r‚si k˘dj\u00A0t"
            },
            // nb
            {
            "Modus for vertsbasert nettverk er satt til tillat",
            "Det vertsbaserte nettverkets SSID er endret",
            "Passfrasen for brukern›kkelen for det vertsbaserte nettverket er endret"
            },
            // nl
            {
            "De modus Gehost netwerk is toegestaan",
            "De SSID van het gehoste netwerk is gewijzigd",
            "De wachtwoordzin van de gebruikerssleutel voor het gehoste netwerk is gewijzigd"
            },
            // pl
            {
            "Tryb Sie† obs\u0088ugiwana zosta\u0088 dozwolony",
            "Identyfikator SSID sieci obs\u0088ugiwanej zosta\u0088 pomy\u0098lnie zmieniony",
            "Has\u0088o klucza uľytkownika sieci urzĄdzeä zosta\u0088o pomy\u0098lnie zmienione"
            },
            // pt-PT
            {
            "O modo de rede alojada foi definido como permitir",
            "O SSID da rede alojada foi alterado com ˆxito",
            "A chave de acesso da chave de utilizador da rede alojada foi alterada com ˆxito"
            },
            // sv
            {
            "L„get f”r det v„rdbaserade n„tverket „r inst„llt p† Till†t",
            "Det v„rdbaserade n„tverkets SSID har „ndrats",
            "Nyckell”senfrasen f”r anv„ndare f”r det v„rdbaserade n„tverket har „ndrats"
            },
            // tr
            {
            "Bar\u008Dnd\u008Dr\u008Dlan a§ modu izin verecek Ÿekilde ayarland",
            "Bar\u008Dnd\u008Dr\u008Dlan a§\u008Dn SSID'si baŸar\u008Dyla de§iŸtirildi",
            "Bar\u008Dnd\u008Dr\u008Dlan a§\u008Dn kullan\u008Dc\u008D anahtar parolas\u008D baŸar\u008Dyla de§iŸtirildi"
            },
        };
        /// <summary>
        /// One column per row: the phrase printed after the hosted network starts. Rows are never
        /// looked up by position and each table is scanned in full, so rows need not line up with
        /// the other tables and a repeated language only adds one more comparison.
        /// </summary>
        static string[,] startHostedNetworkResultStr = new string[,]
        {
             // english
            { "The hosted network started",
            },
            // zh-TW
            {
            "已啟動主控網路",
            },
            // de
            {
            "Das gehostete Netzwerk wurde gestartet",
            },
            // es
            {
            "Se inici¢ la red hospedada",
            },
            // info = fr
            {
            "Le r‚seau h‚berg‚ a d‚marr‚",
            },
            // it
            {
            "Rete ospitata avviata",
            },
            // ja
            {
            "ホストされたネットワークが開始しました",
            },
            // ko
            {
            "호스트된 네트워크를 시작했습니다",
            },
            // por-BR
            {
            "A rede hospedada foi iniciada",
            },
            // ru
            {
            "ђ\u00A0§¬ҐйҐ\u00AD\u00AD\u00A0п бҐвм §\u00A0ЇгйҐ\u00AD",
            },
            // zh-CN
            {
            "已启动承载网络"
            },
            // cs
            {
            "Hostovan\u00A0 sˇś byla spuçtŘna"
            },
            // da
            {
            "Det v‘rtsbaserede netv‘rk er startet"
            },
            // de
            {
            "Das gehostete Netzwerk wurde gestartet"
            },
            // el
            {
            "\u008D\u009C΅ε¤\u009E©\u009C «¦ ΅\u009C¤«¨\u00A0΅ζ ›ε΅«¬¦"
            },
            // fi
            {
            "Is„nn”ity verkko k„ynnistettiin"
            },
            // hu
            {
            "Az \u00A0lland˘ h\u00A0l˘zat elindult"
            },
            // nb
            {
            "Det vertsbaserte nettverket startet"
            },
            // nl
            {
            "Het gehoste netwerk is gestart"
            },
            // pl
            {
            "Sie† obs\u0088ugiwana zosta\u0088a uruchomiona"
            },
            // pt-PT
            {
            "A rede alojada iniciou."
            },
            // sv
            {
            "Det v„rdhanterade n„tverket har startats"
            },
            // tr
            {
            "Bar\u008Dnd\u008Dr\u008Dlan a§ baŸlat\u008Dld"
            }
        };
        /// <summary>
        /// Same one-phrase layout as the start table, holding the message printed once the hosted
        /// network stops; row order here does not matter either.
        /// </summary>
        static string[,] stopHostedNetworkResultStr = new string[,]
        {
             // english
            { "The hosted network stopped",
            },
            // zh-TW
            {
            "已停止主控網路",
            },
            // de
            {
            "Das gehostete Netzwerk wurde beendet",
            },
            // es
            {
            "Se detuvo la red hospedada",
            },
            // info = fr
            {
            "Le r‚seau h‚berg‚ s'est arrˆt‚",
            },
            // it
            {
            "Rete ospitata arrestata",
            },
            // ja
            {
            "ホストされたネットワークが停止しました",
            },
            // ko
            {
            "호스트된 네트워크를 중지했습니다",
            },
            // por-BR
            {
            "A rede hospedada parou",
            },
            // ru
            {
            "ђ\u00A0§¬ҐйҐ\u00AD\u00AD\u00A0п бҐвм ®бв\u00A0\u00AD®ў«Ґ"
            },
            // zh-CN
            {
            "已停止承载网络",
            },
            // cs
            {
            "Hostovan\u00A0 sˇś byla zastavena",
            },
            // da
            {
            "Det v‘rtsbaserede netv‘rk er standset",
            },
            // de
            {
            "Das gehostete Netzwerk wurde beendet",
            },
            // el
            {
            "‘«\u0098£α«\u009E©\u009C «¦ ΅\u009C¤«¨\u00A0΅ζ ›ε΅«¬¦",
            },
            // fi
            {
            "Is„nn”ity verkko pys„ytettiin",
            },
            // hu
            {
            "Az \u00A0lland˘ h\u00A0l˘zat le\u00A0llt",
            },
            // nl
            {
            "Het gehoste netwerk is gestopt"
            },
            // nb
            {
            "Det vertsbaserte nettverket stoppet",
            },
            // pl
            {
            "Sie† obs\u0088ugiwana zosta\u0088a zatrzymana",
            },
            // pt-PT
            {
            "A rede alojada parou",
            },
            // sv
            {
            "Det v„rdhanterade n„tverket har stoppats",
            },
            // tr
            {
            "Bar\u008Dnd\u008Dr\u008Dlan a§ durduruldu",
            }, 
        };

        /// <summary>
        /// {0} and {1} receive the SSID and key already quoted by GetSetupCmd.
        /// </summary>
        static string setupCmdStr = "netsh wlan set hostednetwork mode=allow ssid={0} key={1}";
        static string startCmdStr = "netsh wlan start hostednetwork";
        static string stopCmdStr = "netsh wlan stop hostednetwork";
        /// <summary>
        /// Lists network interfaces with their state; callers run these command strings themselves,
        /// since nothing in this class executes a command.
        /// </summary>
        static string showInterfaceStr = "netsh interface show interface";


        public static string GetShowInterfaceCmd()
        {
            return showInterfaceStr;
        }

        public static string GetSetupCmd(string ssid, string key)
        {
            // For example GetSetupCmd("Home Net", "abc12345") gives netsh wlan set hostednetwork
            // mode=allow ssid="Home Net" key="abc12345"; the quoting keeps a name with spaces as
            // one argument.
            return string.Format(setupCmdStr, QuoteArg(ssid), QuoteArg(key));
        }

        /// <summary>
        /// Wraps a value in double quotes after deleting any double quotes inside it, so a value
        /// cannot end its quoted argument early; for example My"Net becomes "MyNet", and the SSID
        /// netsh sets then differs from the one passed in. Null becomes an empty quoted pair.
        /// </summary>
        private static string QuoteArg(string value)
        {
            if (value == null)
                return "\"\"";
            return "\"" + value.Replace("\"", string.Empty) + "\"";
        }

        public static string GetStartCMD()
        {
            return startCmdStr;
        }

        public static string GetStopCMD()
        {
            return stopCmdStr;
        }

        /// <summary>
        /// Expects text holding the output of both the setup and the start commands. It is true
        /// only when one full row of the setup table and one row of the start table are present,
        /// and the two rows may come from different languages. rsStr must not be null, since
        /// Contains is called on it.
        /// </summary>
        public static bool CheckHotspotEnable(string rsStr)
        {
            return CheckResultStr(rsStr, setupSSIDResultStr) &&
                   CheckResultStr(rsStr, startHostedNetworkResultStr);
        }
        /// <summary>
        /// True when any language's stop message occurs in rsStr.
        /// </summary>
        public static bool CheckHotspotDisable(string rsStr)
        {
            return CheckResultStr(rsStr, stopHostedNetworkResultStr);
        }

        /// <summary>
        /// Scans rows in order. Within a row, the first phrase not found in rsStr abandons that row
        /// and moves to the next. Reaching the last column with every phrase found returns true at
        /// once. Contains is an ordinal, case-sensitive substring search. No matching row, or a
        /// table with no rows, gives false.
        /// </summary>
        private static bool CheckResultStr(string rsStr, string[,] resultList)
        {
            for (int i = 0; i < resultList.GetLength(0); i++)
            {
                for (int j = 0; j < resultList.GetLength(1); j++)
                {
                    if (!rsStr.Contains(resultList[i, j]))
                        break;
                    else
                    {
                        // GetLength(1) - 1 is the last column index: 2 for the setup table, so
                        // columns 0 and 1 must already have been found. It is 0 for the one-column
                        // tables, where a single found phrase returns true straight away.
                        if (j == (resultList.GetLength(1) - 1))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the adapter name contains one of the listed localized names of the
        /// hosted network virtual adapter, or contains "microsoft" in any letter case. That final
        /// test on its own accepts every name with that word, so any Microsoft-named adapter
        /// counts; among the listed names, only the Cyrillic one relies on its own entry. devName
        /// must not be null.
        /// </summary>
        public static bool IsPrivateSharingDevice(string devName)
        {
            // The first two checks lower-case the name so the English spellings match regardless
            // of case; the localized checks compare case-sensitively.
            if(
               devName.ToLowerInvariant().Contains("microsoft virtual wifi miniport adapter") ||
               devName.ToLowerInvariant().Contains("microsoft hosted network virtual adapter") ||
               devName.Contains("Microsoft 主控網路虛擬介面卡") ||
               devName.Contains("Microsoft 托管网络虚拟适配器") ||
               devName.Contains("Virtuální adaptér Microsoft hostované sítě") ||
               devName.Contains("Virtuelt kort til Microsoft-værtsbaseret netværk") ||
               devName.Contains("Von Microsoft gehosteter, virtueller Netzwerkadapter") ||
               devName.Contains("Εικονικός προσαρμογέας φιλοξενούμενου δικτύου της Microsoft") ||
               devName.Contains("Adaptador virtual de red hospedada de Microsoft") ||
               devName.Contains("Microsoftin isännöidyn verkon virtuaalisovitin") ||
               devName.Contains("Carte virtuelle de réseau hébergé Microsoft") ||
               devName.Contains("Microsoft állandó hálózati virtuális adapter") ||
               devName.Contains("Scheda virtuale rete ospitata Microsoft") ||
               devName.Contains("Microsoft에서 호스트하는 네트워크 가상 어댑터") ||
               devName.Contains("Virtuelt nettverkskort med Microsoft som vert") ||
               devName.Contains("Karta Microsoft Hosted Network Virtual Adapter") ||
               devName.Contains("Adaptador Virtual de Rede Hospedada da Microsoft") ||
               devName.Contains("Adaptador Virtual de Rede Alojada da Microsoft") ||
               devName.Contains("Виртуальный адаптер размещенной сети (Майкрософт)") ||
               devName.Contains("Microsoft Barındırılan Ağ Sanal Bağdaştırıcısı") ||
               devName.ToLowerInvariant().Contains("microsoft")
                )
            {
                return true;
            }
            return false;
        }
    }
}
