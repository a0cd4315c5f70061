using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Principal;

namespace Meta.Editor {
/// <summary>
/// The CodeBox is the text editor that displays the source buffer. CodeBox is
///   responsible for how the buffer appears on the screen, and for editing
///   operations. It makes most of these decisions using knowledge of Meta
///   syntax imparted by the HighlightExpressionBefore and
///   IndentTopLevelExpression methods.
/// </summary>

public partial class CodeBox : RichTextBox {
  public event Thunk VerticalPositionChanged;
  public event Thunk SpacePressed;
  public const char startOfCommentChar = '«';
  public const char endOfCommentChar = '»';
  public const string startOfCommentString = "«";
  public const string endOfCommentString = "»";
  public static readonly char[] commentChars = { startOfCommentChar,
    endOfCommentChar };
  private static ColorConverter colorConverter = new ColorConverter(); 

  /// <summary>
  /// <c>LockWindowUpdate</c> connects to the windows method of the same name
  ///   that reduces unwanted screen updates by only allowing updates to a
  ///   single window.
  /// </summary>

  [DllImport("user32.dll")] static extern bool LockWindowUpdate(int hWnd);

  // Code substitution table

  private static Hashtable keySubstitutions = new Hashtable();

  public static int highlightPeriod = 500;

  // Implementation variables

  private System.ComponentModel.IContainer components;

  private bool greekNext = false;
  private Region currentTopLevelRegion;
  private bool reIndent = true;
  public bool undoEnabled;
  private System.Windows.Forms.Timer unhighlightTimer;
  private Stack undoStack;
  private bool ModifiedSinceUndoMark = false;
  public bool autoStyleTitles = true;
  public bool autoStyleComments = true;
  private FontDialog fontDialog;
  public Region userSelection;
  private Region highlightedRegion;
  private Region currentRegion;

  // Style support

  public class Style {
    public Font font;
    public Color color;
    public Style (Font font, Color color) {
      this.font = font;
      this.color = color;
    }
    public Style (string fontFamilyName, float fontSize, FontStyle fontStyle,
      Color color)
    {
      font = new Font(fontFamilyName, fontSize, fontStyle);
      this.color = color;
    }
  }

  private static Hashtable defaultStyleTable = new Hashtable();

  private Hashtable styleTable;

  /// <summary>
  /// <c>TheStyle</c> looks up a Style by name.
  /// </summary>

  public Style TheStyle (string name) {
    return styleTable[name] as Style;
  }

  /// <summary>
  /// <c>RegisterStyle</c> mutates the style table for this document by
  ///   adding or replacing a named style.
  /// </summary>

  public void RegisterStyle (string name, Style s) {
    styleTable[name] = s;
  }
  
  /// <summary>
  /// <c>RecordDefaults</c> permanently records the current background color
  ///   and styles as the editor defaults.
  /// </summary>
  
  public void RecordDefaults() {
    Editor.defaultBackgroundColor = BackColor;
    defaultStyleTable.Clear();
    foreach (DictionaryEntry me in styleTable)
      defaultStyleTable[me.Key] = me.Value;
    SaveDefaults();
  }
  
  private static void SaveDefaults() {
    string filename = System.Environment.GetFolderPath(
      System.Environment.SpecialFolder.ApplicationData)
      + Path.DirectorySeparatorChar + "Meta" + Path.DirectorySeparatorChar
      + "EditorConfig";
    Color c = Editor.defaultBackgroundColor;
    // Slot 0 holds the "styles" tag. Each later slot holds name, font name, size, style bits and
    // RGB for one style.
    object[] styles = new object[defaultStyleTable.Count + 1];
    styles[0] = "styles";
    int i = 1;
    foreach (DictionaryEntry me in defaultStyleTable) {
      Style s = (Style) me.Value;
      Font f = s.font;
      Color sc = s.color;
      styles[i++] = new object[] { me.Key, f.Name, f.Size, (int) f.Style,
                                   sc.R, sc.G, sc.B };
    }
    // The saved file is a tuple of a "color" entry and a "styles" entry. ReadDefaults dispatches
    // on each entry's first element.
    object[] tuple = { new object[] { "color", c.R, c.G, c.B },
                         styles };
    string pathname = Path.GetDirectoryName(filename);
    if (!Directory.Exists(pathname))
      Directory.CreateDirectory(pathname);
    StreamWriter file = new StreamWriter(filename);
    TupleWriter tw = new TupleWriter(file);
    tw.WriteTuple(tuple);
    file.Close();
  }
  
  private static void ReadDefaults() {
    StreamReader file = null;
    try {
      string filename = System.Environment.GetFolderPath(
        System.Environment.SpecialFolder.ApplicationData)
        + Path.DirectorySeparatorChar + "Meta" + Path.DirectorySeparatorChar
        + "EditorConfig";
      if (File.Exists(filename)) {
        file = new StreamReader(filename);
        TupleReader tr = new TupleReader(file);
        object[] config = (object[]) tr.ReadTuple();
        // Any error while reading shows a message. Entries read before the error stay applied.
        foreach (object[] data in config) {
          string t = (string) data[0];
          if (t == "styles") {
            defaultStyleTable.Clear();
            // Loading a "styles" entry first clears the table, so the file replaces the defaults
            // instead of merging with them.
            for (int i = 1;  i < data.Length;  i++) {
              object[] styleData = (object[]) data[i];
              string fontFamilyName = (string) styleData[0];
              string fontSize = (string) styleData[1];
              float size = Convert.ToSingle(styleData[2]);
              FontStyle style = (FontStyle) Convert.ToInt32(styleData[3]);
              // Colors are stored without alpha, so they are read back as fully opaque.
              Color c = Color.FromArgb(255, (int) styleData[4],
                (int) styleData[5], (int) styleData[6]);
              defaultStyleTable[fontFamilyName]
                = new Style(new Font(fontSize, size, style), c);
            }
          } else if (t == "color")
            Editor.defaultBackgroundColor
              = Color.FromArgb(255, (int) data[1], (int) data[2],
                (int) data[3]);
        }
      }
    }
    catch (Exception e) {
      MessageBox.Show("Error reading editor configuration file", e.Message);
    }
    finally {
      if (file != null)
        file.Close();
    }
  }

  // Substitution of keystrokes table

  private class SubstitutionInfo {
    public string prefix;
    public string rewrite;

    public SubstitutionInfo (string prefix, string rewrite) {
      this.prefix = prefix;
      this.rewrite = rewrite;
    }
  }

  /// <summary>
  /// <c>DefineKeySubstitution</c> establishes an input rewriting rule.
  /// </summary>

  public static void DefineKeySubstitution (string from, string to) {
    // Rules are indexed by the last character of the sequence and matched against the text already
    // before the caret when that character is typed. For example, "<=" is stored under '=' with
    // prefix "<", and "sqrt" under 't' with prefix "sqr". A rule with an empty from string throws
    // here.
    char last = from[from.Length - 1];
    string prefix = from.Substring(0, from.Length - 1);
    object already = keySubstitutions[last];
    ArrayList newList;
    if (already == null) {
      newList = new ArrayList();
      keySubstitutions[last] = newList;
    } else
      newList = (ArrayList) already;
    // Several rules can share a final character; they are tried in the order they were defined,
    // and the first prefix match wins.
    newList.Add(new SubstitutionInfo(prefix, to));
  }

  /// <summary>
  /// A box starts with the default styles, its font dialog and undo on, notes its text changes,
  /// and takes a matched bracket's highlight away after highlightPeriod.
  /// </summary>
  public CodeBox () {
    styleTable = (Hashtable) defaultStyleTable.Clone();
    fontDialog = new FontDialog();
    undoStack = new Stack();
    undoEnabled = true;
    TextChanged += new EventHandler(HandleTextChanged);
    unhighlightTimer = new System.Windows.Forms.Timer();
    unhighlightTimer.Interval = highlightPeriod;
    unhighlightTimer.Tick += new EventHandler(Unhighlight);
  }

