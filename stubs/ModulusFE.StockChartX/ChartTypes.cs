// Stand-in for the outside ModulusFE.StockChartX library: the chart's panels, series, indicator
// list and enums, with only the members that StockChart uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ModulusFE.LineStudies;
using ModulusFE.OMS.Interface;

namespace ModulusFE
{
	// In the order of the granularity combo box that MainWindow.InitChart fills.
	public enum GranularityType { Minute1, Minute2, Minute3, Minute4, Minute5, Minute6, Minute10, Minute12, Minute15, Minute20, Minute30, Hourly, Daily, Weekly, Monthly }
	public enum PriceStyleEnum { Standard, Kagi, EquiVolume, CandleVolume, EquiVolumeShadow, PointAndFigure, Renko, ThreeLineBreak, HeikinAshi }
	public enum SeriesTypeEnum { LinearGraphs, StandardBarsGraph, SeparateLinesGraph }
	public enum SeriesTypeOHLC { Open, High, Low, Last, Volume }
	public enum InfoPanelPositionEnum { Follow, Static }
	public enum YGridStepType { Minor }
	public enum ScaleAlignmentTypeEnum { Left, Right }
	public enum SymbolType { Buy, Sell, ExitShort, ExitLong }
	public enum IndicatorType { SimpleMovingAverage, ExponentialMovingAverage, RelativeStrengthIndex, MACD, BollingerBands, CustomIndicator }

	public class ChartPanel
	{
		public enum PositionType { Top, Bottom }

		private readonly StockChartX _chart;
		internal readonly List<LineStudy> _lineStudies = new List<LineStudy>();

		internal ChartPanel(StockChartX chart)
		{
			_chart = chart;
		}

		public int Index { get { return _chart._panels.IndexOf(this); } }
		public bool CloseBox { get; set; }
		public int YAxisScalePrecision { get; set; }
		public int SideVolumeDepthBars { get; set; }
		public LineStudy LineStudySelected { get; set; }
		public string OverlaySymbol { get; set; }
		public StockInfo StockData { get; set; }

		public Series[] GetOHLCSeriesByName(string strSym)
		{
			Series[] series = _chart._series.Where(s => s.Panel == this && s.Name == strSym).ToArray();
			return series.Length > 0 ? series : null;
		}

		// Drawing: nothing to do in the stand-in.
		public void Paint() { }
		public void UpdateSeriesLabels() { }
	}

	public class Series
	{
		// The bars of the series' symbol, shared by its five series.
		internal List<BarData> Bars;

		public string Name { get; internal set; }
		public SeriesTypeOHLC OHLCType { get; internal set; }
		public ChartPanel Panel { get; internal set; }
		public ScaleAlignmentTypeEnum ScaleAlignment { get; set; }
		public bool ShowTickBox { get; set; }
		public Color UpColor { get; set; }
		public Color DownColor { get; set; }
		public double StrokeThickness { get; set; }

		public double Min { get { return Bars.Count == 0 ? 0 : Bars.Min(Value); } }
		public double Max { get { return Bars.Count == 0 ? 0 : Bars.Max(Value); } }

		private double Value(BarData bar)
		{
			switch (OHLCType)
			{
				case SeriesTypeOHLC.Open: return bar.OpenPrice;
				case SeriesTypeOHLC.High: return bar.HighPrice;
				case SeriesTypeOHLC.Low: return bar.LowPrice;
				case SeriesTypeOHLC.Last: return bar.ClosePrice;
				default: return bar.Volume;
			}
		}
	}

	public static class StockChartX_IndicatorsParameters
	{
		public class IndicatorParameters
		{
			public IndicatorType IndicatorType { get; set; }
			public string IndicatorRealName { get; set; }
			public string IndicatorShortName { get; set; }
		}

		public static readonly List<IndicatorParameters> Indicators = new List<IndicatorParameters>
		{
			new IndicatorParameters { IndicatorType = IndicatorType.SimpleMovingAverage, IndicatorRealName = "Simple Moving Average", IndicatorShortName = "SMA" },
			new IndicatorParameters { IndicatorType = IndicatorType.ExponentialMovingAverage, IndicatorRealName = "Exponential Moving Average", IndicatorShortName = "EMA" },
			new IndicatorParameters { IndicatorType = IndicatorType.RelativeStrengthIndex, IndicatorRealName = "Relative Strength Index", IndicatorShortName = "RSI" },
			new IndicatorParameters { IndicatorType = IndicatorType.MACD, IndicatorRealName = "MACD", IndicatorShortName = "MACD" },
			new IndicatorParameters { IndicatorType = IndicatorType.BollingerBands, IndicatorRealName = "Bollinger Bands", IndicatorShortName = "BB" },
			new IndicatorParameters { IndicatorType = IndicatorType.CustomIndicator, IndicatorRealName = "Custom Indicator", IndicatorShortName = "CI" },
		};
	}
}

namespace ModulusFE.Indicators
{
	public class Indicator
	{
		public IndicatorType IndicatorType { get; internal set; }
		public string IndicatorKey { get; internal set; }
		public ChartPanel Panel { get; internal set; }

		// The stand-in has no parameter dialog: the defaults are taken.
		public bool GetUserInput(bool bEdit)
		{
			return true;
		}
	}
}

namespace ModulusFE.LineStudies
{
	public class LineStudy
	{
		public enum StudyTypeEnum { Ellipse, Rectangle, ErrorChannel, FibonacciArcs, FibonacciFan, FibonacciRetracements, FibonacciTimeZones, GannFan, QuadrantLines, RaffRegression, TironeLevels, SpeedLines, TrendLines, HorizontalLine, VerticalLine, StaticText, ImageObject }

		public StudyTypeEnum StudyType { get; internal set; }
		public string Key { get; internal set; }
		public Brush Stroke { get; set; }
		public bool Selected { get; set; }
		// What the study needs beyond its type, such as the picture's path for ImageObject.
		public object[] Args { get; internal set; }
	}

	public class TrendLine : LineStudy
	{
		public double X1, Y1, X2, Y2;
		public bool WatchAble { get; set; }

		public void SetXYValues(double x1, double y1, double x2, double y2)
		{
			X1 = x1; Y1 = y1; X2 = x2; Y2 = y2;
		}
	}
}
