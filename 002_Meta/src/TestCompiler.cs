using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>
/// TestCompiler is a Compiler that is extended from CILCompiler, it compiles expressions
/// into assembly code.  It uses the PrimitiveCompiler classes in CILCompiler to compile
/// primitives.  The compile result is a CompiledProcedure, which is ApplyInterfaceProcedure.
/// The first time TestCompiler compiles, it generates 3 methods: intMethod, floatMethod,
/// and doubleMethod.  Everytime it compiles a lambda expression, it will add to the same type.  In the end, it
/// saves the dll, but a compile a procedure twice will override the previous dll.  The
/// CompiledProcedure thats being returned on EmitLambda is assigned the type and args.
/// Everytime a lambda is compiled, the compiler will go through the global environment to
/// see it it matches the lambda.  If it does, it will add this method to a list of compiledProcedures.
/// Thereby, everytime an application is referenced, it will not compile it, but will instead
/// emit the call to the method in assembly.
/// </summary>

namespace Meta
{
	//Emits actual CIL bytecodes

	public class TestCompiler : CILCompiler 
	{
		private class PrimitiveCompileInfo
		{
			public PrimitiveCompiler compiler;
			/// <summary>
			/// needFix: the comparison opcodes push an int32 of 0 or 1, so the float and double
			/// variants convert it to keep their stack typed consistently.
			/// </summary>
			public bool needFix; //some instructions (<, >, =) expect ints, we correct that
			/// <summary>
			/// swapArgs: the operands are compiled last first; none of the primitives registered
			/// below asks for it, since &lt;= and &gt;= are emitted as the negated cgt and clt.
			/// </summary>
			public bool swapArgs; //clt and cgt are flipped, we correct that			

			public PrimitiveCompileInfo(PrimitiveCompiler compiler, bool needFix, bool swapArgs)
			{
				this.compiler = compiler;
				this.needFix = needFix; 
				this.swapArgs = swapArgs;
			}
		}

		private static Hashtable classPrimitiveTable;

		//some standard primitives used in TestCompiler
		private static void RegisterPrimitive(string name, PrimitiveCompiler pCompiler)
		{
			RegisterPrimitive(name, pCompiler, false, false);
		}

		private static void RegisterPrimitive(string name, PrimitiveCompiler pCompiler, bool needFix, bool swapArgs)
		{
			PrimitiveCompileInfo pci = new PrimitiveCompileInfo(pCompiler, needFix, swapArgs);
			// Keys are the parsed form of the symbol, so lookups must use the same object the
			// parser gives for the function position of an application.
			classPrimitiveTable[Parser.defaultParser.Parse(Symbol.Intern((name)), Parser.defaultParser)] = pci;
		}

		//setup the primitive table
		static TestCompiler()
		{
			classPrimitiveTable = new Hashtable();
			RegisterPrimitive("+", new AssociativePrimitive(new Template(OpCodes.Add)));
			RegisterPrimitive("*", new AssociativePrimitive(new Template(OpCodes.Mul)));            
			RegisterPrimitive("-", new FixedArityPrimitive(2, new Template(OpCodes.Sub)));
			RegisterPrimitive("/", new FixedArityPrimitive(2, new Template(OpCodes.Div)));
			RegisterPrimitive("<", new FixedArityPrimitive(2, new Template(OpCodes.Clt)), true, false);
			RegisterPrimitive(">", new FixedArityPrimitive(2, new Template(OpCodes.Cgt)), true, false);
			// a <= b is emitted as not a > b, and a >= b as not a < b.
			RegisterPrimitive("<=", new FixedArityPrimitive(2, new Template(OpCodes.Cgt, OpCodes.Ldc_I4_0, OpCodes.Ceq)), true, false);
			RegisterPrimitive(">=", new FixedArityPrimitive(2, new Template(OpCodes.Clt, OpCodes.Ldc_I4_0, OpCodes.Ceq)), true, false);
			RegisterPrimitive("=", new FixedArityPrimitive(2, new Template(OpCodes.Ceq)), true, false);
		}

