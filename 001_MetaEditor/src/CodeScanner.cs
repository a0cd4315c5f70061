using System;
using System.Collections;
using System.Globalization;

namespace Meta.Editor {
	/// <summary>
	/// The CodeScanner class manages a sequence of lines, indexed by char, and
	/// provides utility function to navigate over this sequence.
	/// It defines concepts such as current position, and the characters and ranges
	/// of text that are bounded by the current position.  The character
	/// 'after' the current position, for purpose of modification, is always considered
	/// to be the character at the cursor.
	/// </summary>
	public class CodeScanner {

		private const char openDoubleQuote = '\u201C';
		private const char closeDoubleQuote = '\u201D';
		private const char openSingleQuote = '\u2018';
		private const char closeSingleQuote = '\u2019';
		private const char openSingleAngleBracket = '\u2039';
		private const char closeSingleAngleBracket = '\u203A';
		private const char openDoubleAngleBracket = '\u00AB';
		private const char closeDoubleAngleBracket = '\u00BB';

		public string[] lines;		// An array of lines (without newlines) that is being scanned
		public int lineNumber;		// The index of the line of the cursor
		public int charNumber;		// The character index of where the cursor is (may be -1)
		public int charIndex;		// The index of the current char in a conceptually flattened sequence
		public int lineLength;		// The number of characters in the current line (may be 0, ++lineNumber is preferred)

		/// <summary>
		/// Initializes a CodeScanner on the given array of lines, with an initial
		/// position.  The character indicated by the current position is not 
		/// inside any of the search state computed by 'Forward', 'Backward',
		/// and the inter-line movement state computer by 'UpLine' and 'DownLine'.
		/// </summary>
		public CodeScanner(int index, string[] l) {
			charIndex = index;
			lines = l;
			// An empty line array leaves every position field at zero, so CurrentChar then sees
			// lineNumber equal to lines.Length and reports a newline.
			if (l.Length == 0) { lineNumber = 0; lineLength = 0; charNumber = 0; }
			else if (index >= 0) {
				int i = 0;
				// Walks whole lines, adding each length plus one for the newline, until the
				// running total passes the index; then backs up one line. With lines "ab","cd" and
				// index 4, i reaches 6 after two lines, so the line is 1 and the char number is 4
				// - 3 = 1.
				for (lineNumber = 0; i <= charIndex; lineNumber++) i += lines[lineNumber].Length + 1;
				lineNumber--;
				lineLength = lines[lineNumber].Length;
				i -= lineLength+1;
				charNumber = charIndex - i;
			}
			else {
				// A negative index means before the first char; charIndex is pinned to -1 so
				// AtBeginningOfBuffer holds.
				lineNumber = lineLength = 0; charNumber = charIndex = -1; }
		}

		/// <summary>
		/// Creates a copy of a CodeScanner.  The copy's lines (the actual sequence) is 
		/// a reference to mutable state that can be updated and still shared.
		/// </summary>
		public CodeScanner(CodeScanner toCopy) {
			charIndex = toCopy.charIndex;
			charNumber = toCopy.charNumber;
			lineNumber = toCopy.lineNumber;
			lineLength = toCopy.lineLength;
			lines = toCopy.lines;
		}

		/// <summary>A string that encodes the state of the CodeScanner; usually visualized as the
		/// current line with a vertical bar marking the position</summary>
		private string DebugPosition {
			get {
				string line = lines[lineNumber];
				if (charNumber < 0) return "Newline before: " + line;
				else return line.Substring(0, charNumber) + "|" + line.Substring(charNumber);
			}
		}

		/// <summary>
		/// A table mapping opening bracketing chars to closing brackets and vice versa 
		/// </summary>
		public static Hashtable matchingBracket = new Hashtable();

		private static char[] bracketedTokenOpeners = 
			new char[3]{openDoubleQuote, openSingleQuote, openDoubleAngleBracket};

		private static char[] bracketedTokenClosers = 
			new char[3]{closeDoubleQuote, closeSingleQuote, closeDoubleAngleBracket};


		/// <summary>
		/// Registers two chars in the matchingBracket table to match 
		/// </summary>
		private static void RegisterBrackets(char left, char right) {
			matchingBracket[left] = right;
			matchingBracket[right] = left;
		}

