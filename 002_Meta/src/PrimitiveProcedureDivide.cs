/*
 * Implements "/" as a primitive procedure whose numeric results are always doubles. One argument
 * gives its reciprocal; with more, the first is divided by the product of the rest. A non-number
 * first argument is instead scaled through VectorSpace.ScalarMultiply by the reciprocal of that
 * product, while every divisor must convert to double.
 */
namespace Meta {
    using System;

    class PrimitiveProcedureDivide : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureDivide ( object name ) { this.name = name; }

	public override string Documentation {
	    get {
		return "Returns numerator divided by denomenator; result is always a floating-point number";
	    }
	}

	public override object[] Arglist {
	    get {
		return ArrayUtil.Array(Symbol.Intern("numerator"),
				       Symbol.Intern("denomenator"));
	    }
	}

	public override Object Apply ( Object[] args ) {
	    int n = args.Length;
	    double denom = 1;

	    // One argument means a reciprocal, and only numbers are accepted here.
	    if (args.Length == 1) {
		object arg = args[0];
		if (Utilities.IsNumber(arg))
		    return 1 / Convert.ToDouble(arg);
		else
		    throw new ArgumentException("Argument to division must be a number");
	    }

	    // Example (12, 2, 3): denom becomes 2 × 3 = 6, and the result is 12 / 6 = 2.0.
	    for (int i = 1; i < args.Length; i++)
		denom *= Convert.ToDouble(args[i]);
	    
	    if (Utilities.IsNumber(args[0]))
		return Convert.ToDouble(args[0]) / denom;
	    else
		return VectorSpace.ScalarMultiply(1 / denom, args[0]);
	}
	
	public override Object Call ( Object arg ) {
	    if (Utilities.IsNumber(arg))
		return 1 / Convert.ToDouble(arg);
	    else
		throw new ArgumentException("Argument to division must be a number");
	}

	public override Object Call ( Object arg1, Object arg2 ) {
	    if (Utilities.IsNumber(arg1))
		return Convert.ToDouble(arg1) / Convert.ToDouble(arg2);
	    else
		return VectorSpace.ScalarMultiply(
			    1 / Convert.ToDouble(arg2),
			    arg1);
	}
	    
	public override Object Call ( Object arg1, Object arg2, Object arg3 ) {
	    // Divides once by the product of the divisors, so (24, 2, 3) gives 24 / 6 = 4.0.
	    if (Utilities.IsNumber(arg1))
		return Convert.ToDouble(arg1)
		    / (Convert.ToDouble(arg2) * Convert.ToDouble(arg3));
	    else
		return VectorSpace.ScalarMultiply(
			    1 / (Convert.ToDouble(arg2) * Convert.ToDouble(arg3)),
			    arg1);		
	}

	public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4 ) {
	    if (Utilities.IsNumber(arg1))
		return Convert.ToDouble(arg1)
		    / (Convert.ToDouble(arg2) * Convert.ToDouble(arg3)
		       * Convert.ToDouble(arg4));
	    else
		return VectorSpace.ScalarMultiply(
			    1
			    /(Convert.ToDouble(arg2) * Convert.ToDouble(arg3)
				       * Convert.ToDouble(arg4)),
			    arg1);
	}

	public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4, Object arg5 ) {
	    if (Utilities.IsNumber(arg1))
		return Convert.ToDouble(arg1)
		    / (Convert.ToDouble(arg2) * Convert.ToDouble(arg3)
		       * Convert.ToDouble(arg4) * Convert.ToDouble(arg5));
	    else
		return VectorSpace.ScalarMultiply(
			    1 / (Convert.ToDouble(arg2) * Convert.ToDouble(arg3)
				       * Convert.ToDouble(arg4)
				       * Convert.ToDouble(arg5)),
			    arg1);	    
	}
    }
}
