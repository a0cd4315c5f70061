/*
 * Implements "-" as a primitive procedure: one argument is negated, and with more the first minus
 * the sum of the rest is returned. Numbers stay in checked int arithmetic while the arguments are
 * ints and move to double at the first non-int; a non-number first argument folds left to right
 * through VectorSpace.Subtract, and a single non-number is negated through VectorSpace.Negate.
 */
namespace Meta {
	using System;

	class PrimitiveProcedureSubtract : ApplyInterfaceProcedure
	{
		public PrimitiveProcedureSubtract ( object name ) { this.name = name; }

	    public override object[] Arglist {
		get {
		    return ArrayUtil.Array(Symbol.Intern("number"),
					   Symbol.Intern("..."));
		}
	    }

	    public override string Documentation {
		get {
		    return "Returns the first argument minus the sum of the rest of the arguments";
		}
	    }

		public override object Apply ( object[] args ) {
		    // The numeric or vector path is chosen from the first argument alone.
		    if (Utilities.IsNumber(args[0])) {
			    int n = args.Length;
			    int iDifference = 0;
			    double difference = 0;
			    int i = 1;

			    if (n == 0)
				return 0;

			    object first = args[0];
			    // A single argument is negated, keeping an int as an int.
			    if (n == 1)
				if (first is int)
				    return -(int) first;
				else
				    return -Convert.ToDouble(first);
			    
			    if (first is int)
				iDifference = (int) first;
			    else {
				// A double first argument makes every later step a double, so the int loop is
				// skipped.
				difference = Convert.ToDouble(first);
				goto doublePhase;
			    }
			    
			    // As in "+", int subtraction here is checked, so overflow raises an exception.
			    for (; i < args.Length; i++) {
				object arg = args[i];
				if (arg is int)
				    iDifference = checked(iDifference - (int) arg);
				else
				    break;
			    }
			    
			    // Example (10, 3, 2): 10 - 3 - 2 = 5 with i reaching the end, so the int is
			    // returned.
			    if (i == args.Length)
				// we're done -- all numbers (after the first) were ints
				return iDifference;

			    // Example (10, 3, 2.5): the int loop stops at 2.5 with 7, and the double phase
			    // gives 4.5.
			    difference = iDifference;
			doublePhase:
			    // now do the rest
			    for (; i < args.Length; i++)
				difference -= Convert.ToDouble(args[i]);
			    
			    return difference;
			} else {
			    // Vector case: folds left, so (a, b, c) becomes Subtract(Subtract(a, b), c).
			    object difference = args[0];
			    for (int i = 1; i < args.Length; i++)
				difference = VectorSpace.Subtract(difference, args[i]);
			    return difference;
			}
		}

	    // This may seem a bit excessive, but do we really want
	    // -0x8000000 to cause an overflow exception?

	    public override Object Call ( object arg ) {
		// Negation here is unchecked, so for int.MinValue it returns the same value instead of
		// throwing.
		if (arg is int)
		    return -(int) arg;
		else if (arg is double)
		    return -(double) arg;
		else if (arg is float)
		    return -(float) arg;
		else
		    return VectorSpace.Negate(arg);
	    }

	    public override Object Call ( Object arg1, Object arg2 ) { 
		// Two ints subtract in checked arithmetic; mixed numbers such as 5 and 1.5 give the double
		// 3.5.
		if (Utilities.IsNumber(arg1, arg2))
		    if (arg1 is int && arg2 is int)
			return checked((int) arg1 - (int) arg2);
		    else
			return Convert.ToDouble(arg1) - Convert.ToDouble(arg2);
		else
		    return VectorSpace.Subtract(arg1, arg2);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3 ) {
		// Subtracts the sum of the rest, so (10, 3, 2) computes 10 - (3 + 2) = 5.
		if (Utilities.IsNumber(arg1, arg2, arg3))
		    if (arg1 is int && arg2 is int && arg3 is int)
			return checked((int) arg1 - ((int) arg2 + (int) arg3));
		    else
			return Convert.ToDouble(arg1)
			    - (Convert.ToDouble(arg2) + Convert.ToDouble(arg3));
		else
		    return VectorSpace.Subtract(VectorSpace.Subtract(arg1, arg2), arg3);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int)
			return checked((int) arg1
				       - ((int) arg2 + (int) arg3 + (int) arg4));
		    else
			return Convert.ToDouble(arg1)
			    - (Convert.ToDouble(arg2) + Convert.ToDouble(arg3)
			       + Convert.ToDouble(arg4));
		else
		    return VectorSpace.Subtract(VectorSpace.Subtract(VectorSpace.Subtract(arg1, arg2), arg3), arg4);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4, Object arg5 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4, arg5))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int
			    && arg5 is int)
			return checked((int) arg1
				       - ((int) arg2 + (int) arg3 + (int) arg4 + (int) arg5));
		    else
			return Convert.ToDouble(arg1)
			    - (Convert.ToDouble(arg2) + Convert.ToDouble(arg3)
			       + Convert.ToDouble(arg4) + Convert.ToDouble(arg5));
		else
		    return VectorSpace.Subtract(VectorSpace.Subtract(VectorSpace.Subtract(VectorSpace.Subtract(arg1, arg2), arg3), arg4), arg5);
	    }
	}
}
