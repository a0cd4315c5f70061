using System;
using System.Collections;

namespace Meta
{
/// <summary>
/// Turns read data into expressions. The base parser resolves symbols to global variables and
/// hands forms to the parser bound to their first element, or to the arrow standing after it.
/// </summary>
public class Parser
  {
  /// <summary>
  /// Symbol to GlobalVariable, shared by every parser.
  /// </summary>
  public static Hashtable globalEnvironment = new Hashtable();
  public static Parser defaultParser = new Parser();

  public static Hashtable GlobalEnvironment
    { get { return globalEnvironment; } }

  /// <summary>
  /// The global variable for sym, made on first use.
  /// </summary>
  public static GlobalVariable GetGlobal(Symbol sym)
    {
    GlobalVariable v = (GlobalVariable) globalEnvironment[sym];
    if (v == null)
      globalEnvironment[sym] = v = new GlobalVariable(sym);
    return v;
    }

  public static void DefineB(string name, object value)
    {
    GlobalVariable v = GetGlobal(Symbol.Intern(name));
    v.SetValueB(value, null);
    Procedure p = value as Procedure;
    if (v.documentation == null && p != null) v.documentation = p.Documentation;
    }

  public static void DefineWithDoc(string name, object value, string doc)
    {
    DefineB(name, value);
    GetGlobal(Symbol.Intern(name)).documentation = doc;
    }

  /// <summary>
  /// The value bound to name, or null when it has none; no symbol or variable is made.
  /// </summary>
  public static object CheckBinding(string name)
    {
    Symbol sym = (name == null) ? null : Symbol.MaybeIntern(name);
    GlobalVariable v = (sym == null) ? null : (GlobalVariable) globalEnvironment[sym];
    return (v != null && v.definedP) ? v.value : null;
    }

  public static Procedure CheckFbinding(string name)
    { return CheckBinding(name) as Procedure; }

  public virtual object IndentStyle
    { get { return null; } }

  public virtual object[] Arglist
    { get { return new object[0]; } }

  public Expression Parse(object tuple)
    { return Parse(tuple, this); }

  public Expression Lookup(Symbol name)
    { return Parse(name, this); }

  public virtual Expression Parse(object tuple, Parser subparser)
    {
    if (tuple is Symbol)
      return GetGlobal((Symbol) tuple);
    object[] form = tuple as object[];
    if (form == null || form.Length == 0)
      return new Constant(tuple);
    Parser special = null;
    for (int i = 1; i < form.Length && special == null; i++)
      if (form[i] == Symbol.assignmentArrow || form[i] == Symbol.lambdaArrow)
        special = CheckBinding(((Symbol) form[i]).name) as Parser;
    if (special == null && form[0] is Symbol)
      special = subparser.Lookup((Symbol) form[0]) is GlobalVariable
        ? CheckBinding(((Symbol) form[0]).name) as Parser : null;
    if (special != null)
      return special.Parse(form, subparser);
    Expression[] args = new Expression[form.Length - 1];
    for (int i = 0; i < args.Length; i++)
      args[i] = subparser.Parse(form[i + 1], subparser);
    return ApplicationConstructor.MakeApplication(subparser.Parse(form[0], subparser), args);
    }

  /// <summary>
  /// A max of 0 sets no upper bound.
  /// </summary>
  public void CheckLength(object[] expression, int min, int max)
    {
    if (expression.Length < min || (max > 0 && expression.Length > max))
      throw new SyntaxError("Wrong number of elements in " + TupleWriter.WriteToString(expression[0]) + " form", expression);
    }
  }
}
