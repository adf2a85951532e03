/*
 * Shows a fixed document in a document viewer so a report can be read or printed.
 */
using System.Windows;
using System.Windows.Documents;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowReport.xaml
    /// </summary>
    public partial class WindowReport : Window
    {
        public WindowReport(FixedDocument document)
        {
            InitializeComponent();
            documentViewer.Document = document;
        }
    }
}
