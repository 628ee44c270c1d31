using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.Logging;
using Dalrania.MediaCenter;
using Dalrania.MediaCenter.Hosting;
using Dalrania.MediaCenter.Service.Remoting;
using Dalrania.MediaCenter.Service.Remoting.Impl;
using Dalrania.MediaCenter.Service.Remoting.Stubs;
using NorreNo.Service.Remoting.Notifications;

namespace Dalrania.MediaCenter.UI
{
	/// <summary>
	/// Fixes StateManagerSet's type argument to object as a non-generic type. It adds no members.
	/// </summary>
	public class StateManagerFontSet : StateManagerSet<object>
	{
	}
}
