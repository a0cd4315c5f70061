/*
 * Implements "+" as a primitive procedure. Each fixed-arity Call stays in checked int arithmetic
 * when every argument is an int, falls back to double when all are numbers but not all ints, and
 * otherwise folds the arguments left to right through VectorSpace.Add. Apply handles any count,
 * choosing numeric or vector addition from the first argument alone.
 */
namespace Meta {
	using System;
	
	class PrimitiveProcedureAdd : ApplyInterfaceProcedure
	{
		public PrimitiveProcedureAdd ( object name ) { this.name = name; }

	    public override Object[] Arglist {
		get {
		    return ArrayUtil.Array(Symbol.Intern("number"),
					   Symbol.Intern("..."));
		}
	    }

		public override string Documentation {
			get {
				return "Returns the sum of all arguments";
			}
		}

	    public override Object Call ( Object arg ) {
		// A single number is returned unchanged; anything else is first passed to
		// VectorSpace.GetSpace with "addition" as the error check.
		if (Utilities.IsNumber(arg))
		    return arg;
		else {
		    VectorSpace.GetSpace(arg, "addition"); // error-checking
		    return arg;
		}
	    }
	    public override Object Call ( Object arg1, Object arg2 ) { 
		// Two ints add in checked arithmetic, so int overflow raises OverflowException instead of
		// wrapping; mixed numbers such as 1 and 2.5 give the double 3.5.
		if (Utilities.IsNumber(arg1, arg2))
		    if (arg1 is int && arg2 is int)
			return checked((int) arg1 + (int) arg2);
		    else
			return Convert.ToDouble(arg1) + Convert.ToDouble(arg2);
		else
		    return VectorSpace.Add(arg1, arg2);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3))
		    if (arg1 is int && arg2 is int && arg3 is int)
			return checked((int) arg1 + (int) arg2 + (int) arg3);
		    else
			return Convert.ToDouble(arg1) + Convert.ToDouble(arg2)
			    + Convert.ToDouble(arg3);
		else
		    return VectorSpace.Add(VectorSpace.Add(arg1, arg2), arg3);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int)
			return checked((int) arg1 + (int) arg2 + (int) arg3 + (int) arg4);
		    else
			return Convert.ToDouble(arg1) + Convert.ToDouble(arg2)
			    + Convert.ToDouble(arg3) + Convert.ToDouble(arg4);
		else
		    return VectorSpace.Add(VectorSpace.Add(VectorSpace.Add(arg1, arg2), arg3), arg4);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4, Object arg5 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4, arg5))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int
			    && arg5 is int)
			return checked((int) arg1 + (int) arg2 + (int) arg3 + (int) arg4 + (int) arg5);
		    else
			return Convert.ToDouble(arg1) + Convert.ToDouble(arg2)
			    + Convert.ToDouble(arg3) + Convert.ToDouble(arg4)
			    + Convert.ToDouble(arg5);
		else
		    return VectorSpace.Add(VectorSpace.Add(VectorSpace.Add(VectorSpace.Add(arg1, arg2), arg3), arg4), arg5);
	    }

	    public override object Apply ( object[] args ) {
		// Example (1, 2, 2.5): the int loop sums 1 + 2 = 3 and stops at i = 2; the double loop
		// then adds 2.5, giving 5.5.
		if (Utilities.IsNumber(args[0])) {
			    int iSum = 0;
			    int i = 0;

			    // first add up all of the ints
			    for (; i < args.Length; i++) {
				object arg = args[i];
				if (arg is int)
				    iSum = checked(iSum + (int) arg);
				else
				    break;
			    }
			    
			    // Reached only when no element broke the loop, so the result stays an int.
			    if (i == args.Length)
				// we're done -- all numbers were ints
				return iSum;

			    double sum = iSum;

			    // now add up the rest
			    for (; i < args.Length; i++)
				sum += Convert.ToDouble(args[i]);
			    
			    return sum;
			} else {
			    // Vector case: folds left, so (a, b, c) becomes Add(Add(a, b), c).
			    object sum = args[0];
			    for (int i = 1; i < args.Length; i++)
				sum = VectorSpace.Add(sum, args[i]);
			    return sum;
			}
	    }
	}
}
