/*
 * Provides a window around an InspectorBox for browsing objects, which also serves as the debugger
 * view when it is opened on the evaluation stack. Inspect and Debug both go through
 * TopLevel.LaunchForm, passing the object and a debugging flag that the constructor receives in
 * that order. A debugging window registers itself as TopLevel.debugger, and ShowBreakpoint moves
 * each breakpoint stop onto the window's own thread to reload the stack. Menu items are enabled on
 * each popup from the current object and whether the debug thread is alive, and disposing a
 * debugging window kills that thread if it still runs.
 */
namespace Meta {
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;

    public class Inspector : Form
    {
	public static void Inspect ( object obj ) {
	    // The array must match the constructor's (object, bool) parameters; false opens a plain
	    // browser with no debugger role.
	    Meta.TopLevel.LaunchForm(typeof(Inspector), new object[] { obj, false });
	}

	InspectorBox realInspector;

	/// <summary>
	/// Shared by every Inspector: OnResize stores the last visible size here, so each new window
	/// opens at the size the user last chose.
	/// </summary>
	public static Size defaultSize = new Size(420, 400);

	MainMenu mainMenu;
	MenuItem inspectMenu, backMenuItem;
	MenuItem debugMenu, stepMenuItem, continueMenuItem, breakpointMenuItem;
	MenuItem findDefinitionMenuItem;

	bool debugging = false;
	
	/// <summary>
	/// Clears EvalStack's render cache before opening a debugging window on TopLevel.evalStack, so
	/// the window does not draw from it.
	/// </summary>
	public static void Debug () {
	    EvalStack.InvalidateRenderCache();
	    Meta.TopLevel.LaunchForm(typeof(Inspector), new object[] { Meta.TopLevel.evalStack, true });
	}
	
	static public bool showDetail = false;
	
	/// <summary>
	/// Nothing in this class assigns it, so Dispose skips it while it stays null.
	/// </summary>
	Container components = null;

	public Inspector (object newObj, bool debugging) {
	    InitializeComponent();
	    // Scaling to the font would grow the remembered size again with each new window.
	    AutoScale = false;
	    Size = defaultSize;
	    // Set before the first Push, whose CurrentObjectChanged shows the Debug menu when it can debug.
	    this.debugging = debugging;
	    realInspector.Push(newObj);
	    if (debugging)
		Meta.TopLevel.debugger = this;
	}

	/// <summary>
	/// When this window was the debugger and the debug thread is still alive, closing it ends that
	/// thread through TopLevel.Kill.
	/// </summary>
	protected override void Dispose( bool disposing ) {
	    if( disposing ) {
		if (components != null) 
		    components.Dispose();
		
		if (debugging && Meta.TopLevel.debugThread != null
		    && Meta.TopLevel.debugThread.IsAlive)
		    Meta.TopLevel.Kill();
	    }
	    base.Dispose( disposing );
	}
	
