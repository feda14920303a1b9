using System;
using System.Runtime.InteropServices;

namespace MilaLio.Utils
{
	// Header udp paketu:
	// Hash zpravy [digest]
	// Nonce [Nonce]
	// Seriove cislo zarizeni(char 4) [serialnr]
	// Kod funkce (char 1) [Func]
	// Delka dat (unsigned short 2) [Length]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct UDPHeader
	{
		// 20 bajtu SHA-1 hashe z delky 20 (samotany hash) + datova cast + nonce
		public const int HashLength = 20;
		// 4 bajtu z delky 4
		public const int SerialLength = 4;

		/// <summary>
		/// With Pack = 1 the header is 20 + 14 + 4 + 1 + 2 = 41 bytes. The arrays must hold exactly
		/// SizeConst bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = HashLength)]
		public byte[] digest;

		public Nonce Nonce;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = SerialLength)]
		// 4 bajty
		public byte[] serialnr;
		public byte Func;  // Kod funkce
		public ushort Length; // Velikost dat v paketu
	}	
}
