/*
 * Exercises Module1's red-black-tree helpers on maps and sets built in native memory by
 * Trees.Build. It covers lower-bound lookup, stepping forward and back, erasing subtrees, copying
 * listener entries and assigning whole callback or subscriber sets. Each value holds a GC handle
 * from Native.Handle to a managed target. Release is tested by keeping only weak references to the
 * targets, erasing or overwriting, and counting survivors after a collection. The one map built by
 * Map is also viewed through the master-registration and DAV map types, which share its layout.
 */
using EllemexConnect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using ListenerNode = std.ListenerTreeValue._Node;

public unsafe class ListenerMapTests
{
    // Listener addresses in unsigned order; the last one has the high bit set.
    private static readonly uint[] Keys = { 0x1000u, 0x2000u, 0x3000u, 0x90000000u };

    // A listener map: each entry is its key and a handle to its target.
    private static byte* Map(object[] targets)
    {
        // 20 is the colour offset for a map node: the value at +12 is a 4-byte key followed by a
        // 4-byte handle.
        return Trees.Build(targets.Length, 20, (index, value) =>
        {
            *(uint*) value = Keys[index];
            *(int*) ((byte*) value + 4) = Native.Handle(targets[index]);
        });
    }

    private static uint KeyAt(void* iterator)
    {
        // Follows the iterator's node pointer at +4 to that node's key at +12.
        return *(uint*) ((byte*) *(void**) ((byte*) iterator + 4) + 12);
    }

    private static byte* LowerBound(byte* map, uint key)
    {
        // An iterator is 8 bytes, the container proxy at +0 and the node at +4; only the node is
        // returned.
        std.ListenerMap.iterator* iterator = (std.ListenerMap.iterator*) Native.Alloc(8);
        Module1.LowerBound((std.ListenerMap*) map, iterator, (IDeviceChangeListener**) &key);
        return *(byte**) ((byte*) iterator + 4);
    }

    [Fact]
    public void MapsFindTheLowerBoundAndWalkInKeyOrder()
    {
        byte* map = Map(new object[] { 1, 2, 3, 4 });
        byte* head = *(byte**) (map + 24);
        Assert.Equal(0x2000u, *(uint*) (LowerBound(map, 0x2000u) + 12));
        // 0x1800 is absent, so the lower bound is the first key not less than it, 0x2000.
        Assert.Equal(0x2000u, *(uint*) (LowerBound(map, 0x1800u) + 12));
        // 0x3001 maps to 0x90000000. As a signed int that key would be negative and sort first, so
        // this checks that keys compare unsigned.
        Assert.Equal(0x90000000u, *(uint*) (LowerBound(map, 0x3001u) + 12));
        // A key above every entry has no lower bound and yields the head, which serves as end.
        Assert.True(LowerBound(map, 0x90000001u) == head);

        std.ListenerMap.const_iterator* iterator = (std.ListenerMap.const_iterator*) Native.Alloc(8);
        // Starts at the leftmost node, which the head points to.
        Module1.InitConstIterator(iterator, *Module1.LeftMost((std.ListenerMap*) map), (std.ListenerMap*) map);
        List<uint> forward = new List<uint>();
        // The walk stops at the head, right after the rightmost node.
        while (Module1.GetNode(iterator) != (ListenerNode*) head)
        {
            forward.Add(KeyAt(iterator));
            Module1.Increment(iterator);
        }
        Assert.Equal(Keys, forward);
        List<uint> backward = new List<uint>();
        // Decrementing from the head goes first to the rightmost node, so four steps read the keys
        // in reverse.
        for (int step = 0; step < Keys.Length; step++)
        {
            Module1.Decrement(iterator);
            backward.Add(KeyAt(iterator));
        }
        Assert.Equal(Keys.Reverse(), backward);
    }

