using System;
using System.IO;
using System.Windows.Forms;
using Meta;
using Meta.Editor;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class EditorTests
  {
  static EditorTests()
    { Start(); }

  /// <summary>
  /// An editor window whose code box the test can reach.
  /// </summary>
  class OpenEditor : Editor
    {
    public CodeBox Code { get { return code; } }
    public OpenEditor() { Show(); }
    }

  /// <summary>
  /// Runs what the GUI thread is asked to, as the Listener does.
  /// </summary>
  class SameThreadGui : IGUIInterface
    {
    public void Invoke(Delegate proc, object[] args) { proc.DynamicInvoke(args); }
    public void EditSource(Expression e) { Editor.EditSource(e); }
    }

  public class Transcript : SomewhatRichTextWriter
    {
    public StringWriter text = new StringWriter();
    public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
    public override void Write(char c) { text.Write(c); }
    public override void Write(System.Drawing.Image i) {}
    public override void UnindentEndOfBuffer() {}
    public override System.Drawing.Graphics CreateGraphics() { return null; }
    public override System.Drawing.Color GetBackColor() { return System.Drawing.Color.White; }
    }

  [Fact]
  public void SavedFileLoadsBackAndEditSourceSelectsTheDefinition()
    {
    string path = Path.Combine(Path.GetTempPath(), "meta-editor-test.meta");
    OpenEditor writer = new OpenEditor();
    writer.Code.Text = "« doubles and squares »\n[define twice [x → [× 2 x]]]\n\n[define target [y → [twice [× y y]]]]\n";
    writer.Code.SaveFile(path, RichTextBoxStreamType.RichText);
    writer.Code.Modified = false;
    writer.Close();

    Assert.Equal(18, Eval("[begin [load \"" + path + "\"] [target 3]]"));
    TopLevel.gui = new SameThreadGui();
    TopLevel.gui.EditSource(Expression.FindableExpression(Parser.CheckBinding("target")));
    Editor opened = Editor.FindEditor(Path.GetFullPath(path));
    Assert.Equal("[define target [y → [twice [× y y]]]]", FindCode(opened).SelectedText);
    }

  static CodeBox FindCode(Control c)
    {
    foreach (Control child in c.Controls)
      {
      CodeBox found = child as CodeBox ?? FindCode(child);
      if (found != null) return found;
      }
    return null;
    }

  [Fact]
  public void PastePreviousAndNextStepThroughTheCommands()
    {
    OpenEditor editor = new OpenEditor();
    CodeBox code = editor.Code;
    code.Text = "[+ 1 2]\n[list 3]\n";
    Listener.previousCommands.Clear();
    Listener.previousCommandLengths.Clear();
    foreach (Region r in new[] { new Region(0, 7), new Region(8, 8) })
      {
      Listener.previousCommands.Add(code.RegionRTF(r));
      Listener.previousCommandLengths.Add(r.length);
      }
    code.Text = "► ";
    code.Select(2, 0);
    code.NoteUserSelection();
    code.ResetCommandPasting();
    code.PastePreviousCommand();
    Assert.Equal("► [list 3]", code.Text.TrimEnd());
    code.PastePreviousCommand();
    Assert.Equal("► [+ 1 2]", code.Text.TrimEnd());
    code.PasteNextCommand();
    Assert.Equal("► [list 3]", code.Text.TrimEnd());
    code.Modified = false;
    editor.Close();
    }

  [Fact]
  public void EvaluationPrintsItsResult()
    {
    Transcript output = new Transcript();
    new TopLevel(output, new SameThreadGui()).EvalString("[× 6 7] ", false, false);
    Assert.Contains("42", output.text.ToString());
    Assert.EndsWith(TopLevel.promptString, output.text.ToString());
    }
  }
}