		static CodeScanner() {
			RegisterBrackets('(', ')');
			RegisterBrackets('[', ']');
			RegisterBrackets('{', '}');
			RegisterBrackets(openDoubleQuote, closeDoubleQuote);
			RegisterBrackets(openSingleQuote, closeSingleQuote);
			RegisterBrackets(openSingleAngleBracket, closeSingleAngleBracket);
			RegisterBrackets(openDoubleAngleBracket, closeDoubleAngleBracket);
			RegisterBrackets('"', '"');
		}

		/// <summary>
		/// Gets the current char in the current position.  Newline is considered to be at the
		/// char number right after the last char in the line, as well as at the default position
		/// at the first char of the line.
		/// </summary>
		public char CurrentChar {
			get {
				// Past the last line, before column zero, or past the line end all read as a
				// newline, so callers never index outside a line.
				if (lineNumber == lines.Length || charNumber < 0 || charNumber >= lineLength)
					return '\n';
				else return lines[lineNumber][charNumber];
			}
		}
		
		/// <summary>Move the cursor right (increment) and return the crossed character</summary>
		public char Forward() {
			// At end of buffer nothing moves, so loops that call Forward must test AtEndOfBuffer
			// to stop.
			if (lineNumber == lines.Length) return '\n';
			charIndex++;

			// A char number of -1 is the newline slot before the line's first char; crossing it
			// lands on column zero.
			if (charNumber < 0) {
				   charNumber = 0;
				   return '\n';
				}
				else 
				if (lineNumber < 0) {
					charNumber = lineNumber = charIndex = 0;
					lineLength = lines[lineNumber].Length;
					return '\n';
				}
				else if (charNumber >= lineLength) {
						 lineNumber++;
						 if (lineNumber < lines.Length) lineLength = lines[lineNumber].Length;
						 charNumber = 0;
						 return '\n'; }
					else {
						char ch = lines[lineNumber][charNumber];
						charNumber ++;
						return ch; }
		}

		/// <summary>Move the cursor left (decrement) and return the crossed character</summary>
		public char Backward() {
			charIndex--;
			// Being exactly at the line end means the crossed char is the line's newline slot, so
			// only the column drops.
			if (charNumber == lineLength) { charNumber--; return '\n'; }
			// An empty line or the slot past the last line is left by going to the previous line's
			// last char; before the first line the length is taken as zero.
			if (charNumber < 0 || lineLength == 0 || lineNumber == lines.Length) {
				lineNumber--;
				lineLength = lineNumber < 0 ? 0 : lines[lineNumber].Length;
				charNumber = lineLength-1;
				return '\n';
			}
			else {
				char ch = lines[lineNumber][charNumber];
				charNumber --;
				return ch; }
		}

		/// <summary>Move the cursor left (decrement), but keep scanning until escapes 
		/// are skipped</summary>
		public char BackwardSkippingEscapes() {
			char ch = ' ';
			char c = '\\';
			// Steps back two at a time while the char before the crossed one is a backslash, so an
			// escaped char is passed over with its escape; the final Forward undoes the extra step
			// onto that backslash test char.
			while (c == '\\') {ch = Backward(); c = Backward(); }
			Forward();
			return ch;
		}

		/// <summary>Move the cursor right (increment), but keep scanning until escapes are skipped</summary>
		public char ForwardSkippingEscapes() {
			// Each backslash and the char it escapes are crossed together before the real step.
			while (CurrentChar == '\\') { Forward(); Forward(); }
			return Forward();
		}

		/// <summary>True iff the current char is the last printable character of this line</summary>
		public bool AtEndOfLine {get {return (charNumber == lineLength);}}

		/// <summary>True iff the char number is 0</summary>
		public bool AtBeginningOfLine {get {return (charNumber == 0);}}

		/// <summary>True iff the default position is the last line and past the last char</summary>
		public bool AtEndOfBuffer {get {return (lineNumber == lines.Length);}}

		/// <summary>True iff this CodeScanner is positions before the first char</summary>
		public bool AtBeginningOfBuffer {get {return charIndex < 0;}}

