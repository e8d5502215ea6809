/*
 * Builds one material from a name plus optional Young's modulus, Poisson's ratio, density and
 * type. The name is looked up first in the steel catalogue, then in the concrete one. A match
 * supplies the name, any value not given and the design strength, while a name found in neither
 * needs all three numbers. The result goes out, wrapped, on the single output.
 */
using System;
using Valdelio.Core.Materials;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Materials
{
    /// <summary>
    /// A material from its name, Young's modulus, Poisson's ratio, density and material type. A name that is a
    /// steel grade (S355) or concrete class (C30/37) of the catalogues starts from that material, and the values
    /// given override it; any other name needs the three values.
    /// </summary>
    public sealed class GH_Material : GH_ValdelioComponent
    {
        public GH_Material()
            : base(StringTable.MaterialComponentName(), StringTable.MaterialComponentNickname(), StringTable.MaterialComponentDescription(), StringTable.CachedText456()) { }

        public override Guid ComponentGuid => new Guid(StringTable.MaterialComponentGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.MaterialComponentIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.MaterialNameDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.TextValue75(), StringTable.TextValue75(), StringTable.MaterialYoungsModulusDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.TextValue76(), StringTable.TextValue76(), StringTable.MaterialPoissonsRatioDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.TextValue77(), StringTable.TextValue77(), StringTable.MaterialDensityDescription(), GH_ParamAccess.item);
            pManager.AddIntegerParameter(StringTable.TextValue78(), StringTable.CachedText401(), StringTable.MaterialTypeDescription(), GH_ParamAccess.item);
            // Inputs 1 to 4 (modulus, ratio, density, type) are optional; only the name at index 0
            // is required.
            for (int i = 1; i < 5; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue48(), StringTable.CachedText466(), StringTable.TextValue49(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = string.Empty;
            // A missing or blank name gives a warning and leaves the output empty.
            if (!da.GetData(0, ref name) || string.IsNullOrWhiteSpace(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.MaterialNameMissing());
                return;
            }

            double youngsModulus = 0.0, poissonsRatio = 0.0, density = 0.0;
            int type = 0;
            bool hasE = da.GetData(1, ref youngsModulus);
            bool hasNu = da.GetData(2, ref poissonsRatio);
            bool hasDensity = da.GetData(3, ref density);
            bool hasType = da.GetData(4, ref type);

            Material catalogue = null;
            // The concrete catalogue is searched only when the steel one finds nothing.
            bool fromCatalogue = SteelCatalog.TryCreateMaterial(name, 0, ref catalogue)
                || ConcreteCatalog.TryCreateMaterial(name, 0, ref catalogue);

            // After this check, catalogue is null only when all three values were given, so the
            // fallbacks below never read from a null catalogue.
            if (!fromCatalogue && !(hasE && hasNu && hasDensity))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.MaterialValuesMissing());
                return;
            }

            // A given value wins over the catalogue. For example, "S355" with only a modulus keeps
            // that modulus and takes the ratio, density, type and name from the steel entry.
            var material = new Material(
                0,
                fromCatalogue ? catalogue.Name : name.Trim(),
                hasE ? youngsModulus : catalogue.YoungsModulus,
                hasNu ? poissonsRatio : catalogue.PoissonsRatio,
                hasDensity ? density : catalogue.Density,
                hasType ? (MaterialType)type : fromCatalogue ? catalogue.Type : MaterialType.Other);
            if (fromCatalogue)
                material.DesignStrength = catalogue.DesignStrength;

            da.SetData(0, new Types.GH_Material(material));
        }
    }
}
