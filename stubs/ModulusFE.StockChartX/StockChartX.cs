// Stand-in for the outside ModulusFE.StockChartX chart control, a renderer: it draws no chart, but
// keeps the panels, series, bars, line studies, indicators and settings that the program gives it
// and answers from them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.OMS.Interface;

namespace ModulusFE
{
	public class StockChartX : Control
	{
		public enum SerializationTypeEnum { LX_DATASERIES, OPTIONS_ONLY, DATASERIES_ONLY }

		public class SeriesBeforeDeleteEventArgs : EventArgs { public Series Series { get; internal set; } }
		public class DataSelectionEventArgs : EventArgs { public List<BarData> ListBarData { get; internal set; } }
		public class UserDrawingCompleteEventArgs : EventArgs { public string Key { get; internal set; } }
		public class ChartPanelMouseLeftClickEventArgs : EventArgs { public double X { get; internal set; } }
		public class CustomIndicatorNeedsDataEventArgs : EventArgs { public double?[] Values { get; set; } }
		public class LineStudyBeforeDeleteEventArgs : EventArgs { }
		public class LineStudyMouseEventArgs : EventArgs { }
		public class TrendLinePenetrationArgs : EventArgs { }
		public class ChartPanelBeforeCloseEventArgs : EventArgs { }
		public class IndicatorDoubleClickEventArgs : EventArgs { }
		public class SeriesMovedEventArgs : EventArgs { }
		public class ShowInfoPanelEventArgs : EventArgs { }

		// Events of the mouse on drawn objects are never raised here, since nothing is drawn.
#pragma warning disable CS0067
		public event EventHandler<SeriesBeforeDeleteEventArgs> SeriesBeforeDelete;
		public event EventHandler HighlightZoomEnded;
		public event EventHandler<DataSelectionEventArgs> DataSelectionEnded;
		public event EventHandler<LineStudyBeforeDeleteEventArgs> LineStudyBeforeDelete;
		public event EventHandler<LineStudyMouseEventArgs> LineStudyDoubleClick;
		public event EventHandler<TrendLinePenetrationArgs> TrendLinePenetration;
		public event EventHandler<ChartPanelBeforeCloseEventArgs> ChartPanelBeforeClose;
		public event EventHandler<IndicatorDoubleClickEventArgs> IndicatorDoubleClick;
		public event EventHandler<CustomIndicatorNeedsDataEventArgs> CustomIndicatorNeedsData;
		public event EventHandler<ChartPanelMouseLeftClickEventArgs> ChartPanelMouseLeftClick;
		public event EventHandler<SeriesMovedEventArgs> SeriesMoved;
		public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingComplete;
		public event EventHandler ChartScroll;
		public event EventHandler OnEditSymbolOverlay;
#pragma warning restore CS0067

		private static readonly int[] _minutes = { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30 };

		internal readonly List<ChartPanel> _panels = new List<ChartPanel>();
		internal readonly List<Series> _series = new List<Series>();
		private readonly Dictionary<string, List<BarData>> _bars = new Dictionary<string, List<BarData>>();
		private int _nFirst = int.MaxValue;   // clamped on reading, so the newest bars show
		private int _nVisible = 100;
		private int _nFirstSaved = int.MaxValue, _nVisibleSaved = 100;

		public StockChartX()
		{
			FontForeground = new SolidColorBrush(Colors.White);
			GridStroke = new SolidColorBrush(Colors.Gray);
			ScrollbarColor = new SolidColorBrush(Colors.Blue);
			InfoPanelLabelsBackground = new SolidColorBrush(Colors.Black);
			InfoPanelValuesBackground = new SolidColorBrush(Colors.Black);
			UpColor = Colors.Lime;
			DownColor = Colors.Red;
			InfoPanelFontFamily = new FontFamily("Segoe UI");
			InfoPanelFontSize = 12;
			ScrollbarHeight = 20;
			IsChartScrollerVisible = true;
			Symbol = "";
			Granularity = GranularityType.Daily;
		}

