/*
 * Holds three grid layers of an earthworks model (an elevation grid, a plane-of-best-fit grid and
 * a cut/fill grid) as WPF dependency properties of type SerializableGridLayer, each defaulting to
 * null. Every property is registered with a change callback, but the callbacks shown only read the
 * old and new values and do nothing with them, so setting a layer just stores it.
 */
using CommonLib.HelperCode;
using System;
using System.Collections.Concurrent;
using System.Windows;



namespace MapLib
{
    [Serializable]
    public class BrirorenEarthworksGrid : DependencyObject 
    {
      

        /// <summary>
        /// Registered against this class with a null default, so WPF calls
        /// OnElevationGridPropertyChanged only when a set actually changes the stored value.
        /// </summary>
        public static readonly DependencyProperty ElevationGridProperty =
            DependencyProperty.Register(nameof(ElevationGrid), typeof(SerializableGridLayer), typeof(BrirorenEarthworksGrid), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnElevationGridPropertyChanged)));

        /// <summary>
        /// Reads and writes go through GetValue and SetValue, so they are bound by DependencyObject
        /// thread affinity and must run on the thread that owns this object.
        /// </summary>
        public SerializableGridLayer ElevationGrid
        {
            get { return (SerializableGridLayer)GetValue(ElevationGridProperty); }
            set { SetValue(ElevationGridProperty, value); }
        }

        public static void OnElevationGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var property = e.NewValue;
            var oldValue = e.OldValue;

           
        }

        public static readonly DependencyProperty PlaneOfBestFitGridProperty =
           DependencyProperty.Register(nameof(PlaneOfBestFitGrid), typeof(SerializableGridLayer), typeof(BrirorenEarthworksGrid), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnPlaneOfBestFitGridPropertyChanged)));

        public SerializableGridLayer PlaneOfBestFitGrid
        {
            get { return (SerializableGridLayer)GetValue(PlaneOfBestFitGridProperty); }
            set { SetValue(PlaneOfBestFitGridProperty, value); }
        }

        public static void OnPlaneOfBestFitGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var property = e.NewValue;
            var oldValue = e.OldValue;

          
        }

    

        public static readonly DependencyProperty CutFillGridProperty =
          DependencyProperty.Register(nameof(CutFillGrid), typeof(SerializableGridLayer ), typeof(BrirorenEarthworksGrid), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCutFillGridPropertyChanged)));

        public SerializableGridLayer CutFillGrid
        {
            get { return (SerializableGridLayer)GetValue(CutFillGridProperty); }
            set { SetValue(CutFillGridProperty, value); }
        }

        public static void OnCutFillGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var property = e.NewValue;
            var oldValue = e.OldValue;


        }

    }
}
