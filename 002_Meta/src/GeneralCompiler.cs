/// <summary>
/// GeneralCompiler initialized the compile command
/// </summary>

namespace Meta
{
	public class GeneralCompiler
	{
		public static void Initialize()
		{
			// Rebinds "compile" to the CIL compiler, replacing the one set by Compilers.Initialize
			// if that ran first.
			Parser.DefineB("compile", new TestProcedureCompile(Symbol.Intern("compile")));
		}	
	}
}
