namespace Meta
{
	public class PrimitiveProcedureCompile : CallInterfaceProcedure
	{		
		public PrimitiveProcedureCompile(object nameArg)
		{
			name = nameArg;
		}

		//compile takes in a procedure, and returns the opcodes to execute it
		public override object Call(object proc_arg)
		{
			// Compiles with a null environment, so the result is an instruction list rather than a
			// procedure; throws InvalidCastException if the argument is not an
			// InterpretedProcedure.
			object proc = proc_arg;
			ExampleCompiler compiler = new ExampleCompiler();			
			((InterpretedProcedure)proc).sourceExpression.Compile(null, compiler);			
			return compiler.code.ToArray();
		}

		public override object[] Arglist
		{
			get
			{
				return new object[]{Symbol.Intern("proc")};
			}
		}
	}
}
