/*
 * Defines built-in procedures for the Meta Lisp interpreter and registers them under their global
 * names. Each one is a small class: Call, or Apply for the curry procedures, checks the argument
 * types where it needs to, casts the arguments and either computes the result directly or hands
 * off to helpers such as Utilities, Inspector or the parser. Arglist and Documentation describe
 * each procedure's parameters and purpose. Builtins.Initialize binds every procedure to its name
 * through Parser.DefineB, giving each constructor the interned symbol of that same name. Compiler
 * is an abstract code generator with one Emit method per expression kind and a table, keyed by
 * global variable, of which globals count as primitives.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using Meta;

namespace Meta
{
// for basic prims
   public class PrimitiveProcedureCurry : ApplyInterfaceProcedure
     { public PrimitiveProcedureCurry(object nameArg) { name = nameArg; }
       /// <summary>
       /// Apply receives all arguments in one array rather than as separate parameters, so any
       /// number of args can follow the procedure. Element 0 is cast straight to Procedure without
       /// an ArgumentTypeException check, so a non-procedure raises InvalidCastException, and an
       /// empty array raises IndexOutOfRangeException. For [curry f 1 2], procAndArgs is [f, 1, 2];
       /// f and WithoutPrefix(procAndArgs, 1) go to LeftCurriedProcedure.
       /// </summary>
       public override object Apply (object[] procAndArgs)
        { return new LeftCurriedProcedure((Procedure)procAndArgs[0],
				      SequenceUtils.WithoutPrefix(procAndArgs,1));
        }
       /// <summary>
       /// A new array is built on every get, so a caller that changes the returned array does not
       /// change later results. The third symbol, "...", marks that any number of args may follow.
       /// </summary>
       public override object[] Arglist
         { get { object[] temp = new  object[3];
		 temp[0] = Symbol.Intern("procedure");
		 temp[1] = Symbol.Intern("args");
		 temp[2] = Symbol.Intern("...");
		 return temp;
               }
         }
       public override string Documentation
         { get { return  "Makes a procedure that calls procedure with its own arguments followed by args"; } }
     }

 public class PrimitiveProcedureCurryRight : ApplyInterfaceProcedure
     { public PrimitiveProcedureCurryRight(object nameArg) { name = nameArg; }
       /// <summary>
       /// Same argument handling as curry, including the unchecked cast of element 0; the only
       /// difference is that it builds a RightCurriedProcedure.
       /// </summary>
       public override object Apply (object[] procAndArgs)
        { return new RightCurriedProcedure((Procedure)procAndArgs[0],
				      SequenceUtils.WithoutPrefix(procAndArgs,1));
        }
       public override object[] Arglist
         { get { object[] temp = new  object[3];
		 temp[0] = Symbol.Intern("procedure");
		 temp[1] = Symbol.Intern("args");
		 temp[2] = Symbol.Intern("...");
		 return temp;
               }
         }
       public override string Documentation
         { get { return  "Makes a procedure that calls procedure with args followed by its own arguments"; } }
     }

 //#some more primitive procedures#

public class PrimitiveProcedureInspect : CallInterfaceProcedure
{ public PrimitiveProcedureInspect(object nameArg) { name = nameArg; }

  /// <summary>
  /// There is no type check, so any object, including null, goes to Inspector.Inspect. The
  /// primitive returns null whatever the inspector does, so it is called for its effect.
  /// </summary>
  public override object Call(object ob_arg)
{ 
{ object ob = ob_arg;
  Inspector.Inspect(ob);
  return null;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("ob");
 return temp;} } 
 public override string Documentation 
 { get { return  "Runs the inspector on object"; } } 
}

public class PrimitiveProcedureSymbol2string : CallInterfaceProcedure
{ public PrimitiveProcedureSymbol2string(object nameArg) { name = nameArg; }

  /// <summary>
  /// The type check comes before the cast so that a wrong argument produces an
  /// ArgumentTypeException naming "sym", the same name Arglist reports, instead of an
  /// InvalidCastException. A null argument fails the is test and is rejected the same way.
  /// </summary>
  public override object Call(object sym_arg)
{ if (!(sym_arg is Symbol)) throw new ArgumentTypeException("sym",sym_arg,typeof (Symbol));

{ Symbol sym = (Symbol)sym_arg;
  return (sym.name);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("sym");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns the name of the symbol as a string"; } } 
}

public class PrimitiveProcedureString2symbol : CallInterfaceProcedure
{ public PrimitiveProcedureString2symbol(object nameArg) { name = nameArg; }

  /// <summary>
  /// Null and non-string arguments are rejected before the cast, so Symbol.Intern only ever
  /// receives a String.
  /// </summary>
  public override object Call(object name_arg)
{ if (!(name_arg is String)) throw new ArgumentTypeException("name",name_arg,typeof (String));

{ String name = (String)name_arg;
  return Symbol.Intern(name);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("name");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns a symbol with the specified name"; } } 
}

public class PrimitiveProcedureStringify : CallInterfaceProcedure
{ public PrimitiveProcedureStringify(object nameArg) { name = nameArg; }

  /// <summary>
  /// No up-front type check is done here because two types are accepted. The branches below return
  /// a string argument as the same object and turn a symbol into its name field.
  /// </summary>
  public override object Call(object stringOrSymbol_arg)
{ 
{ object stringOrSymbol = stringOrSymbol_arg;
  if (stringOrSymbol is String)
     return stringOrSymbol;
  else if (stringOrSymbol is Symbol)
     return ((Symbol)stringOrSymbol).name;
  else
     throw new Exception("The argument to stringify must be a string or a symbol");
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("string-or-symbol");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns the symbol's name as a string, or just the string"; } } 
}

public class PrimitiveProcedureRandomInteger : CallInterfaceProcedure
{ public PrimitiveProcedureRandomInteger(object nameArg) { name = nameArg; }

  public override object Call(object low_arg, object high_arg)
{ 
{ object low = low_arg;
  object high = high_arg;
  // The (int) casts unbox, so low and high must be boxed ints exactly. A boxed double, long or
  // short throws InvalidCastException, because no ArgumentTypeException check precedes them.
  return Utils.randomGenerator.Next((int) low, (int)high);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[2];
 temp[0] = Symbol.Intern("low");
 temp[1] = Symbol.Intern("high");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns a random whole number between low and high"; } } 
}

public class PrimitiveProcedureRandomFloat : CallInterfaceProcedure
{ public PrimitiveProcedureRandomFloat(object nameArg) { name = nameArg; }

  public override object Call(object low_arg, object high_arg)
{ 
{ object low = low_arg;
  object high = high_arg;
  double lowAsDouble = Convert.ToDouble(low);
  // The result scales a fraction into the span and then shifts it. With low 2, high 10 and a
  // fraction of 0.25, the result is 0.25 * (10 - 2) + 2 = 4.0. If high is below low, the span is
  // negative and the result falls between high and low.
  return (Utils.randomGenerator.NextDouble() * (Convert.ToDouble(high) - lowAsDouble)) + lowAsDouble;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[2];
 temp[0] = Symbol.Intern("low");
 temp[1] = Symbol.Intern("high");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns a random number, possible fractional, between low and high"; } } 
}

public class PrimitiveProcedureShuffle : CallInterfaceProcedure
{ public PrimitiveProcedureShuffle(object nameArg) { name = nameArg; }

  public override object Call(object list_arg)
{ 
{ object list = list_arg;
  // The cast needs an actual object[]; any other list type, such as an ArrayList, throws
  // InvalidCastException.
  object[] array = (object[])list;
  int count = array.Length;
  // The positions are shuffled, not the elements, and then used to copy elements into a new array.
  // The caller's array is never reordered.
  object[] indexes = new object[count];
  for (int i = 0; i < count; i++)
        indexes[i] = i;
  // An implementation of Knuth shuffle (see http://en.wikipedia.org/wiki/Knuth_shuffle)
  for (int i = count - 1; i >= 0; i--)
     { int j = Utils.randomGenerator.Next(0, i + 1);
       object temp = indexes[i];
       indexes[i] = indexes[j];
       indexes[j] = temp;
     }
  // The same array is reused to hold the results. Each slot's index is read before that slot is
  // overwritten, and the values come from the untouched input array. With input [a, b, c] and
  // shuffled indexes [2, 0, 1], the result is [c, a, b].
  for (int i = 0; i < count; i++)
      indexes[i] = array[(int) indexes[i]];
  // An empty input skips every loop and yields a new empty array.
  return indexes;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("list");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns list with its elements randomly rearranged"; } } 
}

public class PrimitiveProcedureEval : CallInterfaceProcedure
{ public PrimitiveProcedureEval(object nameArg) { name = nameArg; }

  public override object Call(object expression_arg)
{ 
{ object expression = expression_arg;
  // The expression is first turned into an executable form by the default parser, which is also
  // passed in as the parser to use. Eval then gets a null environment, so the code runs without
  // any caller's local bindings.
  return (Parser.defaultParser.Parse(expression,Parser.defaultParser)).Eval(null);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("expression");
 return temp;} } 
 public override string Documentation 
 { get { return  "Run the code represented by the list"; } } 
}

public class PrimitiveProcedureBreak : CallInterfaceProcedure
{ public PrimitiveProcedureBreak(object nameArg) { name = nameArg; }

  public override object Call()
{ 
{ TopLevel.BreakPoint(null,null);
  return null;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[0];
;
 return temp;} } 
 public override string Documentation 
 { get { return  "Temporarily stops the program and enters the debugger."; } } 
}

public class PrimitiveProcedureUnwindProtect : CallInterfaceProcedure
{ public PrimitiveProcedureUnwindProtect(object nameArg) { name = nameArg; }

  /// <summary>
  /// The two checks run in order, so when both arguments are wrong only the thunk is reported.
  /// </summary>
  public override object Call(object thunk_arg, object cleanupThunk_arg)
{ if (!(thunk_arg is Procedure)) throw new ArgumentTypeException("thunk",thunk_arg,typeof (Procedure));
  if (!(cleanupThunk_arg is Procedure)) throw new ArgumentTypeException("cleanup-thunk",cleanupThunk_arg,typeof (Procedure));

{ Procedure thunk = (Procedure)thunk_arg;
  Procedure cleanupThunk = (Procedure)cleanupThunk_arg;
  // Both the normal run and the cleanup are handled by Utilities.UnwindProtect. Its return value
  // passes through unchanged.
  return Utilities.UnwindProtect(thunk,cleanupThunk);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[2];
 temp[0] = Symbol.Intern("thunk");
 temp[1] = Symbol.Intern("cleanup-thunk");
 return temp;} } 
 public override string Documentation 
 { get { return  "Runs thunk, guaranteeing that cleanup-thunk will be run, even if an error occurs"; } } 
}

public class PrimitiveProcedureIgnoreErrors : CallInterfaceProcedure
{ public PrimitiveProcedureIgnoreErrors(object nameArg) { name = nameArg; }

  /// <summary>
  /// Only the argument type is checked here; running the thunk and handling its errors are left to
  /// Utilities.IgnoreErrors, whose result is returned unchanged.
  /// </summary>
  public override object Call(object thunk_arg)
{ if (!(thunk_arg is Procedure)) throw new ArgumentTypeException("thunk",thunk_arg,typeof (Procedure));

{ Procedure thunk = (Procedure)thunk_arg;
  return Utilities.IgnoreErrors(thunk);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("thunk");
 return temp;} } 
 public override string Documentation 
 { get { return  "Runs thunk, returning either its value or the exception object it threw"; } } 
}

public class PrimitiveProcedureCatch : CallInterfaceProcedure
{ public PrimitiveProcedureCatch(object nameArg) { name = nameArg; }

  /// <summary>
  /// The checks run in parameter order, and the first failure is the one reported. exception-type
  /// must be a System.Type object, so a symbol or string naming a type is rejected.
  /// </summary>
  public override object Call(object thunk_arg, object exceptionType_arg, object exceptionHandler_arg)
{ if (!(thunk_arg is Procedure)) throw new ArgumentTypeException("thunk",thunk_arg,typeof (Procedure));
  if (!(exceptionType_arg is Type)) throw new ArgumentTypeException("exception-type",exceptionType_arg,typeof (Type));
  if (!(exceptionHandler_arg is Procedure)) throw new ArgumentTypeException("exception-handler",exceptionHandler_arg,typeof (Procedure));

{ Procedure thunk = (Procedure)thunk_arg;
  Type exceptionType = (Type)exceptionType_arg;
  Procedure exceptionHandler = (Procedure)exceptionHandler_arg;
  // Matching thrown exceptions against exceptionType and calling the handler happen in
  // Utilities.Catch. This method adds only the type checks above.
  return Utilities.Catch(thunk,exceptionType,exceptionHandler);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[3];
 temp[0] = Symbol.Intern("thunk");
 temp[1] = Symbol.Intern("exception-type");
 temp[2] = Symbol.Intern("exception-handler");
 return temp;} } 
 public override string Documentation 
 { get { return  "Runs thunk, trapping any exceptions of the specified type and passing them to exception-handler"; } } 
}

public class PrimitiveProcedureWithEscape : CallInterfaceProcedure
{ public PrimitiveProcedureWithEscape(object nameArg) { name = nameArg; }

  public override object Call(object procedureArg0_arg)
{ if (!(procedureArg0_arg is Procedure)) throw new ArgumentTypeException("procedure-arg-0",procedureArg0_arg,typeof (Procedure));

{ Procedure procedureArg0 = (Procedure)procedureArg0_arg;
  // The procedure is checked and then passed to Utilities.WithEscape, which builds the escape and
  // makes the call.
  return Utilities.WithEscape(procedureArg0);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("procedure-arg-0");
 return temp;} } 
 public override string Documentation 
 { get { return  "Calls procedure with an escape as an argument.  The escape is a procedure that when called, causes control to return to with-escape."; } } 
}

/// <summary>
/// The test and the value that failed it are kept in public fields, so a catch handler given this
/// type can read which check failed and on what. Message is overridden with a fixed string and does
/// not include either value.
/// </summary>
public class CheckFailed: Exception
{public Procedure test;
 public object value;
 public CheckFailed(Procedure testArg, object valueArg)
      { test = testArg;
	value = valueArg;
      }
public override string Message
   { get { return "The test valued of the value";}
   }
}

public class PrimitiveProcedureCheck : CallInterfaceProcedure
{ public PrimitiveProcedureCheck(object nameArg) { name = nameArg; }

  public override object Call(object test_arg, object value_arg)
{ if (!(test_arg is Procedure)) throw new ArgumentTypeException("test",test_arg,typeof (Procedure));

{ Procedure test = (Procedure)test_arg;
  object value = value_arg;
  // The test's result is unboxed to bool. A test that returns null raises NullReferenceException
  // and any other non-bool raises InvalidCastException, in both cases before CheckFailed is
  // reached.
  if (!(bool)(test.Call(value)))
     throw new CheckFailed(test,value);
  // The value comes back unchanged on success, so a check can wrap an expression without altering
  // what it produces.
  return value;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[2];
 temp[0] = Symbol.Intern("test");
 temp[1] = Symbol.Intern("value");
 return temp;} } 
 public override string Documentation 
 { get { return  "Returns value, but issues error if [test value] is false."; } } 
}

public class PrimitiveProcedureThrow : CallInterfaceProcedure
{ public PrimitiveProcedureThrow(object nameArg) { name = nameArg; }

  public override object Call(object exception_arg)
{ if (!(exception_arg is Exception)) throw new ArgumentTypeException("exception",exception_arg,typeof (Exception));

{ Exception exception = (Exception)exception_arg;
  // The given exception object is thrown as is, so handlers see its own type and message. Because
  // every path throws, the method needs no return statement.
  throw exception;}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("exception");
 return temp;} } 
 public override string Documentation 
 { get { return  "Signals the specified exception/error"; } } 
}

public class PrimitiveProcedureIntegerP : CallInterfaceProcedure
{ public PrimitiveProcedureIntegerP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Only a boxed int passes; long, short, byte and floating-point values give false. As with every
  // predicate here, null fails the is test and gives false.
  return (x is int);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is an integer"; } } 
}

public class PrimitiveProcedureFloatingPointP : CallInterfaceProcedure
{ public PrimitiveProcedureFloatingPointP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Both double and float count, but decimal does not, and neither does an integral type.
  return (x is double || x is float);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a floating-point number"; } } 
}

public class PrimitiveProcedureNumberP : CallInterfaceProcedure
{ public PrimitiveProcedureNumberP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // The numeric test is left to Utilities.IsNumber rather than combining the two type tests above.
  return (Utilities.IsNumber(x));
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a number"; } } 
}

public class PrimitiveProcedureStringP : CallInterfaceProcedure
{ public PrimitiveProcedureStringP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Only String objects pass; a char or a symbol gives false even when it looks like text.
  return (x is String);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a string"; } } 
}

public class PrimitiveProcedureListP : CallInterfaceProcedure
{ public PrimitiveProcedureListP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Any IList passes, including arrays such as the object[] results of shuffle and ArrayList
  // instances; a String is not an IList and gives false.
  return x is IList;
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a list"; } } 
}

public class PrimitiveProcedureSymbolP : CallInterfaceProcedure
{ public PrimitiveProcedureSymbolP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Only Symbol instances pass; a string with the same name gives false.
  return (x is Symbol);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a symbol"; } } 
}

public class PrimitiveProcedureProcedureP : CallInterfaceProcedure
{ public PrimitiveProcedureProcedureP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Any Procedure passes, including the curried procedures built by curry and curry-right.
  return (x is Procedure);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a procedure"; } } 
}

public class PrimitiveProcedureBooleanP : CallInterfaceProcedure
{ public PrimitiveProcedureBooleanP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Only boxed bool values pass; there is no truthiness, so 0, null and empty lists give false.
  return (x is bool);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a Boolean (true or false)"; } } 
}

public class PrimitiveProcedureCharacterP : CallInterfaceProcedure
{ public PrimitiveProcedureCharacterP(object nameArg) { name = nameArg; }

  public override object Call(object x_arg)
{ 
{ object x = x_arg;
  // Only a boxed char passes; a one-character string gives false.
  return (x is char);
}
 } 
 public override object[] Arglist 
 { get { object[] temp = new object[1];
 temp[0] = Symbol.Intern("x");
 return temp;} } 
 public override string Documentation 
 { get { return  "True if x is a character"; } } 
}

 //#end of some primitive procedures#
public abstract class Builtins
  { public static void Initialize()
    { Parser.DefineB("character?",new PrimitiveProcedureCharacterP(Symbol.Intern("character?")));
      // Every DefineB call gives a name string and a new procedure built with Symbol.Intern of
      // that same string, so the name a procedure carries matches the name it is bound to. Adding
      // a primitive means adding one such line in the same form.
      Parser.DefineB("boolean?",new PrimitiveProcedureBooleanP(Symbol.Intern("boolean?")));
      Parser.DefineB("procedure?",new PrimitiveProcedureProcedureP(Symbol.Intern("procedure?")));
      Parser.DefineB("symbol?",new PrimitiveProcedureSymbolP(Symbol.Intern("symbol?")));
      Parser.DefineB("list?",new PrimitiveProcedureListP(Symbol.Intern("list?")));
      Parser.DefineB("string?",new PrimitiveProcedureStringP(Symbol.Intern("string?")));
      Parser.DefineB("number?",new PrimitiveProcedureNumberP(Symbol.Intern("number?")));
      Parser.DefineB("floating-point?",new PrimitiveProcedureFloatingPointP(Symbol.Intern("floating-point?")));
      Parser.DefineB("integer?",new PrimitiveProcedureIntegerP(Symbol.Intern("integer?")));
      Parser.DefineB("throw",new PrimitiveProcedureThrow(Symbol.Intern("throw")));
      Parser.DefineB("check",new PrimitiveProcedureCheck(Symbol.Intern("check")));
      Parser.DefineB("with-escape",new PrimitiveProcedureWithEscape(Symbol.Intern("with-escape")));
      Parser.DefineB("catch",new PrimitiveProcedureCatch(Symbol.Intern("catch")));
      Parser.DefineB("ignore-errors",new PrimitiveProcedureIgnoreErrors(Symbol.Intern("ignore-errors")));
      Parser.DefineB("unwind-protect",new PrimitiveProcedureUnwindProtect(Symbol.Intern("unwind-protect")));
      Parser.DefineB("break",new PrimitiveProcedureBreak(Symbol.Intern("break")));
      Parser.DefineB("eval",new PrimitiveProcedureEval(Symbol.Intern("eval")));
      Parser.DefineB("shuffle",new PrimitiveProcedureShuffle(Symbol.Intern("shuffle")));
      Parser.DefineB("random-float",new PrimitiveProcedureRandomFloat(Symbol.Intern("random-float")));
      Parser.DefineB("random-integer",new PrimitiveProcedureRandomInteger(Symbol.Intern("random-integer")));
      Parser.DefineB("stringify",new PrimitiveProcedureStringify(Symbol.Intern("stringify")));
      Parser.DefineB("string->symbol",new PrimitiveProcedureString2symbol(Symbol.Intern("string->symbol")));
      Parser.DefineB("symbol->string",new PrimitiveProcedureSymbol2string(Symbol.Intern("symbol->string")));
      Parser.DefineB("inspect",new PrimitiveProcedureInspect(Symbol.Intern("inspect")));
      Parser.DefineB("curry-right",new PrimitiveProcedureCurryRight(Symbol.Intern("curry-right")));
      Parser.DefineB("curry",new PrimitiveProcedureCurry(Symbol.Intern("curry")));
      Parser.DefineB("apply",new PrimitiveProcedureApply(Symbol.Intern("apply")));
      Parser.DefineB("count",new PrimitiveProcedureCount(Symbol.Intern("count")));
      Parser.DefineB("contains?",new PrimitiveProcedureContainsP(Symbol.Intern("contains?")));
      Parser.DefineB("assoc",new PrimitiveProcedureAssoc(Symbol.Intern("assoc")));
      Parser.DefineB("every",new PrimitiveProcedureEvery(Symbol.Intern("every")));
      Parser.DefineB("any",new PrimitiveProcedureAny(Symbol.Intern("any")));
      Parser.DefineB("list-index",new PrimitiveProcedureListIndex(Symbol.Intern("list-index")));
      Parser.DefineB("find",new PrimitiveProcedureFind(Symbol.Intern("find")));
      Parser.DefineB("filter",new PrimitiveProcedureFilter(Symbol.Intern("filter")));
      Parser.DefineB("fold",new PrimitiveProcedureFold(Symbol.Intern("fold")));
      Parser.DefineB("sublist",new PrimitiveProcedureSublist(Symbol.Intern("sublist")));
      Parser.DefineB("concat",new PrimitiveProcedureConcat(Symbol.Intern("concat")));
      Parser.DefineB("append",new PrimitiveProcedureAppend(Symbol.Intern("append")));
      Parser.DefineB("cons",new PrimitiveProcedureCons(Symbol.Intern("cons")));
      Parser.DefineB("empty?",new PrimitiveProcedureEmptyP(Symbol.Intern("empty?")));
      Parser.DefineB("rest",new PrimitiveProcedureRest(Symbol.Intern("rest")));
      Parser.DefineB("tenth",new PrimitiveProcedureTenth(Symbol.Intern("tenth")));
      Parser.DefineB("ninth",new PrimitiveProcedureNinth(Symbol.Intern("ninth")));
      Parser.DefineB("eigth",new PrimitiveProcedureEigth(Symbol.Intern("eigth")));
      Parser.DefineB("seventh",new PrimitiveProcedureSeventh(Symbol.Intern("seventh")));
      Parser.DefineB("sixth",new PrimitiveProcedureSixth(Symbol.Intern("sixth")));
      Parser.DefineB("fifth",new PrimitiveProcedureFifth(Symbol.Intern("fifth")));
      Parser.DefineB("fourth",new PrimitiveProcedureFourth(Symbol.Intern("fourth")));
      Parser.DefineB("third",new PrimitiveProcedureThird(Symbol.Intern("third")));
      Parser.DefineB("second",new PrimitiveProcedureSecond(Symbol.Intern("second")));
      Parser.DefineB("first",new PrimitiveProcedureFirst(Symbol.Intern("first")));
      Parser.DefineB("get",new PrimitiveProcedureGet(Symbol.Intern("get")));
      Parser.DefineB("length",new PrimitiveProcedureLength(Symbol.Intern("length")));
      Parser.DefineB("iterated",new PrimitiveProcedureIterated(Symbol.Intern("iterated")));
      Parser.DefineB("up-to",new PrimitiveProcedureUpTo(Symbol.Intern("up-to")));
      Parser.DefineB("for-each",new PrimitiveProcedureForEach(Symbol.Intern("for-each")));
      Parser.DefineB("map",new PrimitiveProcedureMap(Symbol.Intern("map")));
      Parser.DefineB("list",new PrimitiveProcedureList(Symbol.Intern("list")));
      Parser.DefineB("static-field",new PrimitiveProcedureStaticField(Symbol.Intern("static-field")));
      Parser.DefineB("field",new PrimitiveProcedureField(Symbol.Intern("field")));
      Parser.DefineB("invoke-static",new PrimitiveProcedureInvokeStatic(Symbol.Intern("invoke-static")));
      Parser.DefineB("invoke",new PrimitiveProcedureInvoke(Symbol.Intern("invoke")));
      Parser.DefineB("new",new PrimitiveProcedureNew(Symbol.Intern("new")));
      Parser.DefineB("apropos",new PrimitiveProcedureApropos(Symbol.Intern("apropos")));
      Parser.DefineB("type-named",new PrimitiveProcedureTypeNamed(Symbol.Intern("type-named")));
      Parser.DefineB("using",new PrimitiveProcedureUsing(Symbol.Intern("using")));
      Parser.DefineB("is?",new PrimitiveProcedureIsP(Symbol.Intern("is?")));
      Parser.DefineB("even?",new PrimitiveProcedureEvenP(Symbol.Intern("even?")));
      Parser.DefineB("odd?",new PrimitiveProcedureOddP(Symbol.Intern("odd?")));
      Parser.DefineB("mod",new PrimitiveProcedureMod(Symbol.Intern("mod")));
      Parser.DefineB("min",new PrimitiveProcedureMin(Symbol.Intern("min")));
      Parser.DefineB("max",new PrimitiveProcedureMax(Symbol.Intern("max")));
      Parser.DefineB("abs",new PrimitiveProcedureAbs(Symbol.Intern("abs")));
      Parser.DefineB("tree-equivalent?",new PrimitiveProcedureTreeEquivalentP(Symbol.Intern("tree-equivalent?")));
      Parser.DefineB("not-=",new PrimitiveProcedureNotEQ(Symbol.Intern("not-=")));
      Parser.DefineB("=",new PrimitiveProcedureEQ(Symbol.Intern("=")));
      Parser.DefineB("sqrt",new PrimitiveProcedureSqrt(Symbol.Intern("sqrt")));
      Parser.DefineB("power",new PrimitiveProcedurePower(Symbol.Intern("power")));
      Parser.DefineB("log",new PrimitiveProcedureLog(Symbol.Intern("log")));
      Parser.DefineB("exp",new PrimitiveProcedureExp(Symbol.Intern("exp")));
      Parser.DefineB("ceiling",new PrimitiveProcedureCeiling(Symbol.Intern("ceiling")));
      Parser.DefineB("floor",new PrimitiveProcedureFloor(Symbol.Intern("floor")));
      Parser.DefineB("round",new PrimitiveProcedureRound(Symbol.Intern("round")));
      Parser.DefineB("tanh",new PrimitiveProcedureTanh(Symbol.Intern("tanh")));
      Parser.DefineB("cosh",new PrimitiveProcedureCosh(Symbol.Intern("cosh")));
      Parser.DefineB("sinh",new PrimitiveProcedureSinh(Symbol.Intern("sinh")));
      Parser.DefineB("atan",new PrimitiveProcedureAtan(Symbol.Intern("atan")));
      Parser.DefineB("acos",new PrimitiveProcedureAcos(Symbol.Intern("acos")));
      Parser.DefineB("asin",new PrimitiveProcedureAsin(Symbol.Intern("asin")));
      Parser.DefineB("tan",new PrimitiveProcedureTan(Symbol.Intern("tan")));
      Parser.DefineB("cos",new PrimitiveProcedureCos(Symbol.Intern("cos")));
      Parser.DefineB("sin",new PrimitiveProcedureSin(Symbol.Intern("sin")));
      Parser.DefineB("index-of",new PrimitiveProcedureIndexOf(Symbol.Intern("index-of")));
      Parser.DefineB("suffix",new PrimitiveProcedureSuffix(Symbol.Intern("suffix")));
      Parser.DefineB("prefix",new PrimitiveProcedurePrefix(Symbol.Intern("prefix")));
      Parser.DefineB("without-suffix",new PrimitiveProcedureWithoutSuffix(Symbol.Intern("without-suffix")));
      Parser.DefineB("without-prefix",new PrimitiveProcedureWithoutPrefix(Symbol.Intern("without-prefix")));
      Parser.DefineB("method-of",new PrimitiveProcedureMethodOf(Symbol.Intern("method-of")));
      Parser.DefineB("property-of",new PrimitiveProcedurePropertyOf(Symbol.Intern("property-of")));
      Parser.DefineB("field-of",new PrimitiveProcedureFieldOf(Symbol.Intern("field-of")));
      Parser.DefineB("arglist",new PrimitiveProcedureArglist(Symbol.Intern("arglist")));
      Parser.DefineB("bitwise-not",new PrimitiveProcedureBitwiseNot(Symbol.Intern("bitwise-not")));
      Parser.DefineB("bitwise-or",new PrimitiveProcedureBitwiseOr(Symbol.Intern("bitwise-or")));
      Parser.DefineB("bitwise-and",new PrimitiveProcedureBitwiseAnd(Symbol.Intern("bitwise-and")));
      Parser.DefineB("type-of",new PrimitiveProcedureTypeOf(Symbol.Intern("type-of")));
      Parser.DefineB("not",new PrimitiveProcedureNot(Symbol.Intern("not")));
      Parser.DefineB(">=",new PrimitiveProcedure2EQ(Symbol.Intern(">=")));
      Parser.DefineB("<=",new PrimitiveProcedureLTEQ(Symbol.Intern("<=")));
      Parser.DefineB("<",new PrimitiveProcedureLT(Symbol.Intern("<")));
      Parser.DefineB(">",new PrimitiveProcedure2(Symbol.Intern(">")));
      Parser.DefineB("string=?",new PrimitiveProcedureStringEQP(Symbol.Intern("string=?")));
      Parser.DefineB("eq?",new PrimitiveProcedureEqP(Symbol.Intern("eq?")));
      Parser.DefineB("rotate-vector-degrees",new PrimitiveProcedureRotateVectorDegrees(Symbol.Intern("rotate-vector-degrees")));
      Parser.DefineB("rotate-vector",new PrimitiveProcedureRotateVector(Symbol.Intern("rotate-vector")));
      Parser.DefineB("unit-vector-perpendicular",new PrimitiveProcedureUnitVectorPerpendicular(Symbol.Intern("unit-vector-perpendicular")));
      Parser.DefineB("unit-vector",new PrimitiveProcedureUnitVector(Symbol.Intern("unit-vector")));
      Parser.DefineB("magnitude",new PrimitiveProcedureMagnitude(Symbol.Intern("magnitude")));
      Parser.DefineB("dot",new PrimitiveProcedureDot(Symbol.Intern("dot")));
    }
  }

/// <summary>
/// Subclasses produce code by implementing one Emit method per expression kind. The env argument is
/// an untyped object passed through every Emit call, so each subclass decides what it holds.
/// </summary>
public abstract class Compiler
  { public Hashtable primitiveTable;
    /// <summary>
    /// Hashtable's indexer returns null for a missing key, so a global counts as primitive only if
    /// it is present with a non-null entry. Lookups go through Key, so a reference and the variable
    /// it refers to give the same answer.
    /// </summary>
    public bool PrimitiveP(object x)
      { return primitiveTable != null && primitiveTable[Key(x)] != null;
      }
    /// <summary>
    /// The tables are keyed by GlobalVariable, while a simplified expression refers to one through
    /// a GlobalVariableReference.
    /// </summary>
    public static object Key(object x)
      { GlobalVariableReference r = x as GlobalVariableReference;
        // Any other object, including a GlobalVariable itself, is returned unchanged, so it can be
        // used as the key directly.
        return (r == null) ? x : r.variable;
      }
    /// <summary>
    /// A begin expression is compiled just as its body is, with the same env, unless a subclass
    /// overrides this.
    /// </summary>
    public virtual void EmitBegin(BeginExpression b, object env)
      { EmitBody(b.body,env);
      }
    /// <summary>
    /// EmitPrimitiveApplication, declared below next to EmitApplication, gives subclasses a
    /// separate path for calls that PrimitiveP recognises.
    /// </summary>
    public abstract void EmitGlobal(GlobalVariable g, object env);
    public abstract void EmitLocal(LocalVariable l, object env);
    public abstract void EmitConstant(Constant c, object env);
    public abstract void EmitConditional(Conditional c, object env);
    public abstract void EmitBody(Expression[] b, object env);
    public abstract void EmitVariableAssignment(VariableAssignment a, object env);
    public abstract void EmitApplication(Application a, object env);
    public abstract void EmitPrimitiveApplication(Application a, object env);
    public abstract void EmitWith(Application a, object env);
    public abstract void EmitLambda(LambdaExpression l, object env);
    /// <summary>
    /// Definitions are rejected by default, so a subclass must override this before code containing
    /// a definition can be compiled.
    /// </summary>
    public virtual void EmitDefinition(Definition d, object env)
      { throw new Exception("Can't compile definitions");
      }
  }
}
