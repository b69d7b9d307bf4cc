using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ModulusFE.OMS.Interface;
using StockChart;

namespace StockChart.Tests
{
	/// <summary>
	/// Plays the base application on 127.0.0.1 and a free port, for one data feed at a time.
	/// </summary>
	sealed class FakeBase : IDisposable
	{
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private TcpClient _conn;
		private StreamReader _reader;

		public FakeBase()
		{
			_listener.Start();
		}

		public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

		public void Accept()
		{
			_conn = _listener.AcceptTcpClient();
			_conn.ReceiveTimeout = 5000;
			_reader = new StreamReader(_conn.GetStream(), Encoding.UTF8);
		}

		public void Write(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			_conn.GetStream().Write(bytes, 0, bytes.Length);
			_conn.GetStream().Flush();
		}

		public string ReadLine()
		{
			return _reader.ReadLine();
		}

		public void CloseConnection()
		{
			_conn.Close();
		}

		public void Dispose()
		{
			if (_conn != null) _conn.Close();
			_listener.Stop();
		}
	}

	/// <summary>
	/// Records each callback as its name and arguments, with the thread it ran on.
	/// </summary>
	sealed class RecordingClient : IDataFeedClient
	{
		public readonly BlockingCollection<Call> Calls = new BlockingCollection<Call>();

		public sealed class Call
		{
			public string Name;
			public object[] Args;
			public int ThreadId;
		}

		public Call Next()
		{
			Call call;
			if (!Calls.TryTake(out call, 5000))
				throw new TimeoutException("no callback arrived");
			return call;
		}

		private void Add(string name, params object[] args)
		{
			Calls.Add(new Call { Name = name, Args = args, ThreadId = Thread.CurrentThread.ManagedThreadId });
		}

		public Guid ClientId { get { return Guid.Empty; } }
		public bool MktDelay { get; set; }
		public void OnTickData(TickData tickData) { Add("Tick", tickData); }
		public void OnLinkInfo(LinkInfo li) { Add("Link", li); }
		public void OnClose() { Add("Close"); }
		public void OnMinimizeWindow() { Add("Minimize"); }
		public void OnRestoreWindow() { Add("Restore"); }
		public void OnSaveWorkspace(string strFilename, int nInstance) { Add("Save", strFilename, nInstance); }
		public void OnStockInfo(StockInfo stockInfo) { Add("Info", stockInfo); }
		public void OnHistoryData(string sym, List<BarData> list, HistoryTicket info) { Add("History", sym, list, info); }
		public void OnIdentifyMsg() { Add("Identify"); }
		public void UpdateTitle() { Add("UpdateTitle"); }
	}
}
