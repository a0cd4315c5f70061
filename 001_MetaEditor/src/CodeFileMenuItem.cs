using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Meta.Editor {
	/// <summary>
	/// A menu item that is specialized to a particular file in the Meta library.
	/// </summary>
	public class CodeFileMenuItem : MenuItem {

		private string fileName;

		/// <summary>Create a new menu item that opens up a file in a new code editor,
		///          with the given menu name and file name.</summary>
		public CodeFileMenuItem(string name, string fileName) {
			this.Text = name;
			this.fileName = fileName;
			this.Click += new System.EventHandler(ShowFile);
		}

		/// <summary>Create a new menu item that opens up a file in a new code editor,
		/// with the given menu name and file name.</summary>
		public CodeFileMenuItem(string name, string fileName, Shortcut shortcut) {
			this.Text = name;
			this.fileName = fileName;
			this.Click += new System.EventHandler(ShowFile);
			this.Shortcut = shortcut;
		}

		/// <summary>Open up the editor and add it to the list.</summary>
		public void ShowFile(object sender, System.EventArgs e) {
			(new Editor(fileName)).Show();
		}
	}
}
