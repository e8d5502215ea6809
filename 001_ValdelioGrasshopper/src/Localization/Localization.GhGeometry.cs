#pragma warning disable

namespace Localization
{
    // Texts of the geometry components: nodes, extend, intersect, project, planar surfaces,
    // centre lines / surfaces / meshes, constrained meshes, and the helpers they share.
    internal partial class StringTable
    {
        // Numbered texts shared with other components.
        public static string TextValue86() => "Position";
        public static string TextValue117() => "0.##";
        public static string TextValue127() => "Assignment";
        public static string TextValue128() => "Mark";
        public static string TextValue129() => "Tag";
        public static string TextValue130() => "Label";
        public static string TextValue131() => "Object ";
        public static string TextValue132() => " object(s) gave no mid-surface: they are not closed solids, or no pair of opposite faces lies within the maximum distance.";
        public static string TextValue133() => "0";
        public static string TextValue134() => " plates";
        public static string TextValue267() => "OK";
        public static string TextValue280() => " vertices, ";
        public static string LookupString1003() => "Direction";
        public static string LookupString1029() => "Pos";

        // Sub-categories.
        public static string GEOMETRY() => "Geometry";
        public static string DataSubcategory() => "Geometry";
        public static string Utility() => "Utility";
        public static string ProjectToTargetsCategory() => "Geometry";
        public static string ead() => "Geometry";
        public static string dyt() => "Meshing";

        // GH_Node
        public static string NodeDescription() => "Makes a structural node from a point, or changes the id or the position of a node.";
        public static string NodeGUID() => "6e0c3a5b-94d1-4f27-8b6a-2c7d1e9f4a03";
        public static string IconNode() => "node.png";
        public static string NodeInputDescription() => "Node to change (optional)";
        public static string PropertyIdInputDescription() => "Id of the node (optional); the input node's id is kept when empty";
        public static string PositionInputDescription() => "Position of the node";
        public static string NodeResultDescription() => "The structural node";
        public static string PropertyIdResultDescription() => "Id of the node";
        public static string UnknownPropertyId() => "?";
        public static string NodeDotOutputName() => "Dot";
        public static string NodeTextOutputName() => "Text";
        public static string TextDotOutputDescription() => "Text dot with the node's id at its position";
        public static string TextOutputDescription() => "Text with the node's id beside its position";
        public static string ShowAlldataAttributes() => "Hide unconnected parameters";
        public static string EnableTextDot() => "Text dot output";
        public static string EnableText() => "Text output";
        public static string ToggleTextDotUndo() => "Toggle text dot output";
        public static string ToggleTextUndo() => "Toggle text output";
        public static string NodeGhDotEnabled() => "HideUnconnected";
        public static string NodeGhTextDotEnabled() => "TextDotEnabled";
        public static string NodeGhTextDotText() => "TextEnabled";

