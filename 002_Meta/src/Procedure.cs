/*
 * Defines the base for every value the language can call, with fixed-arity Call overloads for zero
 * to ten arguments and an array-taking Apply. Each base Call overload throws
 * ArgumentCountException built from its arguments and Arglist, so a subclass answers only the
 * counts it overrides. CallInterfaceProcedure routes Apply to the Call overload of matching
 * length, and ApplyInterfaceProcedure routes every Call into Apply, so a subclass overrides one
 * side and gets the other. The traced variants record the call on EvalStack around the untraced
 * one and pop it afterwards.
 */
using System;

namespace Meta
{
/// <summary>
/// Anything the language can call. Call takes the arguments one by one, Apply takes them as an
/// array; TracedCall and TracedApply also record the call on the EvalStack for the debugger.
/// </summary>
public abstract class Procedure
  {
  /// <summary>
  /// ToString shows this only when it is a Symbol; any other value, including null, prints as an
  /// empty name.
  /// </summary>
  public object name;
  public bool breakpoint;

  /// <summary>
  /// The one abstract member, so every concrete subclass must supply it, directly or through
  /// CallInterfaceProcedure's switch.
  /// </summary>
  public abstract object Apply(object[] args);
  /// <summary>
  /// Every default overload reports a count mismatch by packing what was actually passed into an
  /// array and pairing it with Arglist, so the error can show both the given and the expected
  /// arguments.
  /// </summary>
  public virtual object Call()
    { throw new ArgumentCountException(new object[0], Arglist); }
  public virtual object Call(object a1)
    { throw new ArgumentCountException(new object[] {a1}, Arglist); }
  public virtual object Call(object a1, object a2)
    { throw new ArgumentCountException(new object[] {a1, a2}, Arglist); }
  public virtual object Call(object a1, object a2, object a3)
    { throw new ArgumentCountException(new object[] {a1, a2, a3}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5, object a6)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5, a6}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5, a6, a7}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5, a6, a7, a8}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5, a6, a7, a8, a9}, Arglist); }
  public virtual object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9, object a10)
    { throw new ArgumentCountException(new object[] {a1, a2, a3, a4, a5, a6, a7, a8, a9, a10}, Arglist); }

  /// <summary>
  /// A frame on EvalStack.argStack holds the argument count, then the arguments; the procedure
  /// is pushed with the frame's start. An exception leaves the frame for the debugger to show.
  /// </summary>
  short EnterFrame(int count)
    {
    // The frame needs one slot for the count plus one per argument, so three arguments take four
    // slots: the count at frame, then the arguments at frame+1 to frame+3. The count never exceeds
    // ten here, so the cast to short cannot overflow.
    short frame = EvalStack.AllocFrame((short) (count + 1));
    EvalStack.argStack[frame] = count;
    // Unlike TracedApply, the stack entry holds the frame's start index rather than an argument
    // array, so readers must look the arguments up in argStack.
    EvalStack.Push(this, frame);
    return frame;
    }

  /// <summary>
  /// The procedure entry was pushed after the frame was allocated, so it is popped first. The
  /// result argument is evaluated before this runs, so if the Call throws, neither pop happens.
  /// </summary>
  static object LeaveFrame(short frame, object result)
    {
    EvalStack.Pop();
    EvalStack.PopFrame(frame);
    return result;
    }
  /// <summary>
  /// Each overload enters a frame, copies its arguments in order into the slots after the count,
  /// then runs the untraced Call of the same arity. If that arity is not overridden,
  /// ArgumentCountException is thrown while the frame is still on the stack.
  /// </summary>
  public object TracedCall()
    { short f = EnterFrame(0);
      return LeaveFrame(f, Call()); }
  public object TracedCall(object a1)
    { short f = EnterFrame(1); EvalStack.argStack[f + 1] = a1;
      return LeaveFrame(f, Call(a1)); }
  public object TracedCall(object a1, object a2)
    { short f = EnterFrame(2); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2;
      return LeaveFrame(f, Call(a1, a2)); }
  public object TracedCall(object a1, object a2, object a3)
    { short f = EnterFrame(3); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3;
      return LeaveFrame(f, Call(a1, a2, a3)); }
  public object TracedCall(object a1, object a2, object a3, object a4)
    { short f = EnterFrame(4); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4;
      return LeaveFrame(f, Call(a1, a2, a3, a4)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5)
    { short f = EnterFrame(5); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5, object a6)
    { short f = EnterFrame(6); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5; EvalStack.argStack[f + 6] = a6;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5, a6)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5, object a6, object a7)
    { short f = EnterFrame(7); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5; EvalStack.argStack[f + 6] = a6; EvalStack.argStack[f + 7] = a7;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5, a6, a7)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8)
    { short f = EnterFrame(8); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5; EvalStack.argStack[f + 6] = a6; EvalStack.argStack[f + 7] = a7; EvalStack.argStack[f + 8] = a8;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5, a6, a7, a8)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9)
    { short f = EnterFrame(9); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5; EvalStack.argStack[f + 6] = a6; EvalStack.argStack[f + 7] = a7; EvalStack.argStack[f + 8] = a8; EvalStack.argStack[f + 9] = a9;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5, a6, a7, a8, a9)); }
  public object TracedCall(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9, object a10)
    { short f = EnterFrame(10); EvalStack.argStack[f + 1] = a1; EvalStack.argStack[f + 2] = a2; EvalStack.argStack[f + 3] = a3; EvalStack.argStack[f + 4] = a4; EvalStack.argStack[f + 5] = a5; EvalStack.argStack[f + 6] = a6; EvalStack.argStack[f + 7] = a7; EvalStack.argStack[f + 8] = a8; EvalStack.argStack[f + 9] = a9; EvalStack.argStack[f + 10] = a10;
      return LeaveFrame(f, Call(a1, a2, a3, a4, a5, a6, a7, a8, a9, a10)); }

  /// <summary>
  /// No argStack frame is built here; the args array itself is pushed. If Apply throws, the Pop is
  /// skipped and the entry stays.
  /// </summary>
  public object TracedApply(object[] args)
    {
    EvalStack.Push(this, args);
    object result = Apply(args);
    EvalStack.Pop();
    return result;
    }

  /// <summary>
  /// The base returns a fresh empty array. Here it is used only to build ArgumentCountException, so
  /// subclasses override it to describe their parameters.
  /// </summary>
  public virtual object[] Arglist
    { get { return new object[0]; } }

  /// <summary>
  /// Null means no documentation; subclasses override it to supply text.
  /// </summary>
  public virtual string Documentation
    { get { return null; } }

  /// <summary>
  /// This requires an exact match: two arguments checked against a count of three throw, and so do
  /// four. It is meant for Apply bodies that take a fixed number of arguments.
  /// </summary>
  public void CheckNargs(object[] args, int count)
    {
    if (args.Length != count)
      throw new ArgumentCountException(args, Arglist);
    }

  public override string ToString()
    { return "[procedure " + (name is Symbol ? ((Symbol) name).name : "") + "]"; }
  }