		#region settings that the program sets and reads back
		public bool Antialiasing { get; set; }
		public bool CrossHairs { get; set; }
		public Brush CrossHairsStroke { get; set; }
		public bool DarvasBoxes { get; set; }
		public bool DisplayTitles { get; set; }
		public Color UpColor { get; set; }
		public Color DownColor { get; set; }
		public TimeSpan StartTime { get; set; }
		public TimeSpan EndTime { get; set; }
		public bool TimeRangeEnabled { get; set; }
		public Brush FontForeground { get; set; }
		public Brush GridStroke { get; set; }
		public Brush ScrollbarColor { get; set; }
		public double ScrollbarHeight { get; set; }
		public bool IsChartScrollerVisible { get; set; }
		public FontFamily InfoPanelFontFamily { get; set; }
		public double InfoPanelFontSize { get; set; }
		public Brush InfoPanelLabelsBackground { get; set; }
		public Brush InfoPanelLabelsForeground { get; set; }
		public Brush InfoPanelValuesBackground { get; set; }
		public Brush InfoPanelValuesForeground { get; set; }
		public InfoPanelPositionEnum InfoPanelPosition { get; set; }
		public Brush LineStudyPropertyDialogBackground { get; set; }
		public int LinkGroup { get; set; }
		public bool LinkMode { get; set; }
		public int MaxVisibleRecords { get; set; }
		public string NewSymbol { get; set; }
		public bool OptimizePainting { get; set; }
		public PriceStyleEnum PriceStyle { get; set; }
		public int RefreshRate { get; set; }
		public int RightChartSpace { get; set; }
		public SeriesTypeEnum SeriesType { get; set; }
		public bool ShowAnimations { get; set; }
		public bool ShowCandleOutlineColors { get; set; }
		public string Symbol { get; set; }
		public int Theme { get; set; }
		public bool ThreeDStyle { get; set; }
		public bool UseVolumeUpDownColors { get; set; }
		public int VolumeDivisor { get; set; }
		public string VolumePostfixLetter { get; set; }
		public bool XGrid { get; set; }
		public bool YGrid { get; set; }
		public YGridStepType YGridStepType { get; set; }
		public GranularityType Granularity { get; set; }
		#endregion

		// A dependency property, so that a binding sees the list the base's reply brings.
		public static readonly DependencyProperty GroupListProperty =
			DependencyProperty.Register("GroupList", typeof(ObservableCollection<int>), typeof(StockChartX));

		public ObservableCollection<int> GroupList
		{
			get { return (ObservableCollection<int>)GetValue(GroupListProperty); }
			set { SetValue(GroupListProperty, value); }
		}

		public Window OwnerWindow { get { return Window.GetWindow(this); } }

		public TickCompressionEnum TickCompressionType
		{
			get
			{
				if (Granularity < GranularityType.Hourly) return TickCompressionEnum.minute;
				if (Granularity == GranularityType.Hourly) return TickCompressionEnum.hour;
				if (Granularity == GranularityType.Daily) return TickCompressionEnum.day;
				return Granularity == GranularityType.Weekly ? TickCompressionEnum.week : TickCompressionEnum.month;
			}
		}

		public int TickPeriodicity
		{
			get { return Granularity < GranularityType.Hourly ? _minutes[(int)Granularity] : 1; }
		}

		#region panels and series
		public IEnumerable<ChartPanel> PanelsCollection { get { return _panels; } }
		public IEnumerable<Series> SeriesCollection { get { return _series; } }

		public ChartPanel AddNewPanel()
		{
			return AddNewPanel(ChartPanel.PositionType.Bottom);
		}

		public ChartPanel AddNewPanel(ChartPanel.PositionType position)
		{
			// Each panel needs 40 px once the control has been laid out.
			if (ActualHeight > 0 && ActualHeight / (_panels.Count + 1) < 40)
				return null;
			var panel = new ChartPanel(this);
			_panels.Insert(position == ChartPanel.PositionType.Top ? 0 : _panels.Count, panel);
			return panel;
		}

		public ChartPanel AddHeatMapPanel()
		{
			return AddNewPanel();
		}

		public ChartPanel GetPanelByIndex(int nIndex)
		{
			return nIndex >= 0 && nIndex < _panels.Count ? _panels[nIndex] : null;
		}

		public ChartPanel GetPanelBySeriesName(string strName)
		{
			Series series = GetSeriesByName(strName);
			return series == null ? null : series.Panel;
		}