        // GH_ExtendCurvesToCurves / GH_ExtendCurvesToSurfaces
        public static string GH_ExtendCurvesToCurves_Name() => "Extend Curves To Curves";
        public static string GH_ExtendCurvesToCurves_Nickname() => "ExtCrv";
        public static string GH_ExtendCurvesToCurves_Description() => "Extends the free ends of curves along their end tangents until they meet another curve. The input curves are targets of each other; more targets can be given.";
        public static string GH_ExtendCurvesToCurves_ComponentGuid() => "b1f4e7a2-3c86-4d05-9e1b-7a2c5d8f6e14";
        public static string GH_ExtendCurvesToCurves_IconResourceName() => "extend_curves_to_curves.png";
        public static string GH_ExtendCurvesToCurves_InCurves_Name() => "Curves";
        public static string GH_ExtendCurvesToCurves_InCurves_Description() => "Curves, or curve assignments, whose ends are extended";
        public static string GH_ExtendCurvesToCurves_InTargets_Name() => "Targets";
        public static string GH_ExtendCurvesToCurves_InTargets_Nickname() => "Tgt";
        public static string GH_ExtendCurvesToCurves_InTargets_Description() => "Further curves, or curve assignments, to extend to (optional)";
        public static string GH_ExtendCurvesToCurves_InHitTolerance_Description() => "Distance within which an extended end counts as meeting a target curve";
        public static string GH_ExtendCurvesToCurves_InExtensionLimit_Name() => "Maximum Extension";
        public static string GH_ExtendCurvesToCurves_InExtensionLimit_Nickname() => "Max";
        public static string GH_ExtendCurvesToCurves_InExtensionLimit_Description() => "Longest distance an end may be extended; 0 for no limit";
        public static string GH_ExtendCurvesToCurves_OutCurves_Name() => "Curves";
        public static string GH_ExtendCurvesToCurves_OutCurves_Description() => "The curves, or curve assignments, with their ends extended";
        public static string GH_ExtendCurvesToCurves_OutSuccessful_Name() => "Extended";
        public static string GH_ExtendCurvesToCurves_OutSuccessful_Description() => "True for each curve of which at least one end was extended";
        public static string GH_ExtendCurvesToSurfaces_Name() => "Extend Curves To Surfaces";
        public static string GH_ExtendCurvesToSurfaces_Nickname() => "ExtSrf";
        public static string GH_ExtendCurvesToSurfaces_Description() => "Extends the free ends of curves along their end tangents until they meet a surface, a plane or a level.";
        public static string GH_ExtendCurvesToSurfaces_ComponentGuid() => "4c8a2d6f-1b37-4e90-a5c2-9d6e3f1b7a28";
        public static string GH_ExtendCurvesToSurfaces_IconResourceName() => "extend_curves_to_surfaces.png";
        public static string GH_ExtendCurvesToSurfaces_InSurfaces_Name() => "Surfaces";
        public static string GH_ExtendCurvesToSurfaces_InSurfaces_Description() => "Surfaces, breps, planes, or level heights (numbers, as horizontal planes) to extend to";
        public static string GH_ExtendCurvesToSurfaces_InHitTolerance_Description() => "Distance within which an extended end counts as meeting a surface";
        public static string GH_ExtendCurvesToSurfaces_NothingExtended() => "No surface, plane or level to extend to: the curves are passed on unchanged.";

        // GH_IntersectCurvesByCurves / ByPoints / ByTargets
        public static string eby() => "Intersect Curves By Curves";
        public static string ebz() => "IntCrv";
        public static string eca() => "Splits curves where they cross each other: each intersection becomes a node of both curves.";
        public static string ecb() => "d5a9c3e1-7f24-4b68-8e0d-3b1f6a9c2e75";
        public static string ecc() => "intersect_curves_by_curves.png";
        public static string eag() => "Curves";
        public static string ecd() => "Curves, or curve assignments, to split";
        public static string dyx() => "Tolerance";
        public static string ebg() => "Tol";
        public static string ece() => "Distance within which two curves count as intersecting";
        public static string ecf() => "Node Tolerance";
        public static string ecg() => "NTol";
        public static string ech() => "Intersection points closer than this become one node, and a node this close to an existing vertex reuses it";
        public static string eci() => "The curves, or curve assignments, split at the intersections";
        public static string ecj() => "Points";
        public static string eck() => "The intersection points, merged within the node tolerance";
        public static string ebn() => "Split";
        public static string ecl() => "True for each input that got at least one new node";
        public static string ecm() => "Intersect Curves By Points";
        public static string ecn() => "IntPts";
        public static string eco() => "Splits curves at the given points that lie on them: each such point becomes a node of the curve.";
        public static string ecp() => "8f2b6d4a-c931-4e57-b0a8-5e7c1d3f9b46";
        public static string ecq() => "intersect_curves_by_points.png";
        public static string ecr() => "Curves, or curve assignments, to split at the points";
        public static string ecs() => "Points at which the curves are split";
        public static string ect() => "Distance within which a point counts as lying on a curve";
        public static string ecu() => "The curves, or curve assignments, split at the points";
        public static string ecv() => "The points at which curves were split, merged within the node tolerance";
        public static string ecw() => "Intersect Curves By Targets";
        public static string ecx() => "IntTgt";
        public static string ecy() => "Splits curves where they cross surfaces, planes or levels: each crossing becomes a node of the curve.";
        public static string ecz() => "2a7e5c9b-4d16-4f83-9c2e-6b8d0a4f1e57";
        public static string eda() => "intersect_curves_by_targets.png";
        public static string ebu() => "Targets";
        public static string edb() => "Surfaces, breps, planes, or level heights (numbers, as horizontal planes) that cut the curves";
        public static string ebx() => "No valid target: give surfaces, planes or level heights. The curves are passed on unchanged.";