/// <summary>
/// Subclasses override the Call overloads they take; Apply hands on to them by argument count.
/// </summary>
public abstract class CallInterfaceProcedure : Procedure
  {
  /// <summary>
  /// Arrays of length zero to ten go to the Call overload of that length, which throws from the
  /// base class unless the subclass overrides it. Eleven or more arguments throw here, since no
  /// overload takes more than ten.
  /// </summary>
  public override object Apply(object[] a)
    {
    switch (a.Length)
      {
      case 0: return Call();
      case 1: return Call(a[0]);
      case 2: return Call(a[0], a[1]);
      case 3: return Call(a[0], a[1], a[2]);
      case 4: return Call(a[0], a[1], a[2], a[3]);
      case 5: return Call(a[0], a[1], a[2], a[3], a[4]);
      case 6: return Call(a[0], a[1], a[2], a[3], a[4], a[5]);
      case 7: return Call(a[0], a[1], a[2], a[3], a[4], a[5], a[6]);
      case 8: return Call(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7]);
      case 9: return Call(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8]);
      case 10: return Call(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9]);
      default: throw new ArgumentCountException(a, Arglist);
      }
    }
  }

/// <summary>
/// Subclasses override Apply; each Call packs its arguments for it.
/// </summary>
public abstract class ApplyInterfaceProcedure : Procedure
  {
  /// <summary>
  /// Each overload allocates a fresh array holding exactly the arguments given, so Apply sees the
  /// real count and must handle any length itself, for example with CheckNargs.
  /// </summary>
  public override object Call()
    { return Apply(new object[0]); }
  public override object Call(object a1)
    { return Apply(new object[] {a1}); }
  public override object Call(object a1, object a2)
    { return Apply(new object[] {a1, a2}); }
  public override object Call(object a1, object a2, object a3)
    { return Apply(new object[] {a1, a2, a3}); }
  public override object Call(object a1, object a2, object a3, object a4)
    { return Apply(new object[] {a1, a2, a3, a4}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5)
    { return Apply(new object[] {a1, a2, a3, a4, a5}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5, object a6)
    { return Apply(new object[] {a1, a2, a3, a4, a5, a6}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7)
    { return Apply(new object[] {a1, a2, a3, a4, a5, a6, a7}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8)
    { return Apply(new object[] {a1, a2, a3, a4, a5, a6, a7, a8}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9)
    { return Apply(new object[] {a1, a2, a3, a4, a5, a6, a7, a8, a9}); }
  public override object Call(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9, object a10)
    { return Apply(new object[] {a1, a2, a3, a4, a5, a6, a7, a8, a9, a10}); }
  }

/// <summary>
/// The single helper below builds an object array inline.
/// </summary>
public abstract class ArrayUtil
  {
  /// <summary>
  /// By C# params rules, a call with separate arguments gets a new array holding them, so Array(1,
  /// 2) yields a two-element object[]; passing an existing object[] returns that same array.
  /// </summary>
  public static object[] Array(params object[] elements)
    { return elements; }
  }
}