    [Fact]
    public void RegistrationAndDavMapsShareTheLookupWalkAndCompare()
    {
        byte* map = Map(new object[] { 1, 2, 3, 4 });
        uint key = 0x1800u;
        std.MasterListenerMap.iterator* registration = (std.MasterListenerMap.iterator*) Native.Alloc(8);
        std.MasterListenerMap.iterator* end = Module1.MapEnd((std.MasterListenerMap*) map, (std.MasterListenerMap.iterator*) Native.Alloc(8));
        Module1.FindListener((std.MasterListenerMap*) map, registration, (IMasterRegistrationStateListener**) &key);
        Assert.Equal(0x2000u, KeyAt(registration));
        // Two steps from 0x2000 go through 0x3000 to 0x90000000, the last node; one more step then
        // reaches end.
        Module1.Increment(Module1.Increment(registration));
        Assert.Equal(0x90000000u, KeyAt(registration));
        Assert.True(Module1.IteratorsDiffer((std.MasterListenerMap.const_iterator*) registration, (std.MasterListenerMap.const_iterator*) end));
        Module1.Increment(registration);
        Assert.True(Module1.IteratorsEqual((std.MasterListenerMap.const_iterator*) registration, (std.MasterListenerMap.const_iterator*) end));
        // Stepping back from end returns to the rightmost key.
        Module1.Decrement((std.MasterListenerMap.const_iterator*) registration);
        Assert.Equal(0x90000000u, KeyAt(registration));

        std.DAVListenerMap.iterator* dav = (std.DAVListenerMap.iterator*) Native.Alloc(8);
        std.DAVListenerMap.iterator* last = Module1.ListenerMapEnd((std.DAVListenerMap*) map, (std.DAVListenerMap.iterator*) Native.Alloc(8));
        Module1.ListenerLowerBound((std.DAVListenerMap*) map, dav, (IDAVChangeListener**) &key);
        Assert.Equal(0x2000u, KeyAt(dav));
        // Moves back from 0x2000 to 0x1000, then forward again. Meanwhile last moves from end to
        // 0x90000000, so the two iterators differ.
        Module1.RetreatListenerConstIterator((std.DAVListenerMap.const_iterator*) dav);
        Assert.Equal(0x1000u, KeyAt(dav));
        Module1.AdvanceListenerIterator(dav);
        Module1.RetreatListenerConstIterator((std.DAVListenerMap.const_iterator*) last);
        Assert.Equal(0x90000000u, KeyAt(last));
        Assert.True(Module1.ListenerIteratorNotEqual((std.DAVListenerMap.const_iterator*) dav, (std.DAVListenerMap.const_iterator*) last));
        Assert.False(Module1.ListenerIteratorEqual((std.DAVListenerMap.const_iterator*) dav, (std.DAVListenerMap.const_iterator*) last));
        Assert.Equal(0x2000u, KeyAt(dav));
    }

    // Made on a thread of their own, so that no stale slot of this thread's stack keeps the targets alive.
    private static WeakReference[] TargetsOnOwnThread(Func<object[]> build)
    {
        WeakReference[] targets = null;
        // The weak references are made on the other thread as well, so only they leave it and
        // nothing on this thread holds the targets strongly.
        Thread thread = new Thread(() => targets = build().Select(target => new WeakReference(target)).ToArray());
        thread.Start();
        thread.Join();
        return targets;
    }

    private static object[] NewObjects()
    {
        return Keys.Select(key => new object()).ToArray();
    }

    private static int AliveAfterCollection(WeakReference[] targets)
    {
        // Collects, waits for finalizers, then collects again, so objects freed only after
        // finalization are gone before the count.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        return targets.Count(target => target.IsAlive);
    }

    [Fact]
    public void ErasingASubtreeReleasesEveryHandle()
    {
        IntPtr map = IntPtr.Zero;
        WeakReference[] first = TargetsOnOwnThread(() => { object[] targets = NewObjects(); map = (IntPtr) Map(targets); return targets; });
        // While only weak references remain, all four targets survive, held by the map's GC
        // handles.
        Assert.Equal(Keys.Length, AliveAfterCollection(first));
        // Erases from the root, found at the head's parent slot (+4); every handle must be freed.
        Module1.Erase((std.ListenerMap*) map, *(ListenerNode**) (*(byte**) ((byte*) map + 24) + 4));
        Assert.Equal(0, AliveAfterCollection(first));

        // Builds a fresh map because the erase above freed the nodes.
        WeakReference[] second = TargetsOnOwnThread(() => { object[] targets = NewObjects(); map = (IntPtr) Map(targets); return targets; });
        Module1.EraseSubtree((std.MasterListenerMap*) map, *(std.eq._Node**) (*(byte**) ((byte*) map + 24) + 4));
        Assert.Equal(0, AliveAfterCollection(second));

        WeakReference[] third = TargetsOnOwnThread(() => { object[] targets = NewObjects(); map = (IntPtr) Map(targets); return targets; });
        Module1.EraseListenerSubtree((std.DAVListenerMap*) map, *(std.bk._Node**) (*(byte**) ((byte*) map + 24) + 4));
        Assert.Equal(0, AliveAfterCollection(third));
    }