        // GH_ProjectCurvesToPoints
        public static string ProjectCurvesToPointsLabel() => "Project Curves To Points";
        public static string ProjectCurvesToPointsNickname() => "PrjPts";
        public static string ProjectCurvesToPointsDescription() => "Moves the vertices of curves onto the nearest target point within the distance, so that curves that nearly meet share their points.";
        public static string ProjectCurvesToPointsGUID() => "e3c71b9d-5a48-4f26-8d1e-0c9b4a7f2d63";
        public static string IconProjectCurvesToPoints() => "project_curves_to_points.png";
        public static string ClosedCurves() => "Curves";
        public static string Curves() => "Curves whose vertices are moved";
        public static string PointsParameterName() => "Points";
        public static string ProjectCurvesToPointsPointsDescription() => "Target points";
        public static string ToleranceTitle() => "Tolerance";
        public static string ProjectCurvesToPointsToleranceDescription() => "Largest distance a vertex is moved to reach a point";
        public static string ProjectCurvesToPointsModifiedCurvesDescription() => "The curves with their vertices moved onto the points";
        public static string SynergyDataSet() => "Modified";
        public static string ProjectCurvesToPointsModifiedFlagsDescription() => "True for each curve of which a vertex was moved";
        public static string ProjectCurvesToPointsNoPoints() => "No target points: the curves are passed on unchanged.";
        public static string ProjectCurvesToPointsNoMatchFound() => "No curve vertex lies within the tolerance of a point.";

        // GH_ProjectToTargets
        public static string ProjectToTargetsName() => "Project To Targets";
        public static string ProjectToTargetsNickname() => "PrjTgt";
        public static string ProjectToTargetsDescription() => "Moves points, the control points of geometry, and the points of assignments onto the nearest surface, plane or level within the tolerance, along a direction or the shortest way.";
        public static string ProjectToTargetsGuid() => "7b4d1f8e-2a65-4c39-b7e0-1d5c8a3f6b92";
        public static string ProjectToTargetsIcon() => "project_to_targets.png";
        public static string ProjectInputsDescription() => "Points, curves, surfaces, meshes or assignments to project";
        public static string TargetsInputName() => "Targets";
        public static string ProjectTargetsDescription() => "Surfaces, breps, planes, or level heights (numbers, as horizontal planes) to project onto";
        public static string ToleranceInputName() => "Tolerance";
        public static string ToleranceInputNickname() => "Tol";
        public static string ProjectToleranceDescription() => "Largest distance a point is moved";
        public static string ProjectDirectionDescription() => "Direction to project along (optional); the closest point is used when empty";
        public static string ProjectOutputDescription() => "The projected geometry and assignments";
        public static string TouchedOutputName() => "Touched";
        public static string ProjectTouchedDescription() => "True for each input of which at least one point was moved";
        public static string ProjectNoValidTargetsError() => "No valid target: give surfaces, planes or level heights. The inputs are passed on unchanged.";

