/*
 * Holds one layer's preview data behind ILayerPreviewInfo and notifies bound views through
 * INotifyPropertyChanged. LayerName, LayerDisplayName and IsSelected raise PropertyChanged only
 * when the value actually changes. SeasonName and ShowLabels raise it on every assignment, and the
 * remaining properties raise nothing. LayerDisplayName falls back to LayerName when it holds an
 * empty string.
 */
using System.ComponentModel;
using System.Windows;
using SharpKml.Engine;
using SharpKml.Dom;
using MapLib;
using System.IO;

namespace TalveTor.HelperCode
{
	public class PctvLayerPreviewInfo : ILayerPreviewInfo, INotifyPropertyChanged
	{
		private string _seasonName;
		private bool _isSelected;
		private bool _showLabels;

		/// <summary>
		/// These start as empty strings rather than null, because the LayerDisplayName fallback
		/// tests for an empty string.
		/// </summary>
		private string _layerName = string.Empty;
		private string _layerDisplayName = string.Empty;
		private string _vectorType = string.Empty;

		public PctvLayerPreviewInfo()
		{
		}

		/// <summary>
		/// Assigns through the property setters. VectorType, PixelSize, the selection and the
		/// display options keep their defaults.
		/// </summary>
		public PctvLayerPreviewInfo(int layerIndex, string layerName, string layerDisplayName,
			string filename, string growerName, string farmName, string fieldName, string seasonName)
		{
			LayerIndex = layerIndex;

			LayerName = layerName;
			LayerDisplayName = layerDisplayName;
			Filename = filename;
			GrowerName = growerName;
			FarmName = farmName;
			FieldName = fieldName;
			SeasonName = seasonName;
		}

		public string GrowerName {get; set; }
		public string FarmName {get; set; }

		public string LayerName 
		{ 
			get { return _layerName; }
			set
			{
				// Comparing first avoids a notification when the same name is assigned again.
				if (_layerName != value)
				{
					_layerName = value;
					OnPropertyChanged("LayerName");
				}
			}
		}

		public string LayerDisplayName 
		{ 
			set
			{
				if (_layerDisplayName != value)
				{
					_layerDisplayName = value;
					OnPropertyChanged("LayerDisplayName");
				}
			}

			get
			{
				// The first read of an empty display name copies LayerName through the setter,
				// which also raises PropertyChanged. The copy is kept, so renaming the layer
				// afterwards does not update it. A null display name is not empty and is returned
				// as null.
				if (_layerDisplayName == string.Empty)
					LayerDisplayName = LayerName;

				return _layerDisplayName;
			}
		}

		public string FieldName {get; set; }

		public string SeasonName 
		{
			get { return _seasonName; }
			set
			{
				// Notifies even when the value is unchanged.
				_seasonName = value;
				OnPropertyChanged("SeasonName");
			}
		}

		public string Filename { get; set; }
		/// <summary>
		/// Computed on each read and never announced through PropertyChanged, so changing Filename
		/// does not refresh bindings to it.
		/// </summary>
		public string FilenameShort { get { return Path.GetFileName(Filename); } }

		public int LayerIndex {get; set; }
		public double PixelSize {get; set; }

		public bool IsSelected
		{
			get { return _isSelected;}
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public string SelectedAttribute {get; set; }

		public bool ShowLabels 
		{ 
			get {return _showLabels;} 
			set 
			{ 
				_showLabels = value;
				OnPropertyChanged("ShowLabels"); 
			}
		}

		public string ColorScaleAttribute {get; set;}

		public bool UseColorScale {get; set; }

		public string VectorType
		{
			get { return _vectorType;}
			// Unlike the other backed properties, this setter raises no notification.
			set {_vectorType = value; }
		}

		#region PropertyChanged stuff
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
		#endregion //PropertyChanged

	}
}
