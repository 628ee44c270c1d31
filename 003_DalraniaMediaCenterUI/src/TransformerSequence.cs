/*
 * Chains transformers. The input passes through each one in list order, with each getting the
 * previous output. The final value is then converted to Type unless Type is Empty.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class TransformerSequence : VirtualModelItem, ITransformer
	{
		private static readonly PropertyKey<TypeCode> TypeKey = new PropertyKey<TypeCode>("Type", TypeCode.Empty);

    public TransformerSequence() : this(null)
		{
		}

		public TransformerSequence(IModelItemOwner owner)
			: this(owner, "")
		{
		}

		public TransformerSequence(IModelItemOwner owner, string description)
			: base(owner, description)
		{
      _transformers = new ListDataSet<ITransformer>();
		}

	  private ListDataSet<ITransformer> _transformers;
    public ListDataSet<ITransformer> Transformers
		{
			get { return _transformers; }
		}

    public TypeCode Type
    {
      get { return TransformerSequence.TypeKey[this]; }
      set { TransformerSequence.TypeKey[this] = value; }
    }

		public object Transform(object value)
		{
		  // An empty list returns the input unchanged, apart from the optional conversion.
		  foreach (ITransformer transformer in this.Transformers)
		  {
		    value = transformer.Transform(value);
		  }

      // Convert.ChangeType turns the string "42" with Type Int32 into 42. It throws for values
      // that cannot be converted, such as "abc" to Int32.
      if (this.Type != TypeCode.Empty)
        return Convert.ChangeType(value, this.Type);

      return value;
		}
	}
}
