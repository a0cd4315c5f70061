using System;

namespace Meta
{
/// <summary>
/// An expression that could not be parsed.
/// </summary>
public class SyntaxError : MetaException
  {
  private string message;
  public Object  offendingExpression;

  public SyntaxError(string messageArg, Object offendingExpressionArg) 
    {
    message = messageArg; 
    offendingExpression = offendingExpressionArg;
    }

  public override string Message
    { get { return message; } }
  }
}
