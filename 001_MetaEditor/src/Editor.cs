/*
 * Provides the editor window for Meta source files: it loads and saves rich text, forwards menu
 * commands to its CodeBox, and uses the status bar to show the value of the definition under the
 * caret and the argument list of the operator at the caret. A static table keyed by full path, or
 * by the editor itself while untitled, tracks open windows, so FindEditor can reuse one and the
 * listener can close the rest. Each constructor runs InitializeComponent, loads the file if one is
 * given, then runs EditorInit, which wires events, the arglist timer and the extra menu items.
 * Caret moves show an argument list and start a timer whose tick replaces it with documentation.
 * Printing puts the text in a StringReader that the PrintPage handler reads line by line across
 * pages.
 */
namespace Meta.Editor
{
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;

public partial class Editor : Form
{
    /// <summary>
    /// The three static default styles differ only in font: 11-point regular, 13.5-point bold and
    /// 11-point italic Arial, all black.
    /// </summary>
    public static CodeBox.Style defaultNormalStyle =
    new CodeBox.Style(
		      new Font("Arial", 11F, FontStyle.Regular,
			       GraphicsUnit.Point, 
			       ((System.Byte)(0))),
		      System.Drawing.Color.Black);
    public static CodeBox.Style defaultTitleStyle =
    new CodeBox.Style(
		      new Font("Arial", 13.5F, FontStyle.Bold,
			       GraphicsUnit.Point, 
			       ((System.Byte)(0))),
		      System.Drawing.Color.Black);
    public static CodeBox.Style defaultCommentStyle =
    new CodeBox.Style(
		      new Font("Arial", 11F, FontStyle.Italic,
			       GraphicsUnit.Point, 
			       ((System.Byte)(0))),
		      System.Drawing.Color.Black);
    /// <summary>
    /// EditorInit copies this into each new editor's code box, so a change affects only editors
    /// created afterwards.
    /// </summary>
    public static Color defaultBackgroundColor = Color.Olive;
    /// <summary>
    /// EditorInit passes the class and field names of this flag and of insertMatchingBrackets to
    /// StaticFlagMenuItem as strings rather than as references.
    /// </summary>
    public static bool indentDefsLispStyle = false;
    /// <summary>
    /// When true, caret moves no longer update the argument list in the status bar;
    /// SpeedUpEditor_Click toggles it for every editor at once.
    /// </summary>
    public static bool fastMode = false;
    public static bool insertMatchingBrackets = false;
    /// <summary>
    /// Timer interval in milliseconds between an argument list appearing and its replacement by
    /// documentation; it is read only once, in EditorInit.
    /// </summary>
    public static int arglistPeriod = 1000;

    /// <summary>
    /// Started by each argument-list update, and stopped by SetArglistText and by its own first
    /// tick.
    /// </summary>
    private Timer arglistTimer;
    /// <summary>
    /// Operator found at the last caret move, kept so ShowDocumentation can look it up when the
    /// timer fires.
    /// </summary>
    private string arglistOperator;

    // All editor instances
    private static Hashtable editorTable = new Hashtable();

    /// <summary>
    /// Both dialogs are static and shared by all editors, so their settings carry over from one use
    /// to the next.
    /// </summary>
    private static ColorDialog colorDialog = new ColorDialog();
    private static OpenFileDialog examplesDialog = new OpenFileDialog();

    /// <summary>
    /// Looks the key up exactly, so callers pass a full path, matching the key that the FileName
    /// setter stores. If no live editor is registered, it builds and shows one; that editor
    /// registers itself, or warns and registers as untitled if the file is missing.
    /// </summary>
    public static Editor FindEditor(string fullPathName) {
	object x = editorTable[fullPathName];
	// This test also fails for entries that RemoveFromEditorTable has set to null, so a closed
	// editor's slot leads to a fresh window.
	if (x is Editor) return (Editor)x;
	else {
	  Editor newE = new Editor(fullPathName);
	  newE.Show();
	  return newE;
	}
    }

    /// <summary>
    /// The entry is set to null rather than removed, so the table keeps the key; the loops over the
    /// table skip null values. This must run before saveFileName changes, or the old key would
    /// still point at this editor.
    /// </summary>
    private void RemoveFromEditorTable() {
	editorTable[saveFileName != null ? (object)saveFileName : (object)this] = null;
    }

    private void AddToEditorTable() {
	editorTable[saveFileName != null ? (object)saveFileName : (object)this] = this;
    }

    /// <summary>
    /// This delegate lets SetAllCursors run SetAllCursorsInternal through Control.Invoke, on the
    /// thread that owns this form's handle.
    /// </summary>
    private delegate void StupidDelegateDecl(Cursor x);
    private static StupidDelegateDecl setCursorDelegate =
    new StupidDelegateDecl(SetAllCursorsInternal);

    /// <summary>
    /// Changes only the code box cursor of each registered, non-null editor, not the form cursors.
    /// </summary>
    public static void SetAllCursorsInternal(Cursor newCursor) {
	foreach (DictionaryEntry pair in editorTable)
	{
	    Editor c =pair.Value as Editor;
	    if (c != null)
		c.code.Cursor = newCursor;
	}
    }

    /// <summary>
    /// Closing each editor raises HandleClose, which writes to editorTable, and Hashtable
    /// enumeration fails once the table is modified. So the editors are collected first and closed
    /// afterwards. The Listener is left out so that it does not close itself while it is shutting
    /// the others.
    /// </summary>
    public static void CloseAllEditorWindows() {
	ArrayList editors = new ArrayList();
	foreach (DictionaryEntry pair in editorTable)
	{
	    Editor c =pair.Value as Editor;
	    if (c != null && !(c is Listener))
	        editors.Add(c);
	}
	foreach (Editor ed in editors) {
	  ed.Close();
	}
    }

    public void SetAllCursors(Cursor newCursor) {
	Invoke(setCursorDelegate, new object[] {newCursor});
    }

    #region screen-specification

    /// <summary>
    /// Skipped in design mode. It runs after InitializeComponent because it attaches to items built
    /// there, and in the file constructor only after loading, so the undo mark and the TextChanged
    /// hook come after the loaded text.
    /// </summary>
    private void EditorInit()
    { 
      if (!DesignMode)
      {
	ThePrintDocument = new PrintDocument();
	ThePrintDocument.PrintPage += new PrintPageEventHandler(ThePrintDocument_PrintPage);
	code.ContextMenu = contextMenu1;
        arglistTimer = new System.Windows.Forms.Timer();
	arglistTimer.Stop();
	arglistTimer.Tick += new EventHandler(ShowDocumentation);
	arglistTimer.Interval = arglistPeriod;
	// SetArglistText stops arglistTimer, so this call has to come after the timer is created.
	SetArglistText("");
	code.MarkUndo();
	code.SelectionChanged += new System.EventHandler(this.MaybeShowArglist);
	// Keeps the value panel in step with the definition under the caret while scrolling.
	code.VerticalPositionChanged += new Thunk(UpdateVariableValue);
	code.TextChanged += new System.EventHandler(HandleModified);
	Closing += new System.ComponentModel.CancelEventHandler(HandleClose);
	// A static event keeps a reference to every editor that subscribes, so Dispose removes the
	// handler again with an equal delegate.
	Application.ApplicationExit += new EventHandler(HandleQuit);
	// These entries are added after the designer's Examples, Search and separator items, so they
	// appear below them.
	HelpMenu.MenuItems.Add(new CodeFileMenuItem("Release notes for this version",
						    Installation.HelpFilePath("Release notes.meta")));
	HelpMenu.MenuItems.Add(new HelpMenuItem("Programming environment",
					   Installation.HelpFilePath("Programming environment.htm"),
						Shortcut.F1));
	HelpMenu.MenuItems.Add(new HelpMenuItem("Language reference manual",
					   Installation.HelpFilePath("Meta language.htm")));
	HelpMenu.MenuItems.Add(new HelpMenuItem("Introduction for Scheme programmers",
					   Installation.HelpFilePath("Meta for Scheme programmers.htm")));
	HelpMenu.MenuItems.Add(new MenuItem("&About Meta", new EventHandler(About_Click)));
	// Each of these flag items receives its submenu, a class name and a static field name as
	// strings.
	new StaticFlagMenuItem(editorSubmenu, "Switch to interaction window on eval",
			       "Listener", "focusOnWrite");
	new StaticFlagMenuItem(editorSubmenu, "Insert matching brackets",
			       "Editor", "insertMatchingBrackets");
	new StaticFlagMenuItem(editorSubmenu, "Indent definitions LISP style",
			       "Editor", "indentDefsLispStyle");
	new StaticFlagMenuItem(debugSubmenu, "Show &All expressions in debugger",
			       "EvalStack", "showAllExpressions");
	// Replaces the designer's fixed Olive with the current static default.
	code.BackColor = defaultBackgroundColor;
      }
    }

