/*
 * Runs one chart window that ties a chart control to a live data feed. Window_Initialized reads
 * the command-line switches, and Window_Loaded then calls InitChart, which builds the granularity
 * list, creates the StiDataFeed, loads a saved workspace or default settings, and finally asks for
 * history for the starting symbol. Data arrives through the IDataFeedClient methods OnHistoryData,
 * OnTickData, OnStockInfo and OnLinkInfo. OnHistoryData decides how to merge the bars it receives
 * from the shared _historyRequest field, which is set just before each request, and uses the
 * _nHistoryPending counter for follow-up requests. Menu and toolbar handlers change styles,
 * colors, line studies, zoom and link groups. On close, Shutdown unsubscribes, saves the workspace
 * and line studies, and stops the feed.
 */
using FontDialog;
using Microsoft.Win32;
using ModulusFE;
using ModulusFE.Controls;
using ModulusFE.Dialogs;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.OMS.Interface;
using StiGuiNetLib;
using StockChart.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MenuItem = System.Windows.Controls.MenuItem;
using Color = System.Windows.Media.Color;
using ChartDataGrid = StockChart.ChartDataGrid;

namespace StockChart
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataFeedClient
    {
        /// <summary>
        /// Symbol carried by the last link Start message. mainWnd_PreviewMouseDown switches the
        /// primary symbol to it when the user clicks while link mode is on.
        /// </summary>
        private string _strCurLinkSym = "";
        /// <summary>
        /// INI file that HandleSettingChange reads to get the General/Precision value.
        /// </summary>
        private const string ST_LAST_LAYOUT_FILE = ".\\$StiLast.ini";
        /// <summary>
        /// Bar count used in every history request this window sends, whether for the first load, a
        /// new symbol, a granularity change or more history.
        /// </summary>
        private const int _initialVisibleRecords = 100;
        private bool _bInitializing = true;
        /// <summary>
        /// Link group from the last Start message. It becomes the chart's LinkGroup on the next
        /// click in link mode, and Remove From Group resets it to 0.
        /// </summary>
        private int _nCurLinkGroup;
        /// <summary>
        /// Main price panel. InitChart finds or creates it, and LoadDefaultSettings creates it; by
        /// the time InitChart sets its precision it is never null.
        /// </summary>
        private ChartPanel _panelOHLC;
        /// <summary>
        /// Set by ChangePrimarySymbol. OnStockInfo keeps the stock info and refreshes the title
        /// only for this symbol, so info for overlay or secondary symbols never changes the title.
        /// </summary>
        private string _strExpectedSymbol;
        /// <summary>
        /// Instance number taken from /AppID. Zero means none was given; in that case
        /// Window_Initialized uses workspace.xml as the layout and InitChart loads only its
        /// options.
        /// </summary>
        private int _nAppID;
        /// <summary>
        /// Port taken from /ServerPort. If it stays 0, InitChart stops before the data feed is
        /// created.
        /// </summary>
        private int _nServerPort;
        /// <summary>
        /// True while this window has itself sent a link Start. OnLinkInfo then joins the group at
        /// once instead of waiting for a click, and clears the flag.
        /// </summary>
        private bool _bStartLinkClicked;
        private bool _bDemo;
        private bool _bDelay;
        /// <summary>
        /// Null when no server port was given. Window_Loaded then returns before requesting any
        /// symbol.
        /// </summary>
        private StiDataFeed _dataFeed;
        private StockInfo _stockInfo;
        /// <summary>
        /// Holds the granularity that was in effect before the last granularity change or
        /// more-history request.
        /// </summary>
        private GranularityType _granPrev;
        /// <summary>
        /// Kind of the most recent history request. OnHistoryData switches on it, and since there
        /// is only one shared value, a reply is handled according to whatever kind was set last.
        /// </summary>
        private HistoryType _historyRequest;
        private int _row;
        /// <summary>
        /// Number of follow-up history replies still expected. The MoreHistory branch counts it
        /// down and calls NormalizeOhlcData when it reaches zero.
        /// </summary>
        private int _nHistoryPending;
        private string _strSymbolArg = "";
        private string _strLayout = "";
        private Random _rand = new Random();
        private string _strLang = "";
        private int _nPrecision = 2;
        /// <summary>
        /// Last HistoryTicket received for each symbol, keyed by symbol name. GetMoreHistory sends
        /// the stored ticket back with its request for that series.
        /// </summary>
        private Dictionary<string, HistoryTicket> _historyTickets = new Dictionary<string, HistoryTicket>();
        /// <summary>
        /// Source of the random values used by the synthetic tick properties, GetNextTickValue and
        /// the custom indicator data.
        /// </summary>
        private readonly Random _r = new Random();
        /// <summary>
        /// Created once per window and returned unchanged by ClientId.
        /// </summary>
        private readonly Guid _guid = Guid.NewGuid();
        /// <summary>
        /// US English culture. RecordParser uses it so price columns parse with '.' as the decimal
        /// separator whatever the system locale is.
        /// </summary>
        public static CultureInfo ciUS = new CultureInfo("en-us");

        /// <summary>
        /// Tells OnHistoryData how to merge a reply. DefaultSymbolChange replaces the primary
        /// symbol; NewSecondarySymbol and GranularityChange clear and reload; MoreHistory prepends
        /// older bars.
        /// </summary>
        private enum HistoryType
        {
            MoreHistory,
            DefaultSymbolChange,
            NewSecondarySymbol,
            GranularityChange
        }

        /// <summary>
        /// Win32 INI reader. It returns the integer stored under a section and key in the named
        /// file, or nDefault when the key is missing. HandleSettingChange uses it for the precision
        /// setting.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        static extern uint GetPrivateProfileInt(string lpAppName, string lpKeyName, Int32 nDefault, string lpFileName);

        // Constructor
        public MainWindow()
        {
            
            // Any exception from building the XAML or merging the language dictionary is only
            // written to the console, and the indicator combobox setup below still runs.
            try
            {
                InitializeComponent();
                // Which dictionary gets merged depends on the value _strLang holds at the moment
                // of this call.
                SetLanguageDictionary(this);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }

            // populate the indicator combobox
            var indicatorQuery =
                from indicator in StockChartX_IndicatorsParameters.Indicators
                where indicator.IndicatorType != ModulusFE.IndicatorType.CustomIndicator
                orderby indicator.IndicatorRealName
                select indicator;

            // Replaces each indicator's display name with the localized resource of the same key.
            // A name with no resource is logged and kept as it is. These are the shared indicator
            // objects, so the renaming changes them in place.
            foreach (var item in indicatorQuery)
            {
                if (TryFindResource(item.IndicatorRealName) != null)
                    item.IndicatorRealName = TryFindResource(item.IndicatorRealName).ToString();
                else
                    Console.WriteLine("Missing: " + item.IndicatorRealName);
            }
            // The LINQ query is deferred. The combobox enumerates it again and sorts by
            // IndicatorRealName at that point, so the list ends up ordered by the translated
            // names, not the original ones.
            this.cmbIndicators.ItemsSource = indicatorQuery;
            // Preselects the first indicator so the Add Indicator button always has a selection to
            // work with.
            this.cmbIndicators.SelectedIndex = 0;
        }

        // load the language dictionary
        public void SetLanguageDictionary(System.Windows.Window wnd)
        {
            // Any _strLang value other than "POR" or "CHI", including empty, selects the default
            // dictionary. Each call adds another merged dictionary to the window, and FindResource
            // looks up the localized strings there.
            ResourceDictionary rd = new ResourceDictionary();

            
                if (_strLang == "POR")
                    rd.Source = new Uri("..\\Dictionaries\\Dictionary.pt-BR.xaml", UriKind.Relative);
                else if (_strLang == "CHI")
                    rd.Source = new Uri("..\\Dictionaries\\Dictionary.zh-CHS.xaml", UriKind.Relative);
                else
                    rd.Source = new Uri("..\\Dictionaries\\Dictionary.xaml", UriKind.Relative);
                // Merging into the window's resources is what lets the later FindResource and
                // TryFindResource calls resolve the granularity and indicator names.
                wnd.Resources.MergedDictionaries.Add(rd);

        }



        //  general error
        void HandleError(string strErr)
        {
            MessageBox.Show(strErr, "Error");
        }

        //  window initialized
        void Window_Initialized(object sender, EventArgs e)
        {
            
            // Each argument is either "/Key:Value" or "/Flag". For example, "/ServerPort:5000"
            // sets the port to 5000 and "/Layout:abc" sets the layout to "abc.xml". An argument
            // with more than one colon splits into more than two parts and matches neither branch,
            // and int.Parse throws on a non-numeric value.
            if (App.m_strArgs!=null && App.m_strArgs.Count()>0)
            {
                foreach (string s in App.m_strArgs)
                {
                    string[] value = s.Split(':');
                    if (value != null)
                    {
                        if (value.Length == 2)
                        {
                            string key = value[0];
                            string val = value[1];
                            if (key.Equals("/ServerPort")) _nServerPort = int.Parse(val);
                            else if (key.Equals("/AppID")) _nAppID = int.Parse(val);
                            else if(key.Equals("/Layout")) _strLayout = val + ".xml";
                            else if(key.Equals("/Sym")) _strSymbolArg = val;
                            else if(key.Equals("/Group")) _stockChartX.LinkGroup = int.Parse(val);
                            else if(key.Equals("/Lang")) _strLang = val;
                        }
                        else if (value.Length==1)
                        {
                            string key = value[0];
                            // Flags with no value: /Demo and /Delay only add prefixes to the title
                            // in UpdateTitle, and _bDelay is also what MktDelay reports.
                            if (key.Equals("/Demo")) _bDemo = true;
                            else if (key.Equals("/Delay")) _bDelay = true;
                        }
                    }
                }
            }
            // With no layout or no AppID the layout becomes workspace.xml, so a /Layout switch
            // only takes effect together with a nonzero /AppID.
            if (string.IsNullOrEmpty(_strLayout) || _nAppID == 0)
                _strLayout = "workspace.xml";

            // Counts running processes with the same executable name, this one included. With no
            // AppID and another instance already running, the window opens at a manual position
            // and nothing is loaded here. Otherwise the layout's LX_DATASERIES part is loaded now,
            // before InitChart runs.
            int nProcessCount = (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location))).Count();
            if (_nAppID == 0 && nProcessCount > 1)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
            }
            else
            {
                _stockChartX.LoadFile(_strLayout, _nAppID, ModulusFE.StockChartX.SerializationTypeEnum.LX_DATASERIES);

            }
        }

        //  window loaded
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InitChart has to run first, so that the panels and the data feed exist before
            // precision is applied and a symbol is requested. The starting symbol is the /Sym
            // argument if given, then the symbol restored from the layout, and otherwise the
            // change-symbol dialog.
            InitChart();
            HandleSettingChange();
            if (_dataFeed == null)
                return;
            if (!string.IsNullOrEmpty(_strSymbolArg))
            {
                ChangePrimarySymbol(_strSymbolArg, true);
            }
            else if (!string.IsNullOrEmpty(_stockChartX.Symbol))
            {
                ChangePrimarySymbol(_stockChartX.Symbol, true);
            }
            else
            {
                // Passing null for sender and e is fine because the handler does not use either of
                // them.
                miChangeSym_Click(null, null);
            }            
        }

        // initialize the chart component
        private void InitChart()
        {

            // The list order must follow the numeric order of GranularityType. InitChart selects
            // the index given by (int)Granularity, and cbGranularity_SelectionChanged casts
            // SelectedIndex back to GranularityType.
            cmbGranularity.Items.Insert(0, this.FindResource("1 Minute").ToString());
            cmbGranularity.Items.Insert(1, this.FindResource("2 Minute").ToString());
            cmbGranularity.Items.Insert(2, this.FindResource("3 Minute").ToString());
            cmbGranularity.Items.Insert(3, this.FindResource("4 Minute").ToString());
            cmbGranularity.Items.Insert(4, this.FindResource("5 Minute").ToString());
            cmbGranularity.Items.Insert(5, this.FindResource("6 Minute").ToString());
            cmbGranularity.Items.Insert(6, this.FindResource("10 Minute").ToString());
            cmbGranularity.Items.Insert(7, this.FindResource("12 Minute").ToString());
            cmbGranularity.Items.Insert(8, this.FindResource("15 Minute").ToString());
            cmbGranularity.Items.Insert(9, this.FindResource("20 Minute").ToString());
            cmbGranularity.Items.Insert(10, this.FindResource("30 Minute").ToString());
            cmbGranularity.Items.Insert(11, this.FindResource("Hourly").ToString());
            cmbGranularity.Items.Insert(12, this.FindResource("Daily").ToString());
            cmbGranularity.Items.Insert(13, this.FindResource("Weekly").ToString());
            cmbGranularity.Items.Insert(14, this.FindResource("Monthly").ToString());

            // Clears the chart so the workspace loads below start from an empty chart.
            _stockChartX.ClearAll();

            // Without a server port there is no data feed, so setup stops here; _dataFeed stays
            // null and Window_Loaded asks for no symbol.
            if (_nServerPort == 0)
            {
                MessageBox.Show("ServerPort not specified", "Error");
                return;
            }
            // The feed gets the port and this window; the window is the IDataFeedClient whose On*
            // methods receive the data.
            _dataFeed = new StiDataFeed(_nServerPort, this);


            // Without an AppID only the options in workspace.xml are loaded. A LoadFile result of
            // 0 counts as success and leads to a fresh top panel with an empty symbol; any other
            // result falls back to LoadDefaultSettings.
            if (_nAppID == 0)       // none specified
            {
                if (_stockChartX.LoadFile("workspace.xml", _nAppID, ModulusFE.StockChartX.SerializationTypeEnum.OPTIONS_ONLY) == 0)
                {
                    _panelOHLC = _stockChartX.AddNewPanel(ChartPanel.PositionType.Top);
                    _panelOHLC.CloseBox = false;
                    _stockChartX.Symbol = "";
                }
                else
                {
                    LoadDefaultSettings();
                }
                _bInitializing = false;
            }
            else
            {
                // With an AppID, the custom layout's data series are tried first, and any nonzero
                // result falls back to workspace.xml. After that fallback the primary panel is the
                // one holding "<symbol>.last", or panel 0 when there is no symbol, and defaults
                // are used if both loads fail. When the custom layout loads, _panelOHLC is not set
                // here, so the null check below adds a top panel.
                if (string.IsNullOrEmpty(_strLayout)
                    // check if the specific .xml file loaded either
                    || _stockChartX.LoadFile(_strLayout, _nAppID, ModulusFE.StockChartX.SerializationTypeEnum.DATASERIES_ONLY) != 0)
                {
                    // use base workspace if custom workspace doesn't exist
                    if (_stockChartX.LoadFile("workspace.xml", _nAppID, ModulusFE.StockChartX.SerializationTypeEnum.DATASERIES_ONLY) == 0)
                    {
                        if (!string.IsNullOrEmpty(_stockChartX.Symbol))
                        {
                            _panelOHLC = _stockChartX.GetPanelBySeriesName(_stockChartX.Symbol + ".last");
                        }
                        else
                        {
                            _panelOHLC = _stockChartX.GetPanelByIndex(0);
                        }
                    }
                    else
                    {
                        LoadDefaultSettings();
                    }
                }
            }
            
            // Makes sure a primary panel exists before its precision is set further down.
            if (_panelOHLC == null) _panelOHLC = _stockChartX.AddNewPanel(ChartPanel.PositionType.Top);

            // Loads line studies from the same file that Shutdown saves them to.
            _stockChartX.LoadLineStudies("linestudies.xml");

            UpdateInfoPanelPositionMenuItems();
            
            // The selection is set before the handler is attached, so this first selection does
            // not send a history request.
            cmbGranularity.SelectedIndex = (int)_stockChartX.Granularity;
            cmbGranularity.SelectionChanged += cbGranularity_SelectionChanged;


            // Turns a null symbol into an empty one so that later comparisons and name building
            // such as Symbol + ".last" have a string to work with.
            if (_stockChartX.Symbol == null)
            {
                _stockChartX.Symbol = "";
            }

            // dont allow user to close primary panel
            _stockChartX.PanelsCollection.ElementAt(0).CloseBox = false;

            
            // Volume values are shown divided by 1000 with the K postfix letter, and up/down
            // volume colors are used.
            _stockChartX.VolumePostfixLetter = "K";
            _stockChartX.VolumeDivisor = 1000;
            _stockChartX.RightChartSpace = 5;
            _stockChartX.UseVolumeUpDownColors = true;
            _stockChartX.Melt();
            _stockChartX.MaxVisibleRecords = 100000;
            _stockChartX.OptimizePainting = true;
            _stockChartX.ShowAnimations = true;
            _stockChartX.LineStudyPropertyDialogBackground = Brushes.Black;
            _stockChartX.UseVolumeUpDownColors = true;
            _stockChartX.YGridStepType = YGridStepType.Minor;
            // The primary panel takes the current precision; HandleSettingChange later overwrites
            // this on every panel with the INI value.
            _panelOHLC.YAxisScalePrecision = _nPrecision;
            _stockChartX.CrossHairsStroke = new SolidColorBrush(Colors.White);

            UpdatePriceStyleMenu();

            // A timer is started only for refresh rates other than live (3). Rate 0 ticks every
            // 3333 ms and rate 1 every 6666 ms; any other value keeps the System.Timers.Timer
            // default of 100 ms. Elapsed fires on a thread-pool thread, and its handler only
            // writes to the console.
            if (_stockChartX.RefreshRate != 3/*live update*/)
            {
                _timerTickRefresh = new System.Timers.Timer();
                _timerTickRefresh.Elapsed += _timerTickRefresh_Elapsed;

                switch (_stockChartX.RefreshRate)
                {
                    case 0: /*Slow*/
                        _timerTickRefresh.Interval = 3333;
                        break;
                    case 1: /*Medium*/
                        _timerTickRefresh.Interval = 6666;
                        break;
                }
                _timerTickRefresh.Start();
                
            }
            
            _stockChartX.Update();    
        }

        /// <summary>
        /// The field is static, so all MainWindow instances in the process share it, and each
        /// InitChart call with a non-live rate replaces it.
        /// </summary>
        static System.Timers.Timer _timerTickRefresh = null;
        private void _timerTickRefresh_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("refresh timer elapsed");
        }
        /// <summary>
        /// Reports the chart's current link group to the base through the feed.
        /// </summary>
        public void OnIdentifyMsg()
        {
            _dataFeed.SendLinkGroupToBase(_stockChartX.LinkGroup);
        }

        // default chart settings
        private void LoadDefaultSettings()
        {
            // Each call adds a new top panel, which is why the callers invoke it only after
            // ClearAll or after a failed workspace load. The standard price style is applied
            // through the menu handler so that the menu checkmarks are refreshed too.
            _panelOHLC = _stockChartX.AddNewPanel(ChartPanel.PositionType.Top);
            _panelOHLC.CloseBox = false;
            _panelOHLC.YAxisScalePrecision = _nPrecision;
            _stockChartX.ShowCandleOutlineColors = true;
            _stockChartX.InfoPanelLabelsForeground = Brushes.White;
            _stockChartX.InfoPanelLabelsBackground = Brushes.Black;
            _stockChartX.InfoPanelValuesForeground = Brushes.White;
            _stockChartX.InfoPanelValuesBackground = Brushes.Black;
            _stockChartX.InfoPanelPosition = InfoPanelPositionEnum.Static;
            _stockChartX.Antialiasing = false;
            _stockChartX.SeriesType = SeriesTypeEnum.SeparateLinesGraph;
            RestoreDefaultColors();
            _stockChartX.XGrid = true;
            miPriceStyle_Click(psStandard, null);
        }

        /// <summary>
        /// Parses one comma-separated bar. Column 0 is skipped, column 1 is a yyyyMMdd date,
        /// columns 2 to 5 are open, high, low and close parsed with US culture, and column 6 is an
        /// Int32 volume parsed with the current culture. An empty or null line throws
        /// ArgumentNullException, and fewer than seven columns throws IndexOutOfRangeException.
        /// </summary>
        private BarData RecordParser(string line)
        {
            if (string.IsNullOrEmpty(line)) throw new ArgumentNullException("line");
            var columns = line.Split(',');
            return new BarData
            {
                TradeDate = new DateTime(Convert.ToInt32(columns[1].Substring(0, 4)), Convert.ToInt32(columns[1].Substring(4, 2)), Convert.ToInt32(columns[1].Substring(6, 2))),
                OpenPrice = Convert.ToDouble(columns[2], ciUS),
                HighPrice = Convert.ToDouble(columns[3], ciUS),
                LowPrice = Convert.ToDouble(columns[4], ciUS),
                ClosePrice = Convert.ToDouble(columns[5], ciUS),
                Volume = Convert.ToInt32(columns[6])
            };
        }

        /// <summary>
        /// Parses a number with invariant culture and NumberStyles.Float, returning null instead of
        /// throwing. For example, "1.5" gives 1.5, "1e3" gives 1000, and "1,5" or "abc" gives null,
        /// because Float does not allow thousands separators.
        /// </summary>
        private static double? ParseNullDouble(string s)
        {
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            else
            {
                return null;
            }
        }


        // change chart symbol
        private void miChangeSym_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the current symbol. Cancel returns false and changes nothing;
            // otherwise the untrimmed text goes to ChangePrimarySymbol and is broadcast to the
            // link group.
            EditChartDlg eDlg = new EditChartDlg();
            eDlg.Owner = _stockChartX.OwnerWindow;
            if (_stockChartX.Symbol != null)
                eDlg.tbSym.SelectedText = _stockChartX.Symbol;
            if (eDlg.ShowDialog() == false)
                return;
            ChangePrimarySymbol(eDlg.tbSym.Text, true);
        }

        // add chart symbol
        private void miAddSym_Click(object sender, RoutedEventArgs e)
        {
            EditChartDlg eDlg = new EditChartDlg();
            eDlg.Owner = _stockChartX.OwnerWindow;
            eDlg.Title = "Add Symbol";
            if (eDlg.ShowDialog() == false)
                return;

            // Blank input is rejected after trimming.
            string strSym = eDlg.tbSym.Text.Trim();
            if (string.IsNullOrEmpty(strSym)) return;

            // Called before each history request; OnHistoryData calls RestoreScrollBarPosition
            // once the reply's bars have been appended.
            _stockChartX.UpdateScrollbarHistory();

            // A symbol counts as already charted when a "<symbol>.last" series exists.
            if (_stockChartX.GetSeriesByName(strSym + ".last") != null)
            {
                MessageBox.Show("This symbol already exists", "Cannot add symbol", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // AddNewPanel returns null when there is no room left, and nothing is added in that
            // case.
            var panel = _stockChartX.AddNewPanel();
            if (panel == null)
            {
                MessageBox.Show("The chart doesn't have enough space for a new panel. Please remove some or resize existing panels.", "Not enough space", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            panel.YAxisScalePrecision = _nPrecision;
            // The empty OHLCV series is created on the new panel, left-aligned, before any data
            // arrives; the history reply fills it.
            _stockChartX.AddOHLCVSeries(strSym, panel.Index, ScaleAlignmentTypeEnum.Left);
            _stockChartX.Update();

            // The request kind is set first, so that OnHistoryData handles the reply as
            // NewSecondarySymbol. That path unsubscribes everything, clears all series data, loads
            // this symbol and then re-requests history for every other ".last" series.
            _historyRequest = HistoryType.NewSecondarySymbol;
            _dataFeed.RequestHistory(new HistoryRequest
            {
                BarCount = _initialVisibleRecords,
                BarSize = 1,
                TickCompression = _stockChartX.TickCompressionType,
                Period = _stockChartX.TickPeriodicity,
                Symbol = strSym,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                Ticket = HistoryTicket.Blank
            });
        }

        /// <summary>
        /// Refuses any symbol the feed already has subscribed, including the current primary
        /// symbol. bSend is false for changes that come from link messages or mouse clicks in link
        /// mode, so those changes are not sent back to the group.
        /// </summary>
        private void ChangePrimarySymbol(string strSym, bool bSend)
        {
            if (_dataFeed.IsSubscribed(strSym))
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnWindow(this);
                MessageBox.Show("Cannot add symbol, symbol is already subscribed", "Info");
                return;
            }

            _stockChartX.UpdateScrollbarHistory();

            // The old primary symbol is unsubscribed only when there is one and it differs from
            // the new one.
            if (!string.IsNullOrEmpty(_stockChartX.Symbol) && strSym != _stockChartX.Symbol)
            {
                _dataFeed.Unsubscribe(_stockChartX.Symbol);
            }

            _historyRequest = HistoryType.DefaultSymbolChange;
            // Recording the expected symbol lets OnStockInfo recognize its info and update the
            // title.
            _strExpectedSymbol = strSym;
            _dataFeed.RequestHistory(new HistoryRequest
            {
                BarCount = _initialVisibleRecords,
                BarSize = 1,
                TickCompression = _stockChartX.TickCompressionType,
                Period = _stockChartX.TickPeriodicity,
                Symbol = strSym,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                Ticket = HistoryTicket.Blank
            });
            // The change is broadcast only when the chart belongs to a positive link group and the
            // caller asked for it.
            if (_stockChartX.LinkGroup > 0)
            {
                if (bSend)
                {
                    _dataFeed.SendLinkSymbolChange(strSym, _stockChartX.LinkGroup);
                }
            }
        }

        int GetMinChartItems()
        {
            // Returns a fixed item count.
            return 300;
        }

        // add indicator
        private void btnAddIndicator_Click(object sender, RoutedEventArgs e)
        {
            // Combobox items are the IndicatorParameters objects from the constructor's query; the
            // as cast gives null for anything else.
            StockChartX_IndicatorsParameters.IndicatorParameters item = cmbIndicators.SelectedItem as StockChartX_IndicatorsParameters.IndicatorParameters;
            if (item == null)
            {
                MessageBox.Show("Could not get indicator");
                return;
            }

            if (item.IndicatorType == IndicatorType.CustomIndicator)
            {
                MessageBox.Show("Custom indicator can't be added via this. Use menu point [Data/Add Custom Indicator]", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The indicator is created and then the user is asked for its parameters, and
            // cancelling stops there. It is added only when it has a key and AddIndicator accepts
            // it, after which its panel takes the current precision.
            Indicator indicator = _stockChartX.CreateIndicator(item.IndicatorType, item.IndicatorShortName, _stockChartX, true);
            if (!indicator.GetUserInput(false)) return;

            if (indicator.IndicatorKey != null && _stockChartX.AddIndicator(indicator))
            {
                indicator.Panel.YAxisScalePrecision = _nPrecision;
            }
        }

        /// <summary>
        /// Clears every price-style item and then checks the one matching the chart's PriceStyle; a
        /// style without a menu item leaves all of them unchecked.
        /// </summary>
        private void UpdatePriceStyleMenu()
        {
            psStandard.IsChecked = false;
            psKagi.IsChecked = false;
            psCandleVolume.IsChecked = false;
            psEquiVolume.IsChecked = false;
            psEquiVolumeShadow.IsChecked = false;
            psHeikinAshi.IsChecked = false;
            psRenko.IsChecked = false;
            pfPointAndFigure.IsChecked = false;
            psThreeLineBreak.IsChecked = false;

            switch (_stockChartX.PriceStyle)
            {
                case PriceStyleEnum.Standard:
                    psStandard.IsChecked = true;
                    break;
                case PriceStyleEnum.Kagi:
                    psKagi.IsChecked = true;
                    break;
                case PriceStyleEnum.CandleVolume:
                    psCandleVolume.IsChecked = true;
                    break;
                case PriceStyleEnum.EquiVolume:
                    psEquiVolume.IsChecked = true;
                    break;
                case PriceStyleEnum.EquiVolumeShadow:
                    psEquiVolumeShadow.IsChecked = true;
                    break;
                case PriceStyleEnum.HeikinAshi:
                    psHeikinAshi.IsChecked = true;
                    break;
                case PriceStyleEnum.Renko:
                    psRenko.IsChecked = true;
                    break;
                case PriceStyleEnum.PointAndFigure:
                    pfPointAndFigure.IsChecked = true;
                    break;
                case PriceStyleEnum.ThreeLineBreak:
                    psThreeLineBreak.IsChecked = true;
                    break;
            }

        }

        // price style menu
        private void miPriceStyle_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag chooses the style, and an unknown tag falls back to Standard.
            // The volume series is found as "<symbol>.volume" and is thickened to 2 for the two
            // EquiVolume styles when it exists.
            string strStyle = ((MenuItem)sender).Tag.ToString();
            PriceStyleEnum priceStyle = PriceStyleEnum.Standard;

            var volumeSeries = _stockChartX.GetSeriesByName(_stockChartX.Symbol + ".volume");

            switch (strStyle)
            {
                case "standard":
                    priceStyle = PriceStyleEnum.Standard;
                    break;

                case "kagi":
                    priceStyle = PriceStyleEnum.Kagi;

                    // Style parameters are set by index before the style itself is assigned, so
                    // the new style starts with them.
                    _stockChartX.SetPriceStyleParam(0, 0);
                    _stockChartX.SetPriceStyleParam(1, 1);
                    break;

                case "equivolume":
                    priceStyle = PriceStyleEnum.EquiVolume;
                    if (volumeSeries != null) volumeSeries.StrokeThickness = 2;
                    break;
                case "candlevolume":
                    priceStyle = PriceStyleEnum.CandleVolume;
                    break;
                case "equivolumeshadow":
                    priceStyle = PriceStyleEnum.EquiVolumeShadow;
                    if (volumeSeries != null) volumeSeries.StrokeThickness = 2;
                    break;
                case "pointandfigure":
                    priceStyle = PriceStyleEnum.PointAndFigure;

                    _stockChartX.SetPriceStyleParam(0, 0);
                    _stockChartX.SetPriceStyleParam(1, 3);
                    break;

                case "renko":
                    priceStyle = PriceStyleEnum.Renko;

                    _stockChartX.SetPriceStyleParam(0, 1);
                    break;

                case "threelinebreak":
                    priceStyle = PriceStyleEnum.ThreeLineBreak;

                    _stockChartX.SetPriceStyleParam(0, 3.0);
                    break;

                case "heikinashi":
                    priceStyle = PriceStyleEnum.HeikinAshi;
                    break;
            }

            // The style is assigned before the menu refresh, so the checkmarks follow the chart's
            // actual PriceStyle.
            _stockChartX.PriceStyle = priceStyle;
            UpdatePriceStyleMenu();


            _stockChartX.Update();
        }

        // bar style menu
        private void bsStandard_Click(object sender, RoutedEventArgs e)
        {
            // The three bar-style items act as a radio group by Tag. "linear" gives LinearGraphs,
            // "standard" gives StandardBarsGraph, and "candlestick" or any other tag gives
            // SeparateLinesGraph.
            string strStyle = ((MenuItem)sender).Tag.ToString();
            bsStandard.IsChecked = (strStyle == "standard");
            bsCandleStick.IsChecked = (strStyle == "candlestick");
            bsLinear.IsChecked = (strStyle == "linear");

            SeriesTypeEnum seriesStyle;
            if (bsLinear.IsChecked)
                seriesStyle = SeriesTypeEnum.LinearGraphs;
            else if (bsStandard.IsChecked)
                seriesStyle = SeriesTypeEnum.StandardBarsGraph;
            else
                seriesStyle = SeriesTypeEnum.SeparateLinesGraph;

            _stockChartX.SeriesType = seriesStyle;
            _stockChartX.Update();
        }

        // darvas boxes
        private void darvasBoxes_Click(object sender, RoutedEventArgs e)
        {
            // The item's check mark is toggled by hand and then copied to the chart property.
            MenuItem mi = (MenuItem)sender;
            mi.IsChecked = !mi.IsChecked;
            _stockChartX.DarvasBoxes = mi.IsChecked;
        }

        private void showGridLines_Click(object sender, RoutedEventArgs e)
        {
            // The showxlines item toggles the X grid, and any other sender toggles the Y grid.
            if (sender == showxlines)
                _stockChartX.XGrid = !_stockChartX.XGrid;
            else
                _stockChartX.YGrid = !_stockChartX.YGrid;
            _stockChartX.Update();
        }

        // antialiasing
        private void antialiasing_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            mi.IsChecked = !mi.IsChecked;
            _stockChartX.Antialiasing = mi.IsChecked;
        }

        private void threeDStyle_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.ThreeDStyle = !_stockChartX.ThreeDStyle;
        }

        private void miShowCrossHairs_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.CrossHairs = !_stockChartX.CrossHairs;
        }

        private void miVolumeDepthBars_Click(object sender, RoutedEventArgs e)
        {
            ChartPanel panel = _stockChartX.GetPanelByIndex(0);
            // Switches the side volume depth bars of panel 0 between 0 and 5.
            panel.SideVolumeDepthBars = (panel.SideVolumeDepthBars == 0) ? 5 : 0;
        }

        private void miHeatMap_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.AddHeatMapPanel();
        }

        // add trend line
        private void miLineStudyByCode_Click(object sender, RoutedEventArgs e)
        {
            // Creates a red trend line keyed by a new Guid and places it using the range of the
            // "<symbol>.open" series. With a min of 20 and a max of 30, it runs from y 22.5 at x
            // 2.5 to y 27.5 at x RecordCount-2. The study is created before the series lookup, so
            // it exists even when the method returns early.
            TrendLine lineStudy = (TrendLine)_stockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.TrendLines, Guid.NewGuid().ToString(), Brushes.Red, 0);
            Series highSeries = _stockChartX.GetSeriesByName(_stockChartX.Symbol + ".open");
            if (highSeries == null)
                return;
            double dMin = highSeries.Min;
            double dMax = highSeries.Max;
            lineStudy.SetXYValues(2.5, dMin + ((dMax - dMin) * 0.25), _stockChartX.RecordCount - 2, dMin + ((dMax - dMin) * 0.75));
            lineStudy.WatchAble = true;
        }

        // add line study
        private void AddLineStudy(object sender, RoutedEventArgs e)
        {
            // The menu item's Name picks the study; a picture's path goes to the study with it.
            LineStudy.StudyTypeEnum studyType;
            // args stays null for every study except the image, which gets the chosen file path as
            // its single argument.
            object[] args = null;
            // The menu item's Name picks the study type, and an unmatched name returns without
            // creating anything.
            switch (((MenuItem)sender).Name)
            {
                case "lsEllipse":
                    studyType = LineStudy.StudyTypeEnum.Ellipse;
                    break;
                case "lsRectangle":
                    studyType = LineStudy.StudyTypeEnum.Rectangle;
                    break;
                case "lsErrorChannel":
                    studyType = LineStudy.StudyTypeEnum.ErrorChannel;
                    break;
                case "lsFibonacciArcs":
                    studyType = LineStudy.StudyTypeEnum.FibonacciArcs;
                    break;
                case "lsFibonacciFan":
                    studyType = LineStudy.StudyTypeEnum.FibonacciFan;
                    break;
                case "lsFibonacciRetracements":
                    studyType = LineStudy.StudyTypeEnum.FibonacciRetracements;
                    break;
                case "lsFibonacciTimeZones":
                    studyType = LineStudy.StudyTypeEnum.FibonacciTimeZones;
                    break;
                case "lsGannFan":
                    studyType = LineStudy.StudyTypeEnum.GannFan;
                    break;
                case "lsQuandrantLines":
                    studyType = LineStudy.StudyTypeEnum.QuadrantLines;
                    break;
                case "lfRaffRegression":
                    studyType = LineStudy.StudyTypeEnum.RaffRegression;
                    break;
                case "lsTironeLevels":
                    studyType = LineStudy.StudyTypeEnum.TironeLevels;
                    break;
                case "lsSpeedLines":
                    studyType = LineStudy.StudyTypeEnum.SpeedLines;
                    break;
                case "lsTrendLine":
                    studyType = LineStudy.StudyTypeEnum.TrendLines;
                    break;
                case "lsHorizontalLine":
                    studyType = LineStudy.StudyTypeEnum.HorizontalLine;
                    break;
                case "lsVertical":
                    studyType = LineStudy.StudyTypeEnum.VerticalLine;
                    break;
                case "lsStaticText":
                    studyType = LineStudy.StudyTypeEnum.StaticText;
                    break;
                case "miImageFromFile":
                    OpenFileDialog ofDlg = new OpenFileDialog();
                    ofDlg.Filter = "Images (*.png; *.jpg; *.jpeg; *.gif; *.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp";
                    ofDlg.RestoreDirectory = true;
                    // Cancelling the file dialog creates no study.
                    if (ofDlg.ShowDialog() != true)
                        return;
                    studyType = LineStudy.StudyTypeEnum.ImageObject;
                    args = new object[] { ofDlg.FileName };
                    break;
                default:
                    return;
            }

            // Each study gets a new Guid key and a red brush.
            _stockChartX.CreateLineStudy(studyType, Guid.NewGuid().ToString(), Brushes.Red, 0, args);
        }

        // display titles
        private void miDisplayPanelTitles_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.DisplayTitles = !_stockChartX.DisplayTitles;
        }


        private DateTime _lastTickTimeStamp;
        /// <summary>
        /// Each read adds one second to the stored stamp and returns it, so reading the property
        /// changes state. It starts from the default DateTime.
        /// </summary>
        private DateTime NextTickTimeStamp
        {
            get { return (_lastTickTimeStamp = _lastTickTimeStamp.AddSeconds(1)); }
        }

        private double NextTickValue
        {
            get
            {
                // Random.Next's upper bound is exclusive, so the integer part is 20 to 29; it is
                // then moved up or down by less than 0.01. For example, 24 gives a value between
                // 23.99 and 24.01.
                double dValue = _r.Next(20, 30);

                // add decimals
                if (_r.NextDouble() > 0.5)
                    dValue += _r.NextDouble() * 0.01;
                else
                    dValue -= _r.NextDouble() * 0.01;

                return dValue;
            }
        }

        private double NextTickVolume
        {
            get
            {
                // A random volume from 8000 to 19999.
                return _r.Next(8000, 20000);
            }
        }

        //  add symbol object
        private void AddSymbolObject(object sender, RoutedEventArgs e)
        {
            SymbolType symType;
            // The Tag maps to a buy, sell, exit-short or exit-long marker; any other tag adds
            // nothing. Each marker gets a new Guid key.
            string strSymType = ((MenuItem)sender).Tag.ToString();
            switch (strSymType)
            {
                case "buy":
                    symType = SymbolType.Buy;
                    break;
                case "sell":
                    symType = SymbolType.Sell;
                    break;
                case "exitshort":
                    symType = SymbolType.ExitShort;
                    break;
                case "exitlong":
                    symType = SymbolType.ExitLong;
                    break;
                default:
                    return;
            }

            _stockChartX.AddSymbolObject(symType, Guid.NewGuid().ToString());
        }

        // series before delete event
        private void stockChartX_SeriesBeforeDelete(object sender, StockChartX.SeriesBeforeDeleteEventArgs e)
        {
            // When a series of the Last OHLC type is about to be deleted, its series name is
            // unsubscribed from the feed.
            if (e.Series.OHLCType == SeriesTypeOHLC.Last)
            {
                _dataFeed.Unsubscribe(e.Series.Name);
            }
        }

        // line studies before delete event
        private void stockChartX_LineStudyBeforeDelete(object sender, ModulusFE.StockChartX.LineStudyBeforeDeleteEventArgs e)
        {
            // The chart's context menu is cleared whenever a line study is about to be deleted.
            _stockChartX.ContextMenu = null;
        }

        //  reset chart y scale
        private void miResetPanelMinMax_Click(object sender, RoutedEventArgs e)
        {
            // Resets the Y scale of panel 0 only.
            _stockChartX.ResetYScale(0);
        }

        private void InfoPanelPosition_Click(object sender, RoutedEventArgs e)
        {
            // An unknown Tag leaves the position as it was, but the menu checks are still
            // refreshed.
            string strPos = ((MenuItem)sender).Tag.ToString();
            switch (strPos)
            {
                case "follow":
                    _stockChartX.InfoPanelPosition = InfoPanelPositionEnum.Follow;
                    break;
                case "static":
                    _stockChartX.InfoPanelPosition = InfoPanelPositionEnum.Static;
                    break;
            }
            UpdateInfoPanelPositionMenuItems();
            _stockChartX.Update();
        }

        private void UpdateInfoPanelPositionMenuItems()
        {
            // Both items are set from the chart's current value, so at most one of them shows a
            // check.
            miInfoPanelPosition_follow.IsChecked = (_stockChartX.InfoPanelPosition == InfoPanelPositionEnum.Follow);
            miInfoPanelPosition_static.IsChecked = (_stockChartX.InfoPanelPosition == InfoPanelPositionEnum.Static);
        }

        // trend line penetration
        private void _stockChartX_TrendLinePenetration(object sender, StockChartX.TrendLinePenetrationArgs e)
        {
            
        }

        // line study key down
        private void _stockChartX_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes, and Escape deselects, the first selected line study found across the
            // panels. The break limits each key press to one study.
            if (e.Key == Key.Delete)
            {
                foreach (var p in _stockChartX.PanelsCollection)
                {
                    if (p.LineStudySelected != null && p.LineStudySelected.Selected)
                    {
                        _stockChartX.RemoveObject(p.LineStudySelected);
                        break;
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                foreach (var p in _stockChartX.PanelsCollection)
                {
                    if (p.LineStudySelected != null && p.LineStudySelected.Selected)
                    {
                        p.LineStudySelected.Selected = false;
                        break;
                    }
                }
            }
        }

        private void miColorForeground_Click(object sender, RoutedEventArgs e)
        {
            // The OnOK handler applies the chosen color, and Update runs after the dialog closes
            // whether or not OK was pressed. The current brush is read as a SolidColorBrush, which
            // RestoreDefaultColors and this handler both store.
            ColorDialog dlg = new ColorDialog 
            { 
                Owner = this, 
                CurrentColor = ((SolidColorBrush)_stockChartX.FontForeground).Color
            };

            dlg.OnOK += delegate(object o, EventArgs args) {
                _stockChartX.FontForeground = new SolidColorBrush(dlg.CurrentColor);
            };
            dlg.Title = "Axis Label Color";
            dlg.ShowDialog();
            _stockChartX.Update();
        }

        private void miColorGrid_Click(object sender, RoutedEventArgs e)
        {
            ColorDialog dlg = new ColorDialog { 
                Owner = this,
                CurrentColor = ((SolidColorBrush)_stockChartX.GridStroke).Color 
            };

            dlg.OnOK += delegate(object o, EventArgs args) {
                _stockChartX.GridStroke = new SolidColorBrush(dlg.CurrentColor);
            };
            dlg.Title = "Grid Color";
            dlg.ShowDialog();
            _stockChartX.Update();
        }

        private void miInfoPanelBackground_Click(object sender, RoutedEventArgs e)
        {
            ColorDialog dlg = new ColorDialog {
                Owner = this,
                CurrentColor = ((SolidColorBrush)_stockChartX.InfoPanelLabelsBackground).Color
            };

            // One chosen color is applied to both the labels background and the values background
            // of the info panel.
            dlg.OnOK += delegate(object o, EventArgs args) {
                _stockChartX.InfoPanelLabelsBackground = new SolidColorBrush(dlg.CurrentColor);
                _stockChartX.InfoPanelValuesBackground = new SolidColorBrush(dlg.CurrentColor);
            };
            dlg.Title = "Info Panel Background";
            dlg.ShowDialog();
            _stockChartX.Update();
        }

        private void miChartBackground_Click(object sender, RoutedEventArgs e)
        {
            BackgroundColorDlg dlg = new BackgroundColorDlg { Owner = this,
                BackgroundColor = _stockChartX.Background };
            bool? bResult = dlg.ShowDialog();
            // The background is applied only when the dialog returned true.
            if (bResult.HasValue && bResult.Value == true)
            {
                _stockChartX.Background = dlg.BackgroundColor;
            }
        }

        private void miColorScrollbar_Click(object sender, RoutedEventArgs e)
        {
            // The color is applied through OnOK; there is no Update call after this dialog.
            ColorDialog dlg = new ColorDialog { Owner = this };
            dlg.OnOK += delegate(object o, EventArgs args)
            {
                _stockChartX.ScrollbarColor = new SolidColorBrush(dlg.CurrentColor);
            };
            dlg.CurrentColor = ((SolidColorBrush)_stockChartX.ScrollbarColor).Color;
            dlg.Title = "Scrollbar Color";
            dlg.ShowDialog();
        }

        private void _stockChartX_ChartPanelBeforeClose(object sender, ModulusFE.StockChartX.ChartPanelBeforeCloseEventArgs e)
        {
            
        }

        private void _stockChartX_IndicatorDoubleClick(object sender, ModulusFE.StockChartX.IndicatorDoubleClickEventArgs e)
        {
            
        }

        // save workspace and exit
        private void miExitApp_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which calls Shutdown.
            this.Close();
        }

        /// <summary>
        /// Lets the feed close the window through the same Closing and Shutdown path.
        /// </summary>
        public void OnClose()
        {
            this.Close();
        }
        // window closing
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Shutdown();
        }
        private void Shutdown()
        {
            // Symbol is never null once InitChart has run, so saving normally happens here.
            // Subscriptions are dropped only while the feed reports _bActive. Data series go to
            // workspace.xml under the current AppID through SaveThreadSafe, and line studies go to
            // linestudies.xml.
            if (_stockChartX.Symbol != null)
            {
                if (_dataFeed != null && _dataFeed._bActive)
                {
                    _dataFeed.UnsubscribeAll();
                }
                _stockChartX.UpdateScrollbarHistory();

                if (SaveThreadSafe("workspace.xml", _nAppID, ModulusFE.StockChartX.SerializationTypeEnum.DATASERIES_ONLY) != 0)
                {
                    MessageBox.Show("Error saving workspace", "Error");
                }
                _stockChartX.SaveLineStudies("linestudies.xml");
            }
            // The feed is shut down after the save and the chart is cleared last.
            if (_dataFeed != null && _dataFeed._bActive)
            {
                _dataFeed.Shutdown();
            }
            _stockChartX.ClearAll();
        }

        // save as image menu
        private void miSaveAsImage_Click(object sender, RoutedEventArgs e)
        {
            // The current directory is captured before the dialog and restored after saving,
            // because a file dialog can change it and later relative paths such as workspace.xml
            // depend on it.
            string strLocalWorkingDir = System.IO.Directory.GetCurrentDirectory();
            SaveFileDialog sfDlg = new SaveFileDialog();
            sfDlg.Filter = "PNG (*.png)|*.png|JPEG (*.jpg; *.jpeg)|*.jpg;*.jpeg|" +
                "CompuServe GIF (*.gif)|*.gif|" +
                "Bitmap (*.bmp)|*.bmp";
            if (sfDlg.ShowDialog() == false)
                return;

            _stockChartX.SaveAsImage(sfDlg.FileName);
            Directory.SetCurrentDirectory(strLocalWorkingDir);
            MessageBox.Show("Saved image to \"" + sfDlg.FileName + "\"", "Image Saved");
        }

        // restore default settings
        private void miRestoreDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            // Needs a data feed. It drops every subscription, empties the chart and symbol, resets
            // the title, rebuilds the default panel and colors, and then asks for a symbol.
            _dataFeed.UnsubscribeAll();
            _stockChartX.ClearAll();
            _stockChartX.Symbol = "";
            this.Title = "Chart";
            LoadDefaultSettings();
            miChangeSym_Click(null, null);

            
        }

        // bar color
        private void miBarColor_Click(object sender, RoutedEventArgs e)
        {
            // Applies an AliceBlue brush through BarBrush with the argument 10, then redraws.
            _stockChartX.BarBrush(10, Brushes.AliceBlue);
            _stockChartX.Update();
        }

        // candle outlines
        private void miCandleOutlineColors_Click(object sender, RoutedEventArgs e)
        {
        }

        // update candle outlines menu
        private void UpdateCandleOutlineColors()
        {
            // The 3D style stays on unless the price style is Standard and candle outline colors
            // are shown.
            if (_stockChartX.PriceStyle != PriceStyleEnum.Standard)
            {
                _stockChartX.ThreeDStyle = true;
            }
            else if (_stockChartX.ShowCandleOutlineColors)
            {
                _stockChartX.ThreeDStyle = false;
            }
            else
            {
                _stockChartX.ThreeDStyle = true;
            }
            _stockChartX.Update();
        }

        // line study double click
        private void _stockChartX_LineStudyDoubleClick(object sender, StockChartX.LineStudyMouseEventArgs e)
        {
            
        }

        // return custom ind data
        private void _stockChartX_OnCustomIndicatorNeedsData(object sender, StockChartX.CustomIndicatorNeedsDataEventArgs e)
        {
            // Produces one value per chart record as a random walk. It starts at an integer from
            // 20 to 39 and each step moves by less than 0.25, so a start of 30 gives a first value
            // between 29.75 and 30.25.
            double?[] dValues = new double?[_stockChartX.RecordCount];
            int nInitial = _r.Next(20, 40);
            double d = nInitial;
            for (int i = 0; i < dValues.Length; i++)
            {
                if (_r.NextDouble() > 0.5)
                    d += _r.NextDouble() * 0.25;
                else
                    d -= _r.NextDouble() * 0.25;

                dValues[i] = d;
            }
            e.Values = dValues;
        }

        // series moved event
        private void _stockChartX_SeriesMoved(object sender, StockChartX.SeriesMovedEventArgs e)
        {
            
        }

        // show info panel event
        private void _stockChartX_ShowInfoPanel(object sender, ModulusFE.StockChartX.ShowInfoPanelEventArgs e)
        {
            
        }

        // zoom in/out
        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            // The button's Name selects the action, and any other name does nothing.
            string strName = ((ImageButton)sender).Name;
            switch (strName)
            {
                case "zoomIn":
                    ZoomIn();
                    break;
                case "zoomOut":
                    ZoomOut();
                    break;
            }
        }


        private void ZoomOut()
        {
            // Zooms by 20% of the visible records, truncated. For example, 100 visible records
            // give 20, and 4 visible records give 0.
            _stockChartX.ZoomOut((int)(_stockChartX.VisibleRecordCount * 0.2));
        }


        private void ZoomIn()
        {
            // Uses the same 20% step as ZoomOut, truncated to an integer.
            _stockChartX.ZoomIn((int)(_stockChartX.VisibleRecordCount * 0.2));
        }

        #region SELECT ZOOM

        // select to zoom
        private void btnSelectZoom_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's new checked state decides whether to start or stop the drag-to-zoom
            // mode.
            if (selectZoom.IsChecked)
            {
                _stockChartX.StartZoom();
            }
            else
            {
                _stockChartX.StopZoom();
            }
        }

        // highlight zoom ended
        private void stockChartX_HighlightZoomEnded(object sender, EventArgs e)
        {
            // Unchecks the toggle when a zoom finishes, so the next click starts a new zoom.
            selectZoom.IsChecked = false;
        }

        #endregion
        #region Scroll , low, high, close, open
        private double GetNextTickValue(double value)
        {
            // Moves the value up or down by less than 0.25, each direction with equal chance.
            if (_r.NextDouble() > 0.5)
                return value + (_r.NextDouble() * 0.25);
            else
                return value - (_r.NextDouble() * 0.25);
        }
        #endregion

        // user drawing complete
        private void _stockChartX_UserDrawingComplete(object sender, StockChartX.UserDrawingCompleteEventArgs e)
        {
            LineStudy study = _stockChartX.GetLineStudy(e.Key);
        }

        private void mainWnd_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        private void _stockChartX_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void mainWnd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In link mode, a click anywhere in the window is caught in the preview phase, before
            // child controls see it. The click joins the pending group, loads the link symbol
            // without rebroadcasting it if it is not already subscribed, reports the group and
            // refreshes the title.
            if (_stockChartX.LinkMode)
            {
                _stockChartX.LinkGroup = _nCurLinkGroup;

                if (!_dataFeed.IsSubscribed(_strCurLinkSym))
                {
                    ChangePrimarySymbol(_strCurLinkSym, false);
                }
                _dataFeed.SendLinkGroupToBase(_stockChartX.LinkGroup);
                UpdateTitle();
            }
        }

        private void _stockChartX_ChartScroll(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stays the same for the whole life of the window, because _guid is fixed when the window
        /// is created.
        /// </summary>
        public System.Guid ClientId
        {
            get
            {
                return _guid;
            }
        }

        /// <summary>
        /// The same flag that /Delay sets; UpdateTitle adds the delayed-data prefix while it is
        /// true.
        /// </summary>
        public bool MktDelay
        {
            get
            {
                return _bDelay;
            }
            set
            {
                _bDelay = value;
            }
        }

        // handle tick data
        public void OnTickData(TickData tickData)
        {
            // Ticks may arrive on a non-UI thread, so appending and redrawing are queued on the
            // chart's dispatcher. Items queued at the same priority run in order, so ticks are
            // applied in the order they arrived.
            Action a = delegate()
            {
                _stockChartX.AppendTickValue(tickData.Symbol, tickData.TradeDate, tickData.Price, tickData.Volume); 
                _stockChartX.Update();
            };
            _stockChartX.Dispatcher.BeginInvoke(DispatcherPriority.Normal, a);
        }

        // handle history data
        public void OnHistoryData(string strSym, List<BarData> listHistory, HistoryTicket info)
        {
            // The ticket is stored for every reply, whatever the request kind, so GetMoreHistory
            // can send it back.
            _historyTickets[strSym] = info;

            _stockChartX.NewSymbol = string.Empty;

            switch (_historyRequest)
            {
                case HistoryType.DefaultSymbolChange:
                    _stockChartX.NewSymbol = strSym;
                    // With no primary symbol, or no OHLC series for it, a new series is added on
                    // panel 0. Otherwise the old symbol is unsubscribed, all series data is
                    // cleared and the OHLCV series is renamed to the new symbol. The bars are then
                    // appended, indicator sources refreshed and the scroll position restored.
                    if (string.IsNullOrEmpty(_stockChartX.Symbol)
                        || _stockChartX.GetOhlcSeriesByName(_stockChartX.Symbol) == null)
                    {
                        // don't do this if we have an overlay symbol in this panel
                        _stockChartX.AddOHLCVSeries(strSym, 0, ScaleAlignmentTypeEnum.Left);
                    }
                    else
                    {
                        _dataFeed.Unsubscribe(_stockChartX.Symbol);
                        _stockChartX.ClearAllSeries();
                        _stockChartX.RenameOHLCV(_stockChartX.Symbol, strSym);
                    }

                    _stockChartX.Symbol = strSym;
                    foreach (var bar in listHistory)
                    {
                        _stockChartX.AppendOHLCVValues(_stockChartX.Symbol, bar);
                    }
                    _stockChartX.UpdateIndicatorSources();
                    _stockChartX.Update();
                    _stockChartX.RestoreScrollBarPosition();

                    // Subscribes only after the history has loaded, then switches to MoreHistory
                    // and requests the same range for every other ".last" series. For example, a
                    // primary symbol with two overlays sets the pending count to 2.
                    _dataFeed.Subscribe(strSym);
                    _historyRequest = HistoryType.MoreHistory;
                    _nHistoryPending = 0;
                    foreach (var s in _stockChartX.SeriesCollection.Where(s => s.OHLCType == SeriesTypeOHLC.Last))
                    {
                        if (s.Name == strSym) continue;
                        _nHistoryPending++;
                        _dataFeed.RequestHistory(new HistoryRequest
                        {
                            BarCount = _initialVisibleRecords,
                            BarSize = 1,
                            TickCompression = _stockChartX.TickCompressionType,
                            Period = _stockChartX.TickPeriodicity,
                            Symbol = s.Name,
                            StartDate = DateTime.Today,
                            EndDate = DateTime.Today,
                            Ticket = HistoryTicket.Blank
                        });
                    }
                    _stockChartX.RefreshLineStudies();
                    _stockChartX.Update();
                    break;

                // this is for new secondary symbols and granularity changes
                case HistoryType.NewSecondarySymbol:
                case HistoryType.GranularityChange:
                    // Used for both new secondary symbols and granularity changes. It drops every
                    // subscription, clears all series data, loads the reply's bars, and then
                    // requests history again for every other ".last" series, just like the primary
                    // path.
                    _dataFeed.UnsubscribeAll();
                    _stockChartX.ClearAllSeries();

                    foreach (var bar in listHistory)
                    {
                        _stockChartX.AppendOHLCVValues(strSym, bar);
                    }
                    _stockChartX.RestoreScrollBarPosition();

                    _dataFeed.Subscribe(strSym);
                    _historyRequest = HistoryType.MoreHistory;
                    _nHistoryPending = 0;
                    foreach (var s in _stockChartX.SeriesCollection.Where(x => x.OHLCType == SeriesTypeOHLC.Last))
                    {
                        if (s.Name == strSym) continue;
                        _nHistoryPending++;
                        _dataFeed.RequestHistory(new HistoryRequest
                        {
                            BarCount = _initialVisibleRecords,
                            BarSize = 1,
                            TickCompression = _stockChartX.TickCompressionType,
                            Period = _stockChartX.TickPeriodicity,
                            Symbol = s.Name,
                            StartDate = DateTime.Today,
                            EndDate = DateTime.Today,
                            Ticket = HistoryTicket.Blank
                        });
                    }
                    _stockChartX.RefreshLineStudies();
                    _stockChartX.Update();
                    break;
                case HistoryType.MoreHistory:
                    // Bars are prepended because these replies hold data that goes before what is
                    // already charted. The symbol is resubscribed if needed, and each reply lowers
                    // the pending count. For example, two requests count 2, then 1, then 0, and at
                    // 0 the series are normalized together.
                    foreach (var bar in listHistory)
                    {
                        _stockChartX.PrependOHLCVValues(strSym, bar);
                    }
                    if(!_dataFeed.IsSubscribed(strSym))
                        _dataFeed.Subscribe(strSym);
                    
                    _nHistoryPending--;
                    if (_nHistoryPending == 0)
                    {
                        _stockChartX.NormalizeOhlcData();
                    }
                    _stockChartX.RefreshLineStudies();
                    _stockChartX.Update();
                    break;
            }
        }

        // handle stock info
        public void OnStockInfo(StockInfo si)
        {
            // GetSeriesByName returns the "last" series, or null when the symbol has none.
            var series = _stockChartX.GetSeriesByName(si.m_strSym + ".last");

            // only do this if its an overlay symbol
            if (series != null && si.m_strSym != series.Panel.OverlaySymbol)
            {
                // The stock info is attached to the panel holding the symbol's last series only
                // when the symbol is not that panel's overlay symbol; the panel is then repainted
                // and relabelled.
                series.Panel.StockData = si;
                series.Panel.Paint();
                series.Panel.UpdateSeriesLabels();
            }

            // Only info for the symbol most recently requested as primary is kept and shown in the
            // title.
            if (si.m_strSym == _strExpectedSymbol)
            {
                _stockInfo = si;
                UpdateTitle();
            }
        }


        #region ILinkEvents Members
        // handle link info
        public void OnLinkInfo(LinkInfo li)
        {
            switch (li.m_action)
            {
                // Start puts the chart into link mode and remembers the group and symbol. If this
                // window sent the Start itself, it joins immediately; otherwise it waits for a
                // click in mainWnd_PreviewMouseDown.
                case LinkInfo.LinkActionEnum.Start:   // start link, wait for click
                    _stockChartX.LinkMode = true;
                    _nCurLinkGroup = li.m_nGroup;
                    _strCurLinkSym = li.m_strSym;
                    if (!_bStartLinkClicked)
                        return;
                    _bStartLinkClicked = false;
                    _stockChartX.LinkGroup = _nCurLinkGroup;
                    UpdateTitle();
                    break;
                case LinkInfo.LinkActionEnum.Stop:   // stop link
                    _stockChartX.LinkMode = false;
                    break;
                case LinkInfo.LinkActionEnum.Set:   // set group
                    // Set adopts the group and confirms it back to the base.
                    _stockChartX.LinkGroup = li.m_nGroup;
                    _dataFeed.SendLinkGroupToBase(_stockChartX.LinkGroup);
                    break;
                case LinkInfo.LinkActionEnum.GetGroup:
                    // GetGroup sorts the list it received in place and keeps only positive groups.
                    // For example, [3, 0, 1] becomes [1, 3]. The new collection replaces
                    // GroupList, which the Add To Group dialog is bound to.
                    ObservableCollection<int> list = new ObservableCollection<int>();
                    li.m_listLinkGroup.Sort();
                    foreach (int i in li.m_listLinkGroup)
                    {
                        if (i > 0)
                            list.Add(i);
                    }
                    _stockChartX.GroupList = list;
                    break;
                case LinkInfo.LinkActionEnum.ChangeChannel:
                    // ChangeChannel follows the symbol only within the chart's own group and only
                    // when it differs from the current one; it passes false so the change is not
                    // echoed back.
                    if (li.m_nGroup == _stockChartX.LinkGroup 
                        && _stockChartX.Symbol != li.m_strSym)
                    {
                        ChangePrimarySymbol(li.m_strSym, false);
                    }
                    break;
            }
        }
        #endregion

        // update title bar
        public void UpdateTitle()
        {
            // Does nothing until stock info for the expected symbol has arrived. For 5-minute bars
            // in link group 2 it builds "NAME - 5 min Bar Chart (SYM) (2)", where NAME is left out
            // when empty. The delay and demo prefixes go in front.
            if (_stockInfo != null)
            {
                string strTitle = "";

                if (!string.IsNullOrEmpty(_stockInfo.m_strCompanyName))
                {
                    strTitle = _stockInfo.m_strCompanyName + " - ";
                }
                
                // add time
                switch (_stockChartX.TickCompressionType)
                {
                    case TickCompressionEnum.minute:
                        strTitle += _stockChartX.TickPeriodicity.ToString() + " min ";
                        break;
                    case TickCompressionEnum.hour:
                        strTitle += _stockChartX.TickPeriodicity.ToString() + " hr ";
                        break;
                    case TickCompressionEnum.day:
                        strTitle += "Daily ";
                        break;
                    case TickCompressionEnum.week:
                        strTitle += "Weekly ";
                        break;
                    case TickCompressionEnum.month:
                        strTitle += "Monthly ";
                        break;
                }
                strTitle += "Bar Chart (" + _stockInfo.m_strSym + ")";
                if (_stockChartX.LinkGroup > 0)
                {
                    strTitle += " (" + _stockChartX.LinkGroup + ")";
                }
                if (_bDelay)
                {
                    strTitle = "Market Data Delayed - " + strTitle;
                }

                // The demo prefix is added after the delay prefix, so it ends up first: "DEMO
                // SYSTEM - Market Data Delayed - ...".
                if (_bDemo)
                    strTitle = "DEMO SYSTEM - " + strTitle;

                this.Title = strTitle;
            }
        }

        //  add holder click
        private void btnAddHolder_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Click on AddHolder");
        }

        // chart panel left clicked
        private void _stockChartX_ChartPanelMouseLeftClick(object sender, StockChartX.ChartPanelMouseLeftClickEventArgs e)
        {
            _stockChartX.GetReverseX(e.X);
        }

        // granularity changed
        private void cbGranularity_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Also called by miStartEndTime_Click with null arguments, which this handler never
            // reads. The selected index is cast to GranularityType, and the title is rebuilt with
            // the new compression before the primary symbol's history is requested. That reply,
            // handled as GranularityChange, then re-requests the other series.
            _stockChartX.UpdateScrollbarHistory();
            _granPrev = _stockChartX.Granularity;
            _stockChartX.Granularity = (GranularityType)cmbGranularity.SelectedIndex;
            UpdateTitle();
            _historyRequest = HistoryType.GranularityChange;

            _dataFeed.RequestHistory(new HistoryRequest
            {
                BarCount = _initialVisibleRecords,
                BarSize = 1,
                TickCompression = _stockChartX.TickCompressionType,
                Period = _stockChartX.TickPeriodicity,
                Symbol = _stockChartX.Symbol,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                Ticket = HistoryTicket.Blank
            });
        }

        //  get more history
        private void GetMoreHistory()
        {
            // Sends one request per ".last" series for the day before the chart's first timestamp,
            // or for yesterday when there is none. For example, if the first bar falls on day D,
            // both the start and end dates are D-1. The pending count equals the number of series,
            // and each request carries the ticket stored for that series name.
            _granPrev = _stockChartX.Granularity;
            _stockChartX.UpdateScrollbarHistory();
            _historyRequest = HistoryType.MoreHistory;
            _nHistoryPending = 0;
            foreach (var s in _stockChartX.SeriesCollection.Where(x => x.OHLCType == SeriesTypeOHLC.Last))
            {
                _nHistoryPending++;
                DateTime dtCurDate = _stockChartX.GetTimestampByIndex(0) ?? DateTime.Today;
                dtCurDate = dtCurDate.AddDays(-1);

                _dataFeed.RequestHistory(new HistoryRequest
                {
                    BarCount = _initialVisibleRecords,
                    BarSize = 1,
                    TickCompression = _stockChartX.TickCompressionType,
                    Period = _stockChartX.TickPeriodicity,
                    Symbol = s.Name,
                    StartDate = dtCurDate,
                    EndDate = dtCurDate,
                    Ticket = _historyTickets[s.Name]
                });
            }
        }

        private void updateChart_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.Update();
        }
        // themes
        private void miThemes_Click(object sender, RoutedEventArgs e)
        {
            ThemesDlg dlg = new ThemesDlg(this);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        // apply theme
        public void ApplyTheme(int nTheme)
        {
            // Only the theme number is stored on the chart; none of the cases does any further
            // work.
            _stockChartX.Theme = nTheme;
            switch (nTheme)
            {
                case 0:     // BlackGloss
                    break;
                case 2:     // WhistlerBlue
                    break;
                case 1:     // BureauBlack
                    break;
                case 3:     // BureauBlue
                    break;
                case 4:     // ShinyBlue
                    break;
                case 5:     // ShinyRed
                    break;
                case 6:     // ExpressionDark
                    break;
                case 7:     // ExpressionLight
                    break;
            }
        }

        // window text input (symbol input)
        private void mainWnd_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing '+' or '-' zooms. Any text containing a letter, '$' or '.' opens the symbol
            // dialog pre-filled with that text in upper case, with the caret at the end, and OK
            // makes it the primary symbol and broadcasts it.
            if (e.Text == "+")
                ZoomIn();
            else if (e.Text == "-")
                ZoomOut();

            Match m = Regex.Match(e.Text, "[a-zA-Z\\$\\.]");
            if (m.Success)
            {
                EditChartDlg eDlg = new EditChartDlg();
                eDlg.Owner = _stockChartX.OwnerWindow;
                eDlg.tbSym.Text = e.Text.ToUpper();
                eDlg.tbSym.CaretIndex = eDlg.tbSym.Text.Length;
                if (eDlg.ShowDialog() == false)
                    return;
                ChangePrimarySymbol(eDlg.tbSym.Text, true);    
            }            
        }

        // scrollbar height
        private void miScrollBarHeight_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the chart itself, and its slider starts at the current scrollbar
            // height.
            ScrollbarHeightDlg dlg = new ScrollbarHeightDlg(_stockChartX);
            dlg.Owner = _stockChartX.OwnerWindow;
            dlg.heightSlider.Value = this._stockChartX.ScrollbarHeight;
            dlg.ShowDialog();

        }

        // start end time
        private void miStartEndTime_Click(object sender, RoutedEventArgs e)
        {
            StartEndTimeDlg dlg = new StartEndTimeDlg();
            dlg.StartTime = _stockChartX.StartTime;
            dlg.EndTime = _stockChartX.EndTime;
            dlg.TimeRangeEnabled = _stockChartX.TimeRangeEnabled;
            dlg.ShowDialog();
            // On OK the time range is applied, and history is then fetched again through the
            // granularity handler so the chart reloads with the new range.
            if (dlg.DialogResult == true)
            {
                _stockChartX.StartTime = dlg.StartTime;
                _stockChartX.EndTime = dlg.EndTime;
                _stockChartX.TimeRangeEnabled = dlg.TimeRangeEnabled;

                cbGranularity_SelectionChanged(this, null);
            }
        }

        // refresh rate
        private void miRefreshRate_Click(object sender, RoutedEventArgs e)
        {
            RefreshRateDlg dlg = new RefreshRateDlg();
            dlg.Owner = _stockChartX.OwnerWindow;
            dlg.ShowDialog();
        }

        private void btnScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // At the first record, scrolling left asks for older history instead of scrolling;
            // otherwise it scrolls back one screen, meaning the visible record count.
            if (_stockChartX.FirstVisibleRecord == 0)
            {
                GetMoreHistory();
                return;
            }

            _stockChartX.ScrollLeft(_stockChartX.VisibleRecordCount);
        }

        private void btnScrollRight_Click(object sender, RoutedEventArgs e)
        {
            _stockChartX.ScrollRight(_stockChartX.VisibleRecordCount);
        }
        private void btnScrollMaxRight_Click(object sender, RoutedEventArgs e)
        {
            // Scrolling right by the full record count moves the view to the newest data.
            _stockChartX.ScrollRight(_stockChartX.RecordCount);
        }


        // change up/down candle colors
        private void miCandleColors_Click(object sender, RoutedEventArgs e)
        {
            ModulusFE.Dialogs.CandleColorsDialog dlg = new ModulusFE.Dialogs.CandleColorsDialog();
            dlg.Owner = _stockChartX.OwnerWindow;
            dlg.UpColor = _stockChartX.UpColor;
            dlg.DownColor = _stockChartX.DownColor;
            // Up and down colors are applied only when the dialog returns true.
            if (dlg.ShowDialog() == true)
            {
                _stockChartX.UpColor = dlg.UpColor;
                _stockChartX.DownColor = dlg.DownColor;
            }
        }

        private int SaveThreadSafe(string filename, int appId, ModulusFE.StockChartX.SerializationTypeEnum eType)
        {
            int nRes;
            // Saves into a Charts folder next to the executing assembly and creates the folder if
            // it is missing.
            var executingFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = executingFilePath + "\\Charts\\";

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // A result of -2 is retried every 5 ms. The loop runs i from 0 to 20000 in steps of 5,
            // which is 4001 attempts and about 20 seconds of sleeping on the calling thread. A
            // result of 0 stops, any other code shows an error, and the last attempt shows the
            // file-in-use message. The last result is returned.
            if ((nRes = _stockChartX.SaveFile(filePath + filename, appId, eType)) == -2)
            {
                for (int i = 0; i <= 20000; i += 5)
                {
                    Thread.Sleep(5);
                    if ((nRes = _stockChartX.SaveFile(filePath + filename, appId, eType)) == 0)
                        break;
                    else if (nRes != -2)
                    {
                        MessageBox.Show("Error saving workspace", "Error");
                        break;
                    }
                    // Because i moves in steps of 5 from 0, it equals 20000 exactly on the final
                    // iteration.
                    if (i== 20000)
                    {
                        MessageBox.Show("Could not save to file " + filename + ".  Please make sure it isn't being used by another process and try again.");
                        break;
                    }
                }
            }
            return nRes;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            IDataObject data = e.Data;

            DragAndDropInfo dragInfo = null;
            // Unicode text is preferred over plain text, and other formats are ignored. The string
            // is decoded by DragAndDropInfo, and the first symbol in it becomes the primary symbol
            // and is broadcast.
            if (data.GetDataPresent(DataFormats.UnicodeText))
            {
                dragInfo = new DragAndDropInfo();
                dragInfo.DecodeFixString((string)data.GetData(DataFormats.UnicodeText));
            }
            else if (data.GetDataPresent(DataFormats.Text))
            {
                dragInfo = new DragAndDropInfo();
                dragInfo.DecodeFixString((string)data.GetData(DataFormats.Text));
            }
            if (dragInfo != null)
            {
                if (dragInfo.m_listSymb.Count > 0)
                {
                    string strSym = dragInfo.m_listSymb[0];
                    ChangePrimarySymbol(strSym, true);
                }
            }
        }

        // link the chart
        private void miLink_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The item's Header text selects the link action.
            switch ((string)mi.Header)
            {
                case "Start":
                    // The flag lets the Start echoed back by OnLinkInfo join the group at once.
                    // Group 0 goes out with the current symbol.
                    _bStartLinkClicked = true;
                    _stockChartX.LinkMode = true;
                    LinkInfo linfo = new LinkInfo();
                    linfo.m_action = LinkInfo.LinkActionEnum.Start;
                    linfo.m_nGroup = 0;
                    linfo.m_strSym = _stockChartX.Symbol;
                    _dataFeed.SendLinkInfoToBase(linfo);
                    break;

                case "Stop":
                    // Link mode is turned off locally and the Stop is sent along with the current
                    // group and symbol.
                    _stockChartX.LinkMode = false;
                    LinkInfo lInfo = new LinkInfo();
                    lInfo.m_action = LinkInfo.LinkActionEnum.Stop;
                    lInfo.m_nGroup = _stockChartX.LinkGroup;
                    lInfo.m_strSym = _stockChartX.Symbol;
                    _dataFeed.SendLinkInfoToBase(lInfo);

                    _stockChartX.LinkMode = false;
                    break;

                case "Add To Group...":
                    LinkInfo li = new LinkInfo();
                    // The group list is requested before the dialog opens. The dialog's combobox
                    // is bound to GroupList, which OnLinkInfo replaces when the GetGroup reply
                    // arrives.
                    li.m_action = LinkInfo.LinkActionEnum.GetGroup;
                    _dataFeed.SendLinkInfoToBase(li);
                    AddToGroupDlg dlg = new AddToGroupDlg();
                    dlg.Owner = this;
                    dlg.DataContext = _stockChartX;
                    var binding = new Binding("GroupList");
                    binding.Source = _stockChartX;
                    dlg.cbLinkGroup.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                    if (dlg.ShowDialog() == true)
                    {
                        try
                        {
                            // The selected value is cast to int. With no selection the cast
                            // throws, which is caught and only logged. A positive group is
                            // reported to the base and shown in the title.
                            _stockChartX.LinkGroup = (int)dlg.cbLinkGroup.SelectedValue;
                            if (_stockChartX.LinkGroup > 0)
                            {
                                li.m_action = LinkInfo.LinkActionEnum.Set;
                                _dataFeed.SendLinkGroupToBase(_stockChartX.LinkGroup);
                                UpdateTitle();
                            }
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Invalid group");
                        }
                    }
                    break;

                case "Remove From Group":
                    // Clearing both the pending and the current group to 0 removes the group
                    // suffix from the title.
                    _nCurLinkGroup = 0;
                    _stockChartX.LinkGroup = 0;
                    UpdateTitle();
                    break;
            }
        }
        // edit chart overlay symbol
        private void _stockChartX_OnEditSymbolOverlay(object sender, EventArgs e)
        {
            // The sender is the panel being edited. If it already has an overlay whose series
            // exist, the dialog opens with that symbol and the alignment of its first series.
            ChartPanel panel = (ChartPanel)sender;
            AddSymbolOverlayDlg dlg = new AddSymbolOverlayDlg();
            dlg.Owner = this;
            Series[] overlaySeries = null;
            if (!string.IsNullOrEmpty(panel.OverlaySymbol))
            {
                overlaySeries = panel.GetOHLCSeriesByName(panel.OverlaySymbol);
                if (overlaySeries != null)
                {
                    dlg.Symbol = panel.OverlaySymbol;
                    dlg.ScaleAlignment = overlaySeries[0].ScaleAlignment;
                }
            }

            bool? bResult = dlg.ShowDialog();
            // On OK with a non-empty symbol: the same symbol only changes the scale alignment of
            // all its series. A different symbol removes the old overlay's OHLCV and adds the new
            // one, unless a ".last" series for it already exists.
            if (bResult == true && bResult.HasValue && !string.IsNullOrEmpty(dlg.Symbol))
            {
                string symbol = dlg.Symbol;
                if (symbol == panel.OverlaySymbol)
                {
                    if (overlaySeries != null)
                    {
                        foreach (var s in overlaySeries)
                        {
                            s.ScaleAlignment = dlg.ScaleAlignment;
                        }
                    }
                    return;
                }
                
                    if (overlaySeries != null)
                    {
                        _stockChartX.RemoveOHLCV(panel.OverlaySymbol);
                    }
                    
                    if (_stockChartX.GetSeriesByName(symbol + ".last") == null)
                    {
                        overlaySeries = _stockChartX.AddOHLCVSeries(symbol, panel.Index, dlg.ScaleAlignment);
                        // The fourth series returned has its tick box hidden, and every returned
                        // series gets cyan up and blue down colors so the overlay stands apart
                        // from the primary series.
                        overlaySeries[3].ShowTickBox = false;
                        for (int i = 0; i < overlaySeries.Length; i++)
                        {
                            overlaySeries[i].UpColor = Colors.Cyan;
                            overlaySeries[i].DownColor = Colors.Blue;
                        }
                        // The reply is handled as NewSecondarySymbol, and the panel records the
                        // overlay symbol right after the request is sent.
                        _historyRequest = HistoryType.NewSecondarySymbol;

                        _dataFeed.RequestHistory(new HistoryRequest
                        {
                            BarCount = _initialVisibleRecords,
                            BarSize = 1,
                            TickCompression = _stockChartX.TickCompressionType,
                            Period = _stockChartX.TickPeriodicity,
                            Symbol = symbol,
                            StartDate = DateTime.Today,
                            EndDate = DateTime.Today,
                            Ticket = HistoryTicket.Blank
                        });
                        panel.OverlaySymbol = symbol;
                    }
                    else
                    {
                        MessageBox.Show("This symbol already exists", "Cannot add symbol", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
            }
        }

        private void miRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation before resetting colors, and redraws only when the answer is
            // Yes.
            if(MessageBox.Show("Are you sure you want to restore the default colors?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                RestoreDefaultColors();
                _stockChartX.Update();
            }
        }

        private void RestoreDefaultColors()
        {
            // Sets the default up, down, font, grid, background and scrollbar colors, all as
            // SolidColorBrush values, which the color dialogs' casts depend on.
            _stockChartX.UpColor = Color.FromArgb(255,0,255,0);
            _stockChartX.DownColor = Colors.Red;
            _stockChartX.FontForeground = Brushes.White;
            _stockChartX.GridStroke = new SolidColorBrush(Color.FromArgb(255, 59, 59, 59));
            _stockChartX.Background = Brushes.Black;
            _stockChartX.ScrollbarColor = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
        }

        public void OnMinimizeWindow()
        {
            // Minimizes the window when the feed asks for it.
            WindowState = WindowState.Minimized;
        }

        public void OnRestoreWindow()
        {
            // Restores the window to its normal state when the feed asks for it.
            WindowState = WindowState.Normal;
        }

        public void OnSaveWorkspace(string strFilename, int nInstance)
        {
            // An empty name saves to workspace.xml; any other name gets ".xml" appended. The data
            // series are saved under the given instance number.
            if (string.IsNullOrEmpty(strFilename))
            {
                strFilename = "workspace.xml";
            }
            else strFilename += ".xml";
            if (SaveThreadSafe(strFilename, nInstance, ModulusFE.StockChartX.SerializationTypeEnum.DATASERIES_ONLY) != 0)
            {
                MessageBox.Show("Error saving workspace", "Error");
            }
        }

        private void miRestoreAll_Click(object sender, RoutedEventArgs e)
        {
            // Sends the restore-all request through the data feed.
            _dataFeed.SendRestoreAll();
        }

        private void miMinimizeAll_Click(object sender, RoutedEventArgs e)
        {
            // Sends the minimize-all request through the data feed.
            _dataFeed.SendMinimizeAll();
        }

        private void miInfoPanelFont_Click(object sender, RoutedEventArgs e)
        {
            FontChooser dlg = new FontChooser();
            dlg.Owner = this;
            dlg.SelectedFontFamily = _stockChartX.InfoPanelFontFamily;
            dlg.SelectedFontSize = _stockChartX.InfoPanelFontSize;
            // The info panel font family and size are applied only when the dialog returns true.
            if (dlg.ShowDialog().Value == true)
            {
                _stockChartX.InfoPanelFontFamily = dlg.SelectedFontFamily;
                _stockChartX.InfoPanelFontSize = dlg.SelectedFontSize;
            }
        }

        private void miNewChart_Click(object sender, RoutedEventArgs e)
        {
            // Starts another process with the same server port and /AppID:0. With no AppID, that
            // window skips the layout load when another instance is running and takes only the
            // options from workspace.xml.
            Process.Start("StockChart.exe", "/ServerPort:" + _nServerPort + " /AppID:0");
        }

        private void miDataFeedInfo_Click(object sender, RoutedEventArgs e)
        {
            // Shows the feed's port and thread ID.
            MessageBox.Show("Port: " + _dataFeed.Port + "\nThreadID: " + _dataFeed.ThreadID, "DataFeed Info");
        }

        private void SelectChartData_Click(object sender, RoutedEventArgs e)
        {
            // Starts a selection on the chart; _stockChartX_DataSelectionEnded handles the result.
            _stockChartX.StartDataSelection();
        }

        private void AllChartData_Click(object sender, RoutedEventArgs e)
        {
            // Shows every bar in a modal grid. After it closes, the grid's list is written back to
            // the chart, whatever result the dialog closed with.
            List<BarData> listBar = _stockChartX.GetOHLCVData();
            ChartDataGrid.ChartDataGridWindow wnd = new ChartDataGrid.ChartDataGridWindow(listBar);
            wnd.Owner = this;
            wnd.Title = _stockChartX.Symbol + " Chart Data";
            wnd.ShowDialog();
            _stockChartX.UpdateOHLCVData(wnd.ListBarData);
        }

        private void _stockChartX_DataSelectionEnded(object sender, StockChartX.DataSelectionEventArgs args)
        {
            // Opens the selected bars in the same modal grid, and writes the grid's list back to
            // the chart after it closes.
            ChartDataGrid.ChartDataGridWindow wnd = new ChartDataGrid.ChartDataGridWindow(args.ListBarData);
            wnd.Owner = this;
            wnd.Title = _stockChartX.Symbol + " Chart Data";
            wnd.ShowDialog();
            _stockChartX.UpdateOHLCVData(wnd.ListBarData);
        }

        public void HandleSettingChange()
        {
            // Reads General/Precision from the settings file, defaulting to 2, and applies it to
            // every panel's Y-axis scale before redrawing.
            _nPrecision = (int)GetPrivateProfileInt("General", "Precision", 2, ST_LAST_LAYOUT_FILE);
            foreach (var panel in _stockChartX.PanelsCollection)
            {
                panel.YAxisScalePrecision = _nPrecision;
            }
            _stockChartX.Update();
        }

    }
}
