/*
 * Implements the if special form. ConditionalParser accepts a list of three or four elements and
 * parses the test, the consequent and an optional alternative into a Conditional node. Simplify
 * walks each child with this node as parent and skips a null alternative. Eval runs only the
 * branch chosen by the test, and Unparse rebuilds the if list in its three- or four-element shape.
 */
using System;
using System.Reflection;

namespace Meta {
  public class Conditional: Expression {
    public Expression test;
    public Expression consequent;
    public Expression alternative;

    public Conditional(Expression testArg, 
                       Expression consequentArg,
                       Expression alternativeArg) {
      test = testArg;
      consequent = consequentArg;
      alternative = alternativeArg;
      BaseInitializer();
    }

    public override Expression Simplify(Expression parent) {
        enclosingExpression = parent;
      test = test.Simplify(this);
      consequent = consequent.Simplify(this);
      if (alternative != null)
        alternative = alternative.Simplify(this);
      return this;
    }

    public override object Unparse() {
      Expression t = test,con = consequent,alt = alternative;
      // A missing alternative is written back as the short three-element form, so parsing and
      // unparsing give the same shape.
      if (alt == null) {
	return new Object[]{Symbol.sIf,t.Unparse(),con.Unparse()};
      } else {
	return new Object[]{Symbol.sIf,t.Unparse(),con.Unparse(),alt.Unparse()};
      }
    }
  
    public override object Eval(Environment env) {
      EvalPreamble(env);

      Object result = test.Eval(env);
      // The test must produce a real bool; there is no truthiness, so a null or an integer raises
      // ArgumentTypeException instead of choosing a branch.
      if (!(result is bool))
	throw new ArgumentTypeException("test", result, typeof(bool));

      if ((bool) result) { 
	return consequent.Eval(env);
      } else if (alternative == null) {
	// A false test with no alternative yields Missing.Value rather than null, which marks the
	// result as no value.
	return Missing.Value; 
      } else { 
	return alternative.Eval(env);
      }
    }

    public override void Compile(object env, Compiler comp) 
    {
	comp.EmitConditional(this, env);
    }
  }

    public class ConditionalParser:Parser
    {
        public ConditionalParser()
        {
        }

        public override object IndentStyle
        {
            get { return null; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"test", "consequent", "optional: alternative"}; }
        }

        public override Expression Parse(object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            // Length 3 is [if test then], and length 4 adds the else branch. Any other count,
            // including [if test], is a syntax error.
            if (expression.Length != 3 && expression.Length != 4)
                throw new SyntaxError("Wrong number of arguments to if", expression);

            if (expression.Length == 3)
                return new Conditional(p.Parse(expression[1], p),
                                       p.Parse(expression[2], p), null);
            else return new Conditional(p.Parse(expression[1], p),
                                        p.Parse(expression[2], p),
                                        p.Parse(expression[3], p));
        }
    }


}
