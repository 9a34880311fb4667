using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PowerLogic
{
    /// <summary>
    /// Collection of graph nodes.
    /// </summary>
    public class NodeList<T> : Collection<InductorNode<T>>
    {
        public NodeList()
        {
        }

        /// <summary>
        /// Fills the collection with default (null) entries, which FindByValue passes over.
        /// </summary>
        public NodeList(int initialSize)
        {
            // Add the specified number of items
            for (var i = 0; i < initialSize; i++)
                Items.Add(default(InductorNode<T>));
        }


        /// <summary>
        /// Returns the first node whose Value equals value, or null if there is none.
        /// </summary>
        public InductorNode<T> FindByValue(T value)
        {
            // search the list for the value
            foreach (var node in Items)
                if (node != null && Equals(node.Value, value))
                    return node;

            // if we reached here, we didn't find a matching node
            return null;
        }
    }


    public class InductorGraph
    {
        public InductorGraph Parent;
        public List<InductorGraph> ChildNodes;
    }


    /// <summary>
    /// Generic graph node holding one value and a list of neighbors.
    /// </summary>
    public class InductorNode<T>
    {
        public NodeList<T> neighbors;
        private T data;


        public InductorNode()
            : this(default, null)
        {
        }

        public InductorNode(T data)
            : this(data, null)
        {
        }

        public InductorNode(T data, NodeList<T> neighbors)
        {
            this.data = data;
            this.neighbors = neighbors;
        }

        public T Value
        {
            get => data;
            set => data = value;
        }

        /// <summary>
        /// Creates the neighbor list on first access, so this never returns null, unlike the raw
        /// neighbors field.
        /// </summary>
        public NodeList<T> Neighbors
        {
            get
            {
                if (neighbors == null)
                    neighbors = new NodeList<T>();

                return neighbors;
            }
        }
    }
}
