/*
 * Holds texts 2052 to 2202 as one UTF-8 byte array and turns them into strings on demand, keeping
 * each result in a static array of 2203 slots. At type initialization the literals are joined in
 * array order and encoded once, so each entry's bytes follow directly after the previous entry's
 * bytes. Positions are counted on an absolute scale, and the array's first byte sits at BlobOffset
 * on that scale. DecodeAndCache ties the parts together: it maps a caller's absolute offset onto
 * the array, decodes the given byte count and keeps the string. A slot holds null until a text is
 * stored in it.
 */
#pragma warning disable

namespace Localization
{
    internal partial class StringTable
    {
        /// <summary>Decoded texts by index; filled on first use.</summary>
        private static readonly string[] Cache = new string[2203];

        /// <summary>Byte offset in <see cref="Blob"/> of its first text (index 2052).</summary>
        private const int BlobOffset = 68860;

        /// <summary>The UTF-8 texts of entries 2052-2202, one after another, each at the offset and with the byte length its accessor gives.</summary>
        private static readonly byte[] Blob = System.Text.Encoding.UTF8.GetBytes(string.Concat(new[]
        {
            "Un", // 2052
            "Unused entry 2053. Unused entry 2053. Unused entry 2053. Unused entry 2053", // 2053
            "Un", // 2054
            "Unused entry 2055. Unused entry 2055. Unused ent", // 2055
            "Un", // 2056
            "Unused entry 2057. Unused entry 2057. Unused e", // 2057
            "Unused entry 2058. Unused entry 2058. Unused entry 2058. Unused entry 2058. Unused entry 2058. Unused e", // 2058
            "Unused entry ", // 2059
            "Unused", // 2060
            "Unuse", // 2061
            "Unused entry 2062. Unused entry 2062. Unused entry", // 2062
            "4e81d2c6-7a59-4b30-9f1e-d3c6a8b25e17", // 2063
            "Unused entry ", // 2064
            "Unused", // 2065
            "Unused entry 2", // 2066
            "Unused entr", // 2067
            "Un", // 2068
            "Unused entry 2069. Unu", // 2069
            "Unused entr", // 2070
            "Unused entry 2071. U", // 2071
            "Unused entry ", // 2072
            "Unused entry 2073. Unused ent", // 2073
            "Unused ent", // 2074
            "Unuse", // 2075
            "Unused entry 2076. Unused entry 2076. Unused entry 2076. Unused entry 2076. Unused entry 2076. Unuse", // 2076
            "a5d3f9b8-1e62-4c7a-b4d0-6f2e8c1a9b35", // 2077
            "Unused entry 2", // 2078
            "Unused entry", // 2079
            "Unused entry 2", // 2080
            "Unused ", // 2081
            "Unused entr", // 2082
            "Unused entr", // 2083
            "Unused entry ", // 2084
            "Constrain Mesh", // 2085
            "ConstMesh", // 2086
            "Remeshes input meshes so that their faces follow constraint curves and pass through the constraint points. Patches touched by a constraint are rebuilt, the rest are kept as they are. It runs in the background; the Refinement and Falloff sliders on the component set how finely and how far around the constraints the mesh is refined.", // 2087
            "8d4e2b71-5c3a-4f96-a0d8-1e7b9c264f53", // 2088
            "constrain_mesh.png", // 2089
            "StoredRefinement", // 2090
            "BlendStrength", // 2091
            "Mesh", // 2092
            "Meshes to remesh: Rhino meshes, or else shell assignments whose surface is given as a mesh.", // 2093
            "Constraint Curves", // 2094
            "Curves the remeshed faces must follow: the mesh gets vertices along every curve and edges along each of its segments. Optional.", // 2095
            "Constraint Points", // 2096
            "Points that the remeshed faces must pass through: each point becomes one vertex of the mesh patch it lies on. Optional.", // 2097
            "Refinement", // 2098
            "How finely the mesh is refined along the constraints, from 0 (none) to 20 (finest). When nothing is wired in, the value of the slider on the component is used instead.", // 2099
            "Falloff", // 2100
            "How far around the constraints the refinement reaches, from 0 (only the faces a constraint touches) to 2 (twice the local face size further out). If nothing is wired in here, the value of the Falloff slider on the component is used instead.", // 2101
            "Preserve Boundary", // 2102
            "PB", // 2103
            "When true, the vertices on the naked boundary of each input mesh stay exactly where they are, so that the neighbouring meshes still meet edge to edge afterwards too.", // 2104
            "Patch Size", // 2105
            "PS", // 2106
            "Smallest number of faces a patch must have to be remeshed on its own; smaller patches around a constraint are first merged with their neighbours. Default 4 faces. Use 1 to remesh every patch.", // 2107
            "Distance within which a curve or a point counts as lying on the mesh. 0 uses the document tolerance.", // 2108
            "Remeshed meshes, one per input mesh, with vertices on every constraint point and edges along the curve.", // 2109
            "Naked Edges", // 2110
            "Naked edges of the remeshed meshes, joined.", // 2111
            "Meshing stage report", // 2112
            "An input cannot be read as a mesh or a shell assignment; it is skipped.", // 2113
            "No mesh faces to use.", // 2114
            "Constraining produced no faces.", // 2115
            "Collecting surfaces…", // 2116
            "Collecting naked edges…", // 2117
            " patches were remeshed, ", // 2118
            " unchanged", // 2119
            " elements (", // 2120
            " quads, ", // 2121
            " triangles)", // 2122
            "Density is ", // 2123
            ", res. is ", // 2124
            ", tolerance ", // 2125
            "0.####", // 2126
            "Stage timings:", // 2127
            "Surface mesh: ", // 2128
            " ms", // 2129
            "Naked edges: ", // 2130
            "Total: ", // 2131
            " faces in ", // 2132
            "Cull Duplicate Points", // 2133
            "CullPts", // 2134
            "Removes duplicate points: points closer than the tolerance become one point. The mode picks the point that stands for each group: the first one, the average, or the dominant one.", // 2135
            "c2a7e5f4-9b13-4d8e-86f1-5a0b3d7c9e24", // 2136
            "cull_duplicate_points.png", // 2137
            "Mode", // 2138
            "Points to cull.", // 2139
            "Two points closer than this distance merge into one point.", // 2140
            "The remaining points: one for each group of coincident input points.", // 2141
            "Count", // 2142
            "The number of input points merged into each output point.", // 2143
            "Indices", // 2144
            "Indices of the input points that merged into each remaining point: one branch for each output point, in the same order.", // 2145
            "First", // 2146
            "Average", // 2147
            "Dominant", // 2148
            "Unused entry ", // 2149
            "Unused", // 2150
            "Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 2151. Unused entry 215", // 2151
            "f17b4c2e-8d95-4a63-b2e1-09c7d5a4e6f8", // 2152
            "Unused ent", // 2153
            "Un", // 2154
            "Unused entry 215", // 2155
            "Unused entry 2156. Unused entry 2156. Unused entry 2156. Unused entry 2156. Unused entry 2156. Unused entry 2156. Unused entry 2156. Un", // 2156
            "Unused entry 215", // 2157
            "Unused entry 2158. Unused entry 2158. Unused entry 2158. Unused entry 2158. Unused entry 2158. Unused entry 2158. Unused entry 2158. Unused entry 215", // 2158
            "Unused entry 215", // 2159
            "Unused entry 2160. Unused entry 2160. Unused entry 2160. Unused entry 2160. Unused entry 2160. Unused entry 2160. Unused entry 2160. Unused entry", // 2160
            "Unus", // 2161
            "Un", // 2162
            "Unused entry 2163. Unused entry 21", // 2163
            "Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164. Unused entry 2164.", // 2164
            "Unused ent", // 2165
            "Unused entry 2166. Unused entry 2166. Unused entry 2166. Unused entry 2166. Unused entry 2166. Unused entry ", // 2166
            "Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused entry 2167. Unused e", // 2167
            "Unuse", // 2168
            "U", // 2169
            "Unused entry 2170. Unused entry 2170. Unused ", // 2170
            "Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused entry 2171. Unused ", // 2171
            "Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unused entry 2172. Unu", // 2172
            "Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry 2173. Unused entry ", // 2173
            "Unused entry 2174. Unused entry 2174. Unused entry 2174. Unused entry 2174. Unused entry 2174. Unused entry 2174. Unused entry 2174. Unused e", // 2174
            "Unused entry 2175. Unused entry 2175. Unused entry 2175. Unused entry 2175. Unused entry 2175. Unuse", // 2175
            "Unused entry 21", // 2176
            "Unused entry 2177. Unu", // 2177
            "Unused entry 2178. Unused entry 2178. Unused entry 2178. Unused entry 2178. Unused e", // 2178
            "Unused entry 2179. U", // 2179
            "Unused entry 2180. Unused ", // 2180
            "Unused entry 2181.", // 2181
            "Unused ", // 2182
            "Unused entry 2183. Unused entry 2183. Unu", // 2183
            "Unuse", // 2184
            "Unused entry ", // 2185
            "Unused entry ", // 2186
            "mailto:info@valdelio-software.com", // 2187
            "mailto:support@valdelio-software.com?subject=Valdelio%20Grasshopper%20plugin", // 2188
            "Wg", // 2189
            "Unu", // 2190
            "Unuse", // 2191
            "Unused en", // 2192
            "Unus", // 2193
            "Unus", // 2194
            "Un", // 2195
            "Unus", // 2196
            "Unus", // 2197
            "Unu", // 2198
            "Unused ", // 2199
            "Unu", // 2200
            "Unu", // 2201
            "Unused entry 2202. ", // 2202
        }));

