/*
 * Builds the editor's small windows. A Help menu item opens a HelpBrowser on its page when
 * clicked. The dialogs derive from SimpleDialog, which lays out a right-aligned row of buttons and
 * offers Place for positioning other controls. AboutDialog shows the version of the assembly that
 * holds Meta.TopLevel. AproposForm is one shared instance whose keyword box is reset each time it
 * appears. StyleEditor reads a CodeBox's named styles through TheStyle, replaces them through
 * RegisterStyle, and redraws its sample after each change.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Meta.Editor {
	/// <summary>
	/// A Help menu item that opens a help page in a HelpBrowser.
	/// </summary>
	public class HelpMenuItem : MenuItem {
		/// <summary>
		/// Passed unchanged to HelpBrowser, which looks a name that is not a rooted path up in the
		/// installation's Help folder.
		/// </summary>
		private string path;

		public HelpMenuItem(string text, string path) {
			this.Text = text;
			this.path = path;
			// Each click opens a new HelpBrowser window, and none is reused.
			this.Click += new System.EventHandler(ShowPage);
		}

		public HelpMenuItem(string text, string path, Shortcut shortcut) : this(text, path) {
			this.Shortcut = shortcut;
		}

		public void ShowPage(object sender, System.EventArgs e) {
			new HelpBrowser(path).Show();
		}
	}

	/// <summary>
	/// A dialog with a row of buttons at its foot; the first is the one Return presses.
	/// </summary>
	public class SimpleDialog : Form {
		protected SimpleDialog(string title, params string[] buttons) {
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 150);
			for (int i = 0; i < buttons.Length; i++) {
				Button b = new Button();
				b.Text = buttons[i];
				// Only the first button returns OK and every later one returns Cancel, so the
				// second and third buttons of a three-button dialog give the same DialogResult.
				b.DialogResult = (i == 0) ? DialogResult.OK : DialogResult.Cancel;
				// Buttons are spaced 90 pixels apart and end flush right. With two buttons in the
				// 360-wide client, the first sits at x = 180 and the second at x = 270, both 35
				// pixels above the bottom.
				b.Location = new Point(ClientSize.Width - 90 * (buttons.Length - i), ClientSize.Height - 35);
				// The anchor keeps the row in the lower right corner when a subclass later changes
				// ClientSize, as StyleEditor does.
				b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				Controls.Add(b);
				// CancelButton is set again for each later button, so with several buttons Escape
				// presses the rightmost one. A one-button dialog gets no CancelButton.
				if (i == 0) AcceptButton = b; else CancelButton = b;
			}
		}

		/// <summary>
		/// Returns the control it was given, so a caller can set more properties, such as Height,
		/// in the same expression.
		/// </summary>
		protected Control Place(Control c, int x, int y, int width) {
			c.Location = new Point(x, y);
			c.Width = width;
			Controls.Add(c);
			return c;
		}
	}

	public class AboutDialog : SimpleDialog {
		public AboutDialog() : base("About Meta", "OK") {
			Label about = new Label();
			// The version is read at run time from the assembly that defines Meta.TopLevel.
			about.Text = "Meta development environment, version "
				+ Assembly.GetAssembly(typeof(Meta.TopLevel)).GetName().Version
				+ "\n\nA Lisp-like language for .NET with its editor, debugger and inspector.";
			about.Height = 80;
			Place(about, 15, 15, 330);
		}
	}

	/// <summary>
	/// Asks for the word that Help, Search looks for among the documented names.
	/// </summary>
	public class AproposForm : SimpleDialog {
		/// <summary>
		/// One instance, made when the class is first used, serves every search, and
		/// OnVisibleChanged resets it for each showing.
		/// </summary>
		public static AproposForm theAproposForm = new AproposForm();
		public TextBox keyword = new TextBox();

		public AproposForm() : base("Search help", "OK", "Cancel") {
			Label prompt = new Label();
			prompt.Text = "Find names and documentation containing:";
			Place(prompt, 15, 15, 330);
			Place(keyword, 15, 45, 330);
		}

		/// <summary>
		/// The one form is shown for every search: each time, the box starts empty and has the focus.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			// The box is reset only when the form becomes visible. Hiding leaves the typed word in
			// place, so it can still be read after the dialog closes.
			if (Visible) {
				keyword.Text = "";
				ActiveControl = keyword;
			}
		}
	}

	/// <summary>
	/// Edits the font and colour of a code box's named styles.
	/// </summary>
	public class StyleEditor : SimpleDialog {
		private CodeBox code;
		private ListBox names = new ListBox();
		private Label sample = new Label();

		public StyleEditor(CodeBox code) : base("Edit styles", "Close") {
			this.code = code;
			// Taller than SimpleDialog's 150 so the list, sample and buttons fit; the Close button
			// follows the new bottom edge through its anchor.
			ClientSize = new Size(360, 220);
			// Only these three style names can be edited here.
			names.Items.AddRange(new object[] { "Normal", "Title", "Comment" });
			names.SelectedIndexChanged += new EventHandler(ShowSample);
			Place(names, 15, 15, 120).Height = 100;
			Place(sample, 150, 15, 195).Height = 60;
			Button font = (Button) Place(new Button(), 150, 85, 90);
			font.Text = "Font...";
			font.Click += new EventHandler(ChooseFont);
			Button color = (Button) Place(new Button(), 255, 85, 90);
			color.Text = "Colour...";
			color.Click += new EventHandler(ChooseColor);
			// Set last so that the SelectedIndexChanged it fires reaches ShowSample after the
			// sample label and the handler exist.
			names.SelectedIndex = 0;
		}

		/// <summary>
		/// Null when the code box has no style under the selected name. The choosers then fall back
		/// to black text or to the code box's own Font.
		/// </summary>
		private CodeBox.Style Current {
			get { return code.TheStyle((string) names.SelectedItem); }
		}

		private void ShowSample(object sender, EventArgs e) {
			CodeBox.Style s = Current;
			sample.Text = (string) names.SelectedItem + " text";
			if (s != null) {
				sample.Font = s.font;
				sample.ForeColor = s.color;
			}
		}

		private void ChooseFont(object sender, EventArgs e) {
			FontDialog d = new FontDialog();
			if (Current != null) d.Font = Current.font;
			// Only OK replaces the style. The colour is kept from the current style, or black when
			// there is none.
			if (d.ShowDialog() == DialogResult.OK)
				Change(d.Font, (Current == null) ? Color.Black : Current.color);
		}

		private void ChooseColor(object sender, EventArgs e) {
			ColorDialog d = new ColorDialog();
			if (Current != null) d.Color = Current.color;
			// Keeps the current style's font, or the code box's Font when no style is registered.
			if (d.ShowDialog() == DialogResult.OK)
				Change((Current == null) ? code.Font : Current.font, d.Color);
		}

		/// <summary>
		/// Registers a new Style under the same name instead of editing the old one, then redraws
		/// the sample from what is now registered.
		/// </summary>
		private void Change(Font font, Color color) {
			code.RegisterStyle((string) names.SelectedItem, new CodeBox.Style(font, color));
			ShowSample(null, null);
		}
	}
}
