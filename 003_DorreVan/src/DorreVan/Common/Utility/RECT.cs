/*
 * Holds a rectangle as left, top, right and bottom edges, the field order the Win32 RECT structure
 * uses for P/Invoke.
 */
namespace DorreVan.Common.Utility
{
    # region P/invoke

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int _left, int _top, int _right, int _bottom)
        {
            this.left   = _left;
            this.top    = _top;
            this.right  = _right;
            this.bottom = _bottom;
        }
    }
    #endregion
}
