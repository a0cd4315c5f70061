using System;
using System.Collections;

namespace Meta
{
    /// <summary>
    /// EvalStack.cs doesn't really do anything, its just a read-only data structure to store the evaluation context.
    /// This is required for a nice GUI, as well as error recovery from a number of sources. To get this to work, the inner Eval
    /// loop must push stuff onto the stack before evaluation, and pop things off when done.
    /// </summary>
    /// 
    /// Modified to add the new fixed-size argument stack.  To know more about the argument stack, see Environment.cs.
	public class EvalStack : IInspectable
	{
		/// <summary>
		/// Frames are indexed by short, so sizes must stay below 32768.
		/// </summary>
		public const short stackSize = 7000; //how many frames we go before GC'ing

		//Frame arrays.
		static object[] procedureStack = new object[stackSize], 
            arglistStack = new object[stackSize];
		static Environment[] environmentStack = new Environment[stackSize];
		static Expression[] expressionStack = new Expression[stackSize];
		/// <summary>
		/// Frames in use are indexes 0 to stackPointer-1; the top frame is at stackPointer-1.
		/// </summary>
		static short stackPointer = 0; //the index of the next empty slot.

        public static bool showAllExpressions = true;

        //The fixed-size argument stack; 20,000 arguments should be enough
        public const short argStackSize = (short) 20000;        
        /// <summary>
        /// Frame layout: slot at the frame start holds the argument count as a boxed int, followed
        /// by the arguments, as RenderForInspection reads it back.
        /// </summary>
        public static object[] argStack = new object[argStackSize];

        //The argument stack pointer
        private static short argStackSP = (short) 0;

		//Internal state
		static InspectorField[] renderCache = null; //Cached render array, because we can't call this many times during GUI updates.

        public static void InvalidateRenderCache() { renderCache = null; }

        /// <summary>
        /// Alloc the frame for the arguments of a primitive application
        /// </summary>
        /// <param name="size">The size of the frame</param>
        /// <returns>The location of the next available slot after the frame is allocated<returns>
        public static short AllocFrame(short size)
        {
            short rv = argStackSP;
            // Returns the old pointer, which is the frame start and the value PopFrame needs to
            // release it.
            argStackSP += size;

            return rv;
        }

        /// <summary>
        /// Deallocate the frame for the arguments of a primitive application
        /// </summary>
        /// <param name="location">The location of the frame</param>
        public static void PopFrame(short location)
        {
            argStackSP = location; //stores the next available slot after deallocation
        }

        /// <summary>
        /// Clear the argument stack pointers
        /// </summary>
        static public void Clear()
        {
            stackPointer = 0;
            argStackSP = 0;
        }

		/// <summary>
		/// Clears stored references so the garbage collector can reclaim objects the stacks held.
		/// </summary>
		static public void ClearForGC()
		{
			Clear();
			Array.Clear(procedureStack, 0, procedureStack.Length);
			Array.Clear(arglistStack, 0, arglistStack.Length);
			// Uses arglistStack.Length as the count; it works only while all frame arrays share
			// stackSize.
			Array.Clear(environmentStack, 0, arglistStack.Length);
            Array.Clear(argStack, 0, argStack.Length);
		}

        /// <summary>
        /// Push forcefully without checking for stack overflows.  This should only be used within Eval,
        /// and should be paired with Pops elsewhere. 
        /// </summary>
        /// <param name="proc">The proceure to be pushed onto the stack</param>
        /// <param name="args">The arguments of that procedure</param>
        static public void ForcePush(object proc, object args)
        {
            procedureStack[stackPointer] = proc;
            arglistStack[stackPointer] = args;
            expressionStack[stackPointer] = null;
            stackPointer++;
        }