        /// <summary>
        /// Finds the position in Blob by subtracting BlobOffset from the absolute offset, decodes
        /// length bytes from there and stores the text at index. For example, entry 2052 is two
        /// ASCII bytes at offset 68860, which is Blob position 0, so entry 2053 starts at 68862,
        /// which is position 2. The offset must be at least BlobOffset, and offset - BlobOffset +
        /// length must not exceed Blob.Length; otherwise GetString throws
        /// ArgumentOutOfRangeException before anything is cached. The index must lie in 0 to 2202;
        /// otherwise the store throws IndexOutOfRangeException after decoding.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            // The length counts bytes, not characters, so non-ASCII text takes more bytes than
            // characters. Entry 2116, "Collecting surfaces…", has 19 ASCII characters plus the
            // ellipsis U+2026, which UTF-8 stores in 3 bytes, so its length is 22 while the
            // decoded string has 20 characters. An offset or length that splits such a sequence
            // still decodes, with the broken bytes replaced by U+FFFD. Each entry starts at the
            // sum of the byte lengths before it, so editing one literal in Blob shifts the offsets
            // of every later entry.
            string text = System.Text.Encoding.UTF8.GetString(Blob, offset - BlobOffset, length);
            // The store overwrites whatever the slot held. A second call for the same index, from
            // this thread or another, only puts an equal string there. A string reference is
            // written as a whole, so a concurrent reader of the slot sees either null or a
            // complete text, never a partial one.
            Cache[index] = text;
            // Returns the very instance just cached, so the caller and later readers of
            // Cache[index] share one string object until the slot is overwritten.
            return text;
        }
    }
}
