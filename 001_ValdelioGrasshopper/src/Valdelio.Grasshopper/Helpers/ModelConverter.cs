/*
 * Builds a Grasshopper definition that rebuilds a given StructuralModel on the canvas. It places
 * source parameters holding curves, meshes and points, and components for materials, beams,
 * shells, supports and point loads. These are wired into one assemble-model component, whose
 * output feeds analysis, viewer and exporter components. BuildModelComponents drives the whole
 * pass, while the helpers turn elements into Rhino geometry, build string keys that group alike
 * elements, place objects and either wire outputs to inputs or write persistent data. Objects are
 * laid out in columns offset from the anchor, and every created object is recorded as one undo
 * event before a new solution is run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.Analysis;
using Valdelio.Grasshopper.Components.Connectors.Etabs;
using Valdelio.Grasshopper.Components.Connectors.IFC;
using Valdelio.Grasshopper.Components.Connectors.SAP2000;
using Valdelio.Grasshopper.Components.Connectors.Strand7;
using Valdelio.Grasshopper.Components.Geometry;
using Valdelio.Grasshopper.Components.Loads;
using Valdelio.Grasshopper.Components.Materials;
using Valdelio.Grasshopper.Components.Model;
using Valdelio.Grasshopper.Components.Properties;
using Valdelio.Grasshopper.Types;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GH_Material = Valdelio.Grasshopper.Components.Materials.GH_Material;
using GH_Node = Valdelio.Grasshopper.Components.Geometry.GH_Node;

namespace Valdelio.Grasshopper.Helpers
{
    /// <summary>
    /// Stateless helper: everything it creates is added to the document passed in, and the only
    /// result is the summary string returned to the caller.
    /// </summary>
    internal static class ModelConverter
    {
        /// <summary>
        /// Returns a localized message in every case: an error text when an argument is null,
        /// otherwise counts plus any warnings gathered while building supports and loads.
        /// </summary>
        public static string BuildModelComponents(GH_Document document, StructuralModel model, PointF anchor)
        {
            // Both null checks return before anything is added, so the document is left untouched
            // on bad input.
            if (document == null)
            {
                return Localization.StringTable.TextValue65();
            }

            if (model == null)
            {
                return Localization.StringTable.TextValue66();
            }

            // Every placed object is also collected in objects so the whole build can be undone as
            // one event; assembleInputs collects the outputs that will all feed the assemble
            // component.
            var objects = new List<IGH_DocumentObject>();
            var warnings = new List<string>();

            // Column X positions relative to the anchor: for an anchor of (100, 50) the columns
            // sit at 100, 310, 570, 840 and 1060.
            float sourceX = anchor.X;
            float materialX = anchor.X + 210f;
            float componentX = anchor.X + 470f;
            float assembleX = anchor.X + 740f;
            float outputX = anchor.X + 960f;

            // Maps each distinct material to its component so beam and shell components can wire
            // to its output; lookups rely on the same Material equality the HashSet in
            // EnumerateMaterials uses.
            var materialMap = new Dictionary<Material, GH_Material>();
            float materialY = anchor.Y;

            // One material component per distinct material, stacked 110 units apart from the
            // anchor's Y, for example at 50, 160 and 270 for three materials.
            foreach (var material in EnumerateMaterials(model))
            {
                var component = new GH_Material();
                PlaceComponent(document, component, materialX, materialY);
                objects.Add(component);

                // A blank or whitespace material name is replaced by a fixed localized string so
                // the name input always gets a value.
                SetParameter(component, Localization.StringTable.TextValue74(), string.IsNullOrWhiteSpace(material.Name) ? Localization.StringTable.TextValue48() : material.Name);
                SetParameter(component, Localization.StringTable.TextValue75(), material.YoungsModulus);
                SetParameter(component, Localization.StringTable.TextValue76(), material.PoissonsRatio);
                SetParameter(component, Localization.StringTable.TextValue77(), material.Density);
                SetParameter(component, Localization.StringTable.TextValue78(), (int)material.Type);

                materialMap[material] = component;
                materialY += 110f;
            }

            // groupY is the running cursor for the source column and propertyY for the component
            // column; both keep advancing through the beam, shell, support and load sections so
            // later rows stack below earlier ones.
            var assembleInputs = new List<IGH_Param>();
            float groupY = anchor.Y;
            float propertyY = anchor.Y;

            // Beams without a BeamSectionProperty are skipped here, and the rest are grouped by
            // property, load key and beam type, so each group becomes one curve parameter feeding
            // one beam component.
            foreach (var lineGroup in model.LineElements
                .OfType<BeamElement>()
                .Where(element => element.Property is BeamSectionProperty)
                .GroupBy(element => (((BeamSectionProperty)element.Property)!, PayloadKey(element.Loads), element.BeamType)))
            {
                // Item1 of the group key is the shared section property; all elements in the group
                // have it, so it is read once per group.
                var beamProperty = lineGroup.Key.Item1;

                var groupParam = new Param_Curve
                {
                    NickName = Localization.StringTable.TextValue68()
                };

                // Elements whose start or end node has no position give a null curve and are
                // dropped, so a group can end up with fewer curves than elements.
                foreach (var curve in lineGroup.Select(ToCurve).Where(curve => curve != null))
                {
                    groupParam.PersistentData.Append(new GH_Curve(curve!));
                }

                // Each source row moves groupY by SourceRowSpacing (70), while each component row
                // moves propertyY by PropertyRowSpacing (130), so the two columns drift apart as
                // groups accumulate.
                PlaceComponent(document, groupParam, sourceX, groupY);
                objects.Add(groupParam);
                groupY += SourceRowSpacing;

                // The beam component is placed in the component column; its curve input is wired
                // to the group's curve parameter rather than holding the curves itself.
                var itemBeam = new GH_Beam();
                PlaceComponent(document, itemBeam, componentX, propertyY);
                objects.Add(itemBeam);
                propertyY += PropertyRowSpacing;

                // The section is written as persistent data only when the property has one;
                // otherwise that input keeps whatever default the component has.
                SetParameter(itemBeam, Localization.StringTable.TextValue79(), groupParam);
                if (beamProperty.Section != null)
                {
                    SetParameter(itemBeam, Localization.StringTable.TextValue51(), new GH_CrossSection(beamProperty.Section));
                }

                itemBeam.SetSelected(0, (int)lineGroup.Key.BeamType); // GH_Beam reads an unwired Type from its dropdown

                // The material input is wired only when the material was enumerated into
                // materialMap; a material missing from the map leaves the input unwired.
                if (beamProperty.Material != null && materialMap.TryGetValue(beamProperty.Material, out var beamMaterial))
                {
                    SetParameter(itemBeam, Localization.StringTable.TextValue48(), beamMaterial.Params.Output[0]);
                }

                // Every element in the group shares the same PayloadKey, so the first element's
                // loads stand for the whole group.
                SetParameter(itemBeam, lineGroup.First().Loads);

                // The beam output is collected only when found by name, so a renamed output
                // silently leaves that beam out of the assembled model.
                var beamOutput = FindOutput(itemBeam, Localization.StringTable.TextValue43());
                if (beamOutput != null)
                {
                    assembleInputs.Add(beamOutput);
                }
            }

            // Shells follow the same pattern as beams, grouped by property and load key only,
            // since shells carry no type to split on.
            foreach (var shellGroup in model.AreaElements
                .OfType<ShellElement>()
                .Where(element => element.Property is ShellSectionProperty)
                .GroupBy(element => (((ShellSectionProperty)element.Property)!, PayloadKey(element.Loads))))
            {
                var shellProperty = shellGroup.Key.Item1;

                var meshParam = new Param_Mesh
                {
                    NickName = Localization.StringTable.TextValue69()
                };

                // Shells with fewer than three nodes yield no mesh and are skipped, in the same
                // way as beams without positions.
                foreach (var mesh in shellGroup.Select(ToMesh).Where(mesh => mesh != null))
                {
                    meshParam.PersistentData.Append(new GH_Mesh(mesh!));
                }

                PlaceComponent(document, meshParam, sourceX, groupY);
                objects.Add(meshParam);
                groupY += SourceRowSpacing;

                var itemShell = new GH_Shell();
                PlaceComponent(document, itemShell, componentX, propertyY);
                objects.Add(itemShell);
                propertyY += PropertyRowSpacing;

                SetParameter(itemShell, Localization.StringTable.TextValue81(), meshParam);

                // A positive Thickness wins; otherwise BendingThickness is used, for example
                // Thickness 0 and BendingThickness 0.2 gives 0.2.
                var thickness = shellProperty.Thickness > 0
                    ? shellProperty.Thickness
                    : shellProperty.BendingThickness;
                SetParameter(itemShell, Localization.StringTable.TextValue82(), new GH_Number(thickness));

                // The shell material is wired from the same material components as the beams, so a
                // material shared by beams and shells has one component with several wires.
                if (shellProperty.Material != null && materialMap.TryGetValue(shellProperty.Material, out var shellMaterial))
                {
                    SetParameter(itemShell, Localization.StringTable.TextValue48(), shellMaterial.Params.Output[0]);
                }

                SetParameter(itemShell, shellGroup.First().Loads);

                var shellOutput = FindOutput(itemShell, Localization.StringTable.TextValue61());
                if (shellOutput != null)
                {
                    assembleInputs.Add(shellOutput);
                }
            }

            // The support section runs inside a try so a failure becomes a warning and the build
            // carries on; objects placed before the exception stay in the document.
            try
            {
                var supportElements = model.Supports.ToList();
                if (supportElements.Count > 0)
                {
                    // Two shared boolean parameters, one true and one false, serve every support:
                    // each degree of freedom input is wired to one of them instead of holding its
                    // own value.
                    var enableSource = new Param_Boolean
                    {
                        NickName = Localization.StringTable.TextValue83()
                    };
                    enableSource.SetPersistentData(true);
                    PlaceComponent(document, enableSource, sourceX, groupY);
                    objects.Add(enableSource);
                    groupY += 45f;

                    var disableSource = new Param_Boolean
                    {
                        NickName = Localization.StringTable.TextValue84()
                    };
                    disableSource.SetPersistentData(false);
                    PlaceComponent(document, disableSource, sourceX, groupY);
                    objects.Add(disableSource);
                    groupY += 60f;

                    // Supports with identical flags and freedom case share one key, so each group
                    // yields one point parameter, one node component and one support component.
                    foreach (var group in supportElements.GroupBy(SupportPayloadKey))
                    {
                        var pointParam = new Param_Point
                        {
                            NickName = Localization.StringTable.TextValue85()
                        };

                        foreach (var support in group)
                        {
                            // Supports whose node is missing or has no position are left out of
                            // the point list without a warning.
                            var position = support.Node?.Position;
                            if (position.HasValue)
                            {
                                pointParam.PersistentData.Append(new GH_Point(new Point3d(position.Value.X, position.Value.Y, position.Value.Z)));
                            }
                        }

                        PlaceComponent(document, pointParam, sourceX, groupY);
                        objects.Add(pointParam);
                        groupY += 55f;

                        // The node component sits in the material column, 20 units above the
                        // support row, and turns the group's points into nodes for the support
                        // input.
                        var nodeComponent = new GH_Node();
                        PlaceComponent(document, nodeComponent, materialX, propertyY - 20f);
                        objects.Add(nodeComponent);
                        SetParameter(nodeComponent, Localization.StringTable.TextValue86(), pointParam);

                        var supportComponent = new GH_Support();
                        PlaceComponent(document, supportComponent, componentX, propertyY);
                        objects.Add(supportComponent);
                        propertyY += PropertyRowSpacing;

                        // If the node output is not found, the null source makes this call do
                        // nothing and the support has no nodes wired.
                        SetParameter(supportComponent, Localization.StringTable.TextValue45(), FindOutput(nodeComponent, Localization.StringTable.TextValue45()));

                        // Every support in the group has the same six flags, so the first one's
                        // values decide which boolean source each input receives.
                        var supportElement = group.First();
                        SetParameter(supportComponent, Localization.StringTable.TextValue87(), supportElement.Tx, enableSource, disableSource);
                        SetParameter(supportComponent, Localization.StringTable.TextValue88(), supportElement.Ty, enableSource, disableSource);
                        SetParameter(supportComponent, Localization.StringTable.TextValue89(), supportElement.Tz, enableSource, disableSource);
                        SetParameter(supportComponent, Localization.StringTable.TextValue90(), supportElement.Rx, enableSource, disableSource);
                        SetParameter(supportComponent, Localization.StringTable.TextValue91(), supportElement.Ry, enableSource, disableSource);
                        SetParameter(supportComponent, Localization.StringTable.TextValue92(), supportElement.Rz, enableSource, disableSource);

                        var supportOutput = FindOutput(supportComponent, Localization.StringTable.TextValue44());
                        if (supportOutput != null)
                        {
                            assembleInputs.Add(supportOutput);
                        }
                    }
                }
                else
                {
                    warnings.Add(Localization.StringTable.TextValue93());
                }
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in localized text and added to the warning list
                // shown in the returned summary.
                warnings.Add(Localization.StringTable.TextValue94() + ex.Message + Localization.StringTable.TextValue14());
            }

            // All point loads go into one point parameter, one node component and one point-load
            // component, with no grouping.
            try
            {
                var loadElements = model.Loads.ToList();
                if (loadElements.Count > 0)
                {
                    var loadPoints = new Param_Point
                    {
                        NickName = Localization.StringTable.TextValue95()
                    };

                    // Points are appended in the same order as loadElements, and the ids, forces
                    // and moments below use that same order, so the lists stay index-aligned.
                    foreach (var load in loadElements)
                    {
                        var position = load.Node.Position;
                        loadPoints.PersistentData.Append(new GH_Point(new Point3d(position.X, position.Y, position.Z)));
                    }

                    PlaceComponent(document, loadPoints, sourceX, groupY);
                    objects.Add(loadPoints);
                    groupY += 55f;

                    var loadNode = new GH_Node();
                    PlaceComponent(document, loadNode, materialX, propertyY - 20f);
                    objects.Add(loadNode);
                    SetParameter(loadNode, Localization.StringTable.TextValue86(), loadPoints);

                    var pointLoad = new GH_PointLoad();
                    PlaceComponent(document, pointLoad, componentX, propertyY);
                    objects.Add(pointLoad);
                    propertyY += PropertyRowSpacing;

                    SetParameter(pointLoad, Localization.StringTable.TextValue45(), FindOutput(loadNode, Localization.StringTable.TextValue45()));

                    // Each of these inputs is looked up by name and type; one that is missing or
                    // of another type becomes null and is skipped by the null-conditional calls
                    // below.
                    var ids = FindInput(pointLoad, Localization.StringTable.TextValue96()) as Param_Integer;
                    var forces = FindInput(pointLoad, Localization.StringTable.TextValue97()) as Param_Vector;
                    var moments = FindInput(pointLoad, Localization.StringTable.TextValue98()) as Param_Vector;

                    // Clearing first removes any default data so each list holds exactly one entry
                    // per load.
                    ids?.PersistentData.Clear();
                    forces?.PersistentData.Clear();
                    moments?.PersistentData.Clear();

                    // Ids are numbered from 1 in load order, so with three loads the id list is 1,
                    // 2, 3.
                    int id = 1;
                    foreach (var load in loadElements)
                    {
                        ids?.PersistentData.Append(new GH_Integer(id++));
                        forces?.PersistentData.Append(new GH_Vector(new Vector3d(load.Force.X, load.Force.Y, load.Force.Z)));
                        moments?.PersistentData.Append(new GH_Vector(new Vector3d(load.Moment.X, load.Moment.Y, load.Moment.Z)));
                    }

                    var loadOutput = FindOutput(pointLoad, Localization.StringTable.TextValue31());
                    if (loadOutput != null)
                    {
                        assembleInputs.Add(loadOutput);
                    }
                }
            }
            catch (Exception ex)
            {
                warnings.Add(Localization.StringTable.TextValue99() + ex.Message + Localization.StringTable.TextValue14());
            }

            // The assembly component is placed 40 units below the anchor's Y in its own column,
            // independent of the row cursors.
            var modelAssembly = new GH_AssembleModel();
            PlaceComponent(document, modelAssembly, assembleX, anchor.Y + 40f);
            objects.Add(modelAssembly);

            // A null model name is replaced by a fixed localized string.
            SetParameter(modelAssembly, Localization.StringTable.TextValue74(), model.Name ?? Localization.StringTable.TextValue100());

            // Every collected output is wired into this one input, in the order beams, shells,
            // supports, loads; if the input is not found, nothing is wired.
            var assembleItems = FindInput(modelAssembly, Localization.StringTable.TextValue101());
            foreach (var source in assembleInputs)
            {
                assembleItems?.AddSource(source);
            }

            // The assembled model output feeds all six downstream components through their first
            // input.
            var modelOutput = FindOutput(modelAssembly, Localization.StringTable.TextValue100());

            // The downstream components sit in the output column, spaced 90 to 120 units apart,
            // starting 40 units above the anchor.
            var analyze = new GH_Analyze();
            PlaceComponent(document, analyze, outputX, anchor.Y - 40f);
            objects.Add(analyze);

            var viewer = new GH_LoadViewer();
            PlaceComponent(document, viewer, outputX, anchor.Y + 80f);
            objects.Add(viewer);

            var etabs = new GH_WriteEtabs();
            PlaceComponent(document, etabs, outputX, anchor.Y + 190f);
            objects.Add(etabs);

            var sap = new GH_WriteSap2000();
            PlaceComponent(document, sap, outputX, anchor.Y + 280f);
            objects.Add(sap);

            var strand7 = new GH_WriteStrand7();
            PlaceComponent(document, strand7, outputX, anchor.Y + 370f);
            objects.Add(strand7);

            var ifc = new GH_WriteIfc();
            PlaceComponent(document, ifc, outputX, anchor.Y + 460f);
            objects.Add(ifc);

            // If the assembly output was not found, the downstream components are placed but left
            // unwired.
            if (modelOutput != null)
            {
                SetParameter(analyze, 0, modelOutput);
                SetParameter(viewer, 0, modelOutput);
                SetParameter(etabs, 0, modelOutput);
                SetParameter(sap, 0, modelOutput);
                SetParameter(strand7, 0, modelOutput);
                SetParameter(ifc, 0, modelOutput);
            }

            // One undo record covers every object created above, so undoing removes the whole
            // generated definition at once.
            document.UndoUtil.RecordAddObjectEvent(Localization.StringTable.TextValue102(), objects);
            document.NewSolution(false);
            Instances.RedrawCanvas();

            // These counts include every beam and shell in the model, not only those with a
            // matching section property that received components.
            var beamCount = model.LineElements.OfType<BeamElement>().Count();
            var shellCount = model.AreaElements.OfType<ShellElement>().Count();
            // Warnings are joined with a localized separator and wrapped in localized text; with
            // no warnings nothing is appended.
            var warningText = warnings.Count > 0
                ? Localization.StringTable.TextValue13() + string.Join(Localization.StringTable.TextValue103(), warnings) + Localization.StringTable.TextValue14()
                : string.Empty;

            return Localization.StringTable.TextValue104() + materialMap.Count
                + Localization.StringTable.TextValue105() + beamCount
                + Localization.StringTable.TextValue106() + shellCount
                + Localization.StringTable.TextValue107() + Localization.StringTable.TextValue108()
                + warningText;
        }

        /// <summary>
        /// Yields each distinct material once, beams first and then shells, taking materials only
        /// from elements whose property has the expected section type.
        /// </summary>
        private static IEnumerable<Material> EnumerateMaterials(StructuralModel model)
        {
            // HashSet.Add returns false for a material already seen, which filters out duplicates
            // while keeping first-seen order.
            var seen = new HashSet<Material>();

            foreach (var element in model.LineElements.OfType<BeamElement>())
            {
                if (element.Property is BeamSectionProperty beamProperty &&
                    beamProperty.Material != null &&
                    seen.Add(beamProperty.Material))
                {
                    yield return beamProperty.Material;
                }
            }

            // Shell materials that already appeared on beams are skipped by the same set.
            foreach (var element in model.AreaElements.OfType<ShellElement>())
            {
                if (element.Property is ShellSectionProperty shellProperty &&
                    shellProperty.Material != null &&
                    seen.Add(shellProperty.Material))
                {
                    yield return shellProperty.Material;
                }
            }
        }

        /// <summary>
        /// Returns a straight line between the two end node positions, or null when either node or
        /// its position is missing.
        /// </summary>
        private static Curve? ToCurve(BeamElement element)
        {
            var start = element.Start?.Position;
            var end = element.End?.Position;
            if (!start.HasValue || !end.HasValue)
            {
                return null;
            }

            return new LineCurve(new Point3d(start.Value.X, start.Value.Y, start.Value.Z), new Point3d(end.Value.X, end.Value.Y, end.Value.Z));
        }

        /// <summary>
        /// Builds a single-element mesh from the shell's node positions in order; fewer than three
        /// nodes gives null.
        /// </summary>
        private static Mesh? ToMesh(ShellElement element)
        {
            var nodes = element.Nodes;
            if (nodes == null || nodes.Count < 3)
            {
                return null;
            }

            var mesh = new Mesh();
            foreach (var node in nodes)
            {
                mesh.Vertices.Add(node.Position.X, node.Position.Y, node.Position.Z);
            }

            // Three nodes give a triangle and four give a quad face on vertices in node order.
            if (nodes.Count == 3)
            {
                mesh.Faces.AddFace(0, 1, 2);
            }
            else if (nodes.Count == 4)
            {
                mesh.Faces.AddFace(0, 1, 2, 3);
            }
            else
            {
                // More than four nodes are fanned from vertex 0: with five nodes the faces are
                // (0,1,2), (0,2,3) and (0,3,4).
                for (int i = 1; i + 1 < nodes.Count; i++)
                {
                    mesh.Faces.AddFace(0, i, i + 1);
                }
            }

            // Normals are computed after all faces exist, and Compact then tidies the mesh before
            // it is returned.
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }

        /// <summary>
        /// Concatenates the six boolean flags and the freedom case, for example a fully fixed
        /// support starts with "TrueTrueTrueTrueTrueTrue", so supports group only when all seven
        /// values match.
        /// </summary>
        private static string SupportPayloadKey(Support support)
        {
            return $"{support.Tx}{support.Ty}{support.Tz}{support.Rx}{support.Ry}{support.Rz}{Localization.StringTable.TextValue109()}{support.FreedomCase}";
        }

        /// <summary>
        /// Null and empty load lists share one fixed key, so unloaded elements group together.
        /// </summary>
        private static string PayloadKey(IReadOnlyList<Load>? loads)
        {
            if (loads == null || loads.Count == 0)
            {
                return Localization.StringTable.TextValue62();
            }

            // Each load becomes a segment built from its kind, case name and values, and segments
            // are joined in list order, so the same loads in another order give a different key.
            return string.Join(Localization.StringTable.TextValue110(), loads.Select(load => load switch
            {
                LineLoad lineLoad => Localization.StringTable.LookupString978() + lineLoad.CaseName + Localization.StringTable.TextValue109() + VectorKey(lineLoad.ForcePerLengthStart) + Localization.StringTable.TextValue109() + VectorKey(lineLoad.ForcePerLengthEnd),
                AreaVectorLoad areaVectorLoad => Localization.StringTable.LookupString977() + areaVectorLoad.CaseName + Localization.StringTable.TextValue109() + VectorKey(areaVectorLoad.ForcePerArea),
                AreaPressureLoad areaPressureLoad => $"{Localization.StringTable.LookupString976()}{areaPressureLoad.CaseName}{Localization.StringTable.TextValue109()}{areaPressureLoad.Pressure}",
                _ => load.GetType().Name + Localization.StringTable.TextValue109() + load.CaseName
            }));
        }

        /// <summary>
        /// Formats the three components with a fixed separator between them, using default number
        /// formatting.
        /// </summary>
        private static string VectorKey(Vector3 value)
        {
            return $"{value.X}{Localization.StringTable.TextValue111()}{value.Y}{Localization.StringTable.TextValue111()}{value.Z}";
        }

        /// <summary>
        /// Replaces the data of the component's load input with one GH_Load per load; it does
        /// nothing when there are no loads or the input is not a generic object parameter.
        /// </summary>
        private static void SetParameter(IGH_Component component, IReadOnlyList<Load>? loads)
        {
            if (loads == null || loads.Count == 0)
            {
                return;
            }

            // The input is found by name and must be a Param_GenericObject; any other type leaves
            // the component unchanged.
            if (FindInput(component, Localization.StringTable.TextValue112()) is not Param_GenericObject loadParam)
            {
                return;
            }

            loadParam.PersistentData.Clear();
            foreach (var load in loads)
            {
                loadParam.PersistentData.Append(new GH_Load(load));
            }
        }

        /// <summary>
        /// Attributes must exist before a pivot can be set, so CreateAttributes comes first; the
        /// object is then added to the document without an immediate update.
        /// </summary>
        private static void PlaceComponent(GH_Document document, IGH_DocumentObject component, float x, float y)
        {
            component.CreateAttributes();
            component.Attributes.Pivot = new PointF(x, y);
            component.Attributes.ExpireLayout();
            document.AddObject(component, false, int.MaxValue);
        }

        /// <summary>
        /// Parameters are matched by exact Name, and the first match wins.
        /// </summary>
        private static IGH_Param? FindInput(IGH_Component component, string name)
        {
            return component.Params.Input.FirstOrDefault(param => param.Name == name);
        }

        private static IGH_Param? FindOutput(IGH_Component component, string name)
        {
            return component.Params.Output.FirstOrDefault(param => param.Name == name);
        }

        /// <summary>
        /// Wires source into the named input; a null source or a missing input makes this a no-op.
        /// </summary>
        private static void SetParameter(IGH_Component component, string name, IGH_Param? source)
        {
            if (source == null)
            {
                return;
            }

            FindInput(component, name)?.AddSource(source);
        }

        /// <summary>
        /// Wires by position and ignores an out-of-range index, so components with fewer inputs
        /// than expected are left as they are.
        /// </summary>
        private static void SetParameter(IGH_Component component, int index, IGH_Param? source)
        {
            if (source == null || index < 0 || index >= component.Params.Input.Count)
            {
                return;
            }

            component.Params.Input[index].AddSource(source);
        }

        /// <summary>
        /// Picks the true or false boolean source to wire, so the flag value reaches the component
        /// only through a wire.
        /// </summary>
        private static void SetParameter(IGH_Component component, string name, bool value, IGH_Param trueSource, IGH_Param falseSource)
        {
            FindInput(component, name)?.AddSource(value ? trueSource : falseSource);
        }

        /// <summary>
        /// The value-writing overloads replace the persistent data only when the named input has
        /// the matching parameter type; otherwise nothing is written.
        /// </summary>
        private static void SetParameter(IGH_Component component, string name, int value)
        {
            if (FindInput(component, name) is Param_Integer parameter)
            {
                parameter.PersistentData.Clear();
                parameter.PersistentData.Append(new GH_Integer(value));
            }
        }

        private static void SetParameter(IGH_Component component, string name, double value)
        {
            if (FindInput(component, name) is Param_Number parameter)
            {
                parameter.PersistentData.Clear();
                parameter.PersistentData.Append(new GH_Number(value));
            }
        }

        private static void SetParameter(IGH_Component component, string name, string value)
        {
            if (FindInput(component, name) is Param_String parameter)
            {
                parameter.PersistentData.Clear();
                parameter.PersistentData.Append(new GH_String(value));
            }
        }

        /// <summary>
        /// Catches any IGH_Goo value, such as sections and numbers, but writes it only into a
        /// Param_GenericObject input.
        /// </summary>
        private static void SetParameter(IGH_Component component, string name, IGH_Goo value)
        {
            if (FindInput(component, name) is Param_GenericObject parameter)
            {
                parameter.PersistentData.Clear();
                parameter.PersistentData.Append(value);
            }
        }

        /// <summary>
        /// Vertical steps for one row in the source column (70) and in the component column (130).
        /// </summary>
        private const float SourceRowSpacing = 70f;
        private const float PropertyRowSpacing = 130f;
    }
}
