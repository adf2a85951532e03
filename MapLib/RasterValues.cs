/*
 * Stores a two-dimensional raster compactly. A bit mask marks which cells are non-null, and a T
 * array holds only the non-null values, packed row by row. SetGrid fills both from a
 * double[column,row] grid. GetGrid rebuilds the full grid, filling null cells with NullValue.
 * GetGridCellValue finds one cell by counting set mask bits up to that cell. Because the mask and
 * the packed array must stay in step, SetGrid has to run before either read.
 */
using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent ; 


namespace MapLib
{
    [Serializable]
    public class RasterValues<T> where T : IComparable<T>
    {
        /// <summary>
        /// One bit per cell, set where the cell is not NullValue. Bit n is read back as row n /
        /// ColumnCount and column n % ColumnCount.
        /// </summary>
        private BitArray _nonNullCellsBitArray;
        /// <summary>
        /// Holds only the non-null values, in the same row-by-row order as the mask, so its length
        /// equals the number of set bits.
        /// </summary>
        private T[] _grid;
        private RasterDataTypes _rasterDataType = RasterDataTypes.Double;
        private double _nullValue = double.NaN;
        

        public RasterValues(RasterDataTypes rasterDataType, double nullValue )
        {
            RasterDataType = rasterDataType;
            NullValue = nullValue;
        }

        #region Properties
        public RasterDataTypes RasterDataType
        {
            get { return _rasterDataType; }
            set 
            { 
                _rasterDataType = value;
            }
        }

        public GridDimensions GridSize { get; set; }

        public double NullValue
        {
            get
            {
                // NaN marks the value as unset. The first read replaces it with the type's default
                // null from RasterMorphs, so passing NaN to the constructor selects that default.
                if (double.IsNaN(_nullValue)) _nullValue = Convert.ToDouble(RasterMorphs.DefaultNull<T>());
                return _nullValue;
            }
            set
            {
                _nullValue = value;
            }
        }

        #endregion

        #region Public methods
        public void SetGrid(double[,] grid)
        {
            _nonNullCellsBitArray = GridHelpers.GetNonNullBitmaskFromGrid(grid, NullValue);
            // The first array dimension is columns and the second is rows, matching the grid[col,
            // row] indexing below.
            GridSize = new GridDimensions {ColumnCount = grid.GetLength(0), RowCount = grid.GetLength(1) };

             int nonNullCount = _nonNullCellsBitArray.CountSetBits();
             _grid = new T[nonNullCount];

            if (nonNullCount > 0)
            {
                int columnCount = GridSize.ColumnCount;
                int rowCount = GridSize.RowCount;
                int vals = 0;

                // Rows are the outer loop and columns the inner one, so values land in mask order.
                // For example, in a 2×2 grid whose cell at column 1, row 0 is null, _grid holds
                // the cells at column/row 0/0, 0/1 and 1/1.
                for (int row = 0; row < rowCount; row++)
                {
                    for (int col = 0; col < columnCount; col++)
                    {
                        if (grid[col, row] != NullValue)
                        {
                            _grid[vals] = RasterMorphs.ConvertDoubleToT<T>(grid[col, row]);
                            vals++;
                        }
                    }

                }
            }

        }

        public double[,] GetGrid()
        {
            double[,] dGrid = GridHelpers.InitializeGridWithValue (GridSize.ColumnCount, GridSize.RowCount, NullValue);
            int length = _nonNullCellsBitArray.Count;

            int columnCount = GridSize.ColumnCount;
            int column = 0;
            int row = 0; 
            int index = 0; 

            for (int n = 0; n < length; n++)
            {
                if (_nonNullCellsBitArray[n])
                {
                    // For example, with ColumnCount 3 and n = 7, row = 2 and column = 1.
                    row = (int)Math.Floor((double)n /(double) columnCount);
                    column = n - (row * columnCount);
                  
                    dGrid[column, row] = Convert.ToDouble(_grid[index]);
                    index++;

                }
            }

            return dGrid; 

        }

        public double GetGridCellValue(int column, int row)
        {
            int columnCount = GridSize.ColumnCount;
            int rowCount = GridSize.RowCount;

            int maskIndex = row * columnCount + column;

            if (_nonNullCellsBitArray[maskIndex])
            {
                // The packed index is the count of set bits through maskIndex, minus one. With
                // mask bits 1,0,1,1 and maskIndex 3, that is 3 − 1 = 2.
                int gridIndex = _nonNullCellsBitArray.CountSetBitsUpToAndIncluding(maskIndex) - 1;
                return Convert.ToDouble(_grid[gridIndex]);
                
            }
            else
            {
                return NullValue;
            }

        }

        public void ClearGrid()
        {
            _grid = null;          
        }

        #endregion

    }
}
