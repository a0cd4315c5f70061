/*
 * Builds and evaluates function-call nodes for the interpreter's expression tree. MakeApplication
 * picks a node class by argument count: zero to ten arguments get a fixed-arity class that
 * evaluates each argument into a local and calls TracedCall with exactly that many values, and
 * longer calls get ApplicationGeneral, which fills an array and calls TracedApply. The shared
 * Application base holds the function and argument expressions and supplies Simplify, Unparse and
 * the choice of compiler emit routine. Each Eval runs the same sequence: breakpoint preamble,
 * evaluate the function, check it is a Procedure, evaluate arguments left to right, record the
 * node with EvalStack, then call.
 */
using System;

namespace Meta {

    //-------------- Applications -------------------
	
    // Class to be used by reader
    public abstract class ApplicationConstructor {
	/// <summary>
	/// Dispatches on args.Length only; the array itself becomes the node's arguments without
	/// copying, so later writes to it, including those made by Simplify, are seen by the node. For
	/// example a two-argument call yields Application2, an empty array yields Application0, and an
	/// eleven-argument call falls through to ApplicationGeneral.
	/// </summary>
	public static Expression MakeApplication(Expression f, Expression[] args) {
	    int nArgs = args.Length;
	    switch(nArgs) {

	      case 0: return (Expression) new Application0(f, args);
	      case 1: return (Expression) new Application1(f, args);
	      case 2: return (Expression) new Application2(f, args);
	      case 3: return (Expression) new Application3(f, args);
	      case 4: return (Expression) new Application4(f, args);
	      case 5: return (Expression) new Application5(f, args);
	      case 6: return (Expression) new Application6(f, args);
	      case 7: return (Expression) new Application7(f, args);
	      case 8: return (Expression) new Application8(f, args);
	      case 9: return (Expression) new Application9(f, args);
	      case 10: return (Expression) new Application10(f, args);
	      default: return (Expression) new ApplicationGeneral(f, args);
	    }
	}
    }

    /// <summary>
    /// Passed to EvalStack.Throw when the function position of a call evaluates to something other
    /// than a Procedure; the message is fixed and the bad value is kept in offendingProcedure.
    /// </summary>
    public class BadProcedureException : MetaException {
	/// <summary>
	/// The value the function position evaluated to, kept so a handler can show what was called.
	/// </summary>
	public object offendingProcedure;
	
        public BadProcedureException(object offendingProcedureArg) {
	    offendingProcedure = offendingProcedureArg;
	}
	public override string Message {
	    get {return "Attempt to call something that wasn't a procedure";}
	}
    }
    
    /// <summary>
    /// Common base for all call nodes. The fixed-arity subclasses index arguments directly, so the
    /// length of arguments must match the arity class MakeApplication chose.
    /// </summary>
    public abstract class Application : Expression {
	public Expression function;
	public Expression[] arguments;
	
	/// <summary>
	/// Replaces the function and each argument in place with whatever node its Simplify returns,
	/// passing this node as their parent, and records parent as this node's enclosing expression. A
	/// child may come back as a different node, as a GlobalVariable does when it turns into a
	/// GlobalVariableReference, which is why the results are stored back.
	/// </summary>
	public override Expression Simplify(Expression parent) {
	    enclosingExpression = parent;
	    function = function.Simplify(this);
	    for(int i = 0; i < this.arguments.Length; i++) {
		this.arguments[i] = this.arguments[i].Simplify(this);
	    }
	    return this;
	}

	/// <summary>
	/// Rebuilds the call as a data array with the unparsed function at index 0 followed by the
	/// unparsed arguments, so a call of f on a and b gives the three-element array [f, a, b].
	/// </summary>
	public override object Unparse() {
	    Expression[] args = this.arguments;
	    object[] result = new object[1 + args.Length];
	    result[0] = this.function.Unparse();
	    for(int i = 0; i < args.Length; i++) {
		result[i+1] = args[i].Unparse();
	    }
	    return (object) result;
	}

	/// <summary>
	/// The primitive test runs first, so a primitive function is emitted as a primitive application
	/// before the lambda check is reached; a lambda literal in function position goes to EmitWith,
	/// and any other function to EmitApplication.
	/// </summary>
	public override void Compile(object env, Compiler c) {
	    if(c.PrimitiveP(function)) {
		c.EmitPrimitiveApplication(this, env);
	    } else if(function is LambdaExpression) {
		c.EmitWith(this, env);
	    } else {
		c.EmitApplication(this, env);
	    }
	}
    }
     
