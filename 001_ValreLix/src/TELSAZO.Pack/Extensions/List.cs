/*
 * Helpers for lists: making strings unique through the array overload, boxing items into a
 * List<object>, and comparing each public property across all items by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Extensions
{
  internal static class List_Extensions
  {
    /// <summary>
    /// A null list stays null; otherwise the array overload's result is copied into a new list.
    /// </summary>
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
        newlist.Add(item);
      }

      return newlist;
    }

    /// <summary>
    /// Results are keyed by the public property names of the declared type T and start as true, so
    /// an empty list returns all true. Each item is compared with the first. A property becomes
    /// false when exactly one value is null or the values differ. For example, Name values
    /// "A","A","B" make Name false.
    /// </summary>
    public static Dictionary<string, bool> CompareObjectProperties<T>(this List<T> list)
    {
      Type type = typeof(T);
      var properties = type.GetProperties();
      var comparisonResults = new Dictionary<string, bool>();

      foreach (var property in properties)
        comparisonResults.Add(property.Name, true);

      if (list.Count == 0)
        return comparisonResults;

      T first = list[0];
      foreach(T item in list)
      {
        foreach (var property in properties)
        {
          object firstValue = type.GetProperty(property.Name).GetValue(first);
          object value = type.GetProperty(property.Name).GetValue(item);
          if (firstValue == null && value != null || firstValue != null && value == null)
          {
            comparisonResults[property.Name] = false;
            continue;
          }

          if (firstValue == null && value == null)
            continue;

          // Sequences of DrawingRevisionRow are compared element by element with SequenceEqual,
          // not with Equals on the collection objects.
          if (typeof(IEnumerable<DrawingRevisionRow>).IsAssignableFrom(firstValue.GetType()))
          {
            if (!((IEnumerable<DrawingRevisionRow>)firstValue).SequenceEqual((IEnumerable<DrawingRevisionRow>)value))
              comparisonResults[property.Name] = false;
            continue;
          }

          if (!firstValue.Equals(value))
            comparisonResults[property.Name] = false;
        }
      }

      return comparisonResults;
    }
  }
}
