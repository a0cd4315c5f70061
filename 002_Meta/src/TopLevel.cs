/*
 * Runs the read-eval-print loop and script loading for the Meta interpreter, and holds the
 * debugger state that evaluating and GUI threads share. The static constructor renames built-in
 * symbols to Unicode spellings, runs the special-form, builtin, lambda and compiler initializers,
 * and binds constants, arithmetic primitives, .NET types and load. EvalString reads one tuple from
 * a string, evaluates it through EvalTuple, prints the result through replOut and returns the
 * processor time used. LoadStreamWithErrorTrapping runs every tuple of a stream through EvalTuple
 * with the same error reporting, while LoadStream, used by the load procedure, evaluates tuples
 * directly and lets exceptions escape. BreakPoint suspends the evaluating thread, and Step,
 * Continue and Kill resume it through the static debugThread and isDying fields.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;

namespace Meta
{
	/// <summary>
	/// Provides a console to enter evaluation commands at.
	/// </summary>
	public class TopLevel
	{
		/// <summary>
		/// Arbitrary symboles (i.e. ones which can't be written in normal identifier form)
		/// used in code written in the Meta language.
		/// </summary>
		public const string minusSymbol = "−";
		public const string divideSymbol = "÷";
		public const string divisionSlashSymbol = "∕";
		public const string fractionSlashSymbol  = "⁄";
		public const string divisionSymbol = "⁄";
		public const string timesSymbol = "×";

		/// <summary>
		/// Raised at the end of non-debugging EvalString and of LoadStreamWithErrorTrapping, after
		/// the prompt is written; callers check for null because it has no handlers until one is
		/// attached.
		/// </summary>
		public static event Thunk idle;

		public static Symbol eval = Symbol.Intern("eval");
		/// <summary>
		/// The one shared parser; EvalTuple and LoadStream pass it both as the receiver and as the
		/// second argument of Parse.
		/// </summary>
		public static Parser parser = new Parser();
		
		/// <summary>
		/// When true, EvalString runs without any try/catch, so exceptions reach its caller and no
		/// prompt, debugger close or idle event follows.
		/// </summary>
		public static bool debugging = false;

		// raw out is where actual output is written
		// replOut is where well-named stuff is output, managing tokenized source-code side tables
		public SomewhatRichTextWriter rawOut;
		/// <summary>
		/// Wraps rawOut and is created in the constructor, so an instance must exist before
		/// EvalString, Prompt or LoadStreamWithErrorTrapping write output.
		/// </summary>
		public TupleWriter replOut;

		/// <summary>
		/// The instance that ShowEvalStack opens in the inspector; every other stack operation here
		/// goes through EvalStack's static members.
		/// </summary>
		public static EvalStack evalStack = new EvalStack();
		/// <summary>
		/// Set by BreakPoint and reset to null when either loader finishes; Step, Continue and Kill
		/// dereference it, so they need a breakpoint to be pending.
		/// </summary>
		public static Thread debugThread = null;
		public static Inspector debugger = null;
		/// <summary>
		/// Kill sets this before resuming the suspended thread so that, waking in BreakPoint, it
		/// aborts instead of continuing; BreakPoint clears it on entry.
		/// </summary>
		public static bool isDying = false;
		public static char promptCarret = '►';
		public static string promptString = promptCarret + " ";
		/// <summary>
		/// Set by the constructor, so the most recently constructed TopLevel decides where
		/// LaunchForm sends its work.
		/// </summary>
		public static IGUIInterface gui;

		/// <summary>
		/// Records the expression on the eval stack, shows the debugger and suspends
		/// the current thread until it is resumed or killed.
		/// </summary>
		public static void BreakPoint(Expression exp, Environment env)
		{
			EvalStack.SetExpression(exp, env);
			isDying = false;
			// Remember the evaluating thread so Step, Continue and Kill, called from the
			// debugger's thread, can resume it.
			debugThread = Thread.CurrentThread;
			// Reuse the debugger window while it exists and is not disposed; otherwise fall back
			// to Inspector.Debug.
			if ((debugger != null) && !debugger.IsDisposed)
				debugger.ShowBreakpoint();
			else Inspector.Debug();
			// Evaluation blocks here until Step, Continue or Kill resumes this thread.
			Thread.CurrentThread.Suspend();
			// The abort unwinds the whole evaluation; in non-debugging EvalString it lands in the
			// ThreadAbortException handler, which prints "Aborted.".
			if (isDying)
				Thread.CurrentThread.Abort();
		}

		public static void Step()
		{
			// The flag is set before resuming so the thread already sees it when it continues
			// evaluating.
			Expression.singleStepMode = true;
			debugThread.Resume();
		}

		public static void Continue()
		{
			Expression.singleStepMode = false;
			debugThread.Resume();
		}

		public static void Kill()
		{
			isDying = true;
			// The thread is resumed before Abort is called; because isDying is already set,
			// BreakPoint aborts it too when it wakes.
			if (debugThread.IsAlive)
			{
				debugThread.Resume();
				debugThread.Abort();
			}
		}

		public static void ShowEvalStack()
		{ 
			// Drop the cached rendering so the inspector shows the stack as it is now, including
			// any exception just pushed on it.
			EvalStack.InvalidateRenderCache();
			Inspector.Inspect(evalStack); 
		}

		/// <summary>
		/// Parses, simplifies and evaluates a command tuple; the result is also stored in "<>".
		/// </summary>
		/// <param name="command">The command tuple to evaluate</param> 
		public static object EvalTuple(object command)
		{
			// Pushes an eval frame holding the raw command so the stack display shows what was
			// being evaluated; EvalString pushes one too before calling here, so an interactive
			// command shows two.
			Procedure evalProcedure = Parser.CheckFbinding("eval");
			EvalStack.Push(evalProcedure, new object[] { command });
			Expression res = parser.Parse(command, parser).Simplify(null);
			object ret = res.Eval(null);
			// Binding the result to "<>" lets the next command use it; the name still reaches the
			// same symbol after the static constructor renames it to ◊.
			Parser.DefineB("<>", ret);
			// Runs only when evaluation succeeds, so after an exception the stack keeps its frames
			// for ShowEvalStack.
			EvalStack.ClearForGC();
			return ret;
		}

		public void Prompt()
		{
			// Flushing before and after the prompt makes earlier output appear ahead of it and the
			// prompt show without waiting for more output.
			replOut.NewLine();
			replOut.stream.Flush();
			replOut.stream.Write(promptString);
			replOut.stream.Flush();
		}

		/// <summary>
		/// Runs once before TopLevel is first used; the renames come first so that later Intern
		/// calls under either spelling reach the same renamed symbol.
		/// </summary>
		static TopLevel()
		{
			#region "a new symbol table"
			Symbol.Rename("<>", "◊");
			// Example: Rename("->", "→") makes both "->" and "→" look up one symbol whose name
			// becomes "→" while its plainName stays "->".
			Symbol.Rename("->", "→");
			Symbol.Rename("symbol->string", "symbol→string");
			Symbol.Rename("string->symbol", "string→symbol");
			Symbol.Rename("<-", "←");
			Symbol.Rename("-", "−"); // Unicode minus is much better than a dash!
			Symbol.Rename("*", "×"); // Unicode times sign
			Symbol.Rename("/",  "⁄");
			Symbol.Rename("<=", "≤");
			Symbol.Rename(">=", "≥");
			Symbol.Rename("not-=", "≠");
			Symbol.Rename("pi", "π");
			Symbol.Rename("2pi", "2π");
			Symbol.Rename("pi/2", "π/2");
			Symbol.Rename("sqrt", "√");
			Symbol.Rename("eq?", "≡");
			Symbol.Rename("tree-equivalent?", "≈");
			Symbol.Rename("infinity", "∞");
			#endregion
			SpecialForms.Initialize();
			Builtins.Initialize();
			Lambdas.Initialize();
			Compilers.Initialize();
			// Declares "<>" with a null value and a doc string before any command runs; EvalTuple
			// rebinds it after each command.
			Parser.DefineWithDoc("<>", null, "Holds the result of the last expression executed");

			// Bound under the plain spellings, which resolve to the symbols renamed π, 2π, π/2 and
			// ∞ above.
			Parser.DefineB("pi", Math.PI);
			Parser.DefineB("2pi", 2 * Math.PI);
			Parser.DefineB("pi/2", Math.PI / 2);
			Parser.DefineB("e", Math.E);
			Parser.DefineB("infinity", double.PositiveInfinity);

			// Each primitive is named by its interned symbol, so "-" and "*" carry the renamed −
			// and × symbols.
			Parser.DefineB("+", new PrimitiveProcedureAdd(Symbol.Intern("+")));
			Parser.DefineB("-", new PrimitiveProcedureSubtract(Symbol.Intern("-")));
			Parser.DefineB("*", new PrimitiveProcedureMultiply(Symbol.Intern("*")));
			Parser.DefineWithDoc("/", new PrimitiveProcedureDivide(Symbol.Intern("/")), "Floating-point division");
			Parser.DefineWithDoc("quotient", new PrimitiveProcedureQuotient(Symbol.Intern("quotient")), "Integer division");
 

			// Types are bound as ordinary values so Meta code can name them.
			Parser.DefineWithDoc("Object", typeof(object), "The type of all data iterms");
			Parser.DefineWithDoc("Type", typeof(Type), "The data type of data types (objects that themselves represent types)");
			Parser.DefineWithDoc("Integer", typeof(int), "The data type of integer numbers");
			Parser.DefineWithDoc("Real", typeof(double), "The data type of real numbers; this is also the .NET type \"Double\".");
			Parser.DefineWithDoc("Boolean", typeof(bool), "The data type of Boolean (true/false) data");
			Parser.DefineWithDoc("Character", typeof(char), "The data type of single characters");
			Parser.DefineWithDoc("Array", typeof(Array), "Data type of all arrays (the simplest kinds of lists).");
			Parser.DefineWithDoc("ArrayList", typeof(ArrayList), "A kind of list that can be dynamically modified.");
			Parser.DefineWithDoc("Hashtable", typeof(Hashtable), "A kind of dictionary.");
			Parser.DefineWithDoc("Dictionary", typeof(IDictionary), "The data type of all dictionaries.");
			Parser.DefineWithDoc("List", typeof(IList), "Data type of all lists.");
			Parser.DefineWithDoc("String", typeof(string), "The data type of character strings");
			Parser.DefineWithDoc("Procedure", typeof(Procedure), "The data type of procedures.");
			Parser.DefineWithDoc("Bitmap", typeof(System.Drawing.Bitmap), "The data type of Bitmaps.");
			Parser.DefineWithDoc("Graphics", typeof(System.Drawing.Graphics), "The data type of graphics devices (objects on which graphics can be drawn).");
			Parser.DefineWithDoc("Font", typeof(System.Drawing.Font), "The data type of fonts.");
			Parser.DefineWithDoc("Color", typeof(System.Drawing.Color), "The data type of color objects.");
			Parser.DefineWithDoc("Pen", typeof(System.Drawing.Pen), "The data type of pen objects.");
			Parser.DefineWithDoc("Brush", typeof(System.Drawing.Brush), "The data type of brush objects.");
			Parser.DefineWithDoc("Region", typeof(System.Drawing.Region), "The data type of Region objects.");
			Parser.DefineWithDoc("Path", typeof(System.IO.Path), "Contains constructors and accessors for file names and other path strings.");
			Parser.DefineWithDoc("Directory", typeof(System.IO.Directory), "Operations for creating, changing, and querying directories of files.");
			Parser.DefineWithDoc("DirectoryInfo", typeof(System.IO.DirectoryInfo), "Information about a directory.");
			Parser.DefineWithDoc("File", typeof(System.IO.File), "Operations for creating, changing, and querying files.");
			Parser.DefineWithDoc("FileInfo", typeof(System.IO.FileInfo), "Contains Information about a file.");
			Parser.DefineWithDoc("Regex", typeof(System.Text.RegularExpressions.Regex), "Objects that can scan strings for patterns.");
			Parser.DefineWithDoc("Assembly", typeof(System.Reflection.Assembly), "The type of .NET code assemblies (e.g. DLLs).");
			Parser.DefineWithDoc("Math", typeof(System.Math), "The .NET Math package.");
			Parser.DefineB("load", new LoadFileProc());
		}

		/// <summary>
		/// Output sent to replOut ends up in the same writer as rawOut, since replOut wraps it.
		/// </summary>
		public TopLevel(SomewhatRichTextWriter output, IGUIInterface guiInterface)
		{ 
			gui = guiInterface;
			rawOut = output;
			replOut = new TupleWriter(output); 
		}

		/// <summary>
		/// Evaluate a command and possibly generate an inspect form.
		/// </summary>
		/// <param name="command">String containing the command to be read and evaluated</param>
		/// <param name="stepMode">If true, evaluation runs in single-step mode</param>
		/// <param name="inspectMode">If true, also opens an inspector on the result</param>
		/// <returns>Processor time used by the evaluation, in seconds</returns>
		public double EvalString(string command, bool stepMode, bool inspectMode)
        {
            // Initialized so the catch blocks can compute elapsed even if the failure came before
            // timing started.
            long start = 0;
            long elapsed;
            // Each command starts from an empty stack, so the stack display shows only this
            // command's frames.
            EvalStack.Clear();
            Procedure evalProcedure = Parser.CheckFbinding("eval");
            EvalStack.Push(evalProcedure, new object[] { command });
            Expression.singleStepMode = stepMode;
            // The debugging branch repeats the steps below without any handler, leaving the stack
            // as the failure left it.
            if (debugging)
            {
                replOut.NewLine();
                rawOut.UnindentEndOfBuffer();
                // UserProcessorTime is measured in 100-nanosecond ticks, so the return divides by
                // 10,000,000: 2,500,000 ticks give 0.25 seconds.
                start = Process.GetCurrentProcess().UserProcessorTime.Ticks;
                object ret = EvalTuple(new TupleReader(new StringReader(command)).ReadTuple());
                elapsed = Process.GetCurrentProcess().UserProcessorTime.Ticks - start;
                if (inspectMode)
                    Inspector.Inspect(ret);
                // The result is printed after the inspector, if requested, has been opened on it.
                replOut.WriteTuple(ret);
                replOut.NewLine();
            }
            else
            {
                try
                {
                    replOut.NewLine();
                    rawOut.UnindentEndOfBuffer();
                    start = Process.GetCurrentProcess().UserProcessorTime.Ticks;
                    object ret = EvalTuple(new TupleReader(new StringReader(command)).ReadTuple());
                    elapsed = Process.GetCurrentProcess().UserProcessorTime.Ticks - start;
					if (inspectMode)
                        Inspector.Inspect(ret);
                    replOut.WriteTuple(ret);
                    replOut.NewLine();
                }
                catch (ThreadAbortException e)
                {
					e = e; // Shut up the compiler
                    // Aborts come from Kill, either directly or via BreakPoint; .NET rethrows
                    // ThreadAbortException after this handler unless ResetAbort is called, so the
                    // finally runs and the abort then continues out of EvalString.
                    elapsed = Process.GetCurrentProcess().UserProcessorTime.Ticks - start;
                    rawOut.Write("Aborted.");
                    replOut.NewLine();
                }
                catch (Exception e)
                {
                    // Reflection calls wrap the real error in TargetInvocationException;
                    // unwrapping one level shows the underlying message.
                    if (e is TargetInvocationException)
                        e = ((TargetInvocationException)e).InnerException;
                    elapsed = Process.GetCurrentProcess().UserProcessorTime.Ticks - start;
                    rawOut.Write("Error: ");
                    rawOut.WriteLine(e.Message);
                    // The exception is pushed as a frame so the inspector shows it on top of the
                    // frames the failed evaluation left.
                    EvalStack.ForcePush(e, null);
                    ShowEvalStack();
                }
                finally
                {
                    // Runs on success, error and abort alike: new prompt, forget the debugged
                    // thread, close the debugger window, notify idle handlers.
                    Prompt();
                    debugThread = null;
                    if (debugger != null)
                        debugger.Close();
                    if (idle != null)
                        idle();
                }
            }
            return elapsed / 10000000.0; // not especially accurate or pleasing
        }

        /// <summary>
        /// Error handling for script file load
        /// </summary>
		public void LoadStreamWithErrorTrapping(TupleReader r, object command)
		{
			// Loading always starts out of single-step mode, whatever the last interactive command
			// used.
			Expression.singleStepMode = false;
			EvalStack.Clear();
			// The command that started the load becomes the bottom frame, with no arguments,
			// identifying the load in the stack display.
			EvalStack.Push(command, null);
			try
			{
				// Skipping whitespace and comments before each end-of-file check lets a stream end
				// in blanks or comments without a stray read.
				r.SwallowWhitespaceAndComments();
				while (!r.IsAtEof())
				{
					// Each form goes through EvalTuple, so "<>" holds the last form's value, and
					// the first error stops the rest of the stream.
					EvalTuple(r.ReadTuple());
					r.SwallowWhitespaceAndComments();
				}
			}
			catch (ThreadAbortException e)
			{
				e = e; // Shut up the compiler
				rawOut.Write("Aborted.");
				replOut.NewLine();
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException)
					e = ((TargetInvocationException)e).InnerException;
				rawOut.Write("Error: ");
				rawOut.WriteLine(e.Message);
				EvalStack.ForcePush(e, null);
				ShowEvalStack();
			}
			finally
			{
				Prompt();
				debugThread = null;
				if (debugger != null)
					debugger.Close();
				if (idle != null)
					idle();
			}
		}

		/// <summary>
		/// Parse and evaluate all tuples in r
		/// </summary>

		public static object LoadStream(TupleReader r)
		{
			// Stays null for a stream that holds only whitespace and comments; otherwise it ends
			// as the last form's value.
			object lastvalue = null;
			r.SwallowWhitespaceAndComments();
			Expression commandx;
			while (!r.IsAtEof())
			{
				object command = r.ReadTuple();
				// Unlike EvalTuple, no eval frame is pushed, "<>" is not updated and exceptions
				// pass straight to the caller.
				commandx = parser.Parse(command, parser).Simplify(null);
				lastvalue = commandx.Eval(null);
				r.SwallowWhitespaceAndComments();
			}
			return lastvalue;
		}

		/// <summary>Constructs and shows a form; run on the GUI thread by LaunchForm</summary>
		private static void LaunchFormInternal(Type formType, object[] constructorArgs)
		{
		   // GetConstructor picks a constructor whose parameters accept the arguments' runtime
		   // types; a null argument makes GetTypeArray throw.
		   Form newForm = (Form)formType.GetConstructor(System.Type.GetTypeArray(constructorArgs)).Invoke(constructorArgs);
		   newForm.Show();
		}

		/// <summary>
		/// Matches LaunchFormInternal's signature so it can be handed to gui.Invoke.
		/// </summary>
		private delegate void RemoteConstructor(Type t, object[] a);

 		public static void LaunchForm(Type formType, object[] constructorArgs)
		{
			// Construction is handed to the GUI interface, so the form is built wherever that
			// interface runs delegates rather than directly on the calling thread.
			gui.Invoke(new RemoteConstructor(LaunchFormInternal), new object[]{formType, constructorArgs});
		}

		/// <summary>
		/// The Meta load procedure: opens a file and evaluates its forms through LoadStream,
		/// returning the last form's value.
		/// </summary>
		private class LoadFileProc : ApplyInterfaceProcedure
        {
            public LoadFileProc() { name = Symbol.Intern("load"); }

            public override object Apply(object[] args)
            {
                string saveSourceName = Expression.currentSourceFile;
                string path = (string) args[0];
                // Inside a loaded file a relative path resolves against that file's directory; at
                // top level it resolves against the current directory; Path.Combine keeps an
                // absolute path as given. Example: loading "b.mt" while the current source is
                // C:\x\a.mt opens C:\x\b.mt.
                string pathTo =
                    saveSourceName == null ? Path.GetFullPath(path)
                        : Path.Combine(Path.GetDirectoryName(saveSourceName), path);
                // Set before reading so nested loads resolve relative to this file; the finally
                // restores the outer value even when loading throws.
                Expression.currentSourceFile = pathTo;
                StreamReader r = new StreamReader(pathTo);
                try
                {
                    return TopLevel.LoadStream(new TupleReader(new RTFTextReader(r)));
                }
                finally
                {
                    // Also when loading throws: an open reader keeps an editor from opening the file.
                    r.Close();
                    Expression.currentSourceFile = saveSourceName;
                }
            }
        }
	}
}
