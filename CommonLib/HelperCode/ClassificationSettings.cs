/*
 * Holds the options for classifying values into zones as WPF dependency properties, so they can be
 * bound, and raises SettingsChangedEvent whenever one of them takes a new value. Each
 * property-changed callback calls NotifyOfChange. The ClassBreaks callback first compares the old
 * and new collections element by element, so assigning an equal copy raises no event.
 * ClassificationSettingsAreTheSame compares two instances value by value. SetupClassifiedZones
 * turns the break values into (lower, upper) ranges, giving one more range than there are breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

namespace CommonLib.HelperCode
{
    public class ClassificationSettings : DependencyObject
    {
        #region Dependency Properties

        /// <summary>
        /// A new instance starts with these values: method EqualInterval, standard-deviation
        /// interval 1.0, 8 classes for both equal-interval and equal-area, set-break distance -1,
        /// small-zone removal on with a minimum size of 10000, and ClassBreaks null.
        /// </summary>
        public static readonly DependencyProperty ClassificationMethodProperty =
            DependencyProperty.Register("ClassificationMethod", typeof(ClassificationMethods), typeof(ClassificationSettings),
            new PropertyMetadata(ClassificationMethods.EqualInterval, ClassificationMethod_PropertyChanged));
        public static readonly DependencyProperty IntervalForStdDevProperty =
            DependencyProperty.Register("IntervalForStdDev", typeof(double), typeof(ClassificationSettings),
            new PropertyMetadata(1.0, IntervalForStdDev_PropertyChanged));
        public static readonly DependencyProperty NumClassesForEqualIntervalProperty =
            DependencyProperty.Register("NumClassesForEqualInterval", typeof(int), typeof(ClassificationSettings),
            new PropertyMetadata(8, NumClassesForEqualInterval_PropertyChanged));
        public static readonly DependencyProperty DistanceForSetBreaksProperty =
            DependencyProperty.Register("DistanceForSetBreaks", typeof(double), typeof(ClassificationSettings),
            new PropertyMetadata((Double)(-1), DistanceForSetBreaks_PropertyChanged));
        public static readonly DependencyProperty NumClassesForEqualAreaProperty =
            DependencyProperty.Register("NumClassesForEqualArea", typeof(int), typeof(ClassificationSettings),
            new PropertyMetadata(8, NumClassesForEqualArea_PropertyChanged));
        public static readonly DependencyProperty RemoveSmallZonesProperty =
            DependencyProperty.Register("RemoveSmallZones", typeof(bool), typeof(ClassificationSettings),
            new PropertyMetadata(true, RemoveSmallZones_PropertyChanged));
        public static readonly DependencyProperty MinimumZoneSizeProperty =
            DependencyProperty.Register("MinimumZoneSize", typeof(double), typeof(ClassificationSettings),
            new PropertyMetadata((Double)(10000), MinimumZoneSize_PropertyChanged));
        /// <summary>
        /// Because the default is null, code that reads ClassBreaks.Count, such as
        /// SetupClassifiedZones, needs the property to be assigned first.
        /// </summary>
        public static readonly DependencyProperty ClassBreaksProperty =
            DependencyProperty.Register("ClassBreaks", typeof(ObservableCollection<double>), typeof(ClassificationSettings),
            new PropertyMetadata(null, ClassBreaks_PropertyChanged));

        #endregion Dependency Properties

        public ClassificationSettings()
        {
        }
        #region Public Properties

        /// <summary>
        /// Each public property only wraps GetValue and SetValue. Bindings and styles write to the
        /// dependency property directly, so logic added to these setters would not run for them.
        /// </summary>
        public ClassificationMethods ClassificationMethod
        {
            get { return (ClassificationMethods)GetValue(ClassificationMethodProperty); }
            set { SetValue(ClassificationMethodProperty, value); }
        }
        /// <summary>
        /// WPF calls this when ClassificationMethod takes a new effective value, and the change is
        /// passed on to subscribers. The callbacks for the other scalar properties below have the
        /// same shape.
        /// </summary>
        private static void ClassificationMethod_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public double IntervalForStdDev
        {
            get { return (double)GetValue(IntervalForStdDevProperty); }
            set { SetValue(IntervalForStdDevProperty, value); }
        }
        private static void IntervalForStdDev_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public int NumClassesForEqualInterval
        {
            get { return (int)GetValue(NumClassesForEqualIntervalProperty); }
            set { SetValue(NumClassesForEqualIntervalProperty, value); }
        }
        private static void NumClassesForEqualInterval_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public double DistanceForSetBreaks
        {
            get { return (double)GetValue(DistanceForSetBreaksProperty); }
            set { SetValue(DistanceForSetBreaksProperty, value); }
        }
        private static void DistanceForSetBreaks_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public int NumClassesForEqualArea
        {
            get { return (int)GetValue(NumClassesForEqualAreaProperty); }
            set { SetValue(NumClassesForEqualAreaProperty, value); }
        }
        private static void NumClassesForEqualArea_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public bool RemoveSmallZones
        {
            get { return (bool)GetValue(RemoveSmallZonesProperty); }
            set { SetValue(RemoveSmallZonesProperty, value); }
        }
        private static void RemoveSmallZones_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public double MinimumZoneSize
        {
            get { return (double)GetValue(MinimumZoneSizeProperty); }
            set { SetValue(MinimumZoneSizeProperty, value); }
        }
        private static void MinimumZoneSize_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ((ClassificationSettings)dobj).NotifyOfChange();
            }
        }

        public ObservableCollection<double> ClassBreaks
        {
            get { return (ObservableCollection<double>)GetValue(ClassBreaksProperty); }
            set { SetValue(ClassBreaksProperty, value); }
        }
        /// <summary>
        /// This runs only when ClassBreaks is assigned through SetValue. Calling Add or Remove, or
        /// editing items, on the current ObservableCollection does not go through SetValue, so none
        /// of those raise an event here.
        /// </summary>
        private static void ClassBreaks_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                ObservableCollection<double> cbo = (ObservableCollection<double>)e.OldValue;
                ObservableCollection<double> cbn = (ObservableCollection<double>)e.NewValue;
                // The event is held back only when both collections exist, have the same count and
                // match element by element. A null on either side, or a different count, notifies
                // at once. Example: old [5, 10] and new [5, 12] notify at index 1, while old [5,
                // 10] and a separate new [5, 10] stay silent.
                if (e.OldValue != null && e.NewValue != null && cbo.Count == cbn.Count)
                {
                    for (int x = 0; x < cbo.Count; x++)
                    {
                        if (cbo[x] != cbn[x])
                        {
                            ((ClassificationSettings)dobj).NotifyOfChange();
                            // One notification per assignment is enough, so the scan stops at the
                            // first differing element.
                            break;
                        }
                    }
                }
                else
                {
                    ((ClassificationSettings)dobj).NotifyOfChange();
                }
            }
        }

        #endregion Public Properties

        #region events
 
        /// <summary>
        /// Every property callback uses this method. It raises the event with a new empty EventArgs
        /// and does nothing when there are no subscribers.
        /// </summary>
        private void NotifyOfChange()
        {
            if(SettingsChangedEvent != null)
                SettingsChangedEvent(this, new EventArgs());
        }
        public event SettingsChangedHandler SettingsChangedEvent;
        public delegate void SettingsChangedHandler(object sender, EventArgs e);

        #endregion

        /// <summary>
        /// Both arguments must be non-null, because their members are read directly. Doubles are
        /// compared with != and must match exactly. The method returns false at the first mismatch.
        /// </summary>
        public static bool ClassificationSettingsAreTheSame(ClassificationSettings c1, ClassificationSettings c2)
        {
            if (c1.ClassificationMethod != c2.ClassificationMethod) return false;
            if (c1.IntervalForStdDev != c2.IntervalForStdDev) return false;
            if (c1.MinimumZoneSize != c2.MinimumZoneSize) return false;
            if (c1.NumClassesForEqualArea != c2.NumClassesForEqualArea) return false;
            if (c1.NumClassesForEqualInterval != c2.NumClassesForEqualInterval) return false;
            if (c1.RemoveSmallZones != c2.RemoveSmallZones) return false;
            if (c1.DistanceForSetBreaks != c2.DistanceForSetBreaks) return false;
            // This is true when exactly one side is null and the other holds items. So a null
            // collection and an empty one count as the same: null versus [] passes, while null
            // versus [3.5] returns false.
            if ((c1.ClassBreaks == null) != (c2.ClassBreaks == null) && (c1.ClassBreaks ?? c2.ClassBreaks).Count > 0) return false;
            if (c1.ClassBreaks != null && c2.ClassBreaks != null)
            {
                // Order matters here: [1, 2] and [2, 1] count as different.
                if (c1.ClassBreaks.Count != c2.ClassBreaks.Count) return false;
                for(int x = 0; x < c1.ClassBreaks.Count; x++)
                {
                    if(c1.ClassBreaks[x] != c2.ClassBreaks[x]) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each Point holds a zone's lower bound in X and its upper bound in Y. The breaks are used
        /// in their stored order and are not sorted. ClassBreaks must be non-null.
        /// </summary>
        public static List<Point> SetupClassifiedZones(ClassificationSettings classificationSettings)
        {
            List<Point> ClassifiedZones = new List<Point>();
            if (classificationSettings.ClassBreaks.Count == 0)
            {
                // With no breaks, every value falls in one unbounded zone.
                ClassifiedZones.Add(new Point(double.NegativeInfinity, double.PositiveInfinity));
            }
            else
            {
                // n breaks give n+1 zones; for example, breaks [10, 20] give (-inf, 10), (10, 20)
                // and (20, +inf). With a single break b, the first and last passes are the same
                // pass, which adds both (-inf, b) and (b, +inf).
                for (int x = 0; x < classificationSettings.ClassBreaks.Count; x++)
                {
                    if (x == 0)
                    {
                        ClassifiedZones.Add(new Point(double.NegativeInfinity, classificationSettings.ClassBreaks[x]));
                    }
                    else
                    {
                        ClassifiedZones.Add(new Point(classificationSettings.ClassBreaks[x - 1], classificationSettings.ClassBreaks[x]));
                    }
                    if (x == classificationSettings.ClassBreaks.Count - 1)
                    {
                        ClassifiedZones.Add(new Point(classificationSettings.ClassBreaks[x], double.PositiveInfinity));
                    }
                }
            }
            return ClassifiedZones;

        }

    }
}
