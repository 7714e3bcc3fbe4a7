// Stand-in for SignaturePad.Forms' image settings types (package Xamarin.Controls.SignaturePad.Forms, not served).
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public enum SizeOrScaleType
    {
        /// <summary>The signature is fitted into a box of this size.</summary>
        Size,
        /// <summary>The signature is scaled by these factors (Width across, Height down).</summary>
        Scale
    }

    public struct SizeOrScale
    {
        public SizeOrScale(Size size, SizeOrScaleType type)
        {
            Width = (float)size.Width;
            Height = (float)size.Height;
            Type = type;
        }

        public float Width { get; set; }

        public float Height { get; set; }

        public SizeOrScaleType Type { get; set; }
    }

    public struct ImageConstructionSettings
    {
        public SizeOrScale? DesiredSizeOrScale { get; set; }

        /// <summary>Blank margin around the strokes, in the pad's units.</summary>
        public float? Padding { get; set; }
    }
}