		/// <summary>True iff this CodeScanner is positioned in the second column,
		/// or at the first char of the CodeScanner, after the prompt</summary>
		public bool AtBeginningOfTopLevelRegion {
			get {
				// Holds before the buffer start, or in the first two columns of a line that begins
				// with the prompt char and has at least two chars.
				return (charIndex < 0 || 
					(lineNumber < lines.Length &&
					 lines[lineNumber].Length >= 2 &&
					 lines[lineNumber][0] == TopLevel.promptCarret &&
					 charNumber < 2));
			}
		}

		/// <summary>True iff the line position indicates the first line or a line with no chars</summary>
		public bool IsBlankLine {get {return (lineNumber < 0 || lineNumber >= lines.Length || lines[lineNumber].Length == 0); }}

		/// <summary> Defs were starting to show up tucked at the end of the previous expression, when
		/// third-clicking over the associated value.  This methods checks for if that happened</summary>
		public bool IsDefinitionLine { get { return (lineNumber >= 0 &&
													 lineNumber < lines.Length && 
													 lines[lineNumber].Length >= 4  && 
													 lines[lineNumber].StartsWith("[def")); } }


		/// <summary>
		/// Does the default operation of skipping an expression backwards, currently
		/// defined as skipping backward white space and then either a parenthesized
		/// or bracketed expression (counting nested parentheses), or a single token.
		/// </summary>
		public int SkipBackwardExpression() {return SkipBackwardExpression(true); }
		public int SkipBackwardExpression(bool leaveInBuffer) {
			int pCount = 0;
			Backward();
			SkipBackwardWhiteSpace();
			// A closing quote-like bracket is handled as one token; other closers are matched by
			// counting nesting.
			if (char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.ClosePunctuation) {
				if (Array.IndexOf(bracketedTokenClosers, CurrentChar) >= 0)
					{ Forward(); SkipBackwardToken(); }
				else
				while (!AtBeginningOfBuffer) {
					if (charIndex > 0) SkipBackwardWhiteSpace();
					switch(char.GetUnicodeCategory(CurrentChar)) {
						case UnicodeCategory.OpenPunctuation :
							pCount -= 1;
							// The opener that balances the count ends the scan; the jump skips the
							// trailing Backward in the loop.
							if (pCount <= 0) { if (charIndex > 0) Backward(); goto JumpOut; } // jump down two lines => careful
							break;
						case UnicodeCategory.ClosePunctuation : pCount += 1; break;
						default : SkipBackwardToken();break;
					}
					Backward();
					}
				JumpOut:
				if (AtBeginningOfBuffer) {
					// When the scan ran off the buffer start, the position is pulled back to index
					// zero unless the caller asked otherwise.
					if (leaveInBuffer) { charIndex = 0; lineNumber = 0; charNumber = 0; lineLength = lines[0].Length; } }
				else if (charIndex > 0 && CurrentChar != '\'') Forward();
				return charIndex;
				} // end of if openParen
			else {
				Forward();
				SkipBackwardToken();
				return charIndex; }
		}

		/// <summary>
		/// Moves backward to the opening bracket of the expression enclosing the current
		/// position and returns its char index; if there is none, returns the char index
		/// the CodeScanner started from.
		/// </summary>
		public int SkipBackwardToEnclosingExpression() {
			int startIndex = charIndex;
			return MaybeSkipBackwardToEnclosingExpression() ? charIndex : startIndex;
		}

		/// <summary>
		/// Tries to move backward to the opening bracket of the enclosing expression.
		/// Returns true iff such a bracket was found before the beginning of the
		/// top-level region.
		/// </summary>
		public bool MaybeSkipBackwardToEnclosingExpression() {
			if (AtBeginningOfTopLevelRegion) return false;
			// Starting on an opener would find this same bracket, so the scan starts one char
			// before it.
			if (char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.OpenPunctuation) Backward();
			do {
				SkipBackwardExpression();
				Backward();
				if (char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.OpenPunctuation) break;
				SkipBackwardWhiteSpace();
				// Reaching column zero on a prompt line means no enclosing bracket exists in this
				// region.
				if (charNumber == 0 && lines[lineNumber][0] == TopLevel.promptCarret) return false;
				if (char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.OpenPunctuation) break;
				Forward();
			} while (!AtBeginningOfTopLevelRegion);
			return !AtBeginningOfTopLevelRegion &&
				char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.OpenPunctuation;
		}

