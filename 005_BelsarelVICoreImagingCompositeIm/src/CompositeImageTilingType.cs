namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    /// <summary>Tile grid: R rows and C columns.</summary>
    public enum CompositeImageTilingType
    {
        R1C1,
        R1C2,
        R1C3,
        R2C1,
        R2C2,
        R3C1,

        // The 015 item editor's names: the rows and columns it offers for each give the grid.
        RowCount_1_DirectionRight = R1C1,
        RowCount_1_DirectionLeft = R1C2,
        RowCount_2_DirectionRow_First_DirectionRightFirst = R1C3,
        RowCount_2_DirectionRight_First_DirectionRow_First = R2C1,
        RowCount_2_FixedRightTopBottom = R2C2,
        RowCount_3_DirectionRight_First_DirectionRow_First = R3C1,

        // The 015 dialog's names: its labels read "rows and columns", and it offers the 2-tile
        // grids from 2 images, the 3-tile grids from 3 and 2x2 from 4.
        OneAndRemainder = R1C1,
        Even = R1C2,
        EvenColumn = R1C3,
        OneAndRemainderRow = R2C1,
        EvenRow = R2C2,
        OneAndRemainderColumn = R3C1,
    }
}
