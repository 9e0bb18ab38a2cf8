// Stand-in for the Guna UI2 Windows Forms package (namespace Guna.UI2.AnimatorNS):
// the animation settings are only stored.
using System.Drawing;
using System.Windows.Forms;

namespace Guna.UI2.AnimatorNS
{
    /// <summary>
    /// Only Transparent exists here; Guna UI2's AnimationType also has slide, scale, rotate and
    /// other kinds.
    /// </summary>
    public enum AnimationType { Transparent }

    public enum DecorationType { None }

    public class Animation
    {
        public bool AnimateOnlyDifferences { get; set; }
        public PointF BlindCoeff { get; set; }
        public float LeafCoeff { get; set; }
        public float MaxTime { get; set; }
        public float MinTime { get; set; }
        public PointF MosaicCoeff { get; set; }
        public PointF MosaicShift { get; set; }
        public int MosaicSize { get; set; }
        public Padding Padding { get; set; }
        public float RotateCoeff { get; set; }
        public float RotateLimit { get; set; }
        public PointF ScaleCoeff { get; set; }
        public PointF SlideCoeff { get; set; }
        public float TimeCoeff { get; set; }
        public float TransparencyCoeff { get; set; }
    }
}
