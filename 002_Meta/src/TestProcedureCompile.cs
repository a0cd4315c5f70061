using System.Reflection.Emit;

/// <summary>
/// TestProcedureCompile uses the TestCompile class to create an assembly version of the procedure
/// as a procedure.
/// </summary>

namespace Meta
{
	public class TestProcedureCompile : CallInterfaceProcedure
	{
		public TestProcedureCompile(object nameArg)
		{
			name = nameArg;
		}

		/// <summary>
		/// A fresh TestCompiler per call, so each call defines a new dynamic assembly that reuses
		/// the same name and output file.
		/// </summary>
		public override object Call(object proc)
		{
			// The cast comes first: a compiler made for something else would leave an unfinished
			// type in its dynamic assembly, which later type searches trip over.
			LambdaExpression source = ((InterpretedProcedure) proc).sourceExpression;
			TestCompiler compiler = new TestCompiler();
			source.Compile(null, compiler);
			// Filled in by EmitLambda; if the source expression is not a lambda, the returned
			// procedure has no type and Apply fails.
			return compiler.compiledProcedure;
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
