using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Localization;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Sap2000;

/// <summary>
/// Maps a parsed SAP2000 model into Valdelio's structural model:
///
/// <list type="bullet">
///   <item><description>joints &rarr; nodes;</description></item>
///   <item><description>frame assigns &rarr; beams, with their own section properties, insertion
///     offsets and cardinal point, angle, end releases, stiffness modifiers and groups;</description></item>
///   <item><description>area assigns &rarr; shells, with their shell type, stiffness modifiers
///     and groups;</description></item>
///   <item><description>restraints, joint forces, frame loads, area loads, temperature loads and
///     load combinations. Every <c>Valdelio.Core.Loads.LoadCase</c> created here is a singleton
///     per pattern name and is shared by every load of that pattern.</description></item>
/// </list>
/// </summary>
public static class Sap2000Importer
{
	// ============================================================ //
	// Entry points
	// ============================================================ //

	/// <summary>Imports a SAP2000 model file.</summary>
	public static Sap2000ImportResult ImportFile(string path, Sap2000ImportOptions? options = null) =>
		Import(Sap2000Model.FromFile(path), Path.GetFileName(path), options);

	/// <summary>Imports a SAP2000 model already held in text.</summary>
	public static Sap2000ImportResult ImportText(string text, Sap2000ImportOptions? options = null) =>
		Import(Sap2000Model.FromText(text), Loc.Untitled(), options);