        // GH_PlanarSurfaces
        public static string PlanarSurfacesLabel() => "Planar Surfaces";
        public static string PlanarSurfacesNickname() => "PlnSrf";
        public static string PlanarSurfacesDescription() => "Makes planar surfaces from closed planar curves: curves in the same plane are taken together, so that curves inside others become holes.";
        public static string PlanarSurfacesGUID() => "c9e2a4f7-6b13-4d58-a0c7-8e3b5d1f9a24";
        public static string IconPlanarSurfaces() => "planar_surfaces.png";
        public static string PlanarSurfacesClosedCurvesDescription() => "Closed planar curves: outer boundaries and holes";
        public static string PlanarSurfacesToleranceDescription() => "Tolerance for planarity and for curves sharing a plane; 0 uses the document tolerance";
        public static string Surfaces() => "Surfaces";
        public static string PlanarSurfacesOutputSurfacesDescription() => "The planar surfaces";
        public static string OuterLoop() => "Outer Loops";
        public static string PlanarSurfacesOutputOuterLoopDescription() => "Outer boundary curves of the surfaces";
        public static string InnerLoop() => "Inner Loops";
        public static string InnerLoopNickname() => "H";
        public static string PlanarSurfacesOutputInnerLoopDescription() => "Hole boundary curves of the surfaces";
        public static string PlanarSurfacesNonClosedRemoved() => " open curve(s) left out.";
        public static string PlanarSurfacesNoPlaneRemoved() => " non-planar curve(s) left out.";
        public static string PlanarSurfacesNoValidSurface() => "No planar surface could be made from the curves.";
        public static string PlanarSurfacesFamiliesDetected() => " plane(s), ";
        public static string PlanarSurfacesSurfacesBuilt() => " surface(s), ";
        public static string PlanarSurfacesInnerLoops() => " hole(s)";

        // GH_GetCenterlines / GH_GetCenterSurfaces / GH_GetCenterMeshes
        public static string CenterlinesName() => "Get Centre Lines";
        public static string CenterlinesNickname() => "Centrelines";
        public static string CenterlinesDescription() => "Finds the centre line of each beam-like solid (brep, extrusion or mesh) from its vertices.";
        public static string CenterlinesGuid() => "5d8b3e1a-9c47-4f62-8a0d-2e6c4b9f1d37";
        public static string CenterlinesIcon() => "get_centerlines.png";
        public static string CenterlinesGeometryDescription() => "Beam-like solids: breps, extrusions or meshes";
        public static string ToleranceName() => "Tolerance";
        public static string ToleranceDescription() => "Geometric tolerance; values of 0 or less use 1";
        public static string CenterlinesOutputDescription() => "The centre lines, one per solid (empty where none was found)";
        public static string AssignmentName() => "Assignment";
        public static string CenterlinesAssignmentDescription() => "Name of each solid: its Rhino object name or user text, else its index";
        public static string CenterlinesFailureText() => " object(s) gave no centre line.";
        public static string CenterlinesCountSeparator() => " / ";
        public static string CenterSurfacesName() => "Get Centre Surfaces";
        public static string CenterSurfacesNickname() => "MidSrf";
        public static string CenterSurfacesDescription() => "Finds the mid-surfaces of plate-like solids (slabs, walls) as planar surfaces, with the thickness of each plate.";
        public static string CenterSurfacesGuid() => "a4f6c8e2-1d39-4b75-9e0a-7c3d5b8f2e61";
        public static string CenterSurfacesIcon() => "get_center_surfaces.png";
        public static string CenterSurfacesGeometryDescription() => "Plate-like solids: breps, extrusions or meshes";
        public static string MaxDistanceName() => "Max Distance";
        public static string MaxDistanceDescription() => "Largest thickness: opposite faces farther apart than this are not paired";
        public static string CenterSurfacesOutputName() => "Surfaces";
        public static string CenterSurfacesOutputDescription() => "The mid-surfaces";
        public static string CenterSurfacesThicknessDescription() => "Thickness of each plate";
        public static string AssignmentNickname() => "A";
        public static string AssignmentDescription() => "Name of the solid each plate comes from: its Rhino object name or user text, else its index";
        public static string CenterMeshesName() => "Get Centre Meshes";
        public static string CenterMeshesNickname() => "MidMsh";
        public static string CenterMeshesDescription() => "Finds the mid-surfaces of plate-like solids (slabs, walls) as meshes, with the thickness of each plate.";
        public static string CenterMeshesGuid() => "f1b3d5a7-8e24-4c69-b2d0-4a6e8c1f3b95";
        public static string CenterMeshesIcon() => "get_center_meshes.png";
        public static string CenterMeshesGeometryDescription() => "Plate-like solids: breps, extrusions or meshes";
        public static string CenterMeshesOutputName() => "Meshes";
        public static string CenterMeshesOutputDescription() => "The mid-surfaces as meshes";
        public static string CenterMeshesThicknessDescription() => "Thickness of each plate";
    }
}