		/// <summary>
		/// Makes the Open, High, Low, Last and Volume series of a symbol, in that order.
		/// </summary>
		public Series[] AddOHLCVSeries(string strSym, int nPanel, ScaleAlignmentTypeEnum align)
		{
			List<BarData> bars = Bars(strSym);
			Series[] series = Enum.GetValues<SeriesTypeOHLC>().Select(t => new Series
			{
				Name = strSym, OHLCType = t, Panel = _panels[nPanel], ScaleAlignment = align, ShowTickBox = true, Bars = bars
			}).ToArray();
			_series.AddRange(series);
			return series;
		}

		/// <summary>
		/// Takes "sym.open", "sym.high", "sym.low", "sym.last" or "sym.volume".
		/// </summary>
		public Series GetSeriesByName(string strName)
		{
			int nDot = strName.LastIndexOf('.');
			if (nDot < 0) return null;
			string strSym = strName.Substring(0, nDot), strType = strName.Substring(nDot + 1);
			return _series.FirstOrDefault(s => s.Name == strSym && s.OHLCType.ToString().Equals(strType, StringComparison.OrdinalIgnoreCase));
		}

		public Series[] GetOhlcSeriesByName(string strSym)
		{
			Series[] series = _series.Where(s => s.Name == strSym).ToArray();
			return series.Length > 0 ? series : null;
		}

		public void RenameOHLCV(string strOld, string strNew)
		{
			List<BarData> bars = Bars(strOld);
			_bars.Remove(strOld);
			_bars[strNew] = bars;
			foreach (var s in _series.Where(s => s.Name == strOld))
				s.Name = strNew;
		}

		public void RemoveOHLCV(string strSym)
		{
			foreach (var s in _series.Where(s => s.Name == strSym).ToList())
			{
				if (SeriesBeforeDelete != null)
					SeriesBeforeDelete(this, new SeriesBeforeDeleteEventArgs { Series = s });
				_series.Remove(s);
			}
			_bars.Remove(strSym);
		}

		// Empties the bars and keeps the series.
		public void ClearAllSeries()
		{
			foreach (var bars in _bars.Values)
				bars.Clear();
		}

		// Everything but the settings.
		public void ClearAll()
		{
			_panels.Clear();
			_series.Clear();
			_bars.Clear();
			_nFirst = int.MaxValue;
		}
		#endregion

		#region bars
		private List<BarData> Bars(string strSym)
		{
			List<BarData> bars;
			if (!_bars.TryGetValue(strSym, out bars))
				_bars[strSym] = bars = new List<BarData>();
			return bars;
		}

		private List<BarData> PrimaryBars { get { return Bars(Symbol ?? ""); } }

		public int RecordCount { get { return PrimaryBars.Count; } }

		public void AppendOHLCVValues(string strSym, BarData bar)
		{
			Bars(strSym).Add(bar);
		}

		// Puts the bar in date order.
		public void PrependOHLCVValues(string strSym, BarData bar)
		{
			List<BarData> bars = Bars(strSym);
			int nIndex = bars.FindIndex(b => b.TradeDate > bar.TradeDate);
			if (nIndex < 0) nIndex = bars.Count;
			if (bars == PrimaryBars && nIndex <= FirstVisibleRecord)
				_nFirst = FirstVisibleRecord + 1;
			bars.Insert(nIndex, bar);
		}

		// A tick on the last bar's date updates that bar, any other starts a new one.
		public void AppendTickValue(string strSym, DateTime time, double dPrice, double dVolume)
		{
			List<BarData> bars = Bars(strSym);
			BarData last = bars.LastOrDefault();
			if (last != null && last.TradeDate.Date == time.Date)
			{
				last.HighPrice = Math.Max(last.HighPrice, dPrice);
				last.LowPrice = Math.Min(last.LowPrice, dPrice);
				last.ClosePrice = dPrice;
				last.Volume += dVolume;
			}
			else
			{
				bars.Add(new BarData { TradeDate = time.Date, OpenPrice = dPrice, HighPrice = dPrice, LowPrice = dPrice, ClosePrice = dPrice, Volume = dVolume });
			}
		}

		public List<BarData> GetOHLCVData()
		{
			return new List<BarData>(PrimaryBars);
		}

		// Each bar takes the place of the primary symbol's bar of its date, or joins them.
		public void UpdateOHLCVData(List<BarData> list)
		{
			List<BarData> bars = PrimaryBars;
			foreach (BarData bar in list)
			{
				int nIndex = bars.FindIndex(b => b.TradeDate == bar.TradeDate);
				if (nIndex >= 0)
					bars[nIndex] = bar;
				else
					bars.Add(bar);
			}
			bars.Sort((a, b) => a.TradeDate.CompareTo(b.TradeDate));
		}

