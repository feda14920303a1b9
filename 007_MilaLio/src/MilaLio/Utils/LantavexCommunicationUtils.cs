using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Csbehere.Utils;

namespace MilaLio.Utils
{
	/// <summary>
	/// A controller message is a UDPHeader followed by Length bytes of payload. Its digest is the
	/// SHA-1 of the whole message with the digest field taken as zeros.
	/// </summary>
	public static class LantavexCommunicationUtils
	{
		public static readonly int HeaderLength = Marshal.SizeOf<UDPHeader>();

		public static bool TryParseMessage(byte[] data, out UDPHeader header, out byte[] payload)
		{
			if (data == null || data.Length < HeaderLength)
			{
				header = default;
				payload = null;
				return false;
			}
			header = NativeUtils.ByteArrayToStructure<UDPHeader>(data);
			payload = data.Skip(HeaderLength).ToArray();
			return true;
		}

		public static MessageState ValidateMessage(byte[] data, UDPHeader header, byte[] payload)
		{
			if (header.Length != payload.Length)
				return MessageState.BadLength;
			if (!header.digest.SequenceEqual(ComputeDigestForBytes(data)))
				return MessageState.BadDigest;
			return MessageState.OK;
		}

		/// <summary>
		/// The digest field is zeroed here, so the header may be serialized with any digest (Mono
		/// leaves a null ByValArray as whatever the unmanaged memory held).
		/// </summary>
		public static byte[] ComputeDigestForBytes(byte[] message)
		{
			var zeroed = (byte[])message.Clone();
			Array.Clear(zeroed, 0, UDPHeader.HashLength);
			using (var sha = SHA1.Create())
				return sha.ComputeHash(zeroed);
		}
	}
}