    private System.Windows.Forms.MenuItem formatBullet;
    private System.Windows.Forms.MenuItem speedUpEditorMenuItem;
    private System.Windows.Forms.MenuItem breakpointMenuItem;
    private System.Windows.Forms.MenuItem InterruptExecution;
    private System.Windows.Forms.MenuItem fontMenuItem;
    private System.Windows.Forms.MenuItem examplesMenuItem;
    private System.Windows.Forms.MenuItem advancedMenu;
    private System.Windows.Forms.MenuItem backgroundColorMenuItem;
    private System.Windows.Forms.MenuItem forceGCMenuItem;
    private System.Windows.Forms.MenuItem editorSubmenu;
    private System.Windows.Forms.MenuItem debugSubmenu;
    private System.Windows.Forms.MenuItem wizardSubmenu;
    private System.Windows.Forms.MenuItem loadMenuItem;
    private System.Windows.Forms.MenuItem pasteCommandMenuItem;
    private System.Windows.Forms.MenuItem pasteNextCommandMenuItem;
    private System.Windows.Forms.MenuItem undoMenuItem;
    private System.Windows.Forms.MenuItem NormalStyleMenuItem;
    private System.Windows.Forms.MenuItem TitleStyleMenuItem;
    private System.Windows.Forms.MenuItem CommentStyleMenuItem;
    private System.Windows.Forms.MenuItem styleMenu;
    private System.Windows.Forms.MenuItem editStylesMenuItem;
    private System.Windows.Forms.MenuItem setDefaultMenuItem;
    private System.Windows.Forms.MenuItem executeSelectionMenuItem;
    private System.Windows.Forms.MenuItem searchMenuItem;
    private System.Windows.Forms.MenuItem fileSeparator1;
    private System.Windows.Forms.MenuItem fileSeparator2;
    private System.Windows.Forms.MenuItem fileSeparator3;
    private System.Windows.Forms.MenuItem editSeparator1;
    private System.Windows.Forms.MenuItem editSeparator2;
    private System.Windows.Forms.MenuItem editSeparator3;
    private System.Windows.Forms.MenuItem editSeparator4;
    private System.Windows.Forms.MenuItem formatSeparator1;
    private System.Windows.Forms.MenuItem formatSeparator2;
    private System.Windows.Forms.MenuItem formatSeparator3;
    private System.Windows.Forms.MenuItem formatSeparator4;
    private System.Windows.Forms.MenuItem styleSeparator1;
    private System.Windows.Forms.MenuItem executeSeparator1;
    private System.Windows.Forms.MenuItem executeSeparator2;
    private System.Windows.Forms.MenuItem helpSeparator1;
    private System.Windows.Forms.ContextMenu contextMenu1;
    private System.Windows.Forms.MenuItem contextCut;
    private System.Windows.Forms.MenuItem contextCopy;
    private System.Windows.Forms.MenuItem contextPaste;
    private System.Windows.Forms.MenuItem contextSeparator1;
    private System.Windows.Forms.MenuItem contextExecute;
    private System.Windows.Forms.MenuItem contextSingleStep;
    private System.Windows.Forms.MenuItem contextInspect;
    private System.Windows.Forms.MenuItem contextSeparator2;
    private System.Windows.Forms.MenuItem contextFindDefinition;
    private System.Windows.Forms.MenuItem contextBreakpoint;
    private System.Windows.Forms.MenuItem contextSeparator3;
    private System.Windows.Forms.MenuItem formatBold;
    private System.Windows.Forms.MenuItem formatItalic;
    private System.Windows.Forms.MenuItem formatSuperscript;
    private System.Windows.Forms.MenuItem formatSubscript;
    private System.Windows.Forms.MenuItem formatGrow;
    private System.Windows.Forms.MenuItem formatShrink;
    private System.Windows.Forms.MenuItem formatMenu;
    private System.Windows.Forms.MenuItem lowLevelDebugMenuItem;
    private System.Windows.Forms.MenuItem showDetailMenuItem;
    /// <summary>
    /// Null while untitled, otherwise the full path. It is also this editor's key in editorTable
    /// and the value given to Expression.currentSourceFile before each evaluation.
    /// </summary>
    public string saveFileName;
    /// <summary>
    /// Set freshly by print and preview and read by ThePrintDocument_PrintPage; each page continues
    /// where the previous page stopped.
    /// </summary>
    private System.IO.StringReader myReader;
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.MenuItem File;
    private System.Windows.Forms.MenuItem Execute;
    private System.Windows.Forms.MenuItem Edit;
    private System.Windows.Forms.MenuItem Cut;
    private System.Windows.Forms.MenuItem Copy;
    private System.Windows.Forms.MenuItem Paste;
    private System.Windows.Forms.MenuItem Evaluate;
    private System.Windows.Forms.MenuItem StopExec;
    private System.Windows.Forms.MenuItem FileNew;
    private System.Windows.Forms.MenuItem FileOpen;
    private System.Windows.Forms.MenuItem FileClose;
    private System.Windows.Forms.MenuItem FileSave;
    private System.Windows.Forms.MenuItem FileSaveAs;
    private System.Windows.Forms.MenuItem FileExit;
    private System.Windows.Forms.MenuItem HelpMenu;
    private System.Windows.Forms.MenuItem FilePrint;
    private System.Windows.Forms.MenuItem PreviewMenu;
    private System.Windows.Forms.MenuItem PrinterSettingsMenu;
    private System.Windows.Forms.PrintDialog printDialog1;
    private System.Drawing.Printing.PrintDocument ThePrintDocument;
    private System.Windows.Forms.StatusBar statusBar;
    private System.Windows.Forms.MainMenu mainMenu;
    private System.Windows.Forms.MenuItem SingleStepMenuItem;
    private System.Windows.Forms.MenuItem inspectMenuItem;
    private System.Windows.Forms.StatusBarPanel valuePanel;
    private System.Windows.Forms.StatusBarPanel arglistPanel;
    private System.Windows.Forms.MenuItem executeAllMenuItem;
    private System.Windows.Forms.MenuItem SelectAll;
    private System.Windows.Forms.MenuItem FindDefinitionMenuItem;
    private System.Windows.Forms.MenuItem transposeMenuItem;
    protected CodeBox code;


    /// <summary>
    /// An untitled editor is registered under itself as the key until a Save As gives it a path.
    /// </summary>
    public Editor() {
	saveFileName = null;
	InitializeComponent();
	EditorInit();
	Text = Name = "Untitled";
	AddToEditorTable();
    }

    /// <summary>
    /// If the file exists, the FileName setter registers it under the full path before loading, so
    /// the editor stays registered even when loading throws. A missing file leaves an untitled,
    /// registered editor. In both cases Modified is cleared and EditorInit runs last.
    /// </summary>
    public Editor(string fileName) {
	saveFileName = null;
	InitializeComponent();
      
        if (System.IO.File.Exists(fileName)) {
	  FileName = fileName;
	  System.IO.FileStream fs = null;
	  try {
	      fs =
		System.IO.File.Open(fileName, System.IO.FileMode.Open,
				    System.IO.FileAccess.Read);
	      // Undo is switched off for files larger than 50000 bytes, and EditMenu_Pop greys out the
	      // Undo item to match.
	      if (fs.Length > 50000) code.undoEnabled = false;
	      // First check to see if it has a header listing styles for the file.
	      String leader = "{\\*\\metaConfig";
	      byte[] leaderBytes = new byte[leader.Length];
	      char[] leaderChars = new Char[leader.Length];
	      // Each byte read becomes one char when copied, so only a byte-for-byte ASCII header
	      // matches. A short read leaves zero bytes in the buffer, and the comparison then fails.
	      fs.Read(leaderBytes, 0, leaderBytes.Length);
	      leaderBytes.CopyTo(leaderChars, 0);
	      if (new String(leaderChars) ==  leader) {
		  System.IO.StreamReader reader =
		      new System.IO.StreamReader(fs);
	          // The StreamReader picks up after the header bytes. The tuple must be an array of
	          // arrays, each starting with a keyword symbol, or the casts throw and the catch
	          // below handles it.
	          object[] config = (object[])new TupleReader(reader).ReadTuple();
		  foreach (object[] entry in config) {
		      object keyword = entry[0];
		      if (keyword == Symbol.Intern("styles")) {
			  for(int i = 1; i<entry.Length;i++)
			      code.RegisterStyle("foo",null);
		      }
		  }
		  reader.Close();
	      }
	      fs.Close();
	      // The file is loaded by saveFileName, which the FileName setter above has already turned
	      // into a full path. Mono's RichTextBox drops the formatting it holds when its window is
	      // made, so the window is made first.
	      code.Handle.ToInt32();
	      code.LoadFile(saveFileName, RichTextBoxStreamType.RichText);
	      // Mono's LoadFile raises no TextChanged, so the loaded text would get no undo snapshot.
	      code.HandleTextChanged(null, null);
	  } catch (Exception e) {
	      MessageBox.Show("An exception ocurred while trying to read the file.  Are you sure it's a Meta file?",
    		      "Error opening file",
		      MessageBoxButtons.OK,
		      MessageBoxIcon.Warning);
	      // After the warning, the exception itself is opened in the inspector.
	      Inspector.Inspect(e);
	  } finally {
	      if (fs != null) fs.Close();
	  }
        } else {
	   MessageBox.Show("Couldn't find the file " + fileName,
    		      "Error opening file",
		      MessageBoxButtons.OK,
		      MessageBoxIcon.Warning);
	     Text = Name = "Untitled";
	     AddToEditorTable();
	}
	// Clearing Modified after the load keeps the title free of the star and stops a save prompt at
	// close for an unchanged file.
	code.Modified = false;
	EditorInit();
    }

    /// <summary>
    /// The setter removes the old table entry, updates the name, then registers again, which moves
    /// the key. The title shows only the file name, while the key is the full path; for example,
    /// "a.meta" becomes the current directory joined with "a.meta".
    /// </summary>
    public string FileName {
	get {return saveFileName;}
	set {
	    RemoveFromEditorTable();
	    Text = Name = System.IO.Path.GetFileName(value);
	    string newName = System.IO.Path.GetFullPath(value);
	    saveFileName = newName;
	    AddToEditorTable();
	}
    }

