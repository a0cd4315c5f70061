/*
 * Tests the reader and evaluator, and supplies Eval and Print, which the other test classes import
 * with using static. Eval reads one command with TupleReader and evaluates it with
 * TopLevel.EvalTuple. Definitions stay in the global table, so later commands and later tests see
 * them; that is why each test picks its own names.
 */
using System;
using System.IO;
using Meta;
using Xunit;

// The evaluator's stack and global table are static, as in the program: one evaluation at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
public class LanguageTests
  {
  /// <summary>
  /// Runs TopLevel's static constructor, which renames symbols such as → and binds the builtins,
  /// before anything is read or a library is initialized, as Main does by making the Listener first.
  /// </summary>
  internal static void Start()
    { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TopLevel).TypeHandle); }

  static LanguageTests()
    { Start(); }

  /// <summary>
  /// Reads and evaluates one command as the Listener does, which ends it with a space.
  /// </summary>
  public static object Eval(string command)
    { return TopLevel.EvalTuple(new TupleReader(new StringReader(command + " ")).ReadTuple()); }

  public static string Print(object value)
    { return TupleWriter.WriteToString(value); }

  [Fact]
  public void ArithmeticAndDefinitions()
    {
    Assert.Equal(3, Eval("[+ 1 2]"));
    Eval("[define sq [x → [× x x]]]");
    Assert.Equal(25, Eval("[sq 5]"));
    Assert.Equal(5, Eval("[with a = 2 b = 3 [+ a b]]"));
    // with* lets a later binding use an earlier one: b = 2 + 1 = 3, so the result is 2 × 3 = 6.
    Assert.Equal(6, Eval("[with* a = 2 b = [+ a 1] [× a b]]"));
    }

  [Fact]
  public void ClosuresKeepTheirEnvironment()
    {
    Eval("[define adder [n → [x → [+ x n]]]]");
    Eval("[define add3 [adder 3]]");
    Assert.Equal(10, Eval("[add3 7]"));
    // Each call assigns to the count the closure captured, so the first call leaves 1 and the
    // second returns 2.
    Eval("[define counter [with count = 0 [→ [count ← [+ count 1]] count]]]");
    Eval("[counter]");
    Assert.Equal(2, Eval("[counter]"));
    }

  [Fact]
  public void AssignmentAndSpecialForms()
    {
    Eval("[define x 1]");
    Eval("[x ← 7]");
    Assert.Equal(7, Eval("x"));
    Assert.Equal("big", Eval("[if [> x 5] \"big\" \"small\"]"));
    Assert.Equal("small", Eval("[if [< x 5] \"big\" \"small\"]"));
    // when returns the value of its last body expression, 2.
    Assert.Equal(2, Eval("[when true 1 2]"));
    Assert.Equal(3, Eval("[unless false 3]"));
    Eval("[define i 0]");
    Eval("[while [< i 4] [i ← [+ i 1]]]");
    Assert.Equal(4, Eval("i"));
    Assert.Equal(false, Eval("[and true false]"));
    Assert.Equal(true, Eval("[or false true]"));
    Assert.Equal(9, Eval("[begin 8 9]"));
    Assert.Equal("[a 1]", Print(Eval("[quote [a 1]]")));
    }

  [Fact]
  public void ErrorsRaiseTheirExceptions()
    {
    Eval("[define sq2 [x → [× x x]]]");
    Assert.Throws<ArgumentCountException>(() => Eval("[sq2 1 2]"));
    Assert.Throws<ArgumentCountException>(() => Eval("[not true false]"));
    Assert.Throws<UndefinedVariableException>(() => Eval("undefined-thing"));
    // [if 1] lacks its branches and [1 2 lacks its closing bracket; both are reported as
    // SyntaxError.
    Assert.Throws<SyntaxError>(() => Eval("[if 1]"));
    Assert.Throws<SyntaxError>(() => Eval("[1 2"));
    }

  [Fact]
  public void LoadReadsPastATrailingCommentAndLetsGoOfAFileThatFails()
    {
    string commented = EditorTests.SavedFile("meta-load-comment.meta", "[define loaded-value 5]\n« the end »");
    // The « » text after the last command is a comment; load has to read past it and still return
    // the define's value, 5.
    Assert.Equal(5, Eval("[load \"" + commented + "\"]"));
    // The C# literal puts a\\b into the file, and the reader turns the escaped backslash into one,
    // giving a\b.
    string slashed = EditorTests.SavedFile("meta-load-backslash.meta", "[define slashed \"a\\\\b\"]");
    Assert.Equal("a\\b", Eval("[begin [load \"" + slashed + "\"] slashed]"));
    string failing = EditorTests.SavedFile("meta-load-fails.meta", "[define before-failure 1]\n[no-such-procedure 2]");
    Assert.Throws<UndefinedVariableException>(() => Eval("[load \"" + failing + "\"]"));
    // After the failed load no source file stays current. Opening with FileShare.None throws if
    // anything still holds the file open, so this line passes only when load has released it.
    Assert.Null(Expression.currentSourceFile);
    using (File.Open(failing, FileMode.Open, FileAccess.Write, FileShare.None)) {}
    }

  [Fact]
  public void PrinterWritesWhatTheReaderReads()
    {
    Assert.Equal("[1 \"a\" b]", Print(Eval("[quote [1 \"a\" b]]")));
    Assert.Equal("[1 2]", Print(Eval("[quote [1 « one » 2 « two »]]")));
    Assert.Equal("[true false null 2.5]", Print(new object[] { true, false, null, 2.5 }));
    StringWriter w = new StringWriter();
    int max = 5;
    // With a limit of 5 the writer stops after two elements and writes ..., with no closing
    // bracket.
    new TupleWriter(w).WriteTuple(new object[] { 1, 2, 3, 4, 5, 6 }, ref max);
    Assert.Equal("[1 2 ...", w.ToString());
    }
  }
}
