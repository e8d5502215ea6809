using System.Linq;

namespace Valdelio.Core.Model
{
    /// <summary>The result of diffing two structural models: the difference models plus the
    /// element match counts.</summary>
    public sealed class ModelComparison
    {
        /// <summary>Elements in the first model with no matching element in the second.</summary>
        public StructuralModel OnlyInFirst { get; internal set; }

        /// <summary>Elements in the second model with no matching element in the first.</summary>
        public StructuralModel OnlyInSecond { get; internal set; }

        /// <summary>Number of first-model elements matched in the second.</summary>
        public int MatchedInFirst { get; internal set; }

        /// <summary>Number of second-model elements matched in the first.</summary>
        public int MatchedInSecond { get; internal set; }

        /// <summary>Number of first-model elements with no match in the second.</summary>
        public int UniqueToFirst { get; internal set; }

        /// <summary>Number of second-model elements with no match in the first.</summary>
        public int UniqueToSecond { get; internal set; }

        /// <summary>A compact summary of the matching statistics.</summary>
        public string Summary(string nameA, string nameB)
        {
            return string.Format(Messages.ModelComparisonModelHeader, nameA, MatchedInFirst + UniqueToFirst, nameB)
                + string.Format(Messages.ModelComparisonSecondModelHeader, MatchedInSecond + UniqueToSecond, MatchedInFirst)
                + string.Format(Messages.ModelComparisonOnlyInFirst, nameA, UniqueToFirst, DescribeUnique(OnlyInFirst))
                + string.Format(Messages.ModelComparisonOnlyInSecond, nameB, UniqueToSecond, DescribeUnique(OnlyInSecond));
        }

        internal static string DescribeUnique(StructuralModel model)
        {
            int links = model.Elements.Count(e => e.Type == ElementType.Link);
            return string.Format(Messages.ModelComparisonCount, model.LineElements.Count(), model.AreaElements.Count())
                + string.Format(Messages.ModelComparisonLinkElements, links);
        }
    }
}
