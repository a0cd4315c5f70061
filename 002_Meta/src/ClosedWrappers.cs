/*
 * Procedure objects that expose reflected .NET members. Fields and properties become one-argument
 * Call procedures whose argument is the instance to read from. Methods become Apply procedures,
 * either taking the target as their first argument or closed over a fixed target. The two
 * "ambiguous" wrappers keep only a method name and pick the overload when they are called. Each
 * Arglist builds a parameter list of interned symbols, using the declaring type's name to stand
 * for the target argument.
 */
using System;
using System.Reflection;

namespace Meta
{
/// Wrapper classes used by ML expressions like Type.Foo, which select static members (and fields)
/// and which perform partial application.

public class FieldWrapper : CallInterfaceProcedure
  {
  public FieldInfo field;

  /// <summary>
  /// The name is stored as given; FieldOf passes an interned symbol of the field name.
  /// </summary>
  public FieldWrapper(Object nameArg, FieldInfo fieldArg)
    {
    name = nameArg;
    field = fieldArg;
    }

  public static FieldWrapper FieldOf (Type type, string name)
    { return new FieldWrapper(Symbol.Intern(name), type.GetField(name)); }

  /// <summary>
  /// The argument is the instance whose field is read; per reflection, a static field ignores it.
  /// </summary>
  public override Object Call(Object obj) 
    { return field.GetValue(obj); }

  /// <summary>
  /// The single parameter is named after the type that declares the field, standing for the
  /// instance argument Call expects.
  /// </summary>
  public override Object[] Arglist 
    {
    get { return new Object[] { Symbol.Intern(field.DeclaringType.Name) }; }
    }
  }  


public class PropertyWrapper : CallInterfaceProcedure
  {
  public PropertyInfo property;

  public PropertyWrapper(Object nameArg, PropertyInfo propertyArg)
    {
    name = nameArg;
    property = propertyArg;
    }

  public static PropertyWrapper PropertyOf (Type type, string name)
    { return new PropertyWrapper(Symbol.Intern(name), type.GetProperty(name)); }

  /// <summary>
  /// Shared empty index array, because the wrapped property is read as a non-indexed property.
  /// </summary>
  static object[] noArgs = new object[] {};

  public override Object Call(Object obj) 
    { return property.GetValue(obj, noArgs); }

  public override Object[] Arglist 
    {
    get { return new Object[] { Symbol.Intern(property.DeclaringType.Name) }; }
    }
  }


public class MethodWrapper : ApplyInterfaceProcedure
  {
  public MethodInfo method;

  public MethodWrapper(Object nameArg, MethodInfo methodArg)
    {
    name = nameArg;
    method = methodArg;
    }

  /// <summary>
  /// GetMethod(name) with no types throws AmbiguousMatchException when the type has several public
  /// overloads of that name; ClosedAmbiguousStaticMethodWrapper handles that case by deferring the
  /// choice.
  /// </summary>
  public static MethodWrapper MethodOf (Type type, string name)
    { return new MethodWrapper(Symbol.Intern(name), type.GetMethod(name)); }

  /// <summary>
  /// Needs at least one element, the target. For example, args [obj, 1, 2] invokes the method on
  /// obj with [1, 2]; a static method ignores the target.
  /// </summary>
  public override Object Apply(Object[] args) 
    {
    Object target = args[0];
    int length = args.Length - 1;
    Object[] actuals = new Object[length];
    System.Array.Copy(args, 1, actuals, 0, length);
    return method.Invoke(target, actuals);
    }

  /// <summary>
  /// One more entry than the method has parameters: the declaring type's name first, standing for
  /// the target, then each parameter name in order.
  /// </summary>
  public override object[] Arglist 
    {
    get 
      { 
      ParameterInfo[] parameters = method.GetParameters();
      int length = parameters.Length + 1;
      object[] result = new object[length];
      result[0] = Symbol.Intern(method.DeclaringType.Name);
      for (int i=0; i<parameters.Length; i++)
        result[i+1] = Symbol.Intern(parameters[i].Name);
      return result;
      }
    }
  }

public class ClosedMethodWrapper : ApplyInterfaceProcedure
  {
  public MethodInfo method;
  public object methodTarget;

  public ClosedMethodWrapper(Object nameArg, Object methodTargetArg, MethodInfo methodArg)
    {
    name = nameArg;
    methodTarget = methodTargetArg;
    method = methodArg;
    }

  public static MethodWrapper MethodOf (Type type, string name)
    { return new MethodWrapper(Symbol.Intern(name), type.GetMethod(name)); }

  /// <summary>
  /// The target was bound at construction, so every element of args goes straight to the method.
  /// </summary>
  public override Object Apply(Object[] args) 
    { return method.Invoke(methodTarget, args); }

  public override object[] Arglist 
    {
    get 
      { 
      ParameterInfo[] parameters = method.GetParameters();
      int length = parameters.Length;
      object[] result = new object[length];
      for (int i=0; i<parameters.Length; i++)
        result[i] = Symbol.Intern(parameters[i].Name);
      return result;
      }
    }
  }


public class ClosedAmbiguousMethodWrapper : ApplyInterfaceProcedure
  {
  public string methodName;
  public object methodTarget;

  public ClosedAmbiguousMethodWrapper(Object nameArg, Object methodTargetArg, string methodNameArg)
    {
    name = nameArg;
    methodTarget = methodTargetArg;
    methodName = methodNameArg;
    }


  /// <summary>
  /// The overload is chosen on every call from the runtime types of the arguments.
  /// Type.GetTypeArray throws if any argument is null, and no match raises MissingMemberException.
  /// </summary>
  public override Object Apply(Object[] args) 
    { 
    MethodInfo method = methodTarget.GetType().GetMethod(methodName, System.Type.GetTypeArray(args));
    if (method == null)
      throw new MissingMemberException("Couldn't find a method to match the provided argument types");
    return method.Invoke(methodTarget, args); 
    }

  /// <summary>
  /// The real parameters depend on which overload a call selects, so only the placeholder list "arg
  /// ..." is reported.
  /// </summary>
  public override object[] Arglist 
    {
    get 
      { 
      object[] result = new object[2];
      result[0] = Symbol.Intern("arg");
      result[1] = Symbol.Intern("...");
      return result;
      }
    }
  }


public class ClosedAmbiguousStaticMethodWrapper : ApplyInterfaceProcedure
  {
  public string methodName;
  public Type methodTarget;

  public ClosedAmbiguousStaticMethodWrapper(Object nameArg, Type methodTargetArg, string methodNameArg)
    {
    name = nameArg;
    methodTarget = methodTargetArg;
    methodName = methodNameArg;
    }

  /// <summary>
  /// The default binder picks among the public static overloads from the argument values; the
  /// target is the Type itself.
  /// </summary>
  public override Object Apply(Object[] args) 
    { return methodTarget.InvokeMember(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, 
                                       methodTarget, args); }

  public override object[] Arglist 
    {
    get 
      { 
      object[] result = new object[2];
      result[0] = Symbol.Intern("arg");
      result[1] = Symbol.Intern("...");
      return result;
      }
    }
  }
}
