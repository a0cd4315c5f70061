/*
 * Defines the rows an inspector lists: each holds a field name, the text shown for it and the
 * underlying value. Button rows add a Click action: a Separator does nothing and adds extra height
 * through HeightPad, and a HelpLink opens a HelpBrowser on the stored URL.
 */
namespace Meta {

    public class InspectorField {
	public string fieldName;
	public string valueString;
	public object fieldValue;

	protected InspectorField() {
	}

	/// <summary>
	/// Strings are shown exactly as given; every other value goes through
	/// TupleWriter.SafeWriteToString, bounded by 100.
	/// </summary>
	public InspectorField ( string name, object val ) {
	    fieldName = name;
	    // This should use val.ToString(),
	    // but our GUI can't deal w/ null characters
	    valueString = (val is string)
		? (string) val
		: TupleWriter.SafeWriteToString(val, 100);
	    fieldValue = val;
	}

	public InspectorField ( string name, object val, string valueString ) {
	    fieldName = name;
	    this.valueString = valueString;
	    fieldValue = val;
	}

	/// <summary>
	/// Extra height for the row; ordinary fields add none, and Separator overrides it.
	/// </summary>
	public virtual float HeightPad {
	    get {return 0;}
	}
    }

    public abstract class InspectorButton : InspectorField {
	protected InspectorButton () {
	}
	public abstract void Click();
    }

    public class Separator : InspectorButton {
	public override void Click() {
	}

	public Separator ( string name ) {
	    fieldName = name;
	    valueString = "";
	}

	public override float HeightPad { get {return 0.4f;} }
    }

    public class HelpLink : InspectorButton {
	public override void Click () {
	    new HelpBrowser((string)fieldValue).Show();
	}
	
	public HelpLink ( string url ) {
	    fieldName = "Help";
	    valueString = "";
	    fieldValue = url;
	}
    }
}
