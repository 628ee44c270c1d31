/*
 * Cuts a fixed-length slice from a value's string form. It counts from the start when Origin is
 * Begin, and from the end for any other origin, using a negative Offset. Null input, zero Length
 * or empty text give an empty string.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.MediaCenter;
using System.IO;

namespace Dalrania.MediaCenter.UI
{
  public class SubstringTransformer : ITransformer
  {
    private int _length = 0;

    public int Length
    {
      get { return _length; }
      set { _length = value; }
    }

    private int _offset = 0;

    public int Offset
    {
      get { return this._offset; }
      set { this._offset = value; }
    }

    private SeekOrigin _origin = SeekOrigin.Begin;

    public SeekOrigin Origin
    {
      get { return this._origin; }
      set { this._origin = value; }
    }

    #region ITransformer Members

    object ITransformer.Transform(object value)
    {
      if (value == null) return "";
      if (Length == 0) return "";

      string text = value as string;
      if (text == null) text = value.ToString();
      if (text.Length == 0) return "";

      if (Origin == SeekOrigin.Begin)
      {
        // Substring throws when Offset and Length reach outside the text.
        return text.Substring(Offset, Length);
      }
      else
      {
        // The offset is added to the text length. For example, "abcdef" with Offset -3 and Length
        // 2 gives Substring(3, 2), which is "de".
        return text.Substring(text.Length + Offset, Length);
      }
    }

    #endregion
  }
}
