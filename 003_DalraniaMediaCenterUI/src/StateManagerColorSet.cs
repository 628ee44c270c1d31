/*
 * Gives markup a concrete, non-generic StateManagerSet of Color values.
 */
using Microsoft.MediaCenter.UI;

namespace Dalrania.MediaCenter.UI
{
	public class StateManagerColorSet : StateManagerSet<Color>
	{
	}
}
