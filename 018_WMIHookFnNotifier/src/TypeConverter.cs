/*
 * Parses one command-line argument to an int, yielding -1 when the index is missing or the text
 * isn't an integer.
 */
namespace WMIHookFnNotifier
{
    internal class TypeConverter
    {
        public static int ParseArgument(string[] strArgs, int index)
        {
            int num = -1;
            try
            {
                num = int.Parse(strArgs[index]);
            }
            catch
            {
            }
            return num;
        }
    }
}