        /// <summary>
        /// Called from the evaluator loop whenever a non-tail-recursive call is made.  Note that
        /// object[] is not stored as the argument list, because it is not known whether it is tail-call safe,
        /// and thus whether it can safely be reused on the next iteration.  In other words, all of the objects
        /// of the array may be used by the debugger, even after the eval loop completes the procedure.  Don't
        /// call Push from outside of Eval!  Note that there is no implicit "pop" call at the end of eval - because
        /// there must be for non-trivial expressions - so you must call pop when eval returns object normally.
        /// </summary>
        /// <param name="proc">The proceure to be pushed onto the stack</param>
        /// <param name="args">The arguments of that procedure</param>
        /// <seealso cref="ForcePush"></seealso>
        static public void Push(object proc, object args) //this should be called after each call eval makes a procedure.
		{
			// Stops one slot short of the array end, which leaves room for a ForcePush after this.
			if(stackPointer >= stackSize - 1) throw new StackOverflowException("Your program recursed too deeply or went into an infinite recursion.");

			procedureStack[stackPointer] = proc;
			arglistStack[stackPointer] = args;
			expressionStack[stackPointer] = null;
			stackPointer ++;
		}

        /// <summary>
        /// Pop a frame when procedure evaluation is complete.
        /// </summary>
        static public void Pop() //happens when THE EVAL CALL returns normally
		{
			// No underflow check; an unpaired Pop drives the pointer negative and breaks the next
			// SetExpression or Push.
			stackPointer--;
		}

        /// <summary>
        /// Set the expression so that continuation can be displayed in debugger
        /// </summary>
        static public void SetExpression(Expression e, Environment env)
		{
			expressionStack[stackPointer-1] = e;			
			environmentStack[stackPointer-1] = env;
		}
		
		/// <summary>
		/// Records where the error happened before throwing, so the debugger can show the failing
		/// expression.
		/// </summary>
		static public void Throw(Exception exception, Expression exp, Environment env) //public way to do it.
		{
			SetExpression(exp, env);
			throw exception;
		}

        string IInspectable.InspectorName()
        {
            return "Execution stack";
        }

		//return a list of CallFrame objects of this stack.
        InspectorField[] IInspectable.RenderForInspection()
        {
            bool frameHasExpressions = true;

            // The cache is never refreshed on its own; callers must call InvalidateRenderCache
            // after the stack changes.
            if (renderCache == null)
            {
                ArrayList continuations = new ArrayList();

                for (int i = 0; i < stackPointer; i++)
                {
                    // Walks from the top frame down so the innermost call is listed first.
                    int index = stackPointer - i - 1;
                    object continuation = procedureStack[index];

                    if (continuation is Expression)
                        continuations.Add(new InspectorField(null, new PseudoContinuation(continuation, arglistStack[index])));
                    else if (continuation is Expression[])
                        continuations.Add(new InspectorField(null, new PseudoContinuation(new BeginExpression((Expression[])continuation), arglistStack[index])));
                    else if (continuation is Procedure)
                    {
                        object procname = ((Procedure)continuation).name;
                        object args = arglistStack[index];
                        // A short arglist is an argStack frame start; its count slot is read and
                        // the arguments copied out into an array.
                        if (args is short) //first of all, if this is stored in the argStack, it needs to be copied back out.
                        {
                            short argPointer = (short)args;
                            int count = (int)argStack[argPointer];
                            object[] trueArgs = new object[count];

                            for (int j = 0; j < count; j++)
                                trueArgs[j] = argStack[argPointer + j + 1];

                            args = trueArgs;
                        }

                        // With showAllExpressions false, only the topmost frame that has an
                        // expression shows its pending chain.
                        if (frameHasExpressions && expressionStack[index] != null)
                        {
                            CrawlExpressionChain(expressionStack[index], environmentStack[index], continuations);
                            if (!showAllExpressions) frameHasExpressions = false;
                        }

                        // Any arglist that is neither a short nor an object[] throws
                        // InvalidCastException here.
                        object[] argList = (object[])args;
                        object[] wholeCall = SequenceUtils.Append2<object>(new object[] { procname }, argList);


                        continuations.Add(new InspectorField(null, new CallFrame((Procedure)continuation, (object[])args, expressionStack[index], environmentStack[index]), TupleWriter.WriteToString(wholeCall)));
                    }
                    else
                        continuations.Add(new InspectorField(null, continuation));
                }

                renderCache = new InspectorField[continuations.Count];
                continuations.CopyTo(renderCache);

                for (int i = 0; i < renderCache.Length; ++i)
                    renderCache[i].fieldName = (renderCache.Length - i).ToString();

                return renderCache;
            }
            else
                return renderCache;
        }

