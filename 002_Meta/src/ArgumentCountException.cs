/*
 * Exceptions for a procedure applied with the wrong number or the wrong type of arguments. Each
 * one keeps the offending values in public fields and builds its Message from them each time the
 * property is read, so no message text is stored.
 */
using System;

namespace Meta
{
///<summary>
///Argument count mismatch.
/// </summary>
public class ArgumentCountException : System.ArgumentException
  {
  /// <summary>
  /// Only the Length of these two arrays is used by Message; the elements are kept for whoever
  /// catches the exception.
  /// </summary>
  public object[] argumentsProvided;
  public object[] expectedArguments;

  public ArgumentCountException(object[] argumentsProvidedArg, object[] expectedArgumentsArg)
    {
    argumentsProvided = argumentsProvidedArg;
    expectedArguments = expectedArgumentsArg;
    }

  public override String Message
    { get 
      {
      // Both counts come from array lengths. For example, an expected list of 2 names and 3
      // provided values gives "...expected 2 got 3".
      return "Wrong number of arguments to procedure - expected "
        + Convert.ToString(expectedArguments.Length)
        + " got "
        + Convert.ToString(argumentsProvided.Length);
      }
    }
  }


///<summary>
/// Type mismatch in procedure application.
/// </summary>
 public class ArgumentTypeException : System.ArgumentException
   {
   private string argumentName;// name of the argument
   public Type expectedType;
   public Object valueProvided;
  
   public ArgumentTypeException(string argumentNameArg, Object valueProvidedArg, Type expectedTypeArg) 
     {
     argumentName = argumentNameArg;
     valueProvided = valueProvidedArg;
     expectedType = expectedTypeArg;
     }

   /// <summary>
   /// Reports the argument name given at construction, replacing the base class's parameter name.
   /// </summary>
   public override String ParamName
     { get { return argumentName; } }

   public override String Message
     { get 
        { 
        // Uses the type's simple Name, so typeof(System.Int32) reads as "Int32" in the message.
        return "The value passed for the " 
                    + argumentName + " argument was not a " 
                    + expectedType.Name;
        }
     }
   }
}
