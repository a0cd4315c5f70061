using System.Collections;
using System.Runtime;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.IO;
using System;


namespace Meta {
  /// <summary>
  /// Reads one expression at a time from a text stream, holding a single lookahead character in
  /// currentChar.
  /// </summary>
  public class TupleReader {

    static char commentStartChar = '«';
    static char commentEndChar = '»';

    private System.IO.TextReader str;
    private char currentChar;
    /// <summary>
    /// TextReader.Read returns -1 at end of input, which becomes 0xFFFF after the char cast, so
    /// this value marks end of input.
    /// </summary>
    static char eofCharacter = (char) 0xffff;


    public TupleReader(System.IO.TextReader strArg) {
      str = strArg;

      // Prepare the input buffer...
      currentChar = ' ';
     }



    char PeekChar() {
      return currentChar;
      
    }

    static char CheckEof(char ch) {
      if (ch == eofCharacter) {
	throw new SyntaxError("Expression ended prematurely", null);
      } else
	return ch;
    }
 
    /// <summary>
    /// Returns the lookahead character and reads the next one into its place; throws SyntaxError if
    /// the lookahead is already end of input.
    /// </summary>
    char NextChar() {
 
      char ch = currentChar;

      CheckEof(ch);
 
      currentChar = (char) str.Read();
      return ch;
    } 

    /// <summary>
    /// Tokens stop at whitespace or a bracket; a quote or the end-of-input value does not end a
    /// token.
    /// </summary>
    static bool DelimiterP(char c) {
      const string delimiters = "()[]";
      return ((char.IsWhiteSpace(c)) ||
	      (delimiters.IndexOf(c) >= 0));
    }

  public static string ArrayList2string (ArrayList chars) {
      char [] chary = new char [chars.Count];
      chars.CopyTo(chary, 0);
      return new string(chary);
  }


    static bool GreyspaceP(char c) {
      return (char.IsWhiteSpace(c) || c == eofCharacter );
    }


    public void SwallowWhitespace() {
      
      while (char.IsWhiteSpace(PeekChar())) {
	NextChar();
      }
    }

    // LISP comments: « .. »

    public void SwallowWhitespaceAndComments()
    {
      // Comments do not nest: the inner loop stops at the first closing mark, and an unclosed
      // comment ends in SyntaxError through NextChar.
      SwallowWhitespace();
      while (PeekChar() == TupleReader.commentStartChar) {
        do {
        } while (NextChar() != TupleReader.commentEndChar);
        SwallowWhitespace();
      }
    }

    public bool IsAtEof() {
      return (currentChar == eofCharacter);
    }
 
 
  /**
   * Reads a token.
   *
   * Returns the token as a string without surrounding whitespace,
   * beginning at current in-buf position, and advances in-buf past token
   *
   */

  public String ReadToken() {
      // Reads up to the next delimiter or the end of input.
      SwallowWhitespace();
      ArrayList chars = new ArrayList();
      
      while (!DelimiterP(PeekChar()) && !IsAtEof()) {
	chars.Add(NextChar());
      }

    // An empty token means the caller peeked a delimiter such as ']' and should not have asked for
    // a token.
    if (chars.Count == 0) {
      throw new SyntaxError("Empty token (probably a bug in the parser)", null);
    }	

    return ArrayList2string(chars);
  }

  /**
   * Reads a string or number.
   *
   * Returns either a number or the parsed token.
   *
   * Same preconditions and postconditions as readToken().
   *
   */

  object ReadNumber() {
    String tok = ReadToken();
    char firstChar = tok[0];
    int dotCount = 0;          /* number of '.'s seen so far  */
    bool sawNondigit = false;   

    if (firstChar == 0x2212 /* Unicode MINUS */ ) {
      firstChar = '-';
    }

    // A lone "+", "-" or "." is parsed as a symbol or member form, not as a number.
    if (tok.Length == 1)
      if (char.IsDigit(firstChar)) {
          return Utilities.ToInt32(tok);
      } else {
        return ParseToken(tok);
      }
    // expecting something like a[3] or 3.4; we
    // might see '-' and & '+' anywere, but only a 
    // single '.'

    if (!char.IsDigit(firstChar) && firstChar != '.' && 
        firstChar != '+' && firstChar != '-') sawNondigit = true;
    if (firstChar == '.') dotCount = 1;

