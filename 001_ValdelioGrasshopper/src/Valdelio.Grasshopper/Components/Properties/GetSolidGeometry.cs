/*
 * Turns structural element assignments into Rhino geometry. Elements are expanded with a
 * millimetre-to-model scale, and each assignment is dispatched by type to a builder that fills one
 * of four output lists with bodies or symbols. Curve assignments give profile solids or fallback
 * polylines, plus release and line-load symbols. Surfaces give planar breps from their boundary,
 * solids are converted directly, and points give support or load symbols. After the outputs are
 * set, every item is also passed to AddPreview with a colour fixed per list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Properties {
	/// <summary>
	/// Grasshopper component that emits the Rhino-side geometry of structural assignments,
	/// together with symbols for beam releases, supports and loads. The same data feeds the
	/// preview drawn on the canvas.
	/// </summary>
	public sealed class GH_GetSolidGeometry : GH_ValdelioComponent {
		/// <summary>
		/// Parameter indices captured at registration and used by SolveInstance to address inputs
		/// and outputs.
		/// </summary>
		private int elementListIndex;
		private int scaleIndex;
		private int loadLengthIndex;
		private int solidListIndex;
		private int otherListIndex;
		private int brepListIndex;
		private int symbolListIndex;
		/// <summary>
		/// Preview colour per output list: ColorCurve for Solids, ColorSymbol for Curves and
		/// Surfaces, ColorSurface for Brep and ColorLoad for Symbols.
		/// </summary>
		private static readonly Color ColorCurve = Color.FromArgb(150, 150, 160);
		private static readonly Color ColorSymbol = Color.FromArgb(230, 90, 30);
		private static readonly Color ColorSurface = Color.FromArgb(60, 120, 200);
		private static readonly Color ColorLoad = Color.FromArgb(200, 40, 40);

		public GH_GetSolidGeometry()
			: base("GetSolidGeometry", "GetSolidGeo", "Description", StringTable.CachedText456()) {
		}

		public override Guid ComponentGuid => new Guid(StringTable.CachedText608());

		protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText609());

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		protected override void RegisterInputParams(GH_InputParamManager pManager) {
			elementListIndex = pManager.AddGenericParameter("Elements", "E", "Elements to generate solid geometry for", GH_ParamAccess.list);
			scaleIndex = pManager.AddNumberParameter("Scale", "Sc", "Scale factor for symbol size; 1.0 = one analysis-model unit", GH_ParamAccess.item, 1.0);
			loadLengthIndex = pManager.AddNumberParameter("Load Length", "LL", "Analysis-model length of the extruded line load bars; 0.5 = half a model unit", GH_ParamAccess.item, 0.5);
			pManager[scaleIndex].Optional = true;
			pManager[loadLengthIndex].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
			solidListIndex = pManager.AddGeometryParameter("Solids", "S", "List of solid geometry", GH_ParamAccess.list);
			otherListIndex = pManager.AddGeometryParameter("Curves and Surfaces", "C", "List of curve and surface geometry", GH_ParamAccess.list);
			brepListIndex = pManager.AddBrepParameter("Brep", "B", "List of surface geometry", GH_ParamAccess.list);
			symbolListIndex = pManager.AddGeometryParameter("Symbols", "Sym", "Symbols of boundary/load conditions as Rhino geometries grouped by element id", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess da) {
			List<IGH_Goo> data = new List<IGH_Goo>();
			if (!da.GetDataList(elementListIndex, data) || data.Count == 0) {
				return;
			}
			var doc = Rhino.RhinoDoc.ActiveDoc;
			// Factor from millimetres to model units, e.g. 0.001 in a metre model, or 1.0 with no
			// active document.
			double scale = doc != null ? Rhino.RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem) : 1.0;
			List<GeometryAssignment> assignments = ModelAssignments.Expand(data, scale);
			double symbolScale = 1.0;
			// These locals match the registered defaults, and GetData leaves them unchanged when
			// it has nothing to read.
			double loadLength = 0.5;
			da.GetData(scaleIndex, ref symbolScale);
			da.GetData(loadLengthIndex, ref loadLength);

			// All symbol dimensions derive from the one Scale input: at 2.0 release symbols get
			// size 1.0, support symbols 2.0, support boxes 1.2 and load arrows width 0.6.
			double symbolSize = symbolScale * 0.5;
			double pointSymbolSize = symbolScale;
			double boxSize = symbolScale * 0.6;
			double arrowWidth = symbolScale * 0.3;
			// Planar brep construction uses the document tolerance, or 0.001 when no document is
			// open.
			double tolerance = doc != null ? doc.ModelAbsoluteTolerance : 0.001;

			List<GeometryBase> solids = new List<GeometryBase>();
			List<GeometryBase> lineSurfaces = new List<GeometryBase>();
			List<Brep> breps = new List<Brep>();
			List<GeometryBase> symbols = new List<GeometryBase>();
			// All solid geometries are passed to WarmCache once, before the per-item ToRhino
			// conversions in the loop.
			SolidConvert.WarmCache(assignments.OfType<SolidAssignment>().Select(a => a.Geometry));
			foreach (var assignment in assignments) {
				// Assignments of any type not matched here add nothing to any output.
				switch (assignment) {
					case CurveAssignment curveAssign:
						AddCurveAssignment(curveAssign, symbolSize, loadLength, solids, lineSurfaces, symbols);
						break;
					case SurfaceAssignment surfaceAssign:
						AddSurfaceAssignment(surfaceAssign, tolerance, solids);
						break;
					case SolidAssignment solidAssign: {
						GeometryBase solid = SolidConvert.ToRhino(solidAssign.Geometry);
						// A failed conversion is dropped rather than adding a null item.
						if (solid == null) {
							break;
						}
						solids.Add(solid);
						break;
					}
					case PointAssignment pointAssign:
						AddPointAssignment(pointAssign, pointSymbolSize, boxSize, loadLength, arrowWidth, breps, symbols);
						break;
				}
			}

			da.SetDataList(solidListIndex, solids);
			da.SetDataList(otherListIndex, lineSurfaces);
			da.SetDataList(brepListIndex, breps);
			da.SetDataList(symbolListIndex, symbols);
			foreach (GeometryBase solid in solids) {
				AddPreview(solid, ColorCurve);
			}
			foreach (GeometryBase lineSurface in lineSurfaces) {
				AddPreview(lineSurface, ColorSymbol);
			}
			foreach (Brep brep in breps) {
				AddPreview(brep, ColorSurface);
			}
			foreach (GeometryBase symbol in symbols) {
				AddPreview(symbol, ColorLoad);
			}
		}

		private static void AddCurveAssignment(CurveAssignment assignment, double symbolSize, double loadLength, List<GeometryBase> solids, List<GeometryBase> lineSurfaces, List<GeometryBase> symbols) {
			Brep profileBrep;
			// The profile brep takes priority; only when it cannot be built and at least two
			// points exist is the bare centre line emitted, and with fewer points no body is
			// added.
			if (new GH_GeometryAssignment(assignment).TryBuildBrep(true, out profileBrep) && profileBrep != null) {
				solids.Add(profileBrep);
			} else if (assignment.Points != null && assignment.Points.Count >= 2) {
				solids.Add(new PolylineCurve(assignment.Points.Select(p => new Point3d(p.X, p.Y, p.Z))));
			}
			// Release symbols are built for every curve assignment, whichever body branch above
			// was taken; start and end releases are each flattened to six flags.
			lineSurfaces.AddRange(ReleaseSymbolBuilder.Build(
				assignment.Points,
				assignment.Orientation,
				assignment.RotationDegrees,
				ToArray(assignment.StartRelease),
				ToArray(assignment.EndRelease),
				symbolSize));
			// A Load Length of 0 or less turns off line-load meshes; only LineLoad items are
			// drawn, and null meshes from the extruder are skipped.
			if (loadLength > 0 && assignment.Loads != null) {
				foreach (LineLoad load in assignment.Loads.OfType<LineLoad>()) {
					Mesh loadMesh = LineLoadExtruder.Build(
						assignment.Points,
						assignment.Orientation,
						assignment.RotationDegrees,
						load,
						loadLength);
					if (loadMesh != null) {
						symbols.Add(loadMesh);
					}
				}
			}
		}

		private static void AddSurfaceAssignment(SurfaceAssignment assignment, double tolerance, List<GeometryBase> solids) {
			// Fewer than three boundary points cannot enclose an area, so nothing is added.
			if (assignment.BoundaryPoints == null || assignment.BoundaryPoints.Count < 3) {
				return;
			}
			var points = assignment.BoundaryPoints.Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
			// Repeats the first point unless the ends already coincide within 1e-9, because planar
			// brep creation needs a closed curve.
			if (points.First().DistanceTo(points.Last()) > 1e-9) {
				points.Add(points.First());
			}
			// Only the first brep is kept; a null or empty result, e.g. for a boundary not planar
			// within tolerance, adds nothing.
			var breps = Brep.CreatePlanarBreps(new PolylineCurve(points), tolerance);
			if (breps != null && breps.Length > 0) {
				solids.Add(breps[0]);
			}
		}

		private static void AddPointAssignment(PointAssignment assignment, double symbolSize, double boxSize, double loadLength, double arrowWidth, List<Brep> breps, List<GeometryBase> symbols) {
			Core.Geometry.Vector3 p = assignment.Point;
			var point = new Point3d(p.X, p.Y, p.Z);
			// Supports go to the Brep output and point loads to Symbols; other property types, and
			// loads when Load Length is 0 or less, draw nothing.
			switch (assignment.Property) {
				case SupportProperty support: {
					// Flags are ordered X, Y, Z and the symbol is built in the world XY plane
					// regardless of element orientation.
					bool[] restraints = {
						support.Tx,
						support.Ty,
						support.Tz
					};
					bool[] rotations = {
						support.Rx,
						support.Ry,
						support.Rz
					};
					breps.AddRange(SupportSymbolBuilder.Build(point, Plane.WorldXY, restraints, rotations, symbolSize, boxSize));
					break;
				}
				case LoadProperty load when loadLength > 0: {
					var force = new Vector3d(load.Force.X, load.Force.Y, load.Force.Z);
					var moment = new Vector3d(load.Moment.X, load.Moment.Y, load.Moment.Z);
					symbols.AddRange(LoadSymbolBuilder.Build(point, force, moment, loadLength, arrowWidth));
					break;
				}
			}
		}

		/// <summary>
		/// Order is translations Tx, Ty, Tz then rotations Rx, Ry, Rz; ReleaseSymbolBuilder
		/// receives one such six-element array per beam end.
		/// </summary>
		private static bool[] ToArray(BeamRelease release) {
			return new[] {
				release.Tx,
				release.Ty,
				release.Tz,
				release.Rx,
				release.Ry,
				release.Rz
			};
		}
	}
}
