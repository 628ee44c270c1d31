/*
 * Object-typed StateManagerSet that adds nothing beyond its base type.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class StateManagerFontSet : StateManagerSet<object>
	{
	}
}
