/*
 * The constructor connects a TCP client to the base application and, on success, starts a
 * background reader thread; on failure the feed stays inactive with no reader. Outgoing requests
 * go through Send, which joins the fields with '|' in the invariant culture and writes under a
 * lock so two lines never interleave. The reader appends bytes to a buffer, and Decode cuts out
 * complete lines. Parse turns each line into a call on IDataFeedClient, which Deliver hands to the
 * client. A read or write error, or Shutdown, sets _bActive false, and nothing sets it true again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvdaZa;
using ModulusFE.OMS.Interface;
using StockChart;

namespace StiGuiNetLib
{
	/// <summary>
	/// The chart's client of the base application on the loopback address. Messages are lines of
	/// fields split by '|'; each one that arrives is handed to the client on the synchronization
	/// context the feed was created on, or on the reader thread when there is none.
	/// </summary>
	public class StiDataFeed
	{
		/// <summary>
		/// True while connected; requests made while it is false are dropped.
		/// </summary>
		public bool _bActive;

		private readonly IDataFeedClient _client;
		private readonly SynchronizationContext _context;
		private readonly TcpClient _tcp = new TcpClient();
		private readonly object _sendLock = new object();
		/// <summary>
		/// The symbols this feed has asked to stream, kept only on this side, so IsSubscribed and
		/// UnsubscribeAll do not ask the base.
		/// </summary>
		private readonly HashSet<string> _subscribed = new HashSet<string>();

		public StiDataFeed(int nPort, IDataFeedClient client)
		{
			Port = nPort;
			_client = client;
			_context = SynchronizationContext.Current;
			try
			{
				_tcp.Connect(IPAddress.Loopback, nPort);
				_bActive = true;
			}
			catch (SocketException e)
			{
				Console.WriteLine("No base application on port " + nPort + ": " + e.Message);
				return;
			}
			// A background thread does not keep the process alive; the reader ends by itself when
			// the connection closes.
			Thread reader = new Thread(ReadMessages) { IsBackground = true, Name = "StiDataFeed" };
			reader.Start();
			ThreadID = reader.ManagedThreadId;
		}

		public int Port { get; private set; }

		/// <summary>
		/// The managed id of the thread that reads the base's messages.
		/// </summary>
		public int ThreadID { get; private set; }

		public void RequestHistory(HistoryRequest request)
		{
			// Fields go out as HIST|symbol|bar count|compression|period|start|end|ticket, with the
			// enum as its name and the dates as yyyyMMdd; a null ticket sends an empty last field.
			Send("HIST", request.Symbol, request.BarCount, request.TickCompression, request.Period,
				request.StartDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
				request.EndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
				request.Ticket == null ? "" : request.Ticket.Text);
		}

		public void Subscribe(string strSym)
		{
			// HashSet.Add ignores a duplicate, but SUB is still sent each time.
			_subscribed.Add(strSym);
			Send("SUB", strSym);
		}

		public void Unsubscribe(string strSym)
		{
			_subscribed.Remove(strSym);
			Send("UNSUB", strSym);
		}

		public void UnsubscribeAll()
		{
			// UNSUB goes out for each symbol before the set is cleared; while the feed is inactive
			// Send drops these lines, but the set is still emptied.
			foreach (string strSym in _subscribed)
				Send("UNSUB", strSym);
			_subscribed.Clear();
		}

		public bool IsSubscribed(string strSym)
		{
			return _subscribed.Contains(strSym);
		}

		public void SendLinkGroupToBase(int nGroup)
		{
			Send("GROUP", nGroup);
		}

		public void SendLinkInfoToBase(LinkInfo li)
		{
			Send("LINK", li.m_action, li.m_nGroup, li.m_strSym ?? "");
		}

		public void SendLinkSymbolChange(string strSym, int nGroup)
		{
			Send("CHANNEL", strSym, nGroup);
		}

		public void SendRestoreAll()
		{
			Send("RESTOREALL");
		}

		public void SendMinimizeAll()
		{
			Send("MINIMIZEALL");
		}

		public void Shutdown()
		{
			_bActive = false;
			// Closing the client ends a Read blocked on the reader thread with one of the caught
			// exceptions or an end of stream, which ends its loop.
			_tcp.Close();
		}

		private void Send(params object[] fields)
		{
			if (!_bActive)
				return;
			string strLine = string.Join("|", fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture))) + "\n";
			byte[] bytes = Encoding.UTF8.GetBytes(strLine);
			try
			{
				lock (_sendLock)
					_tcp.GetStream().Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				// A write failing with one of these exceptions marks the feed inactive, so later
				// sends are dropped silently.
				_bActive = false;
			}
		}

		private void ReadMessages()
		{
			byte[] buffer = new byte[4096];
			int nCount = 0;
			try
			{
				NetworkStream stream = _tcp.GetStream();
				int nRead;
				while ((nRead = stream.Read(buffer, nCount, buffer.Length - nCount)) > 0)
				{
					nCount += nRead;
					int nStart = 0;
					Action<IDataFeedClient> message;
					decodeStatus status;
					// Loops until no complete line remains; good and bad lines both move nStart
					// past themselves.
					while ((status = Decode(buffer, ref nStart, nCount, out message)) != decodeStatus.decodeIncomplete)
					{
						if (status == decodeStatus.decodeOk)
							Deliver(message);
						else
							Console.WriteLine("StiDataFeed: malformed message skipped");
					}
					// What is left is the start of a message still on its way.
					Buffer.BlockCopy(buffer, nStart, buffer, 0, nCount - nStart);
					nCount -= nStart;
					// The buffer doubles only when a single unfinished line fills it, e.g. a
					// 4096-byte partial line makes it 8192.
					if (nCount == buffer.Length)
						Array.Resize(ref buffer, buffer.Length * 2);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
			{
			}
			// Reached on end of stream or a caught error; the feed then drops further requests.
			_bActive = false;
		}

		private void Deliver(Action<IDataFeedClient> message)
		{
			if (_context != null)
				_context.Post(state => message(_client), null);
			else
				message(_client);
		}

		/// <summary>
		/// Takes the message that starts at nStart, if its line has arrived whole, and moves nStart
		/// past it; a line that is no message is skipped as decodeError.
		/// </summary>
		private static decodeStatus Decode(byte[] buffer, ref int nStart, int nEnd, out Action<IDataFeedClient> message)
		{
			message = null;
			// Searches only the bytes from nStart up to nEnd, since nothing after nEnd is data
			// yet.
			int nNewLine = Array.IndexOf(buffer, (byte)'\n', nStart, nEnd - nStart);
			if (nNewLine < 0)
				return decodeStatus.decodeIncomplete;
			string strLine = Encoding.UTF8.GetString(buffer, nStart, nNewLine - nStart).TrimEnd('\r');
			nStart = nNewLine + 1;
			try
			{
				// Number, date and enum parse errors come out as decodeError; the line is consumed
				// either way.
				message = Parse(strLine.Split('|'));
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
			}
			return message == null ? decodeStatus.decodeError : decodeStatus.decodeOk;
		}

		private static Action<IDataFeedClient> Parse(string[] f)
		{
			// Each case also checks the field count; a known tag with the wrong count falls to
			// default and gives null.
			switch (f[0])
			{
				case "IDENTIFY" when f.Length == 1:
					return c => c.OnIdentifyMsg();
				case "RESTORE" when f.Length == 1:
					return c => c.OnRestoreWindow();
				case "MINIMIZE" when f.Length == 1:
					return c => c.OnMinimizeWindow();
				case "CLOSE" when f.Length == 1:
					return c => c.OnClose();
				case "SAVE" when f.Length == 3:
					// Values are parsed here on the reader thread, so a bad number fails in Decode
					// and the returned closure only calls the client.
					int nInstance = int.Parse(f[2], CultureInfo.InvariantCulture);
					return c => c.OnSaveWorkspace(f[1], nInstance);
				case "INFO" when f.Length == 3:
					StockInfo info = new StockInfo { m_strSym = f[1], m_strCompanyName = f[2] };
					return c => c.OnStockInfo(info);
				case "TICK" when f.Length == 5:
					TickData tick = new TickData
					{
						Symbol = f[1],
						TradeDate = DateTime.Parse(f[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
						Price = double.Parse(f[3], CultureInfo.InvariantCulture),
						Volume = double.Parse(f[4], CultureInfo.InvariantCulture)
					};
					return c => c.OnTickData(tick);
				case "HIST" when f.Length == 4:
					// Empty entries are dropped, so an empty fourth field gives an empty bar list.
					List<BarData> bars = f[3].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(ParseBar).ToList();
					HistoryTicket ticket = new HistoryTicket(f[2]);
					return c => c.OnHistoryData(f[1], bars, ticket);
				case "LINK" when f.Length == 5:
					LinkInfo li = new LinkInfo
					{
						m_action = Enum.Parse<LinkInfo.LinkActionEnum>(f[1]),
						m_nGroup = int.Parse(f[2], CultureInfo.InvariantCulture),
						m_strSym = f[3],
						m_listLinkGroup = f[4].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(g => int.Parse(g, CultureInfo.InvariantCulture)).ToList()
					};
					return c => c.OnLinkInfo(li);
				default:
					return null;
			}
		}

		// date,open,high,low,close,volume
		private static BarData ParseBar(string strBar)
		{
			string[] col = strBar.Split(',');
			if (col.Length != 6)
				throw new FormatException("A bar has six fields: " + strBar);
			return new BarData
			{
				TradeDate = DateTime.ParseExact(col[0], "yyyyMMdd", CultureInfo.InvariantCulture),
				OpenPrice = double.Parse(col[1], CultureInfo.InvariantCulture),
				HighPrice = double.Parse(col[2], CultureInfo.InvariantCulture),
				LowPrice = double.Parse(col[3], CultureInfo.InvariantCulture),
				ClosePrice = double.Parse(col[4], CultureInfo.InvariantCulture),
				Volume = double.Parse(col[5], CultureInfo.InvariantCulture)
			};
		}
	}
}
