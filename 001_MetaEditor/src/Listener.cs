using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Meta;
using Utilities = Meta.Utilities;

namespace Meta.Editor {
	/// <summary>
	/// The code box for code and text output in Meta.
	///
	/// You'll notice that most of this is Windows stuff, i.e. responding to the user
	/// or the system telling us something, etc.  The actual functionality of Meta is
	/// not in the least hardwired into this or any other C# file.
	/// </summary>
	public class Listener : Editor, IGUIInterface {
		public static bool focusOnWrite = false;
		public static Listener mainListener;

		public class ListenerTextWriter : SomewhatRichTextWriter {
			/// <summary>
			/// Text collects here and is sent to the window as one call once the buffer passes this
			/// size.
			/// </summary>
			private const int bufferSize = 50;
			private CodeBox buffer;
			private Listener window;
			private char[] outputBuffer = new char[bufferSize + 1];
			private int bufferIndex = 0;

			public ListenerTextWriter(CodeBox buf, Listener win) {
				buffer = buf;
				window = win;
			}

			/// <summary>Send outputStateBuffer to window for display</summary>
			public override void Flush() {
				// Output comes from the eval thread, so display goes through Invoke onto the GUI
				// thread.
				if (bufferIndex > 0)
					window.Invoke(new IShouldntHaveToDeclareThisEither(window.WriteInternal),
						new object[1]{new string(outputBuffer, 0, bufferIndex)});
				bufferIndex = 0;
			}

			private delegate void IShouldntHaveToDeclareThis(Image i);

			/// <summary>Send image into window for display</summary>
			public override void Write(Image i) {
				// Pending text is flushed first so text and images stay in order.
				Flush();
				window.Invoke(new IShouldntHaveToDeclareThis(window.WriteInternal), new object[1]{i});
			}

			private delegate void IShouldntHaveToDeclareThisEither(string s);

			/// <summary>Write string to buffer or window as appropriate</summary>
			public override void Write(string s) {
				char c;
				foreach (char x in s) {
					c = x;
					outputBuffer[bufferIndex ++] = c;
					// The array holds bufferSize + 1 chars, so flushing after the count passes
					// bufferSize never overruns it.
					if (bufferIndex > bufferSize) Flush(); }
			}

			public override void UnindentEndOfBuffer() {
				Flush();
				window.Invoke(new Thunk(window.UnindentEndOfBufferInternal));
			}

			public override System.Drawing.Color GetBackColor() {
				return window.code.BackColor;
			}

			public override void Write(char c) {
				outputBuffer[bufferIndex ++] = c;
				if (bufferIndex > bufferSize) Flush();
			}

			public override System.Text.Encoding Encoding { get{return System.Text.Encoding.Default;}}

			public override System.Drawing.Graphics CreateGraphics() {
				return window.CreateGraphics();
			}
		}

		public ListenerTextWriter Out;
		public TopLevel interpreter;
		public static ArrayList previousCommands = new ArrayList();
		public static ArrayList previousCommandLengths = new ArrayList();
		public Thread evalThread;

		/// <summary>
		/// Machine call starts object-oriented world.
		/// </summary>
		[STAThread]
		static void Main() {
			// The listener is created before the libraries are set up, because its constructor
			// builds the interpreter and opens editors for the command line files.
			Listener l = new Listener();

			New2D.GraphicObjects.Initialize();
			MIDISupport.MidiSupport.Initialize();
			GeneralCompiler.Initialize();

			Parser.DefineWithDoc("Editor", typeof(Editor),
				"The Meta code editor");
			Parser.DefineWithDoc("Listener", typeof(Listener),
				"The Listener window class");

			l.Out.WriteLine("Meta development environment, version {0}",Assembly.GetAssembly(typeof(Meta.TopLevel)).GetName().Version);
			l.Out.WriteLine("Copyright © 2003 Sample Institute.");
			l.Out.Write(Meta.TopLevel.promptString);
			l.Out.Flush();

			Thread.CurrentThread.Name = "GUI Thread";

			// The interpreter calls this when idle so the wait cursors set during evaluation turn
			// back into text cursors.
			Meta.TopLevel.idle += new Thunk(ResetCursors);

			System.Windows.Forms.Application.Run(l);
		}

		private static void ResetCursors() {
			Editor.SetAllCursorsInternal(Cursors.IBeam);
		}

		void IGUIInterface.Invoke(System.Delegate proc, object[] args) 
		{
			// Just passes it through to Control's Invoke().
			Invoke(proc, args);
		}

		private delegate void IHateDefiningThese(Expression e);

		void IGUIInterface.EditSource(Expression e) 
		{
			// It doesn't like us calling EditSource (which is an instance 
			// method, because we need the instance), either, so we do this.
			((IGUIInterface)this).Invoke(new 
				IHateDefiningThese(Editor.EditSource), new object[1]{e});
		}

		/// <summary>
		/// Creates the interaction window
		/// </summary>
		public Listener() : base() {
			this.Name = "Interaction window";
			this.Text = "Interaction window";
			this.Out = new ListenerTextWriter(code, this);
			interpreter = new TopLevel(Out, this);

			// Set before the command line editors open so any code that reads mainListener finds
			// it.
			mainListener = this;
			Show();
			string[] args = System.Environment.GetCommandLineArgs();
			// Index zero is the program itself, so files start at one.
			for (int i = 1; i < args.Length; i++)
				(new Editor(args[i])).Show();
		}

