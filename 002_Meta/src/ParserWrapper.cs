namespace Meta
{
/// <summary>
/// Wrap a parser object as a Meta procedure, for exporting to the underlying language.
/// </summary>
public class ParserWrapper : CallInterfaceProcedure
  {
  public Parser parser;

  public ParserWrapper(Parser parserArg)
    { parser = parserArg; }

  public override object Call(object tuple)
    {
    // The parser is passed as its own subparser, so nested forms are parsed by it again.
    Parser p = parser;
    return p.Parse(tuple, p);
    }
  }
}
