using System;
using System.Collections.Generic;

// Trees laid out as MSVC's _Tree: +0 the proxy, +24 the head node, +28 the size; a node: +0 left,
// +4 parent, +8 right, +12 its value, then its colour and isnil bytes at color and color + 1.
internal static unsafe class Trees
{
    internal static byte* Build(int count, int color, Action<int, IntPtr> writeValue)
    {
        byte* tree = Native.Alloc(32);
        Module1.ConstructTreeValue((std.ListenerTreeValue*) tree, null, null);
        // A node is the value area, then colour and isnil bytes, padded to color + 4.
        byte* head = Native.Alloc(color + 4);
        // The head is marked with colour 1 and isnil, which ends every walk.
        head[color] = 1;
        head[color + 1] = 1;
        // With no entries the root is the head itself.
        byte* root = Subtree(head, head, 0, count - 1, color, writeValue);
        *(byte**) (head + 4) = root;
        *(byte**) head = root;
        *(byte**) (head + 8) = root;
        // The head's left link must end at the leftmost node and its right link at the rightmost.
        while (count > 0 && *(byte**) *(byte**) head != head)
        {
            *(byte**) head = *(byte**) *(byte**) head;
        }
        while (count > 0 && *(byte**) (*(byte**) (head + 8) + 8) != head)
        {
            *(byte**) (head + 8) = *(byte**) (*(byte**) (head + 8) + 8);
        }
        *(byte**) (tree + 24) = head;
        *(int*) (tree + 28) = count;
        return tree;
    }

    // Entries from..to, balanced, the middle one at the top, red and black in turn.
    private static byte* Subtree(byte* head, byte* parent, int from, int to, int color, Action<int, IntPtr> writeValue)
    {
        if (from > to)
        {
            // An empty range links the child to the head, as every leaf does.
            return head;
        }
        // Rounds up: for entries 0 to 3 the root is entry 2.
        int middle = (from + to + 1) / 2;
        byte* node = Native.Alloc(color + 4);
        *(byte**) (node + 4) = parent;
        writeValue(middle, (IntPtr) (node + 12));
        node[color] = (byte) (middle % 2);
        *(byte**) node = Subtree(head, node, from, middle - 1, color, writeValue);
        *(byte**) (node + 8) = Subtree(head, node, middle + 1, to, color, writeValue);
        return node;
    }

    // The nodes in key order, checking each child's parent link on the way.
    internal static List<IntPtr> InOrder(byte* tree, int color)
    {
        List<IntPtr> nodes = new List<IntPtr>();
        byte* head = *(byte**) (tree + 24);
        // Head +4 is the root.
        Walk(*(byte**) (head + 4), head, color, nodes);
        return nodes;
    }

    private static void Walk(byte* node, byte* parent, int color, List<IntPtr> nodes)
    {
        // Only the head has isnil set, so reaching it ends a branch.
        if (node[color + 1] != 0)
        {
            return;
        }
        if (*(byte**) (node + 4) != parent)
        {
            throw new InvalidOperationException("a node's parent link is wrong");
        }
        Walk(*(byte**) node, node, color, nodes);
        nodes.Add((IntPtr) node);
        Walk(*(byte**) (node + 8), node, color, nodes);
    }
}
