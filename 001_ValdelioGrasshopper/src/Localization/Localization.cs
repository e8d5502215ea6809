/*
 * Exposes a numbered run of string accessors, StringAt2052 through StringAt2202, on the partial
 * StringTable class. Each accessor first reads the shared Cache at its own number and returns that
 * entry when it is non-null. Only when the slot yields null does it call DecodeAndCache with the
 * same number and a pair of integers, returning whatever comes back. The integer pairs run end to
 * end: each call's second argument equals the previous call's second plus third, so together they
 * cover 68860 up to 75215 with no gap or overlap.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Collections;
using Grasshopper.Kernel;

#pragma warning disable

namespace Localization
{
    internal partial class StringTable
    {
        /// <summary>
        /// StringAt2052 opens the run, and its pair (68860, 2) has the lowest second argument, so
        /// every later span lies above 68860.
        /// </summary>
        public static string StringAt2052()
        {
            // The right side of ?? runs only when Cache[2052] is null, so a filled slot is
            // returned without calling DecodeAndCache; the first argument repeats the index 2052,
            // just as every accessor repeats its own number.
            return Cache[2052] ?? DecodeAndCache(2052, 68860, 2);
        }
        public static string StringAt2053()
        {
            // Span arithmetic: StringAt2052 ends at 68860 + 2 = 68862, exactly this call's second
            // argument, and 68862 + 74 = 68936 is where StringAt2054 begins.
            return Cache[2053] ?? DecodeAndCache(2053, 68862, 74);
        }
        public static string StringAt2054()
        {
            return Cache[2054] ?? DecodeAndCache(2054, 68936, 2);
        }
        public static string StringAt2055()
        {
            // Short and long spans alternate here: 68938 + 48 = 68986, after which StringAt2056
            // takes 68986 to 68988.
            return Cache[2055] ?? DecodeAndCache(2055, 68938, 48);
        }
        public static string StringAt2056()
        {
            return Cache[2056] ?? DecodeAndCache(2056, 68986, 2);
        }
        public static string StringAt2057()
        {
            return Cache[2057] ?? DecodeAndCache(2057, 68988, 46);
        }
        public static string StringAt2058()
        {
            // 69034 + 103 = 69137, the start passed by StringAt2059, so the two spans meet with
            // nothing between them.
            return Cache[2058] ?? DecodeAndCache(2058, 69034, 103);
        }
        public static string StringAt2059()
        {
            return Cache[2059] ?? DecodeAndCache(2059, 69137, 13);
        }
        public static string StringAt2060()
        {
            return Cache[2060] ?? DecodeAndCache(2060, 69150, 6);
        }
        public static string StringAt2061()
        {
            return Cache[2061] ?? DecodeAndCache(2061, 69156, 5);
        }
        public static string StringAt2062()
        {
            // The chain holds only while each second argument equals the prior second plus third;
            // here 69161 + 50 = 69211, the value StringAt2063 passes.
            return Cache[2062] ?? DecodeAndCache(2062, 69161, 50);
        }
        public static string StringAt2063()
        {
            return Cache[2063] ?? DecodeAndCache(2063, 69211, 36);
        }
        public static string StringAt2064()
        {
            return Cache[2064] ?? DecodeAndCache(2064, 69247, 13);
        }
        public static string StringAt2065()
        {
            return Cache[2065] ?? DecodeAndCache(2065, 69260, 6);
        }
        public static string StringAt2066()
        {
            // 69266 + 14 = 69280, the start of StringAt2067.
            return Cache[2066] ?? DecodeAndCache(2066, 69266, 14);
        }
        public static string StringAt2067()
        {
            return Cache[2067] ?? DecodeAndCache(2067, 69280, 11);
        }
        public static string StringAt2068()
        {
            return Cache[2068] ?? DecodeAndCache(2068, 69291, 2);
        }
        public static string StringAt2069()
        {
            return Cache[2069] ?? DecodeAndCache(2069, 69293, 22);
        }
        public static string StringAt2070()
        {
            return Cache[2070] ?? DecodeAndCache(2070, 69315, 11);
        }
        public static string StringAt2071()
        {
            // 69326 + 20 = 69346, which StringAt2072 uses as its second argument.
            return Cache[2071] ?? DecodeAndCache(2071, 69326, 20);
        }
        public static string StringAt2072()
        {
            return Cache[2072] ?? DecodeAndCache(2072, 69346, 13);
        }
        public static string StringAt2073()
        {
            return Cache[2073] ?? DecodeAndCache(2073, 69359, 29);
        }
        public static string StringAt2074()
        {
            return Cache[2074] ?? DecodeAndCache(2074, 69388, 10);
        }
        public static string StringAt2075()
        {
            return Cache[2075] ?? DecodeAndCache(2075, 69398, 5);
        }
        public static string StringAt2076()
        {
            // 69403 + 100 = 69503, which StringAt2077 passes as its second argument.
            return Cache[2076] ?? DecodeAndCache(2076, 69403, 100);
        }
        public static string StringAt2077()
        {
            return Cache[2077] ?? DecodeAndCache(2077, 69503, 36);
        }
        public static string StringAt2078()
        {
            return Cache[2078] ?? DecodeAndCache(2078, 69539, 14);
        }
        public static string StringAt2079()
        {
            return Cache[2079] ?? DecodeAndCache(2079, 69553, 12);
        }
        public static string StringAt2080()
        {
            return Cache[2080] ?? DecodeAndCache(2080, 69565, 14);
        }
        public static string StringAt2081()
        {
            return Cache[2081] ?? DecodeAndCache(2081, 69579, 7);
        }
        public static string StringAt2082()
        {
            // StringAt2082 and StringAt2083 both pass 11 as the third argument, so their starts
            // step from 69586 to 69597 and then to 69608.
            return Cache[2082] ?? DecodeAndCache(2082, 69586, 11);
        }
        public static string StringAt2083()
        {
            return Cache[2083] ?? DecodeAndCache(2083, 69597, 11);
        }
        public static string StringAt2084()
        {
            return Cache[2084] ?? DecodeAndCache(2084, 69608, 13);
        }
        public static string StringAt2085()
        {
            return Cache[2085] ?? DecodeAndCache(2085, 69621, 14);
        }
        public static string StringAt2086()
        {
            return Cache[2086] ?? DecodeAndCache(2086, 69635, 9);
        }
        /// <summary>
        /// StringAt2087 passes the largest third argument in the run, 332, so 69644 + 332 = 69976,
        /// the start of StringAt2088.
        /// </summary>
        public static string StringAt2087()
        {
            return Cache[2087] ?? DecodeAndCache(2087, 69644, 332);
        }
        public static string StringAt2088()
        {
            return Cache[2088] ?? DecodeAndCache(2088, 69976, 36);
        }
        public static string StringAt2089()
        {
            return Cache[2089] ?? DecodeAndCache(2089, 70012, 18);
        }
        public static string StringAt2090()
        {
            return Cache[2090] ?? DecodeAndCache(2090, 70030, 16);
        }
        public static string StringAt2091()
        {
            return Cache[2091] ?? DecodeAndCache(2091, 70046, 13);
        }
        public static string StringAt2092()
        {
            return Cache[2092] ?? DecodeAndCache(2092, 70059, 4);
        }
        public static string StringAt2093()
        {
            // 70063 + 91 = 70154, the start of StringAt2094.
            return Cache[2093] ?? DecodeAndCache(2093, 70063, 91);
        }
        public static string StringAt2094()
        {
            return Cache[2094] ?? DecodeAndCache(2094, 70154, 17);
        }
        public static string StringAt2095()
        {
            return Cache[2095] ?? DecodeAndCache(2095, 70171, 127);
        }
        public static string StringAt2096()
        {
            return Cache[2096] ?? DecodeAndCache(2096, 70298, 17);
        }
        public static string StringAt2097()
        {
            // 70315 + 119 = 70434, the second argument of StringAt2098.
            return Cache[2097] ?? DecodeAndCache(2097, 70315, 119);
        }
        public static string StringAt2098()
        {
            return Cache[2098] ?? DecodeAndCache(2098, 70434, 10);
        }
        public static string StringAt2099()
        {
            return Cache[2099] ?? DecodeAndCache(2099, 70444, 167);
        }
        public static string StringAt2100()
        {
            return Cache[2100] ?? DecodeAndCache(2100, 70611, 7);
        }
        public static string StringAt2101()
        {
            // 70618 + 240 = 70858, the start of StringAt2102.
            return Cache[2101] ?? DecodeAndCache(2101, 70618, 240);
        }
        public static string StringAt2102()
        {
            return Cache[2102] ?? DecodeAndCache(2102, 70858, 17);
        }
        public static string StringAt2103()
        {
            return Cache[2103] ?? DecodeAndCache(2103, 70875, 2);
        }
        public static string StringAt2104()
        {
            return Cache[2104] ?? DecodeAndCache(2104, 70877, 165);
        }
        public static string StringAt2105()
        {
            return Cache[2105] ?? DecodeAndCache(2105, 71042, 10);
        }
        public static string StringAt2106()
        {
            return Cache[2106] ?? DecodeAndCache(2106, 71052, 2);
        }
        public static string StringAt2107()
        {
            // 71054 + 191 = 71245, the start passed by StringAt2108.
            return Cache[2107] ?? DecodeAndCache(2107, 71054, 191);
        }
        public static string StringAt2108()
        {
            return Cache[2108] ?? DecodeAndCache(2108, 71245, 100);
        }
        public static string StringAt2109()
        {
            return Cache[2109] ?? DecodeAndCache(2109, 71345, 103);
        }
        public static string StringAt2110()
        {
            return Cache[2110] ?? DecodeAndCache(2110, 71448, 11);
        }
        public static string StringAt2111()
        {
            return Cache[2111] ?? DecodeAndCache(2111, 71459, 43);
        }
        public static string StringAt2112()
        {
            return Cache[2112] ?? DecodeAndCache(2112, 71502, 20);
        }
        public static string StringAt2113()
        {
            // 71522 + 71 = 71593, which StringAt2114 takes as its second argument.
            return Cache[2113] ?? DecodeAndCache(2113, 71522, 71);
        }
        public static string StringAt2114()
        {
            return Cache[2114] ?? DecodeAndCache(2114, 71593, 21);
        }
        public static string StringAt2115()
        {
            return Cache[2115] ?? DecodeAndCache(2115, 71614, 31);
        }
        public static string StringAt2116()
        {
            return Cache[2116] ?? DecodeAndCache(2116, 71645, 22);
        }
        public static string StringAt2117()
        {
            return Cache[2117] ?? DecodeAndCache(2117, 71667, 25);
        }
        public static string StringAt2118()
        {
            return Cache[2118] ?? DecodeAndCache(2118, 71692, 24);
        }
        public static string StringAt2119()
        {
            // 71716 + 10 = 71726, the start of StringAt2120.
            return Cache[2119] ?? DecodeAndCache(2119, 71716, 10);
        }
        public static string StringAt2120()
        {
            return Cache[2120] ?? DecodeAndCache(2120, 71726, 11);
        }
        public static string StringAt2121()
        {
            return Cache[2121] ?? DecodeAndCache(2121, 71737, 8);
        }
        public static string StringAt2122()
        {
            return Cache[2122] ?? DecodeAndCache(2122, 71745, 11);
        }
        public static string StringAt2123()
        {
            return Cache[2123] ?? DecodeAndCache(2123, 71756, 11);
        }
        public static string StringAt2124()
        {
            return Cache[2124] ?? DecodeAndCache(2124, 71767, 10);
        }
        public static string StringAt2125()
        {
            // 71777 + 12 = 71789, the start of StringAt2126.
            return Cache[2125] ?? DecodeAndCache(2125, 71777, 12);
        }
        public static string StringAt2126()
        {
            return Cache[2126] ?? DecodeAndCache(2126, 71789, 6);
        }
        public static string StringAt2127()
        {
            return Cache[2127] ?? DecodeAndCache(2127, 71795, 14);
        }
        public static string StringAt2128()
        {
            return Cache[2128] ?? DecodeAndCache(2128, 71809, 14);
        }
        public static string StringAt2129()
        {
            // A third argument of 3: 71823 + 3 = 71826, where StringAt2130 begins.
            return Cache[2129] ?? DecodeAndCache(2129, 71823, 3);
        }
        public static string StringAt2130()
        {
            return Cache[2130] ?? DecodeAndCache(2130, 71826, 13);
        }
        public static string StringAt2131()
        {
            return Cache[2131] ?? DecodeAndCache(2131, 71839, 7);
        }
        public static string StringAt2132()
        {
            return Cache[2132] ?? DecodeAndCache(2132, 71846, 10);
        }
        public static string StringAt2133()
        {
            return Cache[2133] ?? DecodeAndCache(2133, 71856, 21);
        }
        public static string StringAt2134()
        {
            return Cache[2134] ?? DecodeAndCache(2134, 71877, 7);
        }
        public static string StringAt2135()
        {
            // 71884 + 178 = 72062, the start of StringAt2136.
            return Cache[2135] ?? DecodeAndCache(2135, 71884, 178);
        }
        public static string StringAt2136()
        {
            return Cache[2136] ?? DecodeAndCache(2136, 72062, 36);
        }
        public static string StringAt2137()
        {
            return Cache[2137] ?? DecodeAndCache(2137, 72098, 25);
        }
        public static string StringAt2138()
        {
            return Cache[2138] ?? DecodeAndCache(2138, 72123, 4);
        }
        public static string StringAt2139()
        {
            return Cache[2139] ?? DecodeAndCache(2139, 72127, 15);
        }
        public static string StringAt2140()
        {
            return Cache[2140] ?? DecodeAndCache(2140, 72142, 58);
        }
        public static string StringAt2141()
        {
            // 72200 + 68 = 72268, the start of StringAt2142.
            return Cache[2141] ?? DecodeAndCache(2141, 72200, 68);
        }
        public static string StringAt2142()
        {
            return Cache[2142] ?? DecodeAndCache(2142, 72268, 5);
        }
        public static string StringAt2143()
        {
            return Cache[2143] ?? DecodeAndCache(2143, 72273, 57);
        }
        public static string StringAt2144()
        {
            return Cache[2144] ?? DecodeAndCache(2144, 72330, 7);
        }
        public static string StringAt2145()
        {
            // 72337 + 119 = 72456; StringAt2097 also passes 119 but from 70315, so an equal third
            // argument does not mean an equal span.
            return Cache[2145] ?? DecodeAndCache(2145, 72337, 119);
        }
        public static string StringAt2146()
        {
            return Cache[2146] ?? DecodeAndCache(2146, 72456, 5);
        }
        public static string StringAt2147()
        {
            return Cache[2147] ?? DecodeAndCache(2147, 72461, 7);
        }
        public static string StringAt2148()
        {
            return Cache[2148] ?? DecodeAndCache(2148, 72468, 8);
        }
        public static string StringAt2149()
        {
            return Cache[2149] ?? DecodeAndCache(2149, 72476, 13);
        }
        public static string StringAt2150()
        {
            return Cache[2150] ?? DecodeAndCache(2150, 72489, 6);
        }
        public static string StringAt2151()
        {
            // 282 is the second largest third argument in the run: 72495 + 282 = 72777, the start
            // of StringAt2152.
            return Cache[2151] ?? DecodeAndCache(2151, 72495, 282);
        }
        public static string StringAt2152()
        {
            return Cache[2152] ?? DecodeAndCache(2152, 72777, 36);
        }
        public static string StringAt2153()
        {
            return Cache[2153] ?? DecodeAndCache(2153, 72813, 10);
        }
        public static string StringAt2154()
        {
            return Cache[2154] ?? DecodeAndCache(2154, 72823, 2);
        }
        public static string StringAt2155()
        {
            return Cache[2155] ?? DecodeAndCache(2155, 72825, 16);
        }
        public static string StringAt2156()
        {
            // 72841 + 135 = 72976, the start of StringAt2157.
            return Cache[2156] ?? DecodeAndCache(2156, 72841, 135);
        }
        public static string StringAt2157()
        {
            return Cache[2157] ?? DecodeAndCache(2157, 72976, 16);
        }
        public static string StringAt2158()
        {
            return Cache[2158] ?? DecodeAndCache(2158, 72992, 149);
        }
        public static string StringAt2159()
        {
            return Cache[2159] ?? DecodeAndCache(2159, 73141, 16);
        }
        public static string StringAt2160()
        {
            // 73157 + 145 = 73302, the start of StringAt2161.
            return Cache[2160] ?? DecodeAndCache(2160, 73157, 145);
        }
        public static string StringAt2161()
        {
            return Cache[2161] ?? DecodeAndCache(2161, 73302, 4);
        }
        public static string StringAt2162()
        {
            return Cache[2162] ?? DecodeAndCache(2162, 73306, 2);
        }
        public static string StringAt2163()
        {
            return Cache[2163] ?? DecodeAndCache(2163, 73308, 34);
        }
        public static string StringAt2164()
        {
            // 73342 + 208 = 73550, the second argument of StringAt2165.
            return Cache[2164] ?? DecodeAndCache(2164, 73342, 208);
        }
        public static string StringAt2165()
        {
            return Cache[2165] ?? DecodeAndCache(2165, 73550, 10);
        }
        public static string StringAt2166()
        {
            return Cache[2166] ?? DecodeAndCache(2166, 73560, 108);
        }
        public static string StringAt2167()
        {
            // 73668 + 255 = 73923, the start passed by StringAt2168.
            return Cache[2167] ?? DecodeAndCache(2167, 73668, 255);
        }
        public static string StringAt2168()
        {
            return Cache[2168] ?? DecodeAndCache(2168, 73923, 5);
        }
        /// <summary>
        /// StringAt2169 has the smallest third argument in the run, 1, so its span covers only
        /// 73928, and StringAt2170 starts at 73929.
        /// </summary>
        public static string StringAt2169()
        {
            return Cache[2169] ?? DecodeAndCache(2169, 73928, 1);
        }
        public static string StringAt2170()
        {
            return Cache[2170] ?? DecodeAndCache(2170, 73929, 45);
        }
        public static string StringAt2171()
        {
            return Cache[2171] ?? DecodeAndCache(2171, 73974, 159);
        }
        public static string StringAt2172()
        {
            // 74133 + 231 = 74364, the start of StringAt2173.
            return Cache[2172] ?? DecodeAndCache(2172, 74133, 231);
        }
        public static string StringAt2173()
        {
            return Cache[2173] ?? DecodeAndCache(2173, 74364, 165);
        }
        public static string StringAt2174()
        {
            return Cache[2174] ?? DecodeAndCache(2174, 74529, 141);
        }
        public static string StringAt2175()
        {
            // 74670 + 100 = 74770, the start of StringAt2176.
            return Cache[2175] ?? DecodeAndCache(2175, 74670, 100);
        }
        public static string StringAt2176()
        {
            return Cache[2176] ?? DecodeAndCache(2176, 74770, 15);
        }

        public static string StringAt2177()
        {
            return Cache[2177] ?? DecodeAndCache(2177, 74785, 22);
        }

        public static string StringAt2178()
        {
            // 74807 + 84 = 74891, the start of StringAt2179.
            return Cache[2178] ?? DecodeAndCache(2178, 74807, 84);
        }

        public static string StringAt2179()
        {
            return Cache[2179] ?? DecodeAndCache(2179, 74891, 20);
        }

        public static string StringAt2180()
        {
            return Cache[2180] ?? DecodeAndCache(2180, 74911, 26);
        }

        public static string StringAt2181()
        {
            return Cache[2181] ?? DecodeAndCache(2181, 74937, 18);
        }

        public static string StringAt2182()
        {
            return Cache[2182] ?? DecodeAndCache(2182, 74955, 7);
        }

        public static string StringAt2183()
        {
            // 74962 + 41 = 75003, taken by StringAt2184.
            return Cache[2183] ?? DecodeAndCache(2183, 74962, 41);
        }

        public static string StringAt2184()
        {
            return Cache[2184] ?? DecodeAndCache(2184, 75003, 5);
        }

        public static string StringAt2185()
        {
            return Cache[2185] ?? DecodeAndCache(2185, 75008, 13);
        }

        public static string StringAt2186()
        {
            return Cache[2186] ?? DecodeAndCache(2186, 75021, 13);
        }

        public static string StringAt2187()
        {
            return Cache[2187] ?? DecodeAndCache(2187, 75034, 33);
        }

        public static string StringAt2188()
        {
            // 75067 + 76 = 75143, the start of StringAt2189.
            return Cache[2188] ?? DecodeAndCache(2188, 75067, 76);
        }

        /// <summary>
        /// From StringAt2189 to StringAt2201, every third argument lies between 2 and 9, so these
        /// spans advance from 75143 to 75196 in small steps.
        /// </summary>
        public static string StringAt2189()
        {
            return Cache[2189] ?? DecodeAndCache(2189, 75143, 2);
        }

        public static string StringAt2190()
        {
            return Cache[2190] ?? DecodeAndCache(2190, 75145, 3);
        }

        public static string StringAt2191()
        {
            return Cache[2191] ?? DecodeAndCache(2191, 75148, 5);
        }

        public static string StringAt2192()
        {
            return Cache[2192] ?? DecodeAndCache(2192, 75153, 9);
        }

        public static string StringAt2193()
        {
            return Cache[2193] ?? DecodeAndCache(2193, 75162, 4);
        }

        public static string StringAt2194()
        {
            return Cache[2194] ?? DecodeAndCache(2194, 75166, 4);
        }

        public static string StringAt2195()
        {
            // 75170 + 2 = 75172, the start of StringAt2196.
            return Cache[2195] ?? DecodeAndCache(2195, 75170, 2);
        }

        public static string StringAt2196()
        {
            return Cache[2196] ?? DecodeAndCache(2196, 75172, 4);
        }

        public static string StringAt2197()
        {
            return Cache[2197] ?? DecodeAndCache(2197, 75176, 4);
        }

        public static string StringAt2198()
        {
            return Cache[2198] ?? DecodeAndCache(2198, 75180, 3);
        }

        public static string StringAt2199()
        {
            // 75183 + 7 = 75190, where StringAt2199 hands off to StringAt2200.
            return Cache[2199] ?? DecodeAndCache(2199, 75183, 7);
        }

        public static string StringAt2200()
        {
            return Cache[2200] ?? DecodeAndCache(2200, 75190, 3);
        }

        public static string StringAt2201()
        {
            return Cache[2201] ?? DecodeAndCache(2201, 75193, 3);
        }

        /// <summary>
        /// StringAt2202 closes the run: 75196 + 19 = 75215 is the highest end any call reaches, and
        /// the accessors number 151, from 2052 to 2202.
        /// </summary>
        public static string StringAt2202()
        {
            // The Cache index, the method name and DecodeAndCache's first argument all carry 2202,
            // matching the pattern of the rest of the run.
            return Cache[2202] ?? DecodeAndCache(2202, 75196, 19);
        }


    }
}
