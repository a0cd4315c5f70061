namespace Meta
{
/// <summary>
/// A rewriter is just another parser.  It holds a Meta procedure which is the fixed-point of the rewrite.
/// </summary>
public class Rewriter : Parser
  {
  public Procedure rewriteProcedure;

  public Rewriter(Procedure rewriteProcedureArg)
    { rewriteProcedure = rewriteProcedureArg; }

  public object Name
    { get { return rewriteProcedure.name; } }

  /// <summary>
  /// The rewrite procedure gets the form and the subparser wrapped as a procedure, and must return
  /// an Expression or the cast fails.
  /// </summary>
  public override Expression Parse(object tuple, Parser subparser)
    { return (Expression)rewriteProcedure.Call(tuple, new ParserWrapper(subparser)); }
  }
}
