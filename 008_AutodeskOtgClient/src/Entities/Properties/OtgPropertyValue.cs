/*
 * Wraps an IConvertible and reads it as a string, a long, a bool or a double, returning a default
 * instead of throwing when a conversion fails.
 */
using System;

namespace Autodesk.Otg.Client.Entities.Properties
{
  public sealed partial class OtgPropertyValue
  {
    public OtgPropertyValue (
      IConvertible     value)
    {
      this.Value = value;
    }


    public IConvertible Value
    {
      get;
    }


    public string StringValue
    {
      get
      {
        // Non-string values and blank strings both give null, so "  " reads as null.
        if (this.Value is not string result ||
            string.IsNullOrWhiteSpace (result))
        {
          return null;
        }
        
        return result;
      }
    }


    public long IntegerValue
    {
      get
      {
        try
        {
          // A null provider means the current culture is used. A failed conversion or a null Value
          // is caught and gives 0; for example, "12" gives 12 and "abc" gives 0.
          return this.Value.ToInt64 (null);
        }
        catch (Exception)
        {
          return 0;
        }
      }
    }


    public bool BooleanValue
    {
      get
      {
        // Only exactly 1 is true; 2, 0 or an unconvertible value gives false.
        return this.IntegerValue == 1;
      }
    }


    public double DoubleValue
    {
      get
      {
        try
        {
          return this.Value.ToDouble (null);
        }
        catch (Exception)
        {
          return 0;
        }
      }
    }
  }
}
