using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

namespace Meta
{
  public partial class TupleWriter
    {
    /// <summary>
    /// Prints t as the reader reads it back: lists in brackets, symbols by name, strings quoted.
    /// maxLength counts down the characters still allowed; -1 sets no limit.
    /// </summary>
    public void WriteTuple(object t, ref int maxLength)
      {
      if (maxLength == 0)
        return;
      if (isRichText && (t is IRichWriteable || t is Image))
        {
        if (t is Image)
          ((SomewhatRichTextWriter) stream).Write((Image) t);
        else
          ((IRichWriteable) t).RichWrite((SomewhatRichTextWriter) stream);
        return;
        }
      IList list = t as IList;
      if (list != null && list.Count == 2 && list[0] == quoteSign)
        {
        Put("'", ref maxLength);
        WriteTuple(list[1], ref maxLength);
        }
      else if (list != null)
        {
        Put("[", ref maxLength);
        for (int i = 0; i < list.Count && maxLength != 0; i++)
          {
          if (i > 0)
            Put(" ", ref maxLength);
          WriteTuple(list[i], ref maxLength);
          }
        Put("]", ref maxLength);
        }
      else
        Put(Text(t), ref maxLength);
      }

    static string Text(object t)
      {
      if (t == null)
        return "null";
      if (t == System.Reflection.Missing.Value)
        return "";
      if (t is bool)
        return ((bool) t) ? "true" : "false";
      if (t is Symbol)
        return ((Symbol) t).name;
      if (t is string)
        return "\"" + ((string) t).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
      if (t is IFormattable)
        return ((IFormattable) t).ToString(null, CultureInfo.InvariantCulture);
      return t.ToString();
      }

    /// <summary>
    /// Writes s, cut to what maxLength still allows and ended by "..." when cut.
    /// </summary>
    void Put(string s, ref int maxLength)
      {
      if (maxLength < 0)
        stream.Write(s);
      else if (s.Length < maxLength)
        {
        stream.Write(s);
        maxLength -= s.Length;
        }
      else
        {
        stream.Write(s.Substring(0, maxLength) + (s.Length > maxLength ? "..." : ""));
        maxLength = 0;
        }
      }
    }
}
