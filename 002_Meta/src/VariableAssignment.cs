/*
 * Assigns a new value to a variable. Evaluation runs the value expression and then stores the
 * result through the variable's SetValueB. Unlike Definition, it passes the current environment,
 * so local bindings can be updated.
 */
using System;
using System.Reflection;

namespace Meta {
  public class VariableAssignment: Expression {
    public Variable var;
    public Expression newValue;

    public VariableAssignment(Variable varArg, 
                              Expression newValueArg) {
      var = varArg;
      newValue = newValueArg;
      BaseInitializer();
    }

    public override Expression Simplify(Expression parent) {
        enclosingExpression = parent;
      newValue = newValue.Simplify(this);
      return this;
    }

    public override object Unparse() {
      return new Object[]{var.Unparse(),
			  Symbol.assignmentArrow,
			  newValue.Unparse()};
    }
    
    public override object Eval(Environment env) {
      EvalPreamble(env);
      
      object val = newValue.Eval(env);
      var.SetValueB(val, env);
      // Assignment yields Missing.Value, not the stored value, so [x <- 5] has no usable result.
      return Missing.Value;
    }
    
    public override void Compile(object env, Compiler c) 
    {
	c.EmitVariableAssignment(this, env);
    }
  }


}
