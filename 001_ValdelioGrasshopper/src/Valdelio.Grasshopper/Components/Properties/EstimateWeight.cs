/*
 * Estimates the weight of each structural element and of the whole set. The element list is
 * expanded into geometry assignments, and each one is measured for volume and material. Volume
 * times density gives kilograms, and each weight is also added to a concrete, steel or other
 * bucket. Per-element weights go to list outputs, and totals go out in tonnes and kilograms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Materials;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino;

namespace Valdelio.Grasshopper.Components.Properties {
	/// <summary>
	/// Grasshopper component for estimating the weight of structural objects from geometry and material properties.
	/// </summary>
	public sealed class GH_EstimateWeight : GH_ValdelioComponent {
		/// <summary>
		/// Parameter indices returned at registration; SolveInstance addresses inputs and outputs
		/// through them, so they are valid only after RegisterInputParams and RegisterOutputParams
		/// have run.
		/// </summary>
		private int elementListIndex;
		private int weightsIndex;
		private int concreteIndex;
		private int steelIndex;
		private int otherIndex;
		private int massIndex;
		private int totalKgIndex;
		private int totalMassIndex;
		private int totalMassKgIndex;
		private int totalMassTonIndex;

		public GH_EstimateWeight()
			: base("EstimateWeight", "EstimateWeight", "Description", StringTable.CachedText456()) {
		}
        
		public override Guid ComponentGuid => new Guid(StringTable.CachedText575());

		protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText576());

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		protected override void RegisterInputParams(GH_InputParamManager pManager) {
			elementListIndex = pManager.AddGenericParameter("Elements", "E", "Elements to estimate weights for", GH_ParamAccess.list);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
			weightsIndex = pManager.AddNumberParameter("Weights", "W", "Estimated weight per element in kg", GH_ParamAccess.list);
			massIndex = pManager.AddNumberParameter("Mass", "M", "Estimated mass per element in kg", GH_ParamAccess.list);
			concreteIndex = pManager.AddNumberParameter("Concrete (met.t)", "Cmt", "Total estimated concrete weight in met.ton", GH_ParamAccess.item);
			steelIndex = pManager.AddNumberParameter("Steel (met.t)", "Smt", "Total estimated steel weight in met.ton", GH_ParamAccess.item);
			otherIndex = pManager.AddNumberParameter("Other (met.t)", "Omt", "Total estimated other material weight in met.ton", GH_ParamAccess.item);
			totalKgIndex = pManager.AddNumberParameter("Total weight (kg)", "Tkg", "Total estimated weight in kg", GH_ParamAccess.item);
			totalMassIndex = pManager.AddNumberParameter("Mass (met.t)", "Mt", "Total estimated mass in met.ton", GH_ParamAccess.item);
			totalMassKgIndex = pManager.AddNumberParameter("Total mass (kg)", "Mkg", "Total estimated mass in kg", GH_ParamAccess.item);
			totalMassTonIndex = pManager.AddNumberParameter(StringTable.CachedText602(), StringTable.CachedText603(), StringTable.CachedText604(), GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess da) {
			List<IGH_Goo> elementData = new List<IGH_Goo>();
			// A failed read or an empty list leaves every output unset rather than reporting
			// zeros.
			if (!da.GetDataList(elementListIndex, elementData) || elementData.Count == 0) {
				return;
			}

			// Factor from model units to millimetres, e.g. 1000 in a metre model; with no active
			// document the model is treated as millimetres (1.0).
			double docToMillimeter = RhinoDoc.ActiveDoc != null ? RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Millimeters) : 1.0;
			// Inverse factor handed to Expand, e.g. 0.001 in a metre model; the zero check keeps a
			// zero scale from producing infinity.
			double millimeterToModel = docToMillimeter != 0 ? 1.0 / docToMillimeter : 1.0;
			List<GeometryAssignment> geometries = ModelAssignments.Expand(elementData, millimeterToModel);
			List<double> weights = new List<double>(geometries.Count);
			List<double> volumes = new List<double>(geometries.Count);
			double concreteKg = 0.0;
			double steelKg = 0.0;
			double otherKg = 0.0;
			double totalVolume = 0.0;
			double totalMassKg = 0.0;
			foreach (var geometry in geometries) {
				// Geometry that cannot be measured keeps volume 0, density 0 and type Other, so it
				// still adds a 0 kg entry and the output lists stay aligned with the expanded
				// geometries.
				double volume = 0.0;
				double density = 0.0;
				MaterialType type = MaterialType.Other;
				if (Quantities.TryMeasure(geometry, docToMillimeter, out double measured, out var material)) {
					volume = measured;
					// A missing material also yields density 0 and falls into the Other bucket.
					density = material?.Density ?? 0.0;
					type = material?.Type ?? MaterialType.Other;
				}

				// Volume is treated as cubic millimetres (1e9 mm³ = 1 m³): 2e9 mm³ at density 2400
				// gives 2 × 2400 = 4800 kg.
				double weight = (volume / 1e9) * density;
				volumes.Add(volume);
				weights.Add(weight);
				totalVolume += volume;
				totalMassKg += weight;
				// Each weight lands in exactly one bucket, so concrete + steel + other equals
				// totalMassKg before rounding.
				switch (type) {
					case MaterialType.Concrete:
						concreteKg += weight;
						break;
					case MaterialType.Steel:
						steelKg += weight;
						break;
					default:
						otherKg += weight;
						break;
				}
			}

			da.SetDataList(weightsIndex, weights);
			// Mass and Weights receive the same per-element kilogram list.
			da.SetDataList(massIndex, weights);
			da.SetData(concreteIndex, concreteKg / 1000.0);
			da.SetData(steelIndex, steelKg / 1000.0);
			da.SetData(otherIndex, otherKg / 1000.0);
			da.SetData(totalKgIndex, totalMassKg);
			// Tonne totals are rounded to one decimal, so 4832.4 kg gives 4.8; the per-material
			// tonne outputs stay unrounded.
			da.SetData(totalMassIndex, Math.Round(totalMassKg / 1000.0, 1));
			da.SetData(totalMassKgIndex, totalMassKg);
			da.SetData(totalMassTonIndex, Math.Round(totalMassKg / 1000.0, 1));
		}
	}
}
