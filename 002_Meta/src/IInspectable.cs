/*
 * Declares the contracts for inspector rendering, rich-text output and GUI access, plus a
 * parameterless Thunk delegate.
 */
using System;

namespace Meta
{
	public interface IInspectable 
	{ 
		string InspectorName();
		InspectorField[] RenderForInspection();
	}
	public interface IRichWriteable
	{
		void RichWrite(SomewhatRichTextWriter s);
    }
    public interface IGUIInterface
    {
        void Invoke(Delegate proc, object[] args);
        void EditSource(Expression e);
    }
    public delegate void Thunk();
}
