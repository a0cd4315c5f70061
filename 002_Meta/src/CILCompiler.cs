/*
 * Provides building blocks for emitting CIL for primitive calls. A PrimitiveCompiler turns an
 * Application into operand-free opcodes taken from a Template and writes them to an ILGenerator.
 * These opcodes only combine values already on the evaluation stack, so callers must compile the
 * arguments first, as TestCompiler does before calling Emit.
 */
using System;
using System.Reflection.Emit;

/// <summary>
/// CILCompiler is a compiler that compiles expressions into CIL (Common Intermediate Language) used in .NET framework.
/// </summary>

namespace Meta
{
    public abstract class CILCompiler : Compiler
    {
        protected abstract class PrimitiveCompiler
        {
            public abstract void Emit(ILGenerator ilg, Application a);
        }

        protected class FixedArityPrimitive : PrimitiveCompiler
        {
            private Template template;
            private int arity;
           
            public FixedArityPrimitive(int arity, Template template)
            {
                this.template = template;
                this.arity = arity;
            }

            /// <summary>
            /// Only the argument count is checked, not the argument types: with arity 2, (- a b)
            /// emits the template once, while (- a) throws.
            /// </summary>
            public override void Emit(ILGenerator ilg, Application a)
            {
                if(a.arguments.Length == arity)
                    template.Emit(ilg);
                else
                    throw new Exception("Wrong number of arguments in call");
            }
        }

        protected class AssociativePrimitive : PrimitiveCompiler
        {
            private Template template;

            public AssociativePrimitive(Template template)
            {
                this.template = template;
            }

            /// <summary>
            /// Emits the template once per adjacent pair, folding left to right: three arguments
            /// emit Add twice and leave one value. With one argument nothing is emitted, so that
            /// operand passes through unchanged; with zero arguments nothing is emitted and nothing
            /// is left on the stack.
            /// </summary>
            public override void Emit(ILGenerator ilg, Application a)
            {
                for(int i = 0; i < a.arguments.Length-1; ++i)
                    template.Emit(ilg);
            }
        }

        protected class Template
        {
            /// <summary>
            /// Emitted in array order and without operands, so a template can only hold
            /// instructions that take every input from the stack.
            /// </summary>
            private OpCode[] opcodes;

            public void Emit(ILGenerator ilg)
            {
                foreach(OpCode o in opcodes)
                    ilg.Emit(o);                
            }

            public Template(OpCode o1)
            {
                opcodes = new OpCode[] {o1};
            }

            public Template(OpCode o1, OpCode o2)
            {
                opcodes = new OpCode[2] {o1, o2};
            }

            public Template(OpCode o1, OpCode o2, OpCode o3)
            {
                opcodes = new OpCode[3] {o1, o2, o3};
            }

            public Template(OpCode o1, OpCode o2, OpCode o3, OpCode o4)
            {
                opcodes = new OpCode[4] {o1, o2, o3, o4};
            }

            public Template(OpCode o1, OpCode o2, OpCode o3, OpCode o4, OpCode o5)
            {
                opcodes = new OpCode[5] {o1, o2, o3, o4, o5};
            }

            public Template(OpCode o1, OpCode o2, OpCode o3, OpCode o4, OpCode o5, OpCode o6)
            {
                opcodes = new OpCode[6] {o1, o2, o3, o4, o5, o6};
            }
        }

        protected CILCompiler() {}        
    }   
}
