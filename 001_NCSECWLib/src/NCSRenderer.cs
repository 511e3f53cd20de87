using System;
using System.Runtime.InteropServices;

namespace NCSECWLib
{
	/// <summary>
	/// The coclass interface of NCSRendererClass: the renderer's methods and its events.
	/// </summary>
	[ComImport]
	[Guid("D63891F0-E026-11D3-A6C3-005004055C6C")]
	[CoClass(typeof(NCSRendererClass))]
	public interface NCSRenderer : INCSRenderer, _INCSRendererEvents_Event
	{
	}

	/// <summary>
	/// The managed event interface of _INCSRendererEvents; subscriptions go through the event provider.
	/// </summary>
	[ComEventInterface(typeof(_INCSRendererEvents), typeof(_INCSRendererEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface _INCSRendererEvents_Event
	{
		event _INCSRendererEvents_RefreshUpdateEventHandler RefreshUpdate;
	}
}
