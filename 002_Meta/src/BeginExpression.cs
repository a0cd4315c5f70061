/*
 * Builds and runs a sequence of body forms. ParseBody parses the elements of a raw list from a
 * start index and wraps them in a BeginExpression, except that a single form is returned
 * unwrapped. BeginParser uses it for the begin keyword by parsing from index 1. Simplify removes a
 * one-form begin from the tree, Unparse rebuilds the begin list, and Eval and Compile hand the
 * body to the base helpers and the compiler.
 */
using System;

namespace Meta {
  public class BeginExpression: BodyExpression {
    public BeginExpression (Expression[] bodyArg) {
      body = bodyArg;
      BaseInitializer();
    }

    /// <summary>
    /// Example: an array of length 4 with start 1 parses three forms into a BeginExpression, and an
    /// array of length 2 yields only the parsed second element. When start equals the length, the
    /// result is a BeginExpression with an empty body.
    /// </summary>
    public static Expression ParseBody (object[] arr, int start, Parser p) {
      int justDoIt = arr.Length - start;
      if (justDoIt == 1) {
	return p.Parse(arr[start], p);
      }
      Expression [] tempExprs = new Expression[justDoIt];
      for (int i = 0; i < justDoIt; i++) {
	tempExprs[i] = p.Parse(arr[start + i], p);
      }
      return new BeginExpression(tempExprs);
    }

    public override Expression Simplify(Expression parent) {
      if (body.Length == 1)
        return body[0].Simplify(parent);
      else {
          // The parent link is set only on the multi-form path. A single form is simplified
          // against the parent directly, so this node drops out of the tree.
          enclosingExpression = parent;

        for (int i = 0; i < body.Length; i++) {
          body[i] = body[i].Simplify(this);
        }
        return this;
      }
    }

    public override object Unparse() {
      Expression [] exprs = body;
      Object [] line = new Object[exprs.Length + 1];
      line[0] = Symbol.sBegin;
      for (int i = 0; i < exprs.Length; i++) {
	line[i + 1] = exprs[i].Unparse();
      }
      return line;
    }

    public override object Eval(Environment env) {
      EvalPreamble(env);

      return EvalBody(body, env);
    }

    public override void Compile(object env, Compiler c) 
    {
	c.EmitBegin(this, env); 
    }

  }

    public class BeginParser:Parser
    {
        public BeginParser()
        {
        }

        public override object IndentStyle
        {
            get { return null; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"body ..."}; }
        }

        public override Expression Parse(object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            CheckLength(expression, 2, 0);
            return BeginExpression.ParseBody(expression, 1, p);
        }
    }


}
