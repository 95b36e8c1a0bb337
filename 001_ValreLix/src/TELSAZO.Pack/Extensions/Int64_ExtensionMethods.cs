/*
 * Formats a byte count by dividing it by 1024 raised to the unit's enum position. For example,
 * 1536 with KB gives "1.50 KB".
 */
using System;

namespace TELSAZO.Pack.Extensions
{
  public static class Int64_ExtensionMethods
  {
    public enum SizeUnits
    {
      Byte, KB, MB, GB, TB, PB, EB, ZB, YB
    }

    public static string ToMemorySize(this Int64 value, SizeUnits unit)
    {
      return $"{(value / Math.Pow(1024, (Int64)unit)).ToString("0.00")} {unit.ToString()}";
    }
  }
}
