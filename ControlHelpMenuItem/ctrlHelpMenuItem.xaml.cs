/*
 * Implements a WPF help menu item whose click handlers gather details about the running program
 * and show them in separate windows. Module info comes from info.xml next to the executing
 * assembly, the change log from ChangeLog.txt, and help pages from HelpFile.xps. The About page is
 * an embedded resource written to a temporary .html file. Other handlers copy the version number
 * to the clipboard, open a mail message or web page through the shell, and capture the owning
 * window as an image for the clipboard, a file or a settings dialog. The owning window is looked
 * up lazily and cached once found, and the screenshot and dialog code all reads it through that
 * cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Xml;

using System.Windows.Xps.Packaging;

using Commonlib = CommonLib.HelperCode;
using System.Xml.XPath;
using System.Windows.Markup;

namespace ControlHelpMenuItem
{
    /// <summary>
    /// Interaction logic for ctrlHelpMenuItem.xaml
    /// </summary>
    public partial class ctrlHelpMenuItem :  MenuItem 
    {
        public ctrlHelpMenuItem()
        {
            InitializeComponent();

            // Bindings in the markup resolve against this instance, so a host that replaces
            // DataContext would cut them off.
            this.DataContext = this; // for binding to VersionNumber property
        }

        /// <summary>
        /// Holds the shared settings object, null by default; it is handed unchanged to the display
        /// settings window, which gets null if the host never set it.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(Commonlib.GlobalProperties), typeof(ctrlHelpMenuItem),
                                                            new UIPropertyMetadata(null));
        public Commonlib.GlobalProperties Settings
        {
            get { return (Commonlib.GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        /// <summary>
        /// Backing field for ParentWindow; stays null until a lookup succeeds.
        /// </summary>
        Window _parentWindow;
        private Window ParentWindow
        {
            get
            {
                // The lookup walks up from this control, so it only succeeds once the menu item
                // sits inside a window; a null result is not cached, so the next access tries
                // again.
                if (null == _parentWindow) _parentWindow = Commonlib.UIHelper.TryFindParent<Window>(this);
                return _parentWindow;
            }
        }

        /// <summary>
        /// Defaults to "Help" unless the host assigns other header text.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(String), typeof(ctrlHelpMenuItem),
                                                   new UIPropertyMetadata("Help"));
        public String HeaderText
        {
            get { return (String)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// Copies the bitmap into a buffer of 4 bytes per pixel (a 10×5 image needs 200 bytes,
        /// copied with a row stride of 40) and wraps a new Pbgra32 bitmap of that data as the
        /// single frame of a PNG encoder; the caller still has to save the encoder to a stream.
        /// </summary>
        PngBitmapEncoder PngEncoder(WriteableBitmap wb)
        {
            var pixels = new byte[wb.PixelWidth * wb.PixelHeight * 4];
            wb.CopyPixels(pixels, wb.PixelWidth * 4, 0);
            var encoder = new PngBitmapEncoder();
            var source = BitmapSource.Create(wb.PixelWidth, wb.PixelHeight,
                               wb.DpiX, wb.DpiY,
                               System.Windows.Media.PixelFormats.Pbgra32,
                               wb.Palette, pixels, wb.BackBufferStride);
            encoder.Frames.Add(BitmapFrame.Create(source));

            return encoder;
        }

        /// <summary>
        /// Copy the version number to the clipboard.
        /// </summary>
        private void buttonCopyVersionToClipBoard_Click(object sender, RoutedEventArgs e)
        {
            // VersionNumber is read twice here, once for the clipboard and once for the message,
            // and each read queries the assembly again.
            Clipboard.SetText(VersionNumber);
            MessageBox.Show("Nicely done! You now have the code '" + VersionNumber + "' resident in your clipboard area. Paste it somewhere, wipe the sweat off your brow, and then go have a beer to celebrate this fabulous achievement.");
        }

        public string VersionNumber
        {
            get
            {
                // The version is taken for the entry assembly, the started executable, not for
                // this control library, and is turned into text on every read.
                var version1 = Commonlib.AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetEntryAssembly());
                return version1.ToString();
            }
        }

        private void menuItemModuleInfo_Click(object sender, RoutedEventArgs e)
        {
            // info.xml is looked for beside the assembly that contains this control, which may not
            // be the executable's folder.
            String moduleInfoFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),  
                                              "info.xml");
            String text = GetModuleInfo(moduleInfoFileName);
            Window windowBrowser = new CommonWindows.WindowSinglePageBrowser(text, "Module Info")
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.ToolWindow
            };
            windowBrowser.ShowDialog();
        }

        /// <summary>
        /// Builds display text from the info/title and info/description elements, each trimmed of
        /// spaces, tabs and line breaks. For title "Tools" and description "Helps" the result is
        /// Tools, a newline, "==", two newlines, then Helps. A missing file yields a fixed apology.
        /// Any failure, including a missing element whose Value access throws, yields an apology
        /// plus the exception message, so this method does not throw.
        /// </summary>
        private string GetModuleInfo(String filename)
        { 
            String text = String.Empty;
            try
            {
                if (File.Exists(filename))
                {
                    XmlTextReader reader = new XmlTextReader(filename);
                    // With no resolver, external entities or DTDs named in the file are not
                    // fetched during parsing.
                    reader.XmlResolver = null;
                    
                    XPathDocument doc = new XPathDocument(reader);

                    String title = doc.CreateNavigator().SelectSingleNode("info/title").Value.Trim(new char[] {' ', '\r', '\n', '\t'} );
                    String description = doc.CreateNavigator().SelectSingleNode("info/description").Value.Trim(new char[] {' ', '\r', '\n', '\t'} );
                    text = title + Environment.NewLine + "==" + Environment.NewLine + Environment.NewLine + description;
                }
                else
                {
                    text = "Sorry, there is no description available for this module.";
                }
            }
            catch (Exception ex)
            {
                text = "Sorry, there was a problem getting the module description." + Environment.NewLine + ex.Message;
            }
            return text;
        }

        private void menuItemChangeLog_Click(object sender, RoutedEventArgs e)
        {
            String changeLogFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),  
                                       "ChangeLog.txt");
            // Whatever happens, text ends up holding either the file contents or a message, so the
            // window below always opens.
            String text = string.Empty;
            if (File.Exists(changeLogFileName))
            {
                try
                {
                    text = File.ReadAllText(changeLogFileName);
                }
                catch (Exception ex)
                {
                    text = "Sorry, there was a problem reading the change log: " + Environment.NewLine + ex.Message;
                }
            }
            else
            {
                text = "Sorry, there is no change log...";
            }

            Window windowBrowser = new CommonWindows.WindowSinglePageBrowser(text, "Change Log")
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.ToolWindow
            };
            windowBrowser.ShowDialog();
        
        }

        private void menuItemSendFeedback(object sender, RoutedEventArgs e)
        {
            // Hands a mailto URI to the registered mail handler; the subject is the owning
            // window's title plus " feedback", so a window titled "Editor" gives "Editor
            // feedback".
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:support@helpdesk.example?" +
                "subject=" + ParentWindow.Title  + " feedback" + 
                "&body=Type your message here") { UseShellExecute = true });
        }

        private void menuItemFollowTwitter(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the URL in the default browser instead of trying
            // to run it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://twitter.com/Example_Product") { UseShellExecute = true });
        }

        private void menuItemDisplaySettings(object sender, RoutedEventArgs e)
        {
            // ScreenShot is rendered once here, before the dialog opens, so the dialog shows the
            // window as it looked at that moment.
            Window windowDisplaySettings = new CommonWindows.WindowDisplaySettings(this.Settings, ScreenShot)
            {
                Owner = ParentWindow
            };
            windowDisplaySettings.ShowDialog();
        }

        private void menuItemScreenCaptureToClipboard(object sender, RoutedEventArgs e)
        {
            Clipboard.SetImage(ScreenShotFullWindow());
        }

        private void menuItemScreenCaptureToFile(object sender, RoutedEventArgs e)
        {
            var image = ScreenShotFullWindow();
            // A file is only saved when the capture produced an image.
            if (null != image)
            {
                Commonlib.IO.FileIoHelpers.SaveBitmapSourceToFile(image);
            }
        }

        /// <summary>
        /// Captures the screen area the owning window covers, at its actual size. The Left and Top
        /// of a maximized WPF window report its restored position, so a maximized window is
        /// captured from the screen origin instead; a 1920×1040 maximized window gives the rect (0,
        /// 0, 1920, 1040).
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource ScreenShotFullWindow()
        {
            if (ParentWindow.WindowState == WindowState.Maximized)
            {
                return Commonlib.CaptureScreenshot.Capture(new Rect(0, 0, ParentWindow.ActualWidth, ParentWindow.ActualHeight));
            }
            else
            {
                return Commonlib.CaptureScreenshot.Capture(new Rect(ParentWindow.Left, ParentWindow.Top, ParentWindow.ActualWidth, ParentWindow.ActualHeight));
            }
        }

        /// <summary>
        /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/c6721f53-1a07-4b03-887f-7e60fabb5eb6/how-do-i-take-a-screenshot-of-my-application?forum=wpf
        /// </summary>
        public System.Windows.Media.Imaging.RenderTargetBitmap ScreenShot
        {
            get
            {
                // http://stackoverflow.com/questions/5946570/copy-the-current-visual-to-clipboard
                int height = (int)ParentWindow.ActualHeight;
                // Actual sizes are truncated to whole pixels; at 96 DPI one device-independent
                // unit equals one pixel.
                int width = (int)ParentWindow.ActualWidth;
                // A zero width or height, for example before layout, makes the product 0 and the
                // property returns null.
                if (height * width > 0)
                {
                    System.Windows.Media.Imaging.RenderTargetBitmap renderBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    // Painting the window through a VisualBrush into a rectangle at the origin
                    // draws it from its own top-left corner, wherever it sits on screen.
                    VisualBrush visualBrush = new VisualBrush(ParentWindow);
                    // Disposing the context closes it, which must happen before Render so the
                    // drawing is committed to the visual.
                    using (drawingContext)
                    {
                        drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
                    }
                    renderBitmap.Render(drawingVisual);
                    return renderBitmap;
                }
                else
                {
                    return null;
                }
            }
        }
  
        private void menuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            String uriAboutPath = GetAboutHtmlLocation();
            // Constructing a Uri from a local path gives a file URI for the temporary page.
            Window windowBrowser = new CommonWindows.WindowWebBrowser(new Uri(uriAboutPath), "About")
            {
                Owner = ParentWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.ToolWindow
            };
            windowBrowser.ShowDialog();
        }

        private String GetAboutHtmlLocation()
        {
           
            try
            {
                // The resource text is stored under a temp name with an .html extension so the
                // browser window treats it as HTML; ChangeExtension only alters the path string,
                // and the StreamWriter creates or overwrites that file.
                String text = Properties.Resources.About; 
                string path = System.IO.Path.GetTempFileName();
                path = System.IO.Path.ChangeExtension(path, ".html");
                using (TextWriter tw = new StreamWriter(path))
                {
                    tw.Write(text);
                }
                return path;
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }

        }

        private void menuItemHelpFile_Click(object sender, RoutedEventArgs e)
        {
            String helpFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),  
                                       "HelpFile.xps");
            if (File.Exists(helpFileName))
            {
                try
                {
                    // The help file is opened with read access only.
                    XpsDocument doc = new XpsDocument(helpFileName, FileAccess.Read);
                    FixedDocumentSequence docSeq = doc.GetFixedDocumentSequence();

                    // create a new fixed document from all pages and show it
                    FixedDocument fd = CreateNewFixedDocumentFromPages(GetAllPages(docSeq));
                    Window windowBrowser = new global::CommonWindows.WindowReport(fd)
                    {
                        // The title uses the running executable's name without extension, so
                        // "Editor.exe" gives "Help file - Editor".
                        Title = "Help file - " + System.IO.Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName),
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    // Setting the state in SourceInitialized maximizes the window once its handle
                    // exists, before it first appears.
                    windowBrowser.SourceInitialized += (s, a) => windowBrowser.WindowState = WindowState.Maximized;
                    // Show rather than ShowDialog leaves the help window modeless, so the rest of
                    // the application stays usable.
                    windowBrowser.Show();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Sorry, there was a problem reading the help file: " + Environment.NewLine + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Sorry, there is no help file...");
            }
            
        }

        #region Helper Methods

        /// <summary>
        /// Loads each referenced document (forceReload is true) and appends its pages in sequence
        /// order; an empty sequence yields an empty list.
        /// </summary>
        public static List<PageContent> GetAllPages(FixedDocumentSequence documentSequence)
        {
            IEnumerable<FixedDocument> docs = documentSequence.References.Select(r => r.GetDocument(true));

            List<PageContent> pages = new List<PageContent>();

            foreach (FixedDocument doc in docs)
                pages.AddRange(doc.Pages);

            return pages;
        }

        /// <summary>
        /// Copies the pages the same way as CreateNewFixedDocumentFromPages, then wraps the one
        /// resulting document in a new sequence through a DocumentReference.
        /// </summary>
        public static FixedDocumentSequence CreateNewDocumentFromPages(IEnumerable<PageContent> pages)
        {
            FixedDocumentSequence fds = new FixedDocumentSequence();
            DocumentReference dr = new DocumentReference();
            FixedDocument doc = new FixedDocument();
            dr.SetDocument(doc);

            foreach (PageContent pc in pages)
            {
                PageContent newPageContent = new PageContent();
                newPageContent.Source = pc.Source;
                ((IUriContext)newPageContent).BaseUri = ((IUriContext)pc).BaseUri;
                newPageContent.GetPageRoot(true);
                doc.Pages.Add(newPageContent);
            }
            fds.References.Add(dr);

            return fds;
        }

        /// <summary>
        /// A PageContent belongs to one FixedDocument, so each page is added as a new PageContent
        /// that points at the same source.
        /// </summary>
        public static FixedDocument CreateNewFixedDocumentFromPages(IEnumerable<PageContent> pages)
        {
            FixedDocument fixedDocument = new FixedDocument();

            foreach (PageContent pc in pages)
            {
                PageContent newPageContent = new PageContent();
                newPageContent.Source = pc.Source;
                ((IUriContext)newPageContent).BaseUri = ((IUriContext)pc).BaseUri;
                // Forces the page to be loaded from its source now rather than on first display.
                newPageContent.GetPageRoot(true);
                fixedDocument.Pages.Add(newPageContent);
            }

            return fixedDocument;
        }

        #endregion
   
    }
}
