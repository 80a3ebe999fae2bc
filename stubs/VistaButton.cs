// A small stand-in for the third-party VistaButton control that both forms use: a button that
// paints its Image at ImageSize, aligned by ImageAlign, and its ButtonText, and raises Click.
// The colours and corner radius are kept but not drawn.
using System.Drawing;
using System.Windows.Forms;

namespace VistaButtonTest
{
    public class VistaButton : Control
    {
        public enum Style
        {
            Default,
            Flat
        }

        private Image _image;
        private Size _imageSize = new Size(24, 24);
        private ContentAlignment _imageAlign = ContentAlignment.MiddleLeft;
        private string _buttonText;

        public VistaButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Color BaseColor { get; set; }
        public Color ButtonColor { get; set; }
        /// <summary>
        /// Stored only: Flat looks the same as Default here, unlike the real control.
        /// </summary>
        public Style ButtonStyle { get; set; }
        public int CornerRadius { get; set; }
        public Color GlowColor { get; set; }
        public Color HighlightColor { get; set; }

        public string ButtonText
        {
            get { return _buttonText; }
            set { _buttonText = value; Invalidate(); }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; Invalidate(); }
        }

        public Size ImageSize
        {
            get { return _imageSize; }
            set { _imageSize = value; Invalidate(); }
        }

        public ContentAlignment ImageAlign
        {
            get { return _imageAlign; }
            set { _imageAlign = value; Invalidate(); }
        }

        /// <summary>
        /// Paints alike in every state; the real control glows under the mouse and darkens when
        /// pressed.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_image != null)
            {
                e.Graphics.DrawImage(_image, Place(_imageSize, _imageAlign));
            }
            if (!string.IsNullOrEmpty(_buttonText))
            {
                TextRenderer.DrawText(e.Graphics, _buttonText, Font, ClientRectangle, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        private Rectangle Place(Size size, ContentAlignment align)
        {
            int x = 0, y = 0;
            if ((align & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
                x = (Width - size.Width) / 2;
            else if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
                x = Width - size.Width;
            if ((align & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
                y = (Height - size.Height) / 2;
            else if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
                y = Height - size.Height;
            return new Rectangle(new Point(x, y), size);
        }
    }
}
