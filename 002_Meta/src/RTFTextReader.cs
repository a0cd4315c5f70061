using System;
using System.IO;

namespace Meta
{
    public class RTFTextReader:TextReader
    {
        /// <summary>
        /// Holds the current control word, with its first letter stored at index 0. Words are not
        /// length-checked against the 40 slots.
        /// </summary>
        char[] commandBuffer = new char[40];
        int commandLength = 0;
        int commandArgument;
        TextReader raw;

        public RTFTextReader(TextReader rawReader)
        {
            raw = rawReader;
            // Skip preamble: up to \viewkind, or the first \pard in a file without it, as Mono
            // writes, or the end of the input.
            int ch;
            // Returns when Read yields the sentinel -2 or end of input (-1). All text before that
            // point is discarded.
            while ((ch = Read()) != gotViewkind && ch != -1)
            {
            }
            // From here on \pard no longer ends anything and is ignored like other unknown control
            // words. \viewkind still returns the sentinel.
            inPreamble = false;
        }

        bool inPreamble = true;

        void PushState()
        {
        }

        void PopState()
        {
        }

        int ReadHexDigit()
        {
            int ch = raw.Read();
            // Accepts 0-9, a-f and A-F. Example: 'c' (99) gives 99 - 97 + 10 = 12.
            if (48 <= ch & ch <= 57)
                return ch - ((int) '0');
            else if (97 <= ch & ch <= 102)
                return ch - ((int) 'a') + 10;
            else if (65 <= ch & ch <= 70)
                return ch - ((int) 'A') + 10;
            else
                throw new Exception("Bad file format: malformed hex constant");
        }

        void ReadCommand(int currentChar)
        {
            int ch = currentChar;
            commandLength = 0;
            commandBuffer[commandLength++] = (char) ch;
            while (Char.IsLetter((char) (ch = raw.Peek())))
            {
                commandBuffer[commandLength++] = (char) ch;
                raw.Read();
            }
            commandArgument = 0;
            // An argument may be negative, as \u gives code points above 32767.
            bool negative = raw.Peek() == '-';
            if (negative)
                raw.Read();
            while (Char.IsDigit((char) (ch = raw.Peek()))) //Read command argument
            {
                commandArgument = commandArgument*10 + ch - ((int) '0');
                raw.Read();
            }
            if (negative)
                commandArgument = -commandArgument;
            // One delimiter after the word or number is consumed unless it is a backslash that
            // starts the next control word.
            if (ch != '\\')
                raw.Read(); //Remove trailing space
        }

        bool CommandIs(string cmd)
        {
            if (cmd.Length != commandLength)
                return false;
            for (int i = 0; i < cmd.Length; i++)
                if (cmd[i] != commandBuffer[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Negative, so it can never clash with a character value. It is also distinct from -1,
        /// which means end of input.
        /// </summary>
        const int gotViewkind = -2;

        public override int Read()
        {
            while (true)
            {
                int ch;
                switch (ch = raw.Read())
                {
                    case (int) '{':
                        PushState();
                        break;
                    case (int) '}':
                        PopState();
                        break;
                    case (int) '\0':
                        // A NUL byte maps to 0xFFFF, the character TupleReader treats as end of
                        // input.
                        return 0xFFFF;
                    case (int) '\\':
                        switch (ch = raw.Read())
                        {
                            case (int) '\'':
                                // Two hex digits form one byte value. Example: \'e9 gives 14*16 +
                                // 9 = 233.
                                return ReadHexDigit()*16 + ReadHexDigit();
                            case (int) '{':
                            case (int) '}':
                            case (int) '\\':
                                return ch;
                            default:
                                ReadCommand(ch);
                                if (CommandIs("u"))
                                    return commandArgument < 0 ? commandArgument + 65536 : commandArgument;
                                if (CommandIs("viewkind") || (inPreamble && CommandIs("pard")))
                                    return gotViewkind;
                                if (CommandIs("rdblquote"))
                                    return 8221;
                                if (CommandIs("ldblquote"))
                                    return 8220;
                                // Unrecognized control words produce no character, and the outer
                                // loop reads on.
                                break;
                        }
                        break;
                    default:
                        // Plain characters, and -1 at end of input, are passed through unchanged.
                        return ch;
                }
            }
        }
    }
}