		//variables for the assemblies
		private AssemblyName assemblyName;
		private AssemblyBuilder assemblyBuilder;
		private ModuleBuilder moduleBuilder;		
		private TypeBuilder typeBuilder; //class
		private MethodBuilder intMethodBuilder;
		private MethodBuilder floatMethodBuilder;
		private MethodBuilder doubleMethodBuilder;

		//compiled
		private Hashtable compiledProcedures;

		//currently used IL generators
		private ILGenerator intILGenerator;
		private ILGenerator floatILGenerator;
		private ILGenerator doubleILGenerator;

		//we store local variable builders
		private Hashtable intLocalBuilders;
		private Hashtable floatLocalBuilders;
		private Hashtable doubleLocalBuilders;

		//compiled procedure for Call
		public CompiledProcedure compiledProcedure;

		public TestCompiler()
		{
			// Every instance shares the one static table built in the static constructor.
			primitiveTable = classPrimitiveTable;

			//setup the assembly
			assemblyName = new AssemblyName();
			assemblyName.Name = "TestCompiler";			
			// RunAndSave lets CreateType run the methods in process and also lets EmitLambda write
			// the dll.
			assemblyBuilder = System.Threading.Thread.GetDomain().
				DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);
			moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name, 
				assemblyName.Name + ".dll", true);
			typeBuilder = moduleBuilder.DefineType("MyType", TypeAttributes.Public, typeof(object));
			compiledProcedures = new Hashtable();
			intLocalBuilders = new Hashtable();
			floatLocalBuilders = new Hashtable();
			doubleLocalBuilders = new Hashtable();
			compiledProcedure = new CompiledProcedure();
		}

		//GlobalVariables are builtin primitives
		public override void EmitGlobal(GlobalVariable g, object e)
		{
			// A global is emitted as its current value frozen as a constant, so a later change to
			// the global does not reach compiled code. Non-numeric values throw in Convert.
			intILGenerator.Emit(OpCodes.Ldc_I4, Convert.ToInt32(g.value));
			floatILGenerator.Emit(OpCodes.Ldc_R4, Convert.ToSingle(g.value));
			doubleILGenerator.Emit(OpCodes.Ldc_R8, Convert.ToDouble(g.value));
		}

		/// <summary>
		/// Looks up by parameter name alone, so two lambdas in one compiler that share a parameter
		/// name would clash in the Add calls of EmitLambda.
		/// </summary>
		public override void EmitLocal(LocalVariable l, object e)
		{
			intILGenerator.Emit(OpCodes.Ldloc, (LocalBuilder) intLocalBuilders[l.name.name]);
			floatILGenerator.Emit(OpCodes.Ldloc, (LocalBuilder) floatLocalBuilders[l.name.name]);
			doubleILGenerator.Emit(OpCodes.Ldloc, (LocalBuilder) doubleLocalBuilders[l.name.name]);
		}

		public override void EmitConstant(Constant c, object e)
		{
			intILGenerator.Emit(OpCodes.Ldc_I4, Convert.ToInt32(c.value));
			floatILGenerator.Emit(OpCodes.Ldc_R4, Convert.ToSingle(c.value));
			doubleILGenerator.Emit(OpCodes.Ldc_R8, Convert.ToDouble(c.value));
		}

		/// <summary>
		/// The three generators receive the same code shape in lockstep; every Emit here must stay
		/// mirrored across int, float and double.
		/// </summary>
		public override void EmitConditional(Conditional c, object e)
		{			
			Label intLabel1= intILGenerator.DefineLabel();
			Label floatLabel1= floatILGenerator.DefineLabel();
			Label doubleLabel1= doubleILGenerator.DefineLabel();

			Label intLabel2 = intILGenerator.DefineLabel();
			Label floatLabel2 = floatILGenerator.DefineLabel();
			Label doubleLabel2 = doubleILGenerator.DefineLabel();

			c.test.Compile(e,this);
			// Brfalse takes an integer, so the float and double tests, which needFix made 0.0 or
			// 1.0, are turned back into one first.
			floatILGenerator.Emit(OpCodes.Conv_I4);
			doubleILGenerator.Emit(OpCodes.Conv_I4);
			intILGenerator.Emit(OpCodes.Brfalse, intLabel1); //if false, branch to alternative
			floatILGenerator.Emit(OpCodes.Brfalse, floatLabel1);
			doubleILGenerator.Emit(OpCodes.Brfalse, doubleLabel1);

			//compile consequent
			c.consequent.Compile(e,this);
			intILGenerator.Emit(OpCodes.Br, intLabel2);
			floatILGenerator.Emit(OpCodes.Br, floatLabel2);
			doubleILGenerator.Emit(OpCodes.Br, doubleLabel2);

			//l1 is a marker
			intILGenerator.MarkLabel(intLabel1);
			floatILGenerator.MarkLabel(floatLabel1);
			doubleILGenerator.MarkLabel(doubleLabel1);
			//compile alternative
			c.alternative.Compile(e,this);

			//l2 is a marker
			intILGenerator.MarkLabel(intLabel2);		
			floatILGenerator.MarkLabel(floatLabel2);	
			doubleILGenerator.MarkLabel(doubleLabel2);	
		}

		/// <summary>
		/// As in ExampleCompiler, all values but the last are popped, so the body leaves only its
		/// final value on the stack before ret.
		/// </summary>
		public override void EmitBody(Expression[] b, object e)
		{
			for(int i=0; i < (b.Length); i++)
			{
				b[i].Compile(e, this);
				if(i != (b.Length -1))
				{
					intILGenerator.Emit(OpCodes.Pop);
					floatILGenerator.Emit(OpCodes.Pop);
					doubleILGenerator.Emit(OpCodes.Pop);
				}
			}
		}

		public override void EmitVariableAssignment(VariableAssignment a, object e)
		{
		}

		public override void EmitApplication(Application a, object e)
		{			
			//check the compiled procedure
			if(compiledProcedures.Contains(Key(a.function)))
			{				
				for(int i = 0; i < a.arguments.Length; i++)
					a.arguments[i].Compile(e, this);
				// Index 0, 1, 2 hold the int, float and double MethodBuilders, matching the order
				// added in EmitLambda.
				intILGenerator.Emit(OpCodes.Call, (MethodInfo) 
					((ArrayList) compiledProcedures[Key(a.function)])[0]);
				floatILGenerator.Emit(OpCodes.Call, (MethodInfo) 
					((ArrayList) compiledProcedures[Key(a.function)])[1]);
				doubleILGenerator.Emit(OpCodes.Call, 	(MethodInfo)
					((ArrayList) compiledProcedures[Key(a.function)])[2]);
			}
			else
				Console.WriteLine("Should do something smart here...");
		}
		
		public override void EmitPrimitiveApplication(Application a, object e)
		{				
			//some primitives assume lhs first
			PrimitiveCompileInfo pci = (PrimitiveCompileInfo) primitiveTable[Key(a.function)];
			if(pci.swapArgs)
			{
				for(int i = a.arguments.Length-1; i >= 0; i--)
					a.arguments[i].Compile(e, this);
			}
			else
			{
				for(int i = 0; i < a.arguments.Length; i++)
					a.arguments[i].Compile(e, this);
			}
			pci.compiler.Emit(intILGenerator, a);
			pci.compiler.Emit(floatILGenerator, a);
			pci.compiler.Emit(doubleILGenerator, a);
			
			//some instructions expect int, we corrent that
			if(pci.needFix)
			{
				floatILGenerator.Emit(OpCodes.Conv_R4);
				doubleILGenerator.Emit(OpCodes.Conv_R8);
			}
		}
		
		public override void EmitWith(Application a, object e)
		{
		}

		public override void EmitLambda(LambdaExpression l, object e)
		{
			//types of all parameters
			Type[] intTypes = new Type[l.arguments.Length];
			Type[] floatTypes = new Type[l.arguments.Length];
			Type[] doubleTypes = new Type[l.arguments.Length];
			for(int i = 0; i < l.arguments.Length; i++)
			{
				intTypes[i] = typeof(int);
				floatTypes[i] = typeof(float);
				doubleTypes[i] = typeof(double);
			}
			//create three new methods for a new class	
			intMethodBuilder = typeBuilder.DefineMethod("intMethod", 
				MethodAttributes.Public | MethodAttributes.Static, typeof(int), intTypes);
			floatMethodBuilder = typeBuilder.DefineMethod("floatMethod", 
				MethodAttributes.Public | MethodAttributes.Static, typeof(float), floatTypes);
			doubleMethodBuilder = typeBuilder.DefineMethod("doubleMethod", 
				MethodAttributes.Public | MethodAttributes.Static, typeof(double), doubleTypes);

			//fill in the hashtable with other compiled procedures
			IDictionaryEnumerator globalEnu = Parser.GlobalEnvironment.GetEnumerator();
			while (globalEnu.MoveNext())
			{
				object key = globalEnu.Key;
				object value = ((GlobalVariable) globalEnu.Value).value;
				// Matches by reference to this exact lambda node; every global bound to it is
				// registered, since "<>" may hold the procedure too.
				if(value != null && value.GetType() == typeof(InterpretedProcedure) &&
					((InterpretedProcedure) value).sourceExpression == l)
				{					
					ArrayList methodDatas = new ArrayList();
					methodDatas.Add(intMethodBuilder);
					methodDatas.Add(floatMethodBuilder);
					methodDatas.Add(doubleMethodBuilder);
					compiledProcedures.Add(globalEnu.Value, methodDatas);
				}
			}
			
			intILGenerator = intMethodBuilder.GetILGenerator();
			floatILGenerator = floatMethodBuilder.GetILGenerator();
			doubleILGenerator = doubleMethodBuilder.GetILGenerator();
			
			//check for arguments
			for(byte i = 0; i < l.arguments.Length; i++)
			{				
				LocalBuilder temp1 = intILGenerator.DeclareLocal(typeof(int));
				LocalBuilder temp2 = floatILGenerator.DeclareLocal(typeof(float));
				LocalBuilder temp3 = doubleILGenerator.DeclareLocal(typeof(double));
				temp1.SetLocalSymInfo(((Symbol) l.arguments[i]).name);
				temp2.SetLocalSymInfo(((Symbol) l.arguments[i]).name);
				temp3.SetLocalSymInfo(((Symbol) l.arguments[i]).name);
				
				// Each argument is copied into a named local so EmitLocal can load it by name.
				intILGenerator.Emit(OpCodes.Ldarg_S, i);
				floatILGenerator.Emit(OpCodes.Ldarg_S, i);
				doubleILGenerator.Emit(OpCodes.Ldarg_S, i);
				
				intILGenerator.Emit(OpCodes.Stloc, temp1);
				floatILGenerator.Emit(OpCodes.Stloc, temp2);
				doubleILGenerator.Emit(OpCodes.Stloc, temp3);

				intLocalBuilders.Add(((Symbol) l.arguments[i]).name, temp1);
				floatLocalBuilders.Add(((Symbol) l.arguments[i]).name, temp2);
				doubleLocalBuilders.Add(((Symbol) l.arguments[i]).name, temp3);
			}

			//compile method body
			l.body.Compile(e,this);
			intILGenerator.Emit(OpCodes.Ret);
			floatILGenerator.Emit(OpCodes.Ret);
			doubleILGenerator.Emit(OpCodes.Ret);

			// CreateType seals the type; nothing more can be added to it after this.
			compiledProcedure.type = typeBuilder.CreateType();
			compiledProcedure.args = new object[l.arguments.Length];
			for(int i = 0; i < l.arguments.Length; i++)
				compiledProcedure.args[i] = (Symbol) l.arguments[i];
			//save the assembly
			assemblyBuilder.Save(assemblyName.Name + ".dll");			
		}
	}
}