    [Fact]
    public void CopiedEntryHasItsOwnHandleToTheSameTarget()
    {
        object target = new object();
        byte* source = Native.Alloc(8);
        *(uint*) source = 0x1000u;
        *(int*) (source + 4) = Native.Handle(target);
        byte* pair = Native.Alloc(8);
        byte* entry = Native.Alloc(8);
        // Copies one source entry twice. Both copies keep key 0x1000 and the same target, and
        // after the source's handle is freed each must still reach that target through a handle of
        // its own.
        Module1.CopyListenerPair((std.ListenerPair*) pair, (std.ListenerPair*) source);
        Module1.CopyEntry((std.MasterListenerPair*) entry, (std.MasterListenerPair*) source);
        Module1.FreeEntryRoot((std.MasterListenerPair*) source);
        foreach (IntPtr copy in new[] { (IntPtr) pair, (IntPtr) entry })
        {
            Assert.Equal(0x1000u, *(uint*) copy);
            Assert.Same(target, Native.Target(*(int*) ((byte*) copy + 4)));
        }
        // Distinct values show that each copy allocated its own handle.
        Assert.NotEqual(*(int*) (pair + 4), *(int*) (entry + 4));
    }

    private class Subscriber : EllemexConnect.Core.INCSubscriber { }

    // A callback set (value: an 8-byte key, then a handle; colour at +24) or a subscriber set (value: a handle; colour at +16).
    private static byte* Set(bool callbacks, object[] targets)
    {
        // Uses the colour offset of the set's node layout: 24 for callbacks, 16 for subscribers.
        return Trees.Build(targets.Length, callbacks ? 24 : 16, (index, value) =>
        {
            // Callback keys run 1 through count in index order, so in-order position matches
            // index, as the checks at the end rely on.
            if (callbacks)
            {
                *(long*) value = index + 1;
            }
            *(int*) ((byte*) value + (callbacks ? 8 : 0)) = Native.Handle(targets[index]);
        });
    }

    private static object[] Targets(bool callbacks, int count)
    {
        return Enumerable.Range(0, count).Select(index => callbacks ? (object) new NCEventCallbackNetPrxy() : new Subscriber()).ToArray();
    }

    private static void Assign(bool callbacks, byte* set, byte* source)
    {
        if (callbacks)
        {
            Module1.AssignCallbackSet((std.CallbackSet*) set, (std.CallbackSet*) source);
        }
        else
        {
            Module1.AssignSubscriberSet((std.SubscriberSet*) set, (std.SubscriberSet*) source);
        }
    }

    [Fact]
    public void AssignedSetHoldsTheSourcesEntriesWithItsOwnHandles()
    {
        foreach (bool callbacks in new[] { true, false })
        {
            int color = callbacks ? 24 : 16;
            // Gives the offset of the handle within a node: +20 after a callback's 8-byte key, or
            // +12 directly for a subscriber.
            int handle = callbacks ? 20 : 12;
            object[] targets = Targets(callbacks, 5);
            byte* source = Set(callbacks, targets);
            IntPtr target = IntPtr.Zero;
            WeakReference[] before = TargetsOnOwnThread(() => { object[] held = Targets(callbacks, 2); target = (IntPtr) Set(callbacks, held); return held; });
            byte* set = (byte*) target;
            Assign(callbacks, set, source);
            // Self-assignment must leave the five copied entries intact, which the checks below
            // confirm.
            Assign(callbacks, set, set);

            Assert.Equal(0, AliveAfterCollection(before));
            List<IntPtr> copied = Trees.InOrder(set, color);
            List<IntPtr> original = Trees.InOrder(source, color);
            byte* head = *(byte**) (set + 24);
            // Checks that the size at +28 was taken from the source.
            Assert.Equal(5, *(int*) (set + 28));
            Assert.Equal(5, copied.Count);
            // The head's left and right slots must point at the first and last nodes in order.
            Assert.Equal(copied[0], (IntPtr) (*(byte**) head));
            Assert.Equal(copied[4], (IntPtr) (*(byte**) (head + 8)));
            for (int index = 0; index < 5; index++)
            {
                byte* copy = (byte*) copied[index];
                byte* from = (byte*) original[index];
                Assert.NotEqual(copied[index], original[index]);
                Assert.Equal(from[color], copy[color]);
                // Keys are compared only for callbacks; subscribers have none, so both sides are
                // 0.
                Assert.Equal(callbacks ? *(long*) (from + 12) : 0, callbacks ? *(long*) (copy + 12) : 0);
                // Checks that each copied node holds a new handle, yet one that reaches the same
                // target.
                Assert.NotEqual(*(int*) (from + handle), *(int*) (copy + handle));
                Assert.Same(targets[index], Native.Target(*(int*) (copy + handle)));
            }
        }
    }
}
