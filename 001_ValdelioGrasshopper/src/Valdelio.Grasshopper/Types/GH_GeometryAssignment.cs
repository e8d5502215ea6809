using System;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.RhinoShared;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Wraps any <see cref="GeometryAssignment"/> (curve, surface, or volume) so it can travel
    /// along a GH wire. Downstream GH components that take a Brep can consume a beam
    /// assignment directly through <see cref="CastTo{T}"/>.
    /// </summary>
    public class GH_GeometryAssignment : GH_Goo<GeometryAssignment>
    {
        public GH_GeometryAssignment()
        {
        }

        public GH_GeometryAssignment(GeometryAssignment value)
        {
            Value = value;
        }

        public GH_GeometryAssignment(GH_GeometryAssignment other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_GEOMETRY_ASSIGNMENT_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_GEOMETRY_ASSIGNMENT_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_GeometryAssignment(this);

        public override string ToString() => Value?.ToString() ?? "Unset assignment";

        /// <summary>
        /// Build a closed solid from this assignment. Curve assignments with a <see cref="BeamProperty"/>
        /// become an extruded cross-section instance; all other assignments return false.
        /// </summary>
        public bool TryBuildBrep(bool capEnds, out Brep? brep)
        {
            // Set up front so every false return leaves the out value null.
            brep = null;
            // Only a curve assignment whose property is a BeamProperty with a section can become a
            // solid. Surface and volume assignments always fall through to false.
            if (Value is CurveAssignment curve
                && curve.Property is BeamProperty beam
                && beam.Section != null)
            {
                return BeamExtruder.TryBuild(curve, beam.Section, capEnds, out brep);
            }

            return false;
        }

        /// <summary>
        /// Adds a Brep target so a beam assignment with a <see cref="BeamProperty"/> can be
        /// plumbed straight into Brep consumers downstream.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            Type targetType = typeof(T);
            // Requests for Brep or any of its base types, object included, are answered with a
            // freshly built Brep. A failed build returns false here rather than falling back to
            // the base cast.
            if (targetType.IsAssignableFrom(typeof(Brep)))
            {
                // Ends are capped so the result is the closed solid the summary promises.
                if (TryBuildBrep(capEnds: true, out Brep? brep))
                {
                    target = (T)(object)brep!;
                    return true;
                }
                return false;
            }

            // Reached only when T is not a base of Brep. It does the same build, wrapped for GH.
            if (targetType.IsAssignableFrom(typeof(GH_Brep)))
            {
                if (TryBuildBrep(capEnds: true, out Brep? brep))
                {
                    target = (T)(object)new GH_Brep(brep!);
                    return true;
                }
                return false;
            }

            // Every other target gets the default GH_Goo behaviour.
            return base.CastTo(ref target);
        }
    }
}
