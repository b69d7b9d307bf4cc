// Stand-in for the outside ModulusFE.OMS.Interface library: plain data types, only the members
// that StockChart uses.
using System;
using System.Collections.Generic;

namespace ModulusFE.OMS.Interface
{
	public enum TickCompressionEnum { minute, hour, day, week, month }

	public class BarData
	{
		public DateTime TradeDate { get; set; }
		public double OpenPrice { get; set; }
		public double HighPrice { get; set; }
		public double LowPrice { get; set; }
		public double ClosePrice { get; set; }
		public double Volume { get; set; }
	}

	public class TickData
	{
		public string Symbol { get; set; }
		public DateTime TradeDate { get; set; }
		public double Price { get; set; }
		public double Volume { get; set; }
	}

	public class StockInfo
	{
		public string m_strSym;
		public string m_strCompanyName;
	}

	public class LinkInfo
	{
		public enum LinkActionEnum { Start, Stop, Set, GetGroup, ChangeChannel }

		public LinkActionEnum m_action;
		public int m_nGroup;
		public string m_strSym;
		public List<int> m_listLinkGroup = new List<int>();
	}

	/// <summary>
	/// The base application's own text for a history reply, handed back when more history is asked for.
	/// </summary>
	public class HistoryTicket
	{
		public static readonly HistoryTicket Blank = new HistoryTicket("");

		public HistoryTicket(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	public class HistoryRequest
	{
		public int BarCount { get; set; }
		public int BarSize { get; set; }
		public TickCompressionEnum TickCompression { get; set; }
		public int Period { get; set; }
		public string Symbol { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public HistoryTicket Ticket { get; set; }
	}

	public class DragAndDropInfo
	{
		public List<string> m_listSymb = new List<string>();

		/// <summary>
		/// Reads FIX tag=value fields, split by SOH or '|', and keeps the symbol (tag 55) of each.
		/// </summary>
		public void DecodeFixString(string strFix)
		{
			foreach (string field in strFix.Split('\x01', '|'))
			{
				if (field.StartsWith("55="))
					m_listSymb.Add(field.Substring(3));
			}
		}
	}
}
