/*
 * Holds module-wide native state, a set of entry points imported from the NCNative library, and
 * small helpers that translate between two enum families and read or write fixed-layout native
 * structs through raw pointers. The static fields are pinned at one address for their lifetime so
 * native code can keep pointers to them. The helpers treat each struct as a run of 32-bit slots: a
 * stored pointer or GCHandle value sits at offset 0, or an error code sits at offset 0 with a
 * string at offset 4. Construct calls fill these slots and Get calls read them. Destroy or Release
 * calls must follow to free what was stored or hand it off.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using EllemexConnect;
using Core = EllemexConnect.Core;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps this field at one address for its whole lifetime, which lets
	/// native code hold a pointer to it; the same attribute is on every field below.
	/// </summary>
	[FixedAddressValueType]
	internal static a.ak nativeStartupData;

	[FixedAddressValueType]
	internal static a.cl exitTable;

	[FixedAddressValueType]
	internal static a.ak nativeExitData;

	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static b.Progress.State vtablesInitState;

	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static b.Progress.State nativeInitState;

	[FixedAddressValueType]
	internal static int uninitialized;

	[FixedAddressValueType]
	internal static b.Progress.State perProcessInitState;

	[FixedAddressValueType]
	internal static b.Progress.State perAppDomainInitState;

	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Each of these two fields points at a slot holding an unmanaged function pointer that takes
	/// no arguments and returns nothing.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	[FixedAddressValueType]
	internal unsafe static void* nativeModuleHandle;

	[FixedAddressValueType]
	internal static int nativeModuleCount;

	/// <summary>
	/// Each extern with DllImport here binds to an entry point in NCNative. SetLastError = true
	/// makes the runtime save the native last-error value after each call, readable through
	/// Marshal.GetLastWin32Error. SuppressUnmanagedCodeSecurity skips the per-call security stack
	/// walk.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* p0);

	/// <summary>
	/// p1 is the destination capacity in characters, not bytes, and a zero result means the copy
	/// succeeded.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcscpy_s(char* p0, uint p1, char* p2);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void FreeNative(void* p0);

	/// <summary>
	/// Unlike its neighbours, this declaration has no DllImport, and neither do _getFiberPtrId and
	/// __security_init_cookie, so none of the three is bound to NCNative; PreserveSig passes the
	/// signature through as written.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* AllocateNative(uint p0);

	/// <summary>
	/// Parameters keep the Win32 order: code page, flags, wide source, source length, narrow
	/// destination, destination size in bytes, default character, and a pointer that receives
	/// whether the default was used.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	/// <summary>
	/// ThisCall declarations take the native object as their first parameter, so p0 is always the
	/// string or exception being acted on.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* AssignWideString(std.wstring* p0, char* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyWideString(std.wstring* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* AppendWideString(std.wstring* p0, char* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* GetWideStringChars(std.wstring* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.bg* AssignStringValue(std.bg* p0, std.bg* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.@string* AssignNarrowString(std.@string* p0, sbyte* p1);

	/// <summary>
	/// The three ConstructException overloads differ only in their source: a pointer to a narrow
	/// message pointer, another exception to copy, or nothing.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* ConstructException(std.exception* p0, sbyte** p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* ConstructException(std.exception* p0, std.exception* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.@string* AssignNarrowString(std.@string* p0, std.@string* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyNarrowString(std.@string* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* GetNarrowStringChars(std.@string* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _invalid_parameter_noinfo();

	/// <summary>
	/// ReleaseMutex, WaitForSingleObject, CreateMutexW and CloseHandle keep their Win32 shapes:
	/// handles travel as void*, and the wait timeout is in milliseconds.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ReleaseMutex(void* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateMutexW(_SECURITY_ATTRIBUTES* p0, int p1, char* p2);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _purecall();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CloseHandle(void* p0);

	/// <summary>
	/// Both take a pointer to an int, so the target must stay at a fixed address for the call, such
	/// as a pinned field or native memory.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InterlockedDecrement(int* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InterlockedIncrement(int* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(uint p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyException(std.exception* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* ConstructException(std.exception* p0);

	/// <summary>
	/// Memory from this allocator has to be released through the COM task allocator, for example
	/// Marshal.FreeCoTaskMem, not through FreeNative or delete.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CoTaskMemAlloc(uint p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* AssignWideString(std.wstring* p0, std.wstring* p1);

	/// <summary>
	/// U1 marshals a one-byte native boolean, so any nonzero byte reads as true.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool WideStringsEqual(std.wstring* p0, std.wstring* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	/// <summary>
	/// p0 is the delay in milliseconds.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RaiseLoadFailure();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.locale.facet* ReleaseFacet(std.locale.facet* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void LockCrt(int p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void UnlockCrt(int p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void abort();

	/// <summary>
	/// A pointer stored through _encode_pointer has to be read back through _decode_pointer before
	/// use; _encoded_null gives the encoded form of null for comparison.
	/// </summary>
	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("NCNative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encoded_null();

	/// <summary>
	/// Maps each event kind by name onto the Core enum with explicit comparisons rather than a
	/// cast, so the two enums need not share numeric values. Any value outside the four listed
	/// members, such as an out-of-range integer cast to the enum, returns DAVFileUnknownChange.
	/// </summary>
	internal static Core.DAVFileChangeEventType ToCoreType(DAVFileChangeEventType evt)
	{
		if (evt == DAVFileChangeEventType.DAVFileUnknownChange)
		{
			return Core.DAVFileChangeEventType.DAVFileUnknownChange;
		}
		if (evt == DAVFileChangeEventType.DAVFileAdded)
		{
			return Core.DAVFileChangeEventType.DAVFileAdded;
		}
		if (evt == DAVFileChangeEventType.DAVFileDeleted)
		{
			return Core.DAVFileChangeEventType.DAVFileDeleted;
		}
		if (evt == DAVFileChangeEventType.DAVFileModified)
		{
			return Core.DAVFileChangeEventType.DAVFileModified;
		}
		// Fallback for every value with no listed match.
		return Core.DAVFileChangeEventType.DAVFileUnknownChange;
	}

	/// <summary>
	/// Maps property kinds name for name onto the Core enum, checking 22 cases in order. Explicit
	/// comparisons keep the result correct even if the two enums number their members differently.
	/// </summary>
	internal static Core.NCDAVPropertyTypes ToCoreType(DAVPropertyTypes type)
	{
		if (type == DAVPropertyTypes.DAVProp_ResourceType)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ResourceType;
		}
		if (type == DAVPropertyTypes.DAVProp_CreationDate)
		{
			return Core.NCDAVPropertyTypes.DAVProp_CreationDate;
		}
		if (type == DAVPropertyTypes.DAVProp_DisplayName)
		{
			return Core.NCDAVPropertyTypes.DAVProp_DisplayName;
		}
		if (type == DAVPropertyTypes.DAVProp_ContentLength)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ContentLength;
		}
		if (type == DAVPropertyTypes.DAVProp_ContentLanguage)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ContentLanguage;
		}
		if (type == DAVPropertyTypes.DAVProp_ContentType)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ContentType;
		}
		if (type == DAVPropertyTypes.DAVProp_ETag)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ETag;
		}
		if (type == DAVPropertyTypes.DAVProp_LastModified)
		{
			return Core.NCDAVPropertyTypes.DAVProp_LastModified;
		}
		if (type == DAVPropertyTypes.DAVProp_CreatorDisplayName)
		{
			return Core.NCDAVPropertyTypes.DAVProp_CreatorDisplayName;
		}
		if (type == DAVPropertyTypes.DAVProp_Comment)
		{
			return Core.NCDAVPropertyTypes.DAVProp_Comment;
		}
		if (type == DAVPropertyTypes.DAVProp_OverwriteProtected)
		{
			return Core.NCDAVPropertyTypes.DAVProp_OverwriteProtected;
		}
		if (type == DAVPropertyTypes.DAVProp_PreferedCommandScope)
		{
			return Core.NCDAVPropertyTypes.DAVProp_PreferedCommandScope;
		}
		if (type == DAVPropertyTypes.DAVProp_MSData_Blob)
		{
			return Core.NCDAVPropertyTypes.DAVProp_MSData_Blob;
		}
		if (type == DAVPropertyTypes.DAVProp_FolderChildCount)
		{
			return Core.NCDAVPropertyTypes.DAVProp_FolderChildCount;
		}
		if (type == DAVPropertyTypes.DAVProp_FolderTreeChildCount)
		{
			return Core.NCDAVPropertyTypes.DAVProp_FolderTreeChildCount;
		}
		if (type == DAVPropertyTypes.DAVProp_ReadOnly)
		{
			return Core.NCDAVPropertyTypes.DAVProp_ReadOnly;
		}
		if (type == DAVPropertyTypes.DAVP_ND_ActivePath)
		{
			return Core.NCDAVPropertyTypes.DAVP_ND_ActivePath;
		}
		if (type == DAVPropertyTypes.DAVP_ND_ActiveState)
		{
			return Core.NCDAVPropertyTypes.DAVP_ND_ActiveState;
		}
		if (type == DAVPropertyTypes.DAVP_ND_UserIdentifier)
		{
			return Core.NCDAVPropertyTypes.DAVP_ND_UserIdentifier;
		}
		if (type == DAVPropertyTypes.DAVP_ND_DeviceName)
		{
			return Core.NCDAVPropertyTypes.DAVP_ND_DeviceName;
		}
		if (type == DAVPropertyTypes.DAVP_ND_Cookie)
		{
			return Core.NCDAVPropertyTypes.DAVP_ND_Cookie;
		}
		if (type == DAVPropertyTypes.DAVProp_DAVFSRoot)
		{
			return Core.NCDAVPropertyTypes.DAVProp_DAVFSRoot;
		}
		// An unmatched value also returns DAVProp_ResourceType, the same result as a real
		// ResourceType input, so the return value alone cannot tell the two apart.
		return Core.NCDAVPropertyTypes.DAVProp_ResourceType;
	}

	/// <summary>
	/// Copy-constructs an NCException. The 32-bit slot at offset 0 is copied as-is, then the string
	/// at offset 4 is built from the source's string through ConstructNCString. Returns e so calls
	/// can be chained.
	/// </summary>
	[SpecialName]
	internal unsafe static NCException* ConstructNCException(NCException* e, NCException* i)
	{
		*(int*)e = *(int*)(void*)i;
		// The string starts at byte 4 because the code fills the first four bytes; the (code,
		// desc) overload uses the same offset.
		ConstructNCString((NCString*)((byte*)e + 4), (NCString*)((byte*)i + 4));
		return e;
	}

	/// <summary>
	/// Allocates a GCHandle for the listener and stores its value in the first four bytes of e. The
	/// handle is a normal strong one, so the listener stays reachable from native memory until
	/// DestroyListenerRoot frees it; without that call it is never collected.
	/// </summary>
	internal unsafe static CoreDAVListenerRoot* ConstructListenerRoot(CoreDAVListenerRoot* e, Core.IDAVChangeListener t)
	{
		IntPtr value = (IntPtr)GCHandle.Alloc(t);
		*(int*)(void*)e = (int)value.ToPointer();
		return e;
	}

	/// <summary>
	/// Turns the stored slot back into a GCHandle, frees it and zeroes the slot. Call it once per
	/// ConstructListenerRoot: a second call reads the zeroed slot, and converting a zero IntPtr to
	/// GCHandle throws InvalidOperationException.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void DestroyListenerRoot(CoreDAVListenerRoot* e)
	{
		IntPtr intPtr = new IntPtr((void*)(*(int*)(void*)e));
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)(void*)e = 0;
	}

	/// <summary>
	/// Reads the listener back through the stored handle without freeing it. Valid only between
	/// ConstructListenerRoot and DestroyListenerRoot, because after destroy the slot holds 0.
	/// </summary>
	internal unsafe static Core.IDAVChangeListener GetListener(CoreDAVListenerRoot* e)
	{
		IntPtr intPtr = new IntPtr((void*)(*(int*)(void*)e));
		GCHandle gCHandle = (GCHandle)intPtr;
		// ConstructListenerRoot stores only IDAVChangeListener values in this handle, so the cast
		// matches what was stored.
		return (Core.IDAVChangeListener)gCHandle.Target;
	}

	/// <summary>
	/// Stores a raw narrow-character pointer in the first four bytes of the holder. The holder then
	/// owns it: DestroyCharPtr passes it to delete unless ReleaseCharPtr takes it back first.
	/// </summary>
	internal unsafe static std.CharPtr* ConstructCharPtr(std.CharPtr* e, sbyte* _Ptr)
	{
		*(int*)(void*)e = (int)_Ptr;
		return e;
	}

	/// <summary>
	/// Passes the stored pointer to the native delete but leaves the slot unchanged, so the holder
	/// must not be destroyed twice or read afterwards.
	/// </summary>
	internal unsafe static void DestroyCharPtr(std.CharPtr* e)
	{
		delete((void*)(*(int*)(void*)e));
	}

	/// <summary>
	/// Returns the stored pointer while the holder keeps ownership.
	/// </summary>
	internal unsafe static sbyte* GetCharPtr(std.CharPtr* e)
	{
		return (sbyte*)(*(int*)(void*)e);
	}

	/// <summary>
	/// Hands ownership to the caller by returning the stored pointer and zeroing the slot, so a
	/// later DestroyCharPtr no longer reaches the released pointer. Example: for a holder with
	/// pointer P, this returns P, and GetCharPtr then returns null.
	/// </summary>
	internal unsafe static sbyte* ReleaseCharPtr(std.CharPtr* e)
	{
		sbyte* result = (sbyte*)(*(int*)e);
		*(int*)e = 0;
		return result;
	}

	/// <summary>
	/// Builds an NCException from a code and a wide-character description. The code's numeric value
	/// goes into the first four bytes, and the description goes into the string at offset 4.
	/// </summary>
	internal unsafe static NCException* ConstructNCException(NCException* e, NCErrorCode code, char* desc)
	{
		*(int*)e = (int)code;
		ConstructNCString((NCString*)((byte*)e + 4), desc);
		return e;
	}

	/// <summary>
	/// Reads the character pointer held in the second four-byte slot of an NCString. For the string
	/// inside an NCException, which starts at offset 4, this pointer sits at byte 8 of the
	/// exception.
	/// </summary>
	internal unsafe static char* GetNCStringBuffer(NCString* e)
	{
		return (char*)(*(int*)((byte*)e + 4));
	}
}
