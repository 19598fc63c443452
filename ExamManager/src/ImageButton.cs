/*
 * A PictureBox that acts as a button: it swaps its shown Image on mouse events and implements
 * IButtonControl, so a form can use it as its AcceptButton or CancelButton. Leaving the control
 * always restores the normal image, and a missing hover or down image falls back to the normal
 * one.
 */
using System.ComponentModel;

namespace System.Windows.Forms
{
    /// <summary>
    /// A picture button: NormalImage at rest, HoverImage under the mouse, DownImage while pressed.
    /// A DialogResult other than None closes the form with that result, as a Button does.
    /// </summary>
    public class ImageButton : PictureBox, IButtonControl
    {
        private Drawing.Image normalImage;

        public Drawing.Image NormalImage
        {
            get { return normalImage; }
            // Setting NormalImage shows it at once, and the field keeps it so the mouse handlers
            // can return to it after Image has been swapped.
            set { normalImage = value; Image = value; }
        }

        public Drawing.Image HoverImage { get; set; }

        public Drawing.Image DownImage { get; set; }

        [DefaultValue(DialogResult.None)]
        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Empty, so the picture never changes when a form makes this its default button.
        /// </summary>
        public void NotifyDefault(bool value)
        {
        }

        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Image = HoverImage ?? normalImage;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Image = normalImage;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Image = DownImage ?? normalImage;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Image = HoverImage ?? normalImage;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Form form = FindForm();
            if (form != null && DialogResult != DialogResult.None)
                form.DialogResult = DialogResult;
        }
    }
}
