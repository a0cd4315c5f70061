/*
 * Binds each special-form keyword to the parser that builds its expression node through
 * Parser.DefineB, so the parsers in the other files are reached by these names. Each call creates
 * a fresh parser instance. The when and unless keywords both produce Conditional nodes, and <-
 * covers both variable and member assignment.
 */
namespace Meta
{
    public abstract class SpecialForms
    {
        public static void Initialize()
        {
            //Miscellaneous
            Parser.DefineB("unless", new UnlessParser());
            Parser.DefineB("when", new WhenParser());
            //Control forms
            Parser.DefineB("while", new WhileParser());
	    //Assignment
            Parser.DefineB("<-", new AssignmentParser()); //Variables and members
            Parser.DefineB("member", new MemberParser());
            //Logical (aka short-circuit) special forms
            Parser.DefineB("begin", new BeginParser());
            Parser.DefineB("or", new OrParser());
            Parser.DefineB("and", new AndParser());
            Parser.DefineB("if", new ConditionalParser());
            Parser.DefineB("define", new DefinitionParser());
            Parser.DefineB("quote", new QuoteParser());
        }
    }
}
