using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Loads;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// The section chosen for one member and the utilisation it achieved. The utilisation splits into its
    /// cross-section and buckling parts.
    /// </summary>
    public sealed class SectionChoice
    {
        /// <summary>Id of the member element this choice is for.</summary>
        public int ElementId { get; internal set; }

        /// <summary>The member's category.</summary>
        public MemberCategory Category { get; internal set; }

        /// <summary>The chosen rolled profile.</summary>
        public CrossSection Section { get; internal set; }

        /// <summary>Worst utilisation ratio across the member checks for the chosen section; 1 sits on the boundary.</summary>
        public double Utilisation { get; internal set; }

        /// <summary>The cross-section check ratio on its own.</summary>
        public double CrossSectionUtilisation { get; internal set; }

        /// <summary>The buckling check ratio on its own.</summary>
        public double BucklingUtilisation { get; internal set; }

        /// <summary>True when the buckling ratio exceeds the cross-section ratio.</summary>
        public bool BucklingGoverns => BucklingUtilisation > CrossSectionUtilisation + 1e-9;

        /// <summary>
        /// Smallest utilisation the catalogue itself can reach for this member, for diagnostics when <see cref="Utilisation"/> exceeds 1.
        /// </summary>
        public double MinimalUtilisation { get; internal set; }

        /// <summary>True when no catalogue profile is strong enough for this member.</summary>
        public bool Insufficient { get; internal set; }
    }

    /// <summary>
    /// The structural model with every member given its own rolled profile, and the report that came with it.
    /// </summary>
    public sealed class SectionOptimization
    {
        /// <summary>
        /// ElementId must be unique in this list. SectionByElement builds a dictionary from it on
        /// every read, and that throws on a duplicate id.
        /// </summary>
        private readonly List<SectionChoice> choices = new List<SectionChoice>();
        /// <summary>
        /// These lists are handed out by reference, so callers editing Choices, BeamSections,
        /// ColumnSections or Report change this object.
        /// </summary>
        private readonly List<CrossSection> beamSections = new List<CrossSection>();
        private readonly List<CrossSection> columnSections = new List<CrossSection>();
        private readonly List<string> report = new List<string>();
        /// <summary>
        /// Null until the Model setter runs. The null-forgiving initialiser means the getter can
        /// return null before then.
        /// </summary>
        private StructuralModel model = null!;
        private List<(string Name, AnalysisResult Result)> results = new List<(string Name, AnalysisResult Result)>();
        /// <summary>
        /// Zero passes and not converged until the section loop sets them.
        /// </summary>
        private int iterations;
        private bool converged;

        /// <summary>One entry per design member.</summary>
        public List<SectionChoice> Choices => choices;

        /// <summary>The rolled beam profiles chosen.</summary>
        public List<CrossSection> BeamSections => beamSections;

        /// <summary>The rolled column profiles chosen.</summary>
        public List<CrossSection> ColumnSections => columnSections;

        /// <summary>
        /// Everything the run chose or could not, one line per entry.
        /// </summary>
        public List<string> Report => report;

        /// <summary>Chosen section per element id.</summary>
        public IReadOnlyDictionary<int, CrossSection> SectionByElement =>
            choices.ToDictionary(c => c.ElementId, c => c.Section);

        /// <summary>The model with the chosen sections.</summary>
        public StructuralModel Model
        {
            get { return model; }
            internal set { model = value; }
        }

        /// <summary>Per-case results with their load-case names.</summary>
        public List<(string Name, AnalysisResult Result)> Results
        {
            get { return results; }
            // Replaces the list reference. A list obtained earlier from Results no longer reflects
            // this object.
            internal set { results = value; }
        }

        /// <summary>Number of passes the section loop ran.</summary>
        public int Iterations
        {
            get { return iterations; }
            internal set { iterations = value; }
        }

        /// <summary>True when the section loop settled.</summary>
        public bool Converged
        {
            get { return converged; }
            internal set { converged = value; }
        }
    }
}