    for (int j = 1; j < tok.Length; j++) {
      char c = tok[j];
      if (c == '.') 
	dotCount++;
      else if (!char.IsDigit(c))
	sawNondigit = true;
    }
    // "3.4" becomes a double, "-12" an int, "1.2.3" has two dots and goes to ParseToken, and "3a"
    // goes to ParseToken as a symbol.
    if (sawNondigit || dotCount > 1) { return ParseToken(tok); }
	else if (dotCount > 0) { return Utilities.ToDouble(tok); }
	else { return Utilities.ToInt32(tok); }
  }


  object ReadSymbol() {
    string tok = ReadToken();
    
    if (tok == "true") {
      return true;
    } else if (tok == "false") {
      return false;
    } else if (tok == "null") {
      return null;
    } else
      return ParseToken(tok);
  }
  
  /// <summary>
  /// Splits on the last dot, so "a.b.c" becomes [member [member a b] c]; the left part is parsed
  /// again and the member name stays a plain string.
  /// </summary>
  private static object ParseToken(string tok) {
      
      int lastDotIndex = tok.LastIndexOf('.');
      
      // "..." would otherwise fail the leading-dot check, so it becomes an ordinary symbol.
      if (tok == "...") // common exception
	return Symbol.Intern(tok);
      else if (lastDotIndex == 0) 
	throw new SyntaxError("Can't begin a token with '.'", tok);
      else if (lastDotIndex == tok.Length - 1) 
	throw new SyntaxError("Can't end a token with '.'", tok);
      else if (lastDotIndex > 0)  {
	  return new Object[]{Symbol.sMember,
			      ParseToken(tok.Substring(0, lastDotIndex)),
			      tok.Substring(lastDotIndex + 1, 
					    tok.Length - (lastDotIndex + 1))};
      } else return Symbol.Intern(tok);
  }


  /**
   * Read a string
   */

  String ReadString() {

    // gobble the leading "
    NextChar();

    ArrayList chars = new ArrayList(); // a growable array

    // this lets us use '”'  ("smart right quote")

    while (PeekChar() != (char) 8221 &&
	   PeekChar() != '"') {
      // A backslash takes the next character literally, so \" stays inside the string and does not
      // close it.
      char ch = NextChar();
      if (ch == '\\')
	ch = NextChar();
      chars.Add(ch);
    }

    // gobble the trailing "
    NextChar();


    return ArrayList2string(chars);
 }



  /// <summary>
  /// 'x becomes [quote x].
  /// </summary>
  object[] ReadQuote() {
    // gobble the single quote...
    NextChar();

    return new Object[]{Symbol.sQuote, ReadTuple()};
  }

  
  /**
   * Read a tuple by consuming characters from in-buf, advancing beyond the tuple
   *
   */

  object ReadList() {

      System.Collections.ArrayList list = new System.Collections.ArrayList();
      SwallowWhitespace();

      // Gobble the "[".
      NextChar();
      SwallowWhitespaceAndComments();

      // Read in the list of tuples

      while (PeekChar() != ']') {
	list.Add(ReadTuple());
	SwallowWhitespaceAndComments();
      }
      
      // Gobble the "]".
      NextChar();
      
      Object[] arrList = list.ToArray();


      // Read [a b].c
      if (PeekChar() == '.') {
	NextChar();
	string tok = ReadToken();

	int index = tok.IndexOf('.');

	while (index >= 0) {
	  arrList = new object[]{Symbol.sMember, arrList, tok.Substring(0, index)};
	  tok   = tok.Substring(index + 1, tok.Length- (index + 1));
	  index = tok.IndexOf('.');
	}

	arrList = new object[]{Symbol.sMember, arrList, tok};

      }

      return arrList;
  }

  
  public object ReadTuple() {
    SwallowWhitespaceAndComments();

    // The first character picks the reader, so a token such as "-x" goes to ReadNumber and is then
    // handed on to ParseToken.
    char init_char = PeekChar();

    if (init_char == (char) TupleReader.eofCharacter)
	throw new SyntaxError("Empty input stream (huh?)", null);
    else if (init_char == ']')
      throw new SyntaxError("Extra ] in expression", null);
    else if (init_char == '[') {
      return ReadList();
      
    } else if (init_char == '\'') {

      return ReadQuote();
           
    }else if (char.IsDigit(init_char) || init_char == '.' || init_char == '+' || init_char == '-' || init_char == (char) 0x2212) {
      return ReadNumber();
    } else if (init_char == (char) 8220 /* "smart quote" */  || init_char == '"') {
      return ReadString();
    } else {
      return ReadSymbol();
    }
    
  }


}

}
