/*
 * Holds one map layer's bitmap together with the rectangle it covers in real (game) units, and
 * hands out the part of the bitmap that falls inside a requested view. The real rectangle comes
 * from a WorldFile origin and scale or, for drawing layers, from the envelope of a DrawingLayer
 * kept in ObjectStore, which also renders the bitmap on demand. ReturnCroppedBitmap maps the
 * view's real rectangle onto source pixels and caches the result until the view or the image
 * changes. Image must be set before ImageWorldFile, and IsDrawingLayer before ObjectStore, for the
 * sizes and the envelope to be picked up.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Mapper.HelperCode;
using Size = System.Windows.Size;

namespace Mapper.Layers
{
    public class MapLayer
    {
        private int iMapLayerID;
        private Bitmap bmpImage;
        private Bitmap bmpImageCropped;
        /// <summary>
        /// Set whenever the bitmap is replaced or re-rendered, so that ReturnCroppedBitmap rebuilds
        /// instead of returning its cached crop.
        /// </summary>
        private bool newImage;
        private string msImageFileName = string.Empty;
        /// <summary>
        /// Pixel size of the full bitmap, used to scale both the world-file extent and the crop
        /// size.
        /// </summary>
        private Size mLayerPixelSize;

        private WorldFile wfImageWorldFile;
        private Rect _layerCoords = Rect.Empty;
        private Rect _croppedCoordsPixel;
        private Rect _croppedCoordsReal = new Rect();

        private bool isBackgroundLayer;
        private bool isPathLayer;
        private bool isDrawingLayer;
        private bool isSpriteLayer;
        private bool isSelectable;
        private bool isSelected;
        private bool mouseIsOver;
        private bool isHidden;

        private object objectStore;

        public MapLayer(){ }

        public MapLayer(Bitmap bmp) 
        {
            Image = bmp;
        }
        public MapLayer(Bitmap bmp, WorldFile wf)
        {
            Image = bmp;
            ImageWorldFile = wf;
        }
        public MapLayer(String sFileName, Bitmap bmp, WorldFile wf) 
        {
            ImageFileName = sFileName;
            Image = bmp;
            ImageWorldFile = wf;
        }

        /// <summary>
        /// Returns the part of the layer bitmap that covers rectCropReal, sized by the layer's
        /// pixels per real unit, and remembers both rectangles for the next call.
        /// </summary>
        public Bitmap ReturnCroppedBitmap(Rect rectCropReal, Rect rectCropPixel)
        {
            if (IsPathLayer || IsDrawingLayer) newImage = true;

            // The cached crop is returned only when both rectangles match the previous call and no
            // new image has arrived; path and drawing layers always rebuild.
            if (_croppedCoordsReal == rectCropReal && _croppedCoordsPixel == rectCropPixel && !newImage)
                return bmpImageCropped;

            _croppedCoordsReal = rectCropReal;
            _croppedCoordsPixel = rectCropPixel;

            //dirty fix to reset layer real coords to actual image cropped coords  
            if (IsPathLayer || IsDrawingLayer) LayerCoordsReal = _croppedCoordsReal;
            
            // Reading Image re-renders a DrawingLayer for the crop rectangles just stored and
            // updates the pixel size; any other layer returns its stored bitmap.
            bmpImage = this.Image;

            //New Image size
            int width = (int)Math.Round(mLayerPixelSize.Width * _croppedCoordsReal.Width/ _layerCoords.Width, 0);
            // The output size scales the layer's pixel size by the share of the real extent shown.
            // For example, a 2000-pixel-wide layer spanning 1000 units, cropped to 250 units,
            // gives round(2000 * 250 / 1000) = 500; height works the same way.
            int height = (int)Math.Round(mLayerPixelSize.Height * _croppedCoordsReal.Height / _layerCoords.Height, 0);

            bmpImageCropped = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            bmpImageCropped.SetResolution(bmpImage.HorizontalResolution, bmpImage.VerticalResolution);

            Graphics gfx = Graphics.FromImage(bmpImageCropped);
            gfx.SmoothingMode = SmoothingMode.HighQuality;
            gfx.PixelOffsetMode = PixelOffsetMode.Half;
           
            // The source origin is the crop's offset from the layer's left and top edges, as a
            // fraction of the real extent, times the bitmap size. Y is layer Top minus crop Top,
            // so real Y falls downward in the image: layer Top 1000, crop Top 900, extent height
            // 500 and image height 1000 give row 1000 * 100 / 500 = 200. The source width and
            // height equal the output size.
            Rectangle srcRect = new Rectangle(
                 (int)(bmpImage.Width * (_croppedCoordsReal.Left - _layerCoords.Left) / (_layerCoords.Width)),
                 (int)(bmpImage.Height * (_layerCoords.Top - _croppedCoordsReal.Top) / (_layerCoords.Height)),
                 width,
                 height);
           
            gfx.DrawImage(bmpImage, 0, 0, srcRect, GraphicsUnit.Pixel);
            gfx.Dispose();
            gfx = null;

            //KNOWN ISSUE: There is one situation where the cropped image will be larger than the croppedRectPixel
            //when zooming in to a previous zoomed in image.
            //Manual fix here to resize backcropped image to fit view
            //Tested and fixed multiple times, but needs more tesing 
            if (_croppedCoordsPixel.Width < srcRect.Width){
                // The Bitmap(Image, width, height) constructor scales the whole crop to the
                // requested pixel rectangle.
                bmpImageCropped = new Bitmap(bmpImageCropped, (int)_croppedCoordsPixel.Width, (int)_croppedCoordsPixel.Height);
            }

             newImage = false;

            return bmpImageCropped;
        }

        public Bitmap Image
        {
            get
            {
                DrawingLayer drawingLayer = ObjectStore as DrawingLayer;
                if (drawingLayer == null) return bmpImage;
                // A drawing layer is re-rendered on every read, covering the last real crop at the
                // last pixel crop size, and the pixel size and newImage flag are refreshed to
                // match.
                bmpImage = drawingLayer.ReturnBitmap(_croppedCoordsReal, _croppedCoordsPixel.Size);
                mLayerPixelSize = new Size(bmpImage.Width, bmpImage.Height);
                newImage = true;
                return bmpImage;
            }
            set
            {
                bmpImage = value;
                mLayerPixelSize = new Size(bmpImage.Width, bmpImage.Height);
                newImage = true;
            }
        }
        public Size LayerSize
        {
            get
            {
                return mLayerPixelSize;
            }
        }
        public double Width
        {
            get { return mLayerPixelSize.Width;}
        }
        public double Height
        {
            get { return mLayerPixelSize.Height; }
        }
        public Rect LayerBoundingCoords{
            get
            {
                // Valid only when ObjectStore holds a DrawingLayer; with anything else stored, the
                // cast or the Envelope access throws.
                Rect rectBounding = new Rect(
                        ((DrawingLayer)ObjectStore).Envelope.X,
                        ((DrawingLayer)ObjectStore).Envelope.Y,
                        ((DrawingLayer)ObjectStore).Envelope.Width,
                        ((DrawingLayer)ObjectStore).Envelope.Height);
                return rectBounding;
            }
        }
        public Rect LayerCoordsReal
        {
            get 
            {
                return new Rect(
                    _layerCoords.X, 
                    _layerCoords.Y, 
                    _layerCoords.Width, 
                    _layerCoords.Height);
            }
            set 
            {
                _layerCoords = value; 
            }
        }
        public WorldFile ImageWorldFile
        {
            get { return wfImageWorldFile; }
            set { 
                // The extent is pixel size times scale, so Image must already be set; without a
                // bitmap, the width and height come out as zero.
                wfImageWorldFile = value;
                //translate worldFile origin into our Rect  
                _layerCoords.X = (double)wfImageWorldFile.XOrigin;
                _layerCoords.Y = (double)wfImageWorldFile.YOrigin;
                //calculate size in game units
                _layerCoords.Width = (double)wfImageWorldFile.XScale * mLayerPixelSize.Width;
                // Multiplying by -1 turns a negative Y scale into a positive height: YScale -0.5
                // on a 1000-pixel-tall image gives 500 units, measured down from the origin stored
                // as Top.
                _layerCoords.Height = -1 * (double)wfImageWorldFile.YScale * mLayerPixelSize.Height;
            }
        }
        public String ImageFileName
        {
            get { return msImageFileName; }
            set { msImageFileName = value; }
        }
        
        public bool IsBackgroundLayer
        {
            get { return isBackgroundLayer; }
            set { isBackgroundLayer = value; }
        }
        public bool IsPathLayer
        {
            get { return isPathLayer; }
            set { isPathLayer = value; }
        }
        public bool IsDrawingLayer
        {
            get { return isDrawingLayer; }
            set { isDrawingLayer = value; }
        }
        public bool IsSpriteLayer
        {
            get { return isSpriteLayer; }
            set { isSpriteLayer = value; }
        }
        public bool IsSelectable
        {
            get { return isSelectable; }
            set { isSelectable = value; }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }
        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }
        public bool MouseIsOver
        {
            get { return mouseIsOver; }
            set { mouseIsOver = value; }
        }
        public object ObjectStore
        {
            get { return objectStore; }
            set {                 
                objectStore = value;
                // The envelope is adopted only if IsDrawingLayer was set beforehand, and in that
                // case the value must be a DrawingLayer; an empty envelope leaves the previous
                // real extent in place.
                if (this.IsDrawingLayer)
                {
                    if (!((DrawingLayer)value).Envelope.IsEmpty){
                        Rect rectEnvelope = new Rect(
                        ((DrawingLayer)(value)).Envelope.X,
                        ((DrawingLayer)(value)).Envelope.Y,
                        ((DrawingLayer)(value)).Envelope.Width,
                        ((DrawingLayer)(value)).Envelope.Height);
                        _layerCoords = rectEnvelope;
                    }
                }
            }
        }
        public int MapLayerID
        {
            get { return iMapLayerID; }
            set { iMapLayerID = value; }
        }
//End MapLayer Class
    }
}
