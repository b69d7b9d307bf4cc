using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ModulusFE.OMS.Interface;
using StiGuiNetLib;
using Xunit;

namespace StockChart.Tests
{
	public class StiDataFeedTests : IDisposable
	{
		private readonly FakeBase _base = new FakeBase();
		private readonly RecordingClient _client = new RecordingClient();
		private readonly ThreadContext _context = new ThreadContext();
		private StiDataFeed _feed;

		public void Dispose()
		{
			if (_feed != null) _feed.Shutdown();
			_base.Dispose();
		}

		// Made on a context that runs posts in order on one thread, as the window's dispatcher does.
		private void Connect()
		{
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(_context);
			try
			{
				_feed = new StiDataFeed(_base.Port, _client);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
			_base.Accept();
		}

		[Fact]
		public void RequestHistory_sends_the_request_and_the_reply_reaches_OnHistoryData()
		{
			Connect();
			_feed.RequestHistory(new HistoryRequest
			{
				Symbol = "MSFT", BarCount = 100, BarSize = 1, TickCompression = TickCompressionEnum.day, Period = 1,
				StartDate = new DateTime(2026, 11, 2), EndDate = new DateTime(2026, 12, 11), Ticket = new HistoryTicket("t7")
			});
			Assert.Equal("HIST|MSFT|100|day|1|20261102|20261211|t7", _base.ReadLine());

			_base.Write("HIST|MSFT|t8|20261210,10.5,11,10,10.75,1200;20261211,10.75,12.25,10.5,12,3400\n");
			var call = _client.Next();
			Assert.Equal("History", call.Name);
			Assert.Equal("MSFT", call.Args[0]);
			var bars = (List<BarData>)call.Args[1];
			Assert.Equal(2, bars.Count);
			Assert.Equal(new DateTime(2026, 12, 10), bars[0].TradeDate);
			Assert.Equal(new[] { 10.5, 11, 10, 10.75, 1200 }, new[] { bars[0].OpenPrice, bars[0].HighPrice, bars[0].LowPrice, bars[0].ClosePrice, bars[0].Volume });
			Assert.Equal(12, bars[1].ClosePrice);
			Assert.Equal("t8", ((HistoryTicket)call.Args[2]).Text);
		}

		[Fact]
		public void Ticks_and_stock_info_reach_their_callbacks()
		{
			Connect();
			_base.Write("TICK|IBM|2026-12-11T15:30:05.0000000|123.45|300\nINFO|IBM|International Machines\n");

			var tick = (TickData)_client.Next().Args[0];
			Assert.Equal("IBM", tick.Symbol);
			Assert.Equal(new DateTime(2026, 12, 11, 15, 30, 5), tick.TradeDate);
			Assert.Equal(123.45, tick.Price);
			Assert.Equal(300, tick.Volume);

			var info = (StockInfo)_client.Next().Args[0];
			Assert.Equal("IBM", info.m_strSym);
			Assert.Equal("International Machines", info.m_strCompanyName);
		}

		[Fact]
		public void Link_identify_and_window_messages_reach_their_callbacks()
		{
			Connect();
			_base.Write("LINK|GetGroup|0||3,1,2\nLINK|ChangeChannel|2|IBM|\nIDENTIFY\nRESTORE\nMINIMIZE\nSAVE|desk|4\nCLOSE\n");

			var li = (LinkInfo)_client.Next().Args[0];
			Assert.Equal(LinkInfo.LinkActionEnum.GetGroup, li.m_action);
			Assert.Equal(new List<int> { 3, 1, 2 }, li.m_listLinkGroup);
			li = (LinkInfo)_client.Next().Args[0];
			Assert.Equal(LinkInfo.LinkActionEnum.ChangeChannel, li.m_action);
			Assert.Equal(2, li.m_nGroup);
			Assert.Equal("IBM", li.m_strSym);
			Assert.Empty(li.m_listLinkGroup);
			Assert.Equal("Identify", _client.Next().Name);
			Assert.Equal("Restore", _client.Next().Name);
			Assert.Equal("Minimize", _client.Next().Name);
			var save = _client.Next();
			Assert.Equal(new object[] { "desk", 4 }, save.Args);
			Assert.Equal("Close", _client.Next().Name);
		}

		[Fact]
		public void Link_requests_go_to_the_base_as_the_wire_says()
		{
			Connect();
			_feed.SendLinkGroupToBase(3);
			_feed.SendLinkInfoToBase(new LinkInfo { m_action = LinkInfo.LinkActionEnum.Start, m_nGroup = 0, m_strSym = "MSFT" });
			_feed.SendLinkInfoToBase(new LinkInfo { m_action = LinkInfo.LinkActionEnum.GetGroup });
			_feed.SendLinkSymbolChange("IBM", 3);
			_feed.SendRestoreAll();
			_feed.SendMinimizeAll();

			Assert.Equal("GROUP|3", _base.ReadLine());
			Assert.Equal("LINK|Start|0|MSFT", _base.ReadLine());
			Assert.Equal("LINK|GetGroup|0|", _base.ReadLine());
			Assert.Equal("CHANNEL|IBM|3", _base.ReadLine());
			Assert.Equal("RESTOREALL", _base.ReadLine());
			Assert.Equal("MINIMIZEALL", _base.ReadLine());
		}

		[Fact]
		public void Subscriptions_are_kept_and_sent()
		{
			Connect();
			_feed.Subscribe("MSFT");
			_feed.Subscribe("IBM");
			Assert.True(_feed.IsSubscribed("MSFT"));
			_feed.Unsubscribe("MSFT");
			Assert.False(_feed.IsSubscribed("MSFT"));
			Assert.True(_feed.IsSubscribed("IBM"));
			_feed.UnsubscribeAll();
			Assert.False(_feed.IsSubscribed("IBM"));

			Assert.Equal("SUB|MSFT", _base.ReadLine());
			Assert.Equal("SUB|IBM", _base.ReadLine());
			Assert.Equal("UNSUB|MSFT", _base.ReadLine());
			Assert.Equal("UNSUB|IBM", _base.ReadLine());
		}

		[Fact]
		public void A_message_cut_across_two_writes_arrives_once_whole()
		{
			Connect();
			_base.Write("INFO|MS");
			Thread.Sleep(100);
			_base.Write("FT|Micro\nRESTORE\n");

			var call = _client.Next();
			Assert.Equal("Info", call.Name);
			Assert.Equal("MSFT", ((StockInfo)call.Args[0]).m_strSym);
			Assert.Equal("Micro", ((StockInfo)call.Args[0]).m_strCompanyName);
			Assert.Equal("Restore", _client.Next().Name);
			Assert.Empty(_client.Calls);
		}

		[Fact]
		public void Malformed_messages_are_skipped_and_the_next_one_still_arrives()
		{
			Connect();
			_base.Write("BOGUS|1\n" +                          // unknown message
				"INFO|IBM\n" +                                   // a field short
				"TICK|IBM|yesterday|1|2\n" +                     // not a time
				"HIST|IBM|t|20261211,1,2,3\n" +                  // a bar short
				"HIST|IBM|t|2026-12-11,1,2,3,4,5\n" +            // not yyyyMMdd
				"LINK|Jump|1|IBM|\n" +                           // no such action
				"SAVE|desk|four\n" +                             // not a number
				"MINIMIZE\n");

			Assert.Equal("Minimize", _client.Next().Name);
			Assert.Empty(_client.Calls);
		}

		[Fact]
		public void Without_a_base_the_feed_is_inactive_and_requests_are_dropped()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var feed = new StiDataFeed(nPort, _client);
			Assert.False(feed._bActive);
			feed.RequestHistory(new HistoryRequest { Symbol = "MSFT", Ticket = HistoryTicket.Blank });
			feed.Subscribe("MSFT");
			feed.SendLinkInfoToBase(new LinkInfo());
			feed.SendRestoreAll();
		}

		[Fact]
		public void When_the_base_goes_away_the_feed_turns_inactive()
		{
			Connect();
			Assert.True(_feed._bActive);
			_base.CloseConnection();
			for (int i = 0; i < 100 && _feed._bActive; i++)
				Thread.Sleep(50);
			Assert.False(_feed._bActive);
			_feed.SendMinimizeAll();
		}

		[Fact]
		public void Callbacks_run_on_the_synchronization_context_the_feed_was_created_on()
		{
			Connect();
			_base.Write("RESTORE\n");

			var call = _client.Next();
			Assert.Equal(_context.ThreadId, call.ThreadId);
			Assert.NotEqual(_feed.ThreadID, call.ThreadId);
		}

		// A context that runs what is posted to it on a thread of its own.
		private sealed class ThreadContext : SynchronizationContext
		{
			private readonly System.Collections.Concurrent.BlockingCollection<Action> _work = new System.Collections.Concurrent.BlockingCollection<Action>();
			public readonly int ThreadId;

			public ThreadContext()
			{
				var thread = new Thread(() => { foreach (var a in _work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
				thread.Start();
				ThreadId = thread.ManagedThreadId;
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				_work.Add(() => d(state));
			}
		}
	}
}
