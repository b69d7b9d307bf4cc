// Stand-in for the base application (a host program, not rebuilt here) that StockChart windows
// connect to on /ServerPort. It listens on 127.0.0.1 only, serves history from DATAFOLDER/SYM.csv,
// sends the ticks typed at its console, and relays link and window messages between the windows.
// Usage: dotnet run --project stubs/Base -- PORT DATAFOLDER
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Base
{
	// One connected chart window.
	class ChartWindow
	{
		public int Number;
		public int Group;
		public readonly HashSet<string> Subscribed = new HashSet<string>();
		public StreamWriter Writer;

		public void Send(string strLine)
		{
			lock (this)
			{
				try { Writer.WriteLine(strLine); }
				catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			}
		}
	}

	static class Program
	{
		private static readonly CultureInfo _ci = CultureInfo.InvariantCulture;
		private static readonly List<ChartWindow> _windows = new List<ChartWindow>();
		private static string _strDataFolder;
		private static int _nWindows, _nTickets;

		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project stubs/Base -- PORT DATAFOLDER");
				return 2;
			}
			_strDataFolder = args[1];
			var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0], _ci));
			listener.Start();
			Console.WriteLine("Base stand-in on 127.0.0.1:" + args[0] + ". Commands: tick SYM PRICE VOLUME, group N, save NAME, close");
			new Thread(() =>
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();

			string strLine;
			while ((strLine = Console.ReadLine()) != null)
				Command(strLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			// With no console left, go on serving the windows.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		private static ChartWindow[] Windows()
		{
			lock (_windows)
				return _windows.ToArray();
		}

		private static void SendAll(string strLine)
		{
			foreach (ChartWindow w in Windows())
				w.Send(strLine);
		}

		private static void Serve(TcpClient tcp)
		{
			NetworkStream stream = tcp.GetStream();
			var window = new ChartWindow { Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
			lock (_windows)
			{
				window.Number = ++_nWindows;
				_windows.Add(window);
			}
			Console.WriteLine("window " + window.Number + " connected");
			window.Send("IDENTIFY");
			try
			{
				var reader = new StreamReader(stream, Encoding.UTF8);
				string strLine;
				while ((strLine = reader.ReadLine()) != null)
				{
					try { Handle(window, strLine.Split('|')); }
					catch (FormatException) { Console.WriteLine("window " + window.Number + ": malformed " + strLine); }
				}
			}
			catch (IOException) { }
			lock (_windows)
				_windows.Remove(window);
			Console.WriteLine("window " + window.Number + " closed");
		}

		private static void Handle(ChartWindow window, string[] f)
		{
			switch (f[0])
			{
				// HIST|sym|barCount|compression|period|start|end|ticket
				case "HIST" when f.Length == 8:
					window.Send("HIST|" + f[1] + "|T" + Interlocked.Increment(ref _nTickets) + "|"
						+ History(f[1], int.Parse(f[2], _ci), DateTime.ParseExact(f[6], "yyyyMMdd", _ci)));
					break;
				case "SUB" when f.Length == 2:
					lock (window.Subscribed)
						window.Subscribed.Add(f[1]);
					window.Send("INFO|" + f[1] + "|");
					break;
				case "UNSUB" when f.Length == 2:
					lock (window.Subscribed)
						window.Subscribed.Remove(f[1]);
					break;
				case "GROUP" when f.Length == 2:
					window.Group = int.Parse(f[1], _ci);
					break;
				case "LINK" when f.Length == 4:
					Link(window, f[1], int.Parse(f[2], _ci), f[3]);
					break;
				case "CHANNEL" when f.Length == 3:
					foreach (ChartWindow w in Windows().Where(w => w != window))
						w.Send("LINK|ChangeChannel|" + f[2] + "|" + f[1] + "|");
					break;
				case "RESTOREALL":
					SendAll("RESTORE");
					break;
				case "MINIMIZEALL":
					SendAll("MINIMIZE");
					break;
				default:
					Console.WriteLine("window " + window.Number + ": unknown " + string.Join("|", f));
					break;
			}
		}

		private static IEnumerable<int> GroupsInUse()
		{
			return Windows().Select(w => w.Group).Where(g => g > 0).Distinct().OrderBy(g => g);
		}

		private static void Link(ChartWindow window, string strAction, int nGroup, string strSym)
		{
			switch (strAction)
			{
				case "Start":
					// The sender's group, or a new one when it has none.
					lock (_windows)
					{
						if (window.Group <= 0)
							window.Group = GroupsInUse().DefaultIfEmpty(0).Max() + 1;
					}
					SendAll("LINK|Start|" + window.Group + "|" + strSym + "|");
					break;
				case "Stop":
					SendAll("LINK|Stop|" + nGroup + "|" + strSym + "|");
					break;
				case "GetGroup":
					window.Send("LINK|GetGroup|0||" + string.Join(",", GroupsInUse()));
					break;
				default:
					Console.WriteLine("window " + window.Number + ": unknown link action " + strAction);
					break;
			}
		}

		/// <summary>
		/// The last barCount bars dated on or before the end date, oldest first, as
		/// date,open,high,low,close,volume joined by ';'. An unknown symbol has none.
		/// </summary>
		private static string History(string strSym, int nBarCount, DateTime dtEnd)
		{
			string strPath = Path.Combine(_strDataFolder, strSym + ".csv");
			if (!File.Exists(strPath))
				return "";
			IEnumerable<string[]> bars = File.ReadLines(strPath)
				.Select(line => line.Split(','))
				.Where(c => c.Length == 7 && DateTime.ParseExact(c[1], "yyyyMMdd", _ci) <= dtEnd)
				.OrderBy(c => c[1], StringComparer.Ordinal);
			return string.Join(";", bars.TakeLast(nBarCount).Select(c => string.Join(",", c.Skip(1))));
		}

		private static void Command(string[] words)
		{
			if (words.Length == 0)
				return;
			switch (words[0])
			{
				case "tick" when words.Length == 4:
					double dPrice, dVolume;
					if (!double.TryParse(words[2], NumberStyles.Float, _ci, out dPrice) || !double.TryParse(words[3], NumberStyles.Float, _ci, out dVolume))
						goto default;
					string strTick = "TICK|" + words[1] + "|" + DateTime.Now.ToString("o", _ci) + "|" + dPrice.ToString(_ci) + "|" + dVolume.ToString(_ci);
					foreach (ChartWindow w in Windows())
					{
						bool bSubscribed;
						lock (w.Subscribed)
							bSubscribed = w.Subscribed.Contains(words[1]);
						if (bSubscribed)
							w.Send(strTick);
					}
					break;
				case "group" when words.Length == 2:
					int nGroup;
					if (!int.TryParse(words[1], NumberStyles.Integer, _ci, out nGroup))
						goto default;
					SendAll("LINK|Set|" + nGroup + "||");
					break;
				case "save" when words.Length == 2:
					foreach (ChartWindow w in Windows())
						w.Send("SAVE|" + words[1] + "|" + w.Number);
					break;
				case "close" when words.Length == 1:
					SendAll("CLOSE");
					break;
				default:
					Console.WriteLine("commands: tick SYM PRICE VOLUME, group N, save NAME, close");
					break;
			}
		}
	}
}
