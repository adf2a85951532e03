/*
 * Displays two layers for comparison. The constructor stores two titles and two bitmaps in
 * dependency properties, then sets the control as its own DataContext so the XAML can bind to
 * them. The graphs model is kept in a field and passed to the compareGraphs child only when Loaded
 * fires.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using CommonWindows;
using ClientLib;
using ControlQuickCompare.HelperCode;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Module_Compare
{
    /// <summary>
    /// Interaction logic for ctrlComparisonReport.xaml
    /// </summary>
    public partial class ctrlComparisonReport : UserControl
    {
        /// <summary>
        /// The default is an empty string, so an unset title reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty Layer1TitleProperty = DependencyProperty.Register("Layer1Title",
                                                                       typeof(string), typeof(ctrlComparisonReport), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty Layer2TitleProperty = DependencyProperty.Register("Layer2Title",
                                                                        typeof(string), typeof(ctrlComparisonReport), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The default is null, so a bitmap that is not supplied leaves nothing to bind.
        /// </summary>
        public static readonly DependencyProperty Layer1BitmapSourceProperty = DependencyProperty.Register("Layer1BitmapSource",
                                                                              typeof(BitmapSource), typeof(ctrlComparisonReport), new UIPropertyMetadata(null));

        public static readonly DependencyProperty Layer2BitmapSourceProperty = DependencyProperty.Register("Layer2BitmapSource",
                                                                              typeof(BitmapSource), typeof(ctrlComparisonReport), new UIPropertyMetadata(null));

        /// <summary>
        /// This starts as a new model, but the constructor replaces it with whatever the caller
        /// passes, including null.
        /// </summary>
        public CompareGraphsModel _graphsModel = new CompareGraphsModel();
        public CompareGraphsModel GraphsModel
        {
            get { return _graphsModel; }
            set { _graphsModel = value; }
        }

        public ctrlComparisonReport(string layer1Title, string layer2Title, BitmapSource layer1BitmapSource, BitmapSource layer2BitmapSource, CompareGraphsModel graphsModel)
        {
            InitializeComponent();
            Layer1BitmapSource = layer1BitmapSource;
            Layer2BitmapSource = layer2BitmapSource;
            Layer1Title = layer1Title;
            Layer2Title = layer2Title;

            // The handler is attached before GraphsModel is assigned, but Loaded fires later, so
            // the handler sees the caller's model.
            this.Loaded += new RoutedEventHandler(ctrlComparisonReport_Loaded);

            GraphsModel = graphsModel;
            // Bindings in the XAML then resolve Layer1Title, Layer2Title and the bitmaps against
            // this control.
            this.DataContext = this;
        }

        void ctrlComparisonReport_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the control re-enters the visual tree, and each time
            // the current model is pushed to the child again.
            compareGraphs.GraphsModel = GraphsModel;
        }

        public string Layer1Title
        {
            // A dependency property backs this value, so bindings are notified when it changes.
            get { return (string)GetValue(Layer1TitleProperty); }
            set { SetValue(Layer1TitleProperty, value); }
        }

        public string Layer2Title
        {
            get { return (string)GetValue(Layer2TitleProperty); }
            set { SetValue(Layer2TitleProperty, value); }
        }

        public BitmapSource Layer1BitmapSource
        {
            get { return (BitmapSource)GetValue(Layer1BitmapSourceProperty); }
            set { SetValue(Layer1BitmapSourceProperty, value); }
        }

        public BitmapSource Layer2BitmapSource
        {
            get { return (BitmapSource)GetValue(Layer2BitmapSourceProperty); }
            set { SetValue(Layer2BitmapSourceProperty, value); }
        }
    }
}
