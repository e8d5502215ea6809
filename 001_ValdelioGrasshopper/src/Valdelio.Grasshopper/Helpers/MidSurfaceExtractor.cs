/*
 * Runs mid-surface extraction for a list of input geometries on behalf of a component. It reads
 * the geometry, tolerance and max distance inputs, meshes each item and passes the mesh to
 * MeshMidSurface.Extract. Every returned plate that has geometry adds one entry to each of the
 * three output lists, and all plates from one input share that input's label. It also writes the
 * component's error message and Message count.
 */
using System;
using System.Collections.Generic;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class MidSurfaceExtractor
    {
        public static void ExtractMidSurfaces(GH_Component component, IGH_DataAccess da, int inGeometry,
            int inTolerance, int inMaxDistance, MeshMidSurface.Output output,
            out List<GeometryBase> midSurfaces, out List<double> thickness, out List<string> assignments)
        {
            // The lists are created before any early return, so callers always get non-null,
            // possibly empty lists.
            midSurfaces = new List<GeometryBase>();
            thickness = new List<double>();
            assignments = new List<string>();

            List<IGH_GeometricGoo> items = new List<IGH_GeometricGoo>();
            if (!da.GetDataList(inGeometry, items))
            {
                return;
            }

            double tolerance = 1.0;
            double maxDistance = 2000.0;
            // GetData leaves the default in place when nothing is read, so an unconnected input
            // keeps 1.0 or 2000.0.
            da.GetData(inTolerance, ref tolerance);
            da.GetData(inMaxDistance, ref maxDistance);
            tolerance = GeometryUtilities.PositiveOrDefault(tolerance);
            int failed = 0;

            for (int i = 0; i < items.Count; i++)
            {
                IGH_GeometricGoo item = items[i];
                GeometryBase raw = GH_Convert.ToGeometryBase(item);
                Mesh mesh = raw != null ? GeometryUtilities.ConvertToMesh(raw) : null;

                // An item counts as failed when it cannot be converted or meshed, when extraction
                // throws, or when extraction yields no plates.
                if (mesh == null)
                {
                    failed++;
                    continue;
                }

                List<MeshMidSurface.Plate> plates;
                try
                {
                    // A negative max distance is passed as 0.
                    plates = MeshMidSurface.Extract(mesh, tolerance, Math.Max(0.0, maxDistance), output);
                }
                catch
                {
                    plates = null;
                }

                if (plates == null || plates.Count == 0)
                {
                    failed++;
                    continue;
                }

                string label = GeometryUtilities.GetObjectName(item, i);
                foreach (MeshMidSurface.Plate plate in plates)
                {
                    GeometryBase geometry = plate.Geometry;
                    if (geometry == null)
                    {
                        // Plates without geometry are skipped without counting as failures, so the
                        // failure count is per input item while the outputs are per plate.
                        continue;
                    }

                    midSurfaces.Add(geometry);
                    thickness.Add(plate.Thickness);
                    assignments.Add(label);
                }
            }

            if (failed > 0)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{failed}{StringTable.TextValue132()}");
            }

            // Message shows the number of output plates, not inputs. For example, 2 inputs
            // yielding 3 and 1 plates show 4.
            component.Message = midSurfaces.Count.ToString(StringTable.TextValue133()) + StringTable.TextValue134();
        }
    }
}
