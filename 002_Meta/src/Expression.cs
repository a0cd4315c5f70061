/*
 * Defines the base node type of the interpreter's expression tree and its simplest kinds:
 * constants, global and local variables, and a placeholder used to show return values at
 * breakpoints. Each node can be evaluated in an Environment, turned back into data by Unparse,
 * compiled through a Compiler, and linked to its parent by Simplify. Nodes copy the static
 * currentSourceFile and currentSourceDefinition when BaseInitializer runs in their constructors,
 * so these must be set before the nodes of a definition are built.
 */
using System;

namespace Meta {
    public abstract class Expression {

	public bool breakpoint;
	public string sourceFile;
	public string definedIn;
	public Expression enclosingExpression;

	// Evaluate an expression in an environment.

	public static bool singleStepMode = false;

	public abstract object Unparse();
	public abstract object Eval(Environment env);
	public abstract void Compile(object environment, Compiler c);

	public static string currentSourceFile = null;
	public static string currentSourceDefinition = null;

	/// <summary>
	/// Accepts either an expression or an interpreted procedure's source expression, and returns it
	/// only when both its source file and defining name were recorded; anything else gives null.
	/// </summary>
	public static Expression FindableExpression(object x) {
	    Expression e
	      = x is Expression ? (Expression) x
	      : x is InterpretedProcedureBase ? ((InterpretedProcedureBase) x).sourceExpression
	      : null;
	    if (e != null && e.sourceFile != null && e.definedIn != null) return e;
	    return null;
	}
	
	/// <summary>
	/// Evaluates every expression in order, discarding all but the last value: with three
	/// expressions the first two run for effect and the third's value is returned. An empty body
	/// returns null.
	/// </summary>
	public static object EvalBody(Expression[] exps, Environment env) {
	    int i;
	    int last = exps.Length - 1;
	    for(i = 0; i < last; i++) exps[i].Eval(env);
	    if(exps.Length > 0) return exps[last].Eval(env);
	    else return null;
	}
	
	/// <summary>
	/// Called at the start of Eval so that single-step mode or a breakpoint on this node pauses
	/// before anything is evaluated.
	/// </summary>
	protected void EvalPreamble(Environment env) {
	    if(singleStepMode || breakpoint) TopLevel.BreakPoint(this, env);
	}

	public void BaseInitializer() {
	    sourceFile = currentSourceFile;
	    definedIn = currentSourceDefinition;
	}

	public virtual Expression Simplify(Expression parent) {
	    enclosingExpression = parent;
	    return this;
	}
    }

    public abstract class BodyExpression : Expression {
	public Expression[] body;
    }
    
    // Simple expressions.

    public class Constant : Expression {
	public object value;
	
	public Constant(object valueArg) {
	    value = valueArg;
	    BaseInitializer();
	}
	
	/// <summary>
	/// Symbols and arrays are wrapped in a quote form so that reading the output back yields this
	/// value rather than a variable reference or a call; a symbol x becomes [quote, x].
	/// </summary>
	public override object Unparse() {
	    object x = value;
	    if(x is Symbol || x is object[])
		return new object[]{Symbol.sQuote, x};
	    else return value;
	}
	public override object Eval(Environment env) {return value;}
	public override void Compile(object env, Compiler comp) {
	    comp.EmitConstant(this, env);
	}
    }

    /// <summary>
    /// Carries a call's result into a breakpoint pause; it skips BaseInitializer, so it has no
    /// source file, its Eval just returns false and its Compile emits nothing.
    /// </summary>
    public class ReturnValuePlaceholder : Expression {
	public object returnValue;

	public ReturnValuePlaceholder(object returnValueArg, Expression enclosingExpressionArg) {
	    returnValue = returnValueArg;
	    enclosingExpression = enclosingExpressionArg;
	}

	public override object Unparse() {return returnValue;}
	public override object Eval(Environment e) {return false;}
	public override void Compile(object ignore1, Compiler ignore2) {}
    }

    public abstract class Variable : Expression {
	public Symbol name;
	
	public override object Unparse() {return name;}
	public virtual void SetValueB(object v, Environment env) {}
    }

    public abstract class MetaException : System.Exception {}

    public class UndefinedVariableException : MetaException {
	public GlobalVariable variable;
	public UndefinedVariableException(GlobalVariable variableArg) {
	    variable = variableArg;
	}

	public override string Message {
	    get {return "Attempt to use a global variable, \"" + variable.name.name + "\", that has not been given a value.";}
	}
    }
    
    public class GlobalVariableReference : Variable {
	public GlobalVariable variable;
	
	public GlobalVariableReference(GlobalVariable variableArg, Expression enclosingExpressionArg) {
	    variable = variableArg;
	    enclosingExpression = enclosingExpressionArg;
	    BaseInitializer();
	}
	
	public override object Unparse() {return variable.Unparse();}
	public override object Eval(Environment env) {
	    if(variable.definedP) return variable.value;
	    return Utilities.MaybeImportVariable(variable);
	}
	public override void Compile(object env, Compiler c) {
	    c.EmitGlobal(variable, env);
	}
    }
    
    public class GlobalVariable : Variable {
	public object value;
	public bool definedP;
	public string documentation;
	
	public GlobalVariable(Symbol nameArg) {
	    name = nameArg;
	    // Missing.Value marks an unset value; definedP, not the value, decides whether a lookup
	    // falls back to MaybeImportVariable.
	    value = System.Reflection.Missing.Value;
	    definedP = false;
	    documentation = null;
	    BaseInitializer();
	}

	public override void SetValueB(object v, Environment env) {
	    definedP = true;
	    value = v;
	}

	public void SetValueB(object v) {SetValueB(v, null);}
	
	/// <summary>
	/// Leaves the shared variable object without a parent; each use site gets its own
	/// GlobalVariableReference holding that parent.
	/// </summary>
	public override Expression Simplify(Expression parent) {
	    return (Expression) new GlobalVariableReference(this, parent);
	}
	
	// Eval is only used if reference is in an unsimplified expression.
	public override object Eval(Environment env) {
	    if(definedP) return value;
	    return Utilities.MaybeImportVariable(this);
	}

	public override void Compile(object env, Compiler c) {
	    c.EmitGlobal(this, env);
	}
    }
    
    public class LocalVariable : Variable {
	public int index;
	public int snl;
	
	public LocalVariable(Symbol nameArg, int indexArg, int snlArg) {
	    name = nameArg;
	    index = indexArg;
	    snl = snlArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    return env.EnvLookup(index, snl);
	}
	
	public override void SetValueB(object newValue, Environment env) {
	    env.EnvSetB(index, snl, newValue);
	}

        /// <summary>
        /// Unlike the base version, this returns the node without recording the parent in
        /// enclosingExpression.
        /// </summary>
        public override Expression Simplify(Expression parent) {
            return this;
	}
	
	public override void Compile(object env, Compiler c) {
	    c.EmitLocal(this, env);
	}
    }
}
