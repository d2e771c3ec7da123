// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary): the shortcut reading that
// 007's launcher calls. CreateShortcut on an existing .lnk file reads its target from the file's
// link information (the local base path of the Shell Link format).
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName)
            {
                FullName = fullName;
                TargetPath = File.Exists(fullName) ? ReadTarget(File.ReadAllBytes(fullName)) : string.Empty;
            }

            public string FullName { get; }
            public string TargetPath { get; set; }

            static string ReadTarget(byte[] link)
            {
                const int HasLinkTargetIdList = 1, HasLinkInfo = 2;
                int flags = System.BitConverter.ToInt32(link, 0x14);
                int offset = 0x4C;
                if ((flags & HasLinkTargetIdList) != 0)
                    offset += 2 + System.BitConverter.ToUInt16(link, offset);
                if ((flags & HasLinkInfo) == 0)
                    return string.Empty;
                int start = offset + System.BitConverter.ToInt32(link, offset + 16);
                int end = System.Array.IndexOf(link, (byte)0, start);
                return Encoding.Default.GetString(link, start, end - start);
            }
        }
    }
}