  /// <summary>
  /// The built-in styles and substitutions are set up before ReadDefaults, so a saved configuration
  /// overrides the built-in styles.
  /// </summary>
  static CodeBox () {
    DefineKeySubstitution("<-", "←");
    DefineKeySubstitution("<=", "≤");
    DefineKeySubstitution(">=", "≥");
    DefineKeySubstitution("<<", "«");
    DefineKeySubstitution(">>", "»");
    DefineKeySubstitution("->", "→");
    DefineKeySubstitution("−>", "→");
    DefineKeySubstitution("/=", "≠");
    DefineKeySubstitution("=/", "≠");
    DefineKeySubstitution("!=", "≠");
    DefineKeySubstitution("sqrt", "√");
    DefineKeySubstitution("==", "≡");
    DefineKeySubstitution("~~", "≈");
    DefineKeySubstitution("infinity", "∞");
    DefineKeySubstitution("<>", "◊");
    defaultStyleTable["Normal"] = Editor.defaultNormalStyle;
    defaultStyleTable["Title"] = Editor.defaultTitleStyle;
    defaultStyleTable["Comment"] = Editor.defaultCommentStyle;
    ReadDefaults();
  }

  /// <summary>
  /// <c>MaybeHandleCharacterSubstitution</c> changes a typed character into
  ///   another (or, in this case, into other characters).
  /// </summary>

  private bool MaybeHandleCharacterSubstitution (char key) {
    // This runs before the typed character reaches the buffer. A matching rule replaces the prefix
    // text, and returning true marks the key handled, so the typed character itself is never
    // inserted.
    object subInfoList = keySubstitutions[key];
    if (subInfoList != null)
      foreach (SubstitutionInfo info in (ArrayList) subInfoList)
        if (MaybeChangeChar(info.prefix, info.rewrite))
          return true;
    switch (key) {
      case '-':   return MaybeInsertOperator("−");
      case '*':   return MaybeInsertOperator("×");
      // The fraction slash is inserted with a space on each side.
      case '/':   return MaybeInsertOperator(" ⁄ ");
      case '"':   if (Editor.insertMatchingBrackets)
                    SetRegionText(userSelection, "“”");
                  else {
                    CodeScanner s = ScanCharsFrom(userSelection.start);
                    SetRegionText(userSelection, new string(
                      s.FindCorrectQuoteMark('“'), 1));
                  }
                  // After a bracket or quote pair is inserted, the caret is placed between the two
                  // characters.
                  userSelection.start++;
                  userSelection.length = 0;
                  return true;
      default :   object matchingBracket
                    = CodeScanner.matchingBracket[key];
                  if (Editor.insertMatchingBrackets
                    && matchingBracket != null
                    && ((Char.GetUnicodeCategory(key)
                          == UnicodeCategory.OpenPunctuation)
                     || (Char.GetUnicodeCategory(key)
                          == UnicodeCategory.InitialQuotePunctuation)))
                  {
                    SetRegionText(userSelection,
                      new string(key, 1) + new string ((char) matchingBracket,
                      1));
                    userSelection.start++;
                    userSelection.length = 0;
                    return true;
                  } else
                    return false;
    }
  }

  /// <summary>
  /// <c>Dispose</c> is a part of the formal mechanism for shutting down
  ///   components.
  /// </summary>

  protected override void Dispose (bool disposing) {
    base.Clear ();
    if (disposing && components != null)
      components.Dispose ();
    base.Dispose (disposing);
  }

  /// <summary> 
  /// The designer's required method
  ///   InitializeComponent method. 
  /// </summary>

  private void InitializeComponent() {
    this.components = new System.ComponentModel.Container();
  }

  /// <summary>
  /// <c>LockWindow</c> hides updating of the window.
  /// </summary>

  public void LockWindow () {
    // LockWindowUpdate allows only one locked window at a time. Passing 0 in UnlockWindow releases
    // whichever window is locked.
    LockWindowUpdate(Handle.ToInt32());
  }

  /// <summary>
  /// <c>UnlockWindow</c> re-exposes updating of the window.
  /// </summary>

  public void UnlockWindow () {
    LockWindowUpdate(0);
  }

  /// <summary>
  /// <c>ToGreek</c> maps a character to its Greek equivalent.
  /// </summary>

  private char ToGreek (char c) {
      // Letters map by offset from the start of the Greek alphabet block. For example, 'b' (offset
      // 1) becomes 'α' + 1 = 'β'. Characters that are not ASCII letters pass through unchanged.
      if (c >= 'A' && c <= 'Z')
        return (char) (c - (int) 'A' + (int) 'Α');
      else if (c >= 'a' && c <= 'z')
        return (char) (c - (int) 'a' + (int) 'α');
      else
        return c;
  }

  /// <summary>
  /// <c>OnKeyPress</c> handles character-at-a-time processing of typed text
  ///   input, admitting Greek insertions and client-side definable symbol
  ///   substitutions.
  /// </summary>

  protected override void OnKeyPress (KeyPressEventArgs e) {
    NoteUserSelection();
    Unhighlight();
    ResetCommandPasting();
    // Ctrl-G sets greekNext on one keypress, and only the next keypress consumes it. Any keypress
    // clears the flag.
    if (greekNext) {
      char greekKey = ToGreek(e.KeyChar);
      SetRegionText(userSelection, new string(greekKey, 1));
      e.Handled = true;
      greekNext = false;
    } else
      greekNext = false;
    if (e.KeyChar == ' ' && SpacePressed != null)
      SpacePressed();
    // Because of short-circuiting, a character already inserted as Greek is never treated as a
    // command or as a substitution trigger.
    e.Handled = e.Handled
      || MaybeHandleCommandKey(e.KeyChar)
      || MaybeHandleCharacterSubstitution(e.KeyChar);
    UpdateTextStyles(e.KeyChar);
    RestoreUserSelection();
    // Control characters leave the window locked from OnKeyDown; OnKeyUp unlocks it after the
    // command has run.
    if (!char.IsControl(e.KeyChar))
      UnlockWindow();
  }

  /// <summary>
  /// <c>MaybeHandleCommandKey</c> admits keyboard-layer commands.
  /// </summary>

  bool MaybeHandleCommandKey (char key) {
    switch (key) {
      case '\u0007':  // Ctrl-G, 'Greek next' command
                      greekNext = true;
                      break;
      case '\u0012':  // Ctrl-R, reserved by menu
                      break;
      default:        return false;
    }
    return true;
  }

  /// <summary>
  /// <c>OnKeyDown</c> locks window updating and notes the user selection for
  ///   any key other than a modifier.
  /// </summary> 

