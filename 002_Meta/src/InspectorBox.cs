/*
 * Shows an object as a list of InspectorField rows and lets the user walk into its parts. Push
 * saves the object on view before showing a new one, Pop goes back to the last saved one, and
 * Restart discards the saved ones. All three go through Show, which rebuilds the rows with Render,
 * retitles the form and raises CurrentObjectChanged. Rows are owner-drawn as a bold field name
 * followed by the value string, and each row's height is stretched by its HeightPad.
 * Double-clicking a row clicks it if it is an InspectorButton and otherwise pushes its value.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Meta
{
/// <summary>
/// The inspector's owner-drawn list: one row per InspectorField of the object shown, with the
/// objects opened before it kept for Pop.
/// </summary>
public class InspectorBox : ListBox
  {
  public delegate void CurrentObjectChangedHandler(object sender, object newObject);
  public event CurrentObjectChangedHandler CurrentObjectChanged;

  Stack history = new Stack();
  object currentObject;
  /// <summary>
  /// False until the first Show, so the very first Push saves nothing. A null currentObject could
  /// not mark this, since null can itself be inspected.
  /// </summary>
  bool showing = false;

  public object CurrentObject
    { get { return currentObject; } }

  public bool CanPop
    { get { return history.Count > 0; } }

  public void Push(object o)
    {
    // Only an object that has actually been shown goes onto the history.
    if (showing)
      history.Push(currentObject);
    Show(o);
    }

  public void Pop()
    {
    if (CanPop)
      Show(history.Pop());
    }

  public void Restart(object o)
    {
    history.Clear();
    Show(o);
    }

  /// <summary>
  /// Renders the current object again without touching the history, so rows pick up changed values
  /// or a changed Inspector.showDetail.
  /// </summary>
  public void UpdateRendering()
    { Show(currentObject); }

  void Show(object o)
    {
    showing = true;
    currentObject = o;
    BeginUpdate();
    Items.Clear();
    Items.AddRange(Render(o));
    EndUpdate();
    Form form = FindForm();
    // An IInspectable names the window itself. Any other object is written out through
    // TupleWriter.SafeWriteToString with a limit of 50.
    if (form != null)
      form.Text = (o is IInspectable) ? ((IInspectable) o).InspectorName() : "Inspecting " + TupleWriter.SafeWriteToString(o, 50);
    if (CurrentObjectChanged != null)
      CurrentObjectChanged(this, o);
    }

  /// <summary>
  /// An IInspectable renders itself, a list gives a row per element, any other object a row per
  /// public field and property, and more when Inspector.showDetail is set.
  /// </summary>
  public static InspectorField[] Render(object o)
    {
    if (o is IInspectable)
      return ((IInspectable) o).RenderForInspection();
    ArrayList rows = new ArrayList();
    if (o is IList && !(o is string))
      {
      IList list = (IList) o;
      // Each element becomes a row named by its index, so a list of three gives rows 0, 1 and 2.
      for (int i = 0; i < list.Count; i++)
        rows.Add(new InspectorField(i.ToString(), list[i]));
      }
    else if (o == null || o is string || o is Symbol || o.GetType().IsPrimitive)
      rows.Add(new InspectorField("Value", o));
    else
      {
      // Any other object gets a Type row first, then its fields, then its readable properties.
      // Null, strings, symbols and primitives have already received a single Value row.
      rows.Add(new InspectorField("Type", o.GetType()));
      // Normally only public instance members are listed; with showDetail set, non-public and
      // static ones are added too.
      BindingFlags flags = BindingFlags.Instance | BindingFlags.Public
        | (Inspector.showDetail ? BindingFlags.NonPublic | BindingFlags.Static : 0);
      foreach (FieldInfo f in o.GetType().GetFields(flags))
        rows.Add(new InspectorField(f.Name, f.GetValue(o)));
      // Indexed properties are skipped because they cannot be read without arguments.
      foreach (PropertyInfo p in o.GetType().GetProperties(flags))
        if (p.CanRead && p.GetIndexParameters().Length == 0)
          {
          object value;
          // A getter that throws does not stop the listing. Its row shows the innermost
          // exception's message in place of a value.
          try { value = p.GetValue(o, null); }
          catch (Exception e) { value = e.GetBaseException().Message; }
          rows.Add(new InspectorField(p.Name, value));
          }
      }
    return (InspectorField[]) rows.ToArray(typeof(InspectorField));
    }

  protected override void OnMeasureItem(MeasureItemEventArgs e)
    {
    // Invalid indexes are ignored. A HeightPad of 0.5 on a 16-pixel ItemHeight gives a 24-pixel
    // row.
    if (e.Index >= 0 && e.Index < Items.Count)
      e.ItemHeight = (int) (ItemHeight * (1 + ((InspectorField) Items[e.Index]).HeightPad));
    }

  protected override void OnDrawItem(DrawItemEventArgs e)
    {
    e.DrawBackground();
    if (e.Index < 0 || e.Index >= Items.Count)
      return;
    InspectorField f = (InspectorField) Items[e.Index];
    Brush brush = new SolidBrush(e.ForeColor);
    string label = (f.fieldName == null) ? "" : f.fieldName + ": ";
    using (Font bold = new Font(e.Font, FontStyle.Bold))
      {
      // The value is drawn starting where the bold label ends.
      float width = e.Graphics.MeasureString(label, bold).Width;
      // Text is drawn one ItemHeight above the row's bottom, so any padding from HeightPad lies
      // above the text.
      e.Graphics.DrawString(label, bold, brush, e.Bounds.X, e.Bounds.Bottom - ItemHeight);
      e.Graphics.DrawString(f.valueString, e.Font, brush, e.Bounds.X + width, e.Bounds.Bottom - ItemHeight);
      }
    brush.Dispose();
    }

  protected override void OnDoubleClick(EventArgs e)
    {
    base.OnDoubleClick(e);
    // as gives null when nothing is selected, so a double-click on empty space does nothing.
    InspectorField f = SelectedItem as InspectorField;
    if (f is InspectorButton)
      ((InspectorButton) f).Click();
    else if (f != null)
      Push(f.fieldValue);
    }
  }
}
