using System;
using System.Collections.Generic;
using System.Linq;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Extensions
{
  internal static class List_Extensions
  {
    public static List<string> ToUniqueWithNumericSuffix(this List<string> list)
    {
      if (list == null)
        return null;

      return list.ToArray().ToUniqueWithNumericSuffix().ToList();
    }

    public static List<object> ToGenericListOfObjects<T>(this List<T> list)
    {
      List<object> newlist = new List<object>();

      foreach (var item in list)
      {
        object itemAsObject = item;
        newlist.Add(itemAsObject);
      }

      return newlist;
    }

    public static Dictionary<string, bool> CompareObjectProperties<T>(this List<T> list)
    {
      Type type = typeof(T);
      var properties = type.GetProperties();
      var comparisonResults = new Dictionary<string, bool>();

      foreach (var property in properties)
        comparisonResults.Add(property.Name, true);

      if (list.Count == 0)
        return comparisonResults;

      T su0 = list[0];
      foreach(T su in list)
      {
        foreach (var property in properties)
        {
          object pos0 = type.GetProperty(property.Name).GetValue(su0);
          object pos = type.GetProperty(property.Name).GetValue(su);
          if (pos0 == null && pos != null || pos0 != null && pos == null)
          {
            comparisonResults[property.Name] = false;
            continue;
          }

          if (pos0 == null && pos == null)
            continue;

          if (typeof(IEnumerable<DrawingRevisionRow>).IsAssignableFrom(pos0.GetType()))
          {
            if (!((IEnumerable<DrawingRevisionRow>)pos0).SequenceEqual((IEnumerable<DrawingRevisionRow>)pos))
              comparisonResults[property.Name] = false;
            continue;
          }

          if (!pos0.Equals(pos))
            comparisonResults[property.Name] = false;
        }
      }

      return comparisonResults;
    }
  }
}
