/*
 * Gives the interpreter reflective access to .NET members. MemberReference evaluates an object
 * expression and resolves a named field, property or method on it. It caches the reflection info
 * found on the first lookup and reuses it later when the runtime type still fits. A value that is
 * itself a Type falls back to static-member lookup. MemberAssignment sets a field or property
 * through InvokeMember. AssignmentParser sends the <- form to either MemberAssignment or
 * VariableAssignment, depending on whether the target parses to a member reference.
 */
using System;
using System.Reflection;

namespace Meta {
    public class UnknownMemberException : MetaException
    {
	/// <summary>
	/// The value whose member lookup failed, kept for handlers along with the member name.
	/// </summary>
	public object objectInQuestion;
	public string memberInQuestion;

	public UnknownMemberException(object objectInQuestionArg, string memberInQuestionArg) {
	    objectInQuestion = objectInQuestionArg;
	    memberInQuestion = memberInQuestionArg;
	}

	public override string Message
	{
	    get { return "Program tried to use a non-existent member named " 
		      + memberInQuestion; }
	}
    }


  public class MemberReference: Expression {
    public Expression expression;
    public String memberName;
    /// <summary>
    /// Assigned null by the constructor and not otherwise set in this class. Resolution uses the
    /// three typed caches below.
    /// </summary>
    public MemberInfo member;
    /// <summary>
    /// At most one of these three caches is set in a normal flow. They start null and are filled by
    /// LookupMember or LookupStaticMember.
    /// </summary>
    private FieldInfo fieldinfo;
    private PropertyInfo propertyinfo;
    private MethodInfo methodinfo;
    /// <summary>
    /// Shared empty index array for parameterless property reads.
    /// </summary>
    static object[] noArgs = new Object[]{};

    public MemberReference(Expression expressionArg, 
                           String memberNameArg) {
      expression = expressionArg;
      memberName = memberNameArg;
      member = null;
      fieldinfo = null;
      propertyinfo = null;
      methodinfo = null;
    }

    public override Expression Simplify(Expression parent) {
        enclosingExpression = parent;

      expression = expression.Simplify(this);
      return this;
    }

    public override object Unparse() {
      return new Object[]{Symbol.sMember, 
			    expression.Unparse(),
			    memberName};
    }
    
    public override void Compile(object env, Compiler c) 
    {
      throw new Exception("Can't compile field references yet.");
    }

  public override object Eval(Environment env) {      
      Object result = expression.Eval(env);
      // A cached field is reused only if the new target is an instance of its declaring type.
      // Otherwise the member is looked up again by name, which may overwrite the cache.
      if (fieldinfo != null) {
	if (fieldinfo.DeclaringType.IsInstanceOfType(result)) {
	  return fieldinfo.GetValue(result);
	} else {
	  return LookupMember(result, env);
	}
      } else if (propertyinfo != null) {
	if (propertyinfo.DeclaringType.IsInstanceOfType(result)) {
	  return propertyinfo.GetValue(result, noArgs);
	} else {
	  return LookupMember(result, env);
	}
      } else if (methodinfo != null) {
	  // A cached method is bound to the new target without a type check, producing a fresh
	  // ClosedMethodWrapper on each evaluation.
	  return new ClosedMethodWrapper(memberName, result, methodinfo);
      } else {
    	  return LookupMember(result, env);
      }
    }
  

// it could have been a field/property/method
    private object LookupMember(Object val, Environment env) {
	Type vType = val.GetType();
	object boundWrapper = null;

      // Finds every member with this name on the runtime type. The count decides between an
      // unknown-member error, a single bound member, or an ambiguous overload set.
      MemberInfo[] result = Utilities.GetMembers(vType, memberName);

      // No instance member was found. A Type value is then searched for static members. Otherwise
      // the error goes through EvalStack.Throw, and boundWrapper stays null if that call returns.
      if (result == null || result.Length == 0) {
	  // Put in static member access
	  // If it doesn't work, then throw unknown.
	  if (val is Type) 
	      boundWrapper = LookupStaticMember((Type) val, env);
	  else
	      EvalStack.Throw(new UnknownMemberException(val, memberName), this, env);
      } else if (result.Length == 1) {
	  MemberInfo boundMember = result[0];
	  FieldInfo fi = boundMember as FieldInfo;
	  PropertyInfo pi = boundMember as PropertyInfo;
	  MethodInfo mi = boundMember as MethodInfo;
	  if (fi != null) {
	      // The cache is filled here, so the next Eval on a matching type reads the field directly
	      // without a name lookup.
	      fieldinfo = fi;
	      boundWrapper = fi.GetValue(val);
	  } else if (pi != null) {
	      propertyinfo = pi;
	      boundWrapper = pi.GetValue(val, noArgs);
	  } else { 
	      //This disallows overriding of method calls...
	      mi = mi.GetBaseDefinition();
	      // The base definition is cached, so later evaluations bind this same MethodInfo to
	      // whatever target they receive.
	      methodinfo = mi;
	      boundWrapper = new ClosedMethodWrapper(memberName, val, mi);
	  }
      } else {
	  // Several members share the name, for example overloads. Choosing among them is left to the
	  // wrapper, and nothing is cached here.
	  boundWrapper = new ClosedAmbiguousMethodWrapper (memberName, val, memberName);
      }
      return boundWrapper;
  }

  private object LookupStaticMember(Type tval, Environment env) {
      // Same three-way split as LookupMember, but the members are looked up on the Type value
      // itself rather than on System.Type.
      MemberInfo[] tresult = Utilities.GetMembers(tval, memberName);
      object res = null;
      
