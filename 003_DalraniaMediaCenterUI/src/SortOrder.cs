/*
 * Wraps a named Comparison delegate so that one ordering serves as both a generic and a
 * non-generic comparer. The non-generic Compare casts its arguments to T, so an argument of
 * another type throws InvalidCastException.
 */
namespace Dalrania.MediaCenter.UI
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// A named ordering of T, usable as a ListDataSet's OrderBy.
  /// </summary>
  public class SortOrder<T> : IComparer, IComparer<T>
  {
    private readonly Comparison<T> _comparison;

    public SortOrder(string name, Comparison<T> comparison)
    {
      Name = name;
      _comparison = comparison;
    }

    public string Name { get; private set; }

    public int Compare(T x, T y)
    {
      return _comparison(x, y);
    }

    int IComparer.Compare(object x, object y)
    {
      return _comparison((T)x, (T)y);
    }
  }
}
