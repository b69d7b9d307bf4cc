namespace StockChart {
    
    /// <summary>
    /// CustomChartControl
    /// </summary>
    public partial class CustomChartControl : System.Windows.Controls.UserControl {
        
        public CustomChartControl() {
            this.InitializeComponent();
        }
    }
}
