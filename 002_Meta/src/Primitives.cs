/*
 * Defines the language's built-in procedures, one class per procedure, grouped into lists,
 * numbers, logic and identity, vectors, and .NET reflection. Each class receives its name in the
 * constructor. It overrides either Call, with fixed arguments, or Apply, with an argument array,
 * and supplies an Arglist and a Documentation string that describe it to the user. Arguments pass
 * through the PrimitiveArgs checks first, so a value of the wrong kind raises
 * ArgumentTypeException naming the argument, not a bare cast failure. Procedures passed in as
 * arguments are run through TracedCall or TracedApply.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Meta
{
/// <summary>
/// Argument checks for the primitives: each raises ArgumentTypeException with the argument's name.
/// </summary>
public abstract class PrimitiveArgs
  {
  /// <summary>
  /// Accepts any value of type T or a subtype. Null never passes, because is gives false for null.
  /// </summary>
  public static T Of<T>(string argName, object value)
    {
    if (!(value is T)) throw new ArgumentTypeException(argName, value, typeof(T));
    return (T) value;
    }

  /// <summary>
  /// Accepts whatever Utilities.IsNumber accepts and widens it to double, so the int 3 comes back
  /// as 3.0.
  /// </summary>
  public static double Number(string argName, object value)
    {
    if (!Utilities.IsNumber(value)) throw new ArgumentTypeException(argName, value, typeof(double));
    return Convert.ToDouble(value);
    }

  /// <summary>
  /// Only a boxed int passes. The double 3.0 or a long 3 is refused, with no rounding or
  /// conversion.
  /// </summary>
  public static int Integer(string argName, object value)
    {
    if (!(value is int)) throw new ArgumentTypeException(argName, value, typeof(int));
    return (int) value;
    }

  /// <summary>
  /// A symbol gives its name, so both the symbol foo and the string "foo" name a member. Any other
  /// value must be a string.
  /// </summary>
  public static string Name(string argName, object value)
    {
    if (value is Symbol) return ((Symbol) value).name;
    return Of<string>(argName, value);
    }

  /// <summary>
  /// Builds the values of Arglist. Each string becomes a symbol, "..." included.
  /// </summary>
  public static object[] Names(params string[] names)
    {
    object[] result = new object[names.Length];
    for (int i = 0; i < names.Length; i++)
      result[i] = Symbol.Intern(names[i]);
    return result;
    }

  /// <summary>
  /// The elements of every list, one after another.
  /// </summary>
  public static object[] Join(IList lists, string argName)
    {
    // Every element of lists must itself be a list. The first one that is not raises an error
    // naming argName, and nothing is returned. [[1 2] [] [3]] gives [1 2 3].
    ArrayList all = new ArrayList();
    foreach (object list in lists)
      all.AddRange(Of<IList>(argName, list));
    return all.ToArray();
    }
  }

//#lists#

public class PrimitiveProcedureList : ApplyInterfaceProcedure
{ public PrimitiveProcedureList(object nameArg) { name = nameArg; }
  /// <summary>
  /// Apply already receives the arguments as an array. The clone keeps the returned list separate
  /// from that argument array.
  /// </summary>
  public override object Apply(object[] elements) { return elements.Clone(); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("element", "..."); } }
  public override string Documentation { get { return "Returns a new list of the elements"; } }
}

public class PrimitiveProcedureLength : CallInterfaceProcedure
{ public PrimitiveProcedureLength(object nameArg) { name = nameArg; }
  /// <summary>
  /// Any IList counts, arrays and ArrayLists alike.
  /// </summary>
  public override object Call(object list_arg) { return PrimitiveArgs.Of<IList>("list", list_arg).Count; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list"); } }
  public override string Documentation { get { return "Returns the number of elements in list"; } }
}

public class PrimitiveProcedureGet : CallInterfaceProcedure
{ public PrimitiveProcedureGet(object nameArg) { name = nameArg; }
  /// <summary>
  /// index goes straight to the list's indexer. A value outside 0 to Count - 1 raises the list's
  /// own exception, not an ArgumentTypeException.
  /// </summary>
  public override object Call(object list_arg, object index_arg)
  { return PrimitiveArgs.Of<IList>("list", list_arg)[PrimitiveArgs.Integer("index", index_arg)]; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "index"); } }
  public override string Documentation { get { return "Returns the element of list at index, counting from 0"; } }
}

/// <summary>
/// first to tenth: the element at a fixed position.
/// </summary>
public abstract class PrimitiveProcedureNth : CallInterfaceProcedure
{ int index;
  /// <summary>
  /// index counts from 0 while Documentation counts from 1. sixth has index 5 and is described as
  /// element number 6.
  /// </summary>
  protected PrimitiveProcedureNth(object nameArg, int indexArg) { name = nameArg; index = indexArg; }
  /// <summary>
  /// A list with no more than index elements fails in the list's indexer.
  /// </summary>
  public override object Call(object list_arg) { return PrimitiveArgs.Of<IList>("list", list_arg)[index]; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list"); } }
  public override string Documentation { get { return "Returns element number " + (index + 1) + " of list"; } }
}
/// <summary>
/// The ten subclasses fix the indexes 0 to 9, in order.
/// </summary>
public class PrimitiveProcedureFirst : PrimitiveProcedureNth { public PrimitiveProcedureFirst(object n) : base(n, 0) {} }
public class PrimitiveProcedureSecond : PrimitiveProcedureNth { public PrimitiveProcedureSecond(object n) : base(n, 1) {} }
public class PrimitiveProcedureThird : PrimitiveProcedureNth { public PrimitiveProcedureThird(object n) : base(n, 2) {} }
public class PrimitiveProcedureFourth : PrimitiveProcedureNth { public PrimitiveProcedureFourth(object n) : base(n, 3) {} }
public class PrimitiveProcedureFifth : PrimitiveProcedureNth { public PrimitiveProcedureFifth(object n) : base(n, 4) {} }
public class PrimitiveProcedureSixth : PrimitiveProcedureNth { public PrimitiveProcedureSixth(object n) : base(n, 5) {} }
public class PrimitiveProcedureSeventh : PrimitiveProcedureNth { public PrimitiveProcedureSeventh(object n) : base(n, 6) {} }
public class PrimitiveProcedureEigth : PrimitiveProcedureNth { public PrimitiveProcedureEigth(object n) : base(n, 7) {} }
public class PrimitiveProcedureNinth : PrimitiveProcedureNth { public PrimitiveProcedureNinth(object n) : base(n, 8) {} }
public class PrimitiveProcedureTenth : PrimitiveProcedureNth { public PrimitiveProcedureTenth(object n) : base(n, 9) {} }

public class PrimitiveProcedureRest : CallInterfaceProcedure
{ public PrimitiveProcedureRest(object nameArg) { name = nameArg; }
  /// <summary>
  /// Drops one element from the front, so [1 2 3] gives [2 3].
  /// </summary>
  public override object Call(object list_arg) { return SequenceUtils.WithoutPrefix(PrimitiveArgs.Of<IList>("list", list_arg), 1); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list"); } }
  public override string Documentation { get { return "Returns list without its first element"; } }
}

public class PrimitiveProcedureCons : CallInterfaceProcedure
{ public PrimitiveProcedureCons(object nameArg) { name = nameArg; }
  /// <summary>
  /// The element comes first, then the list's elements, so 0 and [1 2] give [0 1 2].
  /// </summary>
  public override object Call(object element_arg, object list_arg)
  { return SequenceUtils.Append2(new object[] { element_arg }, PrimitiveArgs.Of<IList>("list", list_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("element", "list"); } }
  public override string Documentation { get { return "Returns a new list of element followed by the elements of list"; } }
}

public class PrimitiveProcedureAppend : ApplyInterfaceProcedure
{ public PrimitiveProcedureAppend(object nameArg) { name = nameArg; }
  /// <summary>
  /// Takes the lists as separate arguments, while concat takes them packed into one list. append
  /// [1] [2 3] and concat [[1] [2 3]] both give [1 2 3].
  /// </summary>
  public override object Apply(object[] lists) { return PrimitiveArgs.Join(lists, "list"); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "..."); } }
  public override string Documentation { get { return "Returns one list of the elements of all the lists, in order"; } }
}

public class PrimitiveProcedureConcat : CallInterfaceProcedure
{ public PrimitiveProcedureConcat(object nameArg) { name = nameArg; }
  /// <summary>
  /// lists must itself be a list, and so must each of its elements. Both checks report the name
  /// lists.
  /// </summary>
  public override object Call(object lists_arg) { return PrimitiveArgs.Join(PrimitiveArgs.Of<IList>("lists", lists_arg), "lists"); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("lists"); } }
  public override string Documentation { get { return "Returns one list of the elements of the lists in lists"; } }
}

public class PrimitiveProcedureSublist : CallInterfaceProcedure
{ public PrimitiveProcedureSublist(object nameArg) { name = nameArg; }
  /// <summary>
  /// start and length must be ints. Their range is left to SequenceUtils.Sublist.
  /// </summary>
  public override object Call(object list_arg, object start_arg, object length_arg)
  { return SequenceUtils.Sublist(PrimitiveArgs.Of<IList>("list", list_arg), PrimitiveArgs.Integer("start", start_arg), PrimitiveArgs.Integer("length", length_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "start", "length"); } }
  public override string Documentation { get { return "Returns the length elements of list beginning at start"; } }
}

public class PrimitiveProcedurePrefix : CallInterfaceProcedure
{ public PrimitiveProcedurePrefix(object nameArg) { name = nameArg; }
  /// <summary>
  /// For [1 2 3] and a count of 2, prefix gives [1 2]. Of the three procedures below, suffix gives
  /// [2 3], without-prefix gives [3], and without-suffix gives [1].
  /// </summary>
  public override object Call(object list_arg, object count_arg)
  { return SequenceUtils.Prefix(PrimitiveArgs.Of<IList>("list", list_arg), PrimitiveArgs.Integer("count", count_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "count"); } }
  public override string Documentation { get { return "Returns the first count elements of list"; } }
}

public class PrimitiveProcedureSuffix : CallInterfaceProcedure
{ public PrimitiveProcedureSuffix(object nameArg) { name = nameArg; }
  public override object Call(object list_arg, object count_arg)
  { return SequenceUtils.Suffix(PrimitiveArgs.Of<IList>("list", list_arg), PrimitiveArgs.Integer("count", count_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "count"); } }
  public override string Documentation { get { return "Returns the last count elements of list"; } }
}

public class PrimitiveProcedureWithoutPrefix : CallInterfaceProcedure
{ public PrimitiveProcedureWithoutPrefix(object nameArg) { name = nameArg; }
  public override object Call(object list_arg, object count_arg)
  { return SequenceUtils.WithoutPrefix(PrimitiveArgs.Of<IList>("list", list_arg), PrimitiveArgs.Integer("count", count_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "count"); } }
  public override string Documentation { get { return "Returns list without its first count elements"; } }
}

public class PrimitiveProcedureWithoutSuffix : CallInterfaceProcedure
{ public PrimitiveProcedureWithoutSuffix(object nameArg) { name = nameArg; }
  public override object Call(object list_arg, object count_arg)
  { return SequenceUtils.WithoutSuffix(PrimitiveArgs.Of<IList>("list", list_arg), PrimitiveArgs.Integer("count", count_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "count"); } }
  public override string Documentation { get { return "Returns list without its last count elements"; } }
}

public class PrimitiveProcedureIndexOf : CallInterfaceProcedure
{ public PrimitiveProcedureIndexOf(object nameArg) { name = nameArg; }
  public override object Call(object list_arg, object element_arg)
  { return SequenceUtils.IndexOf(PrimitiveArgs.Of<IList>("list", list_arg), element_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "element"); } }
  public override string Documentation { get { return "Returns the position of element in list, or -1 if it is not there"; } }
}

public class PrimitiveProcedureListIndex : CallInterfaceProcedure
{ public PrimitiveProcedureListIndex(object nameArg) { name = nameArg; }
  /// <summary>
  /// test must return a bool, because each result is cast to bool. Any other result raises
  /// InvalidCastException.
  /// </summary>
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    IList list = PrimitiveArgs.Of<IList>("list", list_arg);
    for (int i = 0; i < list.Count; i++)
      if ((bool) test.TracedCall(list[i])) return i;
    return -1;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "Returns the position of the first element of list that passes test, or -1"; } }
}

public class PrimitiveProcedureContainsP : CallInterfaceProcedure
{ public PrimitiveProcedureContainsP(object nameArg) { name = nameArg; }
  /// <summary>
  /// Uses the list's own Contains, so matching follows Equals, not the TreeEquivalent that assoc
  /// uses.
  /// </summary>
  public override object Call(object list_arg, object element_arg)
  { return PrimitiveArgs.Of<IList>("list", list_arg).Contains(element_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list", "element"); } }
  public override string Documentation { get { return "True if element is in list"; } }
}

public class PrimitiveProcedureEmptyP : CallInterfaceProcedure
{ public PrimitiveProcedureEmptyP(object nameArg) { name = nameArg; }
  /// <summary>
  /// Any IList with a Count of 0 counts as empty; null is refused, not treated as empty.
  /// </summary>
  public override object Call(object list_arg) { return PrimitiveArgs.Of<IList>("list", list_arg).Count == 0; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("list"); } }
  public override string Documentation { get { return "True if list has no elements"; } }
}

public class PrimitiveProcedureCount : CallInterfaceProcedure
{ public PrimitiveProcedureCount(object nameArg) { name = nameArg; }
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    int count = 0;
    // Every element is tested, even after some have passed.
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      if ((bool) test.TracedCall(x)) count++;
    return count;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "Returns the number of elements of list that pass test"; } }
}

public class PrimitiveProcedureAssoc : CallInterfaceProcedure
{ public PrimitiveProcedureAssoc(object nameArg) { name = nameArg; }
  public override object Call(object key_arg, object list_arg)
  { foreach (object entry in PrimitiveArgs.Of<IList>("list", list_arg))
      { IList pair = entry as IList;
        // Entries that are not lists, or are empty lists, are skipped. Keys are compared with
        // TreeEquivalent, so a list key matches by contents. The whole entry is returned: assoc b
        // [[a 1] [b 2]] gives [b 2].
        if (pair != null && pair.Count > 0 && Utilities.TreeEquivalent(pair[0], key_arg)) return entry; }
    // Null when no entry matches.
    return null;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("key", "list"); } }
  public override string Documentation { get { return "Returns the first element of list, itself a list, whose first element is key, or null"; } }
}

public class PrimitiveProcedureFind : CallInterfaceProcedure
{ public PrimitiveProcedureFind(object nameArg) { name = nameArg; }
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      if ((bool) test.TracedCall(x)) return x;
    // A null result cannot tell no match apart from a matching element that is itself null.
    return null;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "Returns the first element of list that passes test, or null"; } }
}

public class PrimitiveProcedureFilter : CallInterfaceProcedure
{ public PrimitiveProcedureFilter(object nameArg) { name = nameArg; }
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    ArrayList result = new ArrayList();
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      if ((bool) test.TracedCall(x)) result.Add(x);
    // The kept elements stay in their original order, in a new array.
    return result.ToArray();
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "Returns the elements of list that pass test"; } }
}

public class PrimitiveProcedureAny : CallInterfaceProcedure
{ public PrimitiveProcedureAny(object nameArg) { name = nameArg; }
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      if ((bool) test.TracedCall(x)) return true;
    // Stops at the first element that passes. An empty list gives false.
    return false;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "True if some element of list passes test"; } }
}

public class PrimitiveProcedureEvery : CallInterfaceProcedure
{ public PrimitiveProcedureEvery(object nameArg) { name = nameArg; }
  public override object Call(object test_arg, object list_arg)
  { Procedure test = PrimitiveArgs.Of<Procedure>("test", test_arg);
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      if (!(bool) test.TracedCall(x)) return false;
    // Stops at the first element that fails. An empty list gives true.
    return true;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("test", "list"); } }
  public override string Documentation { get { return "True if every element of list passes test"; } }
}

/// <summary>
/// map and for-each call procedure on the first elements of all the lists, then on the second,
/// and so on, as far as the shortest list goes.
/// </summary>
public class PrimitiveProcedureMap : ApplyInterfaceProcedure
{ public PrimitiveProcedureMap(object nameArg) { name = nameArg; }
  public override object Apply(object[] args)
  { if (args.Length < 2) throw new ArgumentCountException(args, Arglist);
    Procedure proc = PrimitiveArgs.Of<Procedure>("procedure", args[0]);
    IList[] lists = new IList[args.Length - 1];
    // Starts at int.MaxValue so the first list's Count always lowers it. The result is as long as
    // the shortest list, so lists of 3 and 2 elements give 2 results.
    int length = int.MaxValue;
    for (int j = 0; j < lists.Length; j++)
      { lists[j] = PrimitiveArgs.Of<IList>("list", args[j + 1]);
        length = Math.Min(length, lists[j].Count); }
    object[] result = new object[length];
    // With one list the procedure gets one argument per call. With several, the i-th elements are
    // gathered into an array, so + over [1 2] and [10 20] calls [+ 1 10] and then [+ 2 20].
    for (int i = 0; i < length; i++)
      if (lists.Length == 1)
        result[i] = proc.TracedCall(lists[0][i]);
      else
        { object[] elements = new object[lists.Length];
          for (int j = 0; j < lists.Length; j++) elements[j] = lists[j][i];
          result[i] = proc.TracedApply(elements); }
    return result;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("procedure", "list", "..."); } }
  public override string Documentation { get { return "Returns the list of the results of calling procedure on the elements of the lists"; } }
}

public class PrimitiveProcedureForEach : PrimitiveProcedureMap
{ public PrimitiveProcedureForEach(object nameArg) : base(nameArg) {}
  /// <summary>
  /// for-each runs the same loop, builds the list of results and discards it, then returns null.
  /// </summary>
  public override object Apply(object[] args) { base.Apply(args); return null; }
  public override string Documentation { get { return "Calls procedure on the elements of the lists, in order"; } }
}

public class PrimitiveProcedureFold : CallInterfaceProcedure
{ public PrimitiveProcedureFold(object nameArg) { name = nameArg; }
  public override object Call(object procedure_arg, object start_arg, object list_arg)
  { Procedure proc = PrimitiveArgs.Of<Procedure>("procedure", procedure_arg);
    object result = start_arg;
    foreach (object x in PrimitiveArgs.Of<IList>("list", list_arg))
      result = proc.TracedCall(result, x);
    return result;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("procedure", "start", "list"); } }
  public override string Documentation { get { return "Combines start with each element of list in turn: [procedure [procedure start first] second] ..."; } }
}

public class PrimitiveProcedureUpTo : CallInterfaceProcedure
{ public PrimitiveProcedureUpTo(object nameArg) { name = nameArg; }
  public override object Call(object count_arg)
  { object[] result = new object[Math.Max(0, PrimitiveArgs.Integer("count", count_arg))];
    for (int i = 0; i < result.Length; i++) result[i] = i;
    return result;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("count"); } }
  public override string Documentation { get { return "Returns the list of the whole numbers from 0 up to, but not including, count"; } }
}

public class PrimitiveProcedureIterated : CallInterfaceProcedure
{ public PrimitiveProcedureIterated(object nameArg) { name = nameArg; }
  public override object Call(object procedure_arg, object start_arg, object count_arg)
  { Procedure proc = PrimitiveArgs.Of<Procedure>("procedure", procedure_arg);
    object[] result = new object[Math.Max(0, PrimitiveArgs.Integer("count", count_arg))];
    object x = start_arg;
    for (int i = 0; i < result.Length; i++)
      { result[i] = x;
        // The procedure is called count - 1 times, because the last value needs no successor.
        // Doubling from 1 with a count of 4 gives [1 2 4 8] after three calls, and a count of 0
        // gives [] with no calls.
        if (i + 1 < result.Length) x = proc.TracedCall(x); }
    return result;
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("procedure", "start", "count"); } }
  public override string Documentation { get { return "Returns the list of count values start, [procedure start], [procedure [procedure start]] ..."; } }
}

public class PrimitiveProcedureApply : ApplyInterfaceProcedure
{ public PrimitiveProcedureApply(object nameArg) { name = nameArg; }
  public override object Apply(object[] args)
  { if (args.Length < 2) throw new ArgumentCountException(args, Arglist);
    Procedure proc = PrimitiveArgs.Of<Procedure>("procedure", args[0]);
    // The arguments between the procedure and the last one are passed as they are. The last
    // argument must be a list and is spread after them, so apply f 1 2 [3 4] calls f with 1 2 3 4.
    object[] leading = SequenceUtils.Sublist(args, 1, args.Length - 2);
    return proc.TracedApply(SequenceUtils.Append2(leading, PrimitiveArgs.Of<IList>("list", args[args.Length - 1])));
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("procedure", "arg", "...", "list"); } }
  public override string Documentation { get { return "Calls procedure with the args followed by the elements of list"; } }
}

//#numbers#

/// <summary>
/// Two-argument comparisons of numbers.
/// </summary>
public abstract class PrimitiveProcedureComparison : CallInterfaceProcedure
{ protected PrimitiveProcedureComparison(object nameArg) { name = nameArg; }
  /// <summary>
  /// Both arguments are widened to double before Compare, so an int and a double compare by value:
  /// 1 &lt; 1.5 is true.
  /// </summary>
  protected abstract bool Compare(double a, double b);
  public override object Call(object a_arg, object b_arg)
  { return Compare(PrimitiveArgs.Number("a", a_arg), PrimitiveArgs.Number("b", b_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
}
public class PrimitiveProcedureLT : PrimitiveProcedureComparison
{ public PrimitiveProcedureLT(object n) : base(n) {}
  protected override bool Compare(double a, double b) { return a < b; }
  public override string Documentation { get { return "True if a is less than b"; } } }
public class PrimitiveProcedureLTEQ : PrimitiveProcedureComparison
{ public PrimitiveProcedureLTEQ(object n) : base(n) {}
  protected override bool Compare(double a, double b) { return a <= b; }
  public override string Documentation { get { return "True if a is less than or equal to b"; } } }
/// <summary>
/// Compares with &gt;; PrimitiveProcedure2EQ below compares with &gt;=.
/// </summary>
public class PrimitiveProcedure2 : PrimitiveProcedureComparison
{ public PrimitiveProcedure2(object n) : base(n) {}
  protected override bool Compare(double a, double b) { return a > b; }
  public override string Documentation { get { return "True if a is greater than b"; } } }
public class PrimitiveProcedure2EQ : PrimitiveProcedureComparison
{ public PrimitiveProcedure2EQ(object n) : base(n) {}
  protected override bool Compare(double a, double b) { return a >= b; }
  public override string Documentation { get { return "True if a is greater than or equal to b"; } } }

public class PrimitiveProcedureEQ : CallInterfaceProcedure
{ public PrimitiveProcedureEQ(object nameArg) { name = nameArg; }
  /// <summary>
  /// No PrimitiveArgs check is made here. The whole test is left to Utilities.Equivalent.
  /// </summary>
  public override object Call(object a_arg, object b_arg) { return Utilities.Equivalent(a_arg, b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "True if a and b are equal numbers (or equal vectors)"; } }
}

public class PrimitiveProcedureNotEQ : CallInterfaceProcedure
{ public PrimitiveProcedureNotEQ(object nameArg) { name = nameArg; }
  /// <summary>
  /// Always the exact negation of the equality test above.
  /// </summary>
  public override object Call(object a_arg, object b_arg) { return !Utilities.Equivalent(a_arg, b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "True if a and b are not equal"; } }
}

/// <summary>
/// min and max: an int result while every argument is an int, a double otherwise.
/// </summary>
public abstract class PrimitiveProcedureExtremum : ApplyInterfaceProcedure
{ protected PrimitiveProcedureExtremum(object nameArg) { name = nameArg; }
  protected abstract bool Better(double candidate, double best);
  public override object Apply(object[] args)
  { if (args.Length == 0) throw new ArgumentCountException(args, Arglist);
    object best = args[0];
    bool allInts = true;
    // The loop includes args[0] itself, so the first argument is also checked as a number.
    foreach (object x in args)
      { if (Better(PrimitiveArgs.Number("number", x), Convert.ToDouble(best))) best = x;
        allInts = allInts && x is int; }
    // One double among the arguments turns the result into a double. max 3 1.0 returns 3.0, a
    // double, although the winner was the int 3. max 1 3 2 returns the int 3.
    return allInts ? best : Convert.ToDouble(best);
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("number", "..."); } }
}
public class PrimitiveProcedureMin : PrimitiveProcedureExtremum
{ public PrimitiveProcedureMin(object n) : base(n) {}
  protected override bool Better(double candidate, double best) { return candidate < best; }
  public override string Documentation { get { return "Returns the smallest of the numbers"; } } }
public class PrimitiveProcedureMax : PrimitiveProcedureExtremum
{ public PrimitiveProcedureMax(object n) : base(n) {}
  protected override bool Better(double candidate, double best) { return candidate > best; }
  public override string Documentation { get { return "Returns the largest of the numbers"; } } }

public class PrimitiveProcedureAbs : CallInterfaceProcedure
{ public PrimitiveProcedureAbs(object nameArg) { name = nameArg; }
  public override object Call(object x_arg)
  { if (x_arg is int) return checked(Math.Abs((int) x_arg));
    // Any other number is checked and comes back as a double.
    return Math.Abs(PrimitiveArgs.Number("x", x_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x"); } }
  public override string Documentation { get { return "Returns the absolute value of x"; } }
}

public class PrimitiveProcedureMod : CallInterfaceProcedure
{ public PrimitiveProcedureMod(object nameArg) { name = nameArg; }
  public override object Call(object a_arg, object b_arg)
  { if (a_arg is int && b_arg is int) return (int) a_arg % (int) b_arg;
    // Otherwise the remainder is a double: mod 7.5 2 gives 1.5, and a divisor of 0 gives NaN.
    return PrimitiveArgs.Number("a", a_arg) % PrimitiveArgs.Number("b", b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "Returns the remainder of dividing a by b"; } }
}

public class PrimitiveProcedureEvenP : CallInterfaceProcedure
{ public PrimitiveProcedureEvenP(object nameArg) { name = nameArg; }
  /// <summary>
  /// Only ints are accepted. Negative numbers work too, since -4 % 2 is 0.
  /// </summary>
  public override object Call(object n_arg) { return PrimitiveArgs.Integer("n", n_arg) % 2 == 0; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("n"); } }
  public override string Documentation { get { return "True if the integer n is even"; } }
}

public class PrimitiveProcedureOddP : CallInterfaceProcedure
{ public PrimitiveProcedureOddP(object nameArg) { name = nameArg; }
  /// <summary>
  /// -3 % 2 is -1, which is not 0, so negative odd numbers count as odd.
  /// </summary>
  public override object Call(object n_arg) { return PrimitiveArgs.Integer("n", n_arg) % 2 != 0; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("n"); } }
  public override string Documentation { get { return "True if the integer n is odd"; } }
}

/// <summary>
/// A function of one real number, giving a double.
/// </summary>
public abstract class PrimitiveProcedureRealFunction : CallInterfaceProcedure
{ Func<double, double> function;
  string documentation;
  protected PrimitiveProcedureRealFunction(object nameArg, Func<double, double> functionArg, string documentationArg)
  { name = nameArg; function = functionArg; documentation = documentationArg; }
  /// <summary>
  /// An int or a double is widened, and the result is always a double, so sqrt 4 gives 2.0. Inputs
  /// outside a function's domain give NaN, not an error, as sqrt -1 does.
  /// </summary>
  public override object Call(object x_arg) { return function(PrimitiveArgs.Number("x", x_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x"); } }
  public override string Documentation { get { return documentation; } }
}
public class PrimitiveProcedureSqrt : PrimitiveProcedureRealFunction { public PrimitiveProcedureSqrt(object n) : base(n, Math.Sqrt, "Returns the square root of x") {} }
public class PrimitiveProcedureLog : PrimitiveProcedureRealFunction { public PrimitiveProcedureLog(object n) : base(n, Math.Log, "Returns the natural logarithm of x") {} }
public class PrimitiveProcedureExp : PrimitiveProcedureRealFunction { public PrimitiveProcedureExp(object n) : base(n, Math.Exp, "Returns e raised to the power x") {} }
public class PrimitiveProcedureSin : PrimitiveProcedureRealFunction { public PrimitiveProcedureSin(object n) : base(n, Math.Sin, "Returns the sine of x (in radians)") {} }
public class PrimitiveProcedureCos : PrimitiveProcedureRealFunction { public PrimitiveProcedureCos(object n) : base(n, Math.Cos, "Returns the cosine of x (in radians)") {} }
public class PrimitiveProcedureTan : PrimitiveProcedureRealFunction { public PrimitiveProcedureTan(object n) : base(n, Math.Tan, "Returns the tangent of x (in radians)") {} }
public class PrimitiveProcedureAsin : PrimitiveProcedureRealFunction { public PrimitiveProcedureAsin(object n) : base(n, Math.Asin, "Returns the angle, in radians, whose sine is x") {} }
public class PrimitiveProcedureAcos : PrimitiveProcedureRealFunction { public PrimitiveProcedureAcos(object n) : base(n, Math.Acos, "Returns the angle, in radians, whose cosine is x") {} }
public class PrimitiveProcedureAtan : PrimitiveProcedureRealFunction { public PrimitiveProcedureAtan(object n) : base(n, Math.Atan, "Returns the angle, in radians, whose tangent is x") {} }
public class PrimitiveProcedureSinh : PrimitiveProcedureRealFunction { public PrimitiveProcedureSinh(object n) : base(n, Math.Sinh, "Returns the hyperbolic sine of x") {} }
public class PrimitiveProcedureCosh : PrimitiveProcedureRealFunction { public PrimitiveProcedureCosh(object n) : base(n, Math.Cosh, "Returns the hyperbolic cosine of x") {} }
public class PrimitiveProcedureTanh : PrimitiveProcedureRealFunction { public PrimitiveProcedureTanh(object n) : base(n, Math.Tanh, "Returns the hyperbolic tangent of x") {} }

/// <summary>
/// floor, ceiling and round give an integer.
/// </summary>
public abstract class PrimitiveProcedureRounding : CallInterfaceProcedure
{ Func<double, double> function;
  string documentation;
  protected PrimitiveProcedureRounding(object nameArg, Func<double, double> functionArg, string documentationArg)
  { name = nameArg; function = functionArg; documentation = documentationArg; }
  /// <summary>
  /// The rounded double is converted to int. A value outside int range, or NaN, makes
  /// Convert.ToInt32 raise OverflowException.
  /// </summary>
  public override object Call(object x_arg) { return Convert.ToInt32(function(PrimitiveArgs.Number("x", x_arg))); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x"); } }
  public override string Documentation { get { return documentation; } }
}
public class PrimitiveProcedureFloor : PrimitiveProcedureRounding { public PrimitiveProcedureFloor(object n) : base(n, Math.Floor, "Returns the largest integer not above x") {} }
public class PrimitiveProcedureCeiling : PrimitiveProcedureRounding { public PrimitiveProcedureCeiling(object n) : base(n, Math.Ceiling, "Returns the smallest integer not below x") {} }
/// <summary>
/// AwayFromZero makes round 2.5 give 3 and round -2.5 give -3, where Math.Round's default would
/// give 2 and -2.
/// </summary>
public class PrimitiveProcedureRound : PrimitiveProcedureRounding { public PrimitiveProcedureRound(object n) : base(n, x => Math.Round(x, MidpointRounding.AwayFromZero), "Returns the integer nearest x") {} }

public class PrimitiveProcedurePower : CallInterfaceProcedure
{ public PrimitiveProcedurePower(object nameArg) { name = nameArg; }
  public override object Call(object x_arg, object n_arg)
  { double x = PrimitiveArgs.Number("x", x_arg), n = PrimitiveArgs.Number("n", n_arg);
    // Two ints with n of 0 or more are multiplied in a checked loop. power 2 10 gives the int
    // 1024, power 2 31 raises OverflowException, and power x 0 gives 1.
    if (x_arg is int && n_arg is int && (int) n_arg >= 0)
      { int result = 1;
        for (int i = 0; i < (int) n_arg; i++) result = checked(result * (int) x_arg);
        return result; }
    // A negative n or any double goes to Math.Pow and gives a double, so power 2 -1 gives 0.5.
    return Math.Pow(x, n);
  }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x", "n"); } }
  public override string Documentation { get { return "Returns x raised to the power n"; } }
}

public class PrimitiveProcedureBitwiseAnd : CallInterfaceProcedure
{ public PrimitiveProcedureBitwiseAnd(object nameArg) { name = nameArg; }
  /// <summary>
  /// Both arguments must be ints; doubles are refused, not truncated.
  /// </summary>
  public override object Call(object a_arg, object b_arg) { return PrimitiveArgs.Integer("a", a_arg) & PrimitiveArgs.Integer("b", b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "Returns the bits set in both a and b"; } }
}

public class PrimitiveProcedureBitwiseOr : CallInterfaceProcedure
{ public PrimitiveProcedureBitwiseOr(object nameArg) { name = nameArg; }
  public override object Call(object a_arg, object b_arg) { return PrimitiveArgs.Integer("a", a_arg) | PrimitiveArgs.Integer("b", b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "Returns the bits set in a or b"; } }
}

public class PrimitiveProcedureBitwiseNot : CallInterfaceProcedure
{ public PrimitiveProcedureBitwiseNot(object nameArg) { name = nameArg; }
  /// <summary>
  /// Flips all 32 bits, so bitwise-not 0 gives -1.
  /// </summary>
  public override object Call(object a_arg) { return ~PrimitiveArgs.Integer("a", a_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a"); } }
  public override string Documentation { get { return "Returns a with every bit flipped"; } }
}

//#logic and identity#

public class PrimitiveProcedureNot : CallInterfaceProcedure
{ public PrimitiveProcedureNot(object nameArg) { name = nameArg; }
  /// <summary>
  /// Only a bool is accepted. Null or a number raises ArgumentTypeException instead of being
  /// treated as false.
  /// </summary>
  public override object Call(object x_arg) { return !PrimitiveArgs.Of<bool>("x", x_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x"); } }
  public override string Documentation { get { return "True if x is false, false if x is true"; } }
}

public class PrimitiveProcedureEqP : CallInterfaceProcedure
{ public PrimitiveProcedureEqP(object nameArg) { name = nameArg; }
  public override object Call(object a_arg, object b_arg) { return Utils.GenericEQ(a_arg, b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "True if a and b are the same object (or the same number)"; } }
}

public class PrimitiveProcedureTreeEquivalentP : CallInterfaceProcedure
{ public PrimitiveProcedureTreeEquivalentP(object nameArg) { name = nameArg; }
  public override object Call(object a_arg, object b_arg) { return Utilities.TreeEquivalent(a_arg, b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "True if a and b are equal, comparing lists element by element"; } }
}

public class PrimitiveProcedureStringEQP : CallInterfaceProcedure
{ public PrimitiveProcedureStringEQP(object nameArg) { name = nameArg; }
  /// <summary>
  /// Both must be strings. == on strings compares the characters case-sensitively, not the
  /// references.
  /// </summary>
  public override object Call(object a_arg, object b_arg)
  { return PrimitiveArgs.Of<string>("a", a_arg) == PrimitiveArgs.Of<string>("b", b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "True if the strings a and b have the same characters"; } }
}

//#vectors#

public class PrimitiveProcedureDot : CallInterfaceProcedure
{ public PrimitiveProcedureDot(object nameArg) { name = nameArg; }
  /// <summary>
  /// Checking the kinds of vector is left to VectorSpace.InnerMultiply.
  /// </summary>
  public override object Call(object a_arg, object b_arg) { return VectorSpace.InnerMultiply(a_arg, b_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("a", "b"); } }
  public override string Documentation { get { return "Returns the dot (inner) product of the vectors a and b"; } }
}

public class PrimitiveProcedureMagnitude : CallInterfaceProcedure
{ public PrimitiveProcedureMagnitude(object nameArg) { name = nameArg; }
  /// <summary>
  /// The vector argument is passed unchecked to PointFVectorSpace, and so it is for the two
  /// procedures below.
  /// </summary>
  public override object Call(object vector_arg) { return PointFVectorSpace.Magnitude(vector_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("vector"); } }
  public override string Documentation { get { return "Returns the length of vector"; } }
}

public class PrimitiveProcedureUnitVector : CallInterfaceProcedure
{ public PrimitiveProcedureUnitVector(object nameArg) { name = nameArg; }
  public override object Call(object vector_arg) { return PointFVectorSpace.UnitVector(vector_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("vector"); } }
  public override string Documentation { get { return "Returns the vector of length 1 in the direction of vector"; } }
}

public class PrimitiveProcedureUnitVectorPerpendicular : CallInterfaceProcedure
{ public PrimitiveProcedureUnitVectorPerpendicular(object nameArg) { name = nameArg; }
  public override object Call(object vector_arg) { return PointFVectorSpace.UnitVectorPerpendicular(vector_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("vector"); } }
  public override string Documentation { get { return "Returns the vector of length 1 at right angles to vector"; } }
}

public class PrimitiveProcedureRotateVector : CallInterfaceProcedure
{ public PrimitiveProcedureRotateVector(object nameArg) { name = nameArg; }
  /// <summary>
  /// Only the angle is checked here and widened to double; the vector is left to PointFVectorSpace.
  /// </summary>
  public override object Call(object vector_arg, object angle_arg)
  { return PointFVectorSpace.RotateRadians(vector_arg, PrimitiveArgs.Number("angle", angle_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("vector", "angle"); } }
  public override string Documentation { get { return "Returns vector turned counterclockwise by angle radians"; } }
}

public class PrimitiveProcedureRotateVectorDegrees : CallInterfaceProcedure
{ public PrimitiveProcedureRotateVectorDegrees(object nameArg) { name = nameArg; }
  /// <summary>
  /// Same as the radian version, except that the angle is read as degrees.
  /// </summary>
  public override object Call(object vector_arg, object angle_arg)
  { return PointFVectorSpace.RotateDegrees(vector_arg, PrimitiveArgs.Number("angle", angle_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("vector", "angle"); } }
  public override string Documentation { get { return "Returns vector turned counterclockwise by angle degrees"; } }
}

//#.NET and reflection#

public class PrimitiveProcedureNew : ApplyInterfaceProcedure
{ public PrimitiveProcedureNew(object nameArg) { name = nameArg; }
  public override object Apply(object[] args)
  { if (args.Length == 0) throw new ArgumentCountException(args, Arglist);
    // The remaining arguments go to Activator.CreateInstance, which picks the constructor that
    // matches them. With no arguments after the type, the parameterless constructor is used.
    return Activator.CreateInstance(PrimitiveArgs.Of<Type>("type", args[0]), SequenceUtils.WithoutPrefix(args, 1)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "arg", "..."); } }
  public override string Documentation { get { return "Makes a new object of type, passing the args to its constructor"; } }
}

public class PrimitiveProcedureInvoke : ApplyInterfaceProcedure
{ public PrimitiveProcedureInvoke(object nameArg) { name = nameArg; }
  public override object Apply(object[] args)
  { if (args.Length < 2) throw new ArgumentCountException(args, Arglist);
    object target = args[0];
    // Null has no type to search, so it is refused up front.
    if (target == null) throw new ArgumentTypeException("object", target, typeof(object));
    // The method is looked up by name among the public instance methods of the object's run-time
    // type, and the arguments after the name choose the overload. An exception from the method
    // comes back wrapped in TargetInvocationException.
    return target.GetType().InvokeMember(PrimitiveArgs.Name("method", args[1]), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
                                         null, target, SequenceUtils.WithoutPrefix(args, 2)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("object", "method", "arg", "..."); } }
  public override string Documentation { get { return "Calls the named method of object with the args"; } }
}

public class PrimitiveProcedureInvokeStatic : ApplyInterfaceProcedure
{ public PrimitiveProcedureInvokeStatic(object nameArg) { name = nameArg; }
  public override object Apply(object[] args)
  { if (args.Length < 2) throw new ArgumentCountException(args, Arglist);
    // Same as invoke, but it searches public static methods of the given type and has no target
    // object.
    return PrimitiveArgs.Of<Type>("type", args[0]).InvokeMember(PrimitiveArgs.Name("method", args[1]), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                                                                null, null, SequenceUtils.WithoutPrefix(args, 2)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "method", "arg", "..."); } }
  public override string Documentation { get { return "Calls the named static method of type with the args"; } }
}

public class PrimitiveProcedureField : CallInterfaceProcedure
{ public PrimitiveProcedureField(object nameArg) { name = nameArg; }
  public override object Call(object object_arg, object name_arg)
  { if (object_arg == null) throw new ArgumentTypeException("object", object_arg, typeof(object));
    // GetField and GetProperty together let one name reach either a public field or a public
    // property.
    return object_arg.GetType().InvokeMember(PrimitiveArgs.Name("name", name_arg), BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance,
                                             null, object_arg, new object[0]); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("object", "name"); } }
  public override string Documentation { get { return "Returns the value of the named field or property of object"; } }
}

public class PrimitiveProcedureStaticField : CallInterfaceProcedure
{ public PrimitiveProcedureStaticField(object nameArg) { name = nameArg; }
  /// <summary>
  /// The static counterpart of field. The type is given directly, and no object is needed.
  /// </summary>
  public override object Call(object type_arg, object name_arg)
  { return PrimitiveArgs.Of<Type>("type", type_arg).InvokeMember(PrimitiveArgs.Name("name", name_arg), BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static,
                                                                 null, null, new object[0]); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "name"); } }
  public override string Documentation { get { return "Returns the value of the named static field or property of type"; } }
}

public class PrimitiveProcedureMethodOf : CallInterfaceProcedure
{ public PrimitiveProcedureMethodOf(object nameArg) { name = nameArg; }
  /// <summary>
  /// The type and the name are checked here, and the procedure itself is built by
  /// MethodWrapper.MethodOf.
  /// </summary>
  public override object Call(object type_arg, object name_arg)
  { return MethodWrapper.MethodOf(PrimitiveArgs.Of<Type>("type", type_arg), PrimitiveArgs.Name("name", name_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "name"); } }
  public override string Documentation { get { return "Returns a procedure that calls the named method of type on its first argument"; } }
}

public class PrimitiveProcedurePropertyOf : CallInterfaceProcedure
{ public PrimitiveProcedurePropertyOf(object nameArg) { name = nameArg; }
  public override object Call(object type_arg, object name_arg)
  { return PropertyWrapper.PropertyOf(PrimitiveArgs.Of<Type>("type", type_arg), PrimitiveArgs.Name("name", name_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "name"); } }
  public override string Documentation { get { return "Returns a procedure that reads the named property of type from its argument"; } }
}

public class PrimitiveProcedureFieldOf : CallInterfaceProcedure
{ public PrimitiveProcedureFieldOf(object nameArg) { name = nameArg; }
  public override object Call(object type_arg, object name_arg)
  { return FieldWrapper.FieldOf(PrimitiveArgs.Of<Type>("type", type_arg), PrimitiveArgs.Name("name", name_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("type", "name"); } }
  public override string Documentation { get { return "Returns a procedure that reads the named field of type from its argument"; } }
}

public class PrimitiveProcedureArglist : CallInterfaceProcedure
{ public PrimitiveProcedureArglist(object nameArg) { name = nameArg; }
  /// <summary>
  /// Returns the procedure's own Arglist, such as [list index] for get.
  /// </summary>
  public override object Call(object procedure_arg) { return PrimitiveArgs.Of<Procedure>("procedure", procedure_arg).Arglist; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("procedure"); } }
  public override string Documentation { get { return "Returns the names of procedure's arguments"; } }
}

public class PrimitiveProcedureTypeOf : CallInterfaceProcedure
{ public PrimitiveProcedureTypeOf(object nameArg) { name = nameArg; }
  /// <summary>
  /// Null has no type, so type-of null gives null instead of an error.
  /// </summary>
  public override object Call(object x_arg) { return x_arg == null ? null : x_arg.GetType(); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x"); } }
  public override string Documentation { get { return "Returns the data type of x"; } }
}

public class PrimitiveProcedureTypeNamed : CallInterfaceProcedure
{ public PrimitiveProcedureTypeNamed(object nameArg) { name = nameArg; }
  /// <summary>
  /// name may be a symbol or a string. The result is whatever Utilities.SearchForType finds.
  /// </summary>
  public override object Call(object name_arg) { return Utilities.SearchForType(PrimitiveArgs.Name("name", name_arg)); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("name"); } }
  public override string Documentation { get { return "Returns the data type with the given name, or null"; } }
}

public class PrimitiveProcedureIsP : CallInterfaceProcedure
{ public PrimitiveProcedureIsP(object nameArg) { name = nameArg; }
  /// <summary>
  /// IsInstanceOfType is false for null, so null is never of any type here. Subclasses and
  /// implemented interfaces count.
  /// </summary>
  public override object Call(object x_arg, object type_arg) { return PrimitiveArgs.Of<Type>("type", type_arg).IsInstanceOfType(x_arg); }
  public override object[] Arglist { get { return PrimitiveArgs.Names("x", "type"); } }
  public override string Documentation { get { return "True if x is of data type type"; } }
}

public class PrimitiveProcedureUsing : ApplyInterfaceProcedure
{ public PrimitiveProcedureUsing(object nameArg) { name = nameArg; }
  /// <summary>
  /// The arguments go unchecked to Utilities.AddNamespaceSearchPath, and null is returned.
  /// </summary>
  public override object Apply(object[] namespaces) { Utilities.AddNamespaceSearchPath(namespaces); return null; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("namespace", "..."); } }
  public override string Documentation { get { return "Makes the data types of the namespaces usable by their short names"; } }
}

public class PrimitiveProcedureApropos : CallInterfaceProcedure
{ public PrimitiveProcedureApropos(object nameArg) { name = nameArg; }
  /// <summary>
  /// topic may be a symbol or a string. The matches are shown through Apropos.ShowApropos, and null
  /// is returned.
  /// </summary>
  public override object Call(object topic_arg) { Apropos.ShowApropos(PrimitiveArgs.Name("topic", topic_arg)); return null; }
  public override object[] Arglist { get { return PrimitiveArgs.Names("topic"); } }
  public override string Documentation { get { return "Lists the names and types whose name or documentation mentions topic"; } }
}
}
