// Stand-in for MSVC's C++ library as compiled into the module (the std:: types it names, the gcroot
// slots that hold managed objects in native memory, and the few library functions it calls), for
// 32-bit code. A map or set: +0 its _Aux_cont proxy, +24 its head node, +28 its size. A node: +0 left,
// +4 parent, +8 right, +12 value; the head is nil, its parent the root, its left the leftmost and its
// right the rightmost. An iterator: +0 the container's proxy, +4 the node.
using EllemexConnect;
using ListenerNode = std.ListenerTreeValue._Node;

namespace std {
    internal struct CallbackMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct CallbackTree { internal struct iterator { } internal struct const_iterator { } }
    internal struct DAVListenerMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct ListenerMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct MasterListenerMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct NotifierMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct SubscriberMap { internal struct iterator { } internal struct const_iterator { } }
    internal struct SubscriberTree { internal struct iterator { } internal struct const_iterator { } }
    internal struct ListenerTreeValue { internal struct _Node { } }
    internal struct bk { internal struct _Node { } }
    internal struct eq { internal struct _Node { } }
    internal struct locale { internal struct facet { } }
    internal struct CallbackEntry { }
    internal struct CallbackMapNodes { }
    internal struct CallbackMapPointers { }
    internal struct CallbackMapValue { }
    internal struct CallbackSet { }
    internal struct CallbackTreeNodes { }
    internal struct CallbackTreeValue { }
    internal struct CharPtr { }
    internal struct ConstCallbackEntry { }
    internal struct DAVListenerPair { }
    internal struct DAVListenerPairSource { }
    internal struct DevicesManagerPtr { }
    internal struct ListenerAllocator { }
    internal struct ListenerContainerBase { }
    internal struct ListenerContainerProxy { }
    internal struct ListenerLess { }
    internal struct ListenerNodeAllocator { }
    internal struct ListenerNodePointerAllocator { }
    internal struct ListenerPair { }
    internal struct ListenerPairSource { }
    internal struct ListenerTreeBase { }
    internal struct ListenerTreeNodes { }
    internal struct ListenerTreePointers { }
    internal struct MasterListenerPair { }
    internal struct MasterListenerPairSource { }
    internal struct NotifierMapNodes { }
    internal struct NotifierMapPointers { }
    internal struct NotifierMapValue { }
    internal struct NotifierPtr { }
    internal struct ProxyAllocator { }
    internal struct SubscriberMapNodes { }
    internal struct SubscriberMapPointers { }
    internal struct SubscriberMapValue { }
    internal struct SubscriberSet { }
    internal struct SubscriberTreeNodes { }
    internal struct _Aux_cont { }
    internal struct _Container_base_aux { }
    internal struct _Iterator_base_aux { }
    internal struct aw { }
    internal struct bg { }
    internal struct bi { }
    internal struct bj { }
    internal struct bl { }
    internal struct bn { }
    internal struct bu { }
    internal struct bv { }
    internal struct ca { }
    internal struct cc { }
    internal struct cd { }
    internal struct ce { }
    internal struct eb { }
    internal struct eo { }
    internal struct ep { }
    internal struct er { }
    internal struct es { }
    internal struct exception { }
    internal struct ez { }
    internal struct fa { }
    internal struct fb { }
    internal struct fc { }
    internal struct fd { }
    internal struct fy { }
    internal struct logic_error { }
    internal struct @string { }
    internal struct wstring { }
}

internal struct InfoServiceRoot { }
internal struct CoreRoot { }
internal struct MasterListenerRoot { }
internal struct DevicesManagerRoot { }
internal struct FileServiceRoot { }
internal struct DAVListenerRoot { }
internal struct PropertyRoot { }
internal struct ResourceRoot { }
internal struct InStreamRoot { }
internal struct OutStreamRoot { }
internal struct CoreDAVListenerRoot { }
internal struct NotifierRoot { }
internal struct ServiceRoot { }
internal struct StreamRoot { }
internal struct CallbackRoot { }
internal struct SubscriberRoot { }
internal struct ListenerRoot { }

