/*
 * Implements integer division as a primitive procedure: the first argument is divided by the
 * product of the rest, and C# int division truncates toward zero. A zero divisor raises
 * DivideByZeroException, and the checked products raise OverflowException.
 */
namespace Meta {
	using System;

	class PrimitiveProcedureQuotient : ApplyInterfaceProcedure
	{
		public PrimitiveProcedureQuotient ( object name ) { this.name = name; }

	    public override object[] Arglist {
		get {
		    return ArrayUtil.Array(Symbol.Intern("numerator"),
					   Symbol.Intern("denominator"));
		}
	    }

	    public override string Documentation {
		get {
		    return "Returns the result of dividing numerator by denomenator, rounding toward zero; result is always an integer";
		}
	    }

	    public override Object Apply ( Object[] args ) {
		int n = args.Length;
		int denom = 1;

		// Convert.ToInt32 also accepts doubles, rounding them to the nearest int, so (7.0, 2)
		// gives 3.
		for (int i = 1; i < args.Length; i++)
		    denom = checked(denom * Convert.ToInt32(args[i]));
		
		// Example (-7, 2): -7 / 2 truncates to -3.
		return Convert.ToInt32(args[0]) / denom;
	    }
	    
	    public override Object Call ( Object arg ) {
		// Reciprocal in int arithmetic: 1 for 1, -1 for -1, and 0 for any other nonzero int.
		return 1 / (int) arg;
	    }
	    public override Object Call ( Object arg1, Object arg2 ) { 
		// The casts unbox, so each argument must be a boxed int; a boxed double raises
		// InvalidCastException.
		return (int) arg1 / (int) arg2;
	    }
	    public override object Call ( object arg1, object arg2, object arg3 ) {
		// Example (20, 2, 3): 20 / 6 = 3.
		return (int) arg1 / checked((int) arg2 * (int) arg3);
	    }	    
	    public override object Call ( object arg1, object arg2, object arg3, object arg4 ) {
		return ((int) arg1) / checked(((int) arg2 * (int) arg3 * (int) arg4));
	    }	    
	    public override object Call ( object arg1, object arg2, object arg3, object arg4, object arg5 ) {
		return ((int) arg1) / checked(((int) arg2 * (int) arg3 * (int) arg4 * (int) arg5));
	    }
	}
}
