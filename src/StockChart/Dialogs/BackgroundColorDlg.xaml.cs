namespace StockChart.Dialogs {
    
    /// <summary>
    /// BackgroundColorDlg
    /// </summary>
    public partial class BackgroundColorDlg : System.Windows.Window {
        
        private System.Windows.Media.Brush _bgColor;

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public System.Windows.Media.Brush BackgroundColor {
            get {
                return _bgColor;
            }
            set {
                this._bgColor = value;
            }
        }
        
        public BackgroundColorDlg() {
            this.InitializeComponent();
        }
        
        private void OnOk(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.checkBox.IsChecked.GetValueOrDefault() == true)) {
                this._bgColor = new System.Windows.Media.LinearGradientBrush(((System.Windows.Media.SolidColorBrush)(this.bgColor.Value)).Color, ((System.Windows.Media.SolidColorBrush)(this.gradColor.Value)).Color, new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0));
            }
            else {
                this._bgColor = ((System.Windows.Media.SolidColorBrush)(this.bgColor.Value));
            }
            this.DialogResult = true;
            this.Close();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            if ((this._bgColor is System.Windows.Media.LinearGradientBrush)) {
                this.bgColor.Value = new System.Windows.Media.SolidColorBrush(((System.Windows.Media.LinearGradientBrush)(this._bgColor)).GradientStops[0].Color);
                this.gradColor.Value = new System.Windows.Media.SolidColorBrush(((System.Windows.Media.LinearGradientBrush)(this._bgColor)).GradientStops[1].Color);
                this.checkBox.IsChecked = true;
                return;
            }
            if ((this._bgColor is System.Windows.Media.SolidColorBrush)) {
                this.bgColor.Value = this._bgColor;
                this.checkBox.IsChecked = false;
            }
        }
    }
}
