namespace ControlQuickCompare.HelperCode
{
    /// <summary>
    /// Revenue, cost and profit of one zone, in total and per area: one point of the revenue charts.
    /// </summary>
    public class CostRevenueZoneData
    {
        /// <summary>
        /// Values are stored as given and never change after construction. Nothing here derives
        /// Profit or the per-area figures, so the caller must supply consistent numbers.
        /// </summary>
        public CostRevenueZoneData(double zone, double revenue, double cost, double profit, double revenuePerArea, double profitPerArea)
        {
            Zone = zone;
            Revenue = revenue;
            Cost = cost;
            Profit = profit;
            RevenuePerArea = revenuePerArea;
            ProfitPerArea = profitPerArea;
        }

        public double Zone { get; private set; }
        public double Revenue { get; private set; }
        public double Cost { get; private set; }
        public double Profit { get; private set; }
        public double RevenuePerArea { get; private set; }
        public double ProfitPerArea { get; private set; }
    }
}
