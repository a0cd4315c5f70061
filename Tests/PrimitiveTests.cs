/*
 * Exercises builtin procedures on lists, numbers, logic, vectors and .NET interop through Eval and
 * Print. The class has no static constructor of its own. Referring to LanguageTests.Eval runs the
 * LanguageTests static constructor, which calls Start before the first command.
 */
using System;
using System.Collections;
using System.Drawing;
using Meta;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class PrimitiveTests
  {
  [Fact]
  public void Lists()
    {
    Assert.Equal("[2 4 6]", Print(Eval("[map [x → [× x 2]] [list 1 2 3]]")));
    Assert.Equal("[4 6]", Print(Eval("[map + [list 1 2] [list 3 4]]")));
    Assert.Equal(3, Eval("[length [list 1 2 3]]"));
    Assert.Equal("c", Eval("[third [list \"a\" \"b\" \"c\"]]"));
    Assert.Equal("[0 1 2 3]", Print(Eval("[cons 0 [append [list 1] [list 2 3]]]")));
    Assert.Equal("[1 2 3]", Print(Eval("[concat [list [list 1] [list 2 3]]]")));
    // up-to 5 counts 0 to 4, so taking 2 elements from index 2 gives [2 3], and dropping the first
    // 3 leaves [3 4].
    Assert.Equal("[2 3]", Print(Eval("[sublist [up-to 5] 2 2]")));
    Assert.Equal("[3 4]", Print(Eval("[without-prefix [up-to 5] 3]")));
    Assert.Equal("[2 4]", Print(Eval("[filter even? [list 1 2 3 4]]")));
    Assert.Equal(2, Eval("[count odd? [list 1 2 3]]"));
    Assert.Equal(10, Eval("[fold + 0 [list 1 2 3 4]]"));
    Assert.Equal("[1 2 4 8]", Print(Eval("[iterated [x → [× x 2]] 1 4]")));
    // apply puts its leading arguments before the list's elements: 1 + 2 + 3 = 6.
    Assert.Equal(6, Eval("[apply + 1 [list 2 3]]"));
    Assert.Equal("[b 2]", Print(Eval("[assoc 'b '[[a 1] [b 2]]]")));
    Assert.Equal(true, Eval("[every number? [list 1 2.5]]"));
    // list-index counts from 0, so the string in second place gives 1.
    Assert.Equal(1, Eval("[list-index string? [list 1 \"x\"]]"));
    }

  [Fact]
  public void Numbers()
    {
    Assert.Equal(true, Eval("[≤ 2 2]"));
    Assert.Equal(false, Eval("[> 2 2]"));
    Assert.Equal(true, Eval("[≥ 2.5 2]"));
    Assert.Equal(true, Eval("[≠ 1 2]"));
    // Numbers compare by value across int and double, and max returns the double 3.0 when 2.5 is
    // among its arguments.
    Assert.Equal(true, Eval("[= 2 2.0]"));
    Assert.Equal(1, Eval("[min 3 1 2]"));
    Assert.Equal(3.0, Eval("[max 3 1 2.5]"));
    Assert.Equal(3.0, Eval("[√ 9]"));
    Assert.Equal(1024, Eval("[power 2 10]"));
    // 2.5 rounds up to 3, not to the even 2.
    Assert.Equal(3, Eval("[round 2.5]"));
    Assert.Equal(1, Eval("[mod 7 3]"));
    // −4 is written with the minus sign character and reads as a negative number.
    Assert.Equal(4, Eval("[abs −4]"));
    Assert.Equal(6, Eval("[bitwise-or 2 4]"));
    // 2 to the 10th fits in an int, while 10 to the 20th throws OverflowException.
    Assert.Throws<OverflowException>(() => Eval("[power 10 20]"));
    }

  [Fact]
  public void LogicAndIdentity()
    {
    Assert.Equal(false, Eval("[not true]"));
    Assert.Equal(true, Eval("[≈ [list 1 [list 2]] [list 1 [list 2]]]"));
    // ≈ compares structure, while ≡ asks for the same object, so two separately built lists
    // differ.
    Assert.Equal(false, Eval("[≡ [list 1] [list 1]]"));
    Assert.Equal(true, Eval("[string=? \"ab\" \"ab\"]"));
    }

  [Fact]
  public void Vectors()
    {
    Eval("[using \"System.Drawing\"]");
    // 1×3 + 2×4 = 11, and the length of 3,4 is 5.
    Assert.Equal(11.0, Eval("[dot [new Point 1 2] [new Point 3 4]]"));
    Assert.Equal(5.0, Eval("[magnitude [new Point 3 4]]"));
    PointF p = (PointF) Eval("[rotate-vector-degrees [new Point 1 0] 90]");
    // Rotating 1,0 by 90 degrees gives 0,1 up to rounding, so Y is compared to 5 digits.
    Assert.Equal(1.0, p.Y, 5);
    }

  [Fact]
  public void DotNetAndReflection()
    {
    Eval("[using \"System.Text\" \"System.Drawing\"]");
    Assert.IsType<System.Text.StringBuilder>(Eval("[new StringBuilder]"));
    Assert.Equal("ab", Eval("[[invoke [new StringBuilder \"a\"] \"Append\" \"b\"].ToString]"));
    Assert.Equal(typeof(int), Eval("[type-of 1]"));
    Assert.Equal(true, Eval("[is? \"s\" [type-named \"System.String\"]]"));
    // property-of returns a procedure that reads Length from its argument: "ab" gives 2.
    Assert.Equal(2, Eval("[[property-of String \"Length\"] \"ab\"]"));
    Assert.Equal("[x]", Print(Eval("[arglist [x → x]]")));
    Assert.Equal(Math.PI, Eval("[static-field Math \"PI\"]"));
    }

  [Fact]
  public void WrongArgumentTypesNameTheArgument()
    {
    ArgumentTypeException e = Assert.Throws<ArgumentTypeException>(() => Eval("[length 5]"));
    // The reported names are the builtins' parameter names: list for length, and b for the second
    // argument of <.
    Assert.Equal("list", e.ParamName);
    e = Assert.Throws<ArgumentTypeException>(() => Eval("[< 1 \"2\"]"));
    Assert.Equal("b", e.ParamName);
    }
  }
}
