/*
 * Lets the user edit how a raster is split into classes, working on a copy of the given settings
 * so the original stays untouched until the host decides. The constructor copies each setting and
 * the break list, computes breaks from the raster if there are none, and binds the form to the
 * copy. Find breaks recomputes them from the current method and parameters. Adding or removing a
 * break by hand switches the method to Manual. Apply and OK raise ApplyClassesEvent so the host
 * can read CurrentClassificationSettings. Cancel raises CancelClassesEvent, and the host can fall
 * back to OriginalClassificationSettings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommonLib.HelperCode;
using MapLib;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowClassify.xaml
    /// Edits a copy of the classification settings (CurrentClassificationSettings); Apply hands them on, Cancel goes back to the original.
    /// </summary>
    public partial class WindowClassify : Window
    {
        /// <summary>
        /// Handlers get only the window as sender and read the settings from its properties.
        /// </summary>
        public delegate void ApplyClassesHandler(object sender, EventArgs e);
        public event ApplyClassesHandler ApplyClassesEvent;
        public event ApplyClassesHandler CancelClassesEvent;

        private RasterStore _rasterStore;

        public WindowClassify(RasterStore rasterStore, ClassificationSettings classificationSettings)
        {
            InitializeComponent();
            _rasterStore = rasterStore;
            // Kept by reference and never edited here, so a Cancel handler can restore what was in
            // force before.
            OriginalClassificationSettings = classificationSettings;

            // With null settings, the copy keeps the defaults of a new ClassificationSettings, and
            // breaks are then computed from those defaults.
            CurrentClassificationSettings = new ClassificationSettings();
            if (classificationSettings != null)
            {
                CurrentClassificationSettings.ClassificationMethod = classificationSettings.ClassificationMethod;
                CurrentClassificationSettings.IntervalForStdDev = classificationSettings.IntervalForStdDev;
                CurrentClassificationSettings.NumClassesForEqualInterval = classificationSettings.NumClassesForEqualInterval;
                CurrentClassificationSettings.NumClassesForEqualArea = classificationSettings.NumClassesForEqualArea;
                CurrentClassificationSettings.DistanceForSetBreaks = classificationSettings.DistanceForSetBreaks;
                CurrentClassificationSettings.RemoveSmallZones = classificationSettings.RemoveSmallZones;
                CurrentClassificationSettings.MinimumZoneSize = classificationSettings.MinimumZoneSize;
                if (classificationSettings.ClassBreaks != null)
                {
                    // Copied into a new collection so that edits to the breaks do not change the
                    // original's list.
                    CurrentClassificationSettings.ClassBreaks = new ObservableCollection<double>(classificationSettings.ClassBreaks);
                }
            }
            // Also reached when the original had no breaks; the list must exist before the add and
            // remove handlers call Contains and Where on it.
            if (CurrentClassificationSettings.ClassBreaks == null)
            {
                FindClassBreaks();
            }

            comboBoxClassificationMethod.ItemsSource = Enum.GetValues(typeof(ClassificationMethods));
            // Bound only after the copy and the breaks are complete.
            DataContext = CurrentClassificationSettings;
        }

        #region Properties
        public ClassificationSettings OriginalClassificationSettings { get; set; }
        public ClassificationSettings CurrentClassificationSettings { get; set; }

        public bool AllowManualChangeOfClassificationMethod
        {
            get { return comboBoxClassificationMethod.IsEnabled; }
            set { comboBoxClassificationMethod.IsEnabled = value; }
        }

        public bool AllowManualAdditionAndSubtractionOfClassBreaks
        {
            get { return stackPanelEditBreaks.IsEnabled; }
            set { stackPanelEditBreaks.IsEnabled = value; }
        }
        #endregion

        #region Class breaks
        /// <summary>
        /// Replaces the whole break collection, as the add and remove handlers also do.
        /// </summary>
        private void FindClassBreaks()
        {
            CurrentClassificationSettings.ClassBreaks = new ObservableCollection<double>(
                RasterMorphs.FindClassBreaks(
                    _rasterStore,
                    CurrentClassificationSettings.ClassificationMethod,
                    CurrentClassificationSettings.IntervalForStdDev,
                    CurrentClassificationSettings.NumClassesForEqualInterval,
                    CurrentClassificationSettings.NumClassesForEqualArea,
                    CurrentClassificationSettings.DistanceForSetBreaks));
        }

        private void buttonFindBreaks_Click(object sender, RoutedEventArgs e)
        {
            FindClassBreaks();
        }

        private void buttonAddBreak_Click(object sender, RoutedEventArgs e)
        {
            double classBreak;
            // A break is added only if the text parses as a number and is not already listed, and
            // the list is kept sorted: breaks 10 and 20 plus "15" give 10, 15, 20. Text that does
            // not parse is ignored without a message.
            if (double.TryParse(textBoxNewBreak.Text, out classBreak) && !CurrentClassificationSettings.ClassBreaks.Contains(classBreak))
            {
                CurrentClassificationSettings.ClassBreaks = new ObservableCollection<double>(CurrentClassificationSettings.ClassBreaks.Concat(new double[] { classBreak }).OrderBy(b => b));
                // The method shown is set to Manual so it matches breaks edited by hand.
                CurrentClassificationSettings.ClassificationMethod = ClassificationMethods.Manual;
            }
        }

        private void buttonRemoveBreak_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxClassBreaks.SelectedItem != null)
            {
                // Removes every break equal to the selected value.
                CurrentClassificationSettings.ClassBreaks = new ObservableCollection<double>(CurrentClassificationSettings.ClassBreaks.Where(b => b != (double)listBoxClassBreaks.SelectedItem));
                CurrentClassificationSettings.ClassificationMethod = ClassificationMethods.Manual;
            }
        }
        #endregion

        #region Apply, OK, Cancel
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            if (ApplyClassesEvent != null)
            {
                ApplyClassesEvent(this, new EventArgs());
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // OK is Apply followed by closing the window.
            buttonApply_Click(sender, e);
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The host is notified before the window closes; closing from the title bar raises
            // neither event.
            if (CancelClassesEvent != null)
            {
                CancelClassesEvent(this, new EventArgs());
            }
            Close();
        }
        #endregion
    }
}
