using System;
using System.Reflection;

/// <summary>
/// CompiledProcedure is a Procedure that can be used in the VM.  CompiledProcedure
/// holds a assembly method with it.  CompiledProcedure is the procedure type that
/// comes from the TestProcedureCompile, which returns a CompiledProcedure.  It
/// takes in the arguments and determines which method to invoke (int, float, double)
/// based on the datatype of the arguments.  It then invokes the actual assembly method
/// and returns its results.
/// </summary>

namespace Meta
{
	public class CompiledProcedure : ApplyInterfaceProcedure
	{		
		public object[] args;
		public Type type;

		public CompiledProcedure()
		{		
		}
		public override object[] Arglist
		{
			get
			{
				return args;
			}
		}

		/// <summary>
		/// Picks the method variant from the widest argument type present: double over float over
		/// int. Args are passed as they are, so mixed types such as (1, 2.0) select doubleMethod
		/// yet still hand it a boxed int.
		/// </summary>
		public override object Apply(object[] args)
		{
			bool int_re = false;
			bool float_re = false;
			bool double_re = false;			

			// A null argument throws NullReferenceException at GetType.
			foreach(object o in args)
				if(o.GetType() == typeof(int))
				{
					int_re = true;
					break;
				}

			foreach(object o in args)
				if(o.GetType() == typeof(float))
				{
					float_re = true;
					break;
				}

			foreach(object o in args)
				if(o.GetType() == typeof(double))
				{
					double_re = true;
					break;
				}

			object ret;
			if(double_re)
			{
				MethodInfo mInfo = type.GetMethod("doubleMethod");			
				ret = mInfo.Invoke(type, args);
			}
			else if(float_re)
			{
				MethodInfo mInfo = type.GetMethod("floatMethod");
				ret = mInfo.Invoke(type, args);
			}
			else if(int_re)
			{
				MethodInfo mInfo = type.GetMethod("intMethod");				
				ret = mInfo.Invoke(type, args);
			}
			else
				ret = null;

			return ret;
		}
	}
}
