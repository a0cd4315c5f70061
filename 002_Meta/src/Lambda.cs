/*
 * Implements procedures made from arrow forms, and the with and with* binding forms. Initialize
 * binds the arrow and both with names to their parsers. Both parsers call MakeLambda, which
 * numbers the parameters, makes a LocalEnvironmentParser one nesting level deeper and parses the
 * body with it. A LambdaExpression evaluates to an InterpretedProcedure that holds the current
 * environment. Its Apply checks the argument count and runs the body in a fresh Environment. A
 * with form becomes an immediate call of such a lambda on its parsed values.
 */
using System;

namespace Meta
{
public abstract class Lambdas
  {
  /// <summary>
  /// [args ... → body ...] makes a procedure; [with name = value ... body ...] calls one at once,
  /// and with* lets each value see the names bound before it.
  /// </summary>
  public static void Initialize()
    {
    Parser.DefineB("->", new LambdaParser());
    Parser.DefineB("with", new WithParser(false));
    Parser.DefineB("with*", new WithParser(true));
    }

  /// <summary>
  /// Parses what makeBody reads under a parser that binds names as locals of a new procedure.
  /// </summary>
  public static LambdaExpression MakeLambda(object[] names, Parser p, Func<Parser, Expression> makeBody)
    {
    LocalEnvironmentParser parent = p as LocalEnvironmentParser;
    // The level is 1 at top level, or one more than that of the LocalEnvironmentParser the form is
    // parsed under.
    int level = (parent == null) ? 1 : parent.nestingLevel + 1;
    LocalVariable[] variables = new LocalVariable[names.Length];
    for (int i = 0; i < names.Length; i++)
      {
      if (!(names[i] is Symbol))
        throw new SyntaxError("A parameter must be a name", names[i]);
      // Each parameter's index is its position in names, the same position its argument takes in
      // the array Apply stores in the Environment.
      variables[i] = new LocalVariable((Symbol) names[i], i, level);
      }
    LambdaExpression lambda = new LambdaExpression(names, level);
    // The body is parsed only after the variables exist, so the parser handed to makeBody already
    // knows these names.
    lambda.body = makeBody(new LocalEnvironmentParser(null, null, names, variables, p, level));
    return lambda;
    }
  }

public class LambdaExpression : Expression
  {
  public object[] arguments;
  public Expression body;
  public int nestingLevel;

  public LambdaExpression(object[] argumentsArg, int nestingLevelArg)
    {
    arguments = argumentsArg;
    nestingLevel = nestingLevelArg;
    BaseInitializer();
    }

  public override Expression Simplify(Expression parent)
    {
    enclosingExpression = parent;
    body = body.Simplify(this);
    return this;
    }

  public override object Unparse()
    {
    BeginExpression b = body as BeginExpression;
    // A body of several forms is a BeginExpression. The first element of its unparsed form is
    // dropped so that the forms follow the arrow one by one.
    object[] forms = (b == null) ? new object[] { body.Unparse() } : (object[]) SequenceUtils.WithoutPrefix((object[]) b.Unparse(), 1);
    // The result is the parameters, then the arrow, then the body forms, such as [x y → body].
    return SequenceUtils.Append2(SequenceUtils.Append2(arguments, new object[] { Symbol.lambdaArrow }), forms);
    }

  /// <summary>
  /// Captures env, so the procedure sees the variables around the lambda when it is applied later.
  /// </summary>
  public override object Eval(Environment env)
    { return new InterpretedProcedure(this, env); }

  public override void Compile(object env, Compiler c)
    { c.EmitLambda(this, env); }
  }

public abstract class InterpretedProcedureBase : ApplyInterfaceProcedure
  {
  public LambdaExpression sourceExpression;
  string documentation;

  public override string Documentation
    { get { return documentation; } }

  public void SetDocumentation(string doc)
    { documentation = doc; }

  public override object[] Arglist
    { get { return sourceExpression.arguments; } }
  }

/// <summary>
/// What a lambda evaluates to: its expression and the environment it was made in.
/// </summary>
public class InterpretedProcedure : InterpretedProcedureBase
  {
  public Environment environment;