		/// <summary>called in ThreadProc; writes//pastes an image onto the listener window</summary>
		public void WriteInternal(Image i) {
			code.undoEnabled = false;
			// Images go in by the clipboard and paste, which replaces what the clipboard held.
			Clipboard.SetDataObject(i);
			if (i is  Bitmap)
				this.code.Paste(System.Windows.Forms.DataFormats.GetFormat(DataFormats.Bitmap));
			else if (i is Metafile) 
				this.code.Paste(DataFormats.GetFormat(DataFormats.EnhancedMetafile));
			else this.code.AppendText(i.ToString());
			code.ScrollToCaret();
			if (focusOnWrite) Focus();
			this.code.ResetCommandPasting();
		}

		/// <summary>called in ThreadProc; writes text out onto the listener window</summary>
		public void WriteInternal(string s) {
			// Text whose second-to-last char is the prompt char ends with a new prompt, so it gets
			// the pretty print pass with the window locked.
			if (s.Length >= 2 && s[s.Length-2] == Meta.TopLevel.promptCarret) {
				code.LockWindow();
				code.AppendText(s);
				code.PrettyPrintKluge();
				code.UnlockWindow();
			} else
				code.AppendText(s);
			code.ScrollToCaret();
			if (focusOnWrite) Focus();
			this.code.ResetCommandPasting();
		}
		private void UnindentEndOfBufferInternal() {
			this.code.SelectionLength = 0;
			this.code.SelectionStart = this.code.TextLength;
			this.code.SelectionIndent = 0;
			this.code.NoteUserSelection();
			this.code.ResetCommandPasting();
		}

		public static bool IsRunning {
			get {
				Thread t = Listener.mainListener.evalThread;
				// Only one evaluation or load runs at a time; this is what EvalString and
				// LoadStream check.
				return t != null && t.IsAlive;
			}
		}

		/// <summary>
		/// Called only on the GUI thread, EvalString starts up on 
		/// evalThread, a separate thread, having set the GUI's cursors to a
		/// hourglass.  
		/// </summary>
		/// <param name="command">The text to evaluate.</param>
		/// <param name="stepMode">Whether to evaluate slowly.</param>
		/// <param name="inspectMode">Whether to apply an instance of 
		/// nearly all Watchables to their results.</param> 
		public void EvalString(string command, bool stepMode, bool inspectMode) 
		{ 
			// Commands come with a space added, so an empty one is blank.
			if (command.Trim() == "") 
				MessageBox.Show("There is no expression to execute."); 
			else if (IsRunning) 
				MessageBox.Show("The system is already running a previous command.", 
					"Please wait", 
					MessageBoxButtons.OK); 
			else {
				// NOTE The Run is called in a new thread.
				this.evalThread = 
					new Thread(new ThreadStart(
					new EvalStarter(command, this, stepMode, inspectMode).Run));
				evalThread.Name = "Eval thread";
				evalThread.Start(); 
			} 
		} 

		private class EvalStarter { 
			private string command;
			private Listener listener;
			private bool stepMode;
			private bool inspectMode;
			
			public EvalStarter(string c, Listener l, bool stepMode, bool inspectMode) { 
				command = c; 
				listener = l; 
				this.stepMode = stepMode;
				this.inspectMode = inspectMode; 
			} 
			
			public void Run() 
			{ 
				listener.SetAllCursors(Cursors.WaitCursor); 
				double elapsed = listener.interpreter.EvalString(command, stepMode, 
					inspectMode); 
				// Times at or below 0.015 seconds are not shown.
				if (elapsed > 0.015) listener.SetValueText(elapsed.ToString() 
					+ " seconds"); 
				Expression.currentSourceFile = null; } 
			} // close class EvalStarter



		private class LoadStarter {
			private Listener listener;
			private TupleReader reader;
			private string filename;

			public LoadStarter(Listener listener, TupleReader reader, 
				string filename) { 
				this.listener = listener; 
				this.reader = reader; 
				this.filename = filename; 
			}

			public void Run() {
				listener.SetAllCursors(Cursors.WaitCursor);
				long start = Process.GetCurrentProcess().UserProcessorTime.Ticks;
				// The source file is set for the length of the load and cleared after it.
				Expression.currentSourceFile = filename;
				Listener.mainListener.interpreter.LoadStreamWithErrorTrapping(reader, 
					new object[2]{string.Intern("load"), filename});
				long end = Process.GetCurrentProcess().UserProcessorTime.Ticks - start;
				// Ticks are 100 ns units, so 10,000,000 make one second; for example 25,000,000
				// ticks show as 2.5 seconds.
				double seconds = end / 10000000.0;
				listener.SetValueText(seconds.ToString() + " seconds");
				Expression.currentSourceFile = null;
			}
		}

		/// <summary>
		/// Reads and evaluates a file in the background, with the GUI set to an hourglass.
		/// </summary>
		public void LoadStream(TupleReader reader, string filename) {
			if (IsRunning) 
				MessageBox.Show("The system is already running a previous command.", 
					"Please wait",
					MessageBoxButtons.OK); 
			else {
				// NOTE The Run is called in a new thread.
				this.evalThread = 
					new Thread(new ThreadStart(
					new LoadStarter(this, reader, filename).Run));
				evalThread.Name = "Eval thread";
				evalThread.Start(); } 
		}

		public void KillEvalThread() {
			// The thread is aborted only while alive; a prompt is printed either way so the window
			// can take input again.
			if (IsRunning) evalThread.Abort();
			this.interpreter.Prompt();
		}
	} // close class Listener
} // close namespace