		public DateTime? GetTimestampByIndex(int nIndex)
		{
			List<BarData> bars = PrimaryBars;
			return nIndex >= 0 && nIndex < bars.Count ? bars[nIndex].TradeDate : (DateTime?)null;
		}

		// Keeps only the bars of the other symbols that fall on a date of the primary symbol.
		public void NormalizeOhlcData()
		{
			var dates = new HashSet<DateTime>(PrimaryBars.Select(b => b.TradeDate));
			foreach (var bars in _bars.Values.Where(b => b != PrimaryBars))
				bars.RemoveAll(b => !dates.Contains(b.TradeDate));
		}
		#endregion

		#region scrolling and zoom
		public int VisibleRecordCount { get { return Math.Min(_nVisible, RecordCount); } }

		public int FirstVisibleRecord
		{
			get { return Math.Max(0, Math.Min(_nFirst, RecordCount - VisibleRecordCount)); }
		}

		public void ScrollLeft(int nRecords)
		{
			_nFirst = Math.Max(0, FirstVisibleRecord - nRecords);
			OnChartScroll();
		}

		public void ScrollRight(int nRecords)
		{
			_nFirst = Math.Min(RecordCount - VisibleRecordCount, FirstVisibleRecord + nRecords);
			OnChartScroll();
		}

		private void OnChartScroll()
		{
			if (ChartScroll != null)
				ChartScroll(this, EventArgs.Empty);
		}

		public void ZoomIn(int nRecords)
		{
			if (nRecords > 0)
				_nVisible = Math.Max(1, VisibleRecordCount - nRecords);
		}

		public void ZoomOut(int nRecords)
		{
			_nFirst = FirstVisibleRecord - nRecords;
			_nVisible = Math.Max(_nVisible, VisibleRecordCount + nRecords);
		}

		public void UpdateScrollbarHistory()
		{
			_nFirstSaved = _nFirst;
			_nVisibleSaved = _nVisible;
		}

		public void RestoreScrollBarPosition()
		{
			_nFirst = _nFirstSaved;
			_nVisible = _nVisibleSaved;
		}

		// The record under x, across the visible records.
		public int GetReverseX(double x)
		{
			if (ActualWidth <= 0) return FirstVisibleRecord;
			return FirstVisibleRecord + (int)(x / ActualWidth * VisibleRecordCount);
		}

		// With no mouse selection to wait for, the visible bars are the selection.
		public void StartDataSelection()
		{
			if (DataSelectionEnded != null)
				DataSelectionEnded(this, new DataSelectionEventArgs { ListBarData = PrimaryBars.GetRange(FirstVisibleRecord, VisibleRecordCount) });
		}

		public void StartZoom() { }

		public void StopZoom() { }
		#endregion

		#region mouse
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Focus();
			if (e.ClickCount == 2 && _panels.Count > 0)
			{
				if (OnEditSymbolOverlay != null)
					OnEditSymbolOverlay(_panels[0], EventArgs.Empty);
			}
			else if (ChartPanelMouseLeftClick != null)
			{
				ChartPanelMouseLeftClick(this, new ChartPanelMouseLeftClickEventArgs { X = e.GetPosition(this).X });
			}
		}
		#endregion

		#region line studies, symbols and indicators
		public LineStudy CreateLineStudy(LineStudy.StudyTypeEnum type, string strKey, Brush stroke, int nPanel, object[] args = null)
		{
			LineStudy study = type == LineStudy.StudyTypeEnum.TrendLines ? new TrendLine() : new LineStudy();
			study.StudyType = type;
			study.Key = strKey;
			study.Stroke = stroke;
			study.Args = args;
			study.Selected = true;
			ChartPanel panel = _panels[nPanel];
			panel._lineStudies.Add(study);
			panel.LineStudySelected = study;
			return study;
		}

		public LineStudy GetLineStudy(string strKey)
		{
			return _panels.SelectMany(p => p._lineStudies).FirstOrDefault(ls => ls.Key == strKey);
		}

		public void RemoveObject(LineStudy study)
		{
			if (LineStudyBeforeDelete != null)
				LineStudyBeforeDelete(this, new LineStudyBeforeDeleteEventArgs());
			foreach (var panel in _panels)
			{
				panel._lineStudies.Remove(study);
				if (panel.LineStudySelected == study)
					panel.LineStudySelected = null;
			}
		}

