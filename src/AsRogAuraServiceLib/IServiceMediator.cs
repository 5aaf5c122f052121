/*
 * Declares a COM interface whose members the runtime forwards to an external object, passing every
 * argument and result as a BSTR string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AsRogAuraServiceLib
{
	[Guid("76C92A6B-B131-4DF9-9D24-CCD6014EFB5F")]
	[TypeIdentifier]
	[ComImport]
	public interface IServiceMediator
	{
		/// <summary>
		/// Write-only indexer: assigning `mediator[deviceId] = value` sends both strings under
		/// dispatch id 1, and `IndexerName` exposes the indexer under the name SetProfile.
		/// </summary>
		[IndexerName("SetProfile")]
		[DispId(1)]
		string this[[In] [MarshalAs(UnmanagedType.BStr)] string deviceId]
		{
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string get_QueryAllDeviceStatus();

		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string get_QueryAllDeviceCap();
	}
}
