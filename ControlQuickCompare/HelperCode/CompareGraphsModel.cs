using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;
using System.Collections.ObjectModel;
using System.Windows;

namespace ControlQuickCompare.HelperCode
{
    /// <summary>
    /// Holds the chart settings and the revenue, cost, profit and opportunity figures for the
    /// compare graphs. Derived figures are recomputed by property-changed callbacks and by
    /// CalculateCostRevenueData, not by bindings.
    /// </summary>
    [Serializable]
    public class CompareGraphsModel : DependencyObject
    {
        #region Dependency Properties

        /// <summary>
        /// Set the visibility of the histogram chart control.
        /// </summary>
        /// 
        /// <returns>
        /// Set boolean "True"if the revenue chart is to be displayed.
        /// </returns>
        public bool ChartIsVisible
        {
            get
            {
                return (bool)this.GetValue(ChartIsVisibleProperty);
            }
            set
            {
                this.SetValue(ChartIsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ChartIsVisible.
        /// </summary>
        public static readonly DependencyProperty ChartIsVisibleProperty = DependencyProperty.Register("ChartIsVisible", typeof(bool), typeof(CompareGraphsModel), new UIPropertyMetadata(false));

        /// <summary>
        /// Determines if back graphs will be rendered with areas or a simple line should be also drawn.
        /// </summary>
        public bool GraphShowArea
        {
            get
            {
                return (bool)GetValue(GraphShowAreaProperty);
            }
            set
            {
                SetValue(GraphShowAreaProperty, value);
            }
        }

        public static readonly DependencyProperty GraphShowAreaProperty = DependencyProperty.Register("GraphShowArea", typeof(bool), typeof(CompareGraphsModel), new UIPropertyMetadata(false));

        /// <summary>
        /// Determines if the standard deviation should be shown on the graphs.
        /// </summary>
        public bool GraphShowStdDev
        {
            get
            {
                return (bool)GetValue(GraphShowStdDevProperty);
            }
            set
            {
                SetValue(GraphShowStdDevProperty, value);
            }
        }

        public static readonly DependencyProperty GraphShowStdDevProperty = DependencyProperty.Register("GraphShowStdDev", typeof(bool), typeof(CompareGraphsModel), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Title of the zone axis on the revenues histogram.
        /// </summary>
        /// 
        /// <returns>
        /// Title of the zone axis on the revenues histogram.
        /// </returns>
        public string ZoneAxisTitle
        {
            get 
            {
                return (string)this.GetValue(ZoneAxisTitleProperty);
            }
            set 
            {
                this.SetValue(ZoneAxisTitleProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ZoneAxisTitle.
        /// </summary>
        public static readonly DependencyProperty ZoneAxisTitleProperty = System.Windows.DependencyProperty.Register("ZoneAxisTitle", typeof(string), typeof(ctrlQuickCompare),
             new UIPropertyMetadata("Zones"));

        /// <summary>
        /// Get this <see cref="HistogramBins"/>.
        /// </summary>
        /// 
        /// <returns>
        /// The binned histogram.
        /// </returns>
        public ObservableCollection<MeanValueHistogramBin> HistogramBins
        {
            get
            {
                return (ObservableCollection<MeanValueHistogramBin>)GetValue(HistogramBinsProperty);
            }
            set
            {
                SetValue(HistogramBinsProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the revenue map histogram bins.
        /// </summary>
        public static readonly DependencyProperty HistogramBinsProperty = System.Windows.DependencyProperty.Register("HistogramBins", typeof(ObservableCollection<MeanValueHistogramBin>), typeof(CompareGraphsModel), 
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list of revenues by zone.
        /// </summary>
        /// <value>
        /// The list of revenues by zone.
        /// </value>
        public Dictionary<double, double> ListOfRevenueByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfRevenueByZoneProperty);
            }
            set
            {
                SetValue(ListOfRevenueByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of revenues by zone.
        /// </summary>
        public static readonly DependencyProperty ListOfRevenueByZoneProperty = System.Windows.DependencyProperty.Register("ListOfRevenueByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the list of costs by zone.
        /// </summary>
        /// <value>
        /// The list of costs by zone.
        /// </value>
        public Dictionary<double, double> ListOfCostByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfCostByZoneProperty);
            }
            set
            {
                SetValue(ListOfCostByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of costs by zone.
        /// </summary>
        public static readonly DependencyProperty ListOfCostByZoneProperty = System.Windows.DependencyProperty.Register("ListOfCostByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the list of profit by zone.
        /// </summary>
        /// <value>
        /// The list of profit by zone.
        /// </value>
        public Dictionary<double, double> ListOfProfitByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfProfitByZoneProperty);
            }
            set
            {
                SetValue(ListOfProfitByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of profits.
        /// </summary>
        public static readonly DependencyProperty ListOfProfitByZoneProperty = System.Windows.DependencyProperty.Register("ListOfProfitByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list of revenues per area by zone.
        /// </summary>
        /// <value>
        /// The list of revenues per area by zone.
        /// </value>
        public Dictionary<double, double> ListOfRevenuePerAreaByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfRevenuePerAreaByZoneProperty);
            }
            set
            {
                SetValue(ListOfRevenuePerAreaByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of revenues per area by zone.
        /// </summary>
        public static readonly DependencyProperty ListOfRevenuePerAreaByZoneProperty = System.Windows.DependencyProperty.Register("ListOfRevenuePerAreaByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list costs per area by zone.
        /// </summary>
        /// <value>
        /// The list costs per area by zone.
        /// </value>
        public Dictionary<double, double> ListOfCostPerAreaByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfCostPerAreaByZoneProperty);
            }
            set
            {
                SetValue(ListOfCostPerAreaByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of costs per area by zone.
        /// </summary>
        public static readonly DependencyProperty ListOfCostPerAreaByZoneProperty = System.Windows.DependencyProperty.Register("ListOfCostPerAreaByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list of profit per area by zone.
        /// </summary>
        /// <value>
        /// The list of profit per area by zone.
        /// </value>
        public Dictionary<double, double> ListOfProfitPerAreaByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfProfitPerAreaByZoneProperty);
            }
            set
            {
                SetValue(ListOfProfitPerAreaByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of profits per area.
        /// </summary>
        public static readonly DependencyProperty ListOfProfitPerAreaByZoneProperty = System.Windows.DependencyProperty.Register("ListOfProfitPerAreaByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the revenue, cost and profit of each zone, in total and per area, as the revenue charts show them.
        /// </summary>
        public List<CostRevenueZoneData> CostRevenueData
        {
            get
            {
                return (List<CostRevenueZoneData>)GetValue(CostRevenueDataProperty);
            }
            set
            {
                SetValue(CostRevenueDataProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the revenue, cost and profit of each zone.
        /// </summary>
        public static readonly DependencyProperty CostRevenueDataProperty = System.Windows.DependencyProperty.Register("CostRevenueData", typeof(List<CostRevenueZoneData>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the list of true areas by zone.
        /// </summary>
        /// <value>
        /// The list of true areas by zone.
        /// </value>
        public Dictionary<double, double> ListOfTrueAreasByZone
        {
            get
            {
                return (Dictionary<double, double>)GetValue(ListOfTrueAreasByZoneProperty);
            }
            set
            {
                SetValue(ListOfTrueAreasByZoneProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the list of true areas by zone.
        /// </summary>
        public static readonly DependencyProperty ListOfTrueAreasByZoneProperty = System.Windows.DependencyProperty.Register("ListOfTrueAreasByZone", typeof(Dictionary<double, double>), typeof(CompareGraphsModel),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Title of the value axis on the revenues histogram.
        /// </summary>
        /// 
        /// <returns>
        /// Title of the value axis on the revenues histogram.
        /// </returns>
        public string ValueAxisTitle
        {
            get
            {
                return (string)this.GetValue(ValueAxisTitleProperty);
            }
            set
            {
                this.SetValue(ValueAxisTitleProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ValueAxisTitle.
        /// </summary>
        public static readonly DependencyProperty ValueAxisTitleProperty = System.Windows.DependencyProperty.Register("ValueAxisTitle", typeof(string), typeof(CompareGraphsModel),
             new UIPropertyMetadata(string.Empty));


        /// <summary>
        /// Determine if the optimal yield value box should be editable
        /// </summary>
        public bool OptimalYieldIsAdjustable
        {
            get
            {
                return (bool)GetValue(OptimalYieldIsAdjustableProperty);
            }
            set
            {
                SetValue(OptimalYieldIsAdjustableProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of OptimalYieldIsAdjustable.
        /// </summary>
        public static readonly DependencyProperty OptimalYieldIsAdjustableProperty = DependencyProperty.Register("OptimalYieldIsAdjustable", typeof(bool), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OptimalYieldIsAdjustable_PropertyChanged)));

        /// <summary>
        /// Method that is called when the value of OptimalYieldIsAdjustable changed.
        /// </summary>
        /// <param name="d">The dependency object that changed.</param>
        /// <param name="e">The event args.</param>
        static void OptimalYieldIsAdjustable_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered on this class only, so d is an instance of it.
            CompareGraphsModel cgm = d as CompareGraphsModel;
            // The value of OptimalYieldIsAdjustable is not read. A change only re-runs the
            // opportunity calculation with the current totals.
            cgm.UpdateTotalOpportunity();
        }

        /// <summary>
        /// The optimal yield found to maximize the profits.
        /// </summary>
        public double OptimalYield
        {
            get
            {
                return (double)GetValue(OptimalYieldProperty);
            }
            set
            {
                SetValue(OptimalYieldProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of OptimalYield.
        /// </summary>
        public static readonly DependencyProperty OptimalYieldProperty = DependencyProperty.Register("OptimalYield", typeof(double), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(Double.NaN, new PropertyChangedCallback(OptimalYield_PropertyChanged)));

        /// <summary>
        /// Method that is called when the value of OptimalYield changed.
        /// </summary>
        /// <param name="d">The dependency object that changed.</param>
        /// <param name="e">The event args.</param>
        static void OptimalYield_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompareGraphsModel cgm = d as CompareGraphsModel;
            // Also runs when CalculateCostRevenueData seeds OptimalYield, which is how the
            // opportunity gets its first values.
            cgm.UpdateTotalOpportunity();
        }

        /// <summary>
        /// Gets or sets the optimal yield curve. If the value is set, then the total opportunity value is updated using
        /// this curve and not the optimal value.
        /// </summary>
        /// <value>
        /// The optimal yield curve.
        /// </value>
        public CommonLib.HelperCode.XYZPointList OptimalYieldCurve
        {
            get
            {
                return _optimalYieldCurve;
            }
            set
            {
                _optimalYieldCurve = value;
                // Recomputes immediately. Assigning null switches the opportunity back to the
                // single OptimalYield formula.
                UpdateTotalOpportunity();
            }
        }
        /// <summary>
        /// This is a plain field rather than a dependency property, so only the setter triggers a
        /// recalculation. Changing points inside the list already assigned does not.
        /// </summary>
        private CommonLib.HelperCode.XYZPointList _optimalYieldCurve = null;

        /// <summary>
        /// A set OptimalYieldCurve always takes precedence over the single OptimalYield value.
        /// Without a curve, the opportunity is the revenue at the optimal yield over the whole area
        /// minus the actual revenue. For example, TotalArea 100, OptimalYield 5 and
        /// RevenuePerUnitYield 2 give 1000; with TotalRevenue 800 the result is 200, or 2 per area.
        /// While OptimalYield is still NaN, both results are NaN.
        /// </summary>
        private void UpdateTotalOpportunity()
        {
            // A curve replaces the formula below entirely; OptimalYield is not read on this path.
            if (OptimalYieldCurve != null)
            {
                UpdateTotalOpportunityByCurve();
                return;
            }

            // Compute the total opportunity
            TotalOpportunity = TotalArea * OptimalYield * RevenuePerUnitYield - TotalRevenue;

            // Update the total opportunity per area value
            TotalOpportunityPerArea = TotalOpportunity / TotalArea;
        }

        /// <summary>
        /// Sums area × curve yield × price over all bins, then subtracts the actual revenue. For
        /// example, two bins of 10 area units with curve Z values 4 and 6 at price 2 give 80 + 120
        /// = 200; with TotalRevenue 150 and TotalArea 20, TotalOpportunity is 50 and the per-area
        /// value is 2.5. HistogramBins must be non-null whenever a curve is set, because the
        /// foreach does not check it.
        /// </summary>
        private void UpdateTotalOpportunityByCurve()
        {
            // Accumulates the revenue each bin would earn at its curve yield.
            double maxPotentialRevIM = 0;
            double totalTrueArea = 0.0;
            double yieldArea;

            // This position index ties each bin to the curve point with the same index.
            int c = 0;
            foreach (var bin in HistogramBins)
            {
                // Holds only the current bin's area, not a running sum. It is converted from
                // square meters to the chosen area units so that it matches TotalArea, which is
                // computed the same way.
                totalTrueArea = Units.SquareMeters2ChosenAreaUnits(bin.TrueArea);
                
                // The Z of the curve point at the same position as the bin is used as that bin's
                // yield. The curve must have at least as many points as HistogramBins and be in
                // the same order, since pairing is by index only.
                yieldArea = totalTrueArea * OptimalYieldCurve.Points[c].Z * RevenuePerUnitYield;
                // Only the revenue is summed here. Costs play no part in the opportunity.
                maxPotentialRevIM += yieldArea;
                c++;
            }

            // Compute the total opportunity
            TotalOpportunity = maxPotentialRevIM - TotalRevenue;

            // Update the total opportunity per area value
            TotalOpportunityPerArea = TotalOpportunity / TotalArea;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the financial controls.
        /// </summary>
        /// <value>
        /// <c>true</c> if show the financial controls; otherwise, <c>false</c>.
        /// </value>
        public bool ShowFinancialControls
        {
            get
            {
                return (bool)GetValue(ShowFinancialControlsProperty);
            }
            set
            {
                SetValue(ShowFinancialControlsProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ShowFinancialControls.
        /// </summary>
        public static readonly DependencyProperty ShowFinancialControlsProperty = DependencyProperty.Register("ShowFinancialControls", typeof(bool), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowFinancialControls_PropertyChanged)));

        /// <summary>
        /// Method that is called when the value of ShowFinancialControls changed.
        /// </summary>
        /// <param name="d">The dependency object that changed.</param>
        /// <param name="e">The event args.</param>
        static void ShowFinancialControls_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the selected base layer row.
        /// </summary>
        /// <value>
        /// <c>true</c> if shows the selected base layer row; otherwise, <c>false</c>.
        /// </value>
        public bool ShowBaseLayerRow
        {
            get
            {
                return (bool)GetValue(ShowBaseLayerRowProperty); 
            }
            set
            { 
                SetValue(ShowBaseLayerRowProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ShowBaseLayerRow.
        /// </summary>
        public static readonly DependencyProperty ShowBaseLayerRowProperty = DependencyProperty.Register("ShowBaseLayerRow", typeof(bool), typeof(CompareGraphsModel),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether to show the financial layer row.
        /// </summary>
        /// <value>
        ///   <c>true</c> if shows the financial layer row; otherwise, <c>false</c>.
        /// </value>
        public bool ShowFinancialLayerRow
        {
            get
            {
                return (bool)GetValue(ShowFinancialLayerRowProperty);
            }
            set
            {
                SetValue(ShowFinancialLayerRowProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ShowFinancialLayerRow.
        /// </summary>
        public static readonly DependencyProperty ShowFinancialLayerRowProperty = DependencyProperty.Register("ShowFinancialLayerRow", typeof(bool), typeof(CompareGraphsModel),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether to calculate and show the cost and revenue data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the cost and revenue data is shown; otherwise, <c>false</c>.
        /// </value>
        public bool ShowCostRevenueData
        {
            get
            {
                return (bool)GetValue(ShowCostRevenueDataProperty);
            }
            set
            {
                SetValue(ShowCostRevenueDataProperty, value);
            }
        }

        /// <summary>
        /// Property that holds the value of ShowCostRevenueData.
        /// </summary>
        public static readonly DependencyProperty ShowCostRevenueDataProperty = DependencyProperty.Register("ShowCostRevenueData", typeof(bool), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowCostRevenueData_PropertyChanged)));

        /// <summary>
        /// Method that is called when the value of ShowCostRevenueData changed.
        /// </summary>
        /// <param name="d">The dependency object that changed.</param>
        /// <param name="e">The event args.</param>
        static void ShowCostRevenueData_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When the flag is turned off, the recalculation still runs. It skips the bin loop and
            // publishes zero totals and empty zone dictionaries, which clears the charts instead
            // of leaving stale figures.
            if (e.NewValue != e.OldValue)
            {
                CompareGraphsModel cgm = d as CompareGraphsModel;
                // Resizing only forces ShowBaseLayerRow on; it runs before the recalculation so
                // the row is visible when the new figures are published.
                cgm.SetRevenuesPanelSize();
                cgm.CalculateCostRevenueData();
            }
        }

        /// <summary>
        /// Property that holds the RevenuePerUnitYield variable.
        /// </summary>
        public static readonly DependencyProperty RevenuePerUnitYieldProperty = DependencyProperty.Register("RevenuePerUnitYield", typeof(double), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(RevenuePerUnitYield_PropertyChanged)));

        /// <summary>
        /// Perform the appropiate action when the RevenuePerUnitYield property changed.
        /// </summary>
        /// <param name="d">Object that triggered the event.</param>
        /// <param name="e">Event Arguments.</param>
        static void RevenuePerUnitYield_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A price change alters every bin's revenue, so the whole cost and revenue set is
            // rebuilt, not just the totals.
            if (e.NewValue != e.OldValue)
            {
                CompareGraphsModel cgm = d as CompareGraphsModel;
                cgm.CalculateCostRevenueData();
            }
        }

        /// <summary>
        /// Gets or sets the revenue generated per unit yield.
        /// </summary>
        /// <value>
        ///   <c>double</c> The revenue per unit yield.
        /// </value>
        public double RevenuePerUnitYield
        {
            get
            {
                return (double)GetValue(RevenuePerUnitYieldProperty);
            }
            set
            {
                SetValue(RevenuePerUnitYieldProperty, value);
            }
        }

        /// <summary>
        /// Property that holds CostPerUnitArea.
        /// </summary>
        public static readonly DependencyProperty CostPerUnitAreaProperty = DependencyProperty.Register("CostPerUnitArea", typeof(double), typeof(CompareGraphsModel),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(CostPerUnitArea_PropertyChanged)));

        /// <summary>
        /// Perform the appropiate action when the CostPerUnitArea property changed.
        /// </summary>
        /// <param name="d">Object that triggered the event.</param>
        /// <param name="e">Event Arguments.</param>
        static void CostPerUnitArea_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cost per area enters every bin's cost and profit, so everything is rebuilt here as
            // well.
            if (e.NewValue != e.OldValue)
            {
                CompareGraphsModel cgm = d as CompareGraphsModel;
                cgm.CalculateCostRevenueData();
            }
        }

        /// <summary>
        /// Gets or sets the cost of managing a specific unit area.
        /// </summary>
        /// <value>
        ///   <c>double</c> The cost for managing that area.
        /// </value>
        public double CostPerUnitArea
        {
            get
            {
                return (double)GetValue(CostPerUnitAreaProperty);
            }
            set
            {
                SetValue(CostPerUnitAreaProperty, value);
            }
        }

        #region TotalAreaProperty

        /// <summary>
        /// Gets or sets the total area used to calculate revenues.
        /// </summary>
        /// <value>
        /// The total area.
        /// </value>
        public double TotalArea
        {
            get
            {
                return (double)GetValue(TotalAreaProperty);
            }
            set
            {
                SetValue(TotalAreaProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalArea.
        /// </summary>
        public static readonly DependencyProperty TotalAreaProperty = DependencyProperty.Register("TotalArea", typeof(double), typeof(CompareGraphsModel),
            new UIPropertyMetadata(0.0));

        #endregion

        #region TotalRevenueProperty

        /// <summary>
        /// Gets or sets the total revenue calculated from the revenue map.
        /// </summary>
        /// <value>
        /// The total revenue.
        /// </value>
        public double TotalRevenue
        {
            get
            {
                return (double)this.GetValue(TotalRevenueProperty);
            }
            set
            {
                this.SetValue(TotalRevenueProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalRevenue.
        /// </summary>
        public static readonly DependencyProperty TotalRevenueProperty = System.Windows.DependencyProperty.Register("TotalRevenue",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalCostProperty

        /// <summary>
        /// Gets or sets the total cost.
        /// </summary>
        /// <value>
        /// The total cost.
        /// </value>
        public double TotalCost
        {
            get
            {
                return (double)this.GetValue(TotalCostProperty);
            }
            set
            {
                this.SetValue(TotalCostProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalCost.
        /// </summary>
        public static readonly DependencyProperty TotalCostProperty = System.Windows.DependencyProperty.Register("TotalCost",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalProfitProperty

        /// <summary>
        /// Gets or sets the total profit.
        /// </summary>
        /// <value>
        /// The total profit.
        /// </value>
        public double TotalProfit
        {
            get
            {
                return (double)this.GetValue(TotalProfitProperty);
            }
            set
            {
                this.SetValue(TotalProfitProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalProfit.
        /// </summary>
        public static readonly DependencyProperty TotalProfitProperty = System.Windows.DependencyProperty.Register("TotalProfit",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalRevenuePerAreaProperty

        /// <summary>
        /// Gets or sets the total revenue per area.
        /// </summary>
        /// <value>
        /// The total revenue per area.
        /// </value>
        public double TotalRevenuePerArea
        {
            get
            {
                return (double)this.GetValue(TotalRevenuePerAreaProperty);
            }
            set
            {
                this.SetValue(TotalRevenuePerAreaProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalRevenuePerArea.
        /// </summary>
        public static readonly DependencyProperty TotalRevenuePerAreaProperty = System.Windows.DependencyProperty.Register("TotalRevenuePerArea",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalCostPerAreaProperty

        /// <summary>
        /// Gets or sets the total cost per area.
        /// </summary>
        /// <value>
        /// The total cost per area.
        /// </value>
        public double TotalCostPerArea
        {
            get
            {
                return (double)this.GetValue(TotalCostPerAreaProperty);
            }
            set
            {
                this.SetValue(TotalCostPerAreaProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalCostPerArea.
        /// </summary>
        public static readonly DependencyProperty TotalCostPerAreaProperty = System.Windows.DependencyProperty.Register("TotalCostPerArea",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalProfitPerAreaProperty

        /// <summary>
        /// Gets or sets the total profit per area.
        /// </summary>
        /// <value>
        /// The total profit per area.
        /// </value>
        public double TotalProfitPerArea
        {
            get
            {
                return (double)this.GetValue(TotalProfitPerAreaProperty);
            }
            set
            {
                this.SetValue(TotalProfitPerAreaProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalProfitPerArea.
        /// </summary>
        public static readonly DependencyProperty TotalProfitPerAreaProperty = System.Windows.DependencyProperty.Register("TotalProfitPerArea",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalOpportunityProperty

        /// <summary>
        /// Gets or sets the total opportunity.
        /// </summary>
        /// <value>
        /// The total opportunity.
        /// </value>
        public double TotalOpportunity
        {
            get
            {
                return (double)this.GetValue(TotalOpportunityProperty);
            }
            set
            {
                this.SetValue(TotalOpportunityProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalOpportunity.
        /// </summary>
        public static readonly DependencyProperty TotalOpportunityProperty = System.Windows.DependencyProperty.Register("TotalOpportunity",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #region TotalOpportunityPerAreaProperty

        /// <summary>
        /// Gets or sets the total opportunity per area.
        /// </summary>
        /// <value>
        /// The total opportunity per area.
        /// </value>
        public double TotalOpportunityPerArea
        {
            get
            {
                return (double)this.GetValue(TotalOpportunityPerAreaProperty);
            }
            set
            {
                this.SetValue(TotalOpportunityPerAreaProperty, value);
            }
        }

        /// <summary>
        /// Property that holds TotalOpportunityPerArea.
        /// </summary>
        public static readonly DependencyProperty TotalOpportunityPerAreaProperty = System.Windows.DependencyProperty.Register("TotalOpportunityPerArea",
            typeof(double), typeof(CompareGraphsModel), new UIPropertyMetadata(0.0));

        #endregion

        #endregion // Dependency Properties

        #region Methods

        /// <summary>
        /// Sets the size of the cost revenue dashboard.
        /// </summary>
        public void SetRevenuesPanelSize()
        {
            // This only forces the base layer row visible; no size value is set.
            ShowBaseLayerRow = true;
        }

        /// <summary>
        /// Calculates the cost and revenue data.
        /// </summary>
        public void CalculateCostRevenueData()
        {
            // Rebuilds every total, per-area total and zone dictionary from HistogramBins, keyed
            // by BinValue. For a bin with an area of 2 units, mean 4, RevenuePerUnitYield 3 and
            // CostPerUnitArea 5, revenue is 24, cost 10 and profit 14, or 12, 5 and 7 per area.
            double bValue;
            double revenuePerBin = 0.0;
            double costPerBin = 0.0;
            double profitPerBin = 0.0;
            double totalRevenue = 0.0;
            double totalCost = 0.0;
            double totalArea = 0.0;

            var sumOfRevPerZoneDict = new Dictionary<double, double>();
            var sumOfProfitPerZoneDict = new Dictionary<double, double>();
            var sumOfCostPerZoneDict = new Dictionary<double,double>(); //double = zone number, double=total cost of that zone
            var sumOfRevAreaPerZoneDict = new Dictionary<double, double>();
            var sumOfProfitAreaPerZoneDict = new Dictionary<double, double>();
            var sumOfCostAreaPerZoneDict = new Dictionary<double, double>();

            // Both the flag and the bins are needed. Otherwise the loop is skipped and all sums
            // stay at zero.
            if (ShowCostRevenueData && HistogramBins != null)
            {
                // Compute the revenue, cost, and area by zone.
                foreach (var bin in HistogramBins)
                {
                    // All area-based figures use the chosen area units, so CostPerUnitArea is
                    // taken to be per chosen unit.
                    var totalTrueArea = Units.SquareMeters2ChosenAreaUnits(bin.TrueArea);

                    // Revenue for a bin is its area times its mean yield times the price per unit
                    // yield.
                    revenuePerBin = totalTrueArea * bin.Stats.Mean * RevenuePerUnitYield;
                    totalRevenue = totalRevenue + revenuePerBin;

                    costPerBin = totalTrueArea * CostPerUnitArea;
                    totalCost = totalCost + costPerBin;

                    totalArea += totalTrueArea;
                    // The bin value is the zone key in every dictionary.
                    bValue = bin.BinValue;

                    // Dictionary.Add throws ArgumentException if two bins share a BinValue, so bin
                    // values must be unique. Because the dictionaries are created fresh on each
                    // run and nothing is published until after the loop, a throw here leaves every
                    // total and list property at its previous value.
                    sumOfRevPerZoneDict.Add(bValue, revenuePerBin);
                    // Per-area values divide by the bin's own area. A bin with zero TrueArea
                    // therefore produces NaN or an infinity for that zone instead of an exception.
                    sumOfRevAreaPerZoneDict.Add(bValue, revenuePerBin / (totalTrueArea));
                    
                    sumOfCostPerZoneDict.Add(bValue, costPerBin);
                    sumOfCostAreaPerZoneDict.Add(bValue, costPerBin / (totalTrueArea));

                    // Profit is stored per bin before any per-area division, so the per-area
                    // profit equals revenue per area minus cost per area.
                    sumOfProfitPerZoneDict.Add(bValue, revenuePerBin - costPerBin);
                    sumOfProfitAreaPerZoneDict.Add(bValue, (revenuePerBin - costPerBin) / (totalTrueArea));
                }
            }

            // Update the dependency properties.
            TotalArea = totalArea;
            // TotalArea and TotalRevenue must be stored before the optimal-yield step below,
            // because UpdateTotalOpportunity reads both back from these properties rather than
            // from the local sums.
            TotalRevenue = totalRevenue;
            TotalCost = totalCost;
            // Reads back the two properties assigned just above, so those assignments must stay
            // before this line.
            TotalProfit = TotalRevenue - TotalCost;

            // Update the optimal yield, remember that it is adjustable.
            if (double.IsNaN(OptimalYield))
            {
                // On the first run with bins, OptimalYield starts as NaN and is seeded with the
                // highest bin mean. Setting it fires OptimalYield_PropertyChanged, which already
                // calls UpdateTotalOpportunity, so only the else branch needs an explicit call.
                // With null or empty bins it stays NaN and the opportunity values are not
                // recomputed.
                if (HistogramBins != null && HistogramBins.Count > 0)
                    OptimalYield = HistogramBins.Select((hb) => hb.Stats.Mean).Max();
            }
            else
                UpdateTotalOpportunity();

            // Calculate per area values
            TotalRevenuePerArea = TotalRevenue / TotalArea;
            // When no bins were processed, TotalArea is 0, so these double divisions yield NaN
            // (0/0) instead of throwing. A non-zero total over a zero area yields an infinity.
            TotalCostPerArea = TotalCost / TotalArea;
            TotalProfitPerArea = TotalProfit / TotalArea;
 
            // Fresh dictionaries are assigned on every run. Changing the old ones in place would
            // not raise a property change, because dependency property values of reference type
            // compare by reference.
            ListOfRevenueByZone = sumOfRevPerZoneDict;
            ListOfCostByZone = sumOfCostPerZoneDict;
            ListOfProfitByZone = sumOfProfitPerZoneDict;
            ListOfRevenuePerAreaByZone = sumOfRevAreaPerZoneDict;
            ListOfCostPerAreaByZone = sumOfCostAreaPerZoneDict;
            ListOfProfitPerAreaByZone = sumOfProfitAreaPerZoneDict;
            // Every dictionary holds the same keys, since each bin adds one entry to all six, so
            // the lookups by zone here cannot miss.
            CostRevenueData = sumOfRevPerZoneDict.Keys.Select(zone => new CostRevenueZoneData(zone, sumOfRevPerZoneDict[zone], sumOfCostPerZoneDict[zone], sumOfProfitPerZoneDict[zone],
                                                                                       sumOfRevAreaPerZoneDict[zone], sumOfProfitAreaPerZoneDict[zone])).ToList();
        }
        #endregion

    }
}
