/*
 * Applies an inner transformer only when Source equals Value, and otherwise returns the input
 * unchanged. Equality uses object.Equals, so two nulls count as a match and boxed values compare
 * by value.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
  public class ConditionalTransformer : VirtualModelItem, ITransformer
  {
    private static readonly PropertyKey<object> SourceKey = new PropertyKey<object>("Source");
    
    private static readonly PropertyKey<ITransformer> TransformerKey = new PropertyKey<ITransformer>("Transformer");
    
    private static readonly PropertyKey<object> ValueKey = new PropertyKey<object>("Value");

    /// <summary>
    /// Transform consults this on every call. Being virtual, a subclass can replace the matching
    /// rule without touching Transform.
    /// </summary>
    public virtual bool IsMatch
    {
      get { return object.Equals(this.Source, this.Value); }
    }

    public object Source
    {
      get { return ConditionalTransformer.SourceKey[this]; }
      set { ConditionalTransformer.SourceKey[this] = value; }
    }

    public ITransformer Transformer
    {
      get { return ConditionalTransformer.TransformerKey[this]; }
      set { ConditionalTransformer.TransformerKey[this] = value; }
    }

    public object Value
    {
      get { return ConditionalTransformer.ValueKey[this]; }
      set { ConditionalTransformer.ValueKey[this] = value; }
    }

    object ITransformer.Transform(object value)
    {
      // A match with no Transformer set also returns the value as given.
      if (this.IsMatch && this.Transformer != null)
      {
        return this.Transformer.Transform(value);
      }
      
      return value;
    }
  }
}