	/// <summary>
	/// Imports an already-parsed <see cref="Sap2000Model"/>.
	/// <para>
	/// Section &rarr; <see cref="BeamSectionProperty"/> / <see cref="ShellSectionProperty"/>.
	/// A frame section that <c>Valdelio.Core.Connectors.Etabs.SectionPropertyCalculator.TryBuildCrossSection</c>
	/// cannot build falls back on a generic section and is reported as unresolved.
	/// </para>
	/// </summary>
	public static Sap2000ImportResult Import(Sap2000Model sap, string modelName, Sap2000ImportOptions? options = null)
	{
		var model = new Valdelio.Core.StructuralModels.StructuralModel(modelName);
		var result = new Sap2000ImportResult(model, sap);
		options ??= new Sap2000ImportOptions();

		double lengthMm = sap.Units.LengthToMillimetres;
		// Only node coordinates use this scale; section sizes, thicknesses and offsets stay in
		// millimetres. For a model in metres (lengthMm 1000) and a target of 1 mm this is 1000; a
		// non-positive target counts as 1.
		double geometryScale = lengthMm / (options.TargetLengthToMillimetres > 0 ? options.TargetLengthToMillimetres : 1.0);

		int nextMaterialId = 0;
		int nextSectionId = 0;
		int nextNodeId = 0;
		int nextElementId = 0;
		int nextSupportId = 0;
		int nextLoadId = 0;

		// Loads are converted to kN, kN per metre and kN per square metre.
		double forceScale = sap.Units.ForceToKilonewtons;
		// A non-positive length factor counts as 1 so the divisions below cannot divide by zero.
		// With forces in kN and lengths in mm (lengthM 0.001), 1 kN/mm becomes 1000 kN/m and 1
		// kN/mm² becomes 1e6 kN/m².
		double lengthM = sap.Units.LengthToMetres > 0d ? sap.Units.LengthToMetres : 1d;
		double lineLoadScale = forceScale / lengthM;
		double areaLoadScale = forceScale / (lengthM * lengthM);

		// Load cases, one per pattern name, created on first use.
		var loadCases = new Dictionary<string, LoadCase>(StringComparer.Ordinal);
		var frameLoadsByFrame = sap.FrameLoads
			.GroupBy(l => l.Frame, StringComparer.Ordinal)
			.ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);
		var areaLoadsByArea = sap.AreaLoads
			.GroupBy(l => l.Area, StringComparer.Ordinal)
			.ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);
		// The key pairs the name with the area flag, so a frame and an area sharing a name keep
		// separate temperature lists.
		var tempLoadsByObject = sap.TemperatureLoads
			.GroupBy(l => (l.Object, l.IsArea))
			.ToDictionary(g => g.Key, g => g.ToList());

		// Materials, interned by name.
		var materialsByName = new Dictionary<string, Material>(StringComparer.Ordinal);
		Material? fallbackMaterial = null;

		// Material cards arrive in the model's units and are converted to a modulus in MPa
		// and a mass density. A material without a positive modulus is skipped.
		foreach (var mat in sap.Materials.Values)
		{
			// A skipped material is never interned, so sections naming it get the fallback from
			// MaterialFor.
			if (mat.E is null || mat.E.Value <= 0d)
			{
				continue;
			}

			double poisson = mat.Poisson ?? options.DefaultPoisson;
			// An out-of-range Poisson's ratio falls back on the default.
			if (poisson <= -1d || poisson >= 0.5)
			{
				poisson = options.DefaultPoisson;
			}
			double modulusMpa = MaterialUnits.YoungsToMpa(mat.E.Value, forceScale, lengthMm);
			// A missing or negative unit weight gives a density of zero.
			double density = MaterialUnits.WeightPerVolumeToMassDensity(Math.Max(0d, mat.UnitWeight ?? 0d), forceScale, lengthMm);
			var materialType = MaterialClassifier.Classify(mat.Name, density, modulusMpa);
			materialsByName[mat.Name] = model.Add(new Material(++nextMaterialId, mat.Name, modulusMpa, poisson, density, materialType));
		}

		// Material colours, by material name. An element takes the colour of its section's material.
		var materialColors = new Dictionary<string, RgbColor?>(StringComparer.Ordinal);
		// Colours are read for every material, including those skipped above for lacking a
		// modulus.
		foreach (var mat in sap.Materials.Values)
		{
			materialColors[mat.Name] = Sap2000Colors.Resolve(mat.Color);
		}

		// ---- frame sections -> BeamSectionProperty (SdSection-driven CrossSection) ----
		var beamProps = new Dictionary<string, BeamSectionProperty>(StringComparer.OrdinalIgnoreCase);
		int composites = 0;
		foreach (var secDef in sap.FrameSections.Values)
		{
			CrossSection? cross;

			// A Section Designer section is composed from its shapes whenever it has any.
			if (secDef.SdShapes.Count > 0
				&& TryCompositeSdSection(secDef, lengthMm, out cross))
			{
				composites++;
			}
			// Otherwise build a standard shape from the section's dimensions; failing that,
			// a generic section stands in.
			else if (Valdelio.Core.Connectors.Etabs.SectionPropertyCalculator.TryBuildCrossSection(
				secDef.Name,
				secDef.Shape,
				secDef.Depth,
				secDef.Width,
				secDef.FlangeThickness,
				secDef.WebThickness,
				null,
				toMillimetres: lengthMm,
				out cross) == false)
			{
				result.UnresolvedSections.Add(secDef.Name);
				cross = new GenericSection(secDef.Name);
			}

			// Section names are keyed case-insensitively, so names differing only in case collide
			// and the last one wins the lookup, though each is still added to the model.
			beamProps[secDef.Name] = model.Add(new BeamSectionProperty(
				++nextSectionId,
				secDef.Name,
				MaterialFor(secDef.Material),
				cross));
		}

		if (composites > 0)
		{
			result.Warnings.Add(string.Format(Loc.ComposedSdSectionsWarning(), composites)+Loc.ComposedSdSectionsWarningEnd());
		}

		// ---- area sections -> ShellSectionProperty (thickness + membrane/plate/shell type) ----
		var shellProps = new Dictionary<string, ShellSectionProperty>(StringComparer.OrdinalIgnoreCase);
		foreach (var secDef in sap.AreaSections.Values)
		{
			// A missing or non-positive thickness drops the section, so areas assigned it take the
			// fallback property and are reported as unresolved.
			double thickness = (secDef.Thickness ?? 0d) * lengthMm;
			if (thickness <= 0d)
			{
				continue;
			}
			shellProps[secDef.Name] = model.Add(new ShellSectionProperty(
				++nextSectionId,
				secDef.Name,
				MaterialFor(secDef.Material),
				thickness,
				MapShellType(secDef.Type)));
		}

		// ---- joints -> nodes, created on first use ----
		var nodesByName = new Dictionary<string, Node>(StringComparer.Ordinal);

		// ---- frames -> beams ----
		if (options.IncludeFrames)
		{
			foreach (var frame in sap.Frames)
			{
				if (sap.FrameAssigns.TryGetValue(frame.Name, out string? secName) == false
					|| beamProps.TryGetValue(secName, out var beamProp) == false)
				{
					result.SkippedElements++;
					continue;
				}

				// Both nodes are created before the length check, so a skipped zero-length frame
				// still leaves its joints in the model as nodes.
				Node? n1 = NodeFor(frame.JointI);
				Node? n2 = NodeFor(frame.JointJ);

				// A frame with a missing joint or of zero length is skipped.
				if (n1 is null || n2 is null || Vector3.Distance(n1.Position, n2.Position) < 1e-6)
				{
					result.SkippedElements++;
					continue;
				}

				var beam = new BeamElement(++nextElementId, n1, n2, beamProp) { Name = frame.Name,
					Color = ColorFor(sap.FrameSections.TryGetValue(secName, out var frameSection) ? frameSection.Material : null) };

				// Insertion point — the offsets + cardinal point (Valdelio.Core.Properties.BeamJustification).
				if (sap.Insertions.TryGetValue(frame.Name, out var ins))
				{
					if (ins.CardinalPoint is int cp)
					{
						beam.Justification = JustificationForCardinalPoint(cp);
					}
					// Only the I-end offsets are read.
					beam.Offset = new Vector3(ins.OffsetXI, ins.OffsetYI, ins.OffsetZI) * lengthMm;
				}

				if (sap.FrameAngles.TryGetValue(frame.Name, out double angle))
				{
					beam.RotationDegrees = angle;
				}

				AddCategories(beam, sap.FrameGroups, frame.Name);

				// End releases carry onto the frame.
				if (sap.FrameReleases.TryGetValue(frame.Name, out var releases))
				{
					beam.Properties.Add(releases);
				}

				// Stiffness modifiers carry onto the frame as well.
				if (sap.FrameModifiers.TryGetValue(frame.Name, out var modifiers))
				{
					beam.Properties.Add(modifiers);
				}

				// Frame loads carry onto the frame element.
				if (frameLoadsByFrame.TryGetValue(frame.Name, out var frameLoads))
				{
					foreach (var load in frameLoads)
					{
						// A local coordinate system uses the element axes; anything else is global.
						bool local = string.Equals(load.CoordSys, Loc.Local(), StringComparison.OrdinalIgnoreCase);

						// Both end magnitudes are force per length along the direction keyword.
						double fa = load.FOverLA * lineLoadScale;
						double fb = load.FOverLB * lineLoadScale;
						var startPoint = local
							? DirectionVector(load.Dir, fa)
							: GlobalDirectionVector(load.Dir, fa);
						var endPoint = local
							? DirectionVector(load.Dir, fb)
							: GlobalDirectionVector(load.Dir, fb);

						// The relative distances pass through unscaled.
						beam.Loads.Add(new LineLoad(LoadCaseFor(load.LoadPat), startPoint, endPoint, load.RelDistA, load.RelDistB,
							local ? LoadAxes.Local : LoadAxes.Global));
					}
				}

				// Thermal frame loads sit in their own table.
				if (tempLoadsByObject.TryGetValue((frame.Name, false), out var frameTemp))
				{
					foreach (var load in frameTemp)
					{
						// Temperatures are passed through without unit conversion.
						beam.Loads.Add(new ThermalLoad(LoadCaseFor(load.LoadPat), load.Temp));
					}
				}

				model.Add(beam);
			}
		}

		// ---- areas -> shells (with their own shell materials/properties) ----
		if (options.IncludeAreas)
		{
			ShellSectionProperty? fallback = null;
			int defaulted = 0;

			foreach (var areaObj in sap.Areas)
			{
				sap.AreaAssigns.TryGetValue(areaObj.Name, out string? secName);
				ShellSectionProperty? shellProp;

				if (string.IsNullOrEmpty(secName) || string.Equals(secName, Loc.DefaultSectionName(), StringComparison.OrdinalIgnoreCase))
				{
					// A missing or default section name shares one fallback shell property with
					// zero thickness and a null shell type, created once through the ref cache.
					shellProp = FallbackShellProperty(ref fallback);
					defaulted++;
				}
				else if (shellProps.TryGetValue(secName, out shellProp) == false)
				{
					shellProp = FallbackShellProperty(ref fallback);
					result.UnresolvedSections.Add(secName);
				}

				// Nodes for the joints that do exist are created even when the area is then
				// skipped for a missing one.
				var nodes = areaObj.Joints.Select(j => NodeFor(j)).ToList();
				if (nodes.Any(n => n is null) || nodes.Count < 3)
				{
					result.SkippedElements++;
					continue;
				}

				try
				{
					// The null check above makes the suppression on nodes hold. The id is taken
					// before the constructor runs, so a failing constructor leaves a gap in
					// element ids.
					var plane = new ShellElement(++nextElementId, nodes!, shellProp!) { Name = areaObj.Name,
						Color = ColorFor(sap.AreaSections.TryGetValue(secName ?? string.Empty, out var areaSection) ? areaSection.Material : null) };
					AddCategories(plane, sap.AreaGroups, areaObj.Name);

					if (sap.AreaModifiers.TryGetValue(areaObj.Name, out var modifiers))
					{
						plane.Loads.GetType();
						plane.Properties.Add(modifiers);
					}

					// Area loads carry onto the shell as load patches (Valdelio.Core.Loads.LoadPatch).
					if (areaLoadsByArea.TryGetValue(areaObj.Name, out var areaLoads))
					{
						foreach (var load in areaLoads)
						{
							// The uniform load is force per area along the global direction keyword.
							double pressure = load.UnifLoad * areaLoadScale;
							plane.Loads.Add(new LoadPatch(LoadCaseFor(load.LoadPat), GlobalDirectionVector(load.Dir, pressure),
								DistributionFor(load.DistType)));
						}
					}

					// Thermal area loads.
					if (tempLoadsByObject.TryGetValue((areaObj.Name, true), out var shellTemp))
					{
						foreach (var load in shellTemp)
						{
							plane.Loads.Add(new ThermalLoad(LoadCaseFor(load.LoadPat), load.Temp));
						}
					}

					model.Add(plane);
				}
				catch (Exception exception)
				{
					result.SkippedElements++;
					result.Warnings.Add(Loc.AreaSkippedPrefix()+areaObj.Name+Loc.AreaSkippedSeparator() + exception.Message);
				}
			}

			if (defaulted > 0)
			{
				result.Warnings.Add(string.Format(Loc.DefaultAreaSectionsWarning(), defaulted)+Loc.DefaultAreaSectionsWarningEnd());
			}
		}

		// ---- supports ----
		if (options.IncludeSupports)
		{
			foreach (var rest in sap.Restraints)
			{
				// A restraint that fixes nothing creates no support.
				if (rest.U1 == false && rest.U2 == false && rest.U3 == false
					&& rest.R1 == false && rest.R2 == false && rest.R3 == false)
				{
					continue;
				}

				// A restraint or joint load on a joint no element uses still creates that node
				// here.
				Node? node = NodeFor(rest.Joint);
				if (node is null)
				{
					continue;
				}

				// SAP2000 restraints are booleans only (no spring values), so pass spring
				// stiffnesses as zero.
				model.Add(new Support(++nextSupportId, node, rest.U1, rest.U2, rest.U3, rest.R1, rest.R2, rest.R3,
					0d, 0d, 0d, 0d, 0d, 0d));
			}
		}

		// ---- joint loads ----
		// Joint forces are converted to kN.
		foreach (var force in sap.JointForces)
		{
			Node? node = NodeFor(force.Joint);
			if (node is null)
			{
				continue;
			}

			// Only F1 to F3 are read; the moment argument stays at its default.
			var forces = new Vector3(force.F1, force.F2, force.F3) * forceScale;

			model.Add(new PointLoad(++nextLoadId, node, forces, default, LoadCaseFor(force.LoadPat)));
		}

		// ---- combinations ----
		result.LoadCombinations = ConvertCombinations(sap);

		if (result.UnresolvedSections.Count > 0)
		{
			// At most ten names are listed, in sorted order. With twelve unresolved names, ten are
			// shown followed by the more-sections suffix.
			result.Warnings.Add(string.Format(Loc.UnresolvedSectionsWarning(), result.UnresolvedSections.Count)+
				string.Join(", ", result.UnresolvedSections.OrderBy(s => s).Take(10))
				+(result.UnresolvedSections.Count > 10 ? Loc.MoreSectionsSuffix() : Loc.UnresolvedSectionsWarningEnd()));
		}

		return result;

		// ------------------------------------------------------------ //
		// Local helpers (closures, kept here so the sequential id/cache
		// state above stays one linear procedure).
		// ------------------------------------------------------------ //

		LoadCase LoadCaseFor(string? name)
		{
			// An empty or null pattern name is not cached, so each such call returns a new case.
			if (string.IsNullOrEmpty(name))
			{
				return new LoadCase(Loc.DefaultLoadCaseName(), Valdelio.Core.Loads.LoadNature.Other, Valdelio.Core.Loads.LoadCaseType.LinearStatic);
			}

			// The cache compares names ordinally, so patterns differing only in case get separate
			// cases.
			if (loadCases.TryGetValue(name, out var cached))
			{
				return cached;
			}

			var nature = Valdelio.Core.Loads.LoadNature.Other;
			if (sap.LoadPatterns.TryGetValue(name, out string? type))
			{
				nature = Sap2000Importer.NatureFor(type);
			}

			// A pattern that is missing or whose type maps to Other is classified from its name
			// instead.
			if (nature == Valdelio.Core.Loads.LoadNature.Other)
			{
				nature = Valdelio.Core.Loads.LoadCaseNaming.Infer(name);
			}

			var created = new LoadCase(name, nature, Valdelio.Core.Loads.LoadCaseType.LinearStatic);
			loadCases[name] = created;
			return created;
		}

		Material MaterialFor(string? name)
		{
			// Unknown or null names share one fallback: the first interned material, or, when none
			// survived, a placeholder with id int.MaxValue and a modulus of 1, created at most
			// once.
			return name is not null && materialsByName.TryGetValue(name, out var material)
				? material
				: (fallbackMaterial ??= materialsByName.Values.FirstOrDefault()
					?? model.Add(new Material(int.MaxValue, Loc.DefaultMaterialName(), 1d, 0.2, 0d, Valdelio.Core.Materials.MaterialType.Other)));
		}

		// An element's colour is that of its section's material.
		RgbColor? ColorFor(string? materialName)
		{
			return materialName is not null && materialColors.TryGetValue(materialName, out var color) ? color : null;
		}

		Node? NodeFor(string? jointName)
		{
			if (jointName is null)
			{
				return null;
			}

			if (nodesByName.TryGetValue(jointName, out var existing))
			{
				return existing;
			}

			if (sap.Joints.TryGetValue(jointName, out var joint) == false)
			{
				return null;
			}

			// Joints become nodes only when something references them, so unreferenced joints
			// never appear, and the order of first reference fixes the node ids.
			return nodesByName[jointName] = model.Add(new Node(++nextNodeId, joint.X * geometryScale, joint.Y * geometryScale, joint.Z * geometryScale));
		}

		ShellSectionProperty FallbackShellProperty(ref ShellSectionProperty? cached)
		{
			return cached ?? (cached = model.Add(new ShellSectionProperty(++nextSectionId,
				Loc.DefaultSectionName(), MaterialFor(null), 0d, Valdelio.Core.Properties.ShellType.Null)));
		}
	}

	// ============================================================ //
	// Section and load classification
	// ============================================================ //

	/// <summary>
	/// Composes a Section Designer section from its shapes: a plate becomes a
	/// <c>SolidRectangleSection</c>, any other shape an <c>ISection</c>, each placed at its
	/// centre and rotation in a <c>Valdelio.Core.Sections.CompositeSection</c>.
	/// A single I&#8209;shaped part at the origin without rotation stands on its own rather
	/// than as a one-part composite. Returns false when no shape has usable dimensions.
	/// </summary>
	private static bool TryCompositeSdSection(SapFrameSection definition, double lengthMm, out CrossSection? cross)
	{
		cross = null;
		var parts = new List<SectionPlacement>();
		foreach (var shape in definition.SdShapes)
		{
			CrossSection? part;

			if (shape.IsPlate)
			{
				if (shape.PlateWidth <= 0d || shape.PlateThick <= 0d)
				{
					continue;
				}

				part = new SolidRectangleSection(definition.Name + Loc.PlateSuffix(), height: shape.PlateThick * lengthMm, width: shape.PlateWidth * lengthMm);
			}
			else
			{
				// Shapes with a non-positive height or flange width are dropped without a warning;
				// thicknesses are not checked.
				if (shape.Height <= 0d || shape.TopWidth <= 0d || shape.BotWidth <= 0d)
				{
					continue;
				}
				part = new ISection(definition.Name, shape.Height * lengthMm,
					shape.TopWidth * lengthMm, shape.BotWidth * lengthMm,
					shape.WebThick * lengthMm, shape.TopThick * lengthMm, shape.BotThick * lengthMm);
			}

			parts.Add(new SectionPlacement(part, shape.XCenter * lengthMm, shape.YCenter * lengthMm, shape.Rotation));
		}

		if (parts.Count == 0)
		{
			return false;
		}

		// A single I-shaped part at the origin without rotation is used as it is.
		cross = parts.Count == 1
			&& parts[0].Section is ISection
			&& Math.Abs(parts[0].OffsetY) < 1e-9
			&& Math.Abs(parts[0].OffsetZ) < 1e-9
			&& Math.Abs(parts[0].RotationDegrees) < 1e-9
			? parts[0].Section
			: new CompositeSection(definition.Name, parts);
		return true;
	}

	// SAP2000 load pattern type -> load nature. Anything unrecognised is Other.
	private static LoadNature NatureFor(string? type)
	{
		// The key is trimmed and lower-cased, so a keyword matches only when its Loc value is also
		// lower-case.
		string key = (type ?? string.Empty).Trim().ToLowerInvariant();
		return key switch
		{
			_ when key == Loc.NatureDead()             => LoadNature.Dead,
			_ when key == Loc.NatureSuperDead()        => LoadNature.SuperimposedDead,
			_ when key == Loc.NatureSuperimposedDead() => LoadNature.SuperimposedDead,
			_ when key == Loc.NatureLive()             => LoadNature.Live,
			_ when key == Loc.NatureReducibleLive()    => LoadNature.LiveReducible,
			_ when key == Loc.NatureRoofLive()         => LoadNature.LiveRoof,
			_ when key == Loc.NatureWind()             => LoadNature.Wind,
			_ when key == Loc.NatureQuake()            => LoadNature.Seismic,
			_ when key == Loc.NatureSeismic()          => LoadNature.Seismic,
			_ when key == Loc.NatureSnow()             => LoadNature.Snow,
			_ when key == Loc.NatureTemperature()      => LoadNature.Thermal,
			_                                          => LoadNature.Other
		};
	}

	// A global direction keyword -> a vector of the given magnitude. Anything that is
	// not X, Y or Z acts downwards.
	private static Vector3 GlobalDirectionVector(string? direction, double magnitude)
	{
		string key = (direction ?? string.Empty).Trim().ToLowerInvariant();
		// Keywords are trimmed and lower-cased before comparison, so they match only lower-case
		// Loc values.
		if (key == Loc.X() || key == Loc.GlobalX())
		{
			return new Vector3(magnitude, 0d, 0d);
		}
		if (key == Loc.Y() || key == Loc.GlobalY())
		{
			return new Vector3(0d, magnitude, 0d);
		}
		if (key == Loc.Z() || key == Loc.GlobalZ())
		{
			return new Vector3(0d, 0d, magnitude);
		}
		return new Vector3(0d, 0d, -magnitude);
	}

	// A local axis keyword -> a vector of the given magnitude along that element axis.
	// Anything unrecognised lies along the third axis.
	private static Vector3 DirectionVector(string? direction, double magnitude)
	{
		string key = (direction ?? string.Empty).Trim().ToLowerInvariant();
		if (key == Loc.Local1())
		{
			return new Vector3(magnitude, 0d, 0d);
		}
		if (key == Loc.Local2())
		{
			return new Vector3(0d, magnitude, 0d);
		}
		return new Vector3(0d, 0d, magnitude);
	}

	private static LoadPatchDistribution DistributionFor(string? distribution)
	{
		// This is a substring test on the lower-cased text, without trimming.
		return (distribution ?? string.Empty).ToLowerInvariant().Contains(Loc.TwoWay())
			? LoadPatchDistribution.TwoWay
			: LoadPatchDistribution.OneWayX;
	}

	private static void AddCategories(Element element, IReadOnlyDictionary<string, List<string>> groups, string? name)
	{
		if (name is not null && groups.TryGetValue(name, out var categories) && categories.Count > 0)
		{
			element.Properties.Add(new CategoriesProperties(categories));
		}
	}

	private static BeamJustification JustificationForCardinalPoint(int cardinalPoint) => cardinalPoint switch
	{
		1 => BeamJustification.BottomLeft,
		2 => BeamJustification.BottomCenter,
		3 => BeamJustification.BottomRight,
		4 => BeamJustification.MiddleLeft,
		5 => BeamJustification.MiddleCenter,
		6 => BeamJustification.MiddleRight,
		7 => BeamJustification.TopLeft,
		8 => BeamJustification.TopCenter,
		9 => BeamJustification.TopRight,
		_ => BeamJustification.GeometryCenter
	};

	// SAP2000 area section type -> shell type. Anything unrecognised is a thin shell.
	private static ShellType MapShellType(string? type)
	{
		string key = (type ?? string.Empty).Trim().ToLowerInvariant();
		// The first keyword found wins, so a type containing both the membrane and thick keywords
		// maps to Membrane.
		if (key.Contains(Loc.ShellMembrane()))
		{
			return ShellType.Membrane;
		}
		if (key.Contains(Loc.ShellPlate()))
		{
			return ShellType.Plate;
		}
		if (key.Contains(Loc.ShellThick()))
		{
			return ShellType.ShellRM;
		}
		if (key.Contains(Loc.ShellLayered()))
		{
			return ShellType.Shell3D;
		}
		return ShellType.ShellKL;
	}

	// ---- combinations ----

	// SAP2000's combinations -> Valdelio.Core.Loads.LoadCombination, with one plain load case
	// for every case name the components reference. Factors of a repeated case add up.
	private static LoadCombinationTable ConvertCombinations(Sap2000Model sap)
	{
		var combos = new List<LoadCombination>();
		var caseNames = new List<string>();
		var caseNameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		foreach (var sapCombo in sap.Combos)
		{
			var factors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
			foreach (var component in sapCombo.Components)
			{
				// An absent case starts at zero, so factors of 1.2 and 0.3 on the same case sum to
				// 1.5. Names differing only in case merge.
				factors.TryGetValue(component.CaseName, out double existing);
				factors[component.CaseName] = existing + component.ScaleFactor;
				// The list keeps the first spelling seen and the order of first appearance across
				// all combinations.
				if (caseNameSet.Add(component.CaseName))
				{
					caseNames.Add(component.CaseName);
				}
			}

			combos.Add(new LoadCombination(sapCombo.Name, factors, ComboKindFromString(sapCombo.Type)));
		}

		var cases = caseNames.Select(n => new LoadCase(n, Valdelio.Core.Loads.LoadNature.Other,
			Valdelio.Core.Loads.LoadCaseType.LinearStatic)).ToList();
		return new LoadCombinationTable(cases, combos);
	}

	private static Valdelio.Core.Loads.LoadCombinationType ComboKindFromString(string? kind)
	{
		string key = (kind ?? string.Empty).Trim().ToLowerInvariant();
		// Anything unrecognised is a linear add.
		return key switch
		{
			_ when key == Loc.Envelope() => Valdelio.Core.Loads.LoadCombinationType.Envelope,
			_ when key == Loc.AbsAdd()       => Valdelio.Core.Loads.LoadCombinationType.AbsoluteAdd,
			_ when key == Loc.Srss()         => Valdelio.Core.Loads.LoadCombinationType.SRSS,
			_ when key == Loc.RangeAdd()     => Valdelio.Core.Loads.LoadCombinationType.RangeAdd,
			_                                => Valdelio.Core.Loads.LoadCombinationType.LinearAdd
		};
	}
}
