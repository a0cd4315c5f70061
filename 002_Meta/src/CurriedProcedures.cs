/*
 * Procedures that hold another procedure and a fixed argument array. On each Apply they pass that
 * array combined with the new arguments to the held procedure. The left form gives the stored
 * arguments to SequenceUtils.Append2 first, and the right form gives them second.
 */
namespace Meta
{
/// <summary>
/// Curried procedures
/// </summary>
public class LeftCurriedProcedure : ApplyInterfaceProcedure
  {
  private Procedure proc;
  private object[]  args;

  public LeftCurriedProcedure (Procedure procArg, object[] argsArg)
    {
    proc = procArg;
    args = argsArg;
    }

  public override object Apply(object[] moreArgs) 
    {
    return proc.Apply(SequenceUtils.Append2(args, moreArgs));
    }
  }


public class RightCurriedProcedure : ApplyInterfaceProcedure
  {
  private Procedure proc;
  private object[]  args;

  public RightCurriedProcedure (Procedure procArg, object[] argsArg)
    {
    proc = procArg;
    args = argsArg;
    }

  public override object Apply (object[] moreArgs) 
    {
    return proc.Apply(SequenceUtils.Append2(moreArgs, args));
    }
  }
}
