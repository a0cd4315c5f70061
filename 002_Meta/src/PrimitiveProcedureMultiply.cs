/*
 * Implements "*" as a primitive procedure. The fixed-arity Calls use checked int multiplication
 * when every argument is an int, double multiplication when all are numbers, and otherwise fold
 * left to right through VectorSpace.Multiply. Apply keeps an int product while the arguments are
 * ints and otherwise recomputes the whole product through VectorSpace.Multiply.
 */
namespace Meta {
	using System;

	class PrimitiveProcedureMultiply : ApplyInterfaceProcedure
	{
		public PrimitiveProcedureMultiply ( object name ) { this.name = name; }

	    public override string Documentation {
		get {
		    return "Returns the product of all arguments";
		}
	    }

	    public override Object[] Arglist {
		get {
		    return ArrayUtil.Array(Symbol.Intern("number"),
					   Symbol.Intern("..."));
		}
	    }

	    public override Object Apply ( Object[] args ) {
		int iProduct = 1;
		int i = 0;
		// Checked, so an int product that overflows raises OverflowException.
		for (; i < args.Length; i++) {
		    Object arg = args[i];
		    if (arg is int)
			iProduct = checked(iProduct * (int) arg);
		    else
			break;
		}
		// All arguments were ints; with no arguments the loop does not run and the result is the
		// identity 1.
		if (i == args.Length)
		    return iProduct;
		    
		// The partial int product is discarded and the fold starts again from args[0], so (2, 3,
		// 1.5) is computed entirely through VectorSpace.Multiply.
		Object product = args[0];
		i = 1;

		for (; i < args.Length; i++)
		    product = VectorSpace.Multiply(product, args[i]);
		return product;
	    }

	    public override Object Call ( Object arg ) {
		// Tests int, double and float directly; a number of any other type is checked through
		// VectorSpace.GetSpace like a vector.
		if (arg is int || arg is double || arg is float)
		    return arg;
		else {
		    VectorSpace.GetSpace(arg, "multiplication"); // error-checking
		    return arg;
		}
	    }

	    public override Object Call ( Object arg1, Object arg2 ) { 
		// Two ints give a checked int product; any other numbers are multiplied as doubles, so 2
		// and 1.5 give 3.0.
		if (Utilities.IsNumber(arg1, arg2))
		    if (arg1 is int && arg2 is int)
			return checked((int) arg1 * (int) arg2);
		    else
			return Convert.ToDouble(arg1) * Convert.ToDouble(arg2);
		else
		    return VectorSpace.Multiply(arg1, arg2);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3))
		    if (arg1 is int && arg2 is int && arg3 is int)
			return checked((int) arg1 * (int) arg2 * (int) arg3);
		    else
			return Convert.ToDouble(arg1) * Convert.ToDouble(arg2)
			    * Convert.ToDouble(arg3);
		else
		    return VectorSpace.Multiply(VectorSpace.Multiply(arg1, arg2), arg3);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int)
			return checked((int) arg1 * (int) arg2 * (int) arg3 * (int) arg4);
		    else
			return Convert.ToDouble(arg1) * Convert.ToDouble(arg2)
			    * Convert.ToDouble(arg3) * Convert.ToDouble(arg4);
		else
		    return VectorSpace.Multiply(VectorSpace.Multiply(VectorSpace.Multiply(arg1, arg2), arg3), arg4);
	    }
	    public override Object Call ( Object arg1, Object arg2, Object arg3, Object arg4, Object arg5 ) {
		if (Utilities.IsNumber(arg1, arg2, arg3, arg4, arg5))
		    if (arg1 is int && arg2 is int && arg3 is int && arg4 is int
			    && arg5 is int)
			return checked((int) arg1 * (int) arg2 * (int) arg3 * (int) arg4 * (int) arg5);
		    else
			return Convert.ToDouble(arg1) * Convert.ToDouble(arg2)
			    * Convert.ToDouble(arg3) * Convert.ToDouble(arg4)
			    * Convert.ToDouble(arg5);
		else
		    return VectorSpace.Multiply(VectorSpace.Multiply(VectorSpace.Multiply(VectorSpace.Multiply(arg1, arg2), arg3), arg4), arg5);
	    }
    }
}
