using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Meta;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class DebuggerTests
  {
  static DebuggerTests()
    { Start(); }

  /// <summary>
  /// A GUI that opens no windows: the tests read the stack themselves.
  /// </summary>
  class NoWindows : IGUIInterface
    {
    public void Invoke(Delegate proc, object[] args) {}
    public void EditSource(Expression e) {}
    }

  [Fact]
  public void ErrorLeavesTheFailingCallOnTheStack()
    {
    EditorTests.Transcript output = new EditorTests.Transcript();
    new TopLevel(output, new NoWindows());
    Eval("[define add-a [x → [+ x \"a\"]]]");
    // Adding 2 to "a" fails; afterwards the stack's first row holds the exception, the next the
    // failing call, and the user's call lies deeper.
    new TopLevel(output, new NoWindows()).EvalString("[add-a 2] ", false, false);
    Assert.Contains("Error: ", output.text.ToString());
    EvalStack.InvalidateRenderCache();
    string[] rows = ((IInspectable) TopLevel.evalStack).RenderForInspection().Select(f => f.valueString).ToArray();
    Assert.StartsWith("System.ArgumentException", rows[0]);
    Assert.Equal("[+ 2 \"a\"]", rows[1]);
    Assert.Contains("[add-a 2]", rows);
    }

  [Fact]
  public void BreakpointStopsTheRunUntilContinue()
    {
    TopLevel.gui = new NoWindows();
    Eval("[define twice-of [x → [× 2 x]]]");
    ((Procedure) Parser.CheckBinding("twice-of")).breakpoint = true;
    object result = null;
    int stops = 0;
    // The expression runs on its own thread; this one polls every 10 ms and calls Continue each
    // time it finds that thread suspended.
    Thread run = new Thread(() => result = Eval("[+ 1 [twice-of 5]]"));
    run.Start();
    while (run.IsAlive)
      {
      if ((run.ThreadState & ThreadState.Suspended) != 0)
        {
        stops++;
        TopLevel.Continue();
        }
      Thread.Sleep(10);
      }
    ((Procedure) Parser.CheckBinding("twice-of")).breakpoint = false;
    Assert.True(stops > 0);
    // 11 is 1 + 2 × 5.
    Assert.Equal(11, result);
    }

  [Fact]
  public void AproposFindsANameByItsDocumentation()
    {
    Eval("[define frobnicate \"Turns widgets into gadgets\" [x → x]]");
    // The query differs in case from the documentation and spans two words.
    ArrayList found = Apropos.GetApropos("WIDGETS into");
    Assert.Contains(found.Cast<GlobalVariable>(), v => v.name.name == "frobnicate");
    Assert.Contains(Apropos.GetApropos("element").Cast<GlobalVariable>(), v => v.name.name == "list");
    }
  }
}
