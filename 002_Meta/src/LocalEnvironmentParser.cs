/*
 * Resolves symbols for one local scope during parsing. A symbol equal to the scope's own name maps
 * to its self variable. A symbol found among the local names maps to the variable at the same
 * index. Anything else, including non-symbol input, is handed to the parent parser with the same
 * subparser, so lookups chain outward scope by scope.
 */
using System;

namespace Meta
{
/// <summary>
/// Resolves symbols bound in a local environment, deferring everything else to the parent parser.
/// </summary>
public class LocalEnvironmentParser : Parser
  {
  private Symbol selfName;
  private LocalVariable selfVariable;
  private object[] names;
  /// <summary>
  /// Parallel to names: variables[i] is the binding for names[i].
  /// </summary>
  private LocalVariable[] variables;
  private Parser parent;
  public int nestingLevel;

  public LocalEnvironmentParser(Symbol selfNameArg, LocalVariable selfVariableArg,
                                object[] namesArg, LocalVariable[] variablesArg,
                                Parser parentArg, int nestingLevelArg)
    {
    selfName = selfNameArg;
    selfVariable = selfVariableArg;
    names = namesArg;
    variables = variablesArg;
    parent = parentArg;
    nestingLevel = nestingLevelArg;
    }

  public override Expression Parse (object tuple, Parser subparser)
    {
    Symbol sym = tuple as Symbol;
    if (sym != null) 
      {
      // Compared by reference, which works because symbols are interned. The self name is checked
      // before the local names, so it wins if it also appears among them.
      if ((object)sym == (object)selfName)
        return selfVariable;
      int index = SequenceUtils.IndexOf(names, sym);
      if (index >= 0)
        return variables[index];
      else
        return parent.Parse(tuple, subparser);
      }
    else
      return parent.Parse(tuple, subparser);
    }
  }
}
