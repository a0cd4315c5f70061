/*
 * Handles the define and quote forms. DefinitionParser checks the list shape, requires the target
 * to parse to a GlobalVariable, records that name as the current source definition and builds a
 * Definition, which may carry a documentation string. Evaluating the Definition stores the value
 * globally and exchanges a name and documentation with a procedure value. QuoteParser wraps its
 * argument, unparsed, in a Constant.
 */
using System;

namespace Meta {
public class Definition: Expression {
  // put value into variable.
  public GlobalVariable variable;
  public Expression value;
  public String documentation;

  public Definition(GlobalVariable variableArg, Expression valueArg, String documentationArg) {
    variable = variableArg;
    value = valueArg;
    documentation = documentationArg;
    BaseInitializer();
  }
  
  public override Expression Simplify(Expression parent) {
      enclosingExpression = parent;
    value = value.Simplify(this);
    return this;
  }

  public override object Unparse() {
    return new Object[]{Symbol.sDefine, variable.name, value.Unparse()};
  }

  public override object Eval(Environment env) {
    object valReceived = value.Eval(env);
    GlobalVariable var = variable;
    // Passes a null environment, because the variable is global and needs no local frame.
    var.SetValueB(valReceived, null);

    // Deal with documentation
    if (documentation != null) {
      var.documentation = documentation;
      // The define's documentation is copied onto an interpreted procedure only if the procedure
      // has none of its own. It never overwrites an existing one.
      InterpretedProcedureBase c = valReceived as InterpretedProcedureBase;
      if (c != null && c.Documentation == null) c.SetDocumentation(documentation);
    }
    // Set the name for a Procedure
    if (valReceived is Procedure)
    {
      Procedure p = (Procedure) valReceived;
      // Only an anonymous procedure takes the variable's name, so redefining an already named
      // procedure under a second name keeps its first name.
      if (p.name == null) p.name = var.name;
      // Documentation also flows the other way: a procedure's own documentation fills in the
      // variable's when the define gave none.
      if (var.documentation == null && p.Documentation != null) var.documentation = p.Documentation;
    }
    return valReceived;
  }

  public override void Compile(object e, Compiler c) 
  {
    c.EmitDefinition(this, e);
  }
}

public class QuoteParser: Parser {
  public QuoteParser() {
  }
  public override object IndentStyle {
    get {
      return null;
    }
  }
  public override object[] Arglist {
    get {
      return new Object[]{"value"};
    }
  }

  public override Expression Parse(object z, Parser p) {   
    System.Object[] expression = (System.Object[]) z; 
    CheckLength(expression, 2, 2);
    // The quoted datum is kept as raw reader data and is never passed to the parser, so [quote [a
    // b]] evaluates to the two-element array itself.
    return new Constant(expression[1]);
  }
}


public class DefinitionParser: Parser {
  public DefinitionParser() {
  }
  public override object IndentStyle {
    get {
      return null;
    }
  }
  public override object [] Arglist {
    get {
      return new System.Object[]{"variable", "value"};
    }
  }

  public override Expression Parse(System.Object z, Parser p) {
    System.Object[] expression = (System.Object[]) z; 
    if (expression.Length != 3) {
	// The four-element form is [define name "doc" value]. A length of 4 with a non-string third
	// element is rejected, as is any length other than 3 or 4.
	if (expression.Length != 4 || !(expression [2] is string)) 
	    throw new SyntaxError("Malformed definition", expression); 
    }
    Expression assignee = p.Parse(expression[1], p);
    if (!(assignee is GlobalVariable)) 
      throw new SyntaxError("Defining something that isn't a variable name", assignee); 

    GlobalVariable varible = (GlobalVariable) assignee;
    String sourceDef = varible.name.name;
    // Stored in a static on Expression before the value is parsed, so everything parsed inside
    // this definition sees the name being defined.
    Expression.currentSourceDefinition = sourceDef;
    varible.definedIn = sourceDef;
    if (expression.Length == 3) {
	return new Definition(varible, p.Parse(expression[2], p), null);
    } else {
	return new Definition(varible, p.Parse(expression[3], p), (String) expression [2]);
    }
  }
}

}
