/*
 * Holds one project's working state as WPF dependency properties: grower, farm and field choice,
 * job type, wizard step, bounding box, field boundaries, elevation points and their range, three
 * grid layers, UTM zone and letter, and two numeric settings. Most properties register a change
 * callback that sets HasChanged, and that setter copies the same value into
 * HasChangedSinceLastTempSave. The boundary and elevation callbacks also share the bounding box,
 * resetting it to Rect.Empty only when both sets are null or empty. ToString and FromString
 * round-trip the object through FileIoHelpers, with elevation points carried as text via
 * ElevationListString.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using Shapes2DHelper;
using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;

namespace MapLib
{
	[Serializable()]
	public class TerraCuttaProjectVariables : DependencyObject
	{

		/// <summary>
		/// The three selection properties carry no change callback, so setting them, including in
		/// CreateNewProjectVariablesFromSettings, never marks the project as changed.
		/// </summary>
		public static readonly DependencyProperty SelectedGrowerProperty = DependencyProperty.Register("SelectedGrower", typeof(string), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(String.Empty));

		public String SelectedGrower
		{
			get { return (String) GetValue(SelectedGrowerProperty); }
			set { SetValue(SelectedGrowerProperty, value); }
		}

		public static readonly DependencyProperty SelectedFarmProperty = DependencyProperty.Register("SelectedFarm", typeof(string), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(String.Empty));

		public String SelectedFarm
		{
			get { return (String) GetValue(SelectedFarmProperty); }
			set { SetValue(SelectedFarmProperty, value); }
		}

		public static readonly DependencyProperty SelectedFieldProperty = DependencyProperty.Register("SelectedField", typeof(string), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(String.Empty));

		public String SelectedField
		{
			get { return (String) GetValue(SelectedFieldProperty); }
			set { SetValue(SelectedFieldProperty, value); }
		}

		/// <summary>
		/// Starts at TerraCuttaJobTypes.Undefined; its callback, like most below, only flags the
		/// project as changed.
		/// </summary>
		public static readonly DependencyProperty JobTypeProperty = DependencyProperty.Register("JobType", typeof(TerraCuttaJobTypes), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(TerraCuttaJobTypes.Undefined, OnJobTypePropertyChanged));

		public TerraCuttaJobTypes JobType
		{
			get { return (TerraCuttaJobTypes) GetValue(JobTypeProperty); }
			set { SetValue(JobTypeProperty, value); }
		}

		/// <summary>
		/// WPF calls this only when the stored value differs; d is cast directly because the
		/// property is registered on this class.
		/// </summary>
		public static void OnJobTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		public static readonly DependencyProperty CurrentWizardStepProperty = DependencyProperty.Register("CurrentWizardStep", typeof(TerraCuttaWizardSteps), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(TerraCuttaWizardSteps.Undefined, OnCurrentWizardStepChanged));

		public TerraCuttaWizardSteps CurrentWizardStep
		{
			get { return (TerraCuttaWizardSteps) GetValue(CurrentWizardStepProperty); }
			set { SetValue(CurrentWizardStepProperty, value); }
		}

		/// <summary>
		/// Besides flagging a change, writes each new step to the console before the comparison, so
		/// every step transition is logged.
		/// </summary>
		public static void OnCurrentWizardStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Console.WriteLine("============================> " + e.NewValue);
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		/// <summary>
		/// Has no callback and is left out of XML; within this class it is changed only by the
		/// boundary and elevation callbacks, which set it to Rect.Empty.
		/// </summary>
		public static readonly DependencyProperty BoundingBoxProperty = DependencyProperty.Register("BoundingBox", typeof(Rect), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(Rect.Empty));

		[XmlIgnore]
		public Rect BoundingBox
		{
			get { return (Rect) GetValue(BoundingBoxProperty); }
			set { SetValue(BoundingBoxProperty, value); }
		}

		/// <summary>
		/// Assigning a new list runs the callback; adding to or removing from the current list in
		/// place raises nothing, so HasChanged stays as it was.
		/// </summary>
		public static readonly DependencyProperty FieldBoundariesProperty = DependencyProperty.Register("FieldBoundaries", typeof(List<List<List<Point>>>), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(null, OnFieldBoundariesPropertyChanged));

		public List<List<List<Point>>> FieldBoundaries
		{
			get { return (List<List<List<Point>>>) GetValue(FieldBoundariesProperty); }
			set { SetValue(FieldBoundariesProperty, value); }
		}

		public static void OnFieldBoundariesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}

			// Null and a zero-count list both count as cleared. Example: with 500 elevation points
			// loaded, assigning an empty boundary list sets HasChanged but keeps BoundingBox.
			if ((e.NewValue == null) || (((List<List<List<Point>>>) e.NewValue).Count == 0))
			{
				// boundaries being cleared
				if ((((TerraCuttaProjectVariables) d).ElevationList == null) || (((TerraCuttaProjectVariables) d).ElevationList.Count == 0))
				{
					// nothing to actually bound so, bounds should be cleared because of empty set
					((TerraCuttaProjectVariables) d).BoundingBox = Rect.Empty;
				}
				// else elevation set exists, field list does not, do not mess with bounding box
			}
			// else no adjustment, bounds should be determined elsewhere before assigned to field boundary list
		}

		/// <summary>
		/// Excluded from XML directly; the points are persisted through ElevationListString
		/// instead.
		/// </summary>
		public static readonly DependencyProperty ElevationListProperty = DependencyProperty.Register("ElevationList", typeof(List<XYZPoint<double>>), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(null, OnElevationListPropertyChanged));

		[XmlIgnore]
		public List<XYZPoint<double>> ElevationList
		{
			get { return (List<XYZPoint<double>>) GetValue(ElevationListProperty); }
			set { SetValue(ElevationListProperty, value); }
		}

		public static void OnElevationListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}

			// Clearing resets ElevationMin and ElevationMax to their registered defaults before
			// the bounding box check; a non-empty list leaves both untouched, so they must be set
			// elsewhere.
			if ((e.NewValue == null) || (((List<XYZPoint<double>>) e.NewValue).Count == 0))
			{
				((TerraCuttaProjectVariables) d).ElevationMin = Double.MaxValue;
				((TerraCuttaProjectVariables) d).ElevationMax = Double.MinValue;

				if ((((TerraCuttaProjectVariables) d).FieldBoundaries == null) || (((TerraCuttaProjectVariables) d).FieldBoundaries.Count == 0))
				{
					// nothing to actually bound so, bounds should be cleared because of empty set
					((TerraCuttaProjectVariables) d).BoundingBox = Rect.Empty;
				}
				// else boundary set exists, elevation list does not, do not mess with bounding box
			}
			// else no adjustment, bounds should be determined elsewhere before assigned to elevation list
		}

		/// <summary>
		/// Starts at Double.MaxValue while ElevationMax starts at Double.MinValue, so after the
		/// defaults or a clear the minimum exceeds the maximum; neither has a callback or is
		/// serialized.
		/// </summary>
		public static readonly DependencyProperty ElevationMinProperty = DependencyProperty.Register("ElevationMin", typeof(double), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(Double.MaxValue));

		[XmlIgnore]
		public double ElevationMin
		{
			get { return (double) GetValue(ElevationMinProperty); }
			set { SetValue(ElevationMinProperty, value); }
		}

		public static readonly DependencyProperty ElevationMaxProperty = DependencyProperty.Register("ElevationMax", typeof(double), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(Double.MinValue));

		[XmlIgnore]
		public double ElevationMax
		{
			get { return (double) GetValue(ElevationMaxProperty); }
			set { SetValue(ElevationMaxProperty, value); }
		}

		/// <summary>
		/// The getter converts the current ElevationList with XYZPointHelpers. The setter assigns
		/// ElevationList rather than the backing value, so the elevation callback runs: it sets
		/// HasChanged and, for an empty result, resets the range and possibly the bounding box.
		/// </summary>
		public String ElevationListString
		{
			get
			{
				return XYZPointHelpers.XYZPointsToString(ElevationList);
			}
			set
			{
				ElevationList = XYZPointHelpers.StringToXYZPoints(value);
			}
		}

		/// <summary>
		/// The three grid layers differ only in name: each is serialized and each callback only
		/// sets HasChanged.
		/// </summary>
		public static readonly DependencyProperty ElevationGridProperty = DependencyProperty.Register("ElevationGrid", typeof(SerializableGridLayer), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(null, OnElevationGridPropertyChanged));

		public SerializableGridLayer ElevationGrid
		{
			get { return (SerializableGridLayer) GetValue(ElevationGridProperty); }
			set { SetValue(ElevationGridProperty, value); }
		}

		public static void OnElevationGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}


		public static readonly DependencyProperty PlaneOfBestFitGridProperty = DependencyProperty.Register("PlaneOfBestFitGrid", typeof(SerializableGridLayer), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(null, OnPlaneOfBestFitGridPropertyChanged));

		public SerializableGridLayer PlaneOfBestFitGrid
		{
			get { return (SerializableGridLayer) GetValue(PlaneOfBestFitGridProperty); }
			set { SetValue(PlaneOfBestFitGridProperty, value); }
		}

		public static void OnPlaneOfBestFitGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		public static readonly DependencyProperty CutFillGridProperty = DependencyProperty.Register("CutFillGrid", typeof(SerializableGridLayer), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(null, OnCutFillGridPropertyChanged));

		public SerializableGridLayer CutFillGrid
		{
			get { return (SerializableGridLayer) GetValue(CutFillGridProperty); }
			set { SetValue(CutFillGridProperty, value); }
		}

		public static void OnCutFillGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		/// <summary>
		/// Defaults to -1, the same initial zone RasterStoreCoords uses.
		/// </summary>
		public static readonly DependencyProperty UtmZoneProperty = DependencyProperty.Register("UtmZone", typeof(Int32), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(-1, OnUtmZonePropertyChanged));

		public Int32 UtmZone
		{
			get { return (Int32) GetValue(UtmZoneProperty); }
			set { SetValue(UtmZoneProperty, value); }
		}

		public static void OnUtmZonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		/// <summary>
		/// Defaults to "S", whereas RasterStoreCoords starts its letter at "N".
		/// </summary>
		public static readonly DependencyProperty UtmNSProperty = DependencyProperty.Register("UtmNS", typeof(String), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata("S", OnUtmNSPropertyChanged));

		public String UtmNS
		{
			get { return (String) GetValue(UtmNSProperty); }
			set { SetValue(UtmNSProperty, value); }
		}

		public static void OnUtmNSPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		/// <summary>
		/// Defaults to 50.0; like VerticalNudge, which starts at 0.0, it is serialized and its
		/// callback only flags a change.
		/// </summary>
		public static readonly DependencyProperty SurfacingSearchDistanceProperty = DependencyProperty.Register("SurfacingSearchDistance", typeof(Double), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(50.0, OnSurfacingSearchDistancePropertyChanged));

		public double SurfacingSearchDistance
		{
			get { return (double) GetValue(SurfacingSearchDistanceProperty); }
			set { SetValue(SurfacingSearchDistanceProperty, value); }
		}

		public static void OnSurfacingSearchDistancePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		public static readonly DependencyProperty VerticalNudgeProperty = DependencyProperty.Register("VerticalNudge", typeof(Double), typeof(TerraCuttaProjectVariables), new FrameworkPropertyMetadata(0.0, OnVerticalNudgePropertyChanged));

		public double VerticalNudge
		{
			get { return (double) GetValue(VerticalNudgeProperty); }
			set { SetValue(VerticalNudgeProperty, value); }
		}

		public static void OnVerticalNudgePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				TerraCuttaProjectVariables projVariables = (TerraCuttaProjectVariables) d;
				projVariables.HasChanged = true;
			}
		}

		/// <summary>
		/// Not serialized; a new object starts false, and any tracked property assigned afterwards,
		/// including during loading, can set it true.
		/// </summary>
		public static readonly DependencyProperty HasChangedProperty = DependencyProperty.Register("HasChanged", typeof(Boolean), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(false));

		[XmlIgnore]
		public Boolean HasChanged
		{
			get { return (Boolean) GetValue(HasChangedProperty); }
			// Writes the same value to both flags, so clearing HasChanged also clears the
			// temp-save flag; to reset only the temp-save flag, set HasChangedSinceLastTempSave
			// directly. Bindings or SetValue calls on HasChangedProperty bypass this setter and
			// leave the temp flag unchanged.
			set
			{
				SetValue(HasChangedProperty, value);
				HasChangedSinceLastTempSave = value;
			}
		}

		/// <summary>
		/// Set true together with HasChanged; because it can be cleared on its own, it may be false
		/// while HasChanged is still true.
		/// </summary>
		public static readonly DependencyProperty HasChangedSinceLastTempSaveProperty = DependencyProperty.Register("HasChangedSinceLastTempSave", typeof(Boolean), typeof(TerraCuttaProjectVariables), new UIPropertyMetadata(false));

		[XmlIgnore]
		public Boolean HasChangedSinceLastTempSave
		{
			get { return (Boolean) GetValue(HasChangedSinceLastTempSaveProperty); }
			set { SetValue(HasChangedSinceLastTempSaveProperty, value); }
		}

		/// <summary>
		/// Copies only LastGrower, LastFarm and LastField from settings; every other property keeps
		/// its registered default, and HasChanged stays false because none of the three has a
		/// callback. Settings must be non-null or the first read throws.
		/// </summary>
		public static TerraCuttaProjectVariables CreateNewProjectVariablesFromSettings(GlobalProperties settings)
		{
			TerraCuttaProjectVariables tempProjVariables = new TerraCuttaProjectVariables();

			tempProjVariables.SelectedGrower = settings.LastGrower;
			tempProjVariables.SelectedFarm = settings.LastFarm;
			tempProjVariables.SelectedField = settings.LastField;

			return tempProjVariables;
		}

		/// <summary>
		/// Returns the whole serialized object, not a short label, so anything that formats this
		/// instance as text, such as string concatenation or a debugger view, pays for full
		/// serialization.
		/// </summary>
		public override String ToString()
		{
			return FileIoHelpers.SerializeToString<TerraCuttaProjectVariables>(this);
		}

		/// <summary>
		/// Does not change this instance; it returns a separate deserialized object, so callers
		/// must use the return value.
		/// </summary>
		public TerraCuttaProjectVariables FromString(string serializedString)
		{
			return FileIoHelpers.DeserializeFromString<TerraCuttaProjectVariables>(serializedString);
		}
	}
}
