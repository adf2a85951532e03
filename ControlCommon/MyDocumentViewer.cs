using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Documents;

namespace ControlCommon
{
    /// <summary>
    /// Custom DocumentViewer to allow setting of DocumentPageSize property.
    /// </summary>
    public class MyDocumentViewer : DocumentViewer
    {
        public Size DocumentPageSize { get; set; }

        protected override void OnPrintCommand()
        {
            // the print Queue will assign a default PrintTicket
            PrintQueue PrintQueue = GetPrintQueue();
            // Null means the user cancelled the print dialog, so nothing is printed.
            if (PrintQueue == null)
                return;

            // this is the default PrintTicket and capabilities of the printer
            PrintTicket PrintTicket = PrintQueue.UserPrintTicket;
            PrintQueue.GetPrintCapabilities();

            // Sizes are in WPF device-independent units (1/96 inch), so US Letter is 816 x 1056.
            // This overrides whatever paper the user picked in the dialog.
            PrintTicket.PageMediaSize = new PageMediaSize(DocumentPageSize.Width, DocumentPageSize.Height);

            // The changed ticket is written back so the queue uses the custom page size.
            PrintQueue.UserPrintTicket = PrintTicket;

            // Let's work on the output
            FixedDocument document = this.Document as FixedDocument;
            document.PrintTicket = PrintTicket;
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(PrintQueue);

            // This could be a very long job but fortunately it is asynchronous
            writer.WriteAsync(document, PrintTicket);
        }

        public PrintQueue GetPrintQueue()
        {
            // we need to pop-up our system print dialog
            PrintDialog dialog = new PrintDialog();
            // Only a true result yields a queue; false or null counts as cancel.
            bool? result = dialog.ShowDialog();

            // this will return a PrintQueue that can be modified then sent back to the printer
            if (result != null && result.Value == true)
                return dialog.PrintQueue;

            return null;
        }
    }
}
