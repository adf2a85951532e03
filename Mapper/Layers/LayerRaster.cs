/*
 * A Canvas layer that draws one raster image stretched over a real-world envelope within a map
 * view. SetRasterData stores the image and its envelope. Update stores the view rectangle and
 * builds the real-to-pixel converter. OnRender rebuilds the converter from the current render size
 * whenever a view is known, then draws the image into the envelope's pixel rectangle. Until both a
 * bitmap and a converter exist, nothing is drawn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using Mapper.HelperCode;
using System.Drawing.Imaging;

namespace Mapper.Layers
{
    public class LayerRaster : Canvas
    {
        #region Private Fields
        private CoordConverter _coordConverter;
        /// <summary>
        /// Rect.Empty marks "no view yet", which OnRender and SizeChanged check before building a
        /// converter.
        /// </summary>
        private Rect ViewCoordinatesReal = Rect.Empty;
        private Rect _envelope = Rect.Empty;
        private string _layerName = string.Empty;
        private ImageSource _rasterBitmap;        
        #endregion

        #region Constructors
        public LayerRaster(string name)
        {
            this.LayerName = name;
            this.SizeChanged += new SizeChangedEventHandler(LayerRaster_SizeChanged);
        }

        private void LayerRaster_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ViewCoordinatesReal != Rect.Empty)
            {
                // Keeps the converter matched to the new pixel size whenever a view is known.
                _coordConverter = new CoordConverter(new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height), ViewCoordinatesReal);
            }
        }
        protected override void OnRender(DrawingContext dc)
        {
            if (this.ViewCoordinatesReal != Rect.Empty)
            {
                // Rebuilt on every render so the drawing always uses the current size, even if
                // Update skipped building it while the size was zero.
                _coordConverter = new CoordConverter(new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height), ViewCoordinatesReal);
            }


            if (this.RasterBitmap != null && this._coordConverter != null)
            {
                // Nearest-neighbour scaling keeps each raster cell as a sharp block when zoomed
                // in, instead of blurring cells together.
                this.VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
                Rect imgRect = this._coordConverter.RealToPixel_Rect(this.Envelope);
                dc.DrawImage(RasterBitmap, imgRect);
            }

            base.OnRender(dc);
        }
        #endregion

        #region Public Properties       
        public string LayerName
        {
            get { return this._layerName; }
            set { this._layerName = value; }
        } 
        /// <summary>
        /// Plain setters: changing Envelope or RasterBitmap directly does not redraw. SetRasterData
        /// does.
        /// </summary>
        public Rect Envelope
        {
            get { return this._envelope; }
            set { this._envelope = value; }
        }
        public ImageSource RasterBitmap
        {
            get { return this._rasterBitmap; }
            set { this._rasterBitmap = value; }
        }
        public double PixelSize
        {
            // Real units per image unit across the width; requires RasterBitmap to be set.
            // Example: an envelope 500 wide over a bitmap 250 wide gives 2.
            get { return this.Envelope.Width/this.RasterBitmap.Width; }
        }
        #endregion

        #region Public Methods
        public void SetRasterData(Rect coordsReal, ImageSource bitmap)
        {
            this.Envelope = coordsReal;               
            this.RasterBitmap = bitmap;           
            this.InvalidateVisual();   
        }
        public void Update(Rect viewCoordinatesReal)
        {
            // An unchanged view returns at once without redrawing.
            if (viewCoordinatesReal == this.ViewCoordinatesReal) { return; }
            this.ViewCoordinatesReal = viewCoordinatesReal;
            // The view is stored even when the layer has no size yet; OnRender builds the
            // converter once a size exists.
            if (RenderSize.Width == 0 || this.RenderSize.Height==0)
                return;
            this._coordConverter = new CoordConverter(new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height), ViewCoordinatesReal);
            InvalidateVisual();
        }
        #endregion
        
    }
}
