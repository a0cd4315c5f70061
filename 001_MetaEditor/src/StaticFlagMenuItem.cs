using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

namespace Meta.Editor {
	/// <summary>
	/// A menu item that is specialized to a particular static field in the Meta library
	/// or a user's program.
	/// </summary>
	public class StaticFlagMenuItem : MenuItem {

		/// <summary>
		/// The class and field are looked up by name the first time Value is used and cached.
		/// </summary>
		public string className;
		private System.Type targetClass;
		public string fieldName;
		private FieldInfo field;

		public StaticFlagMenuItem() {}

		/// <summary>Sets name, class, and field</summary>
		public StaticFlagMenuItem(string name, string className, string field) : this() {
			this.Text = name;
			this.className = className;
			this.fieldName = field;
		}

		/// <summary>Results in a toggle menu item that frobs a static field in
		/// a named class, and is parented to the parent, with the given menu name</summary>
		public StaticFlagMenuItem(MenuItem parent, string name, string className, string field) : this(name, className, field) {
			parent.MenuItems.Add(this);
			// The checkmark is refreshed each time the parent menu opens, so changes made
			// elsewhere show up.
			parent.Popup += new EventHandler(HandlePop);
		}

		/// <summary> Access to the Value of the static field </summary>
		public bool Value {
			get {
				if (this.targetClass == null) this.targetClass = Utilities.SearchForType(this.className);
				if (this.field == null) this.field = this.targetClass.GetField(this.fieldName);
				// A static field is read, so the target argument is ignored; the field must be a
				// public static bool.
				return (bool)this.field.GetValue(this.targetClass); }
			set {
				if (this.targetClass == null) this.targetClass = Utilities.SearchForType(this.className);
				if (this.field == null) this.field = this.targetClass.GetField(this.fieldName);
				this.field.SetValue(this.targetClass, value); }
		}

		private void HandlePop(object sender, System.EventArgs e) {
			this.Checked = this.Value;
		}

		protected override void OnClick(System.EventArgs e) {
			// Clicking flips the flag; the checkmark updates when the menu next opens.
			this.Value = !this.Value;
		}
	}
}
