/*
 * Builds one language's keyboard layout from a node tree. Grid size and the space key's name come
 * from the root node's attributes. Each child "Page" node becomes a page whose keys are the single
 * characters of its "Row" nodes. A shared comparer sorts keyboards by language name.
 */
namespace Dalrania.MediaCenter.UI {
	using System.Collections;
	using Microsoft.MediaCenter.UI;
	using Dalrania.Collections;
	
	public class LocalizationKeyboard : VirtualModelItem {

		#region Subclasses

		private class LocalizationKeyboardLanguageComparer : IComparer {

			/// <summary>
			/// Compares the languages' string forms, ignoring case. Keyboards sort before any other
			/// objects, and two non-keyboards compare equal.
			/// </summary>
			public int Compare(object x, object y) {
				if (x is LocalizationKeyboard) {
					if (y is LocalizationKeyboard) {
						return string.Compare(((LocalizationKeyboard)x).Language.ToString(), ((LocalizationKeyboard)y).Language.ToString(), true);
					}
					else return -1;
				} else if (y is LocalizationKeyboard) {
					return 1;
				} else return 0;
			}

		}

		#endregion

		#region Fields

		public static readonly IComparer LanguageComparer = new LocalizationKeyboardLanguageComparer();
		
		private int _columns;
		private LocalizationLanguage _language;
		private int _rows;
		private string _spaceName;
		private ListDataSet<LocalizationKeyboardPage> _pages = new ListDataSet<LocalizationKeyboardPage>();

		#endregion

		#region Construction

		public LocalizationKeyboard(LocalizationLanguage language, Node node) {
			
			// Attribute values are cast directly, so a value of another type throws here.
			_columns = (int)node.Attributes["Columns"];
			_language = language;
			_rows = (int)node.Attributes["Rows"];
			_spaceName = (string)node.Attributes["SpaceName"];
			
			LocalizationKeyboardPage page;
			string keys;
			int i;
			foreach (Node childNode in node) {
				if (childNode.Name == "Page") {
					page = new LocalizationKeyboardPage((string)childNode.Attributes["Name"]);
					foreach (Node gridNode in childNode) {
						if (gridNode.Name == "Row") {
							keys = (string)gridNode.Attributes["Keys"];
							for (i = 0; i < keys.Length; i++) {
								// Each character becomes its own key string, so a Keys value "abc"
								// adds "a", "b" and "c". Rows are not kept apart: a page's Keys
								// list holds every row joined in order.
								page.Keys.Add(keys.Substring(i, 1));
							}
						}
					}
					_pages.Add(page);
				}
			}
		}

		#endregion

		#region Properties

		public int Columns {
			get {
				return _columns;
			}
		}

		public LocalizationLanguage Language {
			get {
				return _language;
			}
		}

		public ListDataSet<LocalizationKeyboardPage> Pages {
			get {
				return _pages;
			}
		}

		public int Rows {
			get {
				return _rows;
			}
		}

		public string SpaceName {
			get {
				return _spaceName;
			}
		}

		#endregion

	}
	
}
