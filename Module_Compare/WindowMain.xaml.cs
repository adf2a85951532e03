/*
 * Hosts a tabbed set of layer comparisons in the main window and can print them as a multi-page
 * report. AddNewComparison creates each ctrlQuickCompare tab and inserts it before a trailing tab
 * item, which always stays last. The window's Settings, layer names and filter regexes are bound
 * into every tab. Each tab's Selections menu is moved into the main menu and shown only while its
 * tab is selected; a GUID in Tag pairs the two. To print, the code selects each tab in turn,
 * snapshots both maps and fills one page per complete comparison from a XAML template file, then
 * restores the original selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using CommonLib.HelperCode;
using ClientLib;
using CommonWindows;
using ControlRegionSelector;
using ControlMapMorpher;
using ControlQuickCompare;


namespace Module_Compare
{
    // WindowMain
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// The default is the font size in TextElement.FontSize's default metadata, so an unset
        /// window uses the standard text size.
        /// </summary>
        public static readonly DependencyProperty LocalFontSizeProperty = DependencyProperty.Register("LocalFontSize", typeof(double), typeof(WindowMain),
                new FrameworkPropertyMetadata(TextElement.FontSizeProperty.DefaultMetadata.DefaultValue, OnLocalFontSizePropertyChanged));

        /// <summary>
        /// The Settings object is shared through a binding with every comparison tab, so replacing
        /// it here reaches all of them.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain), new UIPropertyMetadata(null));

        /// <summary>
        /// These four values are dependency properties so that the bindings made in
        /// AddNewComparison push later changes into every open tab, not only into tabs created
        /// afterwards.
        /// </summary>
        public static readonly DependencyProperty BaseLayer1NameProperty = DependencyProperty.Register("BaseLayer1Name", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty BaseLayer2NameProperty = DependencyProperty.Register("BaseLayer2Name", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty BaseLayer1FilterRegexProperty = DependencyProperty.Register("BaseLayer1FilterRegex", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty BaseLayer2FilterRegexProperty = DependencyProperty.Register("BaseLayer2FilterRegex", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));

        #endregion

        #region Public Properties

        public double LocalFontSize
        {
            get { return (double)GetValue(LocalFontSizeProperty); }
            set { SetValue(LocalFontSizeProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first, because AddNewComparison inserts into tabControlMain
        /// and menuMain, which the XAML creates.
        /// </summary>
        public WindowMain()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WindowMain_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(WindowMain_Closing);

            this.MouseWheel += new MouseWheelEventHandler(WindowMain_MouseWheel);

            // The names and regexes are set before the first tab exists, so its bindings start
            // with these values.
            BaseLayer1Name = "1st layer";
            BaseLayer2Name = "layer to compare";
            BaseLayer1FilterRegex = string.Empty;
            // The regex is case-insensitive. Its first lookahead requires one of the listed
            // keywords anywhere in the name, and its negative lookahead rejects any name that also
            // contains ZONES or CLASSES. For example, "Slope map" matches but "Slope classes" does
            // not. The first layer has no filter.
            BaseLayer2FilterRegex = @"(?i)(?=.*?(?:YIELD|PCD|NDVI|RAPIDEYE CHL3|MONSANTO GBI IMAGERY|GRID|DUALEM|DUAL EM|EM38|EM 38|EM31|EM 31|VERIS|RADIOMETRICS|SLOPE|MAP MATH))(?!.*?(?:ZONES|CLASSES)).*";

            // Window styles keyed by type are not applied automatically to derived window classes,
            // so the style keyed by typeof(Window) is looked up and assigned explicitly.
            this.Style = (Style)this.FindResource(typeof(Window));

            // The first tab is created before Settings is assigned; its Settings binding picks up
            // the value once it is set below.
            AddNewComparison();

            // Settings comes from the server, then four fields are overridden from the command
            // line. A missing argument becomes an empty string rather than null.
            Settings = ServerSettings.GetServerSettings();

            Settings.VADataPath = ComandLineArgs.ValueOfArg("datapath") == null ? string.Empty : ClientLib.ComandLineArgs.ValueOfArg("datapath");
            Settings.LastGrower = ComandLineArgs.ValueOfArg("lastgrower") == null ? string.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastgrower");
            Settings.LastFarm = ComandLineArgs.ValueOfArg("lastfarm") == null ? string.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastfarm");
            Settings.LastField = ComandLineArgs.ValueOfArg("lastfield") == null ? string.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastfield");
        }

        void WindowMain_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private static void OnLocalFontSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue;
            var oldValue = e.OldValue;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// With the window as its own DataContext, the XAML bindings resolve against the dependency
        /// properties declared here.
        /// </summary>
        private void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            //initialize binding for viewmodel here
            this.DataContext = this;
        }

        /// <summary>
        /// Shutting down the application ends the process even if other windows, such as an open
        /// report, are still showing.
        /// </summary>
        private void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Close raises Closing, which shuts down the whole application.
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Wrapper for SettingsProperty; every tab binds its own Settings to this value by path.
        /// </summary>
        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public string BaseLayer1Name
        {
            get { return (string)GetValue(BaseLayer1NameProperty); }
            set { SetValue(BaseLayer1NameProperty, value); }
        }

        public string BaseLayer2Name
        {
            get { return (string)GetValue(BaseLayer2NameProperty); }
            set { SetValue(BaseLayer2NameProperty, value); }
        }

        public string BaseLayer1FilterRegex
        {
            get { return (string)GetValue(BaseLayer1FilterRegexProperty); }
            set { SetValue(BaseLayer1FilterRegexProperty, value); }
        }

        public string BaseLayer2FilterRegex
        {
            get { return (string)GetValue(BaseLayer2FilterRegexProperty); }
            set { SetValue(BaseLayer2FilterRegexProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Set by buttonRemoveTab_Click when the last comparison tab is removed. It lets the next
        /// bring-into-view request of the trailing tab select a comparison instead of creating one;
        /// the handler then clears the flag.
        /// </summary>
        bool _doNotAddNewTab = false;
        /// <summary>
        /// Reaching the trailing tab normally adds a new comparison. When the flag is set, the tab
        /// at Count-2 is selected instead. For example, with [A, +] after a removal, index 0 (A) is
        /// selected.
        /// </summary>
        private void AddTabItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (_doNotAddNewTab)
            {
                _doNotAddNewTab = false;
                tabControlMain.SelectedIndex = tabControlMain.Items.Count - 2;
                return;
            }
            AddNewComparison();
        }

        /// <summary>
        /// The tab header shows both layer names and a close button. The content is the new
        /// control, bound to the window's shared values. The tab is placed just before the trailing
        /// item and selected.
        /// </summary>
        private void AddNewComparison()
        {
            ctrlQuickCompare quickCompare_new = new ctrlQuickCompare();

            //give a name so it can be found later
            quickCompare_new.Name = "quickCompare";
            // The GUID string in Tag pairs this control with its Selections menu item.
            // HideSelectionsMenusExceptFor compares the two tags as object references, and
            // String.ToString returns the same instance, so the pair matches.
            quickCompare_new.Tag = Guid.NewGuid().ToString();
            Console.WriteLine("Added " + quickCompare_new.Tag);

            // Moves the control's Selections menu into the main menu, then hides every other tab's
            // Selections menu so only this new tab's menu shows.
            BindSelectionMenu(quickCompare_new.RegionSelectorTool, quickCompare_new.Tag.ToString());
            HideSelectionsMenusExceptFor(quickCompare_new);

            // Only the first map accepts region selection and manual classification; the second
            // map's region selection is turned off.
            quickCompare_new.BaseLayer1AllowRegionSelection = true;
            quickCompare_new.BaseLayer2AllowRegionSelection = false;
            quickCompare_new.BaseLayer1AllowManualClassification = true;

            TabItem newTabItem = new TabItem();
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            StackPanel spTextBlockNames = new StackPanel();
            TextBlock textBlockComparisonName1stLayer = new TextBlock();
            textBlockComparisonName1stLayer.Name = "textBlockComparisonName1stLayer";

            //set binding
            Binding bindingComparisonName1stLayer = new Binding();
            // The header text blocks follow the control's comparison-name properties, so renaming
            // a layer updates the tab header. Their names let GetFixedDocument find them later.
            bindingComparisonName1stLayer.Source = quickCompare_new;
            bindingComparisonName1stLayer.Path = new PropertyPath(ctrlQuickCompare.ComparisonName1stLayerProperty);
            BindingOperations.SetBinding(textBlockComparisonName1stLayer, TextBlock.TextProperty, bindingComparisonName1stLayer);

            TextBlock textBlockComparisonName2ndLayer = new TextBlock();
            textBlockComparisonName2ndLayer.Name = "textBlockComparisonName2ndLayer";

            //set binding
            Binding bindingComparisonName2ndLayer = new Binding();
            bindingComparisonName2ndLayer.Source = quickCompare_new;
            bindingComparisonName2ndLayer.Path = new PropertyPath(ctrlQuickCompare.ComparisonName2ndLayerProperty);
            BindingOperations.SetBinding(textBlockComparisonName2ndLayer, TextBlock.TextProperty, bindingComparisonName2ndLayer);

            spTextBlockNames.Children.Add(textBlockComparisonName1stLayer);
            spTextBlockNames.Children.Add(textBlockComparisonName2ndLayer);
            sp.Children.Add(spTextBlockNames);

            Button btn = new Button();
            btn.Height = 20;
            btn.Width = 20;
            btn.Padding = new Thickness(0);
            btn.Margin = new Thickness(5, 0, 0, 0);
            btn.Content = "X";
            // The header button removes its own tab; buttonRemoveTab_Click finds the tab by
            // walking up from the button.
            btn.Click += new RoutedEventHandler(buttonRemoveTab_Click);
            sp.Children.Add(btn);
            newTabItem.Header = sp;
            newTabItem.Content = quickCompare_new;


            // Inserting at Count-1 keeps the trailing item last. After the insert, the new tab
            // sits at Count-2, which is then selected.
            tabControlMain.Items.Insert(tabControlMain.Items.Count - 1, newTabItem);
            tabControlMain.SelectedIndex = tabControlMain.Items.Count - 2;
            // Runs a synchronous layout pass right after the new tab is selected, before the
            // bindings below are attached.
            this.UpdateLayout();


            //bindings
            Binding bindingSettings = new Binding("Settings") { Source = this };
            // Each binding uses the window as an explicit Source, because the control's
            // DataContext is not relied on here.
            quickCompare_new.SetBinding(ctrlQuickCompare.SettingsProperty, bindingSettings);

            Binding bindingBaseLayer1Name = new Binding("BaseLayer1Name") { Source = this };
            quickCompare_new.SetBinding(ctrlQuickCompare.BaseLayer1NameProperty, bindingBaseLayer1Name);

            Binding bindingBaseLayer2Name = new Binding("BaseLayer2Name") { Source = this };
            quickCompare_new.SetBinding(ctrlQuickCompare.BaseLayer2NameProperty, bindingBaseLayer2Name);

            Binding bindingBaseLayer1FilterRegex = new Binding("BaseLayer1FilterRegex") { Source = this };
            quickCompare_new.SetBinding(ctrlQuickCompare.BaseLayer1FilterRegexProperty, bindingBaseLayer1FilterRegex);

            Binding bindingBaseLayer2FilterRegex = new Binding("BaseLayer2FilterRegex") { Source = this };
            quickCompare_new.SetBinding(ctrlQuickCompare.BaseLayer2FilterRegexProperty, bindingBaseLayer2FilterRegex);

            //if there is a selected field from last time, copy it to the tab
            if (tabControlMain.Items.Count >= 3)
            {
                // After the insert, the previous comparison sits at Count-3. For example, [A, +]
                // becomes [A, N, +], so A is Items[0]. Only grower, farm and field of the first
                // map are copied.
                ctrlQuickCompare quickCompare_source = UIHelper.FindLogicalChild<ctrlQuickCompare>(((TabItem)this.tabControlMain.Items[tabControlMain.Items.Count - 3]), "quickCompare");
                if (quickCompare_source != null)
                {
                    quickCompare_new.BaseMap1.GrowerName = quickCompare_source.BaseMap1.GrowerName;
                    quickCompare_new.BaseMap1.FarmName = quickCompare_source.BaseMap1.FarmName;
                    quickCompare_new.BaseMap1.FieldName = quickCompare_source.BaseMap1.FieldName;
                }
            }
        }

        /// <summary>
        /// Runs only while the Selections menu is still a child of the control's RootGrid. Once
        /// moved, it is no longer there, so a second call for the same control does nothing.
        /// </summary>
        private void BindSelectionMenu(ctrlRegionSelector regionSelectorTool, string tag )
        {
            //bind the seelction commands
            if (regionSelectorTool.RootGrid.Children.Contains(regionSelectorTool.MenuItemSelections))
            {
                // The tag is what HideSelectionsMenusExceptFor and the tab selection handler match
                // against the owning control's Tag.
                regionSelectorTool.MenuItemSelections.Tag = tag;
                // An element can have only one logical parent, so the menu must leave the grid
                // before it can be added to the main menu.
                regionSelectorTool.RootGrid.Children.Remove(regionSelectorTool.MenuItemSelections);
                // Inserting at Count-1 keeps the main menu's last item in last place.
                this.menuMain.Items.Insert(this.menuMain.Items.Count - 1, regionSelectorTool.MenuItemSelections);
                regionSelectorTool.MenuItemSelections.Visibility = Visibility.Visible;
                // The menu item now lives outside the control's element tree. Each command is
                // therefore bound on its own menu item, wired to this regionSelectorTool's
                // handlers, so it runs against the right tab's selector.
                CommandBinding commandBindingSelectAll = new CommandBinding(ctrlRegionSelector.SelectAllCommand);
                commandBindingSelectAll.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectAllCommandHandler);
                commandBindingSelectAll.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectAllCommandCanExecute);
                regionSelectorTool.MenuItemSelectAll.CommandBindings.Add(commandBindingSelectAll);

                CommandBinding commandBindingSelectAllIncludingBackground = new CommandBinding(ctrlRegionSelector.SelectAllIncludingBackgroundCommand);
                commandBindingSelectAllIncludingBackground.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectAllIncludingBackgroundCommandHandler);
                commandBindingSelectAllIncludingBackground.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectAllIncludingBackgroundCommandCanExecute);
                regionSelectorTool.MenuItemSelectAllIncludingBackground.CommandBindings.Add(commandBindingSelectAllIncludingBackground);

                CommandBinding commandBindingSelectNone = new CommandBinding(ctrlRegionSelector.SelectNoneCommand);
                commandBindingSelectNone.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectNoneCommandHandler);
                commandBindingSelectNone.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectNoneCommandCanExecute);
                regionSelectorTool.MenuItemSelectNone.CommandBindings.Add(commandBindingSelectNone);

                CommandBinding commandBindingSelectInvert = new CommandBinding(ctrlRegionSelector.SelectInvertCommand);
                commandBindingSelectInvert.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectInvertCommandHandler);
                commandBindingSelectInvert.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectInvertCommandCanExecute);
                regionSelectorTool.MenuItemSelectInvert.CommandBindings.Add(commandBindingSelectInvert);

                CommandBinding commandBindingExpandRegion = new CommandBinding(ctrlRegionSelector.SelectExpandCommand);
                commandBindingExpandRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectExpandCommandHandler);
                commandBindingExpandRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectExpandCommandCanExecute);
                regionSelectorTool.MenuItemSelectExpand.CommandBindings.Add(commandBindingExpandRegion);

                CommandBinding commandBindingContractRegion = new CommandBinding(ctrlRegionSelector.SelectContractCommand);
                commandBindingContractRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectContractCommandHandler);
                commandBindingContractRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectContractCommandCanExecute);
                regionSelectorTool.MenuItemSelectContract.CommandBindings.Add(commandBindingContractRegion);

                CommandBinding commandBindingBufferRegion = new CommandBinding(ctrlRegionSelector.SelectBufferCommand);
                commandBindingBufferRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectBufferCommandHandler);
                commandBindingBufferRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectBufferCommandCanExecute);
                regionSelectorTool.MenuItemSelectBuffer.CommandBindings.Add(commandBindingBufferRegion);

                CommandBinding commandBindingCollapseBackgroundRegion = new CommandBinding(ctrlRegionSelector.SelectCollapseBackgroundCommand);
                commandBindingCollapseBackgroundRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectCollapseBackgroundCommandHandler);
                commandBindingCollapseBackgroundRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectCollapseBackgroundCommandCanExecute);
                regionSelectorTool.MenuItemCollapseBackground.CommandBindings.Add(commandBindingCollapseBackgroundRegion);

                CommandBinding commandBindingLoadSelectionRegion = new CommandBinding(ctrlRegionSelector.SelectLoadCommand);
                commandBindingLoadSelectionRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectLoadCommandHandler);
                commandBindingLoadSelectionRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectLoadCommandCanExecute);
                regionSelectorTool.MenuItemLoadSelectionFromDisk.CommandBindings.Add(commandBindingLoadSelectionRegion);

                CommandBinding commandBindingSaveSelectionRegion = new CommandBinding(ctrlRegionSelector.SelectSaveCommand);
                commandBindingSaveSelectionRegion.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectSaveCommandHandler);
                commandBindingSaveSelectionRegion.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectSaveCommandCanExecute);
                regionSelectorTool.MenuItemSaveSelectionToDisk.CommandBindings.Add(commandBindingSaveSelectionRegion);
            }
        }

        /// <summary>
        /// Removes the tab whose X button was clicked, together with its Selections menu in the
        /// main menu.
        /// </summary>
        private void buttonRemoveTab_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button sits in the tab header, so its TabItem ancestor is the tab to remove.
            var TabItem_toBeRemoved = UIHelper.TryFindParent<TabItem>(btn);
            if (tabControlMain.Items.Contains(TabItem_toBeRemoved))
            {
                // The flag is set only when the removed tab is the last comparison and another
                // remains. With [A, B, +], removing B at index 1 sets it. With [A, +], removing A
                // leaves only the trailing item, so the next request adds a fresh comparison.
                if (tabControlMain.Items.Count > 2 && tabControlMain.Items.IndexOf(TabItem_toBeRemoved) == tabControlMain.Items.Count - 2)
                {
                    _doNotAddNewTab = true;
                }
                ctrlQuickCompare quickCompare_toBeRemoved = null;
                try
                {
                    // If the control or its menu cannot be found, the exception is logged and the
                    // tab stays in place, because its removal comes after the menu removal.
                    quickCompare_toBeRemoved = UIHelper.FindLogicalChild<ctrlQuickCompare>(TabItem_toBeRemoved, "quickCompare");
                    menuMain.Items.Remove(quickCompare_toBeRemoved.RegionSelectorTool.MenuItemSelections);
                    tabControlMain.Items.Remove(TabItem_toBeRemoved);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                MessageBox.Show("This is a tab problem");
            }
        }

        //PrintCommand
        private void PrintCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The template folder getter shows its own message when the folder is missing, so here
            // the command simply stops.
            if (string.IsNullOrEmpty(this.PrintTemplatesFolder))
            {
                return;
            }
            // Building the document switches tabs while it runs; the report window opens only
            // after the original tab is selected again.
            FixedDocument doc = GetFixedDocument();
            WindowReport wr = new WindowReport(doc);
            wr.WindowState = WindowState.Maximized;
            wr.Show();
        }
        private void PrintCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Builds one page per comparison tab whose two layer names are both set, skipping the
        /// trailing item. Page numbers count only included pages.
        /// </summary>
        private FixedDocument GetFixedDocument()
        {
            FixedDocument fixedDocument = new FixedDocument();

            switch (Settings.PageType)
            {
                case PageTypes.A4Portrait:
                    // Sizes are in WPF device-independent units of 1/96 inch. For example, Letter
                    // is 8.5 × 96 = 816 by 11 × 96 = 1056. Any other page type keeps the
                    // document's default size.
                    fixedDocument.DocumentPaginator.PageSize = new Size(793.6992, 1122.5184);//A4
                    break;
                case PageTypes.LetterPortrait:
                    fixedDocument.DocumentPaginator.PageSize = new Size(816, 1056);//LETTER
                    break;
                default:
                    break;
            }

            // Remembered so the user's tab can be selected again after the loop.
            int currentTab = tabControlMain.SelectedIndex;

            int pageNumber = 0;
            // Count-1 leaves out the trailing item.
            for (int i = 0; i < tabControlMain.Items.Count - 1; i++)
            {
                // A TabControl shows only the selected tab's content, so each tab is selected
                // before its maps are laid out and captured.
                tabControlMain.SelectedIndex = i;
                TabItem tabItem = (TabItem)tabControlMain.Items[i];
                ctrlQuickCompare quickCompare = UIHelper.FindLogicalChild<ctrlQuickCompare>(tabItem, "quickCompare");
                if (quickCompare != null)
                {
                    TextBlock textBlockComparisonName1stLayer = UIHelper.FindLogicalChild<TextBlock>(tabItem, "textBlockComparisonName1stLayer");
                    TextBlock textBlockComparisonName2ndLayer = UIHelper.FindLogicalChild<TextBlock>(tabItem, "textBlockComparisonName2ndLayer");
                    // A tab whose header shows "Empty Layer" for either layer gets no page.
                    if (textBlockComparisonName1stLayer.Text != "Empty Layer" && textBlockComparisonName2ndLayer.Text != "Empty Layer")//missing layer
                    {
                        pageNumber++;
                        PageContent pageContent = new PageContent();
                        fixedDocument.Pages.Add(pageContent);

                        // Both maps zoom to their full extent before the layout pass, so the
                        // snapshots show the whole field.
                        quickCompare.BaseMap1.Map.ZoomToFullExtent();

                        quickCompare.BaseMap2.Map.ZoomToFullExtent();


                        this.UpdateLayout();
                        quickCompare.UpdateLayout();

                        // Only the graphs currently visible in the control go into the report.
                        ControlQuickCompare.HelperCode.CompareGraphsModel activeCompareGraphModelCombined = quickCompare.VisibleGraphsModel;

                        ((IAddChild)pageContent).AddChild(GetFixedPage(pageNumber, quickCompare.BaseMap1, new ctrlComparisonReport(textBlockComparisonName1stLayer.Text, textBlockComparisonName2ndLayer.Text, quickCompare.BaseMap1.Map.SnapShot, quickCompare.BaseMap2.Map.SnapShot, activeCompareGraphModelCombined)));
                    }
                }
            }

            // Restoring the selection raises SelectionChanged again, which shows the matching
            // Selections menu.
            tabControlMain.SelectedIndex = currentTab;

            return fixedDocument;
        }

        /// <summary>
        /// Loads a fresh FixedPage from the selected template file on every call, so each page gets
        /// its own element tree. The page is data-bound to a PageData holding size, margins, field
        /// names, logos and the body.
        /// </summary>
        private FixedPage GetFixedPage(int pageNumber, ctrlMapMorpher baseMap1, ctrlComparisonReport pageContent)
        {
            PageData pageData = new PageData();

            switch (Settings.PageType)
            {
                case PageTypes.A4Portrait:
                    pageData.PageHeight = 1122.5184;
                    pageData.PageWidth = 793.6992;
                    break;
                case PageTypes.LetterPortrait:
                    pageData.PageHeight = 1056;
                    pageData.PageWidth = 816;
                    break;
                default:
                    break;
            }
            // Margins are fixed at 50 units on every side, whatever the page type.
            pageData.PageMarginLeft = 50;
            pageData.PageMarginRight = 50;
            pageData.PageMarginTop = 50;
            pageData.PageMarginBottom = 50;

            // Grower, farm and field on the page come from the first map only.
            pageData.Grower = baseMap1.GrowerName;
            pageData.Farm = baseMap1.FarmName;
            pageData.Field = baseMap1.FieldName;
            pageData.PageTitle = string.Empty;
            pageData.PageNumber = pageNumber;
            pageData.CustomLogoPath = Settings.CustomLogoPath;
            pageData.CustomFooterPath = Settings.CustomFooterPath;

            pageData.BodyContent = pageContent;

            string templatePath = string.Empty;
            FixedPage pageFixed;

            // The template is the file named after Settings.SelectedPageTemplate, with ".xaml"
            // added, inside the print templates folder.
            templatePath = System.IO.Path.Combine(this.PrintTemplatesFolder, Settings.SelectedPageTemplate + ".xaml");
            string curDir = System.IO.Path.GetDirectoryName(templatePath);
            using (FileStream fs = File.OpenRead(templatePath))
            {
                // The trailing backslash makes the base URI a directory, so relative resource
                // paths in the template resolve inside the templates folder instead of against its
                // parent.
                pageFixed = (FixedPage)XamlReader.Load(fs, new ParserContext { BaseUri = new Uri(curDir + "\\") });//this will set the uri base so the binary format resources (ie: the binary xaml that is written in the folder) is loaded properly
            }

            // Template bindings read their values from this PageData.
            pageFixed.DataContext = pageData;


            return pageFixed;
        }

        /// <summary>
        /// Recomputed on each access, and it shows a message box each time the folder is missing.
        /// Callers treat an empty string as "cannot print".
        /// </summary>
        public string PrintTemplatesFolder
        {
            get
            {
                // Goes one directory up from the folder of the running assembly, then down into
                // the fixed relative templates path.
                var appVADirCommon = Directory.GetParent(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;//top VA dir
                var ResourcesAndTemplatesFolder = System.IO.Path.Combine(appVADirCommon, @"VA Resources\Resources\PrintTemplates");
                if (Directory.Exists(ResourcesAndTemplatesFolder))
                {
                    return ResourcesAndTemplatesFolder;
                }
                else
                {
                    MessageBox.Show("There is a problem with your print templates. You may need to download the latest VA Resources module...");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Render the control you want to print to a bitmap
        /// </summary>
        public RenderTargetBitmap GetBitmap(FrameworkElement control)
        {
            //Get the target bitmap to draw on    
            int height = (int)(control.ActualHeight);
            // Sizes are truncated to whole pixels. A control with zero width or height yields null
            // instead of a bitmap.
            int width = (int)(control.ActualWidth);
            if (height * width > 0)
            {
                // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches
                // the control's layout size.
                RenderTargetBitmap target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                // Drawing through a VisualBrush into a rectangle at the origin captures the
                // control without the offset it has inside its parent.
                VisualBrush visualBrush = new VisualBrush(control);
                using (drawingContext)
                {
                    drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
                }
                // The drawing context is closed by the using block before rendering, as
                // RenderTargetBitmap needs the finished drawing.
                target.Render(drawingVisual);
                return target;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the main menu showing only the Selections menu that belongs to the newly selected
        /// comparison tab.
        /// </summary>
        private void tabControlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = (TabControl)sender;
            if (tabControl.SelectedItem != null)
            {
                // The trailing item's content is not a ctrlQuickCompare, so selecting it only logs
                // a message.
                object tabItem_content = (tabControl.SelectedItem as TabItem).Content;
                if (tabItem_content == null)
                {
                    Console.WriteLine("selectedItem == null!");
                }
                else
                {
                    // An exact type check, so a subclass of ctrlQuickCompare would not count.
                    if (tabItem_content.GetType() == typeof(ctrlQuickCompare))
                    {
                        ctrlQuickCompare quickCompare = (ctrlQuickCompare)tabItem_content;
                        HideSelectionsMenusExceptFor(quickCompare);
                    }
                    else
                    {
                        Console.WriteLine("NULL TAB!");
                    }
                }
            }
        }

        /// <summary>
        /// Works on the main menu's direct MenuItem children whose header text starts with
        /// "Selections"; all other items keep their visibility.
        /// </summary>
        private void HideSelectionsMenusExceptFor(ctrlQuickCompare quickCompare)
        {
            foreach (object item in this.menuMain.Items)
            {
                if (item.GetType() == typeof(MenuItem))
                {
                    MenuItem mi = (MenuItem)item;
                    Console.WriteLine(mi.Header.ToString());
                    // The check is case-sensitive and uses the header's ToString text.
                    if (mi.Header.ToString().StartsWith("Selections"))
                    {
                        // Tags are compared as object references, which match because each menu
                        // holds its owning control's tag string instance.
                        if (quickCompare.Tag == mi.Tag)
                        {
                            mi.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // Collapsed rather than Hidden, so hidden menus take no space in the
                            // menu bar.
                            mi.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }
        #endregion

    }
    // WindowMain
}
