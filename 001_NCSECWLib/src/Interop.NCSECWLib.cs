/*
 * Declares managed COM bindings for a raster renderer: a cell-unit enum, a dual interface of open,
 * view, read, draw and coordinate-conversion calls, a coclass whose extern members COM serves, and
 * the plumbing for its RefreshUpdate event. Events travel from the COM object's connection point
 * into a sink helper, which hands the six viewport arguments to a managed delegate. The event
 * provider finds that connection point on first subscription and advises one sink per added
 * handler. It keeps each sink's cookie so removal can unadvise the matching sink, and releases the
 * connection point once the last sink is gone.
 */
using System;
using System.Runtime.InteropServices;

namespace NCSECWLib
{
	/// <summary>
	/// Members take the implicit values 0 to 4 in declaration order, and GetCellUnits maps the
	/// integer the COM object returns onto them, so the order must stay as it is.
	/// </summary>
	[Guid("70C70130-35AF-11D3-A660-005004055C6D")]
	public enum NCSCellSizeUnits
	{
		CU_INVALID,
		CU_METERS,
		CU_DEGREES,
		CU_FEET,
		CU_UNKNOWN
	}

	
	/// <summary>
	/// Without an InterfaceType attribute an imported interface is dual, so the declaration order
	/// sets the vtable slots used by early-bound calls; reordering members breaks them even though
	/// each DispId stays the same.
	/// </summary>
	[ComImport]
	[Guid("D63891F0-E026-11D3-A6C3-005004055C6C")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]	
	public interface INCSRenderer
	{
		[DispId(1)]
		void Open([MarshalAs(UnmanagedType.BStr), In] string Filename, [In] bool bProgressive);
		[DispId(3)]
		void SetBackgroundColor([In] Int16 Red, [In] Int16 Green, [In] Int16 Blue);
		[DispId(4)]
		void Close([In] Boolean bFreeCache);
		/// <summary>
		/// The band list travels as a VARIANT passed by reference, alongside the count in
		/// NumberOfBands.
		/// </summary>
		[DispId(16)]
		void SetView([In] Int32 NumberOfBands, [In, MarshalAs(UnmanagedType.Struct)] ref object pBandList, [In] Int32 Width, [In] Int32 Height, [In] Double WorldTLX, [In] Double WorldTLY, [In] Double WorldBRX, [In] Double WorldBRY);
		[DispId(17)]
		void ReadImage(
			[In] double dWorldTLX, [In] double dWorldTLY, 
			[In] double dWorldBRX, [In] double dWorldBRY, 
			[In] int nWidth, [In] int nHeight);
		/// <summary>
		/// The device context handle is marshalled as a 32-bit OLE_HANDLE integer.
		/// </summary>
		[DispId(18)]
		void DrawImage(
			[In, ComAliasName("stdole.OLE_HANDLE")] int hOutputDC,
			[In] int nRectTLX, [In] int nRectTLY, 
			[In] int nRectBRX, [In] int nRectBRY, 
			[In] double dWorldTLX, [In] double dWorldTLY, 
			[In] double dWorldBRX, [In] double dWorldBRY);
		[DispId(19)]
		void FireRefresh(
			[In] double dWorldTLX, [In] double dWorldTLY, 
			[In] double dWorldBRX, [In] double dWorldBRY, 
			[In] int nWidth, [In] int nHeight);
		/// <summary>
		/// The VARIANT is marshalled in and back out, so the buffer the caller passes is replaced
		/// by whatever the COM side returns.
		/// </summary>
		[DispId(20)]
		void ReadLineRGB([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBTriplets);
		[DispId(21)]
		void ReadLineBGR([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBTriplets);
		[DispId(22)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		void ReadLineBIL([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBLineArray);
		[DispId(24)]
		[return: ComAliasName("NCSECWLib.NCSCellSizeUnits")]
		NCSCellSizeUnits GetCellUnits();
		[DispId(25)]
		void WriteJPG([In, MarshalAs(UnmanagedType.BStr)] string OutputFile, [In] int Quality, [In] bool bWriteWorldFile);
		[DispId(26)]
		Int32 GetPercentComplete();
		[DispId(27)]
		void ConvertWorldToDataset([In] double dWorldX, [In] double dWorldY, out Int32 pDatasetX, out Int32 pDatasetY);
		[DispId(28)]
		void ConvertDatasetToWorld([In] Int32 nDatasetX, [In] Int32 nDatasetY, out double pWorldX, out double pWorldY);
		[DispId(29)]
		void FormatErrorText([In] int nErrorNumber, [MarshalAs(UnmanagedType.BStr)] out string pVal);
		/// <summary>
		/// Returns the converted pair as one VARIANT instead of the two out parameters of
		/// ConvertDatasetToWorld.
		/// </summary>
		[DispId(46)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object ConvertDatasetToWorldVB([In] Int32 nDatasetX, [In] Int32 nDatasetY);
		[DispId(47)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object ConvertWorldToDatasetVB([In] double dWorldX, [In] double dWorldY);
	} 	


	/// <summary>
	/// As a ComImport class it is created through its Guid, and every extern member is dispatched
	/// to the COM object. The source-interface string lists event interface names, ending with a
	/// double null.
	/// </summary>
	[ComImport]
	[Guid("D63891F1-E026-11D3-A6C3-005004055C6C")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("NCSECWLib._INCSRendererEvents\0\0")]
	public class NCSRendererClass : 
		INCSRenderer,
		NCSRenderer, 
		_INCSRendererEvents_Event
	{
		[DispId(1)]
		public virtual extern void Open([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In] bool bProgressive);
		[DispId(3)]
		public virtual extern void SetBackgroundColor([In] Int16 Red, [In] Int16 Green, [In] Int16 Blue);
		[DispId(4)]
		public virtual extern void Close([In] bool bFreeCache);
		[DispId(16)]
		public virtual extern void SetView([In] int NumberOfBands, [In, MarshalAs(UnmanagedType.Struct)] ref object pBandList, [In] int Width, [In] int Height, [In] double WorldTLX, [In] double WorldTLY, [In] double WorldBRX, [In] double WorldBRY);
		[DispId(17)]
		public virtual extern void ReadImage([In] double dWorldTLX, [In] double dWorldTLY, [In] double dWorldBRX, [In] double dWorldBRY, [In] int nWidth, [In] int nHeight);
		[DispId(18)]
		public virtual extern void DrawImage([In, ComAliasName("stdole.OLE_HANDLE")] int hOutputDC, [In] int nRectTLX, [In] int nRectTLY, [In] int nRectBRX, [In] int nRectBRY, [In] double dWorldTLX, [In] double dWorldTLY, [In] double dWorldBRX, [In] double dWorldBRY);
		[DispId(19)]
		public virtual extern void FireRefresh([In] double dWorldTLX, [In] double dWorldTLY, [In] double dWorldBRX, [In] double dWorldBRY, [In] int nWidth, [In] int nHeight);
		[DispId(20)]
		public virtual extern void ReadLineRGB([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBTriplets);
		[DispId(21)]
		public virtual extern void ReadLineBGR([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBTriplets);
		[DispId(22)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		public virtual extern void ReadLineBIL([In, Out, MarshalAs(UnmanagedType.Struct)] ref object pRGBLineArray);
		[DispId(24)]
		[return: ComAliasName("NCSECWLib.NCSCellSizeUnits")]
		public virtual extern NCSCellSizeUnits GetCellUnits();
		[DispId(25)]
		public virtual extern void WriteJPG([In, MarshalAs(UnmanagedType.BStr)] string OutputFile, [In] int Quality, [In] bool bWriteWorldFile);
		[DispId(26)]
		public virtual extern int GetPercentComplete();
		[DispId(27)]
		public virtual extern
       void ConvertWorldToDataset([In] double dWorldX, [In] double dWorldY, out int pDatasetX, out int pDatasetY);
		[DispId(28)]
		public virtual extern void ConvertDatasetToWorld([In] int nDatasetX, [In] int nDatasetY, out double pWorldX, out double pWorldY);
		[DispId(29)]
		public virtual extern void FormatErrorText([In] int nErrorNumber, [MarshalAs(UnmanagedType.BStr)] out string pVal);
		[DispId(46)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object /* VARIANT */ ConvertDatasetToWorldVB([In] int nDatasetX, [In] int nDatasetY);
		[DispId(47)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object /* VARIANT */ ConvertWorldToDatasetVB([In] double dWorldX, [In] double dWorldY);
		/// <summary>
		/// Subscribing goes through the runtime's event plumbing for the source interface named
		/// above.
		/// </summary>
		public virtual extern event _INCSRendererEvents_RefreshUpdateEventHandler RefreshUpdate;
	} 	

/// <summary>
/// Holds the same five names in the same order as NCSCellSizeUnits, so casting a value between the
/// two enums keeps its meaning.
/// </summary>
public enum tagNCSCellSizeUnits
{
    CU_INVALID,
    CU_METERS,
    CU_DEGREES,
    CU_FEET,
    CU_UNKNOWN
}

	/// <summary>
	/// Dispatch-only, so the COM object calls RefreshUpdate by DispId 1 through IDispatch and not
	/// through a vtable slot.
	/// </summary>
	[ComImport]
	[Guid("D63891F2-E026-11D3-A6C3-005004055C6C")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _INCSRendererEvents
	{
		[DispId(1)]
		[PreserveSig]
		void RefreshUpdate(
			[In] double dWorldTLX, 
			[In] double dWorldTLY, 
			[In] double dWorldBRX, 
			[In] double dWorldBRY, 
			[In] int nWidth, 
			[In] int nHeight);
	}

	[ComVisible(false)]
	public delegate void _INCSRendererEvents_RefreshUpdateEventHandler(
		[In] double dWorldTLX, [In] double dWorldTLY, 
		[In] double dWorldBRX, [In] double dWorldBRY, 
		[In] int nWidth, [In] int nHeight);

	/// <summary>
	/// One instance is advised on the connection point per added handler; COM calls its
	/// RefreshUpdate, which forwards to the stored delegate.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _INCSRendererEvents_SinkHelper
		: _INCSRendererEvents
	{
		/// <summary>
		/// The handler this sink forwards to; remove_RefreshUpdate compares it with Equals to find
		/// the sink to unadvise.
		/// </summary>
		public _INCSRendererEvents_RefreshUpdateEventHandler m_RefreshUpdateDelegate;
		/// <summary>
		/// Cookie from Advise, needed later by Unadvise; it stays 0 until Advise succeeds.
		/// </summary>
		public int m_dwCookie;

		public void RefreshUpdate(double dWorldTLX, double dWorldTLY, double dWorldBRX, double dWorldBRY, int nWidth, int nHeight) 
		{
			// With no delegate stored, the event is silently dropped.
			if (m_RefreshUpdateDelegate != null) 
			{
				m_RefreshUpdateDelegate(dWorldTLX, dWorldTLY, dWorldBRX, dWorldBRY, nWidth, nHeight);
				return;
			}
		} 

		internal _INCSRendererEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_RefreshUpdateDelegate = null;
		} 
	} 

	/// <summary>
	/// Subscriptions and removals both lock this instance, so the sink list and connection point
	/// change only under that lock.
	/// </summary>
	internal sealed class _INCSRendererEvents_EventProvider 
		: _INCSRendererEvents_Event, IDisposable
	{
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		private System.Collections.ArrayList m_aEventSinkHelpers;
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Runs lazily from add_RefreshUpdate whenever no connection point is held, including after
		/// the last handler was removed and the state was reset.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;

			// The Guid built from these bytes chooses which connection point the container is
			// asked for.
			byte[] guidBytes = { 0xF2, 0x91, 0x38, 0xD6, 0x26, 0xE0, 
				0xD3, 0x11, 0xA6, 0xC3, 0x00, 0x50, 
				0x04, 0x05, 0x5C, 0x6C };
			System.Guid g = new System.Guid(guidBytes);
			m_ConnectionPointContainer.FindConnectionPoint(ref g, out
				pConnectionPoint);

			m_ConnectionPoint = pConnectionPoint;

			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}  //end Init


		/// <summary>
		/// Adding the same handler twice advises two separate sinks, and the event then reaches it
		/// twice.
		/// </summary>
		public void add_RefreshUpdate(
			_INCSRendererEvents_RefreshUpdateEventHandler handler)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}

				int dwCookie; 
				_INCSRendererEvents_SinkHelper helper = new
					_INCSRendererEvents_SinkHelper();
				// Advise hands back the cookie that identifies this sink for its later Unadvise.
				m_ConnectionPoint.Advise(helper, out dwCookie);
				helper.m_dwCookie = dwCookie;

				helper.m_RefreshUpdateDelegate = handler; 

				m_aEventSinkHelpers.Add(helper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}

		}


		/// <summary>
		/// Removes at most one sink per call, the first whose delegate equals the handler; a
		/// handler added twice needs two removals.
		/// </summary>
		public void remove_RefreshUpdate(
			_INCSRendererEvents_RefreshUpdateEventHandler handler)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				
		// The list is null before any subscription and after the last sink was removed, so the
		// call then does nothing.
		if (m_aEventSinkHelpers != null)
		{
			_INCSRendererEvents_SinkHelper helper;
			int count = m_aEventSinkHelpers.Count;
			for (int index = 0; index < count; index++)
			{
				helper = (_INCSRendererEvents_SinkHelper)
					m_aEventSinkHelpers[index];

				if ((helper.m_RefreshUpdateDelegate != null) 
					&& (helper.m_RefreshUpdateDelegate.Equals(handler)))
				{
					m_aEventSinkHelpers.RemoveAt(index);
					m_ConnectionPoint.Unadvise(helper.m_dwCookie);
					// count is the size before RemoveAt, so 1 means the list is now empty. With
					// two sinks, removing one leaves the connection point held; removing the
					// second releases it and nulls both fields, and the next add calls Init again.
					if (count == 1)
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(
							m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			} 
		} 

			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}

		}


		/// <summary>
		/// Explicit implementation routes the interface's event accessors to the locked add and
		/// remove methods above.
		/// </summary>
		event _INCSRendererEvents_RefreshUpdateEventHandler _INCSRendererEvents_Event.RefreshUpdate
		{
			add { add_RefreshUpdate(value); }
			remove { remove_RefreshUpdate(value); }
		}

		/// <summary>
		/// The container is cast at once, so an object lacking IConnectionPointContainer throws
		/// InvalidCastException here and not on first subscription.
		/// </summary>
		public _INCSRendererEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (
				System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)
				container;
		} 

		/// <summary>
		/// Only calls SuppressFinalize; sinks are unadvised solely through remove_RefreshUpdate.
		/// </summary>
		public void Dispose()
		{
			System.GC.SuppressFinalize(this);
		}

	}
}
