/// <summary>
/// Compilers sets up the compile function for the VM
/// </summary>

namespace Meta
{
	public abstract class Compilers
	{
		//initialize standard compilers
		public static void Initialize()
		{
			// Binds "compile" to the instruction-list compiler; GeneralCompiler binds the same
			// name, so whichever Initialize runs last wins.
			Parser.DefineB("compile", new PrimitiveProcedureCompile(Symbol.Intern("compile")));
		}

		protected Compilers() {}
	}
}