		/// <summary>
		/// Repeatedly calls the more general method, 'MaybeSkipBackwardToEnclosingExpression'
		/// until the CodeScanner is positioned at the beginning of the first expression in a
		/// top-level "region", beginning with the prompt carrat, and having no sub-regions.
		/// </summary>
		public int SkipBackwardToTopLevelExpression() {
			// MemberwiseClone copies the position fields and shares the same lines array.
			CodeScanner startScanner = (CodeScanner)MemberwiseClone();
			CodeScanner lastScanner;
			int count = 0;
			do {
				lastScanner = (CodeScanner)MemberwiseClone();
				count++;
			} while (MaybeSkipBackwardToEnclosingExpression());
			// More than one pass means at least one enclosing bracket was found; the position from
			// before the failed last pass is the outermost expression.
			if (count > 1) {
				charIndex = lastScanner.charIndex; charNumber = lastScanner.charNumber; lineNumber = lastScanner.lineNumber; lineLength = lastScanner.lineLength; }
			else if (AtBeginningOfTopLevelRegion) {
				charIndex = startScanner.charIndex; charNumber = startScanner.charNumber; lineNumber = startScanner.lineNumber; lineLength = startScanner.lineLength;
				SkipBackwardExpression(); }
			return charIndex;
		}

		/// <summary>
		/// Does the default operation of skipping an expression forward, currently
		/// defined as skipping backward white space and then either a parenthesized
		/// or bracketed expression (counting nested parentheses and brackets), or 
		/// a single token.
		/// </summary>
		public int SkipForwardExpression() {
			int pCount = 0;
			SkipForwardWhiteSpace();
			// A leading quote char is stepped over so the quoted expression that follows is taken
			// as a whole.
			if (CurrentChar == '\'') { Forward(); SkipForwardWhiteSpace(); }
			if (char.GetUnicodeCategory(CurrentChar) == UnicodeCategory.OpenPunctuation) {
				if (Array.IndexOf(bracketedTokenOpeners, CurrentChar) >= 0)
					SkipForwardToken();
				else
				while (!AtEndOfBuffer) {
					switch(char.GetUnicodeCategory(Forward())) {
						case UnicodeCategory.ClosePunctuation :
							pCount--;
							// The first close bracket that brings the count to zero or below ends
							// the expression; the opener itself was counted when first read by
							// Forward.
							if (pCount <= 0) goto JumpOut;
							break;
						case UnicodeCategory.OpenPunctuation : pCount++; break;
						default : break;
					}
				}
			JumpOut :
				return charIndex;
			}
			else {
				SkipForwardToken();
				return charIndex;
			}
		}


		/// <summary>
		/// Skips to beyond the whitespace or quoted expression at the current 
		/// position.  Returns the char index of beyond the complete expression.
		/// </summary>
		public int SkipBackwardWhiteSpace() {
			do {
				char c = ' ';
				while (!AtBeginningOfBuffer && Char.IsWhiteSpace(c = Backward()));
				// A char that is not white space, even the buffer's first, stops the scan and is
				// stepped back onto.
				if (!Char.IsWhiteSpace(c)) Forward();
				// A double angle quoted section counts as white space and is skipped whole, and
				// the loop repeats for white space before it.
				if (CurrentChar == closeDoubleAngleBracket)
					while (!AtBeginningOfBuffer && Backward() != openDoubleAngleBracket);
				else break; } while (true);
			return charIndex;
		}

		/// <summary>
		/// Skips to past the whitespace or quoted expression at the current 
		/// position.  Returns the char index of beyond the complete expression.
		/// </summary>
		public int SkipForwardWhiteSpace() {
			do {
				while (!AtEndOfBuffer && Char.IsWhiteSpace(Forward()));
				if (!AtEndOfBuffer) Backward();
				// Same as going backward: a double angle quoted section is skipped as though it
				// were white space.
				if (CurrentChar == openDoubleAngleBracket)
					while (!AtEndOfBuffer && Forward() != closeDoubleAngleBracket);
				else break; } while (true);
			return charIndex;
		}

		/// <summary>
		/// Skips to past the whitespace at the current position, but not past the EOL.
		/// </summary>
		public int SkipForwardWhiteSpaceToEOL() {
			while (!AtEndOfBuffer & !AtEndOfLine & Char.IsWhiteSpace(Forward()));
			if (!AtBeginningOfBuffer) Backward();
			return charIndex; 
		}

