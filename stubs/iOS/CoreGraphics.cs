// Stand-in for the iOS SDK (CoreGraphics) on Linux: keeps state as CoreGraphics does; renders nothing.

namespace CoreGraphics
{
    /// <summary>A point; compares by value.</summary>
    public record struct CGPoint
    {
        public static readonly CGPoint Empty;

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(float x, float y) : this((nfloat)x, (nfloat)y) { }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }
    }

    /// <summary>A size; compares by value.</summary>
    public record struct CGSize
    {
        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }
    }

    /// <summary>A rectangle: a location and a size; compares by value.</summary>
    public record struct CGRect
    {
        public static readonly CGRect Empty;

        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) : this(new CGPoint(x, y), new CGSize(width, height)) { }

        public CGPoint Location { get; set; }

        public CGSize Size { get; set; }

        public nfloat Width => Size.Width;

        public nfloat Height => Size.Height;
    }
}
