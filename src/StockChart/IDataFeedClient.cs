using System;
using System.Collections.Generic;
using ModulusFE.OMS.Interface;

namespace StockChart
{
	/// <summary>
	/// This interface is implemented by the Chart or DOM to register events that come
	/// from a DataClient object which is designed to cache historical and real-time data
	/// so that each individual Chart or DOM does not have to manage historical and real-time data.
	/// </summary>
	/// <remarks>
	/// Each client manages the cache for a single symbol across potentially multple resolutions.
	/// </remarks>
	public interface IDataFeedClient
	{
		/// <summary>
		/// Every test control as to have its own unquie id,
		/// this is how the IMessageManager can manage our messages
		/// </summary>
		Guid ClientId { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the data shown on the chart should 
		/// be Delayed (real-time data) or TTL (ThomsonOne Real-time).
		/// </summary>
		bool MktDelay { get; set; }

		/// <summary>
		/// Real-time data event has fired.
		/// </summary>
		void OnTickData(TickData tickData);

		/// <summary>
		/// Occurs when updated information needs to be relayed to a client
		/// </summary>
		void OnLinkInfo(LinkInfo li);

		/// <summary>
		/// Signals all clients that it should close
		/// </summary>
		void OnClose();

		/// <summary>
		/// This occurs when a user tries to close the app.  All clients are
		/// notified that minimization is occuring
		/// </summary>
		void OnMinimizeWindow();

		/// <summary>
		/// This occurs when the app is restored.  All clients are
		/// notified that restoration is occuring
		/// </summary>
		void OnRestoreWindow();

		/// <summary>
		/// This functions allow any client to save the workspace to a file
		/// </summary>
		/// <param name="strFilename">The FileName to save to</param>
		/// <param name="nInstance">The client instance number.</param>
		void OnSaveWorkspace(string strFilename, int  nInstance);

		/// <summary>
		/// This event is fired when an update of stock information has occured.
		/// Stock information is used by both the Chart and DOM so it belongs here.
		/// </summary>
		/// <param name="stockInfo">New stock information.</param>
		void OnStockInfo(StockInfo stockInfo);

		/// <summary>
		/// Historical data event has fired.
		/// </summary>
		void OnHistoryData(string sym, List<BarData> list, HistoryTicket info);

		/// <summary>
		/// Sent by the IMessageManager on startup and any time someone requests an Identify message
		/// all clients must respond by broadcasting an Identify with their client GUID and name.
		/// </summary>
		void OnIdentifyMsg();

		/// <summary>
		/// This client needs to set their title in accordance with the Link info.
		/// </summary>
		void UpdateTitle();

	}
}