  public InterpretedProcedure(LambdaExpression sourceExpressionArg, Environment environmentArg)
    {
    sourceExpression = sourceExpressionArg;
    environment = environmentArg;
    }

  public override object Apply(object[] args)
    {
    CheckNargs(args, sourceExpression.arguments.Length);
    // The arguments are cloned so the new environment does not share the caller's array.
    Environment env = new Environment(this, (object[]) args.Clone(), environment, sourceExpression.nestingLevel);
    // When the breakpoint flag is set, TopLevel.BreakPoint gets the body and the new environment
    // before the body runs.
    if (breakpoint)
      TopLevel.BreakPoint(sourceExpression.body, env);
    return sourceExpression.body.Eval(env);
    }
  }

public class LambdaParser : Parser
  {
  public override object IndentStyle
    { get { return Symbol.sBody; } }

  public override object[] Arglist
    { get { return new object[] { "args ...", "→", "body ..." }; } }

  public override Expression Parse(object z, Parser p)
    {
    object[] expression = (object[]) z;
    int arrow = Array.IndexOf(expression, Symbol.lambdaArrow);
    // An arrow as the last element leaves nothing to run, so [x →] is rejected.
    if (arrow == expression.Length - 1)
      throw new SyntaxError("A procedure needs a body after the arrow", expression);
    // Everything before the arrow is a parameter and the body starts just after it. In [x y → [+ x
    // y]] the arrow is at index 2, the parameters are x and y, and the body starts at index 3.
    return Lambdas.MakeLambda(SequenceUtils.Prefix(expression, arrow), p,
                              bodyParser => BeginExpression.ParseBody(expression, arrow + 1, bodyParser));
    }
  }

/// <summary>
/// [with a = 1 b = 2 body ...] is a call of [a b → body ...] on 1 and 2; with* nests one such
/// call per name.
/// </summary>
public class WithParser : Parser
  {
  static Symbol equalSign = Symbol.Intern("=");
  bool sequential;

  public WithParser(bool sequentialArg)
    { sequential = sequentialArg; }

  public override object IndentStyle
    { get { return Symbol.sWith; } }

  public override object[] Arglist
    { get { return new object[] { "name = value ...", "body ..." }; } }

  public override Expression Parse(object z, Parser p)
    {
    object[] expression = (object[]) z;
    // Definitions come as triples of name, = and value, starting at index 1. For [with a = 1 b = 2
    // body], end moves from 1 to 4 to 7, where the body starts.
    int end = 1;
    while (end + 2 < expression.Length && expression[end + 1] == equalSign)
      end += 3;
    // No element is left after the definitions, as in [with a = 1], where end reaches 4, the
    // length.
    if (end == expression.Length)
      throw new SyntaxError("with needs a body after its definitions", expression);
    return ParseFrom(expression, 1, end, p);
    }

  Expression ParseFrom(object[] expression, int start, int end, Parser p)
    {
    // with binds all names in one lambda, while with* takes one definition per call and nests the
    // rest inside it. [with* a = 1 b = 2 body] becomes [[a → [[b → body] 2]] 1], so 2 is parsed
    // where a is already bound.
    int count = sequential ? Math.Min(1, (end - start) / 3) : (end - start) / 3;
    // With no definitions left, only the body remains, and it is read by the current parser.
    if (count == 0)
      return BeginExpression.ParseBody(expression, end, p);
    object[] names = new object[count];
    Expression[] values = new Expression[count];
    for (int i = 0; i < count; i++)
      {
      names[i] = expression[start + 3 * i];
      // Values are parsed with p, the parser outside the new lambda, so in with they cannot refer
      // to the names being bound.
      values[i] = p.Parse(expression[start + 3 * i + 2], p);
      }
    LambdaExpression lambda = Lambdas.MakeLambda(names, p,
                                                 bodyParser => ParseFrom(expression, start + 3 * count, end, bodyParser));
    return ApplicationConstructor.MakeApplication(lambda, values);
    }
  }
}
