using System.Linq;
using Valdelio.Core.Chat;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>One element's cross-section utilisation ratio from <see cref="BeamDesign.Check"/>.</summary>
    public sealed class BeamUtilisation
    {
        /// <summary>The checked element's id.</summary>
        public int ElementId { get; internal set; }
        /// <summary>Axial utilisation.</summary>
        public double Axial { get; internal set; }
        /// <summary>Bending utilisation about local y.</summary>
        public double BendingY { get; internal set; }
        /// <summary>Bending utilisation about local z.</summary>
        public double BendingZ { get; internal set; }
        /// <summary>The worst-case interaction utilisation (the element passes when &lt;= 1).</summary>
        public double Combined { get; internal set; }
        /// <summary>Which check produced the worst utilisation.</summary>
        public string Governing { get; internal set; } = ChatVocab.GoverningNoneLabel;
        /// <summary>End of the element that governed.</summary>
        public int GoverningEnd { get; internal set; }
        /// <summary>The governing member force vector.</summary>
        public double[] GoverningForces { get; internal set; }
        /// <summary>Where along the element the governing forces act.</summary>
        public double GoverningPosition { get; internal set; }
        /// <summary>True when the element passes the cross-section check (Combined &lt;= 1).</summary>
        public bool Ok => Combined <= 1.0;
    }

    /// <summary>
    /// One element's flexural buckling utilisation - separate from the cross-section check (a compression member can
    /// pass the cross-section check and still fail here).
    /// </summary>
    public sealed class BucklingResult
    {
        /// <summary>True when the element carries a compression force worth checking for buckling.</summary>
        public bool Relevant { get; internal set; }
        /// <summary>The compression force checked for buckling.</summary>
        public double CompressionForce { get; internal set; }
        /// <summary>Slenderness lambda_bar about local y.</summary>
        public double SlendernessY { get; internal set; }
        /// <summary>Slenderness lambda_bar about local z.</summary>
        public double SlendernessZ { get; internal set; }
        /// <summary>The slenderness that governs.</summary>
        public double GoverningSlenderness { get; internal set; }
        /// <summary>Reduction factor chi for the governing axis (1 = no buckling reduction).</summary>
        public double Chi { get; internal set; } = 1.0;
        /// <summary>Which axes were checked.</summary>
        public string Axis { get; internal set; } = ChatVocab.GoverningNoneLabel;
        /// <summary>The buckling resistance N_b,Rd.</summary>
        public double Resistance { get; internal set; }
        /// <summary>Compression force over buckling resistance; &lt;= 1 passes.</summary>
        public double Utilisation { get; internal set; }
        /// <summary>The imperfection factor alpha used.</summary>
        public double Alpha { get; internal set; } = 0.49;
        /// <summary>True when this element passes the buckling check (Utilisation &lt;= 1).</summary>
        public bool Ok => Utilisation <= 1.0;
    }
}
