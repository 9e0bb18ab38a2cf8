// Stand-in for the Guna UI2 Windows Forms package (namespace Guna.UI2.WinForms):
// only the controls and members that the program uses.
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Guna.UI2.WinForms
{
    public class Guna2PictureBox : PictureBox
    {
        public float ImageRotate { get; set; }
        public bool UseTransparentBackground { get; set; }
    }

    public class Guna2ProgressBar : ProgressBar
    {
        public Color FillColor { get; set; }
        public Color ProgressColor { get; set; }
        public Color ProgressColor2 { get; set; }
        public TextRenderingHint TextRenderingHint { get; set; }
    }

    // Moves the form that holds TargetControl while the left mouse button is held on it.
    public class Guna2DragControl : Component
    {
        private Control targetControl;
        private Point grip;

        public Guna2DragControl(IContainer container)
        {
            container.Add(this);
        }

        public double DockIndicatorTransparencyValue { get; set; }
        public bool TransparentWhileDrag { get; set; }

        public Control TargetControl
        {
            get => targetControl;
            set
            {
                targetControl = value;
                value.MouseDown += (s, e) => grip = e.Location;
                value.MouseMove += (s, e) =>
                {
                    if (e.Button != MouseButtons.Left) return;
                    Form form = value.FindForm();
                    form.Location = new Point(form.Left + e.X - grip.X, form.Top + e.Y - grip.Y);
                };
            }
        }
    }

    // Shows controls at once; the animation itself is rendering and is left out.
    public class Guna2Transition : Component
    {
        public AnimatorNS.AnimationType AnimationType { get; set; }
        public Cursor Cursor { get; set; }
        public AnimatorNS.Animation DefaultAnimation { get; set; }
        public int Interval { get; set; }

        public void SetDecoration(Control control, AnimatorNS.DecorationType decoration) { }

        public void Show(Control control) => control.Visible = true;
    }
}
