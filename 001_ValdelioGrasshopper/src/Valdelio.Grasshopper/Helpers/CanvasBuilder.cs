/*
 * Builds a wired Grasshopper canvas from a structural model. Beam curves and shell meshes taken
 * from the model become the stored data of two parameters, and a set of components is placed at
 * fixed offsets from a start point. The chat component takes both parameters on its second input.
 * Its second output feeds the viewer and the four writer components, while the mesh-surfaces
 * component reads the mesh parameter directly. All objects are placed and recorded as one undo
 * event before wiring, then a solution runs and a localized summary string is returned.
 */
using System.Collections.Generic;
using System.Drawing;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.Connectors.Etabs;
using Valdelio.Grasshopper.Components.Connectors.IFC;
using Valdelio.Grasshopper.Components.Connectors.SAP2000;
using Valdelio.Grasshopper.Components.Connectors.Strand7;
using Valdelio.Grasshopper.Components.Geometry;
using Valdelio.Grasshopper.Components.General;
using Valdelio.Grasshopper.Components.Loads;
using Valdelio.Grasshopper.Components.Model;
using Valdelio.RhinoShared;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class CanvasBuilder
    {
        public static string BuildModelCanvas(GH_Document doc, StructuralModel model, PointF start)
        {
            // A null document or model returns a localized message instead of throwing, and
            // nothing is added to the canvas.
            if (doc == null)
            {
                return StringTable.TextValue65();
            }

            if (model == null)
            {
                return StringTable.TextValue66();
            }

            // The counts of these two lists are reported in the returned summary.
            var beamCurves = ModelToGeometry.BeamCurves(model);
            var shellMeshes = ModelToGeometry.ShellMeshes(model);

            var x = start.X;
            var y = start.Y;

            // Optional keeps the parameter from flagging missing input when the model has no
            // beams.
            var curveParam = new Param_Curve
            {
                NickName = StringTable.TextValue68(),
                Optional = true
            };

            foreach (var curve in beamCurves)
            {
                curveParam.PersistentData.Append(new GH_Curve(curve));
            }

            PlaceObject(doc, curveParam, x, y);

            var meshParam = new Param_Mesh
            {
                NickName = StringTable.TextValue69(),
                Optional = true
            };

            foreach (var mesh in shellMeshes)
            {
                meshParam.PersistentData.Append(new GH_Mesh(mesh));
            }

            // Offsets are canvas units from the start point. For example, a start of (100, 50)
            // puts the mesh parameter at (100, 140) and the writer column at x = 700.
            PlaceObject(doc, meshParam, x, y + 90f);

            var info = new GH_Info();
            PlaceObject(doc, info, x, y + 190f);

            var chat = new GH_ModelChat();
            PlaceObject(doc, chat, x + 240f, y + 10f);

            var viewer = new GH_LoadViewer();
            PlaceObject(doc, viewer, x + 600f, y - 60f);

            var etabs = new GH_WriteEtabs();
            PlaceObject(doc, etabs, x + 600f, y + 120f);

            var sap2000 = new GH_WriteSap2000();
            PlaceObject(doc, sap2000, x + 600f, y + 220f);

            var strand7 = new GH_WriteStrand7();
            PlaceObject(doc, strand7, x + 600f, y + 320f);

            var ifc = new GH_WriteIfc();
            PlaceObject(doc, ifc, x + 600f, y + 420f);

            var meshSurfaces = new GH_MeshSurfaces();
            PlaceObject(doc, meshSurfaces, x + 240f, y + 340f);

            // Recording all ten objects in one event lets a single undo remove the whole layout.
            doc.UndoUtil.RecordAddObjectEvent(StringTable.TextValue67(), new List<IGH_DocumentObject> { curveParam, meshParam, info, chat, viewer, etabs, sap2000, strand7, ifc, meshSurfaces });

            // The wiring uses fixed parameter indices, so reordering the chat component's inputs
            // or outputs would connect the wrong slots.
            chat.Params.Input[1].AddSource(curveParam);
            chat.Params.Input[1].AddSource(meshParam);

            var modelOutput = chat.Params.Output[1];
            viewer.Params.Input[0].AddSource(modelOutput);
            etabs.Params.Input[0].AddSource(modelOutput);
            sap2000.Params.Input[0].AddSource(modelOutput);
            strand7.Params.Input[0].AddSource(modelOutput);
            ifc.Params.Input[0].AddSource(modelOutput);
            meshSurfaces.Params.Input[0].AddSource(meshParam);

            // Passing false requests a solution without expiring every existing object in the
            // document.
            doc.NewSolution(false);
            Instances.RedrawCanvas();

            return $"{StringTable.TextValue70()}{beamCurves.Count}{StringTable.TextValue71()}{shellMeshes.Count}{StringTable.TextValue72()}" + StringTable.TextValue73();
        }

        private static void PlaceObject(GH_Document doc, IGH_DocumentObject obj, float x, float y)
        {
            // Attributes must be created before the pivot can be set. ExpireLayout then recomputes
            // bounds at the new position.
            obj.CreateAttributes();
            obj.Attributes.Pivot = new PointF(x, y);
            obj.Attributes.ExpireLayout();
            // Passing false skips a per-object undo record, since the batch is recorded by the
            // caller. int.MaxValue adds the object at the end of the object list.
            doc.AddObject(obj, false, int.MaxValue);
        }
    }
}
