/*
 * Flattens the model inputs a component receives into one list of GeometryAssignment objects.
 * Expand walks the incoming goo: assignment goo is passed through, and each model goes through
 * All. All converts line and area elements with the element overload of ToAssignment, yields
 * solids as they stand, and turns supports and point loads into point markers. Beam offsets are
 * scaled by mmToModel before being added to node positions, while node positions are used as they
 * are.
 */
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel.Types;
using Localization;

namespace Valdelio.Grasshopper.Types;

// A structural model, restated as one GeometryAssignment per piece of
// the model (see CurveAssignment, SurfaceAssignment, SolidAssignment,
// PointAssignment in Valdelio.Core/StructuralModels).
public static class ModelAssignments
{
    // Everything a component may be given and call a model, as the
    // assignments it consists of: a model goo itself, or an assignment
    // goo passed through. Nothing else.
    public static List<GeometryAssignment> Expand(
        IEnumerable<IGH_Goo> goos, double mmToModel)
    {
        // A null input sequence gives an empty list rather than an error.
        var result = new List<GeometryAssignment>();
        if (goos is null)
            return result;

        foreach (var goo in goos)
        {
            // Goo of any other type, and null entries, match neither pattern and are dropped
            // without notice.
            if (goo is GH_GeometryAssignment assignment)
            {
                // Assignment goo with no value is skipped, so the result never holds null from
                // this branch.
                if (assignment.Value is not null)
                    result.Add(assignment.Value);
            }
            else if (goo is GH_Model model)
            {
                // A model's assignments are appended in All's order: beams and shells, then
                // solids, supports and loads.
                if (model.Value is not null)
                    result.AddRange(All(model.Value, mmToModel));
            }
        }
        return result;
    }

    // Each piece converted; elements nothing could be built from are
    // passed over.
    public static IEnumerable<GeometryAssignment> All(
        StructuralModel m, double mmToModel)
    {
        // All is an iterator, so the model's collections are read only while it is enumerated;
        // Expand enumerates it at once through AddRange.
        foreach (var element in m.LineElements)
        {
            // The element overload returns null for anything that is neither a beam nor a shell
            // element, and those are skipped here.
            var assignment = ToAssignment(element, mmToModel);
            if (assignment is not null)
                yield return assignment;
        }

        foreach (var element in m.AreaElements)
        {
            var assignment = ToAssignment(element, mmToModel);
            if (assignment is not null)
                yield return assignment;
        }

        // Solids are already assignments and are yielded as the same objects, not copies.
        foreach (var solid in m.Solids)
            yield return solid;

        foreach (var support in m.Supports)
            yield return ToAssignment(support);

        foreach (var load in m.Loads)
            yield return ToAssignment(load);
    }

    /// <summary>
    /// Chooses the result by runtime type: a beam element becomes a CurveAssignment, a shell
    /// element a SurfaceAssignment, and anything else null.
    /// </summary>
    public static GeometryAssignment ToAssignment(Element element, double mmToModel)
    {
        if (element is BeamElement beamElement)
        {
            // If the element's property is not a BeamSectionProperty, section is null, the id
            // becomes an empty string, the name comes from the string table, and Section and
            // Material stay null.
            var section = beamElement.Property as BeamSectionProperty;
            var sectionId = section?.Id.ToString() ?? string.Empty;
            var property = new BeamProperty(
                sectionId,
                section?.Name ?? StringTable.TextValue43())
            {
                Section = section?.Section,
                Material = section?.Material,
                Type = BeamType.Beam
            };
            // The element's Id stands in when Name is null or empty, and the chosen value serves
            // as both Id and Name.
            var id = string.IsNullOrEmpty(beamElement.Name)
                ? beamElement.Id.ToString()
                : beamElement.Name;
            // Only the first ReleaseProperties is used, and it feeds both ends: its I-suffixed
            // flags go to the start release and its J-suffixed flags to the end release.
            var releaseProperties = beamElement.Properties
                .OfType<ReleaseProperties>()
                .FirstOrDefault();
            // Every node is shifted by the same offset; with an offset of (0, 0, 100) and
            // mmToModel 0.001, each point moves up 0.1. Properties and Loads are new lists, so
            // adding to them leaves the element's own collections unchanged.
            return new CurveAssignment(property)
            {
                Id = id,
                Name = id,
                Points = beamElement.Nodes
                    .Select(node => node.Position
                        + beamElement.Offset * mmToModel)
                    .ToList(),
                Justification = beamElement.Justification,
                RotationDegrees = beamElement.RotationDegrees,
                StartRelease = releaseProperties is null
                    ? BeamRelease.None
                    : new BeamRelease(
                        releaseProperties.PI,
                        releaseProperties.V2I,
                        releaseProperties.V3I,
                        releaseProperties.TI,
                        releaseProperties.M2I,
                        releaseProperties.M3I),
                EndRelease = releaseProperties is null
                    ? BeamRelease.None
                    : new BeamRelease(
                        releaseProperties.PJ,
                        releaseProperties.V2J,
                        releaseProperties.V3J,
                        releaseProperties.TJ,
                        releaseProperties.M2J,
                        releaseProperties.M3J),
                Properties = beamElement.Properties.ToList(),
                Loads = beamElement.Loads.ToList()
            };
        }

        if (element is ShellElement shellElement)
        {
            var section = shellElement.Section;
            var property = new ShellProperty(
                section.Id.ToString(),
                section.Name)
            {
                Material = section.Material,
                Type = section.Type,
                Thickness = section.Thickness
            };
            var id = string.IsNullOrEmpty(shellElement.Name)
                ? shellElement.Id.ToString()
                : shellElement.Name;
            // Shell boundary points are the raw node positions, and no offset is applied.
            return new SurfaceAssignment(property)
            {
                Id = id,
                Name = id,
                BoundaryPoints = shellElement.Nodes.Select(node => node.Position).ToList(),
                Properties = shellElement.Properties.ToList(),
                Loads = shellElement.Loads.ToList()
            };
        }

        return null;
    }

    // A node's bearing as an assignment. The id reuses the support's own
    // id.
    public static GeometryAssignment ToAssignment(Support s)
    {
        // The property and the marker both take the support's id, and all six fixity flags and six
        // stiffnesses are copied across.
        var marker = new PointAssignment(new SupportProperty(s.Id.ToString(), StringTable.TextValue44())
        {
            Tx = s.Tx, Ty = s.Ty, Tz = s.Tz,
            Rx = s.Rx, Ry = s.Ry, Rz = s.Rz,
            Kx = s.Kx, Ky = s.Ky, Kz = s.Kz,
            Krx = s.Krx, Kry = s.Kry, Krz = s.Krz,
        })
        {
            Id = s.Id.ToString(),
            Name = StringTable.TextValue44()
        };
        // The marker's location is the supported node's position.
        marker.Point = s.Node.Position;
        return marker;
    }

    // A node load as a marker at the node it acts on. The id reuses the
    // load's own id.
    public static GeometryAssignment ToAssignment(PointLoad l)
    {
        // The marker's property carries the load's force and moment vectors unchanged.
        var marker = new PointAssignment(new LoadProperty(l.Id.ToString(), StringTable.TextValue31())
            {
                Force = l.Force,
                Moment = l.Moment,
            })
        {
            Id = l.Id.ToString(),
            Name = StringTable.TextValue31()
        };
        marker.Point = l.Node.Position;
        return marker;
    }
}
