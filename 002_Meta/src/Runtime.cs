/*
 * Runtime support for the interpreter. It provides two IList views that avoid copying: linked
 * lists whose tail may be any IList, and offset lists that skip the front of a shared list. It
 * also defines a text-writer contract for rich output, a tuple printer, and helpers for numeric
 * type checks, type lookup through a namespace search path, and structural equality. It includes
 * non-local control operations that take a mark on TopLevel.evalStack before running a procedure
 * and reset to it when control leaves abnormally. TypeMaker emits runtime classes with
 * object-typed public fields into one dynamic module.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Threading;

namespace Meta
{
  /* Linked-lists and offset-lists: these two data structures present
     the interface of a list (more or less), but their implementation
     doesn't copy or allocate any memory.  They ar defined here in the
     interpreter, so that argument lists and parameter lists can use
     lightweight offset lists instead of allocating fresh memory or
     using linked lists, whcih are less efficient in some cases.
     */

  /* Linked lists are similar to the Lisp datastructure of the same name.
     They can be used interchangeably with any mutable list; even though a
     linked list has no allocated backing store, each  link in the list
     acts like a (short) list itself. You can set elements of the list
     and they'll take effect immediately, without requiring any copying.

     However, appending is not as efficient for linked lists as for
     normal C# lists, because it requires allocation of a new link.
     */
  public class LinkedList : System.Collections.IList
    {
    /* Linked list structure*/
    public object item;
    /// <summary>
    /// Either another link, a non-link IList that supplies the remaining elements, or null to end
    /// the list.
    /// </summary>
    public IList next;

    // Creates a link item whose tail is next
    public LinkedList(object item, IList next)
      {
      this.item = item;
      this.next = next;
      }

    //-- Implementation of the generic list interface -----------//
#region "List interface"
    public object this[int index] 
      { get 
         {
         // Walks links while counting down the index, then indexes into a non-link tail with
         // whatever is left. For example, with a -> b -> ArrayList[c, d], index 3 steps to b, then
         // returns ArrayList[1], which is d.
         LinkedList current = this;
         while (index>0) 
           {
           index--;
           LinkedList tail = current.next as LinkedList;
           if (tail!=null)
             current = tail;
           else
             return current.next[index];
           }
         return current.item;
         }
       // Same walk as the getter. The value lands in a link's item, or in the non-link tail at the
       // remaining index, so the change is visible through every list sharing that structure.
       set 
         {
         LinkedList current = this;
         while (index>0) 
           {
           index--;
           LinkedList tail = current.next as LinkedList;
           if (tail!=null)
             current = tail;
           else
             {
             current.next[index] = value;
             return;
             }
           }
         current.item = value;
         }
       }

    /// <summary>
    /// Copies link items one by one from start, then lets a non-link tail copy the rest at the
    /// current position.
    /// </summary>
    public void CopyTo(Array target, int start) 
      {
      IList next = this;
      while (next!=null) 
        {
        LinkedList tail = next as LinkedList;
        if (tail!=null) 
          {
          target.SetValue(tail.item, start);
          start++;
          next = tail.next;
          }
        else 
          {
          next.CopyTo(target, start);
          break;
          }
        }
      }

    /// <summary>
    /// Counts the links and adds the Count of a non-link tail. For example, a -&gt; b -&gt;
    /// ArrayList[c, d] gives 2 + 2 = 4.
    /// </summary>
    public int Count
      { get 
         {
         int result = 0;
         IList current = this;
         while (current!=null) 
           {
           LinkedList tail = current as LinkedList;
           if (tail!=null) 
             {
             result++;
             current = tail.next;
             }
           else
             return result + current.Count;
           }
         return result;
         }
       }

    public bool IsSynchronized 
      { get { return false; } }

    /// <summary>
    /// Reading SyncRoot throws instead of returning an object.
    /// </summary>
    public object SyncRoot 
      { get 
        { 
        throw new NotSupportedException("Can't synchronize linked lists (sorry)");
        }
      }
    
    public IEnumerator GetEnumerator()
      { return new LinkedListEnumerator(this); }
#endregion

#region "List operations"   

    public int Add (object x) 
      {
      this.next = new LinkedList(x, next);
      return 1;
      }

    public void Clear()
      { throw new NotSupportedException("LinkedLists do not support the Clear() operation"); }

    public bool Contains(object item)
      { return (IndexOf(item)>=0); }

    /// <summary>
    /// Links are matched by reference (== on object), so an equal but separately boxed value is not
    /// found there. A non-link tail uses its own IndexOf, and its result is shifted by the number
    /// of links already passed.
    /// </summary>
    public int IndexOf(object item)
      { 
      int result = 0;
      IList current = this;
      while (current!=null) 
        {
        LinkedList tail = current as LinkedList;
        if (tail!=null) 
          {
          if (tail.item==item)
            return result;
          current = tail.next;
          result++;
          }
        else 
          {
          int tailResult = current.IndexOf(item);
          if (tailResult>=0)
            return result + tailResult;
          else
            return -1;
          }
        }
      return -1;
      }

    public void Insert(int position, object item)
      { throw new NotSupportedException("LinkedLists do not support the Insert() operation"); }

    public bool IsFixedSize
      { get { return true; } }

    public bool IsReadOnly
      { get { return false; } }

    public void Remove(object ignore)
      { throw new NotSupportedException("LinkedLists do not support the Remove() operation"); }

    public void RemoveAt(int ignore)
      { throw new NotSupportedException("LinkedLists do not support the Remove() operation"); }
#endregion

    /// <summary>
    /// Walks links through current, which is null before the first MoveNext. Once it reaches a
    /// non-link tail, it delegates every later call to that tail's own enumerator.
    /// </summary>
    private class LinkedListEnumerator : IEnumerator
      {
      private LinkedList list;             // The list we're enumerating
      private LinkedList current = null;   // A tail of the list we're enumerating, which is the current position
      // Must be null if the current position is at an LinkedList object
      // if we enumerate into the list's tail, set this EnumberList using the tail's instance of GetEnumerator()
      private IEnumerator tailEnumerator = null;

      public LinkedListEnumerator(LinkedList list)
        { 
        this.list = list;
        tailEnumerator = null;
        }

      public object Current 
        { get 
           {
           if (tailEnumerator!=null) 
             return tailEnumerator.Current;
           else
             return current.item;
           }
        }

      /// <summary>
      /// The first call always succeeds and positions on the head link. Later calls advance to the
      /// next link, stop at a null next, or switch to the tail's enumerator and return its first
      /// MoveNext result.
      /// </summary>
      public bool MoveNext()
        {
        if (tailEnumerator!=null)
          return tailEnumerator.MoveNext();
        else if (current==null) 
          {
          current = list;
          return true;
          }
        else 
          {
          LinkedList tail = current.next as LinkedList;
          if (tail!=null) 
            {
            current = tail;
            return true;
            }
          else if (current.next == null)
            return false;
          else 
            {
            tailEnumerator = current.next.GetEnumerator();
            return tailEnumerator.MoveNext();
            }
          }
        }

      /// <summary>
      /// Clearing both fields returns to the not-started state, so the next MoveNext starts again
      /// at the head.
      /// </summary>
      public void Reset() 
        {
        current = null;
        tailEnumerator = null;
        }
      }
    }
  /* An Offset list is more like the offset subarrays of Dylan */
  public class OffsetList : System.Collections.IList
    {
    /// <summary>
    /// The backing list is shared, not copied; position i here is list[i + offset].
    /// </summary>
    private IList list;
    private int offset;

    public OffsetList(IList list, int offset)
      {
      this.list = list;
      this.offset = offset;
      }

    ///<summary> An offset list whose length is one shorter the offset. 
    /// This is used for parameter and argument lists </summary>
    public OffsetList Rest() 
      { return new OffsetList(list, offset+1); }

#region "List interface"

    /// <summary>
    /// For example, over [x, y, z] with offset 1, index 0 reads y. The setter writes through to the
    /// shared backing list.
    /// </summary>
    public object this [int index] 
      { 
      get { return list[index + offset]; }
      set { list[index + offset] = value; }
      }

    /// <summary>
    /// Copies the Count elements after the offset into target, starting at index start.
    /// </summary>
    public void CopyTo(Array target, int start)
      { 
      int length = Count;
      for (int i=0; i<length; i++)
        target.SetValue (list[i + offset], i+start);
      }

    /// <summary>
    /// Follows the backing list's current size. For example, 3 elements with offset 1 gives 2; an
    /// offset past the end gives a negative count.
    /// </summary>
    public int Count 
      { get { return list.Count - offset; } }

    public bool IsSynchronized 
      { get { return list.IsSynchronized; } }

    public object SyncRoot 
      { get { return list.SyncRoot; } }

    public IEnumerator GetEnumerator()
      { return new OffsetListEnumerator(this); }
#endregion

    // Offset lists are read-only, so this class defines all the mutating operations to be errors.

#region "List operations"
    private NotSupportedException ReadOnly
      { get{ return new NotSupportedException("OffsetLists are read-only"); } }

    public int Add(object x)
      { throw ReadOnly; }

    public void Clear()
      { throw ReadOnly; }

    public bool Contains(object item)
      { return (IndexOf(item) >= 0); }

    /// <summary>
    /// Compares by reference (== on object), as LinkedList does for its links.
    /// </summary>
    public int IndexOf(object item)
      { 
      int max = Count;
      for (int i=0; i<max; i++)
        if (this[i]==item)
          return i;
      return -1;
      }

    public void Insert(int position, object item)
      { throw ReadOnly; }

    public bool IsFixedSize
      { get { return true; } }

    public bool IsReadOnly
      { get { return true; } }

    public void Remove(object item)
      { throw ReadOnly; }

    public void RemoveAt(int position)
      { throw ReadOnly; }
#endregion
   
    /// <summary>
    /// position starts at -1, so the first MoveNext lands on index 0.
    /// </summary>
    private class OffsetListEnumerator : IEnumerator 
      {
      private OffsetList list; // The list we are enumerting.
      private int position = -1;

      public OffsetListEnumerator(OffsetList list)
        { this.list = list; }

      public object Current 
        { get { return list[position]; } }

      /// <summary>
      /// Checks list.Count on every step, so the enumerator sees changes in the size of the backing
      /// list.
      /// </summary>
      public bool MoveNext()
        {
        position++;
        return (position < list.Count);
        }

      public void Reset() 
        { position = -1; }
      }
    }

  // So much like a TextWriter, it inherits
  public abstract class SomewhatRichTextWriter : TextWriter
    {
    /// <summary>
    /// Beyond plain text, implementations must accept images and expose drawing support and a
    /// background color; TupleWriter checks for this type to decide whether output is rich.
    /// </summary>
    public abstract void Write(Image i);
    public abstract void UnindentEndOfBuffer();
    public abstract Graphics CreateGraphics();
    public abstract Color GetBackColor();
    }



  // Used to print out tuple values.  Structure pairs are printed like 
  // a (list) rather than #(a, b)
  public partial class TupleWriter
    {
    public TextWriter stream;
    /// <summary>
    /// Fixed at construction by the stream's runtime type.
    /// </summary>
    public bool isRichText;

    public TupleWriter(TextWriter o)
      { 
      stream = o;
      isRichText = (stream is SomewhatRichTextWriter);
      }

    /// <summary>
    /// Prints with no length limit into a fresh StringWriter.
    /// </summary>
    public static string WriteToString(object tuple) 
      {
      StringWriter  w = new StringWriter();
      new TupleWriter(w).WriteTuple(tuple);
      return w.ToString();
      }

    /// <summary>
    /// Any exception during printing becomes a fixed message instead of propagating. The limit is
    /// copied into a local, so it can be passed by reference to the limited WriteTuple overload.
    /// </summary>
    public static string SafeWriteToString(object tuple, int maxLength)
      {
      try 
        {
        StringWriter  w = new StringWriter();
        int maxLengthVariable = maxLength;
        new TupleWriter(w).WriteTuple(tuple, ref maxLengthVariable);
        return w.ToString();
        }
      catch (Exception) 
        { return "<An error occured while trying to print this value>"; }
      }

    /// <summary>
    /// A limit of -1 is passed here, in contrast to the maxLength used by SafeWriteToString.
    /// </summary>
    public void WriteTuple (Object t) 
      { int ignoreIt = -1; WriteTuple(t, ref ignoreIt); }

    /// <summary>
    /// Writes a bare '\n', not Environment.NewLine.
    /// </summary>
    public void NewLine()
      { stream.Write('\n'); } 

    /// <summary>
    /// Interned once and shared by all writers, so it can be compared by reference.
    /// </summary>
    private static object quoteSign = Symbol.Intern("quote");
    }
    
  /* Utilities for manipluting numbers */
  public class Utilities
    {
    //------ Numeric typechecks  --------------------------------

    public static bool IsNumber (object o) 
      { 
      // Decides by type code: the integer types, Single, Decimal and Double count. Null
      // (TypeCode.Empty), Char, Boolean and strings do not.
      switch (System.Convert.GetTypeCode(o))
        {
        case TypeCode.Byte : case TypeCode.SByte:
        case TypeCode.UInt16 : case TypeCode.Int16:
        case TypeCode.UInt32 : case TypeCode.Int32:
        case TypeCode.UInt64 : case TypeCode.Int64:
        case TypeCode.Single : case TypeCode.Decimal:
        case TypeCode.Double :
          return true;
        default :
          return false;
        }
      }
    /// <summary>
    /// These overloads short-circuit, so checking stops at the first non-number.
    /// </summary>
    public static bool IsNumber(Object a, Object b) 
      { return IsNumber(a) && IsNumber(b); }
    public static bool IsNumber(Object a, Object b, Object c) 
      { return IsNumber(a) && IsNumber(b) && IsNumber(c); }
    public static bool IsNumber(Object a, Object b, Object c, Object d)
      { return IsNumber(a) && IsNumber(b) && IsNumber(c) && IsNumber(d); }
    public static bool IsNumber(Object a, Object b, Object c, Object d, Object e)
      { return IsNumber(a) && IsNumber(b) && IsNumber(c) && IsNumber(d) && IsNumber(e);  }
    public static bool IsNumber(Object a, Object b, Object c, Object d, Object e, Object f)
      { return IsNumber(a) && IsNumber(b) && IsNumber(c) && IsNumber(d) && IsNumber(e) && IsNumber(f);  }

    /// <summary>
    /// Like IsNumber but limited to the eight integer type codes; a Double holding 2.0 is not an
    /// integer.
    /// </summary>
    public static bool IsInteger (object o) 
      { 
      switch (System.Convert.GetTypeCode(o))
        {
        case TypeCode.Byte : case TypeCode.SByte:
        case TypeCode.UInt16 : case TypeCode.Int16:
        case TypeCode.UInt32 : case TypeCode.Int32:
        case TypeCode.UInt64 : case TypeCode.Int64:
          return true;
        default :
          return false; 
        }
      }
    public static bool IsInteger(Object a, Object b) 
      { return IsInteger(a) && IsInteger(b); }
    public static bool IsInteger(Object a, Object b, Object c) 
      { return IsInteger(a) && IsInteger(b) && IsInteger(c); }
    public static bool IsInteger(Object a, Object b, Object c, Object d)
      { return IsInteger(a) && IsInteger(b) && IsInteger(c) && IsInteger(d); }
    public static bool IsInteger(Object a, Object b, Object c, Object d, Object e)
      { return IsInteger(a) && IsInteger(b) && IsInteger(c) && IsInteger(d) && IsInteger(e);  }
    public static bool IsInteger(Object a, Object b, Object c, Object d, Object e, Object f)
      { return IsInteger(a) && IsInteger(b) && IsInteger(c) && IsInteger(d) && IsInteger(e) && IsInteger(f);  }


    /// <summary>
    /// Replaces the Unicode minus sign with an ASCII hyphen before converting, so "−5" parses as
    /// -5.
    /// </summary>
    public static int ToInt32 (string s) 
      { return System.Convert.ToInt32(s.Replace("−","-")); }

    public static double ToDouble (string s)
      { return System.Convert.ToDouble(s.Replace("−","-")); }

    //------ Namespace magic -------------------------------------

    public static ArrayList namespaceSearchPath = new ArrayList();

    //<summary>Search for a type by name</summary>
    public static Type SearchForType(string name) 
      {
      // Type.GetType with a bare name only searches the calling assembly and mscorlib. If that
      // fails, every loaded assembly is scanned, and the first type found in assembly order wins.
      Type type = Type.GetType(name);
      // A dot means the name is matched against FullName; otherwise against the simple Name, in
      // any namespace. namespaceSearchPath plays no part here.
      bool fullyQualified = (name.IndexOf('.') >=0);
      if (type != null) return type;

      foreach (Assembly i in AppDomain.CurrentDomain.GetAssemblies())
        if (fullyQualified) 
          {
          foreach (Type j in i.GetTypes())
            if (j.FullName == name)
              return j;
          }
        else 
          {
            foreach (Type j in i.GetTypes())
            if (j.Name == name)
              return j;
          }
      return null;
      }

    //<summary>Is the named namespace on the list of namespaces
    // to import from?</summary>
    private static bool ImportingFromNamespace(string name) 
      {
      // Exact, case-sensitive string comparison.
      foreach (string i in namespaceSearchPath)
        if (i == name) return true;
      return false;
      }

    //<summary>Add a namespace to the list of namespaces to search for
    // type and variable bindings in.</summary>
    public static void AddNamespaceSearchPath(object[] path) 
      {
      // Accepts symbols (their name) or strings. Any other element throws ArgumentTypeException,
      // and elements before it stay added.
      for (int ii=0; ii<path.Length; ii++)
        {
        object o = path[ii];
        string toAdd = null;
        if (o is Symbol)
          toAdd = ((Symbol)o).name;
        else if (o is String)
          toAdd = (String)o;
        else
          throw new ArgumentTypeException("namespace", o, typeof(String));
        // Inserting at the front means later additions are tried first. For example, adding [A, B]
        // to an empty path gives [B, A]; a namespace already present keeps its place.
        if (!ImportingFromNamespace(toAdd))
          namespaceSearchPath.Insert(0, toAdd);
        }    
      }

    //<summary> Check to see if the type is visible 
    //from a namespace we're importing. </summary>
    public static bool IsVisible(Type t) 
      {
      // A type is visible when its full name is exactly a search-path namespace plus "." plus its
      // simple name.
      string fullName = t.FullName;
      string name = t.Name;
      foreach (string currentNamespace in namespaceSearchPath) 
        if (fullName == currentNamespace + "." + name)
          return true;
      return false;
      }

    //<summary> Look for a class in any namespace we import from</summary>
    public static object MaybeImportVariable (GlobalVariable v) 
      {
      // Used for an undefined global: it looks for a type whose simple name equals the variable's
      // name and whose namespace is on the search path. Types are visited in assembly order, so
      // the first qualifying type wins, whatever the namespace order.
      string className = v.name.name;
      foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        foreach (Type t in a.GetTypes())
          if (t.Name == className)
            foreach (string namespaceName in namespaceSearchPath)
              if (t.FullName == namespaceName + "." + className)
                {
                // The type is stored as the variable's value and marked defined, so later uses
                // need not search again.
                v.value = t;
                v.definedP = true;
                return t;
                }
      throw new UndefinedVariableException(v);
      }
    //------------------------------------------------------------
    // Visibility

    public static MemberInfo[] GetMembers(Type t, string name) 
      {
      // Returns public instance and static methods, fields and properties with that name,
      // including inherited ones. No match gives an empty array.
      return (t.GetMember(name, 
                          MemberTypes.Method | MemberTypes.Field | MemberTypes.Property, 
                          BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public));
      }


    //---------------------------- Equivalence ----------------------------------------
    public static bool TreeEquivalent(object a, object b)
      { 
      // Two lists are equal when they have the same Count and their elements are equal pairwise,
      // recursively. A list never equals a non-list. Non-list values go through Equivalent first,
      // then through reflected Equals.
      IList aList = a as IList;
      if (aList == null)
        if (Equivalent(a, b))
          return true;
        else if (a == null || b == null)
          return (a==b);
        else 
          {
          // Equals is called on whichever value's type the other one is an instance of, trying a's
          // type first. Values of unrelated types are unequal.
          Type type = a.GetType();
          if (type.IsInstanceOfType (b))
            return ((bool)type.InvokeMember("Equals", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
                                            null, a, new Object[] { b } ));
          else 
            {
            type = b.GetType();
            if (type.IsInstanceOfType (a))
              return ((bool)type.InvokeMember("Equals", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
                                              null, b, new Object[] { a } ));
            else
              return false;
            }
          }
      else 
        {
        IList bList = b as IList;
        if (bList == null)
          return false;
        else 
          {
          int length = aList.Count;
          if (bList.Count != length) 
            return false;
          else 
            {
            for (int i=0; i<length; i++) 
              if (!TreeEquivalent(aList[i], bList[i]))
                return false;
            return true;
            }
          }
        }
      }

    /// <summary>
    /// Nulls equal only nulls. Int32, Single and Double compare numerically across those three
    /// types by C#'s usual promotion, so 1 equals 1.0. String, Char and Boolean need the same type
    /// code. Every other type code is handed to VectorSpace.Equals.
    /// </summary>
    public static bool Equivalent(Object a, Object b)
      {
      if (a == null)
        return (b == null);
      else if (b == null) 
        return false;
      else 
        {
        TypeCode aType = Type.GetTypeCode(a.GetType());
        TypeCode bType = Type.GetTypeCode(b.GetType());
        switch (aType)
          {
          // Only Int32, Single and Double are paired here. For example, a boxed Int64 on the right
          // falls to default and compares unequal.
          case TypeCode.Int32:
            switch (bType) 
              {
              case TypeCode.Int32:
                return (int)a == (int) b;
              case TypeCode.Single:
                return (int)a == (float)b;
              case TypeCode.Double:
                return (int)a == (double)b;
              default:
                return false;
              }
          case TypeCode.Single:
            switch (bType) 
              {
              case TypeCode.Int32:
                return (float)a == (int)b;
              case TypeCode.Single:
                return (float)a == (float)b;
              case TypeCode.Double:
                // The float is widened to double, so 0.1f does not equal 0.1.
                return (float)a == (double)b;
              default:
                return false;
            }
          case TypeCode.Double:
            switch (bType) 
              {
              case TypeCode.Int32:
                return (double)a == (int)b;
              case TypeCode.Single:
                return (double)a == (float)b;
              case TypeCode.Double:
                return (double)a == (double)b;
              default:
                return false;
            }
          case TypeCode.String:
            return (aType == bType) && ((string)a == (string)b);
          case TypeCode.Char:
            return ((aType == bType) && ((char)a == (char)b));
          case TypeCode.Boolean:
            return ((aType == bType) && ((bool)a == (bool)b));
          default:
            return VectorSpace.Equals(a, b);
          }
        }
      }

    //----------------------------------- Designed to be right for reentrancy -------------------------------------

    public static object UnwindProtect(Procedure thunk, Procedure cleanup) 
      {
      object result = null;
      // The mark is taken before the thunk runs, so the evaluation stack can be reset to this
      // depth however the thunk exits.
      EvalStack.Mark stackMark = new EvalStack.Mark(TopLevel.evalStack); 
      try 
        {
        result = thunk.Call();
        }
      finally 
        {
        // The stack is reset before cleanup runs, so cleanup starts from the depth at entry. A
        // cleanup exception replaces any exception the thunk threw.
        stackMark.ResetToMark();
        cleanup.Call();
        }
      return result;
      }

    /// <summary>
    /// On any exception, the stack is reset and the exception object itself is returned as the
    /// result, so callers must tell errors apart from values by type.
    /// </summary>
    public static object IgnoreErrors(Procedure thunk) 
      {
      object result = null;
      EvalStack.Mark stackMark = new EvalStack.Mark(TopLevel.evalStack); 
      try 
        { result = thunk.Call(); }
      catch (Exception e) 
        {
        stackMark.ResetToMark();
        result = e; 
        }
      return result;
      }

    // Handler is a procedure of the caught exception
    public static object Catch(Procedure thunk, Type exceptionClass, Procedure handler) 
      {
      object result = null;
      EvalStack.Mark stackMark = new EvalStack.Mark(TopLevel.evalStack); 
      try 
        { 
        result = thunk.Call();
        }
      catch (Exception e)
          {
          // Only exceptions of the given class or a subclass are handled. Others are rethrown
          // unchanged with throw; and without a stack reset, leaving the frames for an outer
          // handler.
          if (exceptionClass.IsInstanceOfType(e)) 
            {
            stackMark.ResetToMark();
            result = handler.Call(e);
            }
          else
            throw;
          }
      return result;
      }

    public static object WithEscape(Procedure proc) 
      {
      // A fresh Escape is passed to proc. Calling it from anywhere inside proc unwinds back here
      // and makes its argument the result of WithEscape.
      Escape escape = new Escape();
      object result = null;

      EvalStack.Mark stackMark = new EvalStack.Mark(TopLevel.evalStack); 
      try 
        { result = proc.Call(escape); }
      catch (Escape.Exception e) 
        {
        // Matched by the identity of the exception instance, so an escape belonging to an outer
        // WithEscape passes through this one.
        if (e == escape.exception) 
          {
          stackMark.ResetToMark();
          result = escape.returnValue;
          }
        else 
          throw;
        }
      return result;
      }
    }  
 
  /// <summary>
  /// A one-argument procedure that records its argument and then throws its own exception instance,
  /// which WithEscape recognises.
  /// </summary>
  public class Escape : CallInterfaceProcedure
    {
    public object returnValue;

    public override object Call(object arg) 
      {
      returnValue = arg;
      throw exception; 
      }

    /// <summary>
    /// Inside this class, Exception resolves to the nested Escape.Exception, and one instance is
    /// created per Escape, which gives each escape a distinct identity.
    /// </summary>
    public Exception exception = new Exception();
    public class Exception : System.Exception 
      { }
    }

  public class TypeMaker
    {
    private static ModuleBuilder module;
    /// <summary>
    /// Runs once, and all types made later share this single run-only module, held only in memory.
    /// </summary>
    static TypeMaker() 
      {
      AppDomain domain = Thread.GetDomain();
      AssemblyName assemblyName = new AssemblyName();
      assemblyName.Name = "MetaDynamicCode";
      AssemblyBuilder assemblyBuilder = domain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
      module = assemblyBuilder.DefineDynamicModule("MetaDynamicCode");
      }

    /// <summary>
    /// Defines a type with one public object field per symbol, in list order. Every element must be
    /// a Symbol, or the foreach cast throws. A name already defined in the module makes DefineType
    /// throw.
    /// </summary>
    public static Type MakeType (Symbol name, IList fields) 
      {
      TypeBuilder tb = module.DefineType(name.name);
      foreach (Symbol i in fields)
        tb.DefineField(i.name, typeof(object), FieldAttributes.Public);
      return (Type)tb.CreateType();
      }
    }

  }
