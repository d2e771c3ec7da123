using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PortIOLibrary
{
	/// <summary>
	/// All members share the static base address, so SetBaseAddress must run before any transfer,
	/// and concurrent transfers would interleave port writes.
	/// </summary>
	public class SMbusUtility
	{
		// SMBアドレス
		private static int SMBbaseAddress;

		/// <summary>
		/// SMBアドレスの初期化
		/// </summary>
		/// <param name="address"></param>
		public static void SetBaseAddress(int address)
		{
			SMBbaseAddress = address;
		}

		/// <summary>
		/// １バイト書き
		/// 仕様：http://en.wikipedia.org/wiki/System_Management_Bus
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <param name="dataOffset">書き込むときのaddress値</param>
		/// <param name="data">書き込む値</param>
		/// <returns></returns>
		public static bool WriteByte(uint deviceAddress, uint dataOffset, uint data)
		{
			// Every transfer first writes 0xfe to the status port at base+0 to clear it. The
			// following bit polls would otherwise see stale flags from the previous transfer.
			IOUtility.Write(SMBbaseAddress, 0xfe); // SMBアドレスをクリア
			IOUtility.Write(SMBbaseAddress + 5, data);
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);
			IOUtility.Write(SMBbaseAddress + 3, dataOffset);
			// The command write at base+2 starts the transfer, so the data, address and offset
			// ports must already be filled.
			IOUtility.Write(SMBbaseAddress + 2, 0x48);
			// A set bit 2 in the status port is treated as failure. When the bit is not seen
			// within the polling window, the write counts as success.
			if (checkSMBHostStatus(2))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// １バイト読み込み
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <param name="dataOffset">読み込むときのaddress値</param>
		/// <returns>読み込み結果 -1で失敗</returns>
		public static int ReadByte(uint deviceAddress, uint dataOffset)
		{
			int readData = 0x00;

			IOUtility.Write(SMBbaseAddress, 0xfe); // SMBアドレスをクリア
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);
			IOUtility.Write(SMBbaseAddress + 3, dataOffset);
			IOUtility.Write(SMBbaseAddress + 2, 0x48);
			if (checkSMBHostStatus(2))
			{
				return -1;
			}
			// If bit 1 never appears, the read is skipped and -1 is returned to mark an error.
			if (checkSMBHostStatus(1))
			{
				IOUtility.Read(SMBbaseAddress + 5, out readData);
			}
			else
			{
				return -1;
			}
			return readData;
		}

		/// <summary>
		/// ワード書き込み
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <param name="dataOffset">書き込むときのaddress値</param>
		/// <param name="data0">書き込む値（下位）</param>
		/// <param name="data1">書き込む値（上位）</param>
		/// <returns></returns>
		public static bool WriteWord(uint deviceAddress, uint dataOffset, uint data0, uint data1)
		{
			IOUtility.Write(SMBbaseAddress, 0xfe); // SMBアドレスをクリア
			// base+5 takes the low byte and base+6 the high byte. The 0x4c command differs from
			// the byte command 0x48.
			IOUtility.Write(SMBbaseAddress + 6, data1);
			IOUtility.Write(SMBbaseAddress + 5, data0);
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);
			IOUtility.Write(SMBbaseAddress + 3, dataOffset);
			IOUtility.Write(SMBbaseAddress + 2, 0x4c);
			if (checkSMBHostStatus(2))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// ワード読み込み
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <param name="dataOffset">読み込むときのaddress値</param>
		public static void ReadWord(uint deviceAddress, uint dataOffset, out int data0, out int data1)
		{
			data0 = 0x00;
			data1 = 0x00;

			IOUtility.Write(SMBbaseAddress, 0xfe); // SMBアドレスをクリア
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);
			IOUtility.Write(SMBbaseAddress + 3, dataOffset);
			IOUtility.Write(SMBbaseAddress + 2, 0x4c);
			if (checkSMBHostStatus(2))
			{
				data0 = -1;
				data1 = -1;
				return;
			}
			// If bit 1 never appears, both outputs are set to -1 to mark an error.
			if (checkSMBHostStatus(1))
			{
				IOUtility.Read(SMBbaseAddress + 5, out data0);
				IOUtility.Read(SMBbaseAddress + 6, out data1);
			}
			else
			{
				data0 = -1;
				data1 = -1;
			}
		}

		/// <summary>
		/// 指定する値がセットされているかチェックする
		/// </summary>
		/// <param name="value"></param>
		/// <param name="pos"></param>
		/// <returns></returns>
		private static bool checkBit(int value, int pos)
		{
			int mask;
			// Example: value 0x06, pos 2 gives mask 0x04, so the result is true.
			mask = value & (1 << pos);
			if (mask != 0)
				return true;
			return false;
		}
		/// <summary>
		/// SMBホストステータスポートをチェックを行う
		/// </summary>
		/// <param name="bitPos"></param>
		/// <returns></returns>
		private static bool checkSMBHostStatus(int bitPos)
		{
			int checkData = 0x00;

			//リトライカウンタ 3回くらい見れば十分
			for (int retryCount = 0; retryCount < 3; retryCount++)
			{
				IOUtility.Read(SMBbaseAddress, out checkData);
				if (checkBit(checkData, bitPos))
				{
					return true;
				}
				System.Threading.Thread.Sleep(1);
			}

			return false;
		}

		/// <summary>
		/// ブロック書き込み
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <param name="blockData">書き込む値　List形式</param>
		/// <returns></returns>
		public static bool WriteBlock(uint deviceAddress, uint dataOffset, List<uint> blockData)
		{
			//初期化
			IOUtility.Write(SMBbaseAddress, 0xfe);					// SMBアドレスをクリア
			IOUtility.Write(SMBbaseAddress + 13, 0);				// Block Write Read Cnt Port.（All Clear）
			// blockData must hold at least one item, or the index throws. The first byte is
			// preloaded before start, so the loop below begins at index 1.
			IOUtility.Write(SMBbaseAddress + 7, blockData[0]);		// Write Byte 転送データとして一つ目を入れておく
			IOUtility.Write(SMBbaseAddress + 5, (uint)blockData.Count);	// Block Write And Read Cnt With SRAM　書き込む内容のカウント値
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);		// SMBデバイスアドレスをここに入れて
			IOUtility.Write(SMBbaseAddress + 3, dataOffset);		// offsetをセット
			IOUtility.Write(SMBbaseAddress + 2, 0x54);				// コマンドセット、ブロック書き込みコマンドに設定して、 Start をかける(1セットおわり)
			if (checkSMBHostStatus(2))
			{
				return false;
			}
			// 転送データ開始 1バイト目は初期化時に設定するので2バイト目から入れていく
			for (int i = 1; i < blockData.Count; i++)
			{
				// Bit 7 of the status port must be set before the next byte is written. Writing
				// 0x80 back to the status port clears it so the controller takes the byte.
				if (!checkSMBHostStatus(7)) // maskがないならいれていく
				{
					return false;
				}
				IOUtility.Write(SMBbaseAddress + 7, blockData[i]); // 転送データ
				IOUtility.Write(SMBbaseAddress, 0x80);
			}

			// 転送完了　最後のデータ送信フェーズで終わりの合図を出す
			if (checkSMBHostStatus(7)) // maskがでていたら最後のコマンドを送信
				IOUtility.Write(SMBbaseAddress, 0x80);

			return true;
		}

		/// <summary>
		/// ブロック読み込み
		/// </summary>
		/// <param name="deviceAddress">SMBのIDを引数に</param>
		/// <returns>送られてきたデータ</returns>
		public static List<int> ReadBlock(uint deviceAddress, uint dataOffset)
		{
			List<int> list = new List<int>();
			int data = 0x00;
			int reset = 0x00;

			IOUtility.Write(SMBbaseAddress, 0xfe); // SMBアドレスをクリア
			// Writing 2 to base+13 selects read mode; WriteBlock writes 0 there.
			IOUtility.Write(SMBbaseAddress + 13, 2); // Block Write Read Cnt Port. Read時は2固定でつかう
			IOUtility.Write(SMBbaseAddress + 4, deviceAddress);
			IOUtility.Write(SMBbaseAddress + 3, dataOffset); // Read時にはAddress値として使われる

			IOUtility.Read(SMBbaseAddress + 2, out reset);

			IOUtility.Write(SMBbaseAddress + 2, 0x54);
			if (checkSMBHostStatus(2))
			{
				return null;
			}
			// The byte count is read before the bit 1 check, so it is the value present right
			// after start. Null is returned on error or when bit 1 never appears; an empty list is
			// returned when the count is 0.
			IOUtility.Read(SMBbaseAddress + 5, out data); // Block Write And Read Cnt With SRAM　読み込んだ値がセットされる

			if (checkSMBHostStatus(1))
			{
				for (int i = 0; i < data; i++)
				{
					IOUtility.Read(SMBbaseAddress + 7, out reset);
					list.Add(reset);
				}
				return list;
			}

			return null;
		}

		/// <summary>
		/// ログ出力用　PortIOLibraryフォルダ内のLogMessage.txtに追記する
		/// </summary>
		/// <param name="message"></param>
		private static void Log(string message)
		{
			if (!Directory.Exists(@"PortIOLibrary"))
				Directory.CreateDirectory(@"PortIOLibrary");

			// ファイル名の作成
			string fileName = "LogMessage.txt";
			// テキストに出力する文字の作成
			string logText = String.Format("{0:yyyy/MM/dd HH:mm:ss} {1}", DateTime.Now, message) + Environment.NewLine;
			// 出力
			File.AppendAllText(@"PortIOLibrary\" + fileName, logText);
		}
	}
}