internal partial class Module1 {
    // _Tree::lower_bound: the first node whose key is not less than the key, else the head.
    internal static unsafe ListenerNode* FindLowerBound(std.ListenerMap* e, IDeviceChangeListener** _Keyval) {
        ListenerNode* head = *(ListenerNode**)((byte*)e + 24);
        ListenerNode* result = head;
        ListenerNode* node = *NodeParent(head);
        while (*NodeIsNil(node) == 0) {
            if (*NodeKey(node) < *_Keyval) {
                node = *NodeRight(node);
            } else {
                result = node;
                node = *NodeLeft(node);
            }
        }
        return result;
    }
    // _Tree::const_iterator::_Inc: the in-order successor.
    internal static unsafe void MoveNext(std.ListenerMap.const_iterator* e) {
        // There is no nil check here. MSVC's _Inc leaves end() where it is, but this code moves
        // from end() of a non-empty map back into the tree.
        ListenerNode* node = GetNode(e);
        if (*NodeIsNil(*NodeRight(node)) == 0) {
            node = *NodeRight(node);
            while (*NodeIsNil(*NodeLeft(node)) == 0) {
                node = *NodeLeft(node);
            }
        } else {
            ListenerNode* parent;
            while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeRight(parent)) {
                node = parent;
            }
            node = parent;
        }
        *(ListenerNode**)((byte*)e + 4) = node;
    }
    // _Tree::const_iterator::_Dec: the in-order predecessor; that of the head (end) is the rightmost.
    internal static unsafe void MovePrevious(std.ListenerMap.const_iterator* e) {
        ListenerNode* node = GetNode(e);
        if (*NodeIsNil(node) != 0) {
            node = *NodeRight(node);
        } else if (*NodeIsNil(*NodeLeft(node)) == 0) {
            node = *NodeLeft(node);
            while (*NodeIsNil(*NodeRight(node)) == 0) {
                node = *NodeRight(node);
            }
        } else {
            ListenerNode* parent;
            while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeLeft(parent)) {
                node = parent;
            }
            node = parent;
        }
        *(ListenerNode**)((byte*)e + 4) = node;
    }
    // The master-registration and DAV listener maps have the same layout.
    internal static unsafe std.eq._Node* FindLowerBound(std.MasterListenerMap* e, IMasterRegistrationStateListener** _Keyval) {
        return (std.eq._Node*)FindLowerBound((std.ListenerMap*)e, (IDeviceChangeListener**)_Keyval);
    }
    internal static unsafe void MoveNext(std.MasterListenerMap.const_iterator* e) {
        MoveNext((std.ListenerMap.const_iterator*)e);
    }
    internal static unsafe void MovePrevious(std.MasterListenerMap.const_iterator* e) {
        MovePrevious((std.ListenerMap.const_iterator*)e);
    }
    internal static unsafe std.bk._Node* FindLowerBound(std.DAVListenerMap* e, IDAVChangeListener** _Keyval) {
        return (std.bk._Node*)FindLowerBound((std.ListenerMap*)e, (IDeviceChangeListener**)_Keyval);
    }
    internal static unsafe void MoveNext(std.DAVListenerMap.const_iterator* e) {
        MoveNext((std.ListenerMap.const_iterator*)e);
    }
    internal static unsafe void MovePrevious(std.DAVListenerMap.const_iterator* e) {
        MovePrevious((std.ListenerMap.const_iterator*)e);
    }
    // _Tree::operator= of the callback set (value: 8-byte key, CallbackRoot at +8; colour at +24) and of
    // the subscriber set (value: SubscriberRoot; colour at +16); isnil follows the colour.
    internal static unsafe void AssignCallbackTree(std.CallbackTree* e, std.CallbackTree* i) {
        AssignTree((byte*)e, (byte*)i, true);
    }
    internal static unsafe void AssignSubscriberTree(std.SubscriberTree* e, std.SubscriberTree* i) {
        AssignTree((byte*)e, (byte*)i, false);
    }
    private static unsafe void AssignTree(byte* e, byte* i, bool callbacks) {
        if (e == i) {
            return;
        }
        int color = callbacks ? 24 : 16;
        byte* head = *(byte**)(e + 24);
        EraseTree(*(byte**)(head + 4), color, callbacks);
        byte* root = CopyTree(*(byte**)(*(byte**)(i + 24) + 4), head, head, color, callbacks);
        byte* leftmost = root;
        byte* rightmost = root;
        while (leftmost != head && *(byte**)leftmost != head) {
            leftmost = *(byte**)leftmost;
        }
        while (rightmost != head && *(byte**)(rightmost + 8) != head) {
            rightmost = *(byte**)(rightmost + 8);
        }
        *(byte**)(head + 4) = root;
        *(byte**)head = leftmost;
        *(byte**)(head + 8) = rightmost;
        *(int*)(e + 28) = *(int*)(i + 28);
    }
    private static unsafe void EraseTree(byte* node, int color, bool callbacks) {
        while (node[color + 1] == 0) {
            EraseTree(*(byte**)(node + 8), color, callbacks);
            byte* left = *(byte**)node;
            if (callbacks) {
                DestroyCallbackEntry((std.CallbackEntry*)(node + 12));
            } else {
                FreeSubscriberRoot((SubscriberRoot*)(node + 12));
            }
            delete(node);
            node = left;
        }
    }
    private static unsafe byte* CopyTree(byte* node, byte* parent, byte* head, int color, bool callbacks) {
        if (node[color + 1] != 0) {
            return head;
        }
        byte* copy = (byte*)@new((uint)color + 4u);
        *(byte**)(copy + 4) = parent;
        if (callbacks) {
            *(long*)(copy + 12) = *(long*)(node + 12);
            CreateCallbackRoot((CallbackRoot*)(copy + 20), (CallbackRoot*)(node + 20));
        } else {
            AssignSubscriberRoot(CreateSubscriberRoot((SubscriberRoot*)(copy + 12)), GetSubscriber((SubscriberRoot*)(node + 12)));
        }
        copy[color] = node[color];
        copy[color + 1] = 0;
        *(byte**)copy = CopyTree(*(byte**)node, copy, head, color, callbacks);
        *(byte**)(copy + 8) = CopyTree(*(byte**)(node + 8), copy, head, color, callbacks);
        return copy;
    }
    // auto_ptr::reset: deletes the held pointer when another one is given.
    internal static unsafe void ResetDevicesManagerPtr(std.DevicesManagerPtr* e, NCDevicesManagerCppPrxy* _Ptr) {
        if (GetDevicesManagerPtr(e) != _Ptr) {
            delete(GetDevicesManagerPtr(e));
        }
        InitDevicesManagerPtr(e, _Ptr);
    }
    internal static unsafe void ResetNotifierPtr(std.NotifierPtr* e, NCNotifierCppPrxy* _Ptr) {
        if (GetNotifierPtr(e) != _Ptr) {
            delete(GetNotifierPtr(e));
        }
        InitNotifierPtr(e, _Ptr);
    }
    // basic_string::c_str: +4 holds the characters while the capacity (+24) is under 16, else a pointer to them.
    internal static unsafe sbyte* CStr(std.@string* e) {
        if (*(uint*)((byte*)e + 24) < 16u) {
            return (sbyte*)((byte*)e + 4);
        }
        return *(sbyte**)((byte*)e + 4);
    }
}
