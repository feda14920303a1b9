using System.Runtime.InteropServices;

namespace MilaLio.Utils
{
	/// <summary>
	/// NONCE is 14 bytes train
	/// The component parts of NONCE have various length, while
	///<para> NONCE.restart is 2-byte counter of restarts of Master </para>
	///<para> NONCE.ard_msg is 4-byte counter of data packages, reg. unique if NONCE.restart is the same</para>
	///<para> NONCE.srv_udp is the counter sending datagrams, the first counter in datagram header</para>
	///<para> NONCE.srv_tcp is the counter commands, the second counter in datagram header</para>
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Nonce
	{
		/// <summary>
		/// Pack = 1 lays the fields back to back in this order: 2 + 4 + 4 + 4 = 14 bytes, matching
		/// the train. Reordering fields changes the wire layout.
		/// </summary>
		public ushort restart; //2B counter of restarts of Master
		public uint ard_msg; //4B, 4B for single req. udpclient sends 2 UDP datagrams
		public uint srv_udp; //4B, the first counter in datagram header
		public uint srv_tcp; //4B, the second counter in datagram header
	}
}
