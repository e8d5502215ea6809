/*
 * Builds one shared lookup of steel cross sections, keyed by designation, the first time any
 * member of the class is used. The static field's initializer fills a case-insensitive dictionary
 * by running fixed tables for each family, then reading every embedded text resource that passes
 * the name filter. Each resource line is parsed into a section object, and table or file entries
 * with an existing designation replace the earlier one. After loading, the public members only
 * read the dictionary: listing names, counting, looking one up, or returning a filtered copy
 * sorted by area.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Static catalog of standard steel cross sections.
    ///
    /// Extra shapes come from embedded resources under Data with the .dat extension.
    /// One shape per line: &lt;TYPE&gt;, &lt;name&gt;, &lt;dimension&gt;, &lt;dimension&gt; ...
    /// Text after # and blank lines are ignored.
    /// </summary>
    public static class SectionCatalog
    {
        /// <summary>
        /// Filled once by the type initializer, before the first use of any member. All public
        /// members only read it afterwards, so the set of sections is fixed for the life of the
        /// process. If loading throws, for instance while reading a resource, the runtime reports a
        /// TypeInitializationException on that access and on every later access to the class.
        /// </summary>
        private static readonly Dictionary<string, CrossSection> metallicos = CargarMetalicos();

        /// <summary>
        /// Builds the catalog from the built-in tables, then from the embedded .dat files.
        /// A later entry replaces an earlier one with the same designation.
        /// </summary>
        private static Dictionary<string, CrossSection> CargarMetalicos()
        {
            // The comparer makes lookups ignore case, so "heb 100" and "HEB 100" reach the same
            // entry. It also means an entry whose designation differs from an earlier one only in
            // case replaces it rather than being added beside it.
            var catalogo = new Dictionary<string, CrossSection>(StringComparer.OrdinalIgnoreCase);
            // The tables run in this order, and every helper assigns through the indexer. A
            // designation repeated in a later table therefore replaces the earlier section instead
            // of throwing, as Add would.
            CargarIPN(catalogo);
            CargarIPE(catalogo);
            CargarHEA(catalogo);
            CargarHEB(catalogo);
            CargarHEM(catalogo);
            CargarUPN(catalogo);
            CargarUPE(catalogo);
            CargarU(catalogo);
            CargarSH(catalogo);
            CargarRH(catalogo);
            CargarCH(catalogo);
            // Files load last, so a resource line can replace any built-in shape. For example, a
            // line "I, HEB 100, 100, 100, 6, 10" swaps in its own section for the table entry of
            // that name.
            CargarArchivos(catalogo);
            return catalogo;
        }

        /// <summary>
        /// Reads each qualifying embedded resource line by line and feeds each non-empty,
        /// comment-stripped line to ParsearLinea. Lines that fail to parse are dropped without any
        /// error or log, so a typo in a data file only makes that shape missing.
        /// </summary>
        private static void CargarArchivos(Dictionary<string, CrossSection> catalogo)
        {
            // Resources are taken only from the assembly that contains this class, not from the
            // caller's assembly or any other loaded one.
            var ensamblado = typeof(SectionCatalog).GetTypeInfo().Assembly;
            foreach (var recurso in ensamblado.GetManifestResourceNames())
            {
                // The check only asks that ".Data." appear somewhere in the resource name,
                // ignoring case. For example, "Valdelio.Core.Data.extra.dat" and
                // "X.data.Sub.y.dat" pass, but "Valdelio.Core.Database.x.dat" does not, because
                // "Data" must be followed directly by a dot.
                if (recurso.IndexOf("." + "Data" + ".", StringComparison.OrdinalIgnoreCase) < 0) continue;
                // Names that do not end in ".dat" are skipped before any stream is opened, so
                // other files in the same folder are ignored.
                if (!recurso.EndsWith("." + "dat", StringComparison.OrdinalIgnoreCase)) continue;

                // The using blocks close the stream and the reader even when parsing a line throws
                // partway through a file.
                using (var stream = ensamblado.GetManifestResourceStream(recurso))
                {
                    if (stream == null) continue;
                    // StreamReader is created without an explicit encoding, so it reads UTF-8 and
                    // switches if the file starts with a byte order mark for another Unicode
                    // encoding.
                    using (var lector = new StreamReader(stream))
                    {
                        string linea;
                        while ((linea = lector.ReadLine()) != null)
                        {
                            // Everything from the first '#' to the end of the line is discarded,
                            // wherever it appears. A '#' inside a name therefore cuts the name and
                            // the fields after it. For example, "L, A#1, 50, 50, 5" becomes "L,
                            // A", which parses as an angle named "A" with every dimension 0.
                            int comentario = linea.IndexOf('#');
                            // Trimming after the cut turns lines that hold only spaces or only a
                            // comment into empty strings. The following check then skips them.
                            string limpia = (comentario >= 0 ? linea.Substring(0, comentario) : linea).Trim();
                            if (limpia.Length == 0) continue;

                            CrossSection seccion = ParsearLinea(limpia);
                            if (seccion != null)
                                catalogo[seccion.Designation] = seccion;
                        }
                    }
                }
            }
        }

        /// <summary>Parses one "TYPE, name, param, ..." line.</summary>
        private static CrossSection ParsearLinea(string linea)
        {
            // The split honours no quoting, so a name can never contain a comma. Fields beyond the
            // ones a type reads are ignored: "L, A, 50, 50, 5, 99" still yields an angle from 50,
            // 50 and 5.
            string[] trozos = linea.Split(',');
            // A line with only a type, such as "CR", has no name field and is rejected. A line
            // with a type and a name but no numbers continues, and its dimensions all become 0.
            if (trozos.Length < 2) return null;

            // The type code is upper-cased with the invariant culture, so "rh" and "RH" both
            // select the hollow rectangle case, whatever the machine's culture.
            string tipo = trozos[0].Trim().ToUpperInvariant();
            string nombre = trozos[1].Trim();
            // An empty name, as in "I, , 200, 100, 6, 8", is rejected so that no entry is keyed by
            // an empty designation from this path.
            if (nombre.Length == 0) return null;

            switch (tipo)
            {
                // The four numbers go to the ISection constructor in the same order Anadir uses:
                // height, flange width, web thickness, flange thickness. For example, "I, X, 200,
                // 100, 6, 8" gives ISection("X", 200, 100, 6, 8).
                case "I": return new ISection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos), Dato(5, trozos));
                // Same constructor family as "I", but it reads six numeric fields, indices 2 to 7.
                // Missing trailing fields become 0 through Dato.
                case "IB": return new ISection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos), Dato(5, trozos), Dato(6, trozos), Dato(7, trozos));
                // Field order matches AnadirU, so a file line builds the same kind of channel as
                // the built-in U table.
                case "C": return new ChannelSection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos), Dato(5, trozos));
                // Field order matches AnadirT. The built-in table passes one value twice for the
                // last two arguments, while a file line may give them separately.
                case "T": return new TSection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos), Dato(5, trozos));
                // Three numbers in the order of AnadirAngulo: both legs, then the thickness.
                case "L": return new AngleSection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos));
                // Unlike the built-in SH and RH helpers, which pass one thickness twice, a file
                // line supplies all four numbers itself. It can therefore give two different
                // values for the last two arguments.
                case "RH": return new HollowRectangleSection(nombre, Dato(2, trozos), Dato(3, trozos), Dato(4, trozos), Dato(5, trozos));
                case "RR": return new SolidRectangleSection(nombre, Dato(2, trozos), Dato(3, trozos));
                // Takes the diameter and the thickness in the same order as AnadirCircular.
                case "CH": return new HollowCircleSection(nombre, Dato(2, trozos), Dato(3, trozos));
                // Reads a single number. "CR, R20" has no field at index 2, so Dato returns 0 and
                // the section is built with that value.
                case "CR": return new SolidCircleSection(nombre, Dato(2, trozos));
            }
            // Any type code not listed, such as "W", returns null. The caller then skips the line
            // without reporting it.
            return null;
        }

        /// <summary>
        /// Returns the field at the given index as a double, or 0 when the index is past the end or
        /// the text does not parse. Missing and malformed dimensions therefore look the same to the
        /// constructors.
        /// </summary>
        private static double Dato(int indice, string[] trozos)
        {
            double v;
            // The invariant culture fixes '.' as the decimal separator on any machine.
            // NumberStyles.Any also accepts signs, exponents and surrounding spaces, so "-5" and
            // "1e2" parse as -5 and 100.
            return indice < trozos.Length && double.TryParse(trozos[indice].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        /// <summary>Adds one I shape from its height, flange width, web and flange thickness.</summary>
        private static void Anadir(Dictionary<string, CrossSection> catalogo, string nombre, double h, double b, double tw, double tf)
        {
            // The indexer replaces any existing entry with the same designation, which keeps
            // repeated calls from throwing.
            catalogo[nombre] = new ISection(nombre, h, b, tw, tf);
        }

        private static void AnadirAngulo(Dictionary<string, CrossSection> catalogo, string nombre, double a, double b, double t)
        {
            // Passes the two legs and the thickness straight through. Every UPN entry is built
            // through this helper as an AngleSection.
            catalogo[nombre] = new AngleSection(nombre, a, b, t);
        }

        private static void AnadirT(Dictionary<string, CrossSection> catalogo, string nombre, double h, double b, double tw, double tf)
        {
            // Every UPE entry passes one value twice here, for the last two arguments.
            catalogo[nombre] = new TSection(nombre, h, b, tw, tf);
        }

        private static void AnadirU(Dictionary<string, CrossSection> catalogo, string nombre, double h, double b, double tw, double tf)
        {
            // Used only by the U table, so those designations map to ChannelSection objects.
            catalogo[nombre] = new ChannelSection(nombre, h, b, tw, tf);
        }

        /// <summary>Adds one square hollow section per thickness.</summary>
        private static void Anadir(Dictionary<string, CrossSection> catalogo, double lado, double[] espesores)
        {
            foreach (double t in espesores)
            {
                string nombre = "SH" + Escribir(lado) + "x" + Escribir(lado) + "x" + Escribir(t);
                // The same thickness goes to both thickness arguments, so built-in square tubes
                // always have equal values there.
                catalogo[nombre] = new HollowRectangleSection(nombre, lado, lado, t, t);
            }
        }

        /// <summary>Adds one rectangular hollow section per thickness.</summary>
        private static void Anadir(Dictionary<string, CrossSection> catalogo, double a, double b, double[] espesores)
        {
            foreach (double t in espesores)
            {
                // Dimensions are written in the order given, so a call with 100, 50 and 4 yields
                // "RH100x50x4". Writing 50, 100 instead would create a separate key "RH50x100x4".
                string nombre = "RH" + Escribir(a) + "x" + Escribir(b) + "x" + Escribir(t);
                // As with the square helper, one thickness fills both thickness arguments.
                catalogo[nombre] = new HollowRectangleSection(nombre, a, b, t, t);
            }
        }

        /// <summary>Adds one circular hollow section per thickness.</summary>
        private static void AnadirCircular(Dictionary<string, CrossSection> catalogo, double diametro, double[] espesores)
        {
            foreach (double t in espesores)
            {
                // Diameter 42.4 with thickness 3.2 gives "CH42.4x3.2". Diameter 273.0 prints as
                // "273", because Escribir drops trailing zeros.
                string nombre = "CH" + Escribir(diametro) + "x" + Escribir(t);
                catalogo[nombre] = new HollowCircleSection(nombre, diametro, t);
            }
        }

        // I tables list height, flange width, web and flange thickness.
        private static void CargarIPN(Dictionary<string, CrossSection> catalogo)
        {
            // Each designation repeats the first three numbers as text, but the flange thickness
            // appears only as the last argument. "IPN 152.4x152.2x5.8" is height 152.4, width
            // 152.2, web 5.8 and flange 6.8. Editing a number does not update the name, so both
            // must be changed together.
            Anadir(catalogo, "IPN 152.4x152.2x5.8", 152.4, 152.2, 5.8, 6.8);
            Anadir(catalogo, "IPN 157.6x152.9x6.5", 157.6, 152.9, 6.5, 9.4);
            Anadir(catalogo, "IPN 161.8x154.4x8", 161.8, 154.4, 8.0, 11.5);
            Anadir(catalogo, "IPN 203.2x203.6x7.2", 203.2, 203.6, 7.2, 11.0);
            Anadir(catalogo, "IPN 206.2x204.3x7.9", 206.2, 204.3, 7.9, 12.5);
            Anadir(catalogo, "IPN 209.6x205.8x9.4", 209.6, 205.8, 9.4, 14.2);
            Anadir(catalogo, "IPN 215.8x206.4x10", 215.8, 206.4, 10.0, 17.3);
            Anadir(catalogo, "IPN 222.2x209.1x12.7", 222.2, 209.1, 12.7, 20.5);
            Anadir(catalogo, "IPN 222.3x208.8x14.5", 222.3, 208.8, 14.5, 23.7);
            Anadir(catalogo, "IPN 254.1x254.6x8.6", 254.1, 254.6, 8.6, 14.2);
            Anadir(catalogo, "IPN 260.3x256.3x10.3", 260.3, 256.3, 10.3, 17.3);
            Anadir(catalogo, "IPN 266.7x258.8x12.8", 266.7, 258.8, 12.8, 20.5);
            Anadir(catalogo, "IPN 276.3x261.3x15.3", 276.3, 261.3, 15.3, 25.3);
            Anadir(catalogo, "IPN 289.1x265.2x19.2", 289.1, 265.2, 19.2, 31.7);
            Anadir(catalogo, "IPN 307.9x305.3x9.9", 307.9, 305.3, 9.9, 15.4);
            Anadir(catalogo, "IPN 314.5x307.4x12", 314.5, 307.4, 12.0, 18.7);
            Anadir(catalogo, "IPN 320.5x309.2x13.8", 320.5, 309.2, 13.8, 21.7);
            Anadir(catalogo, "IPN 327.1x311.2x15.8", 327.1, 311.2, 15.8, 25.0);
            Anadir(catalogo, "IPN 339.9x314.5x19.1", 339.9, 314.5, 19.1, 31.4);
            Anadir(catalogo, "IPN 352.5x318.4x23", 352.5, 318.4, 23.0, 37.7);
            Anadir(catalogo, "IPN 365.3x322.2x26.8", 365.3, 322.2, 26.8, 44.1);
            Anadir(catalogo, "IPN 355.6x368.6x10.4", 355.6, 368.6, 10.4, 17.5);
            Anadir(catalogo, "IPN 362x370.5x12.3", 362, 370.5, 12.3, 20.7);
            Anadir(catalogo, "IPN 368.2x372.6x14.4", 368.2, 372.6, 14.4, 23.8);
            Anadir(catalogo, "IPN 374.6x374.7x16.5", 374.6, 374.7, 16.5, 27.0);
            Anadir(catalogo, "IPN 381x394.8x18.4", 381, 394.8, 18.4, 30.2);
            Anadir(catalogo, "IPN 393.6x399x22.6", 393.6, 399, 22.6, 36.5);
            Anadir(catalogo, "IPN 406.4x403x26.6", 406.4, 403, 26.6, 42.9);
            Anadir(catalogo, "IPN 419x407x30.6", 419, 407, 30.6, 49.2);
            Anadir(catalogo, "IPN 436.6x412.2x35.8", 436.6, 412.2, 35.8, 58.0);
            Anadir(catalogo, "IPN 446x416x39.1", 446, 416, 39.1, 62.7);
            Anadir(catalogo, "IPN 455.6x418.5x42.1", 455.6, 418.5, 42.1, 67.5);
            Anadir(catalogo, "IPN 474.6x424x47.6", 474.6, 424, 47.6, 77.0);
            Anadir(catalogo, "IPN 465x421x45", 465, 421, 45.0, 72.3);
            Anadir(catalogo, "IPN 483x428.2x51.2", 483, 428.2, 51.2, 81.5);
            Anadir(catalogo, "IPN 498x432.1x55.6", 498, 432.1, 55.6, 88.9);
            Anadir(catalogo, "IPN 514.4x437x60.5", 514.4, 437, 60.5, 97.0);
            Anadir(catalogo, "IPN 531x442x65.9", 531, 442, 65.9, 106.0);
            Anadir(catalogo, "IPN 550x448x72.1", 550, 448, 72.1, 115.0);
            Anadir(catalogo, "IPN 569.1x454.4x78", 569.1, 454.4, 78.0, 125.0);
            Anadir(catalogo, "IPN 627x473x95", 627, 473, 95.0, 150.6);
            Anadir(catalogo, "IPN 653x478x102.4", 653, 478, 102.4, 162.8);
        }

        private static void CargarIPE(Dictionary<string, CrossSection> catalogo)
        {
            // Same argument order as the IPN table. Here too the name carries only height, width
            // and web thickness.
            Anadir(catalogo, "IPE 127x76x4", 127, 76, 4.0, 7.6);
            Anadir(catalogo, "IPE 152.4x88.7x4.5", 152.4, 88.7, 4.5, 7.7);
            Anadir(catalogo, "IPE 177.8x101.2x4.8", 177.8, 101.2, 4.8, 7.9);
            Anadir(catalogo, "IPE 203.2x101.8x5.4", 203.2, 101.8, 5.4, 9.3);
            Anadir(catalogo, "IPE 203.2x133.2x5.7", 203.2, 133.2, 5.7, 7.8);
            Anadir(catalogo, "IPE 206.8x133.9x6.4", 206.8, 133.9, 6.4, 9.6);
            Anadir(catalogo, "IPE 254x101.6x5.7", 254, 101.6, 5.7, 6.8);
            Anadir(catalogo, "IPE 257.2x101.9x6", 257.2, 101.9, 6.0, 8.4);
            Anadir(catalogo, "IPE 260.4x102.2x6.3", 260.4, 102.2, 6.3, 10.0);
            Anadir(catalogo, "IPE 251.4x146.1x6", 251.4, 146.1, 6.0, 8.6);
            Anadir(catalogo, "IPE 256x146.4x6.3", 256, 146.4, 6.3, 10.9);
            Anadir(catalogo, "IPE 259.6x147.3x7.2", 259.6, 147.3, 7.2, 12.7);
            Anadir(catalogo, "IPE 305.1x101.6x5.8", 305.1, 101.6, 5.8, 7.0);
            Anadir(catalogo, "IPE 308.7x101.8x6", 308.7, 101.8, 6.0, 8.8);
            Anadir(catalogo, "IPE 312.7x102.4x6.6", 312.7, 102.4, 6.6, 10.8);
            Anadir(catalogo, "IPE 304.4x123.4x7.1", 304.4, 123.4, 7.1, 10.7);
            Anadir(catalogo, "IPE 307.2x124.3x8", 307.2, 124.3, 8.0, 12.1);
            Anadir(catalogo, "IPE 311x125.3x9", 311, 125.3, 9.0, 14.0);
            Anadir(catalogo, "IPE 303.4x165x6", 303.4, 165, 6.0, 10.2);
            Anadir(catalogo, "IPE 306.6x165.7x6.7", 306.6, 165.7, 6.7, 11.8);
            Anadir(catalogo, "IPE 310.4x166.9x7.9", 310.4, 166.9, 7.9, 13.7);
            Anadir(catalogo, "IPE 349x125.4x6", 349, 125.4, 6.0, 8.5);
            Anadir(catalogo, "IPE 353.4x126x6.6", 353.4, 126, 6.6, 10.7);
            Anadir(catalogo, "IPE 351.4x171.1x7", 351.4, 171.1, 7.0, 9.7);
            Anadir(catalogo, "IPE 355x171.5x7.4", 355, 171.5, 7.4, 11.5);
            Anadir(catalogo, "IPE 358x172.2x8.1", 358, 172.2, 8.1, 13.0);
            Anadir(catalogo, "IPE 363.4x173.2x9.1", 363.4, 173.2, 9.1, 15.7);
            Anadir(catalogo, "IPE 398x141.8x6.4", 398, 141.8, 6.4, 8.6);
            Anadir(catalogo, "IPE 403.2x142.2x6.8", 403.2, 142.2, 6.8, 11.2);
            Anadir(catalogo, "IPE 402.6x177.7x7.7", 402.6, 177.7, 7.7, 10.9);
            Anadir(catalogo, "IPE 406.4x177.9x7.9", 406.4, 177.9, 7.9, 12.8);
            Anadir(catalogo, "IPE 409.4x178.8x8.8", 409.4, 178.8, 8.8, 14.3);
            Anadir(catalogo, "IPE 412.8x179.5x9.5", 412.8, 179.5, 9.5, 16.0);
            Anadir(catalogo, "IPE 449.8x152.4x7.6", 449.8, 152.4, 7.6, 10.9);
            Anadir(catalogo, "IPE 454.6x152.9x8.1", 454.6, 152.9, 8.1, 13.3);
            Anadir(catalogo, "IPE 458x153.8x9", 458, 153.8, 9.0, 15.0);
            Anadir(catalogo, "IPE 462x154.4x9.6", 462, 154.4, 9.6, 17.0);
            Anadir(catalogo, "IPE 465.8x155.3x10.5", 465.8, 155.3, 10.5, 18.9);
            Anadir(catalogo, "IPE 453.4x189.9x8.5", 453.4, 189.9, 8.5, 12.7);
            Anadir(catalogo, "IPE 457x190.4x9", 457, 190.4, 9.0, 14.5);
            Anadir(catalogo, "IPE 460x191.3x9.9", 460, 191.3, 9.9, 16.0);
            Anadir(catalogo, "IPE 463.4x191.9x10.5", 463.4, 191.9, 10.5, 17.7);
            Anadir(catalogo, "IPE 467.2x192.8x11.4", 467.2, 192.8, 11.4, 19.6);
            Anadir(catalogo, "IPE 528.3x208.8x9.6", 528.3, 208.8, 9.6, 13.2);
            Anadir(catalogo, "IPE 533.1x209.3x10.1", 533.1, 209.3, 10.1, 15.6);
            Anadir(catalogo, "IPE 536.7x210x10.8", 536.7, 210, 10.8, 17.4);
            Anadir(catalogo, "IPE 539.5x210.8x11.6", 539.5, 210.8, 11.6, 18.8);
            Anadir(catalogo, "IPE 544.5x211.9x12.7", 544.5, 211.9, 12.7, 21.3);
            Anadir(catalogo, "IPE 602.6x227.6x10.5", 602.6, 227.6, 10.5, 14.8);
            Anadir(catalogo, "IPE 607.6x228.2x11.1", 607.6, 228.2, 11.1, 17.3);
            Anadir(catalogo, "IPE 612.2x229x11.9", 612.2, 229, 11.9, 19.6);
            Anadir(catalogo, "IPE 617.2x230.2x13.1", 617.2, 230.2, 13.1, 22.1);
            Anadir(catalogo, "IPE 612.4x304.8x11.8", 612.4, 304.8, 11.8, 19.7);
            Anadir(catalogo, "IPE 620.2x307.1x14.1", 620.2, 307.1, 14.1, 23.6);
            Anadir(catalogo, "IPE 635.8x311.4x18.4", 635.8, 311.4, 18.4, 31.4);
            Anadir(catalogo, "IPE 677.9x253x11.7", 677.9, 253, 11.7, 16.2);
            Anadir(catalogo, "IPE 683.5x253.7x12.4", 683.5, 253.7, 12.4, 19.0);
            Anadir(catalogo, "IPE 687.5x254.5x13.2", 687.5, 254.5, 13.2, 21.0);
            Anadir(catalogo, "IPE 692.9x255.8x14.5", 692.9, 255.8, 14.5, 23.7);
            Anadir(catalogo, "IPE 750x264.4x12", 750, 264.4, 12.0, 15.5);
            Anadir(catalogo, "IPE 754x265.2x12.8", 754, 265.2, 12.8, 17.5);
            Anadir(catalogo, "IPE 762.2x266.7x14.3", 762.2, 266.7, 14.3, 21.6);
            Anadir(catalogo, "IPE 769.8x268x15.6", 769.8, 268, 15.6, 25.4);
            Anadir(catalogo, "IPE 834.9x291.7x14", 834.9, 291.7, 14.0, 18.8);
            Anadir(catalogo, "IPE 840.7x292.4x14.7", 840.7, 292.4, 14.7, 21.7);
            Anadir(catalogo, "IPE 850.9x293.8x16.1", 850.9, 293.8, 16.1, 26.8);
            Anadir(catalogo, "IPE 903x303.3x15.1", 903, 303.3, 15.1, 20.2);
            Anadir(catalogo, "IPE 910.4x304.1x15.9", 910.4, 304.1, 15.9, 23.9);
            Anadir(catalogo, "IPE 915x305x16.5", 915, 305, 16.5, 25.9);
            Anadir(catalogo, "IPE 918.4x305.5x17.3", 918.4, 305.5, 17.3, 27.9);
            Anadir(catalogo, "IPE 923x307x18.4", 923, 307, 18.4, 29.8);
            Anadir(catalogo, "IPE 926.6x307.7x19.5", 926.6, 307.7, 19.5, 32.0);
            Anadir(catalogo, "IPE 932x309x21.1", 932, 309, 21.1, 34.5);
            Anadir(catalogo, "IPE 911.8x418.5x19.4", 911.8, 418.5, 19.4, 32.0);
            Anadir(catalogo, "IPE 921x420.5x21.4", 921, 420.5, 21.4, 36.6);
            Anadir(catalogo, "IPE 1016x303x16", 1016, 303, 16.0, 21.1);
            Anadir(catalogo, "IPE 1009x302x20.6", 1009, 302, 20.6, 36.6);
            Anadir(catalogo, "IPE 1016x303x17", 1016, 303, 17.0, 26.0);
            Anadir(catalogo, "IPE 1022x304x18", 1022, 304, 18.0, 28.0);
            Anadir(catalogo, "IPE 1030x306x19.1", 1030, 306, 19.1, 32.0);
            Anadir(catalogo, "IPE 1008x302x21.1", 1008, 302, 21.1, 40.0);
            Anadir(catalogo, "IPE 1016x303x24.4", 1016, 303, 24.4, 43.9);
            Anadir(catalogo, "IPE 1020x304x26", 1020, 304, 26.0, 46.0);
            Anadir(catalogo, "IPE 1026x305x26.9", 1026, 305, 26.9, 49.0);
            Anadir(catalogo, "IPE 1036x308.5x30", 1036, 308.5, 30.0, 54.1);
        }

        private static void CargarHEA(Dictionary<string, CrossSection> catalogo)
        {
            // Entries follow the I-table order. Several rows give the web and flange thickness
            // almost equal values, and the name shows only the web value.
            Anadir(catalogo, "HEA 200x205.9x9.5", 200, 205.9, 9.5, 9.5);
            Anadir(catalogo, "HEA 204x207.7x11.3", 204, 207.7, 11.3, 11.4);
            Anadir(catalogo, "HEA 247.1x256.6x10.6", 247.1, 256.6, 10.6, 10.7);
            Anadir(catalogo, "HEA 249.9x258x12", 249.9, 258, 12.0, 12.0);
            Anadir(catalogo, "HEA 254.3x260.4x14.4", 254.3, 260.4, 14.4, 14.3);
            Anadir(catalogo, "HEA 299.3x306.4x11", 299.3, 306.4, 11.0, 11.1);
            Anadir(catalogo, "HEA 301.7x307.8x12.4", 301.7, 307.8, 12.4, 12.3);
            Anadir(catalogo, "HEA 303.7x308.7x13.3", 303.7, 308.7, 13.3, 13.3);
            Anadir(catalogo, "HEA 307.9x310.7x15.3", 307.9, 310.7, 15.3, 15.4);
            Anadir(catalogo, "HEA 312.3x312.9x17.5", 312.3, 312.9, 17.5, 17.6);
            Anadir(catalogo, "HEA 318.5x316x20.6", 318.5, 316, 20.6, 20.7);
            Anadir(catalogo, "HEA 328.3x320.9x25.5", 328.3, 320.9, 25.5, 25.6);
            Anadir(catalogo, "HEA 337.9x325.7x30.3", 337.9, 325.7, 30.3, 30.4);
            Anadir(catalogo, "HEA 346.4x371x12.8", 346.4, 371, 12.8, 12.9);
            Anadir(catalogo, "HEA 352x373.8x15.6", 352, 373.8, 15.6, 15.7);
            Anadir(catalogo, "HEA 356.4x376x17.8", 356.4, 376, 17.8, 17.9);
            Anadir(catalogo, "HEA 361.4x378.5x20.3", 361.4, 378.5, 20.3, 20.4);
        }

        private static void CargarHEB(Dictionary<string, CrossSection> catalogo)
        {
            // These names carry only the height, so a lookup needs the exact string, such as "HEB
            // 200". From "HEB 320" on, the width argument stays at 300 while the height keeps
            // growing.
            Anadir(catalogo, "HEB 100", 100, 100, 6.0, 10.0);
            Anadir(catalogo, "HEB 120", 120, 120, 6.5, 11.0);
            Anadir(catalogo, "HEB 140", 140, 140, 7.0, 12.0);
            Anadir(catalogo, "HEB 160", 160, 160, 8.0, 13.0);
            Anadir(catalogo, "HEB 180", 180, 180, 8.5, 14.0);
            Anadir(catalogo, "HEB 200", 200, 200, 9.0, 15.0);
            Anadir(catalogo, "HEB 220", 220, 220, 9.5, 16.0);
            Anadir(catalogo, "HEB 240", 240, 240, 10.0, 17.0);
            Anadir(catalogo, "HEB 260", 260, 260, 10.0, 17.5);
            Anadir(catalogo, "HEB 280", 280, 280, 10.5, 18.0);
            Anadir(catalogo, "HEB 300", 300, 300, 11.0, 19.0);
            Anadir(catalogo, "HEB 320", 320, 300, 11.5, 20.5);
            Anadir(catalogo, "HEB 340", 340, 300, 12.0, 21.5);
            Anadir(catalogo, "HEB 360", 360, 300, 12.5, 22.5);
            Anadir(catalogo, "HEB 400", 400, 300, 13.5, 24.0);
            Anadir(catalogo, "HEB 450", 450, 300, 14.0, 26.0);
            Anadir(catalogo, "HEB 500", 500, 300, 14.5, 28.0);
            Anadir(catalogo, "HEB 550", 550, 300, 15.0, 29.0);
            Anadir(catalogo, "HEB 600", 600, 300, 15.5, 30.0);
            Anadir(catalogo, "HEB 650", 650, 300, 16.0, 31.0);
            Anadir(catalogo, "HEB 700", 700, 300, 17.0, 32.0);
            Anadir(catalogo, "HEB 800", 800, 300, 17.5, 33.0);
            Anadir(catalogo, "HEB 900", 900, 300, 18.5, 35.0);
            Anadir(catalogo, "HEB 1000", 1000, 300, 19.0, 36.0);
        }

        private static void CargarHEM(Dictionary<string, CrossSection> catalogo)
        {
            // The names carry no dimensions at all; every size comes only from the arguments.
            // Suffixes such as "bis", "ter", "-2" and "-5" are all that keep these keys apart. A
            // reused suffix would silently replace the earlier entry, because Anadir assigns
            // through the indexer.
            Anadir(catalogo, "HEM 100", 106, 103, 7.1, 8.8);
            Anadir(catalogo, "HEM 120", 127, 127, 6.1, 9.1);
            Anadir(catalogo, "HEM 140", 131, 128, 6.9, 10.8);
            Anadir(catalogo, "HEM 160", 150, 100, 4.3, 5.5);
            Anadir(catalogo, "HEM 180", 153, 102, 5.8, 7.1);
            Anadir(catalogo, "HEM 200", 152, 152, 5.8, 6.6);
            Anadir(catalogo, "HEM 220", 160, 102, 6.6, 10.3);
            Anadir(catalogo, "HEM 240", 157, 153, 6.6, 9.3);
            Anadir(catalogo, "HEM 260", 162, 154, 8.1, 11.6);
            Anadir(catalogo, "HEM 280", 200, 100, 4.3, 5.2);
            Anadir(catalogo, "HEM 300", 203, 102, 5.8, 6.5);
            Anadir(catalogo, "HEM 320", 206, 102, 6.2, 7.9);
            Anadir(catalogo, "HEM 340", 207, 133, 5.8, 8.4);
            Anadir(catalogo, "HEM 360", 210, 134, 6.4, 10.2);
            Anadir(catalogo, "HEM 400", 201, 165, 6.2, 10.2);
            Anadir(catalogo, "HEM 450", 205, 166, 7.2, 11.8);
            Anadir(catalogo, "HEM 500", 203, 203, 7.2, 11.0);
            Anadir(catalogo, "HEM 550", 206, 204, 7.9, 12.7);
            Anadir(catalogo, "HEM 600", 210, 205, 9.1, 14.2);
            Anadir(catalogo, "HEM 650", 216, 206, 10.2, 17.4);
            Anadir(catalogo, "HEM 700", 222, 209, 12.6, 20.6);
            Anadir(catalogo, "HEM 800", 229, 210, 14.5, 23.7);
            Anadir(catalogo, "HEM 900", 251, 101, 4.8, 5.3);
            Anadir(catalogo, "HEM 950", 254, 102, 5.8, 6.9);
            Anadir(catalogo, "HEM 1000", 257, 102, 6.1, 8.4);
            Anadir(catalogo, "HEM 1100", 260, 102, 6.4, 10.0);
            Anadir(catalogo, "HEM 1000 bis", 258, 146, 6.1, 9.1);
            Anadir(catalogo, "HEM 1100 bis", 262, 147, 6.6, 11.2);
            Anadir(catalogo, "HEM 1200", 266, 148, 7.6, 12.8);
            Anadir(catalogo, "HEM 1000 ter", 247, 202, 7.4, 11.0);
            Anadir(catalogo, "HEM 1100 ter", 252, 203, 8.0, 13.5);
            Anadir(catalogo, "HEM 1200 ter", 257, 204, 8.9, 15.7);
            Anadir(catalogo, "HEM 1000 qua", 253, 254, 8.6, 14.2);
            Anadir(catalogo, "HEM 1100 qua", 256, 255, 9.4, 15.6);
            Anadir(catalogo, "HEM 1200 qua", 260, 256, 10.7, 17.3);
            Anadir(catalogo, "HEM 1300", 264, 257, 11.9, 19.6);
            Anadir(catalogo, "HEM 1400", 269, 259, 13.5, 22.1);
            Anadir(catalogo, "HEM 1500", 275, 261, 15.4, 25.1);
            Anadir(catalogo, "HEM 1600", 282, 263, 17.3, 28.4);
            Anadir(catalogo, "HEM 1700", 289, 265, 19.2, 31.8);
            Anadir(catalogo, "HEM 1000 qui", 303, 101, 5.0, 5.7);
            Anadir(catalogo, "HEM 1100 qui", 305, 101, 5.6, 6.7);
            Anadir(catalogo, "HEM 1200 qui", 309, 102, 6.0, 8.9);
            Anadir(catalogo, "HEM 1300 qui", 313, 102, 6.6, 10.8);
            Anadir(catalogo, "HEM 1200 bis", 310, 165, 5.8, 9.7);
            Anadir(catalogo, "HEM 1300 bis", 313, 166, 6.6, 11.2);
            Anadir(catalogo, "HEM 1400 bis", 317, 167, 7.6, 13.2);
            Anadir(catalogo, "HEM 1300 ter", 303, 203, 7.5, 13.1);
            Anadir(catalogo, "HEM 1400 ter", 306, 204, 8.5, 14.6);
            Anadir(catalogo, "HEM 1500 ter", 310, 205, 9.4, 16.3);
            Anadir(catalogo, "HEM 1400 bis-2", 306, 254, 8.8, 14.6);
            Anadir(catalogo, "HEM 1500 bis", 310, 254, 9.1, 16.3);
            Anadir(catalogo, "HEM 1400 ter-2", 308, 305, 9.9, 15.4);
            Anadir(catalogo, "HEM 1500 ter-2", 311, 306, 10.9, 17.0);
            Anadir(catalogo, "HEM 1600 ter-2", 314, 307, 11.9, 18.7);
            Anadir(catalogo, "HEM 1700 ter-2", 318, 308, 13.1, 20.6);
            Anadir(catalogo, "HEM 1800", 323, 309, 14.0, 22.9);
            Anadir(catalogo, "HEM 1900", 327, 310, 15.5, 25.1);
            Anadir(catalogo, "HEM 2000", 333, 313, 18.0, 28.1);
            Anadir(catalogo, "HEM 2100", 341, 316, 20.1, 31.8);
            Anadir(catalogo, "HEM 2200", 347, 317, 22.1, 35.6);
            Anadir(catalogo, "HEM 2300", 356, 319, 24.4, 39.6);
            Anadir(catalogo, "HEM 2400", 365, 322, 26.9, 44.1);
            Anadir(catalogo, "HEM 2500", 374, 325, 29.8, 48.5);
            Anadir(catalogo, "HEM 2600", 384, 328, 32.6, 52.6);
            Anadir(catalogo, "HEM 2700", 396, 331, 35.8, 57.4);
            Anadir(catalogo, "HEM 2800", 407, 334, 39.1, 62.7);
            Anadir(catalogo, "HEM 2900", 417, 337, 42.7, 68.3);
            Anadir(catalogo, "HEM 3000", 430, 341, 46.0, 74.7);
            Anadir(catalogo, "HEM 1000-2", 349, 127, 5.8, 8.5);
            Anadir(catalogo, "HEM 1100-2", 353, 128, 6.5, 10.7);
            Anadir(catalogo, "HEM 1200-2", 352, 171, 6.9, 9.8);
            Anadir(catalogo, "HEM 1300-2", 356, 171, 7.2, 11.6);
            Anadir(catalogo, "HEM 1400-2", 358, 172, 7.9, 13.1);
            Anadir(catalogo, "HEM 1300-3", 347, 203, 7.7, 13.5);
            Anadir(catalogo, "HEM 1400-3", 350, 204, 8.6, 15.1);
            Anadir(catalogo, "HEM 1500-3", 354, 205, 9.4, 16.8);
            Anadir(catalogo, "HEM 1400-4", 353, 254, 9.5, 16.4);
            Anadir(catalogo, "HEM 1500-4", 357, 255, 10.5, 18.3);
            Anadir(catalogo, "HEM 1600-4", 360, 256, 11.4, 19.9);
            Anadir(catalogo, "HEM 1700-4", 363, 257, 13.0, 21.7);
            Anadir(catalogo, "HEM 1400-5", 356, 369, 11.2, 18.0);
            Anadir(catalogo, "HEM 1500-5", 360, 370, 12.3, 19.8);
            Anadir(catalogo, "HEM 1600-5", 364, 371, 13.3, 21.8);
            Anadir(catalogo, "HEM 1700-5", 368, 373, 15.0, 23.9);
            Anadir(catalogo, "HEM 1800-5", 372, 374, 16.4, 26.2);
            Anadir(catalogo, "HEM 1900-5", 375, 394, 17.3, 27.7);
            Anadir(catalogo, "HEM 2000-5", 380, 396, 19.1, 30.0);
            Anadir(catalogo, "HEM 2100-5", 386, 398, 21.1, 33.3);
            Anadir(catalogo, "HEM 2200-5", 393, 399, 22.6, 36.6);
            Anadir(catalogo, "HEM 2300-5", 399, 401, 24.9, 39.6);
            Anadir(catalogo, "HEM 2400-5", 407, 404, 27.2, 43.7);
            Anadir(catalogo, "HEM 2500-5", 416, 406, 29.8, 48.0);
            Anadir(catalogo, "HEM 2600-5", 425, 409, 32.8, 52.6);
            Anadir(catalogo, "HEM 2700-5", 435, 412, 35.8, 57.4);
            Anadir(catalogo, "HEM 2800-5", 446, 415, 39.1, 62.7);
            Anadir(catalogo, "HEM 2900-5", 455, 418, 42.0, 67.6);
            Anadir(catalogo, "HEM 3000-5", 465, 421, 45.0, 72.3);
            Anadir(catalogo, "HEM 3100-5", 474, 424, 47.6, 77.1);
            Anadir(catalogo, "HEM 3300-5", 498, 432, 55.6, 88.9);
            Anadir(catalogo, "HEM 3400-5", 514, 437, 60.5, 97.0);
            Anadir(catalogo, "HEM 3500-5", 531, 442, 66.0, 106.0);
            Anadir(catalogo, "HEM 3600-5", 550, 448, 72.1, 115.0);
            Anadir(catalogo, "HEM 3700-5", 569, 454, 78.0, 125.0);
            Anadir(catalogo, "HEM 3800-5", 627, 473, 95.0, 150.6);
            Anadir(catalogo, "HEM 3900-5", 653, 478, 102.4, 162.8);
            Anadir(catalogo, "HEM 1000-4", 399, 140, 6.4, 8.8);
            Anadir(catalogo, "HEM 1100-4", 403, 140, 7.0, 11.2);
            Anadir(catalogo, "HEM 1200-4", 403, 177, 7.5, 10.9);
            Anadir(catalogo, "HEM 1300-4", 407, 178, 7.7, 12.8);
            Anadir(catalogo, "HEM 1400-4-2", 410, 179, 8.8, 14.4);
            Anadir(catalogo, "HEM 1500-4-2", 413, 180, 9.7, 16.0);
            Anadir(catalogo, "HEM 1600-4-2", 417, 181, 10.9, 18.2);
            Anadir(catalogo, "HEM 1500-4b", 414, 260, 10.0, 16.9);
            Anadir(catalogo, "HEM 1600-4b", 420, 261, 11.6, 19.3);
            Anadir(catalogo, "HEM 1700-4b", 425, 263, 13.3, 22.2);
            Anadir(catalogo, "HEM 1800-4b", 431, 265, 14.9, 25.0);
            Anadir(catalogo, "HEM 1000-5", 450, 152, 7.6, 10.8);
            Anadir(catalogo, "HEM 1100-5", 455, 153, 8.0, 13.3);
            Anadir(catalogo, "HEM 1200-5", 459, 154, 9.0, 15.4);
            Anadir(catalogo, "HEM 1500-5-2", 457, 190, 9.0, 14.5);
            Anadir(catalogo, "HEM 1600-5-2", 460, 191, 9.9, 16.0);
            Anadir(catalogo, "HEM 1700-5-2", 463, 192, 10.5, 17.7);
            Anadir(catalogo, "HEM 1800-5-2", 466, 193, 11.4, 19.0);
            Anadir(catalogo, "HEM 1900-5-2", 469, 194, 12.6, 20.6);
            Anadir(catalogo, "HEM 2000-5-2", 463, 280, 10.8, 18.0);
            Anadir(catalogo, "HEM 2100-5-2", 467, 282, 12.2, 20.6);
            Anadir(catalogo, "HEM 2200-5-2", 472, 283, 13.6, 22.9);
            Anadir(catalogo, "HEM 2300-5-2", 476, 284, 15.0, 25.1);
            Anadir(catalogo, "HEM 2400-5-2", 482, 286, 16.6, 28.0);
            Anadir(catalogo, "HEM 1600-6", 525, 165, 8.9, 11.4);
            Anadir(catalogo, "HEM 1700-6", 529, 166, 9.7, 13.6);
            Anadir(catalogo, "HEM 1800-6", 535, 166, 10.3, 16.5);
            Anadir(catalogo, "HEM 1700-7", 533, 209, 10.2, 15.6);
            Anadir(catalogo, "HEM 1800-7", 537, 210, 11.2, 17.4);
            Anadir(catalogo, "HEM 1900-7", 539, 211, 11.6, 18.8);
            Anadir(catalogo, "HEM 2000-7", 544, 212, 13.1, 21.2);
            Anadir(catalogo, "HEM 2100-7", 549, 214, 14.7, 23.6);
            Anadir(catalogo, "HEM 1900-8", 543, 312, 12.7, 20.3);
            Anadir(catalogo, "HEM 2000-8", 546, 313, 14.0, 22.2);
            Anadir(catalogo, "HEM 2100-8", 551, 315, 15.2, 24.4);
            Anadir(catalogo, "HEM 2200-8", 555, 316, 16.5, 26.3);
            Anadir(catalogo, "HEM 1900-10", 599, 178, 10.0, 12.8);
            Anadir(catalogo, "HEM 2000-10", 603, 179, 10.9, 15.0);
            Anadir(catalogo, "HEM 2000-12", 603, 228, 10.5, 14.9);
            Anadir(catalogo, "HEM 2100-12", 608, 228, 11.2, 17.3);
            Anadir(catalogo, "HEM 2200-12", 612, 229, 11.9, 19.6);
            Anadir(catalogo, "HEM 2300-12", 617, 230, 13.1, 22.2);
            Anadir(catalogo, "HEM 2200-14", 611, 324, 12.7, 19.0);
            Anadir(catalogo, "HEM 2300-14", 616, 325, 14.0, 21.6);
            Anadir(catalogo, "HEM 2400-14", 622, 327, 15.4, 24.4);
            Anadir(catalogo, "HEM 2500-14", 628, 328, 16.5, 27.7);
            Anadir(catalogo, "HEM 2600-14", 635, 329, 17.9, 31.0);
            Anadir(catalogo, "HEM 2200-16", 678, 253, 11.7, 16.3);
            Anadir(catalogo, "HEM 2300-16", 684, 254, 12.4, 18.9);
            Anadir(catalogo, "HEM 2400-16", 688, 254, 13.1, 21.1);
            Anadir(catalogo, "HEM 2500-16", 693, 256, 14.0, 23.6);
            Anadir(catalogo, "HEM 2700-16", 702, 254, 15.5, 27.9);
            Anadir(catalogo, "HEM 2500-18", 695, 355, 15.4, 24.8);
            Anadir(catalogo, "HEM 2600-18", 702, 356, 16.8, 27.9);
            Anadir(catalogo, "HEM 2700-18", 706, 358, 18.4, 30.5);
            Anadir(catalogo, "HEM 2400-16-2", 750, 264, 11.9, 15.5);
            Anadir(catalogo, "HEM 2500-16-2", 753, 265, 13.0, 17.0);
            Anadir(catalogo, "HEM 2600-16-2", 758, 266, 13.8, 19.3);
            Anadir(catalogo, "HEM 2700-16-2", 762, 267, 14.4, 21.6);
            Anadir(catalogo, "HEM 2800-16-2", 766, 267, 14.9, 23.6);
            Anadir(catalogo, "HEM 2900-16-2", 770, 268, 15.6, 25.4);
            Anadir(catalogo, "HEM 3200-16-2", 779, 266, 16.5, 28.9);
            Anadir(catalogo, "HEM 2700-20", 762, 382, 16.5, 26.9);
            Anadir(catalogo, "HEM 2800-20", 769, 384, 18.4, 30.5);
            Anadir(catalogo, "HEM 2900-20", 776, 385, 20.1, 33.4);
            Anadir(catalogo, "HEM 3000-22", 835, 292, 14.0, 18.8);
            Anadir(catalogo, "HEM 3100-22", 840, 292, 14.7, 21.7);
            Anadir(catalogo, "HEM 3200-22", 845, 293, 15.6, 23.6);
            Anadir(catalogo, "HEM 3400-22", 851, 294, 16.1, 26.8);
            Anadir(catalogo, "HEM 3300-24", 846, 314, 17.0, 29.2);
            Anadir(catalogo, "HEM 3500-24", 855, 401, 17.3, 29.7);
            Anadir(catalogo, "HEM 3600-24", 861, 402, 19.0, 32.8);
            Anadir(catalogo, "HEM 3800-24", 868, 404, 20.8, 36.1);
            Anadir(catalogo, "HEM 3200-26", 903, 304, 15.2, 20.1);
            Anadir(catalogo, "HEM 3400-26", 911, 304, 15.9, 23.9);
            Anadir(catalogo, "HEM 3600-26", 915, 305, 16.5, 25.9);
            Anadir(catalogo, "HEM 3800-26", 919, 306, 17.3, 27.9);
            Anadir(catalogo, "HEM 4000-26", 923, 307, 18.4, 29.8);
            Anadir(catalogo, "HEM 4200-26", 927, 308, 19.4, 32.0);
            Anadir(catalogo, "HEM 4400-26", 932, 309, 21.1, 34.5);
            Anadir(catalogo, "HEM 4400-28", 922, 422, 18.4, 30.0);
            Anadir(catalogo, "HEM 4600-28", 930, 423, 20.1, 33.3);
            Anadir(catalogo, "HEM 4800-28", 937, 424, 22.5, 36.6);
            Anadir(catalogo, "HEM 5000-28", 942, 425, 24.0, 39.4);
            Anadir(catalogo, "HEM 3600-30", 980, 300, 16.5, 21.1);
            Anadir(catalogo, "HEM 3800-30", 988, 300, 16.5, 26.2);
            Anadir(catalogo, "HEM 4000-30", 992, 300, 17.8, 27.2);
            Anadir(catalogo, "HEM 4200-30", 1000, 300, 19.0, 33.0);
            Anadir(catalogo, "HEM 4400-30", 1009, 302, 20.6, 36.6);
            Anadir(catalogo, "HEM 4800-30", 980, 400, 18.0, 30.5);
            Anadir(catalogo, "HEM 5000-30", 988, 401, 19.8, 34.5);
            Anadir(catalogo, "HEM 5100-30", 991, 402, 21.1, 36.6);
            Anadir(catalogo, "HEM 5300-30", 998, 404, 23.1, 39.9);
            Anadir(catalogo, "HEM 4000-31", 1100, 401, 18.5, 31.0);
            Anadir(catalogo, "HEM 4300-31", 1110, 402, 21.1, 35.8);
            Anadir(catalogo, "HEM 4500-31", 1118, 404, 23.6, 39.9);
            Anadir(catalogo, "HEM 4800-31", 1130, 405, 26.4, 45.7);
        }

        // Angles: both legs, then the thickness.
        private static void CargarUPN(Dictionary<string, CrossSection> catalogo)
        {
            // Every designation here is "leg x leg x thickness" matching the arguments. Equal legs
            // come first, and unequal legs start at "UPN 40x25x4".
            AnadirAngulo(catalogo, "UPN 20x20x3", 20, 20, 3);
            AnadirAngulo(catalogo, "UPN 25x25x3", 25, 25, 3);
            AnadirAngulo(catalogo, "UPN 25x25x4", 25, 25, 4);
            AnadirAngulo(catalogo, "UPN 30x30x3", 30, 30, 3);
            AnadirAngulo(catalogo, "UPN 30x30x4", 30, 30, 4);
            AnadirAngulo(catalogo, "UPN 30x30x5", 30, 30, 5);
            AnadirAngulo(catalogo, "UPN 40x40x4", 40, 40, 4);
            AnadirAngulo(catalogo, "UPN 40x40x5", 40, 40, 5);
            AnadirAngulo(catalogo, "UPN 40x40x6", 40, 40, 6);
            AnadirAngulo(catalogo, "UPN 45x45x4.5", 45, 45, 4.5);
            AnadirAngulo(catalogo, "UPN 50x50x4", 50, 50, 4);
            AnadirAngulo(catalogo, "UPN 50x50x5", 50, 50, 5);
            AnadirAngulo(catalogo, "UPN 50x50x6", 50, 50, 6);
            AnadirAngulo(catalogo, "UPN 50x50x8", 50, 50, 8);
            AnadirAngulo(catalogo, "UPN 60x60x5", 60, 60, 5);
            AnadirAngulo(catalogo, "UPN 60x60x6", 60, 60, 6);
            AnadirAngulo(catalogo, "UPN 60x60x8", 60, 60, 8);
            AnadirAngulo(catalogo, "UPN 60x60x10", 60, 60, 10);
            AnadirAngulo(catalogo, "UPN 70x70x6", 70, 70, 6);
            AnadirAngulo(catalogo, "UPN 70x70x7", 70, 70, 7);
            AnadirAngulo(catalogo, "UPN 70x70x8", 70, 70, 8);
            AnadirAngulo(catalogo, "UPN 70x70x10", 70, 70, 10);
            AnadirAngulo(catalogo, "UPN 75x75x6", 75, 75, 6);
            AnadirAngulo(catalogo, "UPN 75x75x8", 75, 75, 8);
            AnadirAngulo(catalogo, "UPN 75x75x10", 75, 75, 10);
            AnadirAngulo(catalogo, "UPN 80x80x8", 80, 80, 8);
            AnadirAngulo(catalogo, "UPN 80x80x10", 80, 80, 10);
            AnadirAngulo(catalogo, "UPN 90x90x6", 90, 90, 6);
            AnadirAngulo(catalogo, "UPN 90x90x7", 90, 90, 7);
            AnadirAngulo(catalogo, "UPN 90x90x8", 90, 90, 8);
            AnadirAngulo(catalogo, "UPN 90x90x10", 90, 90, 10);
            AnadirAngulo(catalogo, "UPN 90x90x12", 90, 90, 12);
            AnadirAngulo(catalogo, "UPN 100x100x8", 100, 100, 8);
            AnadirAngulo(catalogo, "UPN 100x100x10", 100, 100, 10);
            AnadirAngulo(catalogo, "UPN 100x100x12", 100, 100, 12);
            AnadirAngulo(catalogo, "UPN 100x100x15", 100, 100, 15);
            AnadirAngulo(catalogo, "UPN 120x120x8", 120, 120, 8);
            AnadirAngulo(catalogo, "UPN 120x120x10", 120, 120, 10);
            AnadirAngulo(catalogo, "UPN 120x120x12", 120, 120, 12);
            AnadirAngulo(catalogo, "UPN 120x120x15", 120, 120, 15);
            AnadirAngulo(catalogo, "UPN 150x150x10", 150, 150, 10);
            AnadirAngulo(catalogo, "UPN 150x150x12", 150, 150, 12);
            AnadirAngulo(catalogo, "UPN 150x150x15", 150, 150, 15);
            AnadirAngulo(catalogo, "UPN 150x150x18", 150, 150, 18);
            AnadirAngulo(catalogo, "UPN 200x200x16", 200, 200, 16);
            AnadirAngulo(catalogo, "UPN 200x200x18", 200, 200, 18);
            AnadirAngulo(catalogo, "UPN 200x200x20", 200, 200, 20);
            AnadirAngulo(catalogo, "UPN 200x200x24", 200, 200, 24);
            AnadirAngulo(catalogo, "UPN 40x25x4", 40, 25, 4);
            AnadirAngulo(catalogo, "UPN 50x30x5", 50, 30, 5);
            AnadirAngulo(catalogo, "UPN 60x30x5", 60, 30, 5);
            AnadirAngulo(catalogo, "UPN 65x50x5", 65, 50, 5);
            AnadirAngulo(catalogo, "UPN 65x50x6", 65, 50, 6);
            AnadirAngulo(catalogo, "UPN 65x50x8", 65, 50, 8);
            AnadirAngulo(catalogo, "UPN 75x50x6", 75, 50, 6);
            AnadirAngulo(catalogo, "UPN 75x50x8", 75, 50, 8);
            AnadirAngulo(catalogo, "UPN 80x40x6", 80, 40, 6);
            AnadirAngulo(catalogo, "UPN 80x40x8", 80, 40, 8);
            AnadirAngulo(catalogo, "UPN 80x60x7", 80, 60, 7);
            AnadirAngulo(catalogo, "UPN 100x50x6", 100, 50, 6);
            AnadirAngulo(catalogo, "UPN 100x50x8", 100, 50, 8);
            AnadirAngulo(catalogo, "UPN 100x50x10", 100, 50, 10);
            AnadirAngulo(catalogo, "UPN 100x65x7", 100, 65, 7);
            AnadirAngulo(catalogo, "UPN 100x65x8", 100, 65, 8);
            AnadirAngulo(catalogo, "UPN 100x65x10", 100, 65, 10);
            AnadirAngulo(catalogo, "UPN 100x75x8", 100, 75, 8);
            AnadirAngulo(catalogo, "UPN 100x75x10", 100, 75, 10);
            AnadirAngulo(catalogo, "UPN 100x75x12", 100, 75, 12);
            AnadirAngulo(catalogo, "UPN 125x75x8", 125, 75, 8);
            AnadirAngulo(catalogo, "UPN 125x75x10", 125, 75, 10);
            AnadirAngulo(catalogo, "UPN 125x75x12", 125, 75, 12);
            AnadirAngulo(catalogo, "UPN 150x75x10", 150, 75, 10);
            AnadirAngulo(catalogo, "UPN 150x75x12", 150, 75, 12);
            AnadirAngulo(catalogo, "UPN 150x75x15", 150, 75, 15);
            AnadirAngulo(catalogo, "UPN 150x90x10", 150, 90, 10);
            AnadirAngulo(catalogo, "UPN 150x90x12", 150, 90, 12);
            AnadirAngulo(catalogo, "UPN 150x90x15", 150, 90, 15);
            AnadirAngulo(catalogo, "UPN 200x100x10", 200, 100, 10);
            AnadirAngulo(catalogo, "UPN 200x100x12", 200, 100, 12);
            AnadirAngulo(catalogo, "UPN 200x100x15", 200, 100, 15);
        }

        private static void CargarUPE(Dictionary<string, CrossSection> catalogo)
        {
            // Each call passes the third number twice, once for each of the last two parameters.
            // "UPE 150x100x12" therefore builds a TSection with arguments 150, 100, 12, 12.
            AnadirT(catalogo, "UPE 38x38x5", 38, 38, 5, 5);
            AnadirT(catalogo, "UPE 51x51x6", 51, 51, 6, 6);
            AnadirT(catalogo, "UPE 51x51x7", 51, 51, 7, 7);
            AnadirT(catalogo, "UPE 64x64x8", 64, 64, 8, 8);
            AnadirT(catalogo, "UPE 76x76x8", 76, 76, 8, 8);
            AnadirT(catalogo, "UPE 76x76x10", 76, 76, 10, 10);
            AnadirT(catalogo, "UPE 89x89x10", 89, 89, 10, 10);
            AnadirT(catalogo, "UPE 100x100x10", 100, 100, 10, 10);
            AnadirT(catalogo, "UPE 100x100x12", 100, 100, 12, 12);
            AnadirT(catalogo, "UPE 127x127x13", 127, 127, 13, 13);
            AnadirT(catalogo, "UPE 140x140x16", 140, 140, 16, 16);
            AnadirT(catalogo, "UPE 152x152x16", 152, 152, 16, 16);
            AnadirT(catalogo, "UPE 152x152x19", 152, 152, 19, 19);
            AnadirT(catalogo, "UPE 178x178x20", 178, 178, 20, 20);
            AnadirT(catalogo, "UPE 203x203x23", 203, 203, 23, 23);
            AnadirT(catalogo, "UPE 150x100x12", 150, 100, 12, 12);
            AnadirT(catalogo, "UPE 200x150x16", 200, 150, 16, 16);
            AnadirT(catalogo, "UPE 250x150x18", 250, 150, 18, 18);
            AnadirT(catalogo, "UPE 300x200x20", 300, 200, 20, 20);
        }

        private static void CargarU(Dictionary<string, CrossSection> catalogo)
        {
            // The names list only height and width. Web and flange thickness come only from the
            // last two arguments, so two entries with the same height and width cannot both exist
            // here.
            AnadirU(catalogo, "U 100x50", 100, 50, 5.0, 8.5);
            AnadirU(catalogo, "U 125x65", 125, 65, 5.5, 9.5);
            AnadirU(catalogo, "U 150x75", 150, 75, 5.5, 10.0);
            AnadirU(catalogo, "U 150x90", 150, 90, 6.5, 12.0);
            AnadirU(catalogo, "U 180x75", 180, 75, 6.0, 10.5);
            AnadirU(catalogo, "U 180x90", 180, 90, 6.5, 12.5);
            AnadirU(catalogo, "U 200x75", 200, 75, 6.0, 12.5);
            AnadirU(catalogo, "U 200x90", 200, 90, 7.0, 14.0);
            AnadirU(catalogo, "U 230x75", 230, 75, 6.5, 12.5);
            AnadirU(catalogo, "U 230x90", 230, 90, 7.5, 14.0);
            AnadirU(catalogo, "U 260x75", 260, 75, 7.0, 12.0);
            AnadirU(catalogo, "U 260x90", 260, 90, 8.0, 14.0);
            AnadirU(catalogo, "U 300x90", 300, 90, 9.0, 15.5);
            AnadirU(catalogo, "U 300x100", 300, 100, 9.0, 16.5);
            AnadirU(catalogo, "U 380x100", 380, 100, 9.5, 17.5);
            AnadirU(catalogo, "U 430x100", 430, 100, 11.0, 19.0);
        }

        // Square hollow sections: side, then 1 to 5 thicknesses.
        private static void CargarSH(Dictionary<string, CrossSection> catalogo)
        {
            // Each array element produces its own entry. Side 40 with { 3, 4, 5 } adds
            // "SH40x40x3", "SH40x40x4" and "SH40x40x5".
            Anadir(catalogo, 40, new double[] { 3, 4, 5 });
            Anadir(catalogo, 50, new double[] { 3, 4, 5, 6.3 });
            Anadir(catalogo, 60, new double[] { 4, 5, 6.3, 8 });
            Anadir(catalogo, 70, new double[] { 5, 6.3, 8 });
            Anadir(catalogo, 80, new double[] { 4, 5, 6.3, 8 });
            Anadir(catalogo, 90, new double[] { 5, 6.3, 8 });
            Anadir(catalogo, 100, new double[] { 5, 6.3, 8, 10 });
            Anadir(catalogo, 120, new double[] { 5, 6.3, 8, 10, 12.5 });
            Anadir(catalogo, 140, new double[] { 6.3, 8, 10, 12.5 });
            Anadir(catalogo, 150, new double[] { 6.3, 8, 10, 12.5, 16 });
            Anadir(catalogo, 160, new double[] { 8, 10, 12.5, 16 });
            Anadir(catalogo, 180, new double[] { 8, 10, 12.5, 16 });
            Anadir(catalogo, 200, new double[] { 8, 10, 12.5, 16, 20 });
            Anadir(catalogo, 250, new double[] { 8, 10, 12.5, 16, 20 });
            Anadir(catalogo, 300, new double[] { 10, 12.5, 16, 20 });
            Anadir(catalogo, 350, new double[] { 10, 12.5, 16, 20 });
            Anadir(catalogo, 400, new double[] { 12.5, 16, 20 });
        }

        private static void CargarRH(Dictionary<string, CrossSection> catalogo)
        {
            // Longer side first, then shorter side, then the thicknesses.
            Anadir(catalogo, 50, 30, new double[] { 3, 4 });
            // Side 60 by 40 with { 3, 4, 5 } yields "RH60x40x3", "RH60x40x4" and "RH60x40x5". Each
            // is built with the same thickness passed twice.
            Anadir(catalogo, 60, 40, new double[] { 3, 4, 5 });
            Anadir(catalogo, 80, 40, new double[] { 4, 5, 6.3 });
            Anadir(catalogo, 90, 50, new double[] { 5 });
            Anadir(catalogo, 100, 50, new double[] { 4, 5, 6.3, 8 });
            Anadir(catalogo, 100, 60, new double[] { 5, 6.3, 8 });
            Anadir(catalogo, 120, 60, new double[] { 5, 6.3, 8 });
            Anadir(catalogo, 120, 80, new double[] { 5, 6.3, 8, 10 });
            Anadir(catalogo, 150, 100, new double[] { 5, 6.3, 8, 10, 12.5 });
            Anadir(catalogo, 160, 80, new double[] { 5, 6.3, 8 });
            Anadir(catalogo, 200, 100, new double[] { 5, 6.3, 8, 10, 12.5 });
            Anadir(catalogo, 200, 120, new double[] { 6.3, 8, 10, 12.5 });
            Anadir(catalogo, 250, 150, new double[] { 6.3, 8, 10, 12.5, 16 });
            Anadir(catalogo, 300, 200, new double[] { 8, 10, 12.5, 16 });
            Anadir(catalogo, 400, 200, new double[] { 10, 12.5, 16, 20 });
            Anadir(catalogo, 450, 250, new double[] { 12.5, 16 });
            Anadir(catalogo, 500, 300, new double[] { 12.5, 16, 20 });
        }

        private static void CargarCH(Dictionary<string, CrossSection> catalogo)
        {
            // Each diameter is paired with each listed thickness. 42.4 with { 3.2, 4 } adds
            // "CH42.4x3.2" and "CH42.4x4".
            AnadirCircular(catalogo, 42.4, new double[] { 3.2, 4 });
            AnadirCircular(catalogo, 48.3, new double[] { 3.2, 4, 5 });
            AnadirCircular(catalogo, 60.3, new double[] { 3.2, 4, 5 });
            AnadirCircular(catalogo, 76.1, new double[] { 3.2, 4, 5, 6.3 });
            AnadirCircular(catalogo, 88.9, new double[] { 4, 5, 6.3 });
            AnadirCircular(catalogo, 114.3, new double[] { 5, 6.3, 8 });
            AnadirCircular(catalogo, 139.7, new double[] { 5, 6.3, 8, 10 });
            AnadirCircular(catalogo, 168.3, new double[] { 5, 6.3, 8, 10, 12.5 });
            AnadirCircular(catalogo, 193.7, new double[] { 6.3, 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 219.1, new double[] { 6.3, 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 244.5, new double[] { 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 273.0, new double[] { 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 323.9, new double[] { 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 355.6, new double[] { 8, 10, 12.5, 16 });
            AnadirCircular(catalogo, 406.4, new double[] { 10, 12.5, 16 });
            AnadirCircular(catalogo, 457.0, new double[] { 10, 12.5, 16 });
            AnadirCircular(catalogo, 508.0, new double[] { 10, 12.5, 16 });
        }

        /// <summary>
        /// Formats dimensions for the generated names. It keeps at most two decimals and drops
        /// trailing zeros and a bare decimal point: 40 gives "40", 6.3 gives "6.3", 273.0 gives
        /// "273".
        /// </summary>
        private static string Escribir(double valor)
        {
            // The invariant culture always writes '.' as the separator. Without it, a machine
            // using a comma would produce names like "SH50x50x6,3" that the tables never look up.
            return valor.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Exposes the dictionary's live key collection, not a copy. Because an indexer write to an
        /// existing key keeps the original key, a name keeps the spelling of the first entry under
        /// it even after a case-different replacement.
        /// </summary>
        public static IEnumerable<string> Names => metallicos.Keys;

        /// <summary>
        /// Builds a new list on each call, so callers can change it without affecting the catalog,
        /// though the section objects themselves are shared. A null prefix keeps every section. An
        /// empty prefix keeps every section whose Designation is not null, since every string
        /// starts with "".
        /// </summary>
        public static IReadOnlyList<CrossSection> All(string prefix = null)
        {
            var lista = new List<CrossSection>();
            // The prefix test runs against each section's Designation, not the dictionary key, and
            // ignores case. "ipe" and "IPE " therefore both select the IPE table entries. "IPE"
            // without a space would also pick up any other designation that begins with those
            // letters.
            foreach (var sec in metallicos.Values)
                if (prefix == null
                    || (sec.Designation != null && sec.Designation.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                    lista.Add(sec);
            // Sorts by the Area property, smallest first. List.Sort is not stable, so sections
            // with equal area may come back in any order between calls.
            lista.Sort((a, b) => a.Area.CompareTo(b.Area));
            return lista;
        }

        /// <summary>
        /// Counts distinct designations after all replacements, so it can be smaller than the
        /// number of table calls and file lines.
        /// </summary>
        public static int Count => metallicos.Count;

        /// <summary>
        /// Looks up one section by designation, ignoring case. On a miss it returns false and sets
        /// section to null.
        /// </summary>
        public static bool TryGet(string designation, out CrossSection section)
        {
            // Dictionary lookups throw on a null key, so null is looked up as the empty string
            // instead. No table entry has an empty name, and ParsearLinea rejects one.
            return metallicos.TryGetValue(designation ?? string.Empty, out section);
        }
    }
}
