using System.Windows.Controls;

namespace CommonWindows
{
    /// <summary>
    /// What a print template page binds to: page size and margins, the grower/farm/field and title of the page, and its body.
    /// </summary>
    public class PageData
    {
        public double PageHeight { get; set; }
        public double PageWidth { get; set; }
        public double PageMarginLeft { get; set; }
        public double PageMarginRight { get; set; }
        public double PageMarginTop { get; set; }
        public double PageMarginBottom { get; set; }
        public string Grower { get; set; }
        public string Farm { get; set; }
        public string Field { get; set; }
        public string PageTitle { get; set; }
        public int PageNumber { get; set; }
        public string CustomLogoPath { get; set; }
        public string CustomFooterPath { get; set; }
        public Control BodyContent { get; set; }
    }
}