  protected override void OnKeyDown (KeyEventArgs e) {
    // Modifier keys return before LockWindow. Otherwise, holding Ctrl or Shift would lock drawing
    // with no matching unlock until another key is released.
    if (e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey
      || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey
      || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.LShiftKey
      || e.KeyCode == Keys.Menu)
        return;
    // Drawing stays locked from key down until OnKeyPress or OnKeyUp calls UnlockWindow. This
    // hides the selection moves that the Region helpers make while editing.
    LockWindow();
    NoteUserSelection();
    Unhighlight();
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>OnMouseUp</c> triggers updating of highlighting and the position
  ///   display.
  /// </summary>

  protected override void OnMouseUp (MouseEventArgs e) {
    base.OnMouseUp (e);
    NoteUserSelection();
    OnSelectionChanged(EventArgs.Empty);
    VerticalPositionChanged();
    RestoreUserSelection();
    MaybeHighlightExpression();
  }

  /// <summary>
  /// <p><c>OnKeyUp</c> is the principle entry point for command handling.</p>
  /// <p>Responds to Ctrl-Alt pastes, style increments, and evaluation commands.
  ///   This method is the sole location of the mapping from key chords to
  ///   UI commands.</p></summary>

  protected override void OnKeyUp (KeyEventArgs e) {
    if (e.KeyCode == Keys.Menu || e.KeyCode == Keys.ControlKey
      || e.KeyCode == Keys.ShiftKey)
        UnlockWindow();
    else {
      NoteUserSelection();
      // Selection listeners such as the arglist display ran before the move was noted.
      OnSelectionChanged(EventArgs.Empty);
      Unhighlight();
      switch (e.KeyCode) {
        case Keys.Return: case Keys.Up: case Keys.Down:
                            CodeScanner s1 = ScanCharsFrom(userSelection.start);
                            // When the caret lands at the start of a prompt line with no
                            // selection, it is moved two characters right, past the prompt caret
                            // and the character after it, so typing starts after the prompt.
                            if (s1.AtBeginningOfLine
                              && s1.CurrentChar == TopLevel.promptCarret
                              && userSelection.length == 0)
                                userSelection.start += 2;
                            VerticalPositionChanged();
                            break;
      }
      switch (e.KeyCode) {
        case Keys.Return:     // Remove the white space that remains on the
                              // rest of the line
                              CodeScanner s2 =
                                ScanCharsFrom(userSelection.start);
                              // crCount is the number of whitespace characters between the caret
                              // and the end of the line. These are removed, so a line split by
                              // Return leaves no trailing blanks at the start of the new line.
                              int crCount = s2.SkipForwardWhiteSpaceToEOL()
                                - userSelection.start;
                              if (crCount > 0)
                                SetRegionText(new Region(userSelection.start,
                                  crCount), "");
                              break;
        case Keys.Delete:
        case Keys.Back:       if (e.Control && userSelection.length > 1)
                                MarkUndo();
                              break;
        case Keys.Left:
        case Keys.Right:
        case Keys.Up:
        case Keys.Down:
        case Keys.Home:
        // Ctrl-Alt with an arrow, Home or T moves by whole expressions. Nothing happens when the
        // caret is at buffer position 0.
        case Keys.T:          if ((e.Control && e.Alt)) {
                                if (userSelection.start > 0) {
                                  CodeScanner s = ScanCharsFrom(userSelection.start);
                                  switch (e.KeyCode) {
                                    case Keys.Up:
                                              s.Backward();
                                              s.SkipBackwardToEnclosingExpression();
                                              break;
                                    case Keys.Left:
                                              s.SkipBackwardExpression();
                                              break;
                                    case Keys.Right:
                                              s.SkipForwardExpression();
                                              break;
                                    case Keys.Home:
                                              s.Backward();
                                              s.SkipBackwardToTopLevelExpression();
                                              break;
                                    case Keys.T:
                                              HandleTranspose(null, null);
                                              VerticalPositionChanged();
                                              break;
                                  }
                                  int charIndex = s.charIndex;
                                  // With Shift held, the selection keeps its old end and extends
                                  // to the new position. For example, start 20, length 0, moved to
                                  // 12 gives length 8 and start 12.
                                  userSelection.length = e.Shift
                                    ? userSelection.start + userSelection.length
                                      - charIndex
                                    : 0;
                                  userSelection.start = charIndex;
                                }
                                e.Handled = true;
                              } else if (e.Control)
                                switch (e.KeyCode) {
                                  case Keys.Up:
                                                PastePreviousCommand();
                                                break;
                                  case Keys.Down:
                                                PasteNextCommand();
                                                break;
                                }
                              break;
        case Keys.Oemcomma:   if (e.Control && e.Shift)
                                FormatShrinkClick(null, null);
                              break;
        case Keys.OemPeriod:  if (e.Control && e.Shift)
                                FormatGrowClick(null, null);
                              break;
        case Keys.Oemplus:    if (e.Control)
                                if (e.Shift)
                                  FormatSuperscriptClick(null, null);
                                else
                                  FormatSubscriptClick(null, null);
                              break;
      }
      // In a Listener window, Ctrl-Return has already inserted a newline. The character just
      // before the caret is deleted so the expression is evaluated without it.
      if (e.KeyCode == Keys.Return && e.Control
        && this.FindForm() is Listener)
          SetRegionText(new Region(userSelection.start - 1, 1), "");
      RestoreUserSelection();
      MaybeHighlightExpression();
      UnlockWindow();
      // Evaluation happens last, after the selection has been restored and the window unlocked.
      if (e.KeyCode == Keys.Return && e.Control)
        HandleEval(this, null);
    }
  }

  /// <summary>
  /// <c>HandleSelectAll</c> turns a Select All request into an event handler.
  /// </summary>

  public void HandleSelectAll (Object sender, EventArgs e) {
    SelectAll();
  }

  /// <summary>
  /// <c>HandleCut</c> turns a Cut request into an event handler.
  /// </summary>

  public void HandleCut (Object sender, EventArgs e) {
    MarkUndo();
    Clipboard.SetDataObject(RegionText(userSelection));
    base.Cut();
  }

  /// <summary>
  /// <c>HandleCopy</c> turns a Copy Selection request into an event handler.
  /// </summary>

  public void HandleCopy (Object sender, EventArgs e) {
    Unhighlight();
    Clipboard.SetDataObject(RegionText(userSelection));
    base.Copy();
  }

  /// <summary>
  /// <c>HandlePaste</c> turns a Paste Selection request into an event handler.
  /// </summary>

  public void HandlePaste (Object sender, EventArgs e) {
    Unhighlight();
    MarkUndo();
    base.Paste();
    NoteUserSelection();
    IndentTopLevelExpression();
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>ResetCommandPasting</c> prepares for the Meta-level commands (Ctrl-Up
  ///   and Ctrl-Down), which operate on text of the output log, which may,
  ///   however, not contain the target text at the time of the next paste.
  /// </summary>

  public void ResetCommandPasting () {
    // -1 means the next PasteNextCommand starts with the first recorded command, index 0.
    pastedCommandIndex = -1;
    commandPasted = false;
  }

  private bool commandPasted = false;
  private int pastedCommandIndex = -1;
  public Region pastedCommandRegion;

  /// <summary>
  /// <c>PastePreviousCommand</c> is the mirror of PasteNextCommand: it starts at the last
  ///   recorded command and stops at the first. It steps back two and lets PasteNextCommand step
  ///   forward one and paste.
  /// </summary>

  public void PastePreviousCommand () {
    if (pastedCommandIndex == 0 || Listener.previousCommands.Count == 0)
      return;
    if (pastedCommandIndex < 0)
      pastedCommandIndex = Listener.previousCommands.Count;
    // Ctrl-Up has moved the caret to the start of the prompt line, and OnKeyUp has set
    // userSelection past the prompt: the first paste goes there.
    if (!commandPasted)
      pastedCommandRegion = userSelection;
    commandPasted = true;
    pastedCommandIndex -= 2;
    PasteNextCommand();
  }

  public void PasteNextCommand () {
    Unhighlight();
    NoteUserSelection();
    // The first paste after a reset replaces the selection; later ones replace what it pasted.
    if (!commandPasted)
      pastedCommandRegion = userSelection;
    commandPasted = true;
    // PasteNextCommand stops at the last recorded command; further presses do nothing.
    if (pastedCommandIndex < Listener.previousCommands.Count - 1) {
      pastedCommandIndex++;
      int savedIndex = pastedCommandIndex;
      string p = (string) Listener.previousCommands[pastedCommandIndex];
      // The stored region may run past the buffer if text was deleted since the last paste. The
      // region is clamped before it is replaced.
      if (pastedCommandRegion.End > this.TextLength)
          pastedCommandRegion.End = this.TextLength;
      SetRegionRTF(pastedCommandRegion, p);
      pastedCommandIndex = savedIndex;
      // The region length is set to the stored plain-text length of the command, not the length of
      // its RTF string, so the next paste replaces exactly the text inserted now.
      pastedCommandRegion.length =
      (int) Listener.previousCommandLengths[savedIndex];
      if (pastedCommandRegion.End > this.TextLength)
          pastedCommandRegion.End = this.TextLength;
      userSelection.start = pastedCommandRegion.End;
      userSelection.length = 0;
      IndentTopLevelExpression();
    }
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>debuggingCommandPaste</c> is debugging option.
  /// </summary>

  static public bool debuggingCommandPaste = true;

  /// <summary>
  /// <c>HandleTranspose</c> turns a Transpose request into an event handler.
  /// </summary>

  public void HandleTranspose (Object sender, EventArgs e) {
    NoteUserSelection();
    MarkUndo();
    CodeScanner s = ScanCharsFrom(userSelection.start);
    // The scanner backs up to the end of the expression left of the caret. Then leftStart is taken
    // from the start of that expression, and rightStart/rightEnd2 from the expression after the
    // whitespace that follows it.
    s.SkipBackwardToWhiteSpace();
    s.SkipBackwardWhiteSpace();
    s.Forward();
    int rightEnd = s.charIndex;
    int leftStart = s.SkipBackwardExpression();
    int leftLength = rightEnd - leftStart;
    s.SkipForwardExpression();
    int rightStart = s.SkipForwardWhiteSpace();
    int rightEnd2 = s.SkipForwardExpression();
    int rightLength = rightEnd2 - rightStart;
    Region leftRegion = new Region(leftStart, leftLength);
    Region rightRegion = new Region(rightStart, rightLength);
    string leftText = RegionRTF(leftRegion);
    SetRegionRTF(leftRegion, RegionRTF(rightRegion));
    // Replacing the left expression first shifts the right one by the difference in lengths. For
    // example, left 3 characters and right 5 characters means the right region moves 2 characters
    // further right.
    int regionDiff = rightLength - leftLength;
    rightRegion.start += regionDiff;
    SetRegionRTF(rightRegion, leftText);
    userSelection.start = rightRegion.start;
    userSelection.length = 0;
    IndentTopLevelExpression();
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>HandleTextChanged</c> turns a TextChanged event into a change in the
  ///   state that governs the triggering of subsequent events.
  /// </summary>

  public void HandleTextChanged (object sender, EventArgs e) {
    // Any text change forces the next IndentTopLevelExpression to re-indent and lets the next
    // MarkUndo take a snapshot.
    Modified = true;
    reIndent = true;
    ModifiedSinceUndoMark = true;
  }
  
  // Formatting events

  public void HandleFont (Object sender, EventArgs e) {
    MarkUndo();
    fontDialog.ShowColor = true;
    ((FontDialog) fontDialog).Font = SelectionFont;
    fontDialog.Color = SelectionColor;
    if (fontDialog.ShowDialog() != DialogResult.Cancel) {
      SetRegionFont(userSelection, fontDialog.Font);
      SetRegionColor(userSelection, fontDialog.Color);
    }
  }
  
  public void HandleUndo (Object sender, EventArgs e) {
    MyUndo();
  }
  
  public void HandleEval (Object sender, EventArgs e) {
    HandleEvalInternal(false, false);
  }
  
  public void HandleStep (Object sender, EventArgs e) {
    HandleEvalInternal(true, false);
  }
  
  public void HandleInspect (Object sender, EventArgs e) {
    HandleEvalInternal(false, true);
  }

  /// <summary>
  /// <c>HandleEvalInternal</c> sends the top-level expression under the
  ///   cursor to the Listener for immediate evaluation.
  /// </summary>
  
  private void HandleEvalInternal (bool stepMode, bool inspectMode) {
    NoteUserSelection();
    userSelection.length = 0;
    // The caret is collapsed to a point, so the whole top-level expression around it is sent, not
    // just the selected text.
    Region r = TopLevelExpressionRegion(userSelection.start);
    string rtf = RegionRTF(r);
    string s = RegionText(r);
    RestoreUserSelection();
    // Text that still contains a prompt caret spans more than one prompt, so it is not evaluated.
    if (s.IndexOf(TopLevel.promptCarret) >= 0)
      MessageBox.Show ("Please place the carret at the end of the expression"
        + " and try again", "Can't find the expression",
        MessageBoxButtons.OK);
    else {
      // A command is recorded with its length only when it is evaluated.
      Listener.previousCommands.Add(rtf);
      Listener.previousCommandLengths.Add(s.Length);
      if
        (FindForm() is Listener)
          ((Listener) FindForm()).EvalString(s + ' ', stepMode, inspectMode);
      else Listener.mainListener.EvalString(s + ' ', stepMode, inspectMode);
    }
  }
  
  public void HandleEvalFile (object sender, EventArgs e) {
      TupleReader tr =
      new TupleReader(new StringReader(this.Text));
      Listener.mainListener.LoadStream(tr,
      ((Editor) FindForm()).saveFileName);
  }

  public void HandleEvalRegion (object sender, EventArgs e) {
      NoteUserSelection();
      string s = RegionText(userSelection);
      TupleReader tr = new TupleReader(new StringReader(s));
      Listener.mainListener.LoadStream(tr,
      ((Editor) FindForm()).saveFileName);
  }

  /// <summary>
  /// <c>HandleLoadFile</c> reads a source file.
  /// </summary>

  public void HandleLoadFile (Object sender, EventArgs e) {
    Stream s;
    OpenFileDialog d = new OpenFileDialog();
    d.Filter
      = "Source and object files (*.meta; *.dll)|*.meta;*.dll|.Net assemblies (*.dll)|*.dll|All files (*.*)|*.*";
    d.FilterIndex = 1 ;
    d.RestoreDirectory = true ;
    if (d.ShowDialog() == DialogResult.OK) {
      // A .dll is loaded into the running process as an assembly. Any other file is read as
      // RTF-wrapped source and loaded through the main Listener.
      if (Path.GetExtension(d.FileName).ToLower() == ".dll") {
        try {
          System.Reflection.Assembly.LoadFrom(d.FileName);
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, "Error loading DLL",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      } else if ((s = d.OpenFile()) != null) {
        // The file is read whole and closed, so that an editor can open it while it loads.
        string text = new StreamReader(s).ReadToEnd();
        s.Close();
        TupleReader tr = new TupleReader(new RTFTextReader
                          (new StringReader(text)));
        Listener.mainListener.LoadStream(tr, d.FileName);
      } else
          MessageBox.Show("Can't open the file " + d.FileName, "Error",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }

  /// <summary>
  /// <c>HandleStop</c> kills the evaluation thread.
  /// </summary>

  public void HandleStop (object sender, EventArgs e) {
    if (FindForm() is Listener)
        ((Listener) FindForm()).KillEvalThread();
    else
        Listener.mainListener.KillEvalThread();
  }

  // Formating events

  /// <summary>
  /// <c>FormatMenuPop</c> controls the incremental state update of the RTF
  ///   menu popup.
  /// </summary>

  public void FormatMenuPop (MenuItem formatBold, MenuItem formatItalic,
    MenuItem formatBullet)
  {
    Unhighlight();
    NoteUserSelection();
    Font currentFont = RegionFont(userSelection);
    if (currentFont != null) {
      formatBold.Checked = currentFont.Bold;
      formatItalic.Checked = currentFont.Italic;
    }
    formatBullet.Checked = RegionBullet(userSelection);
  }

  /// <summary>
  /// <c>FormatBoldClick</c> handles format Bold requests.
  /// </summary>

  public void FormatBoldClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    Font currentFont =  RegionFont(new Region(userSelection.start, 0));
    SetRegionFont(userSelection, new Font(currentFont,
      currentFont.Style ^ FontStyle.Bold));
  }

  /// <summary>
  /// <c>FormatItalicClick</c> handles format Italic requests.
  /// </summary>

  public void FormatItalicClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    Font currentFont =  RegionFont(userSelection);
    if (currentFont == null)
      return;
    SetRegionFont(userSelection, new Font(currentFont,
      currentFont.Style ^ FontStyle.Italic));
  }

  /// <summary>
  /// <c>FormatGrowClick</c> supports the Grow Font menu item.
  /// </summary>

  public void FormatGrowClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    Font currentFont =  RegionFont(userSelection);
    if (currentFont == null)
      return;
    SetRegionFont(userSelection, new Font(currentFont.FontFamily,
      currentFont.Size + 2f));
  }

  /// <summary>
  /// <c>FormatShrinkClick</c> supports the Shrink Font menu item.
  /// </summary>

  public void FormatShrinkClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    Font currentFont =  RegionFont(userSelection);
    if (currentFont == null)
      return;
    SetRegionFont(userSelection, new Font(currentFont.FontFamily,
      currentFont.Size - 2f));
  }

  /// <summary>
  /// <c>FormatSuperscriptClick</c> raises the selected region up two pixels.
  /// </summary>

  public void FormatSuperscriptClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    SetRegionCharOffset(userSelection, RegionCharOffset(userSelection) + 2);
  }

  /// <summary>
  /// <c>FormatSubscriptClick</c> lowers the selected region down two pixels.
  /// </summary>

  public void FormatSubscriptClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    SetRegionCharOffset(userSelection, RegionCharOffset(userSelection) - 2);
  }

  /// <summary>
  /// <c>FormatBulletClick</c> toggles bullet handling.
  /// </summary>

  public void FormatBulletClick (object sender, EventArgs e) {
    Unhighlight();
    NoteUserSelection();
    SetRegionBullet(userSelection, !RegionBullet(userSelection));
  }

  /// <summary>
  /// <c>HandleStyle</c> supports predefined and user-defined styles.
  /// </summary>

  public void HandleStyle (object sender, EventArgs e) {
    // The menu item's text, with its '&' accelerator marks removed, is the style name.
    string styleName = ((MenuItem)
      sender).Text.Replace("&", "");
    Style s  = TheStyle(styleName);
    NoteUserSelection();
    SetRegionStyle(userSelection, s);
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>CurrentVariableName</c> returns the name of the current variable.
  /// </summary>

  public string CurrentVariableName {
    get {
      // When the caret sits on whitespace, the word ending just before it is used, so a caret
      // placed right after a name still finds that name.
      if (userSelection.start >= 0
        && userSelection.start < this.TextLength
        && Char.IsWhiteSpace(Text[userSelection.start]))
          return RegionText(CurrentWord(userSelection.start - 1));
      else
        return RegionText(CurrentWord(userSelection.start));
    }
  }

  /// <summary>
  /// <c>CurrentVariableExpression</c> returns the expression (usually a
  ///   lambda) bound to the current variable name, or <c>null</c> if there
  ///   is no such binding.
  /// </summary>

  public Expression CurrentVariableExpression {
    get {
      Symbol sym = Symbol.MaybeIntern(CurrentVariableName);
      if (sym != null)
        return Parser.defaultParser.Lookup(sym);
      else
        return null;
    }
  }

  /// <summary>
  /// <c>CurrentExpressionOperator</c> returns a string with the operator
  ///   token of the enclosing expression.
  /// </summary>

  public string CurrentExpressionOperator {
    get {
      CodeScanner s = ScanCharsFrom(Math.Min(userSelection.start,
        this.TextLength));
      s.SkipBackwardToEnclosingExpression();
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      s.Forward();
      int start = s.charIndex;
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      int end = s.SkipForwardToken();
      return RegionText(new Region(start, end - start));
    }
  }

  /// <summary>
  /// <c>CurrentTopLevelExpression</c> returns a complete top-level expression
  ///   in prompt-less writable form.
  /// </summary>

  public string CurrentTopLevelExpression {
    get {
      CodeScanner s = ScanCharsFrom(userSelection.start - 1);
      s.SkipBackwardToTopLevelExpression();
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      int start = s.charIndex;
      int end = s.SkipForwardExpression();
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      return RegionText(new Region(start, end - start));
    }
  }

  /// <summary>
  /// <c>CurrentTopLevelExpressionOperator</c> returns the operator symbol's
  ///   text of the enclosing declaration.
  /// </summary>

  public string CurrentTopLevelExpressionOperator {
    get {
      CodeScanner s = ScanCharsFrom(userSelection.start - 1);
      s.SkipBackwardToTopLevelExpression();
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      s.Forward();
      int start = s.charIndex;
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      int end = s.SkipForwardToken();
      if (s.AtBeginningOfBuffer | s.AtEndOfBuffer)
        return null;
      return RegionText(new Region(start, end - start));
    }
  }

  /// <summary>
  /// <c>CurrentDefinitionVariable</c> returns the string corresponding to the
  ///   first token in the current top-level binding to the right of a
  ///   <c>def</c> token.
  /// </summary>

  public string CurrentDefinitionVariable {
    get {
      try {
        CodeScanner s = ScanCharsFrom(userSelection.start - 1);
        s.SkipBackwardToTopLevelExpression();
        if (s.AtBeginningOfBuffer || s.AtEndOfBuffer)
          return null;
        s.Forward();
        int start1 = s.charIndex;
        if (s.AtBeginningOfBuffer || s.AtEndOfBuffer)
          return null;
        int end1 = s.SkipForwardToken();
        if (s.AtBeginningOfBuffer || s.AtEndOfBuffer)
          return null;
        // At most the first three characters are compared, so any operator token starting with
        // "def" passes this test.
        if (RegionText(new Region(start1, Math.Min(3, end1 - start1))) != "def")
          return null;
        int start2 = s.SkipForwardWhiteSpace();
        if (s.AtBeginningOfBuffer || s.AtEndOfBuffer)
          return null;
        int end2 = s.SkipForwardToken();
        if (s.AtBeginningOfBuffer || s.AtEndOfBuffer)
          return null;
        return RegionText(new Region(start2, end2 - start2));
      } catch (Exception) {
        return null;
      }
    }
  }

  /// <summary>
  /// <c>IsTypingAfter</c> tells whether the given text immediately precedes
  ///   the insertion point.
  /// </summary>

  bool IsTypingAfter (string text) {
    return text == RegionText(new Region(userSelection.start - text.Length,
      text.Length));
  }
  
  /// <summary>
  /// <c>MaybeChangeChar</c> substitutes a character as determined by the
  ///   character typed before it in the buffer.
  /// </summary>

  private bool MaybeChangeChar (string oldText, string newText) {
    // The region covers the oldText.Length characters just left of the caret. For example, with
    // the caret at 10 and prefix "<", the region is (9, 1).
    Region replaceRegion = new Region(userSelection.start - oldText.Length,
      oldText.Length);
    if (RegionText(replaceRegion) == oldText) {
      // Only the first character of newText is checked for a matching bracket. An empty rewrite
      // string throws here.
      char c = newText[0];
      object match = CodeScanner.matchingBracket[c];
      // A closing partner is appended only when the rewrite is a single opening-bracket or
      // opening-quote character that has an entry in CodeScanner.matchingBracket.
      if (Editor.insertMatchingBrackets && newText.Length == 1
        && (Char.GetUnicodeCategory(c) == UnicodeCategory.OpenPunctuation
          || Char.GetUnicodeCategory(c) == UnicodeCategory.InitialQuotePunctuation)
        && match != null)
          SetRegionText(replaceRegion, newText + (char) match);
      else
        SetRegionText(replaceRegion, newText);
      // The caret stays just after newText, so it moves back by as much as the text shrank.
      userSelection.start += newText.Length - oldText.Length;
      return true;
    } else
      return false;
  }

  /// <summary>
  /// <c>MaybeInsertOperator</c> inserts an operator symbol when the insertion
  ///   point follows a space or an opening bracket.
  /// </summary>
  
  bool MaybeInsertOperator (string newText) {
    string maybeSpace = RegionText(new Region(userSelection.start - 1, 1));
        // The math operator replaces the typed ASCII key only after a space or '['. Anywhere else,
        // MaybeInsertOperator returns false and the plain character is inserted, so hyphens and
        // slashes inside tokens stay ASCII.
        if (maybeSpace == " " || maybeSpace == "[") {
          SetRegionText(userSelection, newText);
          return true;
        } else
          return false;
  }
  
  /// <summary>
  /// <c>ScanCharsFrom</c> executes the <c>CodeScanner</c> constructor.
  /// </summary>

  public CodeScanner ScanCharsFrom (int charIndex) {
    return new CodeScanner(charIndex, Lines);
  }

  /// <summary>
  /// <c>ExpressionRegionBefore</c> returns the colored region associated with
  /// an incomplete (to the right) expression.
  /// </summary>

  public Region ExpressionRegionBefore (int pos) {
    CodeScanner s = ScanCharsFrom(pos);
    int start = s.SkipBackwardExpression(false);
    // At the start of the buffer, an empty region at pos is returned instead of one starting at 0,
    // so no highlight is shown.
    if (s.AtBeginningOfBuffer) // return pos rather than 0
      return new Region(pos, 0);
    return new Region(start, pos - start);
  }

  /// <summary>
  /// <c>TopLevelExpressionRegion</c> returns the whole expression containing
  ///   the position <c>pos</c>.
  /// </summary>

  public Region TopLevelExpressionRegion (int pos) {
    CodeScanner s = ScanCharsFrom(pos);
    int start = s.SkipBackwardToTopLevelExpression();
    int end = s.SkipForwardExpression();
    return new Region(start, end - start);
  }

  /// <summary>
  /// <c>CurrentWord</c> returns the current token as a region.
  /// </summary>
  
  Region CurrentWord (int position) {
    CodeScanner cs = ScanCharsFrom(position);
    int start = CurrentWordStart(cs);
    CodeScanner cs2 = ScanCharsFrom(position);
    int end = CurrentWordEnd(cs2);
    // CurrentWordEnd returns the index of the last character, so one is added to get the length.
    // When no word is found, the empty region (0, 0) is returned.
    if (start <= end)
      return new Region(start, end - start + 1);
    else
      return new Region(0, 0);
  }
  
  /// <summary>
  /// <c>CurrentWordStart</c> gets the beginning of the current token.
  /// </summary>
  
  private int CurrentWordStart (CodeScanner cs) {
    int position;
    // The scanner reports -1 when no separator exists before the position, meaning the word starts
    // the buffer. Otherwise, the word starts one character past the separator.
    if ((position = cs.SkipBackwardToWordSeparator()) < 0)
        // Beginning of buffer
        return 0;
    else
      return position = position + 1;
  }
                
  /// <summary>
  /// <c>CurrentWordEnd</c> gets the end of the current token.
  /// </summary>

  private int CurrentWordEnd (CodeScanner cs) {
    int position;
    // With no separator ahead, the end is treated as TextLength + 1, so after the subtraction
    // below, the word runs to TextLength.
    if ((position = cs.SkipForwardToWordSeparator()) < 0)
        // End of buffer
        position = TextLength + 1;
    return position = position - 1;
  }

  /// <summary>
  /// <c>WordToLeft</c> returns as a region the token to the left of a
  ///   position <c>pos</c>.
  /// </summary>
  
  private Region WordToLeft (int position) {
    int start;
    if (position == 0)
      start = 0;
    else {
      CodeScanner cs = ScanCharsFrom(position - 1);
      start = CurrentWordStart(cs);
    }
    return new Region(start, position - start);
  }

  /// <summary>
  /// <c>WordToRight</c> returns as a region the token to the right of a
  ///   position <c>pos</c>.
  /// </summary>
 
  private Region WordToRight (int position) {
    // The position of the last character has no word to its right.
    if (position == TextLength - 1)
      return new Region(0, 0);
    else {
      CodeScanner cs = ScanCharsFrom(position + 1);
      return new Region(position + 1, CurrentWordEnd(cs) - position);
    }
  }

  /// <summary>
  /// <c>ReindentCurrentLine</c> applies indentation to the current line.
  /// </summary>
 
  void ReindentCurrentLine () {
    IndentLine(userSelection.start);
  }

  /// <summary>
  /// <c>IndentLine</c> applies IndentOfPosition to the line containing the
  ///   character at <c>pos</c>.
  /// </summary>
  
  public void IndentLine (int pos) {
    // x is a character index whose horizontal pixel position becomes the line's indent. A value of
    // 0 means no indent.
    int x = 0;      // Default is no indentation
    CodeScanner s = ScanCharsFrom(pos);
    s.SkipBackwardToBOL();
    // Prompt lines are never indented. Other lines are indented only when they are enclosed by a
    // '[' expression.
    if (! (s.CurrentChar == TopLevel.promptCarret)
      && s.MaybeSkipBackwardToEnclosingExpression()
      && s.CurrentChar == '[') {
        s.Forward();
        object indentStyle = null;
        // With Lisp-style def indenting, a def form always gets body indentation, whatever binding
        // its operator has.
        if (Editor.indentDefsLispStyle
          && RegionText(new Region(s.charIndex, 3)) == "def")
            indentStyle = Symbol.sBody;
        else {
          string t = Text;
          int spaceIndex = t.IndexOf(' ', s.charIndex);
          if (spaceIndex > 0) {
            string operatorString = t.Substring(s.charIndex,
              spaceIndex - s.charIndex);
            Parser p = Parser.CheckBinding(operatorString) as Parser;
            if (p != null)
              indentStyle = p.IndentStyle;
          }
        }
        // Body style indents two characters past the operator's first character.
        if (indentStyle == Symbol.sBody)
          x = s.charIndex + 2;
        else if (indentStyle == Symbol.sWith) {
          int lambdaPos = s.charIndex;
          s.SkipForwardExpression();        // skip over Values
          s.SkipForwardWhiteSpace();
          x = s.charIndex;      // start of definitions too
          // In with style, definitions are walked up to pos. Each "var = value" keeps the current
          // indent, and a ':' tag moves the indent to the item after the tag. Any other shape
          // falls back to body indentation.
          while (s.charIndex < pos) {
            s.SkipForwardExpression();        // skip over var
            s.SkipForwardWhiteSpace();
            if (s.CurrentChar == '=') {
              s.SkipForwardExpression();        // skip over equal sign
              s.SkipForwardWhiteSpace();
              s.SkipForwardExpression();        // skip over value
            } else if (s.CurrentChar == ':') { // embedded tag
              s.SkipForwardExpression();        // skip over tag
              s.SkipForwardWhiteSpace();
              x = s.charIndex;
            } else {
              x = lambdaPos + 2;
              break;
            }
          }
        } else if (Char.GetUnicodeCategory(s.CurrentChar) ==
          UnicodeCategory.OpenPunctuation)
            x = s.charIndex;
        else {
          int startPos = s.charIndex;
          int lineNum = s.lineNumber;
          s.SkipForwardExpression();
          s.SkipForwardWhiteSpace();
          // When arguments follow the operator on the same line, continuation lines align under
          // the first argument. A ':' or a '→' on that line switches to body indentation instead.
          // If nothing follows on the line, the line aligns with the operator.
          if (s.lineNumber == lineNum)
            if (s.CurrentChar == ':')
              x = startPos + 2;
            else {
              x = s.charIndex;
              while (!s.AtEndOfBuffer && s.lineNumber == lineNum) {
                char c = s.CurrentChar;
                if (c == ']')
                  break;                // last thing on line is fine
                if (c == '→') {       // Lambda on this line, NL to follow
                  x = startPos + 2;
                  break;
                }
                s.SkipForwardExpression();
                s.SkipForwardWhiteSpace();
              }
            }
          else
            x = startPos;
        }
    }
    // Character positions are converted to pixels measured from character 0, so the indent does
    // not depend on horizontal scrolling.
    int spacesAtLeft = GetPositionFromCharIndex(x).X;
    int position1 = GetPositionFromCharIndex(0).X;
    SetRegionIndent(new Region(pos, 0),
      x > 0 ? spacesAtLeft - position1 : 0);
  }

  /// <summary>
  /// <c>IndentTopLevelExpression</c> updates the indentation of the region
  ///   of the buffer immediately at and to the right of the insertion point
  ///   from the left end of the containing expression to the end of that
  ///   expression. It delegates updates to IndentLine, and guards against
  ///   recalculations that are not necessary.
  /// </summary>

  public void IndentTopLevelExpression () {
    Region topLevelExpressionRegion = TopLevelExpressionRegion(userSelection.Start);
    // Re-indenting is skipped when the caret is still in the same top-level expression and no text
    // has changed since the last pass.
    if (!currentTopLevelRegion.Equals(topLevelExpressionRegion) || reIndent) {
      reIndent = false;
      currentTopLevelRegion = topLevelExpressionRegion;
      // The first line of the top-level expression is always set to zero indent.
      SetRegionIndent(new Region(topLevelExpressionRegion.start, 0), 0);
      CodeScanner s = ScanCharsFrom(topLevelExpressionRegion.start);
      do {
        IndentLine(s.charIndex);
        s.SkipForwardToBOL();
      } while (s.charIndex < topLevelExpressionRegion.End
        && !s.AtEndOfBuffer
        && !s.IsBlankLine
        && !s.IsDefinitionLine);
      // The caret's line is indented last, so it reflects the indents already set above it.
      IndentLine(userSelection.Start);
    }
  }

  /// PrettyPrint is trivial and cruddy, as yet.

  public void PrettyPrintKluge () {
      CodeScanner s = ScanCharsFrom(TextLength);
      s.SkipBackwardExpression();
      s.SkipBackwardExpression();
      // The right margin is the left edge of the text plus the control width, less 20 pixels. The
      // scan starts two expressions back from the end of the buffer.
      PrettyPrintExp(s, GetPositionFromCharIndex(0).X + Width - 20);
      SetRegion(new Region(TextLength, 0));
  }

  /// <summary>
  /// <c>PrettyPrintExp</c> puts newlines appropriately in the source buffer
  ///   to get neat appearance.
  /// </summary>

  private void PrettyPrintExp (CodeScanner sc, int bufferRight) {
      // Only bracketed expressions are broken into lines.
      if (sc.CurrentChar != '[')
          return;
      CodeScanner cs2 = new CodeScanner(sc);
      cs2.SkipForwardExpression();
      // An expression that already ends on its starting line, left of the margin, is left alone.
      if (cs2.lineNumber == sc.lineNumber)
          if (GetPositionFromCharIndex(cs2.charIndex).X < bufferRight)
              return;
      sc.Forward();
      while (!sc.AtEndOfBuffer && sc.CurrentChar != ']') {
          sc.SkipForwardWhiteSpace();
          cs2 = new CodeScanner(sc);
          cs2.SkipForwardExpression();
          if (GetPositionFromCharIndex(cs2.charIndex).X < bufferRight)
              sc = cs2;
          else {
              // The character just before the item that crosses the margin is replaced by a
              // newline and the new line is indented. An item that still overflows is broken
              // recursively.
              SetRegionText(new Region(sc.charIndex - 1, 1), "\n");
              IndentLine(Math.Min(TextLength, sc.charIndex));
              if (GetPositionFromCharIndex(cs2.charIndex).X >= bufferRight)
                  PrettyPrintExp(new CodeScanner(sc), bufferRight);
              sc = cs2;
          }
      }
  }

  /// <summary>
  /// <c>NoteUserSelection</c> records the last user selection when control
  ///   has been taken by Highlight.
  /// </summary>

  public void NoteUserSelection () {
    // A selection that exactly matches highlightedRegion was set by HighlightRegion, not by the
    // user. It is then not recorded, so the user's caret survives a highlight. Once the highlight
    // length is 0, every selection counts as the user's.
    if (highlightedRegion.length == 0
      || SelectionStart != highlightedRegion.start
      || SelectionLength != highlightedRegion.length)
      {
        userSelection.start = SelectionStart;
        userSelection.length = SelectionLength;
        currentRegion = userSelection;
      }
  }

  /// <summary>
  /// <c>RestoreUserSelection</c> returns to the last user selection after
  ///   having taken control for something like Highlight.
  /// </summary>
  
  public void RestoreUserSelection () {
    SetRegion(userSelection);
  }

  /// <summary>
  /// <c>Unhighlight</c> is an event handler that unhighlights the buffer.
  /// </summary>

  public void Unhighlight (object sender, EventArgs ignore) {
    Unhighlight();
    RestoreUserSelection();
  }

  /// <summary>
  /// <c>Unhighlight</c> unhighlights the buffer.
  /// </summary>

  public void Unhighlight () {
    // Clearing the length ends the highlight state, and the timer is stopped so it does not fire
    // afterwards.
    if (highlightedRegion.length > 0)
      unhighlightTimer.Stop();
    highlightedRegion.length = 0;
  }
  
  /// <summary>
  /// <c>HighlightRegion</c> colors in a textual region.
  /// </summary>

  public void HighlightRegion (Region r, Color c) {
    highlightedRegion = r;
    // The highlight is shown as a selection. NoteUserSelection recognizes that selection and does
    // not record it. Mono reads a selection's length back with each line break counted twice, so
    // the length is taken as the box reports it.
    SetRegion(r);
    highlightedRegion.length = SelectionLength;
    unhighlightTimer.Start();
  }

  /// <summary>
  /// <c>MaybeHighlightExpression</c> colors an expression that ends at the
  ///   insertion point.
  /// </summary>
 
  private void MaybeHighlightExpression () {
    if (userSelection.length == 0
      && userSelection.start > 0
      && userSelection.start <= Text.Length)
        {
          char c = Text[userSelection.start - 1];
          UnicodeCategory category = Char.GetUnicodeCategory(c);
          // The && binds tighter than ||, so this reads as "closing bracket, or a final quote
          // other than »". Any ClosePunctuation character triggers highlighting, while a closing
          // comment mark » never does.
          if (category == UnicodeCategory.ClosePunctuation
            || category == UnicodeCategory.FinalQuotePunctuation
                && c != '»')
            HighlightExpressionBefore(userSelection.start);
      }
  }

  // These are the interface to the functions that read and write the buffer.

  /// <summary>
  /// <c>RegionText</c> is the text of a region (without formatting), on the
  ///   assumption that the RichTextBox forgets the new selection when asked
  ///   for the selected text.
  /// </summary>

  public string RegionText (Region r) {
    if (r.length == 0)
      return "";
    else {
      string wholeBuffer = Text;
      // A region running past the end returns only the remaining text.
      if (r.start + r.length > wholeBuffer.Length)
        return wholeBuffer.Substring(r.start);
      else
        return wholeBuffer.Substring(r.start, r.length);
    }
  }
  
  /// <summary>
  /// <c>SetRegionText</c> sets the text of a buffer region.
  /// </summary>
  
  public void SetRegionText (Region r, string newText) {
    Unhighlight();
    SetRegion(r);
    SelectedText = newText;
  }
  
  /// <summary>
  /// <c>RegionRTF</c> is the RTF text of a region.
  /// </summary>

  public string RegionRTF (Region r) {
    if (r.length == 0)
      return "";
    else {
      // Reading the RTF moves the real selection to r; callers restore the user selection
      // afterwards.
      SetRegion(r);
      string rtf = PortableRtf(this.SelectedRtf);
      // The final paragraph mark belongs to the region only when the region ends a line.
      return RegionText(r).EndsWith("\n") ? rtf : WithoutFinalParagraph(rtf);
    }
  }

  /// <summary>
  /// <c>WithoutFinalParagraph</c> drops the paragraph mark that ends any RTF from Mono's
  ///   RichTextBox, one more than its text holds, which pasting or restoring would add as a line.
  /// </summary>

  static string WithoutFinalParagraph (string rtf) {
    return System.Text.RegularExpressions.Regex.Replace(rtf, @"\\par\s*}\s*$", "}");
  }

  /// <summary>
  /// <c>PortableRtf</c> mends RTF from Mono's RichTextBox, which writes a character above
  ///   U+00FF as \' and four hex digits that neither it nor RTFTextReader reads back: such a
  ///   character becomes \uN? instead. A two-digit \' escape is at least 80, so one whose first
  ///   digit is 0 to 7 is one of these.
  /// </summary>

  public static string PortableRtf (string rtf) {
    return System.Text.RegularExpressions.Regex.Replace(rtf, @"\\'([0-7][0-9a-fA-F]{3})",
      m => "\\u" + Convert.ToInt32(m.Groups[1].Value, 16) + "?");
  }

  /// <summary>
  /// <c>SaveFile</c> saves the buffer as RTF that Mono and RTFTextReader read back.
  /// </summary>

  public new void SaveFile (string path, RichTextBoxStreamType fileType) {
    File.WriteAllText(path, PortableRtf(Rtf));
  }
  
  /// <summary>
  /// <c>SetRegionRTF</c> sets the RTF text of a buffer region.
  /// </summary>
  
  public void SetRegionRTF (Region r, string newRTFText) {
    Unhighlight();
    SetRegion(r);
    this.SelectedRtf = newRTFText;
  }
  
  /// <summary>
  /// <c>RegionColor</c> retrieves the color of a buffer region.
  /// </summary>
  
  public Color RegionColor (Region r) {
    SetRegion(r);
    return SelectionColor;
  }
  
  /// <summary>
  /// <c>SetRegionColor</c> sets the color of a buffer region.
  /// </summary>
  
  public void SetRegionColor (Region r, Color c) {
    SetRegion(r);
    SelectionColor = c;
  }
  
  /// <summary>
  /// <c>RegionFont</c> gets the font of a buffer region.
  /// </summary>
  
  public Font RegionFont (Region r) {
    SetRegion(r);
    return SelectionFont;
  }
  
  /// <summary>
  /// <c>SetRegionFont</c> set the font of a buffer region.
  /// </summary>
  
  public void SetRegionFont (Region r, Font f) {
    SetRegion(r);
    SelectionFont = f;
  }
  
  /// <summary>
  /// <c>RegionStyle</c> gets both the font and the color of a region.
  /// </summary>

  public Style RegionStyle (Region r) {
    return new Style(RegionFont(r), RegionColor(r));
  }

  /// <summary>
  /// <c>SetRegionStyle</c> sets both the font and the color of a region.
  /// </summary>
  
  public void SetRegionStyle (Region r, Style s) {
    SetRegionFont(r, s.font);
    SetRegionColor(r, s.color);
  }
  
  /// <summary>
  /// <c>RegionCharOffset</c> gets the char offset of a region.
  /// </summary>

  public int RegionCharOffset (Region r) {
    return this.SelectionCharOffset;
  }
  
  /// <summary>
  /// <c>SetRegionCharOffset</c> sets the char offset of a region.
  /// </summary>
  
  public void SetRegionCharOffset (Region r, int offset) {
    SetRegion(r);
    this.SelectionCharOffset = offset;
  }
  
  /// <summary>
  /// <c>SetRegionIndent</c> sets the indentation of a region.
  /// </summary>
  
  public void SetRegionIndent (Region r, int pixels) {
    SetRegion(r);
    // The indent is assigned only when it differs from the current value.
    if (SelectionIndent != pixels)
      SelectionIndent = pixels;
    
  }

  /// <summary>
  /// <c>RegionBullet</c> gets the bullet state of a region.</summary>

  public bool RegionBullet (Region r) {
    SetRegion(r);
    return SelectionBullet;
  }
  
  /// <summary>
  /// <c>SetRegionBullet</c> controls the bulleted appearance of a region.
  /// </summary>
  
  public void SetRegionBullet (Region r, bool state) {
    SetRegion(r);
    SelectionBullet = state;
  }
  
  /// <summary>
  /// <c>SetRegion</c> adjust the cuurent region selection (something also done
  ///   by the Paragraph setter operations).
  /// </summary>

  private void SetRegion (Region r) {
    // currentRegion caches the last selection this class set, so repeated SetRegion calls with the
    // same region skip the costly SelectionStart/SelectionLength writes. Any code that moves the
    // RichTextBox selection directly must refresh currentRegion, as NoteUserSelection does.
    // Otherwise a later SetRegion to the cached region is skipped and the real selection stays
    // wrong.
    if (r.start != currentRegion.start || r.length != currentRegion.length) {
      // Regions computed as "caret minus prefix" can start before the buffer. Negative starts and
      // lengths are clamped to 0 here.
      SelectionStart = Math.Max(0, r.start);
      SelectionLength = Math.Max(0, r.length);
      currentRegion = r;
    }
  }

  /// <summary>
  /// <c>UpdateTextStyles</c> handles switching styles on the current region
  ///   (an insertion carret by the time this is called) based on the character
  ///   that was just typed.
  /// </summary>

  protected void UpdateTextStyles (char keyChar) {
    switch (keyChar) {
      case '\n' : case '\r' : case ' ' :
                            SetRegionCharOffset(userSelection, 0);
                            // Inside a define form, a space, Return or newline right after
                            // "[define" switches to the Title style; other positions switch back
                            // to Normal. When autoStyleTitles and autoStyleComments are set, this
                            // happens as part of normal typing.
                            if (CurrentExpressionOperator == "define")
                              SetRegionStyle(userSelection,
                                IsTypingAfter("[define")
                                  ? TheStyle("Title") : TheStyle("Normal"));
                            // Each space or line break marks an undo point, so undo works word by
                            // word.
                            MarkUndo();
                            break;
      // The "<<" substitution has already replaced the text with « before this runs, so typing <<
      // starts the Comment style.
      case '<' :            if (IsTypingAfter("«"))
                              SetRegionStyle(userSelection,
                                TheStyle("Comment"));
                            break;
      case '=' :            break;
      // The region starts one character back so the closing » is set in Normal style along with
      // the caret.
      case '>' :            if (IsTypingAfter("»"))
                              SetRegionStyle(new Region(userSelection.Start - 1,
                                userSelection.End - (userSelection.Start - 1)),
                                TheStyle("Normal"));
                            break;
    }
  }

  /// <summary>
  /// <c>HighlightExpressionBefore</c> colors a newly typed expression in pale
  ///   green for a brief period of time.
  /// </summary>
  
  private void HighlightExpressionBefore (int pos) {
    HighlightRegion(ExpressionRegionBefore(pos), Color.LawnGreen);
  }

  #region Define UndoRecord, MarkUndo and MyUndo
  public class UndoRecord {
    public Region selection;
    public string bufferRTF;

    public UndoRecord (Region selection, string bufferRTF) {
      this.selection = selection;
      this.bufferRTF = bufferRTF;
    }
  }

  public void MarkUndo() {
    Unhighlight();
    // Each undo record is a snapshot of the entire buffer's RTF. A buffer over 50000 characters
    // turns undo off, and nothing in this class turns it back on.
    if (ModifiedSinceUndoMark && undoEnabled) {
      string s = Rtf;
      if (s.Length > 50000)   // Do this for Bug 402
        undoEnabled = false;
      else
        undoStack.Push(new UndoRecord(userSelection, WithoutFinalParagraph(PortableRtf(s))));
    }
    // The mark is cleared even when no snapshot is taken, so a run of marks with no edits in
    // between pushes only one record.
    ModifiedSinceUndoMark = false;
  }

  public void MyUndo() {
    // Nothing is restored when the stack is empty.
    if (undoStack.Count > 0) {
      UndoRecord top = (UndoRecord) undoStack.Peek();
      // The bottom record is never popped, so repeated undo keeps returning to the oldest snapshot
      // instead of emptying the stack.
      if (undoStack.Count > 1)
        undoStack.Pop();
      userSelection = top.selection;
      LockWindow();
      Rtf = top.bufferRTF;
      RestoreUserSelection();
      ScrollToCaret();
      UnlockWindow();
    }
    // Restoring the RTF triggers TextChanged, which sets ModifiedSinceUndoMark. Clearing it here
    // keeps the restored state from being pushed as a new snapshot.
    ModifiedSinceUndoMark = false;
  }
  #endregion
}   // end CodeBox
}   // end namespace Meta.Editor