		//auxiliary private functions
		private void CrawlExpressionChain(Expression e, Environment env, ArrayList continuations)
		{
            if (e != null)
            {
                continuations.Add(new InspectorField(null, new PseudoContinuation(e, env)));
                CrawlExpressionChain(e.enclosingExpression, env, continuations);
            }
		}

		public class CallFrame : IInspectable
		{
			public Procedure procedure;
			public object[] arguments;
			public Expression currentExpression;
			public Environment currentEnvironment;

            public CallFrame(Procedure procedure, object[] arguments, Expression currentExpression, Environment currentEnvironment)
			{
                this.procedure = procedure;
                this.arguments = arguments;
                this.currentExpression = currentExpression;
                this.currentEnvironment = currentEnvironment;
			}

            string IInspectable.InspectorName()
            {
                if (procedure.name is Symbol)
                    return "Call to " + ((Symbol)procedure.name).name;
                return "Call to unnamed procedure";
            }

			InspectorField[] CrawlCurrentExpression(int size, Expression e)
			{
				//Length is fixed in advance (for recursive procedures) to save on trivial resizes
				if (e == null)
					return new InspectorField[size];

				// Recursion reaches the outermost expression first, so the array is allocated once
				// at full size and filled on the way back, innermost at index size.
				InspectorField[] paths = CrawlCurrentExpression(size + 1, e.enclosingExpression);
				paths[size] = new InspectorField(null, new PseudoContinuation(e, this.currentEnvironment));
				
				return paths;
			}

            InspectorField[] IInspectable.RenderForInspection() //stuff that should be generic to all stack frames?  and let subclasses add their own.
            {
                if (this.currentExpression == null)
                {
                    return new InspectorField[] { 
				new InspectorField("Procedure", procedure), 
				new InspectorField("Arguments", arguments)
			};
                }
                else
                {

                    // Slots 0 to 2 are reserved for the header fields written next; pending
                    // expressions start at index 3.
                    InspectorField[] args = CrawlCurrentExpression(3, this.currentExpression);

                    args[0] = new InspectorField("Procedure", procedure);
                    args[1] = new InspectorField("Arguments", arguments);
                    args[2] = new Separator("Pending expressions");

                    return args;
                }
            }
		}

		public class PseudoContinuation : IInspectable
		{			
			public object expression; //Expression or Expression[]
			object environment; //Environment if one is available.
			string name;

			public PseudoContinuation(object exp, object env)
			{
				expression = exp;
				environment = env;
                // The expression must be an Expression; an Expression[] would throw here, which is
                // why callers wrap arrays in a BeginExpression.
                name = TupleWriter.WriteToString(((Expression)expression).Unparse());
			}

			string IInspectable.InspectorName()
			{                
				return "Executing " + name;
			}

            InspectorField[] IInspectable.RenderForInspection()
            {
                ArrayList data = new ArrayList();
                Environment E;
                if (environment != null) E = (Environment)environment;
                else E = null; //Always check this later!

                data.Add(new InspectorField("Expression", expression));
                data.Add(new InspectorField("Type", expression.GetType().Name));

                while (E != null)
                {
                    Object[] names = E.closure.Arglist;
                    Object[] vals = E.data;

                    data.Add(new Separator("Local Variables"));
                    for (int i = 0; i < vals.Length; i++)
                        data.Add(new InspectorField(((i >= names.Length) ? "-unknown-" : ((Symbol)names[i]).name), vals[i]));

                    E = E.parent;
                }

                return (InspectorField[])data.ToArray(typeof(InspectorField));
            }

            public override string ToString()
            {
                return name;
            }
		}

		/// <summary>
		/// Saves both stack pointers so an error handler can unwind the call stack and the argument
		/// stack together.
		/// </summary>
		public struct Mark
		{
			short sp; //stackPointer, the standard stack
            short asp; //account for the argStackPointer, the fixed-size stack

			/// <summary>
			/// The EvalStack argument is unused; all state is static.
			/// </summary>
			public Mark(EvalStack s) { sp = stackPointer; asp = argStackSP; }
			public void ResetToMark() { stackPointer = sp; argStackSP = asp; }
		}
	}
}