		public Indicator CreateIndicator(IndicatorType type, string strKey, StockChartX chart, bool bUserParams)
		{
			return new Indicator { IndicatorType = type, IndicatorKey = strKey };
		}

		// Each indicator gets a panel of its own.
		public bool AddIndicator(Indicator indicator)
		{
			indicator.Panel = AddNewPanel();
			return indicator.Panel != null;
		}
		#endregion

		#region files
		// A bare file name is taken in the Charts folder beside the program.
		private static string ChartsPath(string strFile)
		{
			if (Path.IsPathRooted(strFile) || Path.GetFileName(strFile) != strFile)
				return strFile;
			return Path.Combine(AppContext.BaseDirectory, "Charts", strFile);
		}

		/// <summary>
		/// Keeps symbol, granularity and link group under the app id; 0 is success, -2 a file in use,
		/// -1 any other failure.
		/// </summary>
		public int SaveFile(string strFile, int nAppID, SerializationTypeEnum type)
		{
			string strPath = ChartsPath(strFile);
			try
			{
				XElement root = File.Exists(strPath) ? XElement.Load(strPath) : new XElement("Charts");
				root.Elements("Chart").Where(c => (int)c.Attribute("AppID") == nAppID).Remove();
				root.Add(new XElement("Chart", new XAttribute("AppID", nAppID), new XAttribute("Symbol", Symbol ?? ""),
					new XAttribute("Granularity", Granularity), new XAttribute("LinkGroup", LinkGroup)));
				Directory.CreateDirectory(Path.GetDirectoryName(strPath));
				root.Save(strPath);
				return 0;
			}
			catch (IOException e)
			{
				return e is FileNotFoundException || e is DirectoryNotFoundException ? -1 : -2;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		// OPTIONS_ONLY takes the granularity alone.
		public int LoadFile(string strFile, int nAppID, SerializationTypeEnum type)
		{
			try
			{
				XElement chart = XElement.Load(ChartsPath(strFile)).Elements("Chart").FirstOrDefault(c => (int)c.Attribute("AppID") == nAppID);
				if (chart == null)
					return -1;
				Granularity = Enum.Parse<GranularityType>((string)chart.Attribute("Granularity"));
				if (type != SerializationTypeEnum.OPTIONS_ONLY)
				{
					Symbol = (string)chart.Attribute("Symbol");
					LinkGroup = (int)chart.Attribute("LinkGroup");
				}
				return 0;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public void SaveLineStudies(string strFile)
		{
			new XElement("LineStudies", _panels.SelectMany(p => p._lineStudies).Select(ls =>
				new XElement("LineStudy", new XAttribute("Type", ls.StudyType), new XAttribute("Key", ls.Key)))).Save(ChartsPath(strFile));
		}

		public void LoadLineStudies(string strFile)
		{
			string strPath = ChartsPath(strFile);
			if (!File.Exists(strPath) || _panels.Count == 0)
				return;
			foreach (XElement ls in XElement.Load(strPath).Elements("LineStudy"))
				CreateLineStudy(Enum.Parse<LineStudy.StudyTypeEnum>((string)ls.Attribute("Type")), (string)ls.Attribute("Key"), Brushes.Red, 0).Selected = false;
			_panels[0].LineStudySelected = null;
		}

		// Renders the control to the file, the encoder chosen by the extension.
		public void SaveAsImage(string strFile)
		{
			var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(this);
			BitmapEncoder encoder;
			switch (Path.GetExtension(strFile).ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg": encoder = new JpegBitmapEncoder(); break;
				case ".gif": encoder = new GifBitmapEncoder(); break;
				case ".bmp": encoder = new BmpBitmapEncoder(); break;
				default: encoder = new PngBitmapEncoder(); break;
			}
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (FileStream stream = File.Create(strFile))
				encoder.Save(stream);
		}
		#endregion

		#region drawing: nothing to draw in the stand-in
		public void Update() { }
		public void Melt() { }
		public void RefreshLineStudies() { }
		public void UpdateIndicatorSources() { }
		public void ResetYScale(int nPanel) { }
		public void AddSymbolObject(SymbolType type, string strKey) { }
		public void BarBrush(int nRecord, Brush brush) { }
		public void SetPriceStyleParam(int nParam, double dValue) { }
		#endregion
	}
}
