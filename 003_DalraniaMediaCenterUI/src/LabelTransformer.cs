namespace Dalrania.MediaCenter.UI {
	using Microsoft.MediaCenter.UI;

	public class LabelTransformer : TextTransformerBase {

		protected override string Transform(object value) {
			// Null yields an empty string without the base transform.
			if (value == null) return string.Empty;
			string s = string.Empty;
			// Label wins over Description when an object offers both.
			ILabelled labelled = value as ILabelled;
			if (labelled != null) {
				s = labelled.Label;
			} else if (value is IModelItem) {
				s = (value as IModelItem).Description;
			} else if (value is string) {
				s = value as string;
			} else {
				s = value.ToString();
			}
			return base.Transform(s);
		}

	}

}
