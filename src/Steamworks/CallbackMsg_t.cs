/*
 * Mirrors a native callback message, with sequential layout and 8-byte packing so the fields match
 * native memory order: user handle, callback id, parameter pointer and size.
 */
using System.Runtime.InteropServices;

namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct CallbackMsg_t
	{
		public int m_hSteamUser;

		public int m_iCallback;

		public System.IntPtr m_pubParam;

		public int m_cubParam;
	}
}