    public class ApplicationGeneral : Application {
	public ApplicationGeneral(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	/// <summary>
	/// Handles calls with more than ten arguments by evaluating them into a fresh object array
	/// sized to the argument count and passing that array to TracedApply.
	/// </summary>
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    object[] args = new object[arguments.Length];
	    // The function value is checked before any argument is evaluated, so a non-procedure is
	    // handed to EvalStack.Throw before argument side effects happen.
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    arguments.CopyTo(args, 0);
	    Procedure proc = (Procedure) v;
	    for(int i = 0; i < args.Length; i++) {
		args[i] = arguments[i].Eval(env);
	    }
	    // Arguments may themselves be calls that record their own expression on EvalStack, so this
	    // node is recorded again just before the procedure runs.
	    EvalStack.SetExpression(this, env);
	    return proc.TracedApply(args);
	}
    }
    
    /// <summary>
    /// Zero-argument call: only the function is evaluated, and the procedure is invoked through the
    /// no-argument TracedCall.
    /// </summary>
    public class Application0 : Application {
	public Application0(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall();
	    // After the call returns, execution pauses if the procedure, the global single-step flag
	    // or this node has a breakpoint; the result is wrapped in a ReturnValuePlaceholder whose
	    // Unparse yields the value and which is tied to this node's enclosing expression. The
	    // result is returned unchanged either way.
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application1 : Application {
	public Application1(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	/// <summary>
	/// One-argument call; the argument is evaluated into a local after the procedure check,
	/// avoiding the array that ApplicationGeneral builds.
	/// </summary>
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application2 : Application {
	public Application2(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    // Arguments are evaluated strictly left to right, the first before the second, matching
	    // the order used by every other arity.
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application3 : Application {
	public Application3(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application4 : Application {
	public Application4(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	/// <summary>
	/// Four-argument version of the same sequence; each numbered class differs only in how many
	/// locals it fills and passes to TracedCall.
	/// </summary>
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application5 : Application {
	public Application5(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application6 : Application {
	public Application6(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    object arg6 = args[5].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5, arg6);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application7 : Application {
	public Application7(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    object arg6 = args[5].Eval(env);
	    object arg7 = args[6].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application8 : Application {
	public Application8(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    object arg6 = args[5].Eval(env);
	    object arg7 = args[6].Eval(env);
	    object arg8 = args[7].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application9 : Application {
	public Application9(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    object arg6 = args[5].Eval(env);
	    object arg7 = args[6].Eval(env);
	    object arg8 = args[7].Eval(env);
	    object arg9 = args[8].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
    
    public class Application10 : Application {
	public Application10(Expression functionArg, Expression[] argumentsArg) {
	    function = functionArg;
	    arguments = argumentsArg;
	    BaseInitializer();
	}
	
	/// <summary>
	/// Largest fixed arity; MakeApplication sends calls with eleven or more arguments to
	/// ApplicationGeneral instead.
	/// </summary>
	public override object Eval(Environment env) {
	    EvalPreamble(env);
	    object v = function.Eval(env);
	    if(!(v is Procedure)) EvalStack.Throw(new BadProcedureException(v), this, env);
	    Procedure proc = (Procedure) v;
	    Expression[] args = arguments;
	    object arg1 = args[0].Eval(env);
	    object arg2 = args[1].Eval(env);
	    object arg3 = args[2].Eval(env);
	    object arg4 = args[3].Eval(env);
	    object arg5 = args[4].Eval(env);
	    object arg6 = args[5].Eval(env);
	    object arg7 = args[6].Eval(env);
	    object arg8 = args[7].Eval(env);
	    object arg9 = args[8].Eval(env);
	    object arg10 = args[9].Eval(env);
	    EvalStack.SetExpression(this, env);
	    object result = proc.TracedCall(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10);
	    if(proc.breakpoint || Expression.singleStepMode || breakpoint)
		TopLevel.BreakPoint(new ReturnValuePlaceholder(result, enclosingExpression), env);
	    return result;
	}
    }
}
