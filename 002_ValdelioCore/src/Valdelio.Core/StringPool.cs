/*
 * Turns slices of one shared UTF-8 byte buffer into strings on demand and keeps each result so
 * later calls skip the work. Each numbered accessor pairs a fixed cache slot with a fixed byte
 * offset and byte length. It checks its slot and, only when the slot is empty, calls the shared
 * decoder, which reads the slice, stores the string in that slot and returns it. Data and Cache
 * are shared static state, and both must be assigned before the first accessor runs. Accessors can
 * be called in any order, because each slot is filled on its own.
 */
using global::System;
using global::System.Runtime.InteropServices;

namespace Valdelio.Core
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class StringPool
	{
		/// <summary>
		/// Source bytes for the pooled strings, read by Decode as UTF-8. Slices are found only by
		/// the offset and length each accessor passes, so inserting or removing bytes shifts every
		/// later slice, and every accessor after that point needs its offset changed. The last
		/// accessor reads up to byte 6733 + 12 = 6745, so the array must hold at least that many
		/// bytes.
		/// </summary>
		internal static byte[] Data;

		/// <summary>
		/// One slot per accessor, indexed by the number in the accessor's name, where null means
		/// not decoded yet. The highest index used is 349, so the array needs at least 350 entries,
		/// or that accessor throws IndexOutOfRangeException on its first read. Nothing here clears
		/// a slot, so once filled it keeps its string unless code elsewhere resets it.
		/// </summary>
		internal static string[] Cache;

		/// <summary>
		/// Shared slow path for the accessors: decodes length bytes starting at offset, records the
		/// result in Cache[index] and returns it. The index passed must be the same slot the caller
		/// checks. Otherwise the caller keeps finding null and decodes on every call, and the write
		/// lands in some other accessor's slot.
		/// </summary>
		private static string Decode(int index, int offset, int length)
		{
			// length counts bytes, not characters, so a slice holding multi-byte UTF-8 sequences
			// yields a string shorter than length. Encoding.UTF8 replaces malformed sequences with
			// U+FFFD instead of throwing. A null Data throws ArgumentNullException, and a slice
			// running past the end of Data throws ArgumentOutOfRangeException; in both cases the
			// slot stays null and the next call tries again.
			string text = global::System.Text.Encoding.UTF8.GetString(StringPool.Data, offset, length);
			// The result has to be stored before returning, or the next call would decode again.
			// There is no lock: if two threads find the same slot empty at once, both decode the
			// same bytes and both write. The later write wins, and each caller still gets a string
			// with the same contents.
			StringPool.Cache[index] = text;
			// Returns the instance just decoded. Later callers get whichever instance is left in
			// the slot, which differs from this one only if a concurrent decode overwrote it.
			return text;
		}

		/// <summary>
		/// The methods are declared public, but the class is internal, so code outside the assembly
		/// cannot call them by name.
		/// </summary>
		public static string String0()
		{
			// The ?? operator reads the slot once. A non-null value is returned at once, and only
			// null falls through to Decode. Because Decode returns the same string it stores, the
			// first call and later calls return equal text.
			return StringPool.Cache[0] ?? StringPool.Decode(0, 0, 4);
		}

		public static string String1()
		{
			// Offset 4 is where slice 0 ends (0 + 4), so these first slices sit end to end in Data
			// with no gap between them.
			return StringPool.Cache[1] ?? StringPool.Decode(1, 4, 9);
		}

		public static string String2()
		{
			// Covers bytes 13 through 98. It starts at 4 + 9 = 13, where String1 stops, and 13 +
			// 86 = 99 is where String3 starts.
			return StringPool.Cache[2] ?? StringPool.Decode(2, 13, 86);
		}

		public static string String3()
		{
			return StringPool.Cache[3] ?? StringPool.Decode(3, 99, 4);
		}

		public static string String4()
		{
			return StringPool.Cache[4] ?? StringPool.Decode(4, 103, 5);
		}

		public static string String5()
		{
			return StringPool.Cache[5] ?? StringPool.Decode(5, 108, 7);
		}

		public static string String6()
		{
			return StringPool.Cache[6] ?? StringPool.Decode(6, 115, 8);
		}

		public static string String7()
		{
			return StringPool.Cache[7] ?? StringPool.Decode(7, 123, 13);
		}

		public static string String8()
		{
			return StringPool.Cache[8] ?? StringPool.Decode(8, 136, 12);
		}

		public static string String9()
		{
			return StringPool.Cache[9] ?? StringPool.Decode(9, 148, 8);
		}

		public static string String10()
		{
			return StringPool.Cache[10] ?? StringPool.Decode(10, 156, 13);
		}

		public static string String11()
		{
			return StringPool.Cache[11] ?? StringPool.Decode(11, 169, 6);
		}

		public static string String12()
		{
			// A one-byte slice at 175. A byte at or below 0x7F decodes to exactly one character,
			// while a lone byte above that decodes to a replacement character.
			return StringPool.Cache[12] ?? StringPool.Decode(12, 175, 1);
		}

		public static string String13()
		{
			return StringPool.Cache[13] ?? StringPool.Decode(13, 176, 7);
		}

		public static string String14()
		{
			return StringPool.Cache[14] ?? StringPool.Decode(14, 183, 9);
		}

		public static string String15()
		{
			return StringPool.Cache[15] ?? StringPool.Decode(15, 192, 10);
		}

		public static string String16()
		{
			return StringPool.Cache[16] ?? StringPool.Decode(16, 202, 15);
		}

		public static string String17()
		{
			return StringPool.Cache[17] ?? StringPool.Decode(17, 217, 10);
		}

		public static string String18()
		{
			return StringPool.Cache[18] ?? StringPool.Decode(18, 227, 17);
		}

		public static string String19()
		{
			return StringPool.Cache[19] ?? StringPool.Decode(19, 244, 2);
		}

		public static string String20()
		{
			return StringPool.Cache[20] ?? StringPool.Decode(20, 246, 22);
		}

		public static string String21()
		{
			return StringPool.Cache[21] ?? StringPool.Decode(21, 268, 4);
		}

		public static string String22()
		{
			return StringPool.Cache[22] ?? StringPool.Decode(22, 272, 5);
		}

		public static string String23()
		{
			return StringPool.Cache[23] ?? StringPool.Decode(23, 277, 8);
		}

		public static string String24()
		{
			return StringPool.Cache[24] ?? StringPool.Decode(24, 285, 8);
		}

		public static string String25()
		{
			return StringPool.Cache[25] ?? StringPool.Decode(25, 293, 5);
		}

		public static string String26()
		{
			return StringPool.Cache[26] ?? StringPool.Decode(26, 298, 6);
		}

		public static string String27()
		{
			return StringPool.Cache[27] ?? StringPool.Decode(27, 304, 4);
		}

		public static string String28()
		{
			return StringPool.Cache[28] ?? StringPool.Decode(28, 308, 9);
		}

		public static string String29()
		{
			return StringPool.Cache[29] ?? StringPool.Decode(29, 317, 7);
		}

		public static string String30()
		{
			return StringPool.Cache[30] ?? StringPool.Decode(30, 324, 8);
		}

		public static string String31()
		{
			return StringPool.Cache[31] ?? StringPool.Decode(31, 332, 5);
		}

		public static string String32()
		{
			return StringPool.Cache[32] ?? StringPool.Decode(32, 337, 35);
		}

		public static string String33()
		{
			return StringPool.Cache[33] ?? StringPool.Decode(33, 372, 29);
		}

		public static string String34()
		{
			return StringPool.Cache[34] ?? StringPool.Decode(34, 401, 9);
		}

		public static string String35()
		{
			return StringPool.Cache[35] ?? StringPool.Decode(35, 410, 2);
		}

		public static string String36()
		{
			// One byte at 412, ending at 413, which is the offset the next two accessors share.
			return StringPool.Cache[36] ?? StringPool.Decode(36, 412, 1);
		}

		public static string String37()
		{
			// Zero-length slice at 413. GetString with a count of zero returns a non-null
			// zero-length string. That result still fills the slot, so Decode runs only once for
			// this accessor. The call is accepted as long as Data has at least 413 bytes.
			return StringPool.Cache[37] ?? StringPool.Decode(37, 413, 0);
		}

		public static string String38()
		{
			// Shares offset 413 with String37 because the slice before it takes no bytes. It
			// covers bytes 413 through 440 and ends where String39 begins, at 441.
			return StringPool.Cache[38] ?? StringPool.Decode(38, 413, 28);
		}

		public static string String39()
		{
			return StringPool.Cache[39] ?? StringPool.Decode(39, 441, 23);
		}

		public static string String40()
		{
			return StringPool.Cache[40] ?? StringPool.Decode(40, 464, 12);
		}

		public static string String41()
		{
			// Bytes 476 through 516; 476 + 41 = 517 is the offset String42 uses.
			return StringPool.Cache[41] ?? StringPool.Decode(41, 476, 41);
		}

		public static string String42()
		{
			return StringPool.Cache[42] ?? StringPool.Decode(42, 517, 29);
		}

		public static string String43()
		{
			return StringPool.Cache[43] ?? StringPool.Decode(43, 546, 28);
		}

		public static string String44()
		{
			return StringPool.Cache[44] ?? StringPool.Decode(44, 574, 27);
		}

		public static string String45()
		{
			return StringPool.Cache[45] ?? StringPool.Decode(45, 601, 27);
		}

		public static string String46()
		{
			return StringPool.Cache[46] ?? StringPool.Decode(46, 628, 11);
		}

		public static string String47()
		{
			return StringPool.Cache[47] ?? StringPool.Decode(47, 639, 5);
		}

		public static string String48()
		{
			return StringPool.Cache[48] ?? StringPool.Decode(48, 644, 8);
		}

		public static string String49()
		{
			return StringPool.Cache[49] ?? StringPool.Decode(49, 652, 8);
		}

		public static string String50()
		{
			return StringPool.Cache[50] ?? StringPool.Decode(50, 660, 8);
		}

		public static string String51()
		{
			return StringPool.Cache[51] ?? StringPool.Decode(51, 668, 5);
		}

		public static string String52()
		{
			return StringPool.Cache[52] ?? StringPool.Decode(52, 673, 9);
		}

		public static string String53()
		{
			return StringPool.Cache[53] ?? StringPool.Decode(53, 682, 4);
		}

		public static string String54()
		{
			return StringPool.Cache[54] ?? StringPool.Decode(54, 686, 4);
		}

		public static string String55()
		{
			return StringPool.Cache[55] ?? StringPool.Decode(55, 690, 15);
		}

		public static string String56()
		{
			return StringPool.Cache[56] ?? StringPool.Decode(56, 705, 7);
		}

		public static string String57()
		{
			return StringPool.Cache[57] ?? StringPool.Decode(57, 712, 7);
		}

		public static string String58()
		{
			return StringPool.Cache[58] ?? StringPool.Decode(58, 719, 9);
		}

		public static string String59()
		{
			return StringPool.Cache[59] ?? StringPool.Decode(59, 728, 31);
		}

		public static string String60()
		{
			// A 50-byte slice from 759; 759 + 50 = 809 matches String61's offset. If this length
			// changes, String61 and every accessor after it must move by the same amount.
			return StringPool.Cache[60] ?? StringPool.Decode(60, 759, 50);
		}

		public static string String61()
		{
			return StringPool.Cache[61] ?? StringPool.Decode(61, 809, 45);
		}

		public static string String62()
		{
			return StringPool.Cache[62] ?? StringPool.Decode(62, 854, 49);
		}

		public static string String63()
		{
			return StringPool.Cache[63] ?? StringPool.Decode(63, 903, 45);
		}

		public static string String64()
		{
			return StringPool.Cache[64] ?? StringPool.Decode(64, 948, 42);
		}

		public static string String65()
		{
			return StringPool.Cache[65] ?? StringPool.Decode(65, 990, 7);
		}

		public static string String66()
		{
			return StringPool.Cache[66] ?? StringPool.Decode(66, 997, 4);
		}

		public static string String67()
		{
			return StringPool.Cache[67] ?? StringPool.Decode(67, 1001, 14);
		}

		public static string String68()
		{
			return StringPool.Cache[68] ?? StringPool.Decode(68, 1015, 17);
		}

		public static string String69()
		{
			return StringPool.Cache[69] ?? StringPool.Decode(69, 1032, 18);
		}

		public static string String70()
		{
			return StringPool.Cache[70] ?? StringPool.Decode(70, 1050, 19);
		}

		public static string String71()
		{
			return StringPool.Cache[71] ?? StringPool.Decode(71, 1069, 12);
		}

		public static string String72()
		{
			return StringPool.Cache[72] ?? StringPool.Decode(72, 1081, 14);
		}

		public static string String73()
		{
			return StringPool.Cache[73] ?? StringPool.Decode(73, 1095, 11);
		}

		public static string String74()
		{
			return StringPool.Cache[74] ?? StringPool.Decode(74, 1106, 46);
		}

		public static string String75()
		{
			return StringPool.Cache[75] ?? StringPool.Decode(75, 1152, 22);
		}

		public static string String76()
		{
			return StringPool.Cache[76] ?? StringPool.Decode(76, 1174, 58);
		}

		public static string String77()
		{
			// Single byte at 1232, followed directly by String78 at 1233.
			return StringPool.Cache[77] ?? StringPool.Decode(77, 1232, 1);
		}

		public static string String78()
		{
			return StringPool.Cache[78] ?? StringPool.Decode(78, 1233, 19);
		}

		public static string String79()
		{
			return StringPool.Cache[79] ?? StringPool.Decode(79, 1252, 47);
		}

		public static string String80()
		{
			return StringPool.Cache[80] ?? StringPool.Decode(80, 1299, 25);
		}

		public static string String81()
		{
			return StringPool.Cache[81] ?? StringPool.Decode(81, 1324, 3);
		}

		public static string String82()
		{
			return StringPool.Cache[82] ?? StringPool.Decode(82, 1327, 33);
		}

		public static string String83()
		{
			return StringPool.Cache[83] ?? StringPool.Decode(83, 1360, 14);
		}

		public static string String84()
		{
			return StringPool.Cache[84] ?? StringPool.Decode(84, 1374, 19);
		}

		public static string String85()
		{
			return StringPool.Cache[85] ?? StringPool.Decode(85, 1393, 1);
		}

		public static string String86()
		{
			return StringPool.Cache[86] ?? StringPool.Decode(86, 1394, 19);
		}

		public static string String87()
		{
			return StringPool.Cache[87] ?? StringPool.Decode(87, 1413, 3);
		}

		public static string String88()
		{
			return StringPool.Cache[88] ?? StringPool.Decode(88, 1416, 39);
		}

		public static string String89()
		{
			return StringPool.Cache[89] ?? StringPool.Decode(89, 1455, 15);
		}

		public static string String90()
		{
			return StringPool.Cache[90] ?? StringPool.Decode(90, 1470, 5);
		}

		public static string String91()
		{
			return StringPool.Cache[91] ?? StringPool.Decode(91, 1475, 1);
		}

		public static string String92()
		{
			return StringPool.Cache[92] ?? StringPool.Decode(92, 1476, 14);
		}

		public static string String93()
		{
			return StringPool.Cache[93] ?? StringPool.Decode(93, 1490, 10);
		}

		public static string String94()
		{
			return StringPool.Cache[94] ?? StringPool.Decode(94, 1500, 13);
		}

		public static string String95()
		{
			return StringPool.Cache[95] ?? StringPool.Decode(95, 1513, 14);
		}

		public static string String96()
		{
			return StringPool.Cache[96] ?? StringPool.Decode(96, 1527, 35);
		}

		public static string String97()
		{
			// One of the longer slices: 82 bytes from 1562, ending at 1644 where String98 starts.
			// Its character count can be anywhere from 21 to 82, depending on how many multi-byte
			// sequences it holds.
			return StringPool.Cache[97] ?? StringPool.Decode(97, 1562, 82);
		}

		public static string String98()
		{
			return StringPool.Cache[98] ?? StringPool.Decode(98, 1644, 28);
		}

		public static string String99()
		{
			return StringPool.Cache[99] ?? StringPool.Decode(99, 1672, 11);
		}

		public static string String100()
		{
			return StringPool.Cache[100] ?? StringPool.Decode(100, 1683, 11);
		}

		public static string String101()
		{
			return StringPool.Cache[101] ?? StringPool.Decode(101, 1694, 6);
		}

		public static string String102()
		{
			return StringPool.Cache[102] ?? StringPool.Decode(102, 1700, 33);
		}

		public static string String103()
		{
			return StringPool.Cache[103] ?? StringPool.Decode(103, 1733, 3);
		}

		public static string String104()
		{
			return StringPool.Cache[104] ?? StringPool.Decode(104, 1736, 22);
		}

		public static string String105()
		{
			return StringPool.Cache[105] ?? StringPool.Decode(105, 1758, 48);
		}

		public static string String106()
		{
			return StringPool.Cache[106] ?? StringPool.Decode(106, 1806, 31);
		}

		public static string String107()
		{
			return StringPool.Cache[107] ?? StringPool.Decode(107, 1837, 5);
		}

		public static string String108()
		{
			return StringPool.Cache[108] ?? StringPool.Decode(108, 1842, 5);
		}

		public static string String109()
		{
			return StringPool.Cache[109] ?? StringPool.Decode(109, 1847, 4);
		}

		public static string String110()
		{
			return StringPool.Cache[110] ?? StringPool.Decode(110, 1851, 10);
		}

		public static string String111()
		{
			return StringPool.Cache[111] ?? StringPool.Decode(111, 1861, 1);
		}

		public static string String112()
		{
			return StringPool.Cache[112] ?? StringPool.Decode(112, 1862, 3);
		}

		public static string String113()
		{
			return StringPool.Cache[113] ?? StringPool.Decode(113, 1865, 6);
		}

		public static string String114()
		{
			// 72 bytes from 1871; 1871 + 72 = 1943, the offset of String115.
			return StringPool.Cache[114] ?? StringPool.Decode(114, 1871, 72);
		}

		public static string String115()
		{
			return StringPool.Cache[115] ?? StringPool.Decode(115, 1943, 3);
		}

		public static string String116()
		{
			return StringPool.Cache[116] ?? StringPool.Decode(116, 1946, 6);
		}

		public static string String117()
		{
			return StringPool.Cache[117] ?? StringPool.Decode(117, 1952, 4);
		}

		public static string String118()
		{
			return StringPool.Cache[118] ?? StringPool.Decode(118, 1956, 47);
		}

		public static string String119()
		{
			return StringPool.Cache[119] ?? StringPool.Decode(119, 2003, 7);
		}

		public static string String120()
		{
			return StringPool.Cache[120] ?? StringPool.Decode(120, 2010, 10);
		}

		public static string String121()
		{
			return StringPool.Cache[121] ?? StringPool.Decode(121, 2020, 62);
		}

		public static string String122()
		{
			return StringPool.Cache[122] ?? StringPool.Decode(122, 2082, 8);
		}

		public static string String123()
		{
			return StringPool.Cache[123] ?? StringPool.Decode(123, 2090, 4);
		}

		public static string String124()
		{
			return StringPool.Cache[124] ?? StringPool.Decode(124, 2094, 50);
		}

		public static string String125()
		{
			return StringPool.Cache[125] ?? StringPool.Decode(125, 2144, 28);
		}

		public static string String126()
		{
			return StringPool.Cache[126] ?? StringPool.Decode(126, 2172, 4);
		}

		public static string String127()
		{
			return StringPool.Cache[127] ?? StringPool.Decode(127, 2176, 52);
		}

		public static string String128()
		{
			return StringPool.Cache[128] ?? StringPool.Decode(128, 2228, 4);
		}

		public static string String129()
		{
			return StringPool.Cache[129] ?? StringPool.Decode(129, 2232, 18);
		}

		public static string String130()
		{
			return StringPool.Cache[130] ?? StringPool.Decode(130, 2250, 2);
		}

		public static string String131()
		{
			return StringPool.Cache[131] ?? StringPool.Decode(131, 2252, 18);
		}

		public static string String132()
		{
			return StringPool.Cache[132] ?? StringPool.Decode(132, 2270, 4);
		}

		public static string String133()
		{
			return StringPool.Cache[133] ?? StringPool.Decode(133, 2274, 7);
		}

		public static string String134()
		{
			return StringPool.Cache[134] ?? StringPool.Decode(134, 2281, 8);
		}

		public static string String135()
		{
			return StringPool.Cache[135] ?? StringPool.Decode(135, 2289, 5);
		}

		public static string String136()
		{
			return StringPool.Cache[136] ?? StringPool.Decode(136, 2294, 4);
		}

		public static string String137()
		{
			return StringPool.Cache[137] ?? StringPool.Decode(137, 2298, 8);
		}

		public static string String138()
		{
			return StringPool.Cache[138] ?? StringPool.Decode(138, 2306, 19);
		}

		public static string String139()
		{
			return StringPool.Cache[139] ?? StringPool.Decode(139, 2325, 3);
		}

		public static string String140()
		{
			return StringPool.Cache[140] ?? StringPool.Decode(140, 2328, 41);
		}

		public static string String141()
		{
			return StringPool.Cache[141] ?? StringPool.Decode(141, 2369, 18);
		}

		public static string String142()
		{
			return StringPool.Cache[142] ?? StringPool.Decode(142, 2387, 8);
		}

		public static string String143()
		{
			return StringPool.Cache[143] ?? StringPool.Decode(143, 2395, 51);
		}

		public static string String144()
		{
			return StringPool.Cache[144] ?? StringPool.Decode(144, 2446, 42);
		}

		public static string String145()
		{
			return StringPool.Cache[145] ?? StringPool.Decode(145, 2488, 4);
		}

		public static string String146()
		{
			return StringPool.Cache[146] ?? StringPool.Decode(146, 2492, 3);
		}

		public static string String147()
		{
			return StringPool.Cache[147] ?? StringPool.Decode(147, 2495, 71);
		}

		public static string String148()
		{
			return StringPool.Cache[148] ?? StringPool.Decode(148, 2566, 6);
		}

		public static string String149()
		{
			return StringPool.Cache[149] ?? StringPool.Decode(149, 2572, 5);
		}

		public static string String150()
		{
			// 68 bytes starting at 2577 and ending at 2645, where String151 begins.
			return StringPool.Cache[150] ?? StringPool.Decode(150, 2577, 68);
		}

		public static string String151()
		{
			return StringPool.Cache[151] ?? StringPool.Decode(151, 2645, 17);
		}

		public static string String152()
		{
			return StringPool.Cache[152] ?? StringPool.Decode(152, 2662, 32);
		}

		public static string String153()
		{
			return StringPool.Cache[153] ?? StringPool.Decode(153, 2694, 10);
		}

		public static string String154()
		{
			return StringPool.Cache[154] ?? StringPool.Decode(154, 2704, 12);
		}

		public static string String155()
		{
			return StringPool.Cache[155] ?? StringPool.Decode(155, 2716, 12);
		}

		public static string String156()
		{
			return StringPool.Cache[156] ?? StringPool.Decode(156, 2728, 6);
		}

		public static string String157()
		{
			return StringPool.Cache[157] ?? StringPool.Decode(157, 2734, 8);
		}

		public static string String158()
		{
			return StringPool.Cache[158] ?? StringPool.Decode(158, 2742, 16);
		}

		public static string String159()
		{
			return StringPool.Cache[159] ?? StringPool.Decode(159, 2758, 18);
		}

		public static string String160()
		{
			// First of four 18-byte slices in a row, at 2776, 2794, 2812 and 2830, ending at 2848
			// where String164 begins. Equal byte lengths do not make these strings equal, because
			// each slot decodes its own bytes.
			return StringPool.Cache[160] ?? StringPool.Decode(160, 2776, 18);
		}

		public static string String161()
		{
			return StringPool.Cache[161] ?? StringPool.Decode(161, 2794, 18);
		}

		public static string String162()
		{
			return StringPool.Cache[162] ?? StringPool.Decode(162, 2812, 18);
		}

		public static string String163()
		{
			return StringPool.Cache[163] ?? StringPool.Decode(163, 2830, 18);
		}

		public static string String164()
		{
			return StringPool.Cache[164] ?? StringPool.Decode(164, 2848, 14);
		}

		public static string String165()
		{
			return StringPool.Cache[165] ?? StringPool.Decode(165, 2862, 24);
		}

		public static string String166()
		{
			return StringPool.Cache[166] ?? StringPool.Decode(166, 2886, 30);
		}

		public static string String167()
		{
			return StringPool.Cache[167] ?? StringPool.Decode(167, 2916, 75);
		}

		public static string String168()
		{
			return StringPool.Cache[168] ?? StringPool.Decode(168, 2991, 3);
		}

		public static string String169()
		{
			return StringPool.Cache[169] ?? StringPool.Decode(169, 2994, 75);
		}

		public static string String170()
		{
			return StringPool.Cache[170] ?? StringPool.Decode(170, 3069, 32);
		}

		public static string String171()
		{
			return StringPool.Cache[171] ?? StringPool.Decode(171, 3101, 21);
		}

		public static string String172()
		{
			return StringPool.Cache[172] ?? StringPool.Decode(172, 3122, 15);
		}

		public static string String173()
		{
			return StringPool.Cache[173] ?? StringPool.Decode(173, 3137, 10);
		}

		public static string String174()
		{
			return StringPool.Cache[174] ?? StringPool.Decode(174, 3147, 11);
		}

		public static string String175()
		{
			return StringPool.Cache[175] ?? StringPool.Decode(175, 3158, 7);
		}

		public static string String176()
		{
			return StringPool.Cache[176] ?? StringPool.Decode(176, 3165, 7);
		}

		public static string String177()
		{
			return StringPool.Cache[177] ?? StringPool.Decode(177, 3172, 6);
		}

		public static string String178()
		{
			return StringPool.Cache[178] ?? StringPool.Decode(178, 3178, 4);
		}

		public static string String179()
		{
			return StringPool.Cache[179] ?? StringPool.Decode(179, 3182, 4);
		}

		public static string String180()
		{
			return StringPool.Cache[180] ?? StringPool.Decode(180, 3186, 76);
		}

		public static string String181()
		{
			return StringPool.Cache[181] ?? StringPool.Decode(181, 3262, 88);
		}

		public static string String182()
		{
			return StringPool.Cache[182] ?? StringPool.Decode(182, 3350, 4);
		}

		public static string String183()
		{
			return StringPool.Cache[183] ?? StringPool.Decode(183, 3354, 4);
		}

		public static string String184()
		{
			return StringPool.Cache[184] ?? StringPool.Decode(184, 3358, 4);
		}

		public static string String185()
		{
			return StringPool.Cache[185] ?? StringPool.Decode(185, 3362, 6);
		}

		public static string String186()
		{
			return StringPool.Cache[186] ?? StringPool.Decode(186, 3368, 92);
		}

		public static string String187()
		{
			return StringPool.Cache[187] ?? StringPool.Decode(187, 3460, 9);
		}

		public static string String188()
		{
			return StringPool.Cache[188] ?? StringPool.Decode(188, 3469, 6);
		}

		public static string String189()
		{
			return StringPool.Cache[189] ?? StringPool.Decode(189, 3475, 4);
		}

		public static string String190()
		{
			// 111 bytes from 3479 to 3589; String191 starts at 3479 + 111 = 3590.
			return StringPool.Cache[190] ?? StringPool.Decode(190, 3479, 111);
		}

		public static string String191()
		{
			return StringPool.Cache[191] ?? StringPool.Decode(191, 3590, 85);
		}

		public static string String192()
		{
			return StringPool.Cache[192] ?? StringPool.Decode(192, 3675, 1);
		}

		public static string String193()
		{
			return StringPool.Cache[193] ?? StringPool.Decode(193, 3676, 19);
		}

		public static string String194()
		{
			return StringPool.Cache[194] ?? StringPool.Decode(194, 3695, 15);
		}

		public static string String195()
		{
			return StringPool.Cache[195] ?? StringPool.Decode(195, 3710, 10);
		}

		public static string String196()
		{
			return StringPool.Cache[196] ?? StringPool.Decode(196, 3720, 5);
		}

		public static string String197()
		{
			return StringPool.Cache[197] ?? StringPool.Decode(197, 3725, 2);
		}

		public static string String198()
		{
			return StringPool.Cache[198] ?? StringPool.Decode(198, 3727, 2);
		}

		public static string String199()
		{
			return StringPool.Cache[199] ?? StringPool.Decode(199, 3729, 4);
		}

		public static string String200()
		{
			// A 128-byte slice from 3733. 3733 + 128 = 3861 lines up with String201. Decoding a
			// slice this size costs more, so its cache slot saves more on repeated calls.
			return StringPool.Cache[200] ?? StringPool.Decode(200, 3733, 128);
		}

		public static string String201()
		{
			return StringPool.Cache[201] ?? StringPool.Decode(201, 3861, 48);
		}

		public static string String202()
		{
			return StringPool.Cache[202] ?? StringPool.Decode(202, 3909, 29);
		}

		public static string String203()
		{
			return StringPool.Cache[203] ?? StringPool.Decode(203, 3938, 24);
		}

		public static string String204()
		{
			return StringPool.Cache[204] ?? StringPool.Decode(204, 3962, 9);
		}

		public static string String205()
		{
			return StringPool.Cache[205] ?? StringPool.Decode(205, 3971, 42);
		}

		public static string String206()
		{
			return StringPool.Cache[206] ?? StringPool.Decode(206, 4013, 48);
		}

		public static string String207()
		{
			return StringPool.Cache[207] ?? StringPool.Decode(207, 4061, 69);
		}

		public static string String208()
		{
			return StringPool.Cache[208] ?? StringPool.Decode(208, 4130, 40);
		}

		public static string String209()
		{
			return StringPool.Cache[209] ?? StringPool.Decode(209, 4170, 2);
		}

		public static string String210()
		{
			return StringPool.Cache[210] ?? StringPool.Decode(210, 4172, 41);
		}

		public static string String211()
		{
			return StringPool.Cache[211] ?? StringPool.Decode(211, 4213, 10);
		}

		public static string String212()
		{
			return StringPool.Cache[212] ?? StringPool.Decode(212, 4223, 24);
		}

		public static string String213()
		{
			return StringPool.Cache[213] ?? StringPool.Decode(213, 4247, 62);
		}

		public static string String214()
		{
			return StringPool.Cache[214] ?? StringPool.Decode(214, 4309, 55);
		}

		public static string String215()
		{
			// 103 bytes at 4364, ending at 4467 where String216 begins.
			return StringPool.Cache[215] ?? StringPool.Decode(215, 4364, 103);
		}

		public static string String216()
		{
			return StringPool.Cache[216] ?? StringPool.Decode(216, 4467, 30);
		}

		public static string String217()
		{
			return StringPool.Cache[217] ?? StringPool.Decode(217, 4497, 45);
		}

		public static string String218()
		{
			return StringPool.Cache[218] ?? StringPool.Decode(218, 4542, 18);
		}

		public static string String219()
		{
			return StringPool.Cache[219] ?? StringPool.Decode(219, 4560, 2);
		}

		public static string String220()
		{
			return StringPool.Cache[220] ?? StringPool.Decode(220, 4562, 51);
		}

		public static string String221()
		{
			return StringPool.Cache[221] ?? StringPool.Decode(221, 4613, 32);
		}

		public static string String222()
		{
			return StringPool.Cache[222] ?? StringPool.Decode(222, 4645, 88);
		}

		public static string String223()
		{
			return StringPool.Cache[223] ?? StringPool.Decode(223, 4733, 36);
		}

		public static string String224()
		{
			return StringPool.Cache[224] ?? StringPool.Decode(224, 4769, 26);
		}

		public static string String225()
		{
			return StringPool.Cache[225] ?? StringPool.Decode(225, 4795, 63);
		}

		public static string String226()
		{
			// 106 bytes from 4858; 4858 + 106 = 4964 is String227's offset.
			return StringPool.Cache[226] ?? StringPool.Decode(226, 4858, 106);
		}

		public static string String227()
		{
			return StringPool.Cache[227] ?? StringPool.Decode(227, 4964, 17);
		}

		public static string String228()
		{
			return StringPool.Cache[228] ?? StringPool.Decode(228, 4981, 25);
		}

		public static string String229()
		{
			return StringPool.Cache[229] ?? StringPool.Decode(229, 5006, 27);
		}

		public static string String230()
		{
			return StringPool.Cache[230] ?? StringPool.Decode(230, 5033, 51);
		}

		public static string String231()
		{
			return StringPool.Cache[231] ?? StringPool.Decode(231, 5084, 27);
		}

		public static string String232()
		{
			return StringPool.Cache[232] ?? StringPool.Decode(232, 5111, 5);
		}

		public static string String233()
		{
			return StringPool.Cache[233] ?? StringPool.Decode(233, 5116, 28);
		}

		public static string String234()
		{
			// 107 bytes at 5144, running to 5250, with String235 picking up at 5251.
			return StringPool.Cache[234] ?? StringPool.Decode(234, 5144, 107);
		}

		public static string String235()
		{
			return StringPool.Cache[235] ?? StringPool.Decode(235, 5251, 25);
		}

		public static string String236()
		{
			return StringPool.Cache[236] ?? StringPool.Decode(236, 5276, 20);
		}

		public static string String237()
		{
			return StringPool.Cache[237] ?? StringPool.Decode(237, 5296, 16);
		}

		public static string String238()
		{
			return StringPool.Cache[238] ?? StringPool.Decode(238, 5312, 26);
		}

		public static string String239()
		{
			return StringPool.Cache[239] ?? StringPool.Decode(239, 5338, 22);
		}

		public static string String240()
		{
			return StringPool.Cache[240] ?? StringPool.Decode(240, 5360, 4);
		}

		public static string String241()
		{
			return StringPool.Cache[241] ?? StringPool.Decode(241, 5364, 30);
		}

		public static string String242()
		{
			return StringPool.Cache[242] ?? StringPool.Decode(242, 5394, 36);
		}

		public static string String243()
		{
			return StringPool.Cache[243] ?? StringPool.Decode(243, 5430, 6);
		}

		public static string String244()
		{
			// 54 bytes from 5436; String245 starts at 5436 + 54 = 5490.
			return StringPool.Cache[244] ?? StringPool.Decode(244, 5436, 54);
		}

		public static string String245()
		{
			return StringPool.Cache[245] ?? StringPool.Decode(245, 5490, 44);
		}

		public static string String246()
		{
			return StringPool.Cache[246] ?? StringPool.Decode(246, 5534, 47);
		}

		public static string String247()
		{
			return StringPool.Cache[247] ?? StringPool.Decode(247, 5581, 43);
		}

		public static string String248()
		{
			return StringPool.Cache[248] ?? StringPool.Decode(248, 5624, 11);
		}

		public static string String249()
		{
			return StringPool.Cache[249] ?? StringPool.Decode(249, 5635, 6);
		}

		public static string String250()
		{
			return StringPool.Cache[250] ?? StringPool.Decode(250, 5641, 11);
		}

		public static string String251()
		{
			return StringPool.Cache[251] ?? StringPool.Decode(251, 5652, 9);
		}

		public static string String252()
		{
			return StringPool.Cache[252] ?? StringPool.Decode(252, 5661, 15);
		}

		public static string String253()
		{
			return StringPool.Cache[253] ?? StringPool.Decode(253, 5676, 13);
		}

		public static string String254()
		{
			return StringPool.Cache[254] ?? StringPool.Decode(254, 5689, 18);
		}

		public static string String255()
		{
			return StringPool.Cache[255] ?? StringPool.Decode(255, 5707, 24);
		}

		public static string String256()
		{
			return StringPool.Cache[256] ?? StringPool.Decode(256, 5731, 25);
		}

		public static string String257()
		{
			return StringPool.Cache[257] ?? StringPool.Decode(257, 5756, 20);
		}

		public static string String258()
		{
			return StringPool.Cache[258] ?? StringPool.Decode(258, 5776, 22);
		}

		public static string String259()
		{
			return StringPool.Cache[259] ?? StringPool.Decode(259, 5798, 17);
		}

		public static string String260()
		{
			// 43 bytes from 5815, ending at 5858 where String261 begins.
			return StringPool.Cache[260] ?? StringPool.Decode(260, 5815, 43);
		}

		public static string String261()
		{
			return StringPool.Cache[261] ?? StringPool.Decode(261, 5858, 26);
		}

		public static string String262()
		{
			return StringPool.Cache[262] ?? StringPool.Decode(262, 5884, 33);
		}

		public static string String263()
		{
			return StringPool.Cache[263] ?? StringPool.Decode(263, 5917, 14);
		}

		public static string String264()
		{
			return StringPool.Cache[264] ?? StringPool.Decode(264, 5931, 17);
		}

		public static string String265()
		{
			return StringPool.Cache[265] ?? StringPool.Decode(265, 5948, 18);
		}

		public static string String266()
		{
			return StringPool.Cache[266] ?? StringPool.Decode(266, 5966, 19);
		}

		public static string String267()
		{
			return StringPool.Cache[267] ?? StringPool.Decode(267, 5985, 9);
		}

		public static string String268()
		{
			// A single byte at 5994. String269 starts right after it, at 5995.
			return StringPool.Cache[268] ?? StringPool.Decode(268, 5994, 1);
		}

		public static string String269()
		{
			return StringPool.Cache[269] ?? StringPool.Decode(269, 5995, 9);
		}

		public static string String270()
		{
			return StringPool.Cache[270] ?? StringPool.Decode(270, 6004, 5);
		}

		public static string String271()
		{
			return StringPool.Cache[271] ?? StringPool.Decode(271, 6009, 9);
		}

		public static string String272()
		{
			return StringPool.Cache[272] ?? StringPool.Decode(272, 6018, 7);
		}

		public static string String273()
		{
			return StringPool.Cache[273] ?? StringPool.Decode(273, 6025, 4);
		}

		public static string String274()
		{
			return StringPool.Cache[274] ?? StringPool.Decode(274, 6029, 9);
		}

		public static string String275()
		{
			return StringPool.Cache[275] ?? StringPool.Decode(275, 6038, 2);
		}

		public static string String276()
		{
			return StringPool.Cache[276] ?? StringPool.Decode(276, 6040, 3);
		}

		public static string String277()
		{
			return StringPool.Cache[277] ?? StringPool.Decode(277, 6043, 3);
		}

		public static string String278()
		{
			// One byte at 6046, directly before String279's two bytes at 6047.
			return StringPool.Cache[278] ?? StringPool.Decode(278, 6046, 1);
		}

		public static string String279()
		{
			return StringPool.Cache[279] ?? StringPool.Decode(279, 6047, 2);
		}

		public static string String280()
		{
			return StringPool.Cache[280] ?? StringPool.Decode(280, 6049, 4);
		}

		public static string String281()
		{
			return StringPool.Cache[281] ?? StringPool.Decode(281, 6053, 12);
		}

		public static string String282()
		{
			return StringPool.Cache[282] ?? StringPool.Decode(282, 6065, 13);
		}

		public static string String283()
		{
			return StringPool.Cache[283] ?? StringPool.Decode(283, 6078, 2);
		}

		public static string String284()
		{
			return StringPool.Cache[284] ?? StringPool.Decode(284, 6080, 2);
		}

		public static string String285()
		{
			// From here on, many slices are only a few bytes long. For these, the cache saves less
			// decoding work than for the long slices above, but it still returns the same instance
			// on repeated calls.
			return StringPool.Cache[285] ?? StringPool.Decode(285, 6082, 4);
		}

		public static string String286()
		{
			return StringPool.Cache[286] ?? StringPool.Decode(286, 6086, 5);
		}

		public static string String287()
		{
			return StringPool.Cache[287] ?? StringPool.Decode(287, 6091, 3);
		}

		public static string String288()
		{
			return StringPool.Cache[288] ?? StringPool.Decode(288, 6094, 3);
		}

		public static string String289()
		{
			return StringPool.Cache[289] ?? StringPool.Decode(289, 6097, 3);
		}

		public static string String290()
		{
			return StringPool.Cache[290] ?? StringPool.Decode(290, 6100, 3);
		}

		public static string String291()
		{
			return StringPool.Cache[291] ?? StringPool.Decode(291, 6103, 4);
		}

		public static string String292()
		{
			return StringPool.Cache[292] ?? StringPool.Decode(292, 6107, 4);
		}

		public static string String293()
		{
			return StringPool.Cache[293] ?? StringPool.Decode(293, 6111, 5);
		}

		public static string String294()
		{
			return StringPool.Cache[294] ?? StringPool.Decode(294, 6116, 9);
		}

		public static string String295()
		{
			return StringPool.Cache[295] ?? StringPool.Decode(295, 6125, 5);
		}

		public static string String296()
		{
			return StringPool.Cache[296] ?? StringPool.Decode(296, 6130, 6);
		}

		public static string String297()
		{
			return StringPool.Cache[297] ?? StringPool.Decode(297, 6136, 8);
		}

		public static string String298()
		{
			return StringPool.Cache[298] ?? StringPool.Decode(298, 6144, 10);
		}

		public static string String299()
		{
			return StringPool.Cache[299] ?? StringPool.Decode(299, 6154, 34);
		}

		public static string String300()
		{
			// 36 bytes at 6188; 6188 + 36 = 6224 matches String301.
			return StringPool.Cache[300] ?? StringPool.Decode(300, 6188, 36);
		}

		public static string String301()
		{
			return StringPool.Cache[301] ?? StringPool.Decode(301, 6224, 38);
		}

		public static string String302()
		{
			return StringPool.Cache[302] ?? StringPool.Decode(302, 6262, 9);
		}

		public static string String303()
		{
			return StringPool.Cache[303] ?? StringPool.Decode(303, 6271, 5);
		}

		public static string String304()
		{
			return StringPool.Cache[304] ?? StringPool.Decode(304, 6276, 1);
		}

		public static string String305()
		{
			return StringPool.Cache[305] ?? StringPool.Decode(305, 6277, 2);
		}

		public static string String306()
		{
			return StringPool.Cache[306] ?? StringPool.Decode(306, 6279, 2);
		}

		public static string String307()
		{
			return StringPool.Cache[307] ?? StringPool.Decode(307, 6281, 1);
		}

		public static string String308()
		{
			return StringPool.Cache[308] ?? StringPool.Decode(308, 6282, 45);
		}

		public static string String309()
		{
			return StringPool.Cache[309] ?? StringPool.Decode(309, 6327, 49);
		}

		public static string String310()
		{
			// 84 bytes from 6376; String311 starts at 6376 + 84 = 6460.
			return StringPool.Cache[310] ?? StringPool.Decode(310, 6376, 84);
		}

		public static string String311()
		{
			return StringPool.Cache[311] ?? StringPool.Decode(311, 6460, 5);
		}

		public static string String312()
		{
			return StringPool.Cache[312] ?? StringPool.Decode(312, 6465, 1);
		}

		public static string String313()
		{
			return StringPool.Cache[313] ?? StringPool.Decode(313, 6466, 2);
		}

		public static string String314()
		{
			return StringPool.Cache[314] ?? StringPool.Decode(314, 6468, 3);
		}

		public static string String315()
		{
			return StringPool.Cache[315] ?? StringPool.Decode(315, 6471, 2);
		}

		public static string String316()
		{
			return StringPool.Cache[316] ?? StringPool.Decode(316, 6473, 1);
		}

		public static string String317()
		{
			return StringPool.Cache[317] ?? StringPool.Decode(317, 6474, 1);
		}

		public static string String318()
		{
			return StringPool.Cache[318] ?? StringPool.Decode(318, 6475, 6);
		}

		public static string String319()
		{
			return StringPool.Cache[319] ?? StringPool.Decode(319, 6481, 5);
		}

		public static string String320()
		{
			return StringPool.Cache[320] ?? StringPool.Decode(320, 6486, 3);
		}

		public static string String321()
		{
			return StringPool.Cache[321] ?? StringPool.Decode(321, 6489, 4);
		}

		public static string String322()
		{
			// First of nine two-byte slices in a row, at 6493, 6495 and so on up to String330 at
			// 6509, then String331 at 6509 + 2 = 6511. Two UTF-8 bytes can decode to a single
			// character or to two, so these strings need not be the same length.
			return StringPool.Cache[322] ?? StringPool.Decode(322, 6493, 2);
		}

		public static string String323()
		{
			return StringPool.Cache[323] ?? StringPool.Decode(323, 6495, 2);
		}

		public static string String324()
		{
			return StringPool.Cache[324] ?? StringPool.Decode(324, 6497, 2);
		}

		public static string String325()
		{
			return StringPool.Cache[325] ?? StringPool.Decode(325, 6499, 2);
		}

		public static string String326()
		{
			return StringPool.Cache[326] ?? StringPool.Decode(326, 6501, 2);
		}

		public static string String327()
		{
			return StringPool.Cache[327] ?? StringPool.Decode(327, 6503, 2);
		}

		public static string String328()
		{
			return StringPool.Cache[328] ?? StringPool.Decode(328, 6505, 2);
		}

		public static string String329()
		{
			return StringPool.Cache[329] ?? StringPool.Decode(329, 6507, 2);
		}

		public static string String330()
		{
			return StringPool.Cache[330] ?? StringPool.Decode(330, 6509, 2);
		}

		public static string String331()
		{
			return StringPool.Cache[331] ?? StringPool.Decode(331, 6511, 3);
		}

		public static string String332()
		{
			return StringPool.Cache[332] ?? StringPool.Decode(332, 6514, 3);
		}

		public static string String333()
		{
			return StringPool.Cache[333] ?? StringPool.Decode(333, 6517, 3);
		}

		public static string String334()
		{
			return StringPool.Cache[334] ?? StringPool.Decode(334, 6520, 2);
		}

		public static string String335()
		{
			// One byte at 6522, and String336 takes the next single byte at 6523.
			return StringPool.Cache[335] ?? StringPool.Decode(335, 6522, 1);
		}

		public static string String336()
		{
			return StringPool.Cache[336] ?? StringPool.Decode(336, 6523, 1);
		}

		public static string String337()
		{
			return StringPool.Cache[337] ?? StringPool.Decode(337, 6524, 4);
		}

		public static string String338()
		{
			// 96 bytes from 6528 to 6623; String339 begins at 6624.
			return StringPool.Cache[338] ?? StringPool.Decode(338, 6528, 96);
		}

		public static string String339()
		{
			return StringPool.Cache[339] ?? StringPool.Decode(339, 6624, 49);
		}

		public static string String340()
		{
			return StringPool.Cache[340] ?? StringPool.Decode(340, 6673, 20);
		}

		public static string String341()
		{
			return StringPool.Cache[341] ?? StringPool.Decode(341, 6693, 4);
		}

		public static string String342()
		{
			return StringPool.Cache[342] ?? StringPool.Decode(342, 6697, 2);
		}

		public static string String343()
		{
			return StringPool.Cache[343] ?? StringPool.Decode(343, 6699, 2);
		}

		public static string String344()
		{
			return StringPool.Cache[344] ?? StringPool.Decode(344, 6701, 2);
		}

		public static string String345()
		{
			return StringPool.Cache[345] ?? StringPool.Decode(345, 6703, 3);
		}

		public static string String346()
		{
			return StringPool.Cache[346] ?? StringPool.Decode(346, 6706, 3);
		}

		public static string String347()
		{
			// First of three 12-byte slices at 6709, 6721 and 6733.
			return StringPool.Cache[347] ?? StringPool.Decode(347, 6709, 12);
		}

		public static string String348()
		{
			return StringPool.Cache[348] ?? StringPool.Decode(348, 6721, 12);
		}

		/// <summary>
		/// The last slot and the last slice: index 349, bytes 6733 through 6744. An accessor added
		/// after this one would use slot 350 and offset 6745. Cache would then need 351 entries,
		/// and Data would need to grow by the new slice's length.
		/// </summary>
		public static string String349()
		{
			// Reading slot 349 requires Cache to have at least 350 entries. Decoding bytes 6733
			// through 6744 requires Data to have at least 6745 bytes, or GetString throws.
			return StringPool.Cache[349] ?? StringPool.Decode(349, 6733, 12);
		}
	}
}
