/*
 * Implements the while loop, along with the when and unless forms that parse into Conditional
 * nodes. WhileParser parses the body forms and then the test into a WhileExpression. Each pass
 * evaluates the test and then runs the body through the base helper. WhenParser and UnlessParser
 * use a single body form directly and wrap several in a BeginExpression. Unless negates its test
 * by applying the not procedure that it looks up at parse time.
 */
using System;
using System.Reflection;

namespace Meta {
  public class WhileExpression:BodyExpression {
    public Expression test;

    public WhileExpression(Expression testArg, Expression[] bodyArg) {
      test = testArg;
      body = bodyArg;
    }

  public override Expression Simplify(Expression parent) {
      enclosingExpression = parent;

    test = test.Simplify(this);
    for (int i = 0; i < body.Length; i++) {
      body[i] = body[i].Simplify(this);
    }
    return this;
  }

  public override object Unparse() {
    // Two leading slots hold the while keyword and the test, so the body starts at index 2.
    Object[] line = new Object[body.Length + 2];
    line[0] = Symbol.sWhile;
    line[1] = test.Unparse();
    for (int i = 0; i < body.Length; i++) {
      line[i + 2] = body[i].Unparse();
    }
    return line;
  }

  public override object Eval(Environment e) {
    // The test is re-evaluated before every pass and must be a bool, or the cast throws
    // InvalidCastException. A test that is false at the start runs the body zero times.
    while ((bool) test.Eval(e)) {
      EvalBody(body, e);
    }
    // The body's results are discarded, and the loop itself yields Missing.Value.
    return Missing.Value;
  }

  public override void Compile(object e, Compiler c) 
  {
    throw new Exception("Can't compile while (yet)"); 
  }

  }



    public class WhileParser:Parser
    {
        public WhileParser()
        {
        }

        public override object IndentStyle
        {
	  // Body-style indentation is used here, unlike the plain forms that return null.
	  get { return Symbol.sBody; }
        }

        public override object[] Arglist
        {
            get { return new object[] {"test", "body ..."}; }
        }

        public override Expression Parse(Object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            CheckLength(expression, 2, 0);

            // subtract 2 for the while keyword and the test
            int bodyLength = expression.Length - 2;
            Expression[] body = new Expression[bodyLength];

            for (int i = 0; i < bodyLength; i++) {
                body[i] = p.Parse(expression[i + 2], p);
            }
            // The body forms are parsed before the test, so any side effects of parsing happen in
            // that order.
            return new WhileExpression(p.Parse(expression[1], p), body);
        }
    }

    public class WhenParser:Parser
    {
        public WhenParser()
        {
        }

        public override object IndentStyle
        {
	  get { return Symbol.sBody; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"test", "body ..."}; }
        }

        public override Expression Parse(Object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            CheckLength(expression, 3, 0);
            Expression test = p.Parse(expression[1], p);
            // With exactly one body form, that form is the consequent and no begin wrapper is
            // built.
            if (expression.Length == 3)
                return new Conditional(test, p.Parse(expression[2], p), null);
            Expression[] body = new Expression[expression.Length - 2];
            for (int i = 0; i < body.Length; i++)
                body[i] = p.Parse(expression[i + 2], p);
            // The BeginExpression is built directly rather than through ParseBody, which is safe
            // here because there are at least two forms.
            return new Conditional(test, new BeginExpression(body), null);
        }
    }

    public class UnlessParser:Parser
    {
        public UnlessParser()
        {
        }

        public override object IndentStyle
        {
	  get { return Symbol.sBody; }
        }

        public override object[] Arglist
        {
            get { return new Object[] {"test", "body ..."}; }
        }

        public override Expression Parse(Object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            CheckLength(expression, 3, 0);
	    // Resolves not at parse time. The test becomes an application of not to the parsed
	    // condition, for example [unless t a b] becomes if [not t] then [begin a b].
	    Expression notExpression = p.Lookup(Symbol.sNot);
	    Expression notTest = ApplicationConstructor.MakeApplication(notExpression, new Expression[] { p.Parse(expression[1], p) }); 

            if (expression.Length == 3)
                return new Conditional(notTest, p.Parse(expression[2], p), null);
            Expression[] body = new Expression[expression.Length - 2];
            for (int i = 0; i < body.Length; i++)
                body[i] = p.Parse(expression[i + 2], p);
            return new Conditional(notTest, new BeginExpression(body), null);
        }
    }

}
