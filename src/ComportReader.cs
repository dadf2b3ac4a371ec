using System;
using System.IO.Ports;
using System.Threading;
using System.Text;

namespace GeigerMonitor
{
	/// <summary>
	/// Receives each read: result code, status (1 for a framed line) and the line's text.
	/// </summary>
	public delegate void CallBack(int result, int status, string data);

	/// <summary>
	/// Serial port that reads CRLF-terminated lines on a background thread and hands each one to
	/// the shared callback.
	/// </summary>
	public class ComportReader : SerialPort
	{
		/// <summary>
		/// Static, so every instance shares the last callback set; it must be set before Open
		/// starts the reader thread.
		/// </summary>
		static CallBack _rcvCallback = null;

		Thread _threadRead = null;
		volatile bool _shouldStop;

		private string _com_port = "";

		//--------------------------------------
		public ComportReader()
		{
			InitialPort();
		}
		//--------------------------------------
		public ComportReader(string strCom)
		{
			_com_port = strCom;
			InitialPort();
		}

		//------------------------
		private void InitialPort()
		{
			// An empty port name falls back to COM1.
			if (_com_port.Length == 0) PortName = "COM1";
			else PortName = _com_port;

			BaudRate = 9600;
			DataBits = 8;
			StopBits = StopBits.One;
			Parity = Parity.None;
			Handshake = Handshake.None;
			NewLine = "\r\n";
			// With infinite timeouts, ReadLine waits until a line arrives or the port is closed.
			ReadTimeout = InfiniteTimeout;
			WriteTimeout = InfiniteTimeout;

		}

		//------------------------
		public void SetCallBack(CallBack cb)
		{
			_rcvCallback = cb;
		}

		//------------------------
		public new void Open()
		{
			if (IsOpen) return;

			_shouldStop = false;

			try
			{
				base.Open();
			}
			catch (Exception e)
			{
				throw e;
			}

			// Each instance has its own reader thread; one still running from before a Close goes on
			// reading the reopened port.
			if (_threadRead != null && _threadRead.IsAlive)
				return;

			_threadRead = new Thread(ReadComOnThread);
			_threadRead.IsBackground = true;
			_threadRead.Start();
		}

		public new void Close()
		{
			if (IsOpen)
			{
				try
				{
					if (_threadRead != null && _threadRead.IsAlive)
					{
						// The flag is set before the port closes so that the blocked ReadLine
						// throws and the loop ends instead of reading again.
						_shouldStop = true;
					}
					base.Close();
				}
				catch (Exception e)
				{
					e.ToString();
				}
			}

		}

		//------------------------
		public void ReadStart()
		{
			Open();
		}

		//------------------------
		public void ReadStop()
		{
			Close();
		}

		private void ReadComOnThread()
		{
			try
			{
				int status;
				string str, readStatus = "";

				while (!_shouldStop)
				{
					// Result codes: 0 is a framed line, 1 is a timeout, 3 is a line not starting
					// with STX, and -1 covers other errors, including a closed port; an error of the
					// port itself also ends the loop.
					int r = ReadResponse(out str, out readStatus);

					if (r == 0)
					{
						status = 1;
					}
					else
					{
						status = 0;
						str = "";
					}


					// Only a successful read reports status 1 and its text; any other result
					// passes status 0 with an empty string.
					_rcvCallback(r, status, str.ToUpper());

				}
			}
			catch (ThreadAbortException)
			{
			}

			Console.WriteLine("worker thread: terminating gracefully.");
		}

		//------------------------
		private int ReadResponse(out string recdata, out string status)
		{
			recdata = "";
			status = "";

			string retLine = string.Empty;

			try
			{
				retLine = ReadLine();

				// UTF-16LE uses two bytes per character, so data[0] is the low byte of the first
				// character. An empty line throws here and returns -1.
				byte[] data = System.Text.Encoding.Unicode.GetBytes(retLine);

				if (data[0] != 0x02)
				{
					return 3;
				}

				retLine = deleteDelimiter(data);
			}
			catch (TimeoutException)
			{
				return 1;
			}
			catch (SystemException e)
			{
				// Only the empty line's IndexOutOfRangeException leaves the port readable.
				if (!(e is IndexOutOfRangeException)) _shouldStop = true;
				return -1;
			}

			recdata = retLine;
			return 0;
		}

		//------------------
		private string deleteDelimiter(byte[] byteArray)
		{
			byte[] byteData = new byte[byteArray.GetLength(0)];

			int i = 0;
			for (int j = 0; j < byteArray.GetLength(0); j += 2)
			{
				// Only the low byte of each character is tested against 0x02 (STX) and 0x03 (ETX).
				if (byteArray[j] != 0x02 && byteArray[j] != 0x03)
				{
					byteData[i++] = byteArray[j];
					byteData[i++] = byteArray[j + 1];
				}
			}

			return System.Text.Encoding.Unicode.GetString(byteData, 0, i);
		}
		

		//----------------
		private string ByteToHexString(byte uc)
		{
			StringBuilder sb = new StringBuilder();
			// Pads to two digits, so 0x0A gives "0A".
			if (uc < 0x10)
				sb.Append('0');
			sb.Append(Convert.ToString(uc, 16).ToUpper());

			return sb.ToString();
		}

		//----------------
		private string ByteToHexString(byte[] bary)
		{
			StringBuilder sb = new StringBuilder(bary.Length * 2);
			foreach (byte uc in bary)
			{
				sb.Append(ByteToHexString(uc));
			}
			return sb.ToString();
		}

		//----------------
		private string ByteToHexString(byte[] bary, int len)
		{
			StringBuilder sb = new StringBuilder(len * 2);
			for (int i = 0; i < len; ++i)
			{
				sb.Append(ByteToHexString(bary[i]));
			}
			return sb.ToString();
		}

		//----------------
		private byte[] HexStringToByte(string str)
		{
			// An odd trailing character is ignored. For example, "ABC" gives one byte, 0xAB.
			int count = str.Length / 2;
			byte[] bary = new byte[count];
			int n = 0;
			for (int i = 0; i < count; ++i)
			{
				bary[i] = Convert.ToByte(str.Substring(n, 2), 16);
				n += 2;
			}
			return bary;
		}

	}
}