      if (tresult == null || tresult.Length == 0) {
	  EvalStack.Throw(new UnknownMemberException(tval, memberName), this, env);
      } else if (tresult.Length == 1) {
	  MemberInfo boundMemberT = tresult[0];
	  FieldInfo fiT = boundMemberT as FieldInfo;
	  PropertyInfo piT = boundMemberT as PropertyInfo;
	  MethodInfo miT = boundMemberT as MethodInfo;
	  if (fiT != null) {
	      if (fiT.IsStatic) {
		  fieldinfo = fiT;
		  res = fiT.GetValue(tval);
	      } else {
		  // An instance field reached through its type has no object to read yet, so it is wrapped
		  // for later use instead of read.
		  res = new FieldWrapper(memberName, fiT);
	      }
	  } else if (piT != null) {
	      // Setting the eval'ed values to real
	      // values would make every attempted eval after the
	      // first fail, so the property info is not cached.
	      res = new PropertyWrapper(memberName, piT);
	  } else if (miT != null) {
	      if (miT.IsStatic) {
		  // A static method is bound with the Type as its target, while an instance method gets an
		  // unbound MethodWrapper.
		  res = new ClosedMethodWrapper(memberName, tval, miT);
	      } else { 
		  res = new MethodWrapper(memberName, miT);
	      }
	  }
      } else {
	  // Unlike the instance path, this uses the static ambiguous wrapper, bound to the Type value.
	  res = new ClosedAmbiguousStaticMethodWrapper(memberName, tval, memberName);
      }
      return res;
  }

  }

  public class MemberParser:Parser {
    public MemberParser() {
    }
    public override object IndentStyle {
      get {
	return null;
      }
    }
    public override object[] Arglist {
      get {
	return new Object[]{"object-expression", "member-name"};
      }
    }
    public override Expression Parse(object z, Parser p) {   
      System.Object[] expression = (System.Object[]) z; 
      // Exactly [member object name]; any other length is a syntax error.
      if (expression.Length != 3) {
	throw new SyntaxError("Member expression should have two arguments", expression); 
      }

      Object rawMemberName = expression[2];
      String memberName = null;
      
      // The member name may be written as a string or as a symbol, and only the symbol's text is
      // kept.
      if(rawMemberName is string) {
	memberName = (string) rawMemberName;
      } else if (rawMemberName is Symbol) {
	memberName = ((Symbol) rawMemberName).name;
      } else
	throw new SyntaxError("Bad field name", expression); 
      
      Expression object1 = p.Parse(expression[1],p);

      return new MemberReference(object1, memberName);
    }
  }


  /// <summary>
  /// Assigns to an object member, written as [target.member &lt;- value].
  /// </summary>
  public class MemberAssignment: Expression {
    public MemberReference memberExpression;
    public Expression newValue;
    
    public MemberAssignment(MemberReference memberExpressionArg, 
			    Expression newValueArg) {
      memberExpression = memberExpressionArg;
      newValue = newValueArg;
      BaseInitializer();
    }
    
    public override Expression Simplify(Expression parent) {
        enclosingExpression = parent;
      memberExpression = (MemberReference) memberExpression.Simplify(this);
      newValue = newValue.Simplify(this);
      return this;
    }
    
    public override object Unparse() {
      return new Object[]{memberExpression.Unparse(),
			    Symbol.assignmentArrow,
			    newValue.Unparse()};
    }
    
    public override object Eval(Environment env) {
      EvalPreamble(env);
      
    // The target object comes from the inner expression of the reference, so the reference's own
    // cached reflection info is bypassed. The object is evaluated before the new value.
    object val = memberExpression.expression.Eval(env);
    object newVal = newValue.Eval(env);
    
    string memberName = memberExpression.memberName;

    // When the target is a Type, only a public static field can be set. Static properties are not
    // in these binding flags.
    if (val is Type) {
	((Type) val).InvokeMember(memberName, 
				  BindingFlags.SetField
				  | BindingFlags.Static
				  | BindingFlags.Public, 
				  null, val, new Object[]{newVal});
    } else {
	Type vType = val.GetType();
	// For an instance, a public field or property with this name is set. InvokeMember throws if
	// neither exists.
	vType.InvokeMember(memberName, 
			   BindingFlags.SetField
			   | BindingFlags.SetProperty
			   | BindingFlags.Instance
			   | BindingFlags.Public, 
			   null, val, new Object[]{newVal});
    }


    return Missing.Value;
    }
    
    public override void Compile(object e, Compiler c) 
	{
	    throw new Exception("Member assignments can't be compiled yet.");
	}  
  }

    public class AssignmentParser:Parser
    {
        public AssignmentParser()
        {
        }

        public override object IndentStyle
        {
            get { return null; }
        }

        public override object[] Arglist
        {
	  get {
	    return new Object[]{};
	  }
        }

        public override Expression Parse(object z, Parser p)
        {
            System.Object[] expression = (System.Object[]) z;
            CheckLength(expression, 3, 3);

		// Elements 0 and 2 are the target and the new value. The middle element, the arrow, is not
		// checked here.
		Expression var = p.Parse(expression[0], p);
		Expression newValue = p.Parse(expression[2], p);
		if (var is MemberReference) {
		    return new MemberAssignment((MemberReference) var, newValue);
		} else {
		    // Any target that is not a member reference is cast to Variable, so other expression
		    // kinds fail with InvalidCastException.
		    return new VariableAssignment((Variable) var, newValue);
		}
	    }
    }


}
