/*
 * Holds byte constants for ASN.1 BER/DER identifier octets: class and constructed flags occupy the
 * high three bits, and the universal tag numbers fill the low five bits.
 */
#region using directives

using System;

#endregion

namespace CloudService {
	public static class Asn1Const {
		public const Byte TYPE_FLAG_CONSTRUCTED = 0x20;
		public const Byte TYPE_FLAG_APPLICATION = 0x40;
		public const Byte TYPE_FLAG_CONTEXT_SPECIFIC = 0x80;
		/// <summary>
		/// Private class sets both class bits (0x40 | 0x80), so testing for a class needs a 0xc0
		/// mask and an equality check, not a single-bit test.
		/// </summary>
		public const Byte TYPE_FLAG_PRIVATE = 0xc0;
		/// <summary>
		/// Recovers the tag number, e.g. 0x30 &amp; 0x1f = 0x10 (SEQUENCE), with 0x20 marking it
		/// constructed.
		/// </summary>
		public const Byte TYPE_MASK = 0x1f;
		public const Byte TYPE_BOOLEAN = 1;
		public const Byte TYPE_INTEGER = 2;
		public const Byte TYPE_BIT_STRING = 3;
		public const Byte TYPE_OCTET_STRING = 4;
		public const Byte TYPE_NULL = 5;
		public const Byte TYPE_OBJECT_IDENTIFIER = 6;
		public const Byte TYPE_REAL = 0x09;
		public const Byte TYPE_ENUMERATED = 10;
		public const Byte TYPE_UTF8_STRING = 12;
		public const Byte TYPE_SEQUENCE = 16; // 0x10
		public const Byte TYPE_SET = 17; // 0x11
		public const Byte TYPE_NUMERIC_STRING = 18; // 0x12
		public const Byte TYPE_PRINTABLE_STRING = 19; // 0x13
		public const Byte TYPE_TELETEX_STRING = 20; // 0x14
		public const Byte TYPE_VIDEOTEX_STRING = 21; // 0x15
		public const Byte TYPE_IA5_STRING = 22; // 0x16
		public const Byte TYPE_UTC_TIME = 23; // 0x17
		public const Byte TYPE_GENERALIZED_TIME = 24; // 0x18
		public const Byte TYPE_GRAPHIC_STRING = 25; // 0x19
		public const Byte TYPE_VISIBLE_STRING = 26; // 0x1a
		public const Byte TYPE_GENERAL_STRING = 27; // 0x1b
		public const Byte TYPE_UNIVERSAL_STRING = 28; // 0x1c
		public const Byte TYPE_BMP_STRING = 30; // 0x1e
	}
}