	/// <summary>
	/// The constructor calls this before Push, so the CurrentObjectChanged handler wired here is
	/// already in place when the first object arrives.
	/// </summary>
	void InitializeComponent () {
	    System.Resources.ResourceManager resources
		= new System.Resources.ResourceManager(typeof(Inspector));
	    this.realInspector = new Meta.InspectorBox();
	    this.mainMenu = new System.Windows.Forms.MainMenu();
	    this.inspectMenu = new System.Windows.Forms.MenuItem();
	    this.backMenuItem = new System.Windows.Forms.MenuItem();
	    this.findDefinitionMenuItem = new System.Windows.Forms.MenuItem();
	    this.debugMenu = new System.Windows.Forms.MenuItem();
	    this.continueMenuItem = new System.Windows.Forms.MenuItem();
	    this.stepMenuItem = new System.Windows.Forms.MenuItem();
	    this.breakpointMenuItem = new System.Windows.Forms.MenuItem();
	    this.SuspendLayout();
	    // 
	    // realInspector
	    // 
	    this.realInspector.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right);
	    this.realInspector.BackColor = System.Drawing.SystemColors.Control;
	    this.realInspector.DisplayMember = "DisplayString";
	    this.realInspector.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
	    this.realInspector.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	    this.realInspector.IntegralHeight = false;
	    this.realInspector.ItemHeight = 16;
	    this.realInspector.Name = "realInspector";
	    this.realInspector.Size = new System.Drawing.Size(414, 348);
	    this.realInspector.TabIndex = 0;
	    // This handler keeps the Debug menu's visibility in step with each object the box shows,
	    // including the first one pushed by the constructor.
	    this.realInspector.CurrentObjectChanged += new InspectorBox.CurrentObjectChangedHandler(this.HandleCurrentObjectChanged);
	    // 
	    // mainMenu
	    // 
	    this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
							 this.inspectMenu, this.debugMenu});
	    // 
	    // inspectMenu
	    // 
	    this.inspectMenu.Index = 0;
	    this.inspectMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
							this.backMenuItem,
							this.findDefinitionMenuItem});
	    this.inspectMenu.Text = "Inspect";
	    this.inspectMenu.Popup += new System.EventHandler(this.MenuPop_Inspect);
	    // 
	    // backMenuItem
	    // 
	    this.backMenuItem.Index = 0;
	    // Alt+Backspace pops the inspector's history, the same as choosing Back.
	    this.backMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltBksp;
	    this.backMenuItem.Text = "Back";
	    this.backMenuItem.Click += new System.EventHandler(this.MenuClick_Back);
	    // 
	    // findDefinitionMenuItem
	    // 
	    this.findDefinitionMenuItem.Index = 1;
	    this.findDefinitionMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
	    this.findDefinitionMenuItem.Text = "Find &Definition";
	    this.findDefinitionMenuItem.Click += new System.EventHandler(this.FindDefinition_Click);
	    // 
	    // debugMenu
	    // 
	    this.debugMenu.Index = 1;
	    this.debugMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						  this.continueMenuItem,
						  this.stepMenuItem,
						  this.breakpointMenuItem});
	    this.debugMenu.Text = "Debug";
	    this.debugMenu.Popup += new System.EventHandler(this.MenuPop_Debug);
	    // 
	    // continueMenuItem
	    // 
	    this.continueMenuItem.Index = 0;
	    this.continueMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
	    this.continueMenuItem.Text = "Continue &Execution to completion";
	    this.continueMenuItem.Click += new System.EventHandler(this.MenuClick_Continue);
	    // 
	    // stepMenuItem
	    // 
	    this.stepMenuItem.Index = 1;
	    this.stepMenuItem.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
	    this.stepMenuItem.Text = "Continue &1 Step";
	    this.stepMenuItem.Click += new System.EventHandler(this.MenuClick_Step);
	    // 
	    // breakpointMenuItem
	    // 
	    this.breakpointMenuItem.Index = 2;
	    this.breakpointMenuItem.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
	    this.breakpointMenuItem.Text = "Breakpoint";
	    this.breakpointMenuItem.Click += new System.EventHandler(this.MenuClick_Breakpoint);
	    // 
	    // Inspector
	    // 
	    this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
	    this.ClientSize = new System.Drawing.Size(408, 337);
	    this.Controls.AddRange(new System.Windows.Forms.Control[] {
					   this.realInspector});
	    this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
	    this.Menu = this.mainMenu;
	    this.Name = "Inspector";
	    this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
	    this.Text = "Inspector";
	    this.ResumeLayout(false);

	}

	/// <summary>
	/// Parameterless delegate that lets Invoke run ShowBreakpointInternal on the form's thread.
	/// </summary>
	delegate void Thunk();

	/// <summary>
	/// Can be called from a thread other than the one that owns the form; Invoke runs the update on
	/// the form's thread and waits until it has finished.
	/// </summary>
	public void ShowBreakpoint () {
	    this.Invoke(new Thunk(ShowBreakpointInternal));
	}

	void ShowBreakpointInternal () {
	    // Undoes the wait cursor set by Step or Continue, since reaching a breakpoint ends the
	    // wait.
	    Cursor = System.Windows.Forms.Cursors.Arrow;
	    EvalStack.InvalidateRenderCache();
	    // Restarts the box on the current evaluation stack, replacing what it showed at the
	    // previous stop.
	    realInspector.Restart(Meta.TopLevel.evalStack);
	    Refresh();
	}

	/// <summary>
	/// True only for a window opened by Debug while the debug thread still exists and is running;
	/// Step and Continue depend on it.
	/// </summary>
	bool CanDebug {
	    get {
		return debugging && Meta.TopLevel.debugThread != null && Meta.TopLevel.debugThread.IsAlive;
	    }
	}

	protected override void OnLayout ( LayoutEventArgs e ) {
	    // Keeps the box filling the whole client area whenever the form is laid out.
	    realInspector.Size = ClientSize;
	}

	protected override void OnResize ( System.EventArgs e ) {
	    // Size is first set in the constructor before the form is visible, so only the user's own
	    // resizes are stored in defaultSize.
	    if (Visible)
		defaultSize = Size;
	    base.OnResize(e);
	}
	
	/// <summary>
	/// Maps a call frame to its procedure and a pseudo-continuation to its expression, passes
	/// anything else through unchanged, then asks Expression.FindableExpression for a locatable
	/// expression; null means there is nothing to find.
	/// </summary>
	Expression FindableExpression ( object o ) {
	    EvalStack.CallFrame f = o as EvalStack.CallFrame;
	    EvalStack.PseudoContinuation p = o as EvalStack.PseudoContinuation;
	    if (f == null)
		if (p == null)
		    return Expression.FindableExpression(o);
		else
		    return Expression.FindableExpression(p.expression);
	    else
		return Expression.FindableExpression(f.procedure);
	}

	/// <summary>
	/// Runs each time the Inspect menu opens, so the items always reflect the object shown at that
	/// moment.
	/// </summary>
	void MenuPop_Inspect ( object sender, System.EventArgs ea ) {
	    object o = realInspector.CurrentObject;
	    Expression expr = FindableExpression(o);
	    findDefinitionMenuItem.Enabled = expr != null;
	    // With a target, the label names where it is defined, as in "Find Definition of " followed
	    // by expr.definedIn.
	    findDefinitionMenuItem.Text = (expr == null)
		? "Find &Definition"
		: "Find &Definition of " + expr.definedIn;
	    // Back is enabled only when the box has a previous object to return to.
	    backMenuItem.Enabled = realInspector.CanPop;
	}

	void FindDefinition_Click ( object sender, System.EventArgs ea ) {
	    // Sends the same expression the menu label was built from to the editor.
	    Meta.TopLevel.gui.EditSource(FindableExpression(realInspector.CurrentObject));
	}

	void MenuClick_Close ( object sender, System.EventArgs e ) {
	    Close();
	}

	void MenuClick_Back ( object sender, System.EventArgs e ) {
	    realInspector.Pop();
	}

	/// <summary>
	/// Step and Continue need a live debug thread, while the breakpoint toggle needs an Expression
	/// or a Procedure, independent of any thread.
	/// </summary>
	void MenuPop_Debug ( object sender, System.EventArgs e ) {
	    bool thread = CanDebug;
	    object o = realInspector.CurrentObject;
	    bool bp = o is Expression || o is Procedure;
	    stepMenuItem.Enabled = thread;
	    continueMenuItem.Enabled = thread;
	    breakpointMenuItem.Enabled = bp;
	    // The check mark shows the object's current breakpoint flag.
	    if (bp)
		breakpointMenuItem.Checked = (o is Expression)
		    ? ((Expression)o).breakpoint
		    : ((Procedure)o).breakpoint;
	}

	void HandleCurrentObjectChanged (object sender, object newObject ) {
	    // The Debug menu shows whenever stepping is possible or the new object can carry a
	    // breakpoint, and is hidden otherwise.
	    debugMenu.Visible = CanDebug || newObject is Expression
		|| newObject is Procedure;
	    Refresh();
	}

	/// <summary>
	/// The item is enabled only for an Expression or a Procedure, the two cases handled here;
	/// Rerender then redraws the items so the changed flag is visible.
	/// </summary>
	void MenuClick_Breakpoint ( object sender, System.EventArgs e ) {
	    object o = realInspector.CurrentObject;
	    if (o is Expression) {
		Expression expr = (Expression) o;
		expr.breakpoint = !expr.breakpoint;
	    } else {
		Procedure proc = (Procedure) o;
		proc.breakpoint = !proc.breakpoint;
	    }
	    Rerender();
	}

	void MenuClick_Step ( object sender, System.EventArgs e ) {
	    // The wait cursor remains until ShowBreakpointInternal resets it at the next stop.
	    Cursor = System.Windows.Forms.Cursors.WaitCursor;
	    Meta.TopLevel.Step();
	}

	void MenuClick_Continue ( object sender, System.EventArgs e ) {
	    Cursor = System.Windows.Forms.Cursors.WaitCursor;
	    Meta.TopLevel.Continue();
	}

	/// <summary>
	/// Rebuilds the box's item rendering before repainting, since Refresh alone only redraws.
	/// </summary>
	void Rerender () {
	    realInspector.UpdateRendering();
	    Refresh();
	}
    }
}