		/// <summary>
		/// Skips to the beginning of the next line.
		/// </summary>
		public int SkipForwardToBOL() {
			do {Forward();} while (!AtEndOfBuffer && !AtBeginningOfLine);
			return charIndex;
		}

		/// <summary>
		/// Skips to past the whitespace or quoted expression at the current 
		/// position.  Returns the char index of beyond the complete expression.
		/// </summary>
		public int SkipBackwardToWhiteSpace() {
			while (!AtBeginningOfBuffer && !Char.IsWhiteSpace(Backward()));
			Forward();
			return charIndex;
		}

		/// <summary>
		/// Skips to past the whitespace or quoted expression at the current 
		/// position.  Returns the char index of beyond the complete expression.
		/// </summary>
		public int SkipForwardToWhiteSpace() {
			while (!AtEndOfBuffer && !Char.IsWhiteSpace(Forward()));
			Backward();
			return charIndex;
		}

		/// <summary>
		/// Move backwards to the beginning of the current token and return its char index,
		/// or leave the current position and return -1 if there is no current token.
		/// A token is taken to be a quoted expression or a series of non-whitespace chars.
		/// </summary>
		public int SkipBackwardToken() {
			SkipBackwardWhiteSpace();
			// Before the buffer start there is no token, and the position is returned unchanged.
			if (AtBeginningOfBuffer) return charIndex;
			char c = Backward();
			if (AtBeginningOfBuffer) return charIndex;
			UnicodeCategory backC = char.GetUnicodeCategory(c);
			// A closing quote ends a quoted token; the scan runs back to its matching opener,
			// skipping escaped chars.
			if (backC == UnicodeCategory.FinalQuotePunctuation) {
				char backBracket = (char)matchingBracket[c];
				while (!AtBeginningOfBuffer && BackwardSkippingEscapes() != backBracket);
				Forward(); }
			else {
				UnicodeCategory cat;
				do {
					c = Backward();
					cat = char.GetUnicodeCategory(c); }
				while (!AtBeginningOfBuffer && (! Char.IsWhiteSpace(c) && cat != UnicodeCategory.OpenPunctuation));
				// The extra Forward is left out only when the scan stopped at the buffer start on
				// a non-bracket char, since that char is then part of the token.
				if (!AtBeginningOfBuffer || cat==UnicodeCategory.OpenPunctuation) Forward();
				Forward(); }
			return charIndex;
		}

		/// <summary>
		/// Move forward to the end of the current token and return its char index,
		/// or leave the current position and return -1 if there is no current token.
		/// A token is taken to be a quoted expression or a series of non-whitespace chars.
		/// </summary>
		public int SkipForwardToken() {
			SkipForwardWhiteSpace();
			char c = Forward();
			// A quoted token runs to its matching closer; a backslash makes the char after it part
			// of the text.
			if (char.GetUnicodeCategory(c) == UnicodeCategory.InitialQuotePunctuation) {
				char fwrdBrkt = (char)matchingBracket[c];
				do { 
					c = Forward();
					if (c == '\\')
						c = Forward();
				}
				while (!AtEndOfBuffer && c != fwrdBrkt);
			} else {
				do { 
					c = Forward(); 
				} while (!AtEndOfBuffer && 
					(!Char.IsWhiteSpace(c) && char.GetUnicodeCategory(c) != UnicodeCategory.ClosePunctuation));
				// The char that stopped the scan is white space or a closer and is not part of the
				// token, so the position steps back over it.
				if (!AtEndOfBuffer) Backward();
			}
			return charIndex;
		}

		/// <summary>
		/// Move backwards to the beginning of the current line and return its char index,
		/// or leave the current position and return -1 if there is no current line.
		/// </summary>
		public int SkipBackwardToBOL() {charIndex -= (charNumber < 0 ? lineLength : charNumber); charNumber = 0; return charIndex;}

