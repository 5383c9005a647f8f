/*
 * Holds a 20-byte hash and converts it to and from 40-character lowercase hex text. Parsing checks
 * the length and that every character is hex before turning each pair of characters into a byte.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Autodesk.Otg.Client.Entities.Stream
{
  [DebuggerDisplay ("{HashMarshaled}")]
  public struct OtgHash
  {
    private static readonly HashSet<Char> ValidChars
      = new HashSet<Char> (
          "0123456789abcdefABCDEF".ToCharArray ());

    /// <summary>
    /// The marshalling attribute fixes the array at 20 bytes when the struct is marshalled,
    /// matching the 40 characters HashFromString requires.
    /// </summary>
    [MarshalAs (UnmanagedType.ByValArray, SizeConst = 20)]
    public byte [] Hash;


    public string HashMarshaled
    {
      get
      {
        return string.Join (
          string.Empty,
          Hash.Select (x => x.ToString ("x2")));
      }
      set
      {
        Hash = HashFromString (value);
      }
    }


    public static byte [] HashFromString (string hash)
    {
      // A null string throws here, before the length and hex checks run.
      if (hash.Length != 40)
      {
        throw new InvalidOperationException (
          "Hash " + hash + " is not 40 characters long");
      }

      if (!hash.All (x => ValidChars.Contains (x)))
      {
        throw new InvalidOperationException (
          "Hash " + hash + " is not a hexadecimal string");
      }

      var result = new byte [hash.Length / 2];

      for (var i = 0; i < hash.Length / 2; ++i)
      {
        // Each pair of characters becomes one byte, e.g. "a0" gives 160; input may be upper- or
        // lowercase, but output is always lowercase.
        result [i] = byte.Parse (hash.Substring (i * 2, 2),
          System.Globalization.NumberStyles.HexNumber);
      }

      return result;
    }


    public static string StringFromHash (byte [] hash)
    {
      return string.Join (
        string.Empty,
        hash.Select (x => x.ToString ("x2")));
    }


    public override string ToString ()
    {
      return this.HashMarshaled;
    }
  }
}
