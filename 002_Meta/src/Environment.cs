using System;

namespace Meta
{
    /// <summary>
    /// Environment contains the execution context: local variable bindings. Expressions are executed together with Environment objects. This
    /// corresponds to the &rho; and &sigma; of the formal operational semantics. For the curious, the data structure is a classic
    /// sparse-functional-store chain: as closures are created with their own "snl" value, it only reaches equally deep in the store.
    /// To access a variable, keep evaluating parents until you get to one with the same "snl" as the symbol you are looking up.
    /// </summary>
	public class Environment
	{
		//An instance of this class has the same structure as the data in the Java "closure chain."  Specifically, it is a hacky "shallow
		//binding" sparse functional store."  Think of 'closure' as the first three elements (code, environment, parameter-count), while 
		//'data' is the remaining elements (local variables).
        //The "chain" ('snl' and 'parent') is linked list.
		public InterpretedProcedureBase closure;
		public Environment parent;
        public object[] data;
        /// <summary>
        /// Deeper closures have larger snl; a lookup walks parents until the snl matches the
        /// variable's.
        /// </summary>
        public int snl; //Static NestLevel - corresponds exactly to the values in the Scheme vscanner.c static analysis phase. 

		public Environment(InterpretedProcedureBase closureArg, object[] dataArg, Environment parentArg, int snlArg)
		{
			closure = closureArg;
			data = dataArg;
			parent = parentArg;
			snl = snlArg;
		}

		//Every successful lookup in Meta comes to this inner loop.  I like to pretend it's still the old 270 benchmark.

			/// <param name="index">is -1 for globals. In that case 'snl' is irrelevant.</param>
			/// <param name="vsnl">Variable's snl, the second element of the LexicalAddress.</param>
		public object EnvLookup(int index, float vsnl)
		{            
			Environment env = this;
			// Compares a float against an int snl; exact equality holds only for integral vsnl
			// values.
			while (vsnl != env.snl)
				env = env.parent;
			if (index >= 0)
				return env.data[index];
			else
				return env.closure;
		}

		/// <summary>
		/// Unlike EnvLookup, there is no negative-index case; index must be a valid data slot.
		/// </summary>
		public object EnvSetB(int index, float vsnl, object newval)
		{            
			Environment env = this;
			while (vsnl != env.snl)
				env = env.parent;
			// Returns the stored value, so an assignment expression yields the new value.
			return env.data[index] = newval;
		}
	}
	//Please avoid adding more methods or properties, so that we can easily move this structure to a new representation if there is any need.
}
