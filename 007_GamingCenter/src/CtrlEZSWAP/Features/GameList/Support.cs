using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace GamingCenter.CtrlEZSWAP.Features.GameList
{
    /// <summary>
    /// The games EZ Profile keeps profiles for, keyed by executable path: the supported games of
    /// GamingProfile\SupportGameList.xml that are installed, and the user's own games of
    /// GamingProfile\CustomGameList.xml. Each file holds &lt;Game Name="" Path="" Exe=""/&gt; entries.
    /// </summary>
    public class Support
    {
        public static readonly string SupportListFile = Path.Combine(AppSetting.APPFolder, "GamingProfile", "SupportGameList.xml");
        public static readonly string CustomListFile = Path.Combine(AppSetting.APPFolder, "GamingProfile", "CustomGameList.xml");

        /// <summary>All known games, the user's own included: executable path to name.</summary>
        public static Dictionary<string, string> GameDictionary = new Dictionary<string, string>();
        public static Dictionary<string, string> CustomGameDictionary = new Dictionary<string, string>();

        public static bool AddSeparator { get; set; }

        /// <summary>Whether a supported game (not one of the user's own) is installed.</summary>
        public static bool haveSupportGameExist => GameDictionary.Count > CustomGameDictionary.Count;

        static Support()
        {
            foreach (XElement game in Load(SupportListFile).Elements("Game"))
            {
                string exe = Executable(game);
                if (File.Exists(exe))
                    GameDictionary[exe] = (string)game.Attribute("Name");
            }
            foreach (XElement game in Load(CustomListFile).Elements("Game"))
            {
                CustomGameDictionary[Executable(game)] = (string)game.Attribute("Name");
                GameDictionary[Executable(game)] = (string)game.Attribute("Name");
            }
        }

        public static bool haveGameSupported()
        {
            return GameDictionary.Count > 0;
        }

        public void SaveCustomGameList(string name, string path, string exe)
        {
            XElement list = Load(CustomListFile);
            list.Add(new XElement("Game", new XAttribute("Name", name), new XAttribute("Path", path), new XAttribute("Exe", exe)));
            Save(list);
            CustomGameDictionary[Executable(path, exe)] = name;
            GameDictionary[Executable(path, exe)] = name;
        }

        public void DeleteCustomProfileFromList(string name, string path, string exe)
        {
            XElement list = Load(CustomListFile);
            list.Elements("Game").Where(game => (string)game.Attribute("Name") == name && Executable(game) == Executable(path, exe)).Remove();
            Save(list);
            CustomGameDictionary.Remove(Executable(path, exe));
            GameDictionary.Remove(Executable(path, exe));
        }

        static string Executable(XElement game)
        {
            return Executable((string)game.Attribute("Path"), (string)game.Attribute("Exe"));
        }

        static string Executable(string path, string exe)
        {
            return Path.Combine(path ?? "", exe ?? "");
        }

        static XElement Load(string file)
        {
            return File.Exists(file) ? XElement.Load(file) : new XElement("GameList");
        }

        static void Save(XElement list)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CustomListFile));
            list.Save(CustomListFile);
        }
    }
}
