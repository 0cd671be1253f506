// Stand-in for macOS: the CoreGraphics types that src/FMComparison calls.
namespace CoreGraphics
{
    public struct CGRect
    {
        public double X, Y, Width, Height;

        public CGRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
