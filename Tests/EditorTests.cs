/*
 * Drives editor windows directly to check saving and loading, Edit Source and Find Definition,
 * command history pasting, undo, key handling and the menus' dialogs. Helpers save text through an
 * editor into the temporary folder, find code boxes and menu items depth first, and answer modal
 * windows with a timer. Tests that change text clear Modified before Close, and several replace
 * TopLevel.gui or Listener.mainListener, which all tests share.
 */
using System;
using System.Collections;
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
    /// <summary>
    /// Gives tests the base editor's code box through a public property.
    /// </summary>
    public CodeBox Code { get { return code; } }
    public OpenEditor() { Show(); }
    public OpenEditor(string path) : base(path) { Show(); }
    }

  /// <summary>
  /// Runs what the GUI thread is asked to, as the Listener does.
  /// </summary>
  class SameThreadGui : IGUIInterface
    {
    /// <summary>
    /// Calls the delegate at once on the calling thread, so its effects are visible when Invoke
    /// returns.
    /// </summary>
    public void Invoke(Delegate proc, object[] args) { proc.DynamicInvoke(args); }
    public void EditSource(Expression e) { Editor.EditSource(e); }
    }

  /// <summary>
  /// Collects every written character in text for assertions; images and unindenting are ignored.
  /// </summary>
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

  /// <summary>
  /// Saves text as an editor does, in a file of the temporary folder.
  /// </summary>
  internal static string SavedFile(string name, string text)
    {
    string path = Path.Combine(Path.GetTempPath(), name);
    OpenEditor writer = new OpenEditor();
    writer.Code.Text = text;
    // Saved as rich text from the code box; clearing Modified afterwards marks the text as saved
    // before the window closes.
    writer.Code.SaveFile(path, RichTextBoxStreamType.RichText);
    writer.Code.Modified = false;
    writer.Close();
    return path;
    }

  [Fact]
  public void SavedFileLoadsBackAndEditSourceSelectsTheDefinition()
    {
    string path = SavedFile("meta-editor-test.meta", "« doubles and squares »\n[define twice [x → [× 2 x]]]\n\n[define target [y → [twice [× y y]]]]\n");
    // Loading defines twice and target; [target 3] is twice of 9, giving 18.
    Assert.Equal(18, Eval("[begin [load \"" + path + "\"] [target 3]]"));
    TopLevel.gui = new SameThreadGui();
    // With SameThreadGui, Edit Source runs on this thread, so the file's editor can be found by
    // its full path straight away.
    TopLevel.gui.EditSource(Expression.FindableExpression(Parser.CheckBinding("target")));
    Editor opened = Editor.FindEditor(Path.GetFullPath(path));
    Assert.Equal("[define target [y → [twice [× y y]]]]", FindCode(opened).SelectedText);
    }

  static CodeBox FindCode(Control c)
    {
    foreach (Control child in c.Controls)
      {
      // Depth first: the first code box in the control tree, or null when there is none.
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
    // Seeds the history with the text's two lines: offset 0, length 7 is [+ 1 2]; offset 8, length
    // 8 is [list 3].
    foreach (Region r in new[] { new Region(0, 7), new Region(8, 8) })
      {
      Listener.previousCommands.Add(code.RegionRTF(r));
      Listener.previousCommandLengths.Add(r.length);
      }
    // Execute across a prompt is refused with a message and records nothing.
    code.Text = "► [+ 1 2]\n3\n\n► ";
    code.Select(code.TextLength, 0);
    Assert.Single(WindowsOpenedBy(Item(editor.Menu, "&Execute")));
    code.Text = "► ";
    // The caret sits after the two-character prompt.
    code.Select(2, 0);
    code.NoteUserSelection();
    code.ResetCommandPasting();
    // Each Paste Previous steps one command further back from the newest, replacing what follows
    // the prompt; Paste Next steps forward again.
    code.PastePreviousCommand();
    Assert.Equal("► [list 3]", code.Text.TrimEnd());
    code.PastePreviousCommand();
    Assert.Equal("► [+ 1 2]", code.Text.TrimEnd());
    code.PasteNextCommand();
    Assert.Equal("► [list 3]", code.Text.TrimEnd());
    code.Modified = false;
    editor.Close();
    }

  static MenuItem Item(Menu menu, string textStart)
    {
    foreach (MenuItem m in menu.MenuItems)
      {
      // Matches on the start of the text, accelerator ampersand included, searching submenus depth
      // first; null when nothing matches.
      MenuItem found = m.Text.StartsWith(textStart) ? m : Item(m, textStart);
      if (found != null) return found;
      }
    return null;
    }

  /// <summary>
  /// Clicks a menu item and answers each modal window that opens with ask; gives those windows.
  /// </summary>
  static ArrayList WindowsOpenedBy(MenuItem item, Action<Form> ask = null)
    {
    ArrayList opened = new ArrayList();
    // A Windows Forms timer ticks on this thread's message loop, which keeps running inside any
    // modal dialog the click opens, so each tick can see that dialog.
    System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
    answer.Interval = 100;
    answer.Tick += (sender, e) =>
      {
      // Copied first, since closing a form changes OpenForms.
      foreach (Form f in new ArrayList(System.Windows.Forms.Application.OpenForms))
        if (f.Modal && !opened.Contains(f))
          {
          opened.Add(f);
          if (ask != null) ask(f);
          // Setting DialogResult on a modal form closes it, which lets PerformClick return.
          f.DialogResult = DialogResult.Cancel;
          }
      };
    answer.Start();
    item.PerformClick();
    answer.Stop();
    return opened;
    }

  [Fact]
  public void FontAboutAndSearchDialogsOpenFromTheMenus()
    {
    OpenEditor editor = new OpenEditor();
    Assert.Single(WindowsOpenedBy(Item(editor.Menu, "Font ...")));
    Assert.IsType<AboutDialog>(Assert.Single(WindowsOpenedBy(Item(editor.Menu, "&About"))));
    string[] keywords = new string[2];
    // The callback runs before PerformClick returns, so i is still this pass's index; it records
    // the box's text, marked when it lacks focus, then types a keyword, and empty text on both
    // passes shows the second opening starts clear.
    for (int i = 0; i < 2; i++)
      WindowsOpenedBy(Item(editor.Menu, "Search ..."), f =>
        {
        AproposForm search = (AproposForm) f;
        keywords[i] = search.keyword.Text + (search.ActiveControl == search.keyword ? "" : " not active");
        search.keyword.Text = "widgets";
        });
    Assert.Equal(new[] { "", "" }, keywords);
    editor.Close();
    }

  [Fact]
  public void TypingInAnOpenedFileThenUndoRestoresTheText()
    {
    OpenEditor editor = new OpenEditor(SavedFile("meta-undo-test.meta", "[+ 1 2]"));
    string opened = editor.Code.Text;
    editor.Code.AppendText(" zzz");
    // Undo through the menu should remove the appended text, leaving what the file opened with.
    Item(editor.Menu, "Undo").PerformClick();
    Assert.Equal(opened, editor.Code.Text);
    editor.Code.Modified = false;
    editor.Close();
    }

  [Fact]
  public void KeyTypedWhileAnExpressionIsHighlightedKeepsIt()
    {
    OpenEditor editor = new OpenEditor();
    CodeBox code = editor.Code;
    code.Text = "[define f\n  [x → x]]";
    code.Select(code.TextLength, 0);
    code.NoteUserSelection();
    // Highlights the expression ending at the caret, here the whole definition.
    code.HighlightRegion(code.ExpressionRegionBefore(code.TextLength), System.Drawing.Color.LawnGreen);
    // A key first notes the user's selection and restores it, then its character goes in.
    code.NoteUserSelection();
    code.RestoreUserSelection();
    code.SelectedText = "]";
    // The typed bracket lands at the restored caret at the end rather than replacing the
    // highlighted text.
    Assert.Equal("[define f\n  [x → x]]]", code.Text);
    code.Modified = false;
    editor.Close();
    }

  [Fact]
  public void ExecuteInAnEmptyEditorSaysThereIsNothingToExecute()
    {
    // Made without its constructor, which would open the test host's arguments as files.
    Listener.mainListener = (Listener) System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Listener));
    OpenEditor editor = new OpenEditor();
    // With nothing in the editor the only window is the message, and no evaluation thread starts.
    Assert.Single(WindowsOpenedBy(Item(editor.Menu, "&Execute")));
    Assert.Null(Listener.mainListener.evalThread);
    editor.Close();
    }

  /// <summary>
  /// Loads a saved file, then asks Find Definition with the caret at a position of a command; gives
  /// what the file's editor selects.
  /// </summary>
  static string FoundDefinition(string name, string file, string command, int caret)
    {
    string path = SavedFile(name, file);
    Eval("[load \"" + path + "\"]");
    OpenEditor user = new OpenEditor();
    user.Code.Text = command;
    user.Code.Select(caret, 0);
    user.Code.NoteUserSelection();
    Item(user.Menu, "Find &Definition").PerformClick();
    user.Code.Modified = false;
    user.Close();
    // The definition is looked up in the loaded file's editor by its full path.
    return FindCode(Editor.FindEditor(Path.GetFullPath(path))).SelectedText;
    }

  [Fact]
  public void FindDefinitionOfANameThatStartsTheFile()
    {
    // Caret 3 lies inside helper, whose definition begins at offset 0 of the file.
    Assert.Equal("[define helper [x → [× 3 x]]]",
      FoundDefinition("meta-first-definition.meta", "[define helper [x → [× 3 x]]]\n", "[helper 2]", 3));
    }

  [Fact]
  public void FindDefinitionOfAOneLetterName()
    {
    // Caret 1 is right after the bracket, before the one-letter name t.
    Assert.Equal("[define t [x → [× 3 x]]]",
      FoundDefinition("meta-one-letter.meta", "« triples »\n[define t [x → [× 3 x]]]\n", "[t 2]", 1));
    }

  [Fact]
  public void ExecuteRightAfterTheFirstBracketSendsTheFirstExpression()
    {
    // A listener still busy with a command: the new one is recorded, then refused with a message.
    Listener.mainListener = (Listener) System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Listener));
    // The current thread as evalThread makes the listener look busy.
    Listener.mainListener.evalThread = System.Threading.Thread.CurrentThread;
    OpenEditor editor = new OpenEditor();
    editor.Code.Text = "[+ 40 2]\n[* 6 7 10]";
    editor.Code.Select(1, 0);
    Assert.Single(WindowsOpenedBy(Item(editor.Menu, "&Execute")));
    // The recorded length is 8, so only [+ 40 2] was taken.
    Assert.Equal("[+ 40 2]".Length, Listener.previousCommandLengths[Listener.previousCommandLengths.Count - 1]);
    Listener.mainListener.evalThread = null;
    editor.Code.Modified = false;
    editor.Close();
    }

  [Fact]
  public void TypedSubstitutionLeavesTheCaretAfterItsSymbol()
    {
    OpenEditor editor = new OpenEditor();
    editor.Code.Text = "[list sqr 7]";
    editor.Code.Select(9, 0);
    // OnKeyPress is protected, so it is called by reflection, typing t at caret 9 just after sqr.
    typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
      .Invoke(editor.Code, new object[] { new KeyPressEventArgs('t') });
    Assert.Equal("[list √ 7]", editor.Code.Text);
    // Caret 7 is just after √, the seventh character of [list √ 7].
    Assert.Equal(7, editor.Code.SelectionStart);
    editor.Code.Modified = false;
    editor.Close();
    }

  [Fact]
  public void EvaluationPrintsItsResult()
    {
    Transcript output = new Transcript();
    new TopLevel(output, new SameThreadGui()).EvalString("[× 6 7] ", false, false);
    Assert.Contains("42", output.text.ToString());
    // The transcript ends with the prompt printed after the result.
    Assert.EndsWith(TopLevel.promptString, output.text.ToString());
    }
  }
}
