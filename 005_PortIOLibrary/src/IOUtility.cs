/*
 * Wraps three native port functions from inpout32.dll and turns each into a bool result. Any
 * exception from the native call, such as a DLL that fails to load, is caught and reported as
 * false. Reads and writes go straight to the given port address, with no shared state.
 */
using System.Runtime.InteropServices;

namespace PortIOLibrary
{
	public class IOUtility
	{
		[DllImport("inpout32.dll")]
		private static extern uint IsInpOutDriverOpen();

		[DllImport("inpout32.dll")]
		private static extern void Out32(int PortAddress, uint Data);

		[DllImport("inpout32.dll")]
		private static extern int Inp32(int PortAddress);

		/// <summary>
		/// inpoutドライバが使えるかどうかを返します。
		/// </summary>
		/// <returns></returns>
		public static bool IsInpoutDriverAvailable()
		{
			try
			{
				// A zero return means the driver is not open.
				if (IsInpOutDriverOpen() == 0)
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// inpoutドライバを使って値を書き込む
		/// </summary>
		/// <param name="portAddr">基準ポートアドレス</param>
		/// <param name="writeVal">書き込む値</param>
		/// <returns></returns>
		public static bool Write(int portAddr, uint writeVal)
		{
			try
			{
				Out32(portAddr, writeVal);
			}
			catch
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// inpoutドライバを使って値を読み込む
		/// </summary>
		/// <param name="portAddr">基準ポートアドレス</param>
		/// <param name="readVal">取得した値</param>
		/// <returns></returns>
		public static bool Read(int portAddr, out int readVal)
		{
			// Set before the call so the out value stays 0 when Inp32 throws.
			readVal = 0;
			try
			{
				readVal = Inp32(portAddr);
			}
			catch
			{
				return false;
			}

			return true;
		}
	}
}