		/// <summary>
		/// Assume the position is to the left of (about to read) a matching set of closed quotes.
		/// Look for an embedded quote in the scanner window starting just after the current
		/// beginning of line; skipping potentially embedded quotes by examining their opened
		/// quote mark.  If no open quote is left unclosed before the original position,
		/// the given open quote mark is returned.  Otherwise the mark that closes or opens
		/// the unclosed quote is returned.
		/// </summary>
		public char FindCorrectQuoteMark(char openQuote) {
			char closeQuote = (char)matchingBracket[openQuote];
			char ch;
			int currCharIndex = charIndex;
			// The scan restarts from the line start so quotes opened earlier on the line are seen.
			SkipBackwardToBOL();
			do {
				ch = Forward();
				while (charIndex < currCharIndex && char.GetUnicodeCategory(ch) != UnicodeCategory.InitialQuotePunctuation) 
				{
					ch = Forward();
				}
				// No quote is left open before the starting point, so the given open mark is
				// correct.
				if (charIndex >= currCharIndex) return openQuote;
				char close = (char)matchingBracket[ch];
				char c = ForwardSkippingEscapes();
				while (c != close) {
					if (charIndex >= currCharIndex)
						return (ch == openQuote) ? closeQuote : openQuote;
					c = ForwardSkippingEscapes();
				}
			} while (true);
		}

		/// <summary>
		/// Scans forward until a character in " [](){}" or any other separator char is found
		/// Separator character is the next cursor position.
		/// </summary>
		public int SkipForwardToWordSeparator() {
			char ch, lastCh;
			do {
				if (AtEndOfBuffer) break;
				lastCh = Forward(); 
				ch = lastCh;
			} while (!Char.IsWhiteSpace(lastCh) && (("[](){}".IndexOf(ch) < 0) &&!Char.IsSeparator(ch)));
			// -1 means no separator was found before either end of the buffer.
			if (AtEndOfBuffer || AtBeginningOfBuffer) return -1;
			Backward();
			return charIndex;
		}

		/// <summary>
		/// Scans backward until a character in " [](){}" or any other separator char is found
		/// Separator character is the prev cursor position.
		/// </summary>
		public int SkipBackwardToWordSeparator() {
			char ch, lastCh;
			do {
				// The start of the buffer is reached with no separator before it.
				if (AtBeginningOfBuffer) return -1;
				lastCh = Backward(); 
				ch = lastCh;
			} while (!Char.IsWhiteSpace(lastCh) && (("[](){}".IndexOf(ch) < 0) &&!Char.IsSeparator(ch)));
			// A separator was found, which may be the buffer's first character.
			if (AtEndOfBuffer) return -1;
			Forward();
			return charIndex;
		}

		/// <summary>
		/// Scan forward to the first char that is equal to the given char.
		/// Returns the char number where the cursor was left.
		/// </summary>
		public int SkipForwardToChar(char tok) {
			// Object.Equals boxes both chars; this matches plain char equality.
			do {} while (!AtEndOfBuffer && !Object.Equals(tok, Forward()));
			if (AtEndOfBuffer || AtBeginningOfBuffer) return -1;
			Backward();
			return charIndex;
		}

		/// <summary>
		/// Scan forward to the first of the set of given chars, or end of buffer.
		/// Returns the char index where the cursor was left.
		/// </summary>
		public int SkipForwardToChar(char[] toks) {
			char c; bool found = false;
			while (!AtEndOfBuffer && !found) {
				c = Forward();
				foreach (char ch in toks) if (Object.Equals(c, ch)) found = true;
			}
			if (AtEndOfBuffer || AtBeginningOfBuffer) return -1;
			Backward();
			return charIndex;
		}

		/// <summary>
		/// Scan backward to the first char that is equal to the given char.
		/// Returns the char number where the cursor was left.
		/// </summary>
		public int SkipBackwardToToken(char tok) {
			do {} while (!AtBeginningOfBuffer && !Object.Equals(tok, Backward()));
			if (AtBeginningOfBuffer || AtEndOfBuffer) return -1;
			Forward();
			return charIndex;
		}

		/// <summary>
		/// Scan backward to the first of the set of given chars, or beginning of buffer.
		/// Returns the char index where the cursor was left.
		/// </summary>
		public int SkipBackwardToToken(char[] toks) {
			char c; bool found = false;
			while (!AtBeginningOfBuffer && !found) {
				c = Backward();
				foreach (char ch in toks) if (Object.Equals(c, ch)) found = true;
			}
			// Unlike the single char version, the position stays on the char before the found one,
			// with no step forward.
			if (AtEndOfBuffer || AtBeginningOfBuffer) return -1;
			return charIndex;
		}
	}

}
