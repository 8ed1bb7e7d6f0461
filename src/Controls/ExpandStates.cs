/*
 * A dictionary of expanded flags keyed by expandable objects. Key equality comes from
 * IsSameExpandable through a comparer that each subclass supplies, together with its hash.
 */
using System.Collections.Generic;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// An expanded/collapsed state of an expandable object.
/// </summary>
/// <typeparam name="TExpandable">The type of expandable.</typeparam>
internal class ExpandStates<TExpandable> : Dictionary<TExpandable, bool>
  where TExpandable : class, IExpandable<TExpandable>
{
  #region Protected Constructors

  protected ExpandStates(ExpandableComparer comparer)
    : base(comparer)
  {
  }

  #endregion

  #region Protected Classes

  protected abstract class ExpandableComparer : IEqualityComparer<TExpandable>
  {
    #region Public Methods

    public abstract int GetHashCode(TExpandable obj);

    public bool Equals(TExpandable x, TExpandable y)
    {
      // A null x is unequal to everything, including another null.
      return x?.IsSameExpandable(y) == true;
    }

    #endregion
  }

  #endregion
}
