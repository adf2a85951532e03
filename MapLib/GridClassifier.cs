/*
 * Splits a raster's cell values into classes and produces a raster of class midpoints from them.
 * Classify picks break values by the chosen method, either from the raster's Z statistics or from
 * its sorted non-null cells, and assigns them to ClassBreaks. That setter rebuilds
 * ClassDetailsList with one class per gap between breaks, labels each cell with its class index in
 * ZValueArrayClassified, tallies class areas and raises ClassificationUpdatedEvent.
 * ClassifiedRasterStore then maps each index back to the midpoint of its class limits.
 * ClassDetailsList stays null until breaks are first assigned, so ClassifiedRasterStore needs a
 * prior Classify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CommonLib.HelperCode.Extensions;

namespace MapLib
{
    /// <summary>
    /// Raises PropertyChanged for the method settings and for ClassDetailsList, and raises
    /// ClassificationUpdatedEvent only when a different break list is applied.
    /// </summary>
    public class GridClassifier : INotifyPropertyChanged
    {
        public delegate void ClassificationUpdatedHandler(object sender, EventArgs e);
        public event ClassificationUpdatedHandler ClassificationUpdatedEvent;

        /// <summary>
        /// Ascending break values; class i covers values above break i-1 and up to break i, with
        /// the first and last classes open-ended, so n breaks give n+1 classes.
        /// </summary>
        List<double> _classBreaks = new List<double>();
        ClassificationMethods _classificationMethod;
        double _intervalForStdDev = 1;
        int _numClassesForEqualInterval = 8;
        int _numClassesForEqualArea = 8;

        public GridClassifier()
        {
        }

        /// <summary>
        /// OriginalRasterStoreGrid feeds the equal-area sort, and ZValueArrayClassified holds the
        /// raw values until the first break assignment replaces it with class indexes.
        /// </summary>
        public GridClassifier(RasterStore rasterStore)
        {
            OriginalRasterStore = rasterStore;
            OriginalRasterStoreGrid = GridHelpers.CloneGrid(rasterStore.GetGrid());
            ZValueArrayClassified = GridHelpers.CloneGrid(rasterStore.GetGrid());
        }

        /// <summary>
        /// Sets the fields directly, bypassing the property setters, so nothing is classified until
        /// Classify is called or a setting changes.
        /// </summary>
        public GridClassifier(RasterStore rasterStore, ClassificationMethods classificationMethod, double intervalForStdDev, int numClassesForEqualInterval, int numClassesForEqualArea)
        {
            OriginalRasterStore = rasterStore;
            OriginalRasterStoreGrid = GridHelpers.CloneGrid(rasterStore.GetGrid());
            ZValueArrayClassified = GridHelpers.CloneGrid(rasterStore.GetGrid());
            _classificationMethod = classificationMethod;
            _intervalForStdDev = intervalForStdDev;
            _numClassesForEqualInterval = numClassesForEqualInterval;
            _numClassesForEqualArea = numClassesForEqualArea;
        }

        /// <summary>
        /// Double.CompareTo treats NaN as equal to NaN, so this also matches when the raster's null
        /// value is NaN, which == would not.
        /// </summary>
        private bool IsNull(double value)
        {
            return value.CompareTo(OriginalRasterStore.NullValue) == 0;
        }

        public void Classify()
        {
            // Continuous leaves this empty; an empty list is still a new reference, so it produces
            // one class spanning all values.
            List<double> classBreaks = new List<double>();
            // We don't classify continuous data, just give the breaks back.
            if (ClassificationMethod != ClassificationMethods.Continuous)
            {
                switch (ClassificationMethod)
                {
                    // Passes back the list already held; the ClassBreaks setter ignores the same
                    // reference, so this rebuilds nothing.
                    case ClassificationMethods.Manual: // Don't set the breaks. They should be manually entered.
                        classBreaks = _classBreaks;
                        break;
                    case ClassificationMethods.StdDeviation:
                        if (IntervalForStdDev > 0)
                        {
                            // Steps outward from the mean up to two deviations. Example: mean 50,
                            // SD 10 and interval 1 give 50, 60, 40, 70 and 30; with data from 35
                            // to 90 the 30 is dropped, leaving 40, 50, 60, 70 and five classes.
                            for (double i = 0; i <= 2; i += IntervalForStdDev)
                            {
                                if (i == 0)
                                {
                                    classBreaks.Add(OriginalRasterStore.ZStatistics.Mean);
                                }
                                else
                                {
                                    classBreaks.Add(OriginalRasterStore.ZStatistics.Mean + (i * OriginalRasterStore.ZStatistics.StandardDeviation));
                                    classBreaks.Add(OriginalRasterStore.ZStatistics.Mean - (i * OriginalRasterStore.ZStatistics.StandardDeviation));
                                }
                            }
                            classBreaks.Sort();
                            // Walks backwards so RemoveAt does not shift items not yet visited; a
                            // break outside the data's min and max would leave a class no cell can
                            // fall into.
                            for (int i = classBreaks.Count - 1; i >= 0; i--)
                            {
                                if (classBreaks[i] < OriginalRasterStore.ZStatistics.Minimum || classBreaks[i] > OriginalRasterStore.ZStatistics.Maximum)
                                {
                                    classBreaks.RemoveAt(i);
                                }
                            }
                        }
                        break;
                    case ClassificationMethods.EqualInterval:
                        // A count of zero or less adds no breaks, which leaves a single class.
                        if (NumClassesForEqualInterval > 0)
                        {
                            // Example: minimum 0, range 100 and 4 classes give inc 25 and breaks
                            // 25, 50, 75; the min and max are not breaks because the end classes
                            // are open.
                            double inc = OriginalRasterStore.ZStatistics.Range / NumClassesForEqualInterval;
                            for (int i = 1; i < NumClassesForEqualInterval; i++)
                            {
                                classBreaks.Add(OriginalRasterStore.ZStatistics.Minimum + i * inc);
                            }
                        }
                        break;
                    case ClassificationMethods.Quantile:
                        throw new NotImplementedException();
                    case ClassificationMethods.EqualArea:
                        if (NumClassesForEqualArea > 0)
                        {
                            classBreaks = GetEqualAreaMaxValues(NumClassesForEqualArea);
                        }
                        break;
                }
            }
            // Assigning through the property is what triggers class rebuilding, cell labelling and
            // the update event.
            ClassBreaks = classBreaks;
        }

        public RasterStore OriginalRasterStore { get; set; }
        public double[,] OriginalRasterStoreGrid { get; set; }

        /// <summary>
        /// Builds a new store on each read, copying metadata, with every non-null cell set to its
        /// class midpoint.
        /// </summary>
        public RasterStore ClassifiedRasterStore
        {
            get
            {
                RasterStore newRasterStore = new RasterStore(OriginalRasterStore.RasterDataType, OriginalRasterStore.RasterName);
                newRasterStore.RasterName = OriginalRasterStore.RasterName;
                newRasterStore.Description = OriginalRasterStore.Description;
                newRasterStore.Comments = OriginalRasterStore.Comments;
                newRasterStore.ColorTableList = OriginalRasterStore.ColorTableList;
                newRasterStore.ContinuousColorTable = OriginalRasterStore.ContinuousColorTable;
                newRasterStore.Envelope = OriginalRasterStore.Envelope;
                newRasterStore.NullValue = OriginalRasterStore.NullValue;
                newRasterStore.UTMNS = OriginalRasterStore.UTMNS;
                newRasterStore.UTMZone = OriginalRasterStore.UTMZone;

                // Adjust the +/- infinity class limits to the actual min/max of the data.
                foreach (ClassDetails classDetails in ClassDetailsList)
                {
                    // Midpoints need finite limits, so this must precede the cell loop; it changes
                    // ClassDetailsList itself, so after a read the end classes keep the data's min
                    // and max as limits.
                    if (classDetails.ClassLowerLimit == Double.NegativeInfinity)
                    {
                        classDetails.ClassLowerLimit = OriginalRasterStore.ZStatistics.Minimum;
                    }
                    if (classDetails.ClassUpperLimit == Double.PositiveInfinity)
                    {
                        classDetails.ClassUpperLimit = OriginalRasterStore.ZStatistics.Maximum;
                    }
                }

                double[,] outZArray = new double[ZValueArrayClassified.GetLength(0), ZValueArrayClassified.GetLength(1)];
                int numRows = ZValueArrayClassified.GetLength(0);
                int numColumns = ZValueArrayClassified.GetLength(1);
                double nullValue = OriginalRasterStore.NullValue;
                for (int r = 0; r < numRows; r++)
                {
                    for (int c = 0; c < numColumns; c++)
                    {
                            if (ZValueArrayClassified[r, c].CompareTo(nullValue) == 0)
                            {
                                outZArray[r, c] = nullValue;
                            }
                            else
                            {
                                // Cells hold class indexes as doubles; before the first break
                                // assignment they still hold raw values, which Convert.ToInt32
                                // rounds to an integer.
                                outZArray[r, c] = GetValueOfClassIndex(Convert.ToInt32(ZValueArrayClassified[r, c]));
                            }
                    }
                }
                newRasterStore.SetGrid(outZArray);
                return newRasterStore;
            }
        }

        /// <summary>
        /// Returns the midpoint of the class with this index, so limits 25 and 50 give 37.5, or -1
        /// when no class has the index.
        /// </summary>
        private double GetValueOfClassIndex(int index)
        {
            foreach(ClassDetails classDetails in ClassDetailsList)
            {
                if(classDetails.ClassIndex == index)
                {
                    return classDetails.ClassLowerLimit + ((classDetails.ClassUpperLimit-classDetails.ClassLowerLimit)/2);
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the largest value of each equal-count group of sorted non-null cells, giving at
        /// most intervalCount minus one ascending breaks.
        /// </summary>
        private List<double> GetEqualAreaMaxValues(int intervalCount)
        {
            List<double> maximumValueForClass = new List<double>();
            List<double> originalList = new List<double>();
            int numColumns = OriginalRasterStore.ColumnCount;
            int numRows = OriginalRasterStore.RowCount;
            // The first grid dimension is indexed by column here and in ClassifyZValueArray, so
            // the grid is expected to be ColumnCount by RowCount.
            for (int c = 0; c < numColumns; c++)
            {
                for (int r = 0; r < numRows; r++)
                {
                    if (!IsNull(OriginalRasterStoreGrid[c,r]))
                    {
                        originalList.Add(OriginalRasterStoreGrid[c,r]);
                    }
                }
            }
            originalList.Sort();
            int listCount = originalList.Count;
            // This is integer division, so the group size is truncated before it becomes a double;
            // with fewer values than classes it is zero, a break is added at every value and
            // duplicates can appear.
            double intervalForEqualArea = listCount / intervalCount;
            int count = 0;
            int newCountToAdd = 1;
            for (int c = 0; c < originalList.Count; c++)
            {
                count++;
                // Example: 10 values and 4 classes give a size of 2; breaks are added at counts 3,
                // 5 and 7, each taking the previous sorted value (items 1, 3 and 5), and the loop
                // stops once three breaks exist.
                if (count > intervalForEqualArea * newCountToAdd)
                {
                    maximumValueForClass.Add(Convert.ToDouble(originalList[Math.Max(c - 1, 0)]));
                    newCountToAdd++;
                    if (newCountToAdd == intervalCount)
                    {
                        break;
                    }
                }
            }
            return maximumValueForClass;

           

        }

        // Classify the Z data and update the area of each class
        private double[,] ClassifyZValueArray(List<double> maxValueForClass)
        {
            // Reads the store's live grid rather than the clones; numRows and numColumns hold the
            // first and second dimensions of the ColumnCount by RowCount output.
            double[,] zValues = OriginalRasterStore.GetGrid();
            double[,] outZArray = new double[OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount];
            int numRows = outZArray.GetLength(0);
            int numColumns = outZArray.GetLength(1);
            double nullValue = OriginalRasterStore.NullValue;
            for (int c = 0; c < numRows; c++)
            {
                for (int r = 0; r < numColumns; r++)
                {
                    if (IsNull(zValues[c, r]))
                    {
                        outZArray[c, r] = nullValue;
                    }
                    else
                    {
                        // Finds the first break the value does not exceed, so a value equal to a
                        // break joins the lower class; a value above every break falls through to
                        // the last index.
                        for (int index = 0; index < maxValueForClass.Count + 1; index++)
                        {
                            if (index == maxValueForClass.Count)
                            {
                                outZArray[c, r] = index;
                                // ClassArea counts cells here and becomes an area after the loop;
                                // it starts at zero only because the ClassBreaks setter builds a
                                // fresh ClassDetailsList just before calling this method.
                                ClassDetailsList[index].ClassArea++;
                            }
                            else if (zValues[c, r].CompareTo(maxValueForClass[index]) <= 0)
                            {
                                outZArray[c, r] = index;
                                ClassDetailsList[index].ClassArea++;
                                break;
                            }
                        }
                    }

                }
            }
            foreach (ClassDetails classDetails in ClassDetailsList)
            {
                // Example: 250 cells of 30 by 30 give 225000, which divided by 10000 and rounded
                // to one decimal is 22.5.
                classDetails.ClassArea = Math.Round((classDetails.ClassArea * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight)/10000, 1);
            }
            OnPropertyChanged("ClassDetailsList");

            return outZArray;
        }

        public ObservableCollection<ClassDetails> ClassDetailsList { get; set; }
        public ObservableCollection<double> ClassValuesList { get; set; }
        public double[,] ZValueArrayClassified { get; set; }
        public List<double> ClassBreaks
        {
            get
            {
                return _classBreaks;
            }
            set
            {
                // Compares references, so passing the list already held changes nothing, while any
                // other list, even one that is empty or has equal values, rebuilds everything.
                if (_classBreaks != value)
                {
                    _classBreaks = value;
                    ClassDetailsList = new ObservableCollection<ClassDetails>();
                    for (int i = 0; i < _classBreaks.Count + 1; i++)
                    {
                        // With breaks 25, 50, 75 the classes are (-inf, 25], (25, 50], (50, 75]
                        // and (75, +inf); value and area start at zero.
                        ClassDetails classObj = new ClassDetails(i, 0, 0, i == 0 ? Double.NegativeInfinity : _classBreaks[i - 1], i == _classBreaks.Count ? Double.PositiveInfinity : _classBreaks[i]);
                        ClassDetailsList.Add(classObj);
                    }
                    // Must run after ClassDetailsList is replaced, since it increments areas on
                    // those new objects.
                    ZValueArrayClassified = ClassifyZValueArray(_classBreaks);
                    if (ClassificationUpdatedEvent != null)
                    {
                        ClassificationUpdatedEvent(this,new EventArgs());
                    }
                }
            }
        }

        public ClassificationMethods ClassificationMethod
        {
            get
            {
                return _classificationMethod;
            }
            set
            {
                if (_classificationMethod != value)
                {
                    _classificationMethod = value;
                    // Switching to Manual keeps the current breaks; manual ones take effect only
                    // when a new list is assigned to ClassBreaks.
                    if (_classificationMethod != ClassificationMethods.Manual)
                    {
                        Classify();
                    }
                    OnPropertyChanged("ClassificationMethod");
                }
            }
        }

        public double IntervalForStdDev
        {
            get
            {
                return _intervalForStdDev;
            }
            set
            {
                if (_intervalForStdDev != value)
                {
                    _intervalForStdDev = value;
                    // Reclassifies with whichever method is current, even one that does not use
                    // this setting; the two class-count setters below do the same.
                    Classify();
                    OnPropertyChanged("IntervalForStdDev");
                }                
            }
        }

        public int NumClassesForEqualInterval
        {
            get
            {
                return _numClassesForEqualInterval;
            }
            set
            {
                if (_numClassesForEqualInterval != value)
                {
                    _numClassesForEqualInterval = value;
                    Classify();
                    OnPropertyChanged("NumClassesForEqualInterval");
                }

            }
        }

        public int NumClassesForEqualArea
        {
            get
            {
                return _numClassesForEqualArea;
            }
            set
            {
                if (_numClassesForEqualArea != value)
                {
                    _numClassesForEqualArea = value;
                    Classify();
                    OnPropertyChanged("NumClassesForEqualArea");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }

    public class ClassDetails
    {
        /// <summary>
        /// The ClassBreaks setter passes zero for the value, so ClassTotalValue stays zero until
        /// ClassValue is set.
        /// </summary>
        public ClassDetails(int classIndex, double classValue, double classArea, double classLowerLimit, double classUpperLimit)
        {
            ClassIndex = classIndex;
            ClassValue = classValue;
            ClassArea = classArea;
            ClassLowerLimit = classLowerLimit;
            ClassUpperLimit = classUpperLimit;
        }

        public int ClassIndex { get; set; }
        public double ClassValue { get; set; }
        public double ClassArea { get; set; }
        public double ClassLowerLimit { get; set; }
        public double ClassUpperLimit { get; set; }
        /// <summary>
        /// Area times value, rounded to one decimal.
        /// </summary>
        public double ClassTotalValue { get { return Math.Round(ClassArea * ClassValue, 1); } }
    }
}
