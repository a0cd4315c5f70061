/*
 * Compiles an expression tree into a flat list of instruction arrays, such as (push value) or
 * (call name). Each Emit method is called back from an expression's Compile and recurses into
 * subexpressions through Compile(e, this). Integer jump targets from NewLabel sit inline in the
 * same list.
 */
using System.Collections;

namespace Meta
{
	//Emits array-based code for the "eval-o-meter"
	public class ExampleCompiler : Compiler
	{
		public ArrayList code;
		int labelCounter;

		public ExampleCompiler() 
		{
			this.code = new ArrayList();
			labelCounter = 0;
		}

		/// <summary>
		/// Increments before returning, so the first label is 1, and labels are unique only within
		/// this instance.
		/// </summary>
		public int NewLabel()
		{
			labelCounter++;
			return labelCounter;
		}

		public override void EmitGlobal(GlobalVariable g, object e)
		{
			code.Add(new object[]{Symbol.Intern("global"), g.name});
		}

		public override void EmitLocal(LocalVariable l, object e)
		{
			code.Add(new object[]{Symbol.Intern("local"), l.index});
		}

		public override void EmitConstant(Constant cnst, object e)
		{
			code.Add(new object[]{Symbol.Intern("push"), cnst.value});
		}

		/// <summary>
		/// Pops every value but the last, so a three-expression body leaves only the third result,
		/// and an empty body emits nothing.
		/// </summary>
		public override void EmitBody(Expression[] b, object e)
		{
			for(int i=0; i < (b.Length); i++)
			{
				b[i].Compile(e, this);
				if(i != (b.Length -1))
					code.Add(new object[]{Symbol.Intern("pop")});
			}
		}

		/// <summary>
		/// For (if t a b) with labels 1 and 2, the output is t's code, branch-if-false 1, a's code,
		/// goto 2, marker 1, b's code, marker 2.
		/// </summary>
		public override void EmitConditional(Conditional c, object e)
		{
			int l1 = NewLabel();
			int l2 = NewLabel();
			c.test.Compile(e, this); //test code
			code.Add(new object[]{Symbol.Intern("branch-if-false"), l1}); //if false, branch to alternative
			c.consequent.Compile(e, this); //compile consequent
			code.Add(new object[]{Symbol.Intern("goto"), l2});
			code.Add(l1); //l1 is a marker
			c.alternative.Compile(e, this); //compile the alternative
			code.Add(l2); //l2 is a marker
		}

		public override void EmitApplication(Application a, object e)
		{
			//compile the arguments
			for(int i=0; i < (a.arguments.Length); i++)
			{
				Expression arg = a.arguments[i];
				arg.Compile(e, this);
			}
			// The cast means a function that is not a GlobalVariable throws InvalidCastException.
			code.Add(new object[]{Symbol.Intern("call"),  ((GlobalVariable)a.function).name});
		}
		
		public override void EmitPrimitiveApplication(Application a, object e)
		{
			for(int i=0; i < (a.arguments.Length); i++)
			{
				Expression arg = a.arguments[i];
				arg.Compile(e, this);
			}
			code.Add(new object[]{Symbol.Intern("call"),  ((GlobalVariable)a.function).name});			
		}
		
		public override void EmitWith(Application a, object e)
		{
		}

		public override void EmitLambda(LambdaExpression l, object e)
		{
			//ignore params for now
			l.body.Compile(e,this);
			code.Add(new object[]{Symbol.Intern("return")});
		}

		public override void EmitVariableAssignment(VariableAssignment v, object e)
		{
		}
		
	}
}
