/*
 * Turns a bound value into display text and passes it to the base transform. A null value gives
 * empty text; otherwise it tries a label, then a model item's description, then the string itself,
 * then ToString().
 */
namespace Dalrania.MediaCenter.UI {
	using Microsoft.MediaCenter.UI;

	public class LabelTransformer : TextTransformerBase {

		protected override string Transform(object value) {
			if (value == null) return string.Empty;
			string text = string.Empty;
			ILabelled labelled = value as ILabelled;
			if (labelled != null) {
				text = labelled.Label;
			} else if (value is IModelItem) {
				text = (value as IModelItem).Description;
			} else if (value is string) {
				text = value as string;
			} else {
				text = value.ToString();
			}
			return base.Transform(text);
		}

	}

}