    /// <summary>
    /// Unsubscribes from ApplicationExit and removes the table entry again, even if HandleClose has
    /// already done so. Setting an entry to null a second time has no effect.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Application.ApplicationExit -= new EventHandler(HandleQuit);
      if (arglistTimer != null) arglistTimer.Dispose();
      code.Clear();
      if (disposing)
      {
	if (components != null) 
	{
	    components.Dispose();
	}
      }
      RemoveFromEditorTable();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the menus, the two-panel status bar and the code box and attaches most handlers. The
    /// extra Help items, the flag items, the context menu link and the code-box events come later
    /// in EditorInit.
    /// </summary>
    private void InitializeComponent()
    {
	System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Editor));
	this.mainMenu = new System.Windows.Forms.MainMenu();
	this.File = new System.Windows.Forms.MenuItem();
	this.FileNew = new System.Windows.Forms.MenuItem();
	this.FileOpen = new System.Windows.Forms.MenuItem();
	this.FileClose = new System.Windows.Forms.MenuItem();
	this.fileSeparator1 = new System.Windows.Forms.MenuItem();
	this.FileSave = new System.Windows.Forms.MenuItem();
	this.FileSaveAs = new System.Windows.Forms.MenuItem();
	this.setDefaultMenuItem = new System.Windows.Forms.MenuItem();
	this.fileSeparator2 = new System.Windows.Forms.MenuItem();
	this.FilePrint = new System.Windows.Forms.MenuItem();
	this.PreviewMenu = new System.Windows.Forms.MenuItem();
	this.PrinterSettingsMenu = new System.Windows.Forms.MenuItem();
	this.fileSeparator3 = new System.Windows.Forms.MenuItem();
	this.FileExit = new System.Windows.Forms.MenuItem();
	this.Edit = new System.Windows.Forms.MenuItem();
	this.undoMenuItem = new System.Windows.Forms.MenuItem();
	this.editSeparator1 = new System.Windows.Forms.MenuItem();
	this.Cut = new System.Windows.Forms.MenuItem();
	this.Copy = new System.Windows.Forms.MenuItem();
	this.Paste = new System.Windows.Forms.MenuItem();
	this.SelectAll = new System.Windows.Forms.MenuItem();
	this.editSeparator2 = new System.Windows.Forms.MenuItem();
	this.transposeMenuItem = new System.Windows.Forms.MenuItem();
	this.editSeparator3 = new System.Windows.Forms.MenuItem();
	this.pasteCommandMenuItem = new System.Windows.Forms.MenuItem();
	this.pasteNextCommandMenuItem = new System.Windows.Forms.MenuItem();
	this.editSeparator4 = new System.Windows.Forms.MenuItem();
	this.FindDefinitionMenuItem = new System.Windows.Forms.MenuItem();
	this.formatMenu = new System.Windows.Forms.MenuItem();
	this.fontMenuItem = new System.Windows.Forms.MenuItem();
	this.formatSeparator1 = new System.Windows.Forms.MenuItem();
	this.formatBold = new System.Windows.Forms.MenuItem();
	this.formatItalic = new System.Windows.Forms.MenuItem();
	this.formatBullet = new System.Windows.Forms.MenuItem();
	this.formatSeparator2 = new System.Windows.Forms.MenuItem();
	this.formatGrow = new System.Windows.Forms.MenuItem();
	this.formatShrink = new System.Windows.Forms.MenuItem();
	this.formatSeparator3 = new System.Windows.Forms.MenuItem();
	this.formatSubscript = new System.Windows.Forms.MenuItem();
	this.formatSuperscript = new System.Windows.Forms.MenuItem();
	this.formatSeparator4 = new System.Windows.Forms.MenuItem();
	this.backgroundColorMenuItem = new System.Windows.Forms.MenuItem();
	this.styleMenu = new System.Windows.Forms.MenuItem();
	this.editStylesMenuItem = new System.Windows.Forms.MenuItem();
	this.styleSeparator1 = new System.Windows.Forms.MenuItem();
	this.NormalStyleMenuItem = new System.Windows.Forms.MenuItem();
	this.TitleStyleMenuItem = new System.Windows.Forms.MenuItem();
	this.CommentStyleMenuItem = new System.Windows.Forms.MenuItem();
	this.Execute = new System.Windows.Forms.MenuItem();
	this.Evaluate = new System.Windows.Forms.MenuItem();
	this.SingleStepMenuItem = new System.Windows.Forms.MenuItem();
	this.inspectMenuItem = new System.Windows.Forms.MenuItem();
	this.executeSelectionMenuItem = new System.Windows.Forms.MenuItem();
	this.executeAllMenuItem = new System.Windows.Forms.MenuItem();
	this.executeSeparator1 = new System.Windows.Forms.MenuItem();
	this.loadMenuItem = new System.Windows.Forms.MenuItem();
	this.executeSeparator2 = new System.Windows.Forms.MenuItem();
	this.InterruptExecution = new System.Windows.Forms.MenuItem();
	this.StopExec = new System.Windows.Forms.MenuItem();
	this.breakpointMenuItem = new System.Windows.Forms.MenuItem();
	this.advancedMenu = new System.Windows.Forms.MenuItem();
	this.editorSubmenu = new System.Windows.Forms.MenuItem();
	this.speedUpEditorMenuItem = new System.Windows.Forms.MenuItem();
	this.debugSubmenu = new System.Windows.Forms.MenuItem();
	this.showDetailMenuItem = new System.Windows.Forms.MenuItem();
	this.wizardSubmenu = new System.Windows.Forms.MenuItem();
	this.lowLevelDebugMenuItem = new System.Windows.Forms.MenuItem();
	this.forceGCMenuItem = new System.Windows.Forms.MenuItem();
	this.HelpMenu = new System.Windows.Forms.MenuItem();
	this.examplesMenuItem = new System.Windows.Forms.MenuItem();
	this.searchMenuItem = new System.Windows.Forms.MenuItem();
	this.helpSeparator1 = new System.Windows.Forms.MenuItem();
	this.printDialog1 = new System.Windows.Forms.PrintDialog();
	this.statusBar = new System.Windows.Forms.StatusBar();
	this.valuePanel = new System.Windows.Forms.StatusBarPanel();
	this.arglistPanel = new System.Windows.Forms.StatusBarPanel();
	this.code = new CodeBox();
	this.contextMenu1 = new System.Windows.Forms.ContextMenu();
	this.contextCut = new System.Windows.Forms.MenuItem();
	this.contextCopy = new System.Windows.Forms.MenuItem();
	this.contextPaste = new System.Windows.Forms.MenuItem();
	this.contextSeparator1 = new System.Windows.Forms.MenuItem();
	this.contextExecute = new System.Windows.Forms.MenuItem();
	this.contextSingleStep = new System.Windows.Forms.MenuItem();
	this.contextInspect = new System.Windows.Forms.MenuItem();
	this.contextSeparator2 = new System.Windows.Forms.MenuItem();
	this.contextFindDefinition = new System.Windows.Forms.MenuItem();
	this.contextBreakpoint = new System.Windows.Forms.MenuItem();
	this.contextSeparator3 = new System.Windows.Forms.MenuItem();
	((System.ComponentModel.ISupportInitialize)(this.valuePanel)).BeginInit();
	((System.ComponentModel.ISupportInitialize)(this.arglistPanel)).BeginInit();
	this.SuspendLayout();
	// 
	// mainMenu
	// 
	this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
											 this.File,
											 this.Edit,
											 this.formatMenu,
											 this.styleMenu,
											 this.Execute,
											 this.advancedMenu,
											 this.HelpMenu});
	// 
	// File
	// 
	this.File.Index = 0;
	this.File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										 this.FileNew,
										 this.FileOpen,
										 this.FileClose,
										 this.fileSeparator1,
										 this.FileSave,
										 this.FileSaveAs,
										 this.setDefaultMenuItem,
										 this.fileSeparator2,
										 this.FilePrint,
										 this.PreviewMenu,
										 this.PrinterSettingsMenu,
										 this.fileSeparator3,
										 this.FileExit});
	this.File.Text = "&File";
	// 
	// FileNew
	// 
	this.FileNew.Index = 0;
	this.FileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
	this.FileNew.Text = "&New";
	this.FileNew.Click += new System.EventHandler(this.FileNew_Click);
	// 
	// FileOpen
	// 
	this.FileOpen.Index = 1;
	this.FileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
	this.FileOpen.Text = "&Open";
	this.FileOpen.Click += new System.EventHandler(this.FileOpen_Click);
	// 
	// FileClose
	// 
	this.FileClose.Index = 2;
	this.FileClose.Text = "Close";
	this.FileClose.Click += new System.EventHandler(this.FileClose_Click);
	// 
	// fileSeparator1
	// 
	this.fileSeparator1.Index = 3;
	this.fileSeparator1.Text = "-";
	// 
	// FileSave
	// 
	this.FileSave.Index = 4;
	this.FileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
	this.FileSave.Text = "&Save";
	this.FileSave.Click += new System.EventHandler(this.FileSave_Click);
	// 
	// FileSaveAs
	// 
	this.FileSaveAs.Index = 5;
	this.FileSaveAs.Text = "Save As...";
	this.FileSaveAs.Click += new System.EventHandler(this.FileSaveAs_Click);
	// 
	// setDefaultMenuItem
	// 
	this.setDefaultMenuItem.Index = 6;
	this.setDefaultMenuItem.Text = "Save as default settings";
	this.setDefaultMenuItem.Click += new System.EventHandler(this.setDefaultMenuItem_Click);
	// 
	// fileSeparator2
	// 
	this.fileSeparator2.Index = 7;
	this.fileSeparator2.Text = "-";
	// 
	// FilePrint
	// 
	this.FilePrint.Index = 8;
	this.FilePrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
	this.FilePrint.Text = "&Print ...";
	this.FilePrint.Click += new System.EventHandler(this.FilePrint_Click);
	// 
	// PreviewMenu
	// 
	this.PreviewMenu.Index = 9;
	this.PreviewMenu.Text = "Print Preview";
	this.PreviewMenu.Click += new System.EventHandler(this.PreviewMenu_Click);
	// 
	// PrinterSettingsMenu
	// 
	this.PrinterSettingsMenu.Index = 10;
	this.PrinterSettingsMenu.Text = "Printer Settings";
	this.PrinterSettingsMenu.Click += new System.EventHandler(this.PrinterSettingsMenu_Click);
	// 
	// fileSeparator3
	// 
	this.fileSeparator3.Index = 11;
	this.fileSeparator3.Text = "-";
	// 
	// FileExit
	// 
	this.FileExit.Index = 12;
	this.FileExit.Text = "Exit";
	this.FileExit.Click += new System.EventHandler(this.FileExit_Click);
	// 
	// Edit
	// 
	this.Edit.Index = 1;
	this.Edit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										 this.undoMenuItem,
										 this.editSeparator1,
										 this.Cut,
										 this.Copy,
										 this.Paste,
										 this.SelectAll,
										 this.editSeparator2,
										 this.transposeMenuItem,
										 this.editSeparator3,
										 this.pasteCommandMenuItem,
										 this.pasteNextCommandMenuItem,
										 this.editSeparator4,
										 this.FindDefinitionMenuItem});
	this.Edit.Text = "&Edit";
	this.Edit.Popup += new System.EventHandler(this.EditMenu_Pop);
	// 
	// undoMenuItem
	// 
	this.undoMenuItem.Index = 0;
	this.undoMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
	this.undoMenuItem.Text = "Undo";
	this.undoMenuItem.Click += new System.EventHandler(this.Undo_Click);
	// 
	// editSeparator1
	// 
	this.editSeparator1.Index = 1;
	this.editSeparator1.Text = "-";
	// 
	// Cut
	// 
	this.Cut.Index = 2;
	this.Cut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
	this.Cut.Text = "Cut";
	this.Cut.Click += new System.EventHandler(this.Cut_Click);
	// 
	// Copy
	// 
	this.Copy.Index = 3;
	this.Copy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
	this.Copy.Text = "Copy";
	this.Copy.Click += new System.EventHandler(this.Copy_Click);
	// 
	// Paste
	// 
	this.Paste.Index = 4;
	this.Paste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
	this.Paste.Text = "Paste";
	this.Paste.Click += new System.EventHandler(this.Paste_Click);
	// 
	// SelectAll
	// 
	this.SelectAll.Index = 5;
	this.SelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
	this.SelectAll.Text = "Select &All";
	this.SelectAll.Click += new System.EventHandler(this.SelectAll_Click);
	// 
	// editSeparator2
	// 
	this.editSeparator2.Index = 6;
	this.editSeparator2.Text = "-";
	// 
	// transposeMenuItem
	// 
	this.transposeMenuItem.Index = 7;
	this.transposeMenuItem.Text = "Transpose expressions (Ctrl-Alt-T)";
	this.transposeMenuItem.Click += new System.EventHandler(this.Transpose_Click);
	// 
	// editSeparator3
	// 
	this.editSeparator3.Index = 8;
	this.editSeparator3.Text = "-";
	// 
	// pasteCommandMenuItem
	// 
	this.pasteCommandMenuItem.Index = 9;
	this.pasteCommandMenuItem.Text = "Paste &Previous command";
	this.pasteCommandMenuItem.Click += new System.EventHandler(this.pasteCommandMenuItem_Click);
	// 
	// pasteNextCommandMenuItem
	// 
	this.pasteNextCommandMenuItem.Index = 10;
	this.pasteNextCommandMenuItem.Text = "Paste &Next command";
	this.pasteNextCommandMenuItem.Click += new System.EventHandler(this.menuItem8_Click);
	// 
	// editSeparator4
	// 
	this.editSeparator4.Index = 11;
	this.editSeparator4.Text = "-";
	this.editSeparator4.Click += new System.EventHandler(this.Transpose_Click);
	// 
	// FindDefinitionMenuItem
	// 
	this.FindDefinitionMenuItem.Index = 12;
	this.FindDefinitionMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
	this.FindDefinitionMenuItem.Text = "Find &Definition";
	this.FindDefinitionMenuItem.Click += new System.EventHandler(this.FindDefinition_Click);
	// 
	// formatMenu
	// 
	this.formatMenu.Index = 2;
	this.formatMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										    this.fontMenuItem,
										    this.formatSeparator1,
										    this.formatBold,
										    this.formatItalic,
										    this.formatBullet,
										    this.formatSeparator2,
										    this.formatGrow,
										    this.formatShrink,
										    this.formatSeparator3,
										    this.formatSubscript,
										    this.formatSuperscript,
										    this.formatSeparator4,
										    this.backgroundColorMenuItem});
	this.formatMenu.Text = "F&ormat";
	this.formatMenu.Popup += new System.EventHandler(this.FormatMenuPop);
	// 
	// fontMenuItem
	// 
	this.fontMenuItem.Index = 0;
	this.fontMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftF;
	this.fontMenuItem.Text = "Font ...";
	this.fontMenuItem.Click += new System.EventHandler(this.Font_Click);
	// 
	// formatSeparator1
	// 
	this.formatSeparator1.Index = 1;
	this.formatSeparator1.Text = "-";
	// 
	// formatBold
	// 
	this.formatBold.Index = 2;
	this.formatBold.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
	this.formatBold.Text = "Bold";
	this.formatBold.Click += new System.EventHandler(this.FormatBoldClick);
	// 
	// formatItalic
	// 
	this.formatItalic.Index = 3;
	this.formatItalic.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
	this.formatItalic.Text = "Italic";
	this.formatItalic.Click += new System.EventHandler(this.FormatItalicClick);
	// 
	// formatBullet
	// 
	this.formatBullet.Index = 4;
	this.formatBullet.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftL;
	this.formatBullet.Text = "Bullet";
	this.formatBullet.Click += new System.EventHandler(this.FormatBulletClick);
	// 
	// formatSeparator2
	// 
	this.formatSeparator2.Index = 5;
	this.formatSeparator2.Text = "-";
	// 
	// formatGrow
	// 
	this.formatGrow.Index = 6;
	this.formatGrow.Text = "Grow font";
	this.formatGrow.Click += new System.EventHandler(this.FormatGrowClick);
	// 
	// formatShrink
	// 
	this.formatShrink.Index = 7;
	this.formatShrink.Text = "Shrink font";
	this.formatShrink.Click += new System.EventHandler(this.FormatShrinkClick);
	// 
	// formatSeparator3
	// 
	this.formatSeparator3.Index = 8;
	this.formatSeparator3.Text = "-";
	// 
	// formatSubscript
	// 
	this.formatSubscript.Index = 9;
	this.formatSubscript.Text = "Superscript";
	this.formatSubscript.Click += new System.EventHandler(this.FormatSuperscriptClick);
	// 
	// formatSuperscript
	// 
	this.formatSuperscript.Index = 10;
	this.formatSuperscript.Text = "Subscript";
	this.formatSuperscript.Click += new System.EventHandler(this.FormatSubscriptClick);
	// 
	// formatSeparator4
	// 
	this.formatSeparator4.Index = 11;
	this.formatSeparator4.Text = "-";
	// 
	// backgroundColorMenuItem
	// 
	this.backgroundColorMenuItem.Index = 12;
	this.backgroundColorMenuItem.Text = "Background &color ...";
	this.backgroundColorMenuItem.Click += new System.EventHandler(this.backgroundColorMenuItem_Click);
	// 
	// styleMenu
	// 
	this.styleMenu.Index = 3;
	this.styleMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										  this.editStylesMenuItem,
										  this.styleSeparator1,
										  this.NormalStyleMenuItem,
										  this.TitleStyleMenuItem,
										  this.CommentStyleMenuItem});
	this.styleMenu.Text = "&Style";
	// 
	// editStylesMenuItem
	// 
	this.editStylesMenuItem.Index = 0;
	this.editStylesMenuItem.Text = "Edit styles";
	this.editStylesMenuItem.Click += new System.EventHandler(this.EditStyles_Click);
	// 
	// styleSeparator1
	// 
	this.styleSeparator1.Index = 1;
	this.styleSeparator1.Text = "-";
	// 
	// NormalStyleMenuItem
	// 
	this.NormalStyleMenuItem.Index = 2;
	this.NormalStyleMenuItem.Text = "&Normal";
	this.NormalStyleMenuItem.Click += new System.EventHandler(this.ApplyStyle);
	// 
	// TitleStyleMenuItem
	// 
	this.TitleStyleMenuItem.Index = 3;
	this.TitleStyleMenuItem.Text = "&Title";
	this.TitleStyleMenuItem.Click += new System.EventHandler(this.ApplyStyle);
	// 
	// CommentStyleMenuItem
	// 
	this.CommentStyleMenuItem.Index = 4;
	this.CommentStyleMenuItem.Text = "&Comment";
	this.CommentStyleMenuItem.Click += new System.EventHandler(this.ApplyStyle);
	// 
	// Execute
	// 
	this.Execute.Index = 4;
	this.Execute.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										this.Evaluate,
										this.SingleStepMenuItem,
										this.inspectMenuItem,
										this.executeSelectionMenuItem,
										this.executeAllMenuItem,
										this.executeSeparator1,
										this.loadMenuItem,
										this.executeSeparator2,
										this.InterruptExecution,
										this.StopExec,
										this.breakpointMenuItem});
	this.Execute.Text = "E&xecute";
	this.Execute.Popup += new System.EventHandler(this.MenuPop_Execute);
	// 
	// Evaluate
	// 
	this.Evaluate.Index = 0;
	this.Evaluate.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
	this.Evaluate.Text = "&Execute";
	this.Evaluate.Click += new System.EventHandler(this.Evaluate_Click);
	// 
	// SingleStepMenuItem
	// 
	this.SingleStepMenuItem.Index = 1;
	this.SingleStepMenuItem.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
	this.SingleStepMenuItem.Text = "Execute &1 Step";
	this.SingleStepMenuItem.Click += new System.EventHandler(this.SingleStep_Click);
	// 
	// inspectMenuItem
	// 
	this.inspectMenuItem.Index = 2;
	this.inspectMenuItem.Text = "Execute and &Inspect result";
	this.inspectMenuItem.Click += new System.EventHandler(this.Inspect_Click);
	// 
	// executeSelectionMenuItem
	// 
	this.executeSelectionMenuItem.Index = 3;
	this.executeSelectionMenuItem.Text = "Execute &Selection";
	this.executeSelectionMenuItem.Click += new System.EventHandler(this.EvalRegion_Click);
	// 
	// executeAllMenuItem
	// 
	this.executeAllMenuItem.Index = 4;
	this.executeAllMenuItem.Text = "Execute &All";
	this.executeAllMenuItem.Click += new System.EventHandler(this.EvalFile_Click);
	// 
	// executeSeparator1
	// 
	this.executeSeparator1.Index = 5;
	this.executeSeparator1.Text = "-";
	// 
	// loadMenuItem
	// 
	this.loadMenuItem.Index = 6;
	this.loadMenuItem.Text = "Load file ...";
	this.loadMenuItem.Click += new System.EventHandler(this.loadMenuItem_Click);
	// 
	// executeSeparator2
	// 
	this.executeSeparator2.Index = 7;
	this.executeSeparator2.Text = "-";
	// 
	// InterruptExecution
	// 
	this.InterruptExecution.Index = 8;
	this.InterruptExecution.Text = "Interrupt execution";
	this.InterruptExecution.Click += new System.EventHandler(this.InterruptExecution_Click);
	// 
	// StopExec
	// 
	this.StopExec.Index = 9;
	this.StopExec.Shortcut = System.Windows.Forms.Shortcut.CtrlDel;
	this.StopExec.Text = "Abort execution";
	this.StopExec.Click += new System.EventHandler(this.StopExec_Click);
	// 
	// breakpointMenuItem
	// 
	this.breakpointMenuItem.Index = 10;
	this.breakpointMenuItem.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
	this.breakpointMenuItem.Text = "Breakpoint";
	this.breakpointMenuItem.Click += new System.EventHandler(this.Breakpoint_Click);
	// 
	// advancedMenu
	// 
	this.advancedMenu.Index = 5;
	this.advancedMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										      this.editorSubmenu,
										      this.debugSubmenu,
										      this.wizardSubmenu});
	this.advancedMenu.Text = "&Advanced";
	this.advancedMenu.Popup += new System.EventHandler(this.MenuPop_Advanced);
	// 
	// editorSubmenu
	// 
	this.editorSubmenu.Index = 0;
	this.editorSubmenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										       this.speedUpEditorMenuItem});
	this.editorSubmenu.Text = "&Editor";
	// 
	// speedUpEditorMenuItem
	// 
	this.speedUpEditorMenuItem.Index = 0;
	this.speedUpEditorMenuItem.Text = "&Speed up editor (turns off features)";
	this.speedUpEditorMenuItem.Click += new System.EventHandler(this.SpeedUpEditor_Click);
	// 
	// debugSubmenu
	// 
	this.debugSubmenu.Index = 1;
	this.debugSubmenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										      this.showDetailMenuItem});
	this.debugSubmenu.Text = "&Debug";
	// 
	// showDetailMenuItem
	// 
	this.showDetailMenuItem.Index = 0;
	this.showDetailMenuItem.Text = "Show &detail in inspector";
	this.showDetailMenuItem.Click += new System.EventHandler(this.ShowDetail_Click);
	// 
	// wizardSubmenu
	// 
	this.wizardSubmenu.Index = 2;
	this.wizardSubmenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										      this.lowLevelDebugMenuItem,
										      this.forceGCMenuItem});
	this.wizardSubmenu.Text = "&Wizard";
	// 
	// lowLevelDebugMenuItem
	// 
	this.lowLevelDebugMenuItem.Index = 0;
	this.lowLevelDebugMenuItem.Text = "&Low level debug";
	this.lowLevelDebugMenuItem.Click += new System.EventHandler(this.LowLevel_Click);
	// 
	// forceGCMenuItem
	// 
	this.forceGCMenuItem.Index = 1;
	this.forceGCMenuItem.Text = "Force &GC";
	this.forceGCMenuItem.Click += new System.EventHandler(this.forceGCMenuItem_Click);
	// 
	// HelpMenu
	// 
	this.HelpMenu.Index = 6;
	this.HelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
										 this.examplesMenuItem,
										 this.searchMenuItem,
										 this.helpSeparator1});
	this.HelpMenu.Text = "&Help";
	// 
	// examplesMenuItem
	// 
	this.examplesMenuItem.Index = 0;
	this.examplesMenuItem.Text = "Examples ...";
	this.examplesMenuItem.Click += new System.EventHandler(this.examplesMenuItem_Click);
	// 
	// searchMenuItem
	// 
	this.searchMenuItem.Index = 1;
	this.searchMenuItem.Text = "Search ...";
	this.searchMenuItem.Click += new System.EventHandler(this.AproposClick);
	// 
	// helpSeparator1
	// 
	this.helpSeparator1.Index = 2;
	this.helpSeparator1.Text = "-";
	// 
	// statusBar
	// 
	this.statusBar.Anchor = System.Windows.Forms.AnchorStyles.None;
	this.statusBar.Dock = System.Windows.Forms.DockStyle.None;
	this.statusBar.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.statusBar.Location = new System.Drawing.Point(0, 629);
	this.statusBar.Name = "statusBar";
	this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
											 this.valuePanel,
											 this.arglistPanel});
	this.statusBar.ShowPanels = true;
	this.statusBar.Size = new System.Drawing.Size(552, 20);
	this.statusBar.TabIndex = 0;
	this.statusBar.Text = "statusBar";
	// 
	// valuePanel
	// 
	this.valuePanel.MinWidth = 100;
	this.valuePanel.Width = 150;
	// 
	// arglistPanel
	// 
	this.arglistPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
	this.arglistPanel.MinWidth = 200;
	this.arglistPanel.Width = 386;
	// 
	// code
	// 
	this.code.AcceptsTab = true;
	this.code.BackColor = System.Drawing.Color.Olive;
	this.code.DetectUrls = false;
	this.code.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.code.Name = "code";
	this.code.Size = new System.Drawing.Size(552, 632);
	this.code.TabIndex = 1;
	this.code.Text = "";
	this.code.WordWrap = false;
	// 
	// contextMenu1
	// 
	this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
											 this.contextCut,
											 this.contextCopy,
											 this.contextPaste,
											 this.contextSeparator1,
											 this.contextExecute,
											 this.contextSingleStep,
											 this.contextInspect,
											 this.contextSeparator2,
											 this.contextBreakpoint,
											 this.contextSeparator3,
											 this.contextFindDefinition});
	this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
	// 
	// contextCut
	// 
	this.contextCut.Index = 0;
	this.contextCut.Text = "Cut";
	this.contextCut.Click += new System.EventHandler(this.Cut_Click);
	// 
	// contextCopy
	// 
	this.contextCopy.Index = 1;
	this.contextCopy.Text = "Copy";
	this.contextCopy.Click += new System.EventHandler(this.Copy_Click);
	// 
	// contextPaste
	// 
	this.contextPaste.Index = 2;
	this.contextPaste.Text = "Paste";
	this.contextPaste.Click += new System.EventHandler(this.Paste_Click);
	// 
	// contextSeparator1
	// 
	this.contextSeparator1.Index = 3;
	this.contextSeparator1.Text = "-";
	// 
	// contextExecute
	// 
	this.contextExecute.Index = 4;
	this.contextExecute.Text = "Execute";
	this.contextExecute.Click += new System.EventHandler(this.Evaluate_Click);
	// 
	// contextSingleStep
	// 
	this.contextSingleStep.Index = 5;
	this.contextSingleStep.Text = "Execute 1 step";
	this.contextSingleStep.Click += new System.EventHandler(this.SingleStep_Click);
	// 
	// contextInspect
	// 
	this.contextInspect.Index = 6;
	this.contextInspect.Text = "Execute and inspect";
	this.contextInspect.Click += new System.EventHandler(this.Inspect_Click);
	// 
	// contextSeparator2
	// 
	this.contextSeparator2.Index = 7;
	this.contextSeparator2.Text = "-";
	// 
	// contextFindDefinition
	// 
	this.contextFindDefinition.Index = 10;
	this.contextFindDefinition.Text = "Find definition";
	this.contextFindDefinition.Click += new System.EventHandler(this.FindDefinition_Click);
	// 
	// contextBreakpoint
	// 
	this.contextBreakpoint.Index = 8;
	this.contextBreakpoint.Text = "Breakpoint";
	this.contextBreakpoint.Click += new System.EventHandler(this.Breakpoint_Click);
	// 
	// contextSeparator3
	// 
	this.contextSeparator3.Index = 9;
	this.contextSeparator3.Text = "-";
	// 
	// Editor
	// 
	this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
	this.ClientSize = new System.Drawing.Size(552, 645);
	this.Controls.AddRange(new System.Windows.Forms.Control[] {
									  this.statusBar,
									  this.code});
	this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
	this.Menu = this.mainMenu;
	this.Name = "Editor";
	this.Text = "Untitled";
	((System.ComponentModel.ISupportInitialize)(this.valuePanel)).EndInit();
	((System.ComponentModel.ISupportInitialize)(this.arglistPanel)).EndInit();
	this.ResumeLayout(false);
    }
    #endregion




    /// <summary>
    /// Lays out the window without base.OnLayout; the designer sets the status bar's Dock and
    /// Anchor to None, so this is its only positioning. The code box fills the client area above
    /// the status bar. For example, a 552x645 client area and a 20-high bar give a 552x625 code box
    /// and a bar at y=625.
    /// </summary>
    protected override void OnLayout(System.Windows.Forms.LayoutEventArgs e) {
	code.Size =
	    new Size(ClientSize.Width,
		      ClientSize.Height - statusBar.Size.Height);
	statusBar.Bounds =
	    new Rectangle(0, ClientSize.Height - statusBar.Height,
			   ClientSize.Width, statusBar.Height);
    }

    /// <summary>
    /// Keeps the code box background the same as the form's whenever the form's BackColor changes.
    /// </summary>
    protected override void OnBackColorChanged(EventArgs e) {
        code.BackColor = BackColor;
	base.OnBackColorChanged(e);
    }

    // The  text in the lower left corner
    public void SetValueText(String text) {
            valuePanel.Text = text;
    }

    // The text in lower right corner
    public void SetArglistText(String text) {
      // Stopping the timer here cancels any pending documentation, so a new caret move or a shown
      // documentation string is never overwritten by an older tick.
      arglistTimer.Stop();
      arglistPanel.Text = (text == null) ? "" : text;
    }
    #region HANDLERS

    private void FileNew_Click(object sender, EventArgs e) {
       new Editor().Show();
    }

    private void FileSaveAs_Click(object sender, EventArgs e) {
	SaveAs();
    }

    // Open file menu item
    private void FileOpen_Click(object sender, EventArgs e) {
	System.IO.Stream myStream;
	System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
	openFileDialog1.Filter = "Source files (*.meta)|*.meta|All files (*.*)|*.*";
	openFileDialog1.FilterIndex = 1 ;
	openFileDialog1.RestoreDirectory = true ;

	if(openFileDialog1.ShowDialog() == DialogResult.OK )
        {
           if((myStream = openFileDialog1.OpenFile()) != null)
           {
		myStream.Close();
	       new Editor(openFileDialog1.FileName).Show();
           }
        }
    }

    /// <summary>
    /// Name holds the bare file name, so the title becomes, for example, "a.meta *" while there are
    /// unsaved changes.
    /// </summary>
    private void HandleModified(object sender, System.EventArgs e) {
	// don't do it for the listener
	if (!(this is Listener))
	    this.Text = Name + (code.Modified ? " *" : "");
    }

    /// <summary>
    /// HandleClose never reads its arguments, so nulls are passed.
    /// </summary>
    private void HandleQuit(object sender, EventArgs e) {
	HandleClose(null, null);
    }

    /// <summary>
    /// When the Listener closes, it closes every other editor, and each of those prompts for
    /// itself. Only Yes and No are offered; e.Cancel is never set, so the window closes either way.
    /// </summary>
    private void HandleClose(object sender, System.ComponentModel.CancelEventArgs e) {
      if (this is Listener)
	  CloseAllEditorWindows();
      else {
        if (code.Modified) 
        {
          if (MessageBox.Show(
			      "Save file " + Name + "?", Name, 
			      System.Windows.Forms.MessageBoxButtons.YesNo) 
	      == DialogResult.Yes)
	      Save();
        }
	RemoveFromEditorTable();
      }
    }

    /// <summary>
    /// FilterIndex is 1-based, so 2 preselects the .meta filter. After a successful save, the
    /// FileName setter re-keys editorTable, and HandleModified redraws the title without the star.
    /// On failure it warns and calls itself again, so the dialog reappears until a save succeeds or
    /// the user cancels.
    /// </summary>
    private void SaveAs() {
	SaveFileDialog saveFileDialog1 = new SaveFileDialog();
	saveFileDialog1.Filter = "All files (*.*)|*.*|Source files (*.meta)|*.meta";
	saveFileDialog1.FilterIndex = 2;
	saveFileDialog1.RestoreDirectory = true;

	if(saveFileDialog1.ShowDialog() == DialogResult.OK)
	{
            try
            {
              code.SaveFile(saveFileDialog1.FileName,RichTextBoxStreamType.RichText);
	      FileName = saveFileDialog1.FileName ;
	      Name = System.IO.Path.GetFileName(FileName);
	      code.Modified = false;
	      HandleModified(null, null);
	    }
	    catch(Exception ioex)
	    {
		    MessageBox.Show("Couldn't save file " + saveFileName,
    		      "Problem saving file",
		      MessageBoxButtons.OK,
		      MessageBoxIcon.Warning);
		    SaveAs();
            }
	}
	    
	saveFileDialog1.Dispose();

    }

    /// <summary>
    /// An untitled editor goes straight to SaveAs, and a failed save also falls back to SaveAs to
    /// pick another path.
    /// </summary>
    public void Save()
    {
	if (saveFileName == null) SaveAs();
	else {
            try
            {
                code.SaveFile(FileName, RichTextBoxStreamType.RichText);
		code.Modified = false;
		HandleModified(null, null);
            }
            catch(Exception ioex)
            {
		    MessageBox.Show("Couldn't save file " + saveFileName,
    		      "Problem saving file",
		      MessageBoxButtons.OK,
		      MessageBoxIcon.Warning);
		    SaveAs();
            }
	}
    }

    private void FileSave_Click(object sender, EventArgs e) {
	Save();
    }

    private void FileClose_Click(object sender, System.EventArgs e) {
	Close();
    }

    // Options in the Edit menu; used by the menu, keyboard shortcuts, and
    // right-click popup menu.

    private void MenuPop_Execute(object sender, EventArgs e) {
	code.NoteUserSelection();
        string varName = code.CurrentDefinitionVariable;
	Procedure proc = Parser.CheckFbinding(varName);
	breakpointMenuItem.Enabled = (proc != null);
	breakpointMenuItem.Checked = (proc != null) && proc.breakpoint;
	executeAllMenuItem.Enabled = !(this is Listener);
	InterruptExecution.Enabled = 
	  StopExec.Enabled =
	       (Listener.mainListener.evalThread != null) &&
	       Listener.mainListener.evalThread.IsAlive;
	code.RestoreUserSelection();
    }

    /// <summary>
    /// The flags are static and can be toggled from any editor, so the check marks are refreshed
    /// each time the menu opens.
    /// </summary>
    private void MenuPop_Advanced(object sender, EventArgs e) {
	code.NoteUserSelection();
	lowLevelDebugMenuItem.Checked = Meta.TopLevel.debugging;
	showDetailMenuItem.Checked = Inspector.showDetail;
	code.RestoreUserSelection();
    }

    /// <summary>
    /// Handles three refusals in turn: no definition at the caret, an unbound name, or a value that
    /// is not a procedure. Otherwise it toggles the procedure's breakpoint and refreshes the value
    /// panel.
    /// </summary>
    private void Breakpoint_Click(object sender, EventArgs e) {
	code.NoteUserSelection();
        string varName = code.CurrentDefinitionVariable;
	object v = Parser.CheckBinding(varName);
	if (varName == null || varName == "") {
	    MessageBox.Show("The cursor isn't in a definition.",
			    "Sorry, can't set breakpoint",
			    MessageBoxButtons.OK);
	} else if (v == null) {
	    MessageBox.Show(varName + " isn't defined yet.",
			    "Sorry, can't set breakpoint",
			    MessageBoxButtons.OK);
	} else if (v is Procedure) {
	    Procedure proc = (Procedure)v;
	    proc.breakpoint = !proc.breakpoint;
	    UpdateVariableValue();
	} else {
	    MessageBox.Show(varName + " isn't a function.",
			    "Sorry, can't set breakpoint",
			    MessageBoxButtons.OK);
	}
	code.RestoreUserSelection();
    }

    /// <summary>
    /// This flag and the next two are static, so toggling them affects all editors, not only this
    /// one.
    /// </summary>
    private void LowLevel_Click(object sender, EventArgs e) {
	Meta.TopLevel.debugging = !Meta.TopLevel.debugging;
	lowLevelDebugMenuItem.Checked = Meta.TopLevel.debugging;
    }

    private void SpeedUpEditor_Click(object sender, EventArgs e) {
	Editor.fastMode = !Editor.fastMode;
	speedUpEditorMenuItem.Checked = Editor.fastMode;
    }

    private void ShowDetail_Click(object sender, EventArgs e) {
	Inspector.showDetail = !Inspector.showDetail;
	showDetailMenuItem.Checked = Inspector.showDetail;
    }

    /// <summary>
    /// These handlers forward directly to the code box; the main menu and the context menu share
    /// them.
    /// </summary>
    private void StopExec_Click(object sender, System.EventArgs e) {
	code.HandleStop(sender, e);
    }

    private void SelectAll_Click(object sender, EventArgs e) {
	code.HandleSelectAll(sender, e);
    }

    private void Cut_Click(object sender, System.EventArgs e) {
	code.HandleCut(sender, e);
    }

    private void Copy_Click(object sender, System.EventArgs e) {
	code.HandleCopy(sender, e);
    }

    private void Paste_Click(object sender, System.EventArgs e) {
	code.HandlePaste(sender, e);
    }

    private void Transpose_Click(object sender, EventArgs ea) {
	code.HandleTranspose(sender, ea);
    }

    private void Font_Click(object sender, EventArgs ea) {
	code.HandleFont(sender, ea);
    }

    /// <summary>
    /// Expression.currentSourceFile is static and shared by all editors, so each evaluation handler
    /// sets it to this editor's path, or null when untitled, immediately before evaluating.
    /// </summary>
    private void Evaluate_Click(object sender, System.EventArgs e) {
	Expression.currentSourceFile = saveFileName;
	code.HandleEval(sender, e);
    }

    private void SingleStep_Click(object sender, EventArgs e) {
	Expression.currentSourceFile = saveFileName;
	code.HandleStep(sender, e);
    }

    private void Inspect_Click(object sender, EventArgs ea) {
	Expression.currentSourceFile = saveFileName;
	code.HandleInspect(sender, ea);
    }

    /// <summary>
    /// Undo follows code.undoEnabled, which is false for files loaded over 50000 bytes. The Find
    /// Definition label names the definition the expression came from.
    /// </summary>
    private void EditMenu_Pop(Object sender, EventArgs ea) {
	code.NoteUserSelection();
	Expression expr = Expression.FindableExpression(code.CurrentVariableExpression);
	undoMenuItem.Enabled = code.undoEnabled;
	FindDefinitionMenuItem.Enabled = (expr != null);
	FindDefinitionMenuItem.Text = (expr == null) ?
					"Find &Definition" :
					"Find &Definition of " + expr.definedIn;
    }


    private void FindDefinition_Click(object sender, EventArgs ea) {
	EditSource(code.CurrentVariableExpression);
    }

    /// <summary>
    /// Opens the file an expression was read from and selects the definition it belongs to.
    /// </summary>
    public static void EditSource(Expression e) {
	// Without a findable expression it does nothing. Otherwise it reuses or opens the editor for
	// the full source path. The pattern needs "[define", whitespace, the escaped name, then
	// whitespace or "]", so "foo" matches "[define foo x" and "[define foo]" but not "[define
	// foobar". If nothing matches, the window is still brought forward with its selection
	// unchanged.
	e = Expression.FindableExpression(e);
	if (e == null) return;
	Editor editor = FindEditor(System.IO.Path.GetFullPath(e.sourceFile));
	System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(editor.code.Text,
	    @"\[define\s+" + System.Text.RegularExpressions.Regex.Escape(e.definedIn) + @"[\s\]]");
	if (m.Success) {
	    // m.Index points at the "[", so m.Index + 1 falls inside the define form, and the
	    // selection expands to the top-level expression around it.
	    editor.code.userSelection = editor.code.TopLevelExpressionRegion(m.Index + 1);
	    editor.code.RestoreUserSelection();
	    editor.code.ScrollToCaret();
	}
	editor.Activate();
    }

    // Help menu item
    private void LangSpec_Click(object sender, System.EventArgs e) {
	new HelpBrowser("Manual.htm").Show();
    }

    // Exit options in File menu.
    private void FileExit_Click(object sender, System.EventArgs e) {
	Close();
    }

    private void About_Click(object sender, System.EventArgs e) {
	AboutDialog theAboutDialog = new AboutDialog();
	theAboutDialog.ShowDialog();
    }

    // Printing operation.
    private void PrinterSettingsMenu_Click(object sender, System.EventArgs e)
    {
	printDialog1.Document = ThePrintDocument;
	printDialog1.ShowDialog();
    }

    /// <summary>
    /// The reader is rebuilt from the current text before every preview, because page rendering
    /// reads it to the end.
    /// </summary>
    private void PreviewMenu_Click(object sender, System.EventArgs e)
    {
	try {
	  string toPrint = code.Text;
	  myReader = new System.IO.StringReader (toPrint);

	  PrintPreviewDialog previewer = new PrintPreviewDialog();

	  previewer.Document = ThePrintDocument;

	  previewer.ShowDialog();
	}
	catch(Exception epreview)
	{
	  MessageBox.Show("Printing Error: "+epreview.Message + "\n" + 
	    epreview.Source + "\n" + epreview.TargetSite);
	}
    }

    /// <summary>
    /// The reader is reset before the dialog, so the print starts from the first line even after a
    /// preview.
    /// </summary>
    private void FilePrint_Click(object sender, System.EventArgs e)
    {
	printDialog1.Document = ThePrintDocument;
	string toPrint = code.Text;
	myReader = new System.IO.StringReader (toPrint);
	if(printDialog1.ShowDialog() == DialogResult.OK)
	{
           try
           {
	       ThePrintDocument.Print();
	    }
	    catch (Exception ep)
	    {
	      MessageBox.Show("Error: " + ep.Message);
	    }
	}
    }

    /// <summary>
    /// Prints plain text in the code box font, without per-character formatting. linesPerPage is
    /// the margin height divided by the line height; the loop runs while count &lt; linesPerPage,
    /// so a fractional result such as 50.6 gives 51 lines. A non-null streamLine means the page
    /// filled before the text ran out, so another page is requested.
    /// </summary>
    protected void ThePrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
    {
        float linesPerPage = 0;
	float yPos = 0;
	int count = 0;
	float leftMargin = ev.MarginBounds.Left;
	float topMargin = ev.MarginBounds.Top;
	String streamLine = null;
	System.Drawing.Font TheFont = code.Font;
	SolidBrush TheBrush  = new SolidBrush(Color.Black);


	 linesPerPage = ev.MarginBounds.Height / TheFont.GetHeight(ev.Graphics);
		
          while(count < linesPerPage && ((streamLine=myReader.ReadLine())!= null))
          {
	    yPos = topMargin + (count * TheFont.GetHeight(ev.Graphics));
	    ev.Graphics.DrawString(streamLine,TheFont, TheBrush, leftMargin, yPos, new StringFormat());
	    count++;
         }

	if (streamLine != null)
		ev.HasMorePages = true;
	else
		ev.HasMorePages = false;
	TheBrush.Dispose();
    }

    private void EvalFile_Click(object sender, System.EventArgs e) {
	Expression.currentSourceFile = saveFileName;
	code.HandleEvalFile(sender, e);
    }
    
    private void EvalRegion_Click(object sender, System.EventArgs e) {
	Expression.currentSourceFile = saveFileName;
	code.HandleEvalRegion(sender, e);
    }

    private void CntxtSelAll_Click(object sender, System.EventArgs e) {
	code.HandleSelectAll(sender, e);
    }

    private void CntxtCut_Click(object sender, System.EventArgs e) {
	code.HandleCut(sender, e);
    }

    private void CntxtCopy_Click(object sender, System.EventArgs e) {
	code.HandleCopy(sender, e);
    }

    private void CntxtPste_Click(object sender, System.EventArgs e) {
	code.HandlePaste(sender, e);
    }

    /// <summary>
    /// When undoEnabled is false, EditMenu_Pop greys out the menu item; the Ctrl+Z shortcut belongs
    /// to that menu item.
    /// </summary>
    private void Undo_Click(object sender, System.EventArgs e) {
	code.HandleUndo(sender, e);
    }

    /// <summary>
    /// The code box sets the check state of the bold, italic and bullet items from the current
    /// selection.
    /// </summary>
    private void FormatMenuPop(object sender, System.EventArgs e) {
	code.FormatMenuPop(formatBold, formatItalic, formatBullet);
    }

    private void FormatBoldClick(object sender, System.EventArgs e) {
	code.FormatBoldClick(sender, e);
    }

    private void FormatItalicClick(object sender, System.EventArgs e) {
	code.FormatItalicClick(sender, e);
    }

    private void FormatGrowClick(object sender, System.EventArgs e) {
	code.FormatGrowClick(sender, e);
    }

    private void FormatShrinkClick(object sender, System.EventArgs e) {
	code.FormatShrinkClick(sender, e);
    }

    private void FormatSuperscriptClick(object sender, System.EventArgs e) {
	code.FormatSuperscriptClick(sender, e);
    }

    private void FormatSubscriptClick(object sender, System.EventArgs e) {
	code.FormatSubscriptClick(sender, e);
    }

    private void FormatBulletClick(object sender, System.EventArgs e) {
	code.FormatBulletClick(sender, e);
    }

    /// <summary>
    /// The event handler does nothing in fast mode; the overload below does the work.
    /// </summary>
    private void MaybeShowArglist(object sender, System.EventArgs e) {
	if (!Editor.fastMode)
	    MaybeShowArglist();
    }
    /// <summary>
    /// The timer is started after SetArglistText, because that method stops it; the documentation
    /// therefore follows arglistPeriod milliseconds after the last caret move.
    /// </summary>
    private void MaybeShowArglist() {
	arglistOperator = code.CurrentExpressionOperator;
	SetArglistText(GetArglist(arglistOperator));
	arglistTimer.Start();
    }

    /// <summary>
    /// The timer is stopped at its first tick, so documentation is shown at most once per caret
    /// move.
    /// </summary>
    private void ShowDocumentation(object sender, EventArgs e) {
        // If the operator is not bound to a procedure, the argument list stays as it was.
        arglistTimer.Stop();
        if (arglistOperator != null) {
	    Procedure proc = Parser.CheckFbinding(arglistOperator);
	    if (proc != null) {
		string doc = proc.Documentation;
		SetArglistText(doc);
	    }
	}
    }
    // Format the argument list of the named function for the status bar.
    // Calls ResolveCSName for dotted names.
    private string GetArglist(string variableName) {
	// A name with a dot after its first character is resolved through reflection, where several
	// members give "Arguments vary" and a single method lists its parameter names. Other names use
	// the arglist of a bound Procedure or Parser. For "add" with arglist x y, strs has 2*2+3 = 7
	// slots, and the last trailing space becomes "]", giving "[add x y]"; an empty arglist gives
	// "[add]".
	if (variableName == null)
	    return null;
	
	int lastDot = variableName.LastIndexOf('.');
	if (lastDot > 0) {
	    System.Reflection.MemberInfo[] mi = ResolveCSName(variableName)
		    as System.Reflection.MemberInfo[];
	    if (mi == null || mi.Length == 0)
		return null;
	    else if (mi.Length > 1)
		return "Arguments vary";
	    // otherwise there is exactly 1
	    else if (!(mi[0] is System.Reflection.MethodInfo))
		return null;
	    return FormatMethodArgInfo(
			variableName,
			(System.Reflection.MethodInfo)mi[0]);
	} else {
	    object mvalue = Parser.CheckBinding(variableName);
	    Procedure mproc = mvalue as Procedure;
	    Parser mparser = mvalue as Parser;
	    object[] margList = null;
	    if (mproc != null) margList = mproc.Arglist;
	    else if (mparser != null) margList = mparser.Arglist;
	    if (margList != null) {
		string[] strs = new string[2 * margList.Length + 3];
		strs[0] = "[";
		strs[1] = variableName;
		strs[2] = " ";
		for (int i = 0; i < margList.Length; i = i+1) {
		    // Arglist elements are either plain strings or Symbols; any other type fails the cast.
		    strs[2 * i + 3] = (margList[i] is string) ? (string)margList[i] : ((Symbol)margList[i]).name;
		    strs[2 * i + 4] = " ";
		}
		strs[strs.Length - 1] = "]";
		return String.Concat(strs);
	    } else
		return null;
	}
    }

    // Find the value associated with a compound CS name---not compiled
    private object ResolveCSName(string csName) {
	int lastDot = csName.LastIndexOf('.');
	if (lastDot < 0)
	    return Parser.CheckBinding(csName);
	else if (lastDot == 0 || lastDot == csName.Length-1)
	    return null;
	else {
	    string left = csName.Substring(0, lastDot);
	    string right = csName.Substring(lastDot+1, csName.Length-(lastDot+1));
	    object rootval = ResolveCSName(left);
	    Type rootClass = rootval as System.Type;
	    if (rootval == null)
		return null;
	    else if (rootClass == null)
		return rootval.GetType().GetMember(right);
	    else
		return rootClass.GetMember(
	    	    right,
		    System.Reflection.BindingFlags.Instance
		    | System.Reflection.BindingFlags.Static 
		    | System.Reflection.BindingFlags.Public);
	}
    }
    /// <summary>
    /// Uses the same layout as GetArglist, with reflected parameter names; a method without
    /// parameters gives "[expr]".
    /// </summary>
    private string FormatMethodArgInfo(
		string expr,
		System.Reflection.MethodInfo m)
    {
	System.Reflection.ParameterInfo[]
		mparams = m.GetParameters();
	string[] strs =
	    new string[2 * mparams.Length + 3];
	strs[0] = "[";
	strs[1] = expr;
	strs[2] = " ";
	for (int i = 0; i < mparams.Length; i = i+ 1) {
		strs[2 * i + 3] = mparams[i].Name;
		strs[2 * i + 4] = " ";
	}
	strs[strs.Length - 1] = "]";
	return String.Concat(strs);
    }

    // Dynamically update the name/value box.  Edit in place.
    private void UpdateVariableValue() {
	// Runs on vertical scrolling and after a breakpoint toggle. A name that is not interned, or a
	// global that is not defined, shows "name undefined". A defined value is written through
	// SafeWriteToString, and the panel is cleared when the caret is outside any definition.
	string name = code.CurrentDefinitionVariable;
	if (name != null) {
	    Symbol s = Symbol.MaybeIntern(name);
	    if (s != null) {
		GlobalVariable lookup = Parser.defaultParser.Parse(s, Parser.defaultParser) as GlobalVariable;
		if (lookup != null && lookup.definedP) 
		    valuePanel.Text = TupleWriter.SafeWriteToString(lookup.value, 20);
		else valuePanel.Text = name + " undefined";
	    }
	    else valuePanel.Text = name + " undefined";
	} else
	  valuePanel.Text = "";
    }

    /// <summary>
    /// The search form is a single shared instance shown modally; the search runs only when the
    /// dialog closes with OK.
    /// </summary>
    private void AproposClick(object sender, EventArgs ea) {
	AproposForm form = AproposForm.theAproposForm;
	code.UnlockWindow();
	form.ShowDialog();
	if (form.DialogResult == DialogResult.OK) 
		Apropos.ShowApropos(form.keyword.Text);
    }


    /// <summary>
    /// Only sets the static single-step flag; it does not touch the evaluation thread itself.
    /// </summary>
    private void InterruptExecution_Click(object sender, EventArgs e) {
	Expression.singleStepMode = true;
    }

    /// <summary>
    /// The dialog is shared, so its filter and starting folder, the Examples folder under the
    /// install directory, are set again before each use.
    /// </summary>
    private void examplesMenuItem_Click(object sender, EventArgs e) {
	examplesDialog.Filter = "Meta source code (*.meta)|*.meta";
	examplesDialog.InitialDirectory = Installation.installDirectory +
		    System.IO.Path.DirectorySeparatorChar + "Examples";
	if (examplesDialog.ShowDialog() == DialogResult.OK)
	    new Editor(examplesDialog.FileName).Show();
    }

    /// <summary>
    /// Starts from this code box's current color and changes only this editor, not
    /// defaultBackgroundColor.
    /// </summary>
    private void backgroundColorMenuItem_Click(object sender, EventArgs e) {
	colorDialog.AnyColor = true;
	colorDialog.Color = code.BackColor;
	if (colorDialog.ShowDialog() == DialogResult.OK)
	    code.BackColor = colorDialog.Color;
    }

    /// <summary>
    /// The evaluation stack is cleared only while the Listener is not running. Collection and
    /// finalizers are then awaited on the UI thread.
    /// </summary>
    private void forceGCMenuItem_Click(object sender, EventArgs e) {
	if (!Listener.IsRunning)
	   EvalStack.ClearForGC();
	System.GC.Collect();
	System.GC.WaitForPendingFinalizers();
    }

    private void loadMenuItem_Click(object sender, EventArgs e) {
	code.HandleLoadFile(sender, e);
    }

    private void pasteCommandMenuItem_Click(object sender, EventArgs e) {
	code.PastePreviousCommand();
    }

    private void menuItem8_Click(object sender, System.EventArgs e) {
	code.PasteNextCommand();
    }

    /// <summary>
    /// Shared by the Normal, Title and Comment items; the clicked item is passed on as sender so
    /// the code box can tell which style was chosen.
    /// </summary>
    private void ApplyStyle(object sender, System.EventArgs e) {
	code.HandleStyle(sender, e);
    }

    private void EditStyles_Click(object sender, EventArgs ea) {
	new StyleEditor(code).ShowDialog();
    }

    private void setDefaultMenuItem_Click(object sender, System.EventArgs e)
    {
	// Record default styles
	code.RecordDefaults();
    }

    /// <summary>
    /// Mirrors the Breakpoint logic of the Execute menu and the Find Definition logic of the Edit
    /// menu for the right-click menu.
    /// </summary>
    private void contextMenu1_Popup(object sender, EventArgs ea) {
	code.NoteUserSelection();
        string varName = code.CurrentDefinitionVariable;
	Procedure proc = Parser.CheckFbinding(varName);
	contextBreakpoint.Enabled = (proc != null);
	contextBreakpoint.Checked = (proc != null) && proc.breakpoint;
	Expression expr = Expression.FindableExpression(code.CurrentVariableExpression);
	contextFindDefinition.Enabled = (expr != null);
	contextFindDefinition.Text = (expr == null) ?
					"Find &Definition" :
					"Find &Definition of " + expr.definedIn;
	code.RestoreUserSelection();
    }
}
}
#endregion
