using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Model
{
    /// <summary>Triangular or quadrilateral shell element.</summary>
    public sealed class ShellElement : Element
    {
        /// <summary>
        /// Starts as None, so Prestress.Any is false until a field is assigned.
        /// </summary>
        private MembranePrestress prestress = MembranePrestress.None;

        /// <summary>Initializes a new shell element.</summary>
        public ShellElement(int id, IEnumerable<Node> nodes, ShellSection section)
            : base(id, ValidateNodes(nodes), section)
        {
        }

        /// <inheritdoc />
        public override ElementType Type => ElementType.Shell;

        /// <summary>Gets the shell section property.</summary>
        public ShellSection Section => (ShellSection)Property;

        /// <summary>Gets or sets the membrane prestress carried by the element.</summary>
        public MembranePrestress Prestress { get => prestress; set => prestress = value; }

        /// <summary>
        /// Runs inside the base-constructor argument list, before the base class sees the nodes.
        /// </summary>
        private static IReadOnlyList<Node> ValidateNodes(IEnumerable<Node> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            // Copies the sequence once, so the source is enumerated a single time. The count check
            // and the base class both use this same list.
            var list = nodes.ToList();
            // Only a lower bound is enforced: two nodes are rejected and three or more pass.
            if (list.Count < 3)
            {
                throw new ArgumentException("Shell elements require at least three distinct nodes.", nameof(nodes));
            }

            return list;
        }
    }
}
