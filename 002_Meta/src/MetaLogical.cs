/*
 * Implements the and and or special forms. AndParser and OrParser parse every element after the
 * keyword into a condition array. Conjunction and Disjunction share the Simplify walk from their
 * abstract base, and each evaluates its conditions left to right, stopping at the first one that
 * decides the result. Unparse rebuilds the keyword list, and compiling either form throws.
 */
using System;

namespace Meta {
  public abstract class ShortcircuitLogicExpression : Expression
  {
      /// <summary>
      /// Conditions stay in source order; evaluation and unparsing both depend on that order.
      /// </summary>
      public Expression[] conditions;

      public override Expression Simplify(Expression parent) {
          enclosingExpression = parent;

          for (int i = 0; i < conditions.Length; i++) {
              conditions[i] = conditions[i].Simplify(this);
          }
          return this;
      }
  }

  public class Conjunction: ShortcircuitLogicExpression {
    public Conjunction (Expression[] conditionsArg) {
      conditions = conditionsArg;
    }

    public override object Unparse() {
      Object[] line = new Object[conditions.Length + 1];
      line[0] = Symbol.sAnd;
      for (int i = 0; i < conditions.Length; i++) {
	line[i + 1] = conditions[i].Unparse();
      }
      return line;
    }

    public override object Eval(Environment e) {
      return ReallyEval(e);
    }

    private Object ReallyEval(Environment e) {
      foreach (Expression expr in conditions) {
	// Each condition is cast to bool, so a non-bool result throws InvalidCastException. Evaluation
	// stops at the first false, and later conditions are never run. With no conditions the loop is
	// skipped and the result is true.
	if (!((bool) expr.Eval(e)))
	  return false;
      }
      // All conditions held. The result is returned boxed as a bool object.
      return true;
    }

    public override void Compile(object env, Compiler comp) 
    { 
	throw new Exception("Can't compile AND yet"); 
    }

  }

    public class AndParser:Parser
    {
        public AndParser()
        {
        }

        public override object IndentStyle
        {
            get { return null; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"conditions .."}; }
        }

        public override Expression Parse(object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            // [and] alone gives an empty array, so the Conjunction evaluates to true. [and a b]
            // gives two conditions taken from indexes 1 and 2.
            Expression[] conditions = new Expression[expression.Length - 1];
            for (int i = 0; i < conditions.Length; i++)
                conditions[i] = p.Parse(expression[i + 1], p);
            return new Conjunction(conditions);
        }
    }

  public class Disjunction: ShortcircuitLogicExpression {
    public Disjunction (Expression[] conditionsArg) {
      conditions = conditionsArg;
    }

    public override object Unparse() {
      Object[] line = new Object[conditions.Length + 1];
      line[0] = Symbol.sOr;
      for (int i = 0; i < conditions.Length; i++) {
	line[i + 1] = conditions[i].Unparse();
      }
      return line;
    }

    public override object Eval(Environment e) {
      return ReallyEval(e);
    }
    private Object ReallyEval(Environment e) {
      foreach (Expression expr in conditions) {
	// Stops at the first true condition. With no conditions, as in a bare [or], the result is
	// false. A non-bool value throws InvalidCastException on the cast.
	if ((bool) expr.Eval(e)) {
	  return true;
           }
      }
      return false;
    }

    public override void Compile(object env, Compiler comp) 
    { 
	throw new Exception("Can't compile OR yet"); 
    }


  }

    public class OrParser:Parser
    {
        public OrParser()
        {
        }

        public override object IndentStyle
        {
            get { return null; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"conditions .."}; }
        }

        public override Expression Parse(object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            // Same layout as AndParser: element 0 is the keyword and the rest are conditions.
            Expression[] conditions = new Expression[expression.Length - 1];
            for (int i = 0; i < conditions.Length; i++)
                conditions[i] = p.Parse(expression[i + 1], p);
            return new Disjunction(conditions);
        }
    }
}
