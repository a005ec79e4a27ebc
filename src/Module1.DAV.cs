/*
 * Bridges managed DAV service objects and native structures by hand. Enum converters translate
 * method, property and device types between the two namespaces. A family of Root helpers keeps a
 * GCHandle in the first 32-bit word of a native slot so native memory can reach a managed object:
 * Init allocates the handle, Target or Value reads it back, Assign swaps the target in place, and
 * Free releases it and zeroes the word, so each Init needs exactly one Free. The remaining helpers
 * walk a listener map's node tree and two-word iterators through fixed byte offsets, and every
 * pointer is read and written as a 32-bit int.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

internal partial class Module1 {

	/// <summary>
	/// Maps each listed method type to the Core member of the same name. Any value without a case,
	/// such as one cast from an out-of-range integer, falls through to EUndefined at the end
	/// instead of throwing.
	/// </summary>
	internal static EllemexConnect.Core.DAVFileServiceMethodType ToCoreMethodType(EllemexConnect.DAVFileServiceMethodType methodType)
	{
	switch (methodType) {
	case EllemexConnect.DAVFileServiceMethodType.EUndefined:
		return EllemexConnect.Core.DAVFileServiceMethodType.EUndefined;
	case EllemexConnect.DAVFileServiceMethodType.EAuthenticate:
		return EllemexConnect.Core.DAVFileServiceMethodType.EAuthenticate;
	case EllemexConnect.DAVFileServiceMethodType.ECopyResource:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECopyResource;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResource:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResource;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResourceInStream:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResourceInStream;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResourceOutStream:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResourceOutStream;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResources:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResources;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResourcesInStreams:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResourcesInStreams;
	case EllemexConnect.DAVFileServiceMethodType.ECreateResourcesOutStreams:
		return EllemexConnect.Core.DAVFileServiceMethodType.ECreateResourcesOutStreams;
	case EllemexConnect.DAVFileServiceMethodType.EDeleteResource:
		return EllemexConnect.Core.DAVFileServiceMethodType.EDeleteResource;
	case EllemexConnect.DAVFileServiceMethodType.EDeleteResources:
		return EllemexConnect.Core.DAVFileServiceMethodType.EDeleteResources;
	case EllemexConnect.DAVFileServiceMethodType.EGetResource:
		return EllemexConnect.Core.DAVFileServiceMethodType.EGetResource;
	case EllemexConnect.DAVFileServiceMethodType.EGetResourceInStream:
		return EllemexConnect.Core.DAVFileServiceMethodType.EGetResourceInStream;
	}
	return EllemexConnect.Core.DAVFileServiceMethodType.EUndefined;
	}

	/// <summary>
	/// Frees the listener handle held in the pair's second word (byte offset 4), just after the key
	/// word, and leaves the key untouched. Because the word is zeroed, a repeated call converts
	/// IntPtr.Zero, which GCHandle rejects with InvalidOperationException rather than freeing some
	/// other handle.
	/// </summary>
	internal unsafe static void FreeListenerPair(std.DAVListenerPairSource* pair)
	{
		DAVListenerRoot* root = (DAVListenerRoot*)((byte*)pair+4);
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Performs the same release as FreeListenerPair for the DAVListenerPair type. Both pair types
	/// keep the key at offset 0 and the handle at offset 4, and CopyListenerPair relies on that
	/// when it copies one type into the other.
	/// </summary>
	internal unsafe static void FreeListenerValue(std.DAVListenerPair* pair)
	{
		DAVListenerRoot* root = (DAVListenerRoot*)((byte*)pair+4);
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static EllemexConnect.IDAVResourceInStream* GetResourcesInStream(DAVFileServiceCppPrxy* proxy, EllemexConnect.NCString* pathUri, EllemexConnect.NCString* lastModificationSince, int depth, EllemexConnect.DAVPropertyTypes* includedProperties, int nProperties)
	{
	return null;
	}

	/// <summary>
	/// Reads the GCHandle value stored at byte offset 4 of the proxy and returns its target cast to
	/// the Core file service. That word must hold a live handle, such as one written by
	/// InitFileServiceRoot.
	/// </summary>
	internal unsafe static EllemexConnect.Core.IDAVFileService GetFileService(DAVFileServiceCppPrxy* proxy)
	{
		IntPtr pointer = new IntPtr(*(int*)((byte*)proxy+4));
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVFileService)handle.Target;
	}

	/// <summary>
	/// Allocates a normal GCHandle, which keeps the target reachable until it is freed, and writes
	/// the handle value into root's first word. Root itself is returned, so a caller can construct
	/// and use the slot in one expression.
	/// </summary>
	internal unsafe static FileServiceRoot* InitFileServiceRoot(FileServiceRoot* root, EllemexConnect.Core.IDAVFileService target)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	/// <summary>
	/// Frees the handle written by InitFileServiceRoot and clears the word. After this the service
	/// is no longer kept alive through this slot.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static void FreeFileServiceRoot(FileServiceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// This method and FileServiceRootValue read the slot in the same way. Both cast without a
	/// check, so a handle whose target is not an IDAVFileService throws InvalidCastException.
	/// </summary>
	internal unsafe static EllemexConnect.Core.IDAVFileService FileServiceRootTarget(FileServiceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVFileService)handle.Target;
	}

	internal unsafe static EllemexConnect.Core.IDAVFileService FileServiceRootValue(FileServiceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVFileService)handle.Target;
	}

	/// <summary>
	/// Builds the end position. Word 1 of the iterator receives the node pointer kept in word 6
	/// (byte offset 24) of the map, and word 0 receives the map's first word, the same container
	/// value that InitListenerIterator stores.
	/// </summary>
	internal unsafe static std.DAVListenerMap.iterator* ListenerMapEnd(std.DAVListenerMap* map, std.DAVListenerMap.iterator* iterator)
	{
		((*(int*)((int*)iterator+1)))=(*(int*)((int*)map+6));
		((*(int*)iterator))=(*(int*)map);
		return iterator;
	}

	/// <summary>
	/// Passes the address of the array's second word (byte offset 4) to InterlockedIncrement and
	/// returns its result. PropertyArrayCount and PropertyArrayItems read offsets 8 and 12 of the
	/// same layout.
	/// </summary>
	internal unsafe static int AddPropertyArrayRef(EllemexConnect.PropertyArray* array)
	{
		return InterlockedIncrement((int*)array+1);
	}

	/// <summary>
	/// Word 3 (byte offset 12) holds the address of the item pointer array. No bound comes with it,
	/// so indexes must stay below PropertyArrayCount.
	/// </summary>
	internal unsafe static EllemexConnect.IDAVProperty** PropertyArrayItems(EllemexConnect.PropertyArray* array)
	{
		return (EllemexConnect.IDAVProperty**)*((int*)array+3);
	}

	internal unsafe static int PropertyArrayCount(EllemexConnect.PropertyArray* array)
	{
		return *((int*)array+2);
	}

	/// <summary>
	/// Calls _invalid_parameter_noinfo when the left iterator has no container (word 0 is zero) or
	/// its container differs from _Right's. The answer itself depends only on word 1, the node: two
	/// iterators of one map at nodes 0x2000 and 0x2040 give true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ListenerIteratorNotEqual(std.DAVListenerMap.const_iterator* iterator, std.DAVListenerMap.const_iterator* _Right)
	{
			uint container = (uint)(*(int*)iterator);
			int hasContainer;
		if (container==0) {
				hasContainer =0;
		} else {
			hasContainer =1;
		}
		if ((hasContainer==0||container!=(uint)*(int*)_Right)) {
			_invalid_parameter_noinfo();
		}
			bool sameNode;
		// Equal containers alone do not make iterators equal; only the node words are compared
		// here.
		if ((*(int*)((int*)iterator+1)==*(int*)((int*)_Right+1))) {
				sameNode =true;
		} else {
			sameNode =false;
		}
		return !(sameNode);
	}

	/// <summary>
	/// Wraps a change-listener proxy in a fresh handle stored in root's first word. It must later
	/// be released by FreeListenerRoot or by a node helper that frees the handle at node offset 16.
	/// </summary>
	internal unsafe static DAVListenerRoot* InitListenerRoot(DAVListenerRoot* root, DAVChangeListenerNetPrxy target)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	/// <summary>
	/// Allocates a second handle to the target of other's handle rather than copying other's handle
	/// value. Either root can therefore be freed without breaking the other, and both must be
	/// freed.
	/// </summary>
	[SpecialName()]
	internal unsafe static DAVListenerRoot* InitListenerRoot(DAVListenerRoot* root, DAVListenerRoot* other)
	{
		IntPtr otherPointer = new IntPtr(*(int*)other);
		GCHandle otherHandle = (GCHandle)otherPointer;
		IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(otherHandle.Target);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	/// <summary>
	/// Frees the listener handle and zeroes the word, so a stale read of this root converts zero
	/// and throws instead of reaching a freed handle.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static void FreeListenerRoot(DAVListenerRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Returns the proxy that the handle targets. The root must still hold a live handle.
	/// </summary>
	internal unsafe static DAVChangeListenerNetPrxy ListenerRootTarget(DAVListenerRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (DAVChangeListenerNetPrxy)handle.Target;
	}

	/// <summary>
	/// Deletes the object whose address sits in owner's first word, such as the 4-byte block that
	/// the InitListenerTree variants allocate. The word itself is not cleared, so calling this
	/// twice deletes the same address twice. The overloads differ only in owner type.
	/// </summary>
	internal unsafe static void ReleaseAuxContainer(std.bi* owner)
	{
		delete((void*)*(int*)owner);
	}

	internal unsafe static void ReleaseAuxContainer(std.bj* owner)
	{
		delete((void*)*(int*)owner);
	}

	internal unsafe static void ReleaseAuxContainer(std.bk* owner)
	{
		delete((void*)*(int*)owner);
	}

	internal unsafe static void ReleaseAuxContainer(std.bl* owner)
	{
		delete((void*)*(int*)owner);
	}

	/// <summary>
	/// The node accessors describe one layout: left link at offset 0, parent at 4, right at 8, key
	/// at 12, listener handle at 16, then single bytes at 20 and 21. EraseListenerSubtree stops at
	/// a node whose byte at 21 is nonzero.
	/// </summary>
	internal unsafe static sbyte* NodeColor(std.bk._Node* _Pnode)
	{
		return (sbyte*)_Pnode+20;
	}

	internal unsafe static sbyte* NodeIsNil(std.bk._Node* _Pnode)
	{
		return (sbyte*)_Pnode+21;
	}

	/// <summary>
	/// The key's address equals NodeValue's result, because the pair stored at offset 12 begins
	/// with its key.
	/// </summary>
	internal unsafe static EllemexConnect.IDAVChangeListener** NodeKey(std.bk._Node* _Pnode)
	{
		return (EllemexConnect.IDAVChangeListener**)((byte*)_Pnode+12);
	}

	internal unsafe static std.bk._Node** NodeLeft(std.bk._Node* _Pnode)
	{
		return (std.bk._Node**)_Pnode;
	}

	internal unsafe static std.bk._Node** NodeParent(std.bk._Node* _Pnode)
	{
		return (std.bk._Node**)((byte*)_Pnode+4);
	}

	internal unsafe static std.bk._Node** NodeRight(std.bk._Node* _Pnode)
	{
		return (std.bk._Node**)((byte*)_Pnode+8);
	}

	/// <summary>
	/// Asks FindLowerBound for a node and wraps it the way InitListenerIterator does. The node goes
	/// into word 1, and the map's first word goes into word 0 after the map pointer has been
	/// checked.
	/// </summary>
	internal unsafe static std.DAVListenerMap.iterator* ListenerLowerBound(std.DAVListenerMap* map, std.DAVListenerMap.iterator* iterator, EllemexConnect.IDAVChangeListener** _Keyval)
	{
			std.bk._Node* node = FindLowerBound(map, _Keyval);
		((*(int*)iterator))=0;
		((*(int*)((int*)iterator+1)))=(int)node;
		if (map==null) {
			_invalid_parameter_noinfo();
		}
		((*(int*)iterator))=(*(int*)map);
		return iterator;
	}

	/// <summary>
	/// Word 6 of the map points at a node whose own link slots these three helpers return. This one
	/// returns offset 0, ListenerMapRoot returns offset 4 and ListenerMapRightmost returns offset
	/// 8, matching NodeLeft, NodeParent and NodeRight.
	/// </summary>
	internal unsafe static std.bk._Node** ListenerMapLeftmost(std.DAVListenerMap* map)
	{
		return (std.bk._Node**)*((int*)map+6);
	}

	internal unsafe static std.bk._Node** ListenerMapRightmost(std.DAVListenerMap* map)
	{
		return (std.bk._Node**)(*((int*)map+6)+8);
	}

	internal unsafe static std.bk._Node** ListenerMapRoot(std.DAVListenerMap* map)
	{
		return (std.bk._Node**)(*((int*)map+6)+4);
	}

	/// <summary>
	/// The key pointer is the pair's first word, so the pair's address is also the key's address.
	/// </summary>
	internal unsafe static EllemexConnect.IDAVChangeListener** ListenerEntryKey(std.DAVListenerPair* _Val)
	{
		return (EllemexConnect.IDAVChangeListener**)_Val;
	}

	/// <summary>
	/// Deletes the block addressed by owner's first word, like the other ReleaseAuxContainer
	/// overloads.
	/// </summary>
	internal unsafe static void ReleaseAuxContainer(std.bu* owner)
	{
		delete((void*)*(int*)owner);
	}

	/// <summary>
	/// The allocator types carry no state, so their initializers return the argument unchanged.
	/// </summary>
	internal unsafe static std.bn* InitAllocator(std.bn* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// Orders keys by pointer value compared as unsigned 32-bit numbers, so the map sorts listeners
	/// by address; the comparer argument is never read. With left 0x90000000 and right 0x10000000
	/// the result is false, whereas a signed comparison would make left negative and return true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool KeyLess(std.aw* comparer, EllemexConnect.IDAVChangeListener** _Left, EllemexConnect.IDAVChangeListener** _Right)
	{
		return (uint)(*(int*)_Left)<(uint)(*(int*)_Right);
	}

	/// <summary>
	/// Frees only the node memory, and count is ignored. The listener handle inside must be freed
	/// first, for example by DestroyNodeValue, or it stays allocated.
	/// </summary>
	internal unsafe static void DeallocateNode(std.bv* allocator, std.bk._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Frees the handle at offset 16 (the value starts at 12 and the handle is 4 bytes into it) but
	/// keeps the node memory.
	/// </summary>
	internal unsafe static void DestroyNodeValue(std.bv* allocator, std.bk._Node* _Ptr)
	{
		DAVListenerRoot* root = (DAVListenerRoot*)((byte*)_Ptr+12+4);
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Word 0 stays zero until the map pointer is checked. It then takes the map's first word, the
	/// container value that the equality helpers compare.
	/// </summary>
	internal unsafe static std.DAVListenerMap.iterator* InitListenerIterator(std.DAVListenerMap.iterator* iterator, std.bk._Node* _Pnode, std.DAVListenerMap* _Plist)
	{
		((*(int*)iterator))=0;
		((*(int*)((int*)iterator+1)))=(int)_Pnode;
		if (_Plist==null) {
			_invalid_parameter_noinfo();
		}
		((*(int*)iterator))=(*(int*)_Plist);
		return iterator;
	}

	/// <summary>
	/// Delegates to MoveNext through a const_iterator cast, which works because both iterator types
	/// use the same two-word layout.
	/// </summary>
	internal unsafe static std.DAVListenerMap.iterator* AdvanceListenerIterator(std.DAVListenerMap.iterator* iterator)
	{
		MoveNext((std.DAVListenerMap.const_iterator*)iterator);
		return iterator;
	}

	internal unsafe static std.DAVListenerMap.const_iterator* RetreatListenerConstIterator(std.DAVListenerMap.const_iterator* iterator)
	{
		MovePrevious(iterator);
		return iterator;
	}

	/// <summary>
	/// Performs the same container checks as ListenerIteratorNotEqual and returns the node
	/// comparison without negating it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ListenerIteratorEqual(std.DAVListenerMap.const_iterator* iterator, std.DAVListenerMap.const_iterator* _Right)
	{
			uint container = (uint)(*(int*)iterator);
			int hasContainer;
		if (container==0) {
				hasContainer =0;
		} else {
			hasContainer =1;
		}
		if ((hasContainer==0||container!=(uint)*(int*)_Right)) {
			_invalid_parameter_noinfo();
		}
			bool sameNode;
		if ((*(int*)((int*)iterator+1)==*(int*)((int*)_Right+1))) {
				sameNode =true;
		} else {
			sameNode =false;
		}
		return sameNode;
	}

	/// <summary>
	/// Returns word 1 of the iterator, the node it currently points at.
	/// </summary>
	internal unsafe static std.bk._Node* IteratorNode(std.DAVListenerMap.const_iterator* iterator)
	{
		return (std.bk._Node*)*((int*)iterator+1);
	}

	/// <summary>
	/// The key and handle pair starts 12 bytes into the node, after the three link words.
	/// </summary>
	internal unsafe static std.DAVListenerPair* NodeValue(std.bk._Node* _Pnode)
	{
		return (std.DAVListenerPair*)((byte*)_Pnode+12);
	}

	/// <summary>
	/// Returns the same fixed constant as AllocatorMaxSize for any map, without reading the map.
	/// </summary>
	internal unsafe static uint ListenerMapMaxSize(std.DAVListenerMap* map)
	{
		return 536870911;
	}

	[SpecialName()]
	internal unsafe static std.bn* InitAllocator(std.bn* allocator, std.bn* other)
	{
		return allocator;
	}

	/// <summary>
	/// Deletes the block regardless of count.
	/// </summary>
	internal unsafe static void DeallocateAuxCont(std.ca* allocator, std._Aux_cont* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// A plain node pointer needs no destruction, so this and DestroyPointer do nothing.
	/// </summary>
	internal unsafe static void DestroyNodePointer(std.cc* allocator, std.bk._Node** _Ptr)
	{}

	/// <summary>
	/// Sets up a const iterator exactly as InitListenerIterator sets up a mutable one.
	/// </summary>
	internal unsafe static std.DAVListenerMap.const_iterator* InitListenerConstIterator(std.DAVListenerMap.const_iterator* iterator, std.bk._Node* _Pnode, std.DAVListenerMap* _Plist)
	{
		((*(int*)iterator))=0;
		((*(int*)((int*)iterator+1)))=(int)_Pnode;
		if (_Plist==null) {
			_invalid_parameter_noinfo();
		}
		((*(int*)iterator))=(*(int*)_Plist);
		return iterator;
	}

	internal unsafe static std.DAVListenerMap.const_iterator* AdvanceListenerConstIterator(std.DAVListenerMap.const_iterator* iterator)
	{
		MoveNext(iterator);
		return iterator;
	}

	/// <summary>
	/// Clears the first word to a null pointer; the two overloads differ only in type.
	/// </summary>
	internal unsafe static std.cd* ResetPointer(std.cd* target)
	{
		((*(int*)target))=0;
		return target;
	}

	internal unsafe static std.ce* ResetPointer(std.ce* target)
	{
		((*(int*)target))=0;
		return target;
	}

	internal unsafe static uint AllocatorMaxSize(std.bn* allocator)
	{
		return 536870911;
	}

	/// <summary>
	/// Copies the key word unchanged but gives the new entry its own handle, allocated for the
	/// target of other's handle at offset 4. The source and the copy are therefore freed
	/// independently.
	/// </summary>
	[SpecialName()]
	internal unsafe static std.DAVListenerPair* CopyListenerEntry(std.DAVListenerPair* entry, std.DAVListenerPair* other)
	{
		((*(int*)entry))=(*(int*)other);
		System.Runtime.InteropServices.GCHandle otherHandle;
			IntPtr pointer;
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)entry+4);
		otherHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr( new IntPtr((*(int*)((int*)other+1))) );
		pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(otherHandle.Target);
		*(int*)root = (int)pointer.ToPointer();
		return entry;
	}

	/// <summary>
	/// Deletes a subtree without unlinking it from a parent. It recurses into the right child at
	/// offset 8, steps to the left child at offset 0, frees the node's handle at offset 16, deletes
	/// the node, and repeats until the byte at offset 21 is nonzero. Recursion follows right links
	/// only; left chains are handled by the loop.
	/// </summary>
	internal unsafe static void EraseListenerSubtree(std.DAVListenerMap* map, std.bk._Node* _Rootnode)
	{
			std.bk._Node* next = _Rootnode;
		// A node with byte 21 set ends the walk at once, so such a node, including every empty
		// child reached through recursion, deletes nothing.
		if ((*(sbyte*)((sbyte*)_Rootnode+21)==0)) {
			do{
				EraseListenerSubtree(map, (std.bk._Node*)*((int*)next+2));
				// The left link is read before delete because the node's memory is gone
				// afterwards.
				next=(*(std.bk._Node**)next);
					DAVListenerRoot* root;
					IntPtr pointer;
					System.Runtime.InteropServices.GCHandle handle;
				root = (DAVListenerRoot*)((byte*)_Rootnode+12+4);
				pointer = new IntPtr(*(int*)root);
				handle = (System.Runtime.InteropServices.GCHandle)pointer;
				handle.Free();
				*(int*)root = 0;
				delete(_Rootnode);
				_Rootnode=next;
			} while ((*(sbyte*)((sbyte*)next+21)==0));
		}
	}

	internal unsafe static std.bk* InitListenerTree(std.bk* tree, std.aw* _Parg, std.bn* _Al)
	{
			std.aw comparer = *_Parg;
			std._Aux_cont* proxy;
			std._Aux_cont* memory = (std._Aux_cont*)@new(4);
		if (memory!=null) {
			((*(int*)memory))=(int)tree;
			proxy=memory;
		} else {
			proxy=null;
		}
		((*(int*)tree))=(int)proxy;
		return tree;
	}

	/// <summary>
	/// Copies the node pointer only into a non-null destination; a null _Ptr makes this a no-op.
	/// </summary>
	internal unsafe static void ConstructNodePointer(std.cc* allocator, std.bk._Node** _Ptr, std.bk._Node** _Val)
	{
		if (_Ptr!=null) {
			((*(int*)_Ptr))=(*(int*)_Val);
		}
	}

	/// <summary>
	/// Uses the same back-pointer block setup as InitListenerTree. The block must later be
	/// released, for example through the matching ReleaseAuxContainer overload.
	/// </summary>
	internal unsafe static std.bl* InitListenerTreeValue(std.bl* tree, std.aw _Parg, std.bn* _Al)
	{
			std._Aux_cont* memory = (std._Aux_cont*)@new(4);
			std._Aux_cont* proxy;
		if (memory!=null) {
			((*(int*)memory))=(int)tree;
			proxy=memory;
		} else {
			proxy=null;
		}
		((*(int*)tree))=(int)proxy;
		return tree;
	}

	/// <summary>
	/// Uses the same block setup again for the allocator-only form.
	/// </summary>
	internal unsafe static std.bu* InitListenerTreeAlloc(std.bu* tree, std.bn* _Al)
	{
			std._Aux_cont* memory = (std._Aux_cont*)@new(4);
			std._Aux_cont* proxy;
		if (memory!=null) {
			((*(int*)memory))=(int)tree;
			proxy=memory;
		} else {
			proxy=null;
		}
		((*(int*)tree))=(int)proxy;
		return tree;
	}

	/// <summary>
	/// Converts a source pair into a map entry the same way CopyListenerEntry does: the key is
	/// copied and a fresh handle is allocated to the source's listener.
	/// </summary>
	internal unsafe static std.DAVListenerPair* CopyListenerPair(std.DAVListenerPair* entry, std.DAVListenerPairSource* _Right)
	{
		((*(int*)entry))=(*(int*)_Right);
		System.Runtime.InteropServices.GCHandle otherHandle;
			IntPtr pointer;
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)entry+4);
		otherHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr( new IntPtr((*(int*)((int*)_Right+1))) );
		pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(otherHandle.Target);
		*(int*)root = (int)pointer.ToPointer();
		return entry;
	}

	/// <summary>
	/// Exchanges the byte at each address and leaves equal addresses alone. NodeColor and NodeIsNil
	/// return addresses of such single-byte fields.
	/// </summary>
	internal unsafe static void SwapBytes(sbyte* _Left, sbyte* _Right)
	{
		if ((_Left!=_Right)) {
				sbyte temp = *_Left;
			(*_Left)=(*_Right);
			(*_Right)=temp;
		}
	}

	/// <summary>
	/// Frees only the handle at offset 16, just as DestroyNode and DestroyNodeValue do.
	/// </summary>
	internal unsafe static void FreeNodeValue(std.bk._Node* _Ptr)
	{
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)_Ptr+12+4);
			IntPtr pointer = new IntPtr(*(int*)root);
			GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static void DestroyPointer(std.bk._Node** _Ptr)
	{}

	/// <summary>
	/// These allocator conversions keep no state and return the target allocator.
	/// </summary>
	internal unsafe static std.cc* InitPointerAllocator(std.cc* allocator, std.bn* other)
	{
		return allocator;
	}

	internal unsafe static std.bv* InitNodeAllocator(std.bv* allocator, std.bn* other)
	{
		return allocator;
	}

	/// <summary>
	/// Like ConstructNodePointer, this skips a null destination.
	/// </summary>
	internal unsafe static void ConstructPointer(std.bk._Node** _Ptr, std.bk._Node** _Val)
	{
		if (_Ptr!=null) {
			((*(int*)_Ptr))=(*(int*)_Val);
		}
	}

	internal unsafe static std.ca* InitAuxAllocator(std.ca* allocator, std.bn* other)
	{
		return allocator;
	}

	/// <summary>
	/// Always frees the handle at offset 16. The node memory is deleted only when bit 0 of flags is
	/// set: flags 1 or 3 free both, while 0 or 2 leave the memory to the caller. The pointer is
	/// returned either way.
	/// </summary>
	internal unsafe static void* DisposeNode(std.bk._Node* node, uint flags)
	{
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)node+12+4);
			IntPtr pointer = new IntPtr(*(int*)root);
			GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
		if (!((flags&1)==0)) {
			delete(node);
		}
		return node;
	}

	internal unsafe static void DestroyNode(std.bk._Node* node)
	{
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)node+12+4);
			IntPtr pointer = new IntPtr(*(int*)root);
			GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Copies the key word, then allocates a new handle for the target of _Val2's handle. _Val2
	/// keeps its own handle and still needs its own FreeListenerRoot.
	/// </summary>
	internal unsafe static std.DAVListenerPairSource* InitListenerPair(std.DAVListenerPairSource* pair, EllemexConnect.IDAVChangeListener** _Val1, DAVListenerRoot* _Val2)
	{
		((*(int*)pair))=(*(int*)_Val1);
		System.Runtime.InteropServices.GCHandle otherHandle;
			IntPtr pointer;
			DAVListenerRoot* root = (DAVListenerRoot*)((byte*)pair+4);
		otherHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr( new IntPtr((*(int*)_Val2)) );
		pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(otherHandle.Target);
		*(int*)root = (int)pointer.ToPointer();
		return pair;
	}

	/// <summary>
	/// Stores the container pointer in the proxy's word; AuxContContainer reads it back.
	/// </summary>
	internal unsafe static std._Aux_cont* InitAuxCont(std._Aux_cont* proxy, std._Container_base_aux* _Pcont)
	{
		((*(int*)proxy))=(int)_Pcont;
		return proxy;
	}

	internal unsafe static std._Container_base_aux* InitContainerBase(std._Container_base_aux* container)
	{
		return container;
	}

	/// <summary>
	/// A zero first word means no container, so IteratorBaseHasContainer returns false until
	/// AdoptContainer runs.
	/// </summary>
	internal unsafe static std._Iterator_base_aux* InitIteratorBase(std._Iterator_base_aux* iterator)
	{
		((*(int*)iterator))=0;
		return iterator;
	}

	internal unsafe static std._Container_base_aux* AuxContContainer(std._Aux_cont* proxy)
	{
		return (std._Container_base_aux*)*(int*)proxy;
	}

	/// <summary>
	/// Copies the container's first word into the iterator. For a tree set up by InitListenerTree
	/// that word is the block address, and IteratorBaseEqual compares these copied words.
	/// </summary>
	internal unsafe static void AdoptContainer(std._Iterator_base_aux* iterator, std._Container_base_aux* _Pcont)
	{
		((*(int*)iterator))=(*(int*)_Pcont);
	}

	/// <summary>
	/// Placement delete frees nothing, and placement new allocates nothing and returns _Where as
	/// given.
	/// </summary>
	internal unsafe static void delete(void* pointer, void* place)
	{}

	internal unsafe static void* @new(uint size, void* _Where)
	{
		return _Where;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorBaseEqual(std._Iterator_base_aux* iterator, std._Iterator_base_aux* _Other)
	{
		return *(int*)iterator==*(int*)_Other;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorBaseHasContainer(std._Iterator_base_aux* iterator)
	{
		return *(int*)iterator!=0;
	}

	internal unsafe static void DestroyContainerBase(std._Container_base_aux* container)
	{}

	/// <summary>
	/// Returns CStr of the string member found at byte offset 12 of the error object.
	/// </summary>
	internal unsafe static sbyte* LogicErrorWhat(std.logic_error* error)
	{
		return CStr((std.@string*)((byte*)error+12));
	}

	/// <summary>
	/// Maps each listed Core property type to the native member of the same name. An unlisted value
	/// falls back to EBase64Binary, the same result as EBase64Binary itself, so the two cannot be
	/// told apart from the return value.
	/// </summary>
	internal static EllemexConnect.DAVPropertyTypes ToNativePropertyType(EllemexConnect.Core.NCDAVPropertyTypes type)
	{
	switch (type) {
	case EllemexConnect.Core.NCDAVPropertyTypes.EBase64Binary:
		return EllemexConnect.DAVPropertyTypes.EBase64Binary;
	case EllemexConnect.Core.NCDAVPropertyTypes.EBoolean:
		return EllemexConnect.DAVPropertyTypes.EBoolean;
	case EllemexConnect.Core.NCDAVPropertyTypes.EByte:
		return EllemexConnect.DAVPropertyTypes.EByte;
	case EllemexConnect.Core.NCDAVPropertyTypes.EChar:
		return EllemexConnect.DAVPropertyTypes.EChar;
	case EllemexConnect.Core.NCDAVPropertyTypes.EDateTime:
		return EllemexConnect.DAVPropertyTypes.EDateTime;
	case EllemexConnect.Core.NCDAVPropertyTypes.EDateTimeTz:
		return EllemexConnect.DAVPropertyTypes.EDateTimeTz;
	case EllemexConnect.Core.NCDAVPropertyTypes.EDecimal:
		return EllemexConnect.DAVPropertyTypes.EDecimal;
	case EllemexConnect.Core.NCDAVPropertyTypes.EFloat:
		return EllemexConnect.DAVPropertyTypes.EFloat;
	case EllemexConnect.Core.NCDAVPropertyTypes.EInt:
		return EllemexConnect.DAVPropertyTypes.EInt;
	case EllemexConnect.Core.NCDAVPropertyTypes.ELong:
		return EllemexConnect.DAVPropertyTypes.ELong;
	case EllemexConnect.Core.NCDAVPropertyTypes.ENCString:
		return EllemexConnect.DAVPropertyTypes.ENCString;
	case EllemexConnect.Core.NCDAVPropertyTypes.EShort:
		return EllemexConnect.DAVPropertyTypes.EShort;
	case EllemexConnect.Core.NCDAVPropertyTypes.EUri:
		return EllemexConnect.DAVPropertyTypes.EUri;
	case EllemexConnect.Core.NCDAVPropertyTypes.EView:
		return EllemexConnect.DAVPropertyTypes.EView;
	case EllemexConnect.Core.NCDAVPropertyTypes.EDouble:
		return EllemexConnect.DAVPropertyTypes.EDouble;
	case EllemexConnect.Core.NCDAVPropertyTypes.ELockDiscovery:
		return EllemexConnect.DAVPropertyTypes.ELockDiscovery;
	case EllemexConnect.Core.NCDAVPropertyTypes.EActiveLock:
		return EllemexConnect.DAVPropertyTypes.EActiveLock;
	case EllemexConnect.Core.NCDAVPropertyTypes.EMultiStatus:
		return EllemexConnect.DAVPropertyTypes.EMultiStatus;
	case EllemexConnect.Core.NCDAVPropertyTypes.EResponse:
		return EllemexConnect.DAVPropertyTypes.EResponse;
	case EllemexConnect.Core.NCDAVPropertyTypes.EDAVResourceType:
		return EllemexConnect.DAVPropertyTypes.EDAVResourceType;
	case EllemexConnect.Core.NCDAVPropertyTypes.ELockHandle:
		return EllemexConnect.DAVPropertyTypes.ELockHandle;
	case EllemexConnect.Core.NCDAVPropertyTypes.ESupportedLock:
		return EllemexConnect.DAVPropertyTypes.ESupportedLock;
	}
	return EllemexConnect.DAVPropertyTypes.EBase64Binary;
	}

	/// <summary>
	/// Reads the property handle at byte offset 4 of the proxy, takes the target's Type, and
	/// converts it through ToNativePropertyType.
	/// </summary>
	internal unsafe static EllemexConnect.DAVPropertyTypes GetPropertyType(DAVPropertyCppPrxy* proxy)
	{
		IntPtr pointer = new IntPtr(*(int*)((byte*)proxy+4));
		GCHandle handle = (GCHandle)pointer;
		return ToNativePropertyType(((EllemexConnect.Core.INCDAVProperty)handle.Target).Type);
	}

	/// <summary>
	/// Allocates a handle whose target is null, so the root owns a valid handle before any property
	/// exists. PropertyRootTarget returns null until AssignPropertyRoot fills the handle in place.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static PropertyRoot* InitPropertyRoot(PropertyRoot* root)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	/// <summary>
	/// Allocates the handle directly for a known property; it must later be released with
	/// FreePropertyRoot.
	/// </summary>
	internal unsafe static PropertyRoot* InitPropertyRoot(PropertyRoot* root, EllemexConnect.Core.INCDAVProperty target)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	/// <summary>
	/// Frees the property handle and clears the word.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static void FreePropertyRoot(PropertyRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Replaces the target of the existing handle instead of freeing and reallocating it, so the
	/// value stored in root does not change. Root must already hold a live handle from an
	/// InitPropertyRoot overload.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static PropertyRoot* AssignPropertyRoot(PropertyRoot* root, EllemexConnect.Core.INCDAVProperty target)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		(handle.Target)=target;
		return root;
	}

	internal unsafe static EllemexConnect.Core.INCDAVProperty PropertyRootTarget(PropertyRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.INCDAVProperty)handle.Target;
	}

	/// <summary>
	/// The resource slot follows the same handle pattern, but it has no null-target initializer or
	/// Assign method, so a resource is fixed when the slot is created.
	/// </summary>
	internal unsafe static ResourceRoot* InitResourceRoot(ResourceRoot* root, EllemexConnect.Core.IDAVResource target)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	[DebuggerStepThrough()]
	internal unsafe static void FreeResourceRoot(ResourceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// This method and ResourceRootValue read the slot in the same way and cast the target to
	/// IDAVResource.
	/// </summary>
	internal unsafe static EllemexConnect.Core.IDAVResource ResourceRootTarget(ResourceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResource)handle.Target;
	}

	internal unsafe static EllemexConnect.Core.IDAVResource ResourceRootValue(ResourceRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResource)handle.Target;
	}

	/// <summary>
	/// Uses the property array's layout: reference count at offset 4, count at 8, and item array
	/// address at 12.
	/// </summary>
	internal unsafe static int AddResourceArrayRef(EllemexConnect.ResourceArray* array)
	{
		return InterlockedIncrement((int*)array+1);
	}

	internal unsafe static EllemexConnect.IDAVResource** ResourceArrayItems(EllemexConnect.ResourceArray* array)
	{
		return (EllemexConnect.IDAVResource**)*((int*)array+3);
	}

	internal unsafe static int ResourceArrayCount(EllemexConnect.ResourceArray* array)
	{
		return *((int*)array+2);
	}

	/// <summary>
	/// The in-stream slot starts with a null target, like InitPropertyRoot, and AssignInStreamRoot
	/// later supplies the stream.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static InStreamRoot* InitInStreamRoot(InStreamRoot* root)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	[DebuggerStepThrough()]
	internal unsafe static void FreeInStreamRoot(InStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Retargets the existing handle; root must come from InitInStreamRoot and must not yet have
	/// been freed.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static InStreamRoot* AssignInStreamRoot(InStreamRoot* root, EllemexConnect.Core.IDAVResourceInStream target)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		(handle.Target)=target;
		return root;
	}

	/// <summary>
	/// Returns null until a stream has been assigned; InStreamRootValue reads the slot in the same
	/// way.
	/// </summary>
	internal unsafe static EllemexConnect.Core.IDAVResourceInStream InStreamRootTarget(InStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResourceInStream)handle.Target;
	}

	internal unsafe static EllemexConnect.Core.IDAVResourceInStream InStreamRootValue(InStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResourceInStream)handle.Target;
	}

	/// <summary>
	/// The out-stream slot mirrors the in-stream slot: null target at creation, assigned later,
	/// freed once.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static OutStreamRoot* InitOutStreamRoot(OutStreamRoot* root)
	{
		IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)root = (int)pointer.ToPointer();
		return root;
	}

	[DebuggerStepThrough()]
	internal unsafe static void FreeOutStreamRoot(OutStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Retargets the existing handle without changing the word stored in root.
	/// </summary>
	[DebuggerStepThrough()]
	internal unsafe static OutStreamRoot* AssignOutStreamRoot(OutStreamRoot* root, EllemexConnect.Core.IDAVResourceOutStream target)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		(handle.Target)=target;
		return root;
	}

	internal unsafe static EllemexConnect.Core.IDAVResourceOutStream OutStreamRootTarget(OutStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResourceOutStream)handle.Target;
	}

	internal unsafe static EllemexConnect.Core.IDAVResourceOutStream OutStreamRootValue(OutStreamRoot* root)
	{
		IntPtr pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		return (EllemexConnect.Core.IDAVResourceOutStream)handle.Target;
	}

	/// <summary>
	/// Maps each listed device type by name and falls back to EAny, so an unmatched value is
	/// reported as the same type as EAny.
	/// </summary>
	internal static EllemexConnect.DeviceType ToNativeDeviceType(EllemexConnect.Core.NCDeviceSpec.DeviceType type)
	{
	switch (type) {
	case EllemexConnect.Core.NCDeviceSpec.DeviceType.EAny:
		return EllemexConnect.DeviceType.EAny;
	case EllemexConnect.Core.NCDeviceSpec.DeviceType.EBDD:
		return EllemexConnect.DeviceType.EBDD;
	case EllemexConnect.Core.NCDeviceSpec.DeviceType.EDVD:
		return EllemexConnect.DeviceType.EDVD;
	case EllemexConnect.Core.NCDeviceSpec.DeviceType.ELocal:
		return EllemexConnect.DeviceType.ELocal;
	case EllemexConnect.Core.NCDeviceSpec.DeviceType.EONL:
		return EllemexConnect.DeviceType.EONL;
	}
	return EllemexConnect.DeviceType.EAny;
	}
}
