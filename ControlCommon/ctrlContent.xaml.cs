/*
 * Holds what a printed layer page shows (the map image, histogram bins, map statistics and whether
 * the comment boxes appear) as dependency properties that the constructor fills from its
 * arguments. The control is then made its own DataContext, so the markup's bindings read these
 * four properties directly.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CommonLib.HelperCode;
using MapLib;

namespace ControlCommon
{
    /// <summary>
    /// Body of a printed layer page: the map, its histogram, its statistics and a comment box.
    /// </summary>
    public partial class ctrlContent : UserControl
    {
        /// <summary>
        /// Registered with a null default; the CLR property further down only wraps GetValue and
        /// SetValue, so a value set either way is what bindings see.
        /// </summary>
        public static readonly DependencyProperty MapBitmapSourceProperty = DependencyProperty.Register("MapBitmapSource",
                                                                            typeof(BitmapSource), typeof(ctrlContent), new UIPropertyMetadata(null));

        public static readonly DependencyProperty HistogramBinsProperty = DependencyProperty.Register("HistogramBins",
                                                                          typeof(ObservableCollection<HistogramBin>), typeof(ctrlContent), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MapStatsProperty = DependencyProperty.Register("MapStats",
                                                                     typeof(ObservableCollection<MapStat>), typeof(ctrlContent), new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to Visible. The constructor always overwrites it from its flag, so the default
        /// returns only if the value is later cleared.
        /// </summary>
        public static readonly DependencyProperty CommentBoxesVisibilityProperty = DependencyProperty.Register("CommentBoxesVisibility",
                                                                                   typeof(Visibility), typeof(ctrlContent), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The collections are stored by reference, so later edits that the caller makes to them
        /// reach bound views through the collections' change notifications.
        /// </summary>
        public ctrlContent(BitmapSource mapBitmapSource, ObservableCollection<HistogramBin> histogramBins, ObservableCollection<MapStat> mapStats, bool collapseCommentBoxes)
        {
            InitializeComponent();
            MapBitmapSource = mapBitmapSource;
            HistogramBins = histogramBins;
            MapStats = mapStats;
            // A true flag gives Collapsed, which, unlike Hidden, also gives up the boxes' layout
            // space.
            CommentBoxesVisibility = collapseCommentBoxes ? Visibility.Collapsed : Visibility.Visible;

            // Bindings without an explicit source then resolve against this control's own
            // properties instead of any inherited DataContext.
            this.DataContext = this;
        }

        public BitmapSource MapBitmapSource
        {
            get { return (BitmapSource)GetValue(MapBitmapSourceProperty); }
            set { SetValue(MapBitmapSourceProperty, value); }
        }

        public ObservableCollection<HistogramBin> HistogramBins
        {
            get { return (ObservableCollection<HistogramBin>)GetValue(HistogramBinsProperty); }
            set { SetValue(HistogramBinsProperty, value); }
        }

        public ObservableCollection<MapStat> MapStats
        {
            get { return (ObservableCollection<MapStat>)GetValue(MapStatsProperty); }
            set { SetValue(MapStatsProperty, value); }
        }

        public Visibility CommentBoxesVisibility
        {
            get { return (Visibility)GetValue(CommentBoxesVisibilityProperty); }
            set { SetValue(CommentBoxesVisibilityProperty, value); }
        }
    }
}
