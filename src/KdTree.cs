/*
 * Items go into a flat list and into a tree of nodes: the list keeps insertion order for indexing
 * and rebuilding, and the tree serves FindClosest. Each node splits on the axis after its
 * parent's, and the root splits on x because its axis is left at 0. Nodes are never rebalanced, so
 * the order in which items are added sets the tree's shape and depth.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A k-d tree of components by their transforms' positions, for finding the one nearest a point.
/// Positions are taken when an item is added and again at each UpdatePositions; just2D leaves z out.
/// </summary>
public class KdTree<T> where T : Component
{
    private class Node
    {
        public T item;
        public Vector3 position;
        public int axis;
        public Node left, right;
    }

    private readonly bool just2D;
    /// <summary>
    /// Kept apart from the tree so that Count, the indexer and UpdatePositions work in the order
    /// items were added.
    /// </summary>
    private readonly List<T> items = new List<T>();
    private Node root;

    public KdTree(bool just2D = false)
    {
        this.just2D = just2D;
    }

    public int Count => items.Count;

    public T this[int index] => items[index];

    public void Add(T item)
    {
        items.Add(item);
        Insert(item);
    }

    public void AddAll(List<T> newItems)
    {
        foreach (var item in newItems) Add(item);
    }

    public void Clear()
    {
        items.Clear();
        root = null;
    }

    /// <summary>Builds the tree again from where the items are now.</summary>
    public void UpdatePositions()
    {
        // Dropping the root discards every node with its stored position, and each item is
        // inserted again from where its transform is now.
        root = null;
        foreach (var item in items) Insert(item);
    }

    public T FindClosest(Vector3 position)
    {
        Node best = null;
        // Holds a squared distance, so no square root is taken during the search.
        var bestDistance = float.MaxValue;
        Search(root, position, ref best, ref bestDistance);
        // An empty tree leaves best null, so the result is null.
        return best?.item;
    }

    private void Insert(T item)
    {
        var node = new Node { item = item, position = item.transform.position };
        if (root == null)
        {
            root = node;
            return;
        }
        for (var parent = root; ;)
        {
            // A coordinate equal to the parent's goes right, and Search sends an equal coordinate
            // right as well, so both walk the same way.
            var left = node.position[parent.axis] < parent.position[parent.axis];
            var next = left ? parent.left : parent.right;
            if (next == null)
            {
                // With just2D the axes alternate x, y, x; otherwise they cycle x, y, z.
                node.axis = (parent.axis + 1) % (just2D ? 2 : 3);
                if (left) parent.left = node;
                else parent.right = node;
                return;
            }
            parent = next;
        }
    }

    private void Search(Node node, Vector3 position, ref Node best, ref float bestDistance)
    {
        if (node == null) return;
        var offset = position - node.position;
        // In 2D the depth difference is dropped, so items at different z compare only by their
        // distance in the plane.
        if (just2D) offset.z = 0;
        if (offset.sqrMagnitude < bestDistance)
        {
            best = node;
            bestDistance = offset.sqrMagnitude;
        }
        var side = position[node.axis] - node.position[node.axis];
        Search(side < 0 ? node.left : node.right, position, ref best, ref bestDistance);
        // The far side is searched only when the splitting plane is nearer than the best so far;
        // both values are squared, so side 2 against a best of 9 (distance 3) still searches
        // across.
        if (side * side < bestDistance)
            Search(side < 0 ? node.right : node.left, position, ref best, ref bestDistance);
    }
}
