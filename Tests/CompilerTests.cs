/*
 * Checks that compile turns an interpreted procedure into one that gives the interpreter's
 * results, evaluating source strings through Eval.
 */
using System;
using Meta;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class CompilerTests
  {
  /// <summary>
  /// Runs once, before the first test, so the language is started and the compiler initialized.
  /// </summary>
  static CompilerTests()
    {
    Start();
    GeneralCompiler.Initialize();
    }

  [Fact]
  public void CompiledProcedureGivesTheInterpretersResults()
    {
    Eval("[define sq [x → [× x x]]]");
    Eval("[define csq [compile sq]]");
    Assert.Equal(25, Eval("[csq 5]"));
    Assert.Equal(2.25, Eval("[csq 1.5]"));
    Eval("[define both [x → [+ x 1] [× x 2]]]");
    Eval("[define cboth [compile both]]");
    // [cboth 3] gives 6, the value of [× x 2] and not of [+ x 1], so a body of two expressions
    // returns its last value.
    Assert.Equal(6, Eval("[cboth 3]"));
    }

  [Fact]
  public void ConditionalAndComparisonTakeBothBranches()
    {
    Eval("[define pick [a b → [if [≤ a b] [+ a 100] [− b 100]]]]");
    Eval("[define cpick [compile pick]]");
    // The pairs cover a less than, equal to and greater than b, for integers and decimals, so both
    // branches of if are compared.
    foreach (string args in new[] { "1 2", "2 2", "3 2", "1.5 2.5", "3.5 2.5" })
      Assert.Equal(Eval("[pick " + args + "]"), Eval("[cpick " + args + "]"));
    }

  [Fact]
  public void RecursiveProcedureCallsItself()
    {
    Eval("[define fact [n → [if [< n 2] 1 [× n [fact [− n 1]]]]]]");
    Eval("[define cfact [compile fact]]");
    Assert.Equal(120, Eval("[cfact 5]"));
    }

  [Fact]
  public void CompilingWhatIsNotAnInterpretedProcedureIsAnError()
    {
    Assert.Throws<InvalidCastException>(() => Eval("[compile +]"));
    Assert.Throws<InvalidCastException>(() => Eval("[compile 5]"));
    }
  }
}
