namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// A point of the analysis graph with an integer id. Nodes are
    /// deliberately thin: they hold no references to edges or boundaries.
    /// </summary>
    public sealed class Node
    {
        /// <summary>
        /// The constructor and setter accept any id, this value included; nothing here checks ids
        /// for uniqueness.
        /// </summary>
        public const int UnassignedId = -1;

        private int _id;
        private Vector3 _position;

        public Node(int id, Vector3 position)
        {
            Id = id;
            Position = position;
        }

        public Node(int id, double x, double y, double z)
            : this(id, new Vector3(x, y, z)) { }

        /// <summary>
        /// Id and Position are both settable, so a node can be renumbered or moved after
        /// construction.
        /// </summary>
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public Vector3 Position
        {
            get => _position;
            set => _position = value;
        }

        public override string ToString() => $"Node[{Id}] {Position}";
    }
}
