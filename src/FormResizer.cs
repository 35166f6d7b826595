using System.Drawing;
using System.Windows.Forms;

namespace AF1500PManager {
	public class FormResizer {
		/// <summary>
		/// Scales the form and its controls from the screen they were laid out for
		/// (designWidth x designHeight) to the primary screen's size.
		/// </summary>
		public void ResizeForm(Form form, int designHeight, int designWidth) {
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			form.Scale(new SizeF((float)screen.Width / designWidth, (float)screen.Height / designHeight));
		}
	}
}
