/*
 * Low-level pointer helpers: casts that give one address a different struct view, pass-through and
 * dereference functions, array allocation and release with fixed per-element byte sizes, and
 * routines that destroy a native object and may then free it. Allocators for multi-byte elements
 * compute count times element size, but first check the count against ulong.MaxValue divided by
 * that size. The matching release routine must get the same count, so the byte sizes agree.
 * Teardown runs in two steps: a destroy call on the object, then a sized delete, either when bit 0
 * of a flags word is set or when a holder's stored pointer is non-null. Holder and handle helpers
 * read or write their first eight bytes as the stored pointer or value, and the only shared state
 * is a few static fields assigned from one another.
 */
using System.Runtime.CompilerServices;

internal partial class Module1 {
    /// <summary>
    /// The cast changes only the static type and keeps the address, so later reads through the bbs
    /// view are meaningful only if both structs share their leading layout.
    /// </summary>
    internal static unsafe std.bbs* AsBbsFromAzr(std.azr* source) {
        return (std.bbs*)source;
    }

    /// <summary>
    /// The allocator argument is not used. Each element is one byte, so _Count is also the byte
    /// count handed to qip, for example 12 elements release 12 bytes.
    /// </summary>
    internal static unsafe void FreeBytesBlock(std.bbs* allocator, byte* _Ptr, ulong _Count) {
        qip(_Ptr, _Count);
    }

    internal static unsafe std.ava** IdentityAvaPtr(std.ava** _Arg) {
        return _Arg;
    }

    internal static unsafe std.auw** IdentityAuwPtr(std.auw** _Arg) {
        return _Arg;
    }

    internal static unsafe std.lr** IdentityLrPtr(std.lr** _Arg) {
        return _Arg;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.avf** IdentityAvfPtr(nlohmann.json_abi_v3_11_3.avf** _Arg) {
        return _Arg;
    }

    internal static unsafe std.awp** IdentityAwpValPtr(std.awp** _Val) {
        return _Val;
    }

    internal static unsafe std.awp** IdentityAwpArgPtr(std.awp** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Copies the pointer stored at source into the slot at _Location and returns the destination
    /// slot, so a caller can chain on it. The pointed-to awp object is not touched.
    /// </summary>
    internal static unsafe std.awp** CopyAwpPointer(std.awp** _Location, std.awp** source) {
        *_Location = *source;
        return _Location;
    }

    /// <summary>
    /// Delegates to qne with destination first and source second. The result is whatever qne
    /// returns.
    /// </summary>
    internal static unsafe std.auw* AssignAuwPointer(std.auw* _Location, std.auw* source) {
        return qne(_Location, source);
    }

    /// <summary>
    /// This and the next few As* helpers reinterpret a std-side holder as the matching JSON-library
    /// view without moving data. They pair with the IdentityJson* pass-throughs below.
    /// </summary>
    internal static unsafe nlohmann.json_abi_v3_11_3.ee.__l2.bas* AsJsonBasFromBcc(std.bcc* source) {
        return (nlohmann.json_abi_v3_11_3.ee.__l2.bas*)source;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.bar* AsJsonBarFromBcb(std.bcb* source) {
        return (nlohmann.json_abi_v3_11_3.bar*)source;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.baq* AsJsonBaqFromBca(std.bca* source) {
        return (nlohmann.json_abi_v3_11_3.baq*)source;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.eh.__l2.bap* AsJsonBapFromBbz(std.bbz* source) {
        return (nlohmann.json_abi_v3_11_3.eh.__l2.bap*)source;
    }

    internal static unsafe std.nd* AsNdFromBci(std.bci* source) {
        return (std.nd*)source;
    }

    /// <summary>
    /// Releases count times 80 bytes, for example 3 elements release 240 bytes. The count must
    /// equal the one given to AllocAwpArray, or the sizes handed to qip and qmd will not match.
    /// </summary>
    internal static unsafe void FreeAwpArray(std.axr* allocator, std.awp* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 80ul);
    }

    internal static unsafe std.bbs* AsBbsFromBce(std.bce* source) {
        return (std.bbs*)source;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.eh.__l2.bap* IdentityJsonBapPtr(nlohmann.json_abi_v3_11_3.eh.__l2.bap* _Arg) {
        return _Arg;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.baq* IdentityJsonBaqPtr(nlohmann.json_abi_v3_11_3.baq* _Arg) {
        return _Arg;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.bar* IdentityJsonBarPtr(nlohmann.json_abi_v3_11_3.bar* _Arg) {
        return _Arg;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.ee.__l2.bas* IdentityJsonBasPtr(nlohmann.json_abi_v3_11_3.ee.__l2.bas* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// 230584300921369395 is ulong.MaxValue divided by 80 and rounded down, so 230584300921369395
    /// times 80 gives 18446744073709551600 and still fits. Any larger count takes the qag branch
    /// before the multiplication. The allocator argument is ignored and qmd gets the byte size.
    /// </summary>
    internal static unsafe std.awp* AllocAwpArray(std.axr* allocator, ulong _Count) {
        if (_Count > 230584300921369395ul) {
            qag();
        }
        return (std.awp*)qmd(_Count * 80ul);
    }

    /// <summary>
    /// Uses the same bound as AllocAwpArray and gives the byte size that call would request, for
    /// example 4 elements give 320.
    /// </summary>
    internal static ulong AwpArrayByteSize(ulong _Count) {
        if (_Count > 230584300921369395ul) {
            qag();
        }
        return _Count * 80ul;
    }

    /// <summary>
    /// Both arguments have the same type and the first is returned, so _Al never affects the
    /// result. The same holds for the two selectors that follow and for SelectAhgAllocator and
    /// SelectDexAllocator.
    /// </summary>
    internal static unsafe std.axr* SelectAxrAllocator(std.axr* allocator, std.axr* _Al) {
        return allocator;
    }

    internal static unsafe std.axt* SelectAxtAllocator(std.axt* allocator, std.axt* _Al) {
        return allocator;
    }

    internal static unsafe std.bbs* SelectBbsAllocator(std.bbs* allocator, std.bbs* _Al) {
        return allocator;
    }

    internal static unsafe std.bbs* AsBbsFromAzrAlt(std.azr* source) {
        return (std.bbs*)source;
    }

    internal static unsafe std.axt* IdentityAxtPtr(std.axt* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// The Load*Iterator and Load*Sentinel helpers dereference one level and return the stored
    /// pointer. The slot itself is not advanced or changed.
    /// </summary>
    internal static unsafe nlohmann.json_abi_v3_11_3.ul* LoadJsonUlIterator(nlohmann.json_abi_v3_11_3.ul** _It) {
        return *_It;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.ul* LoadJsonUlSentinel(nlohmann.json_abi_v3_11_3.ul** _Se) {
        return *_Se;
    }

    internal static unsafe std.axr* IdentityAxrPtr(std.axr* _Arg) {
        return _Arg;
    }

    internal static unsafe std.bbs* IdentityBbsPtr(std.bbs* _Arg) {
        return _Arg;
    }

    internal static unsafe byte** IdentityBytePtrPtr(byte** _Arg) {
        return _Arg;
    }

    internal static unsafe byte* LoadBytePtrIterator(byte** _It) {
        return *_It;
    }

    internal static unsafe byte* LoadBytePtrSentinel(byte** _Se) {
        return *_Se;
    }

    /// <summary>
    /// Passes the half-open range [_First, _Last) and the destination to qwh, then returns _Dest
    /// advanced by the range length. For a 10-byte range the result is _Dest + 10, one past the
    /// last destination byte. An empty range returns _Dest unchanged. _Al is not used.
    /// </summary>
    internal static unsafe byte* CopyBytesRange(byte* _First, byte* _Last, byte* _Dest, std.bbs* _Al) {
        qwh(_First, _Last, _Dest);
        return _Dest + (_Last - _First);
    }

    internal static unsafe byte* LoadBytePtrValue(byte** _Val) {
        return *_Val;
    }

    /// <summary>
    /// The holder's first eight bytes are read as an unsigned handle. Zero means nothing is held
    /// and skips qpc, so calling this on an empty holder does nothing.
    /// </summary>
    internal static unsafe void FreeBcvBuffer(std.bcv* holder) {
        ulong buffer = *(ulong*)holder;
        if (buffer != 0ul) {
            qpc(buffer);
        }
    }

    internal static unsafe std.nd* IdentityNdPtr(std.awg* allocator, std.nd* value) {
        return value;
    }

    /// <summary>
    /// A request above the limit reported by qpe goes to qpb first. qwo is called after the check,
    /// so for an oversized request it runs only if qpb returns.
    /// </summary>
    internal static unsafe void ReserveAuwCapacity(std.auw* container, ulong _Newcapacity) {
        if (_Newcapacity > qpe(container)) {
            qpb();
        }
        qwo(container, _Newcapacity);
    }

    internal static unsafe std.bbs* AsBbsFromBceAlt(std.bce* source) {
        return (std.bbs*)source;
    }

    /// <summary>
    /// Same zero-check pattern as FreeBcvBuffer, but a non-zero handle is released through qrw.
    /// </summary>
    internal static unsafe void FreeBcwBuffer(std.bcw* holder) {
        ulong buffer = *(ulong*)holder;
        if (buffer != 0ul) {
            qrw(buffer);
        }
    }

    /// <summary>
    /// The limit comes from MaxCapacityAzr, which is long.MaxValue for every container. Only
    /// requests of 9223372036854775808 or more reach qwp.
    /// </summary>
    internal static unsafe void ReserveAzrCapacity(std.azr* container, ulong _Newcapacity) {
        if (_Newcapacity > MaxCapacityAzr(container)) {
            qwp();
        }
        qwq(container, _Newcapacity);
    }

    internal static unsafe std.nd* IdentityNdArg(std.nd* _Arg) {
        return _Arg;
    }

    internal static unsafe std._One_then_variadic_args_t* IdentityOneThenVariadic(std._One_then_variadic_args_t* _Arg) {
        return _Arg;
    }

    internal static unsafe byte** IdentityBytePtrArg(byte** _Arg) {
        return _Arg;
    }

    internal static unsafe byte* IdentityBytePtrVal(byte* _Val) {
        return _Val;
    }

    internal static unsafe byte* IdentityBytePtr(byte* _Ptr) {
        return _Ptr;
    }

    /// <summary>
    /// Copies the stored awp pointer from source into _Obj, with no return value.
    /// </summary>
    internal static unsafe void AssignAwpPointer(std.awp** _Obj, std.awp** source) {
        *_Obj = *source;
    }

    /// <summary>
    /// Takes the record and does nothing, so calling it any number of times has no effect. NoOpAuf
    /// further down behaves the same way.
    /// </summary>
    internal static unsafe void NoOpBcx(std.SizedRecord78Size24* record) {
    }

    /// <summary>
    /// Ignores the container and returns 2^63 - 1, the largest signed 64-bit value, so
    /// ReserveAzrCapacity's bound does not depend on the container's contents.
    /// </summary>
    internal static unsafe ulong MaxCapacityAzr(std.azr* container) {
        return 9223372036854775807ul;
    }

    /// <summary>
    /// The allocator is ignored and the result of qgt is discarded. MoveUlPointer below makes the
    /// same call but returns the result.
    /// </summary>
    internal static unsafe void MoveUlRange(std.axt* allocator, nlohmann.json_abi_v3_11_3.ul* _Ptr, nlohmann.json_abi_v3_11_3.ul* source) {
        qgt(_Ptr, source);
    }

    /// <summary>
    /// Forwards unchanged to ConstructAwpAt.
    /// </summary>
    internal static unsafe std.awp* ConstructAwpFromAwe(std.awg* allocator, std.awe* _Val) {
        return ConstructAwpAt(allocator, _Val);
    }

    internal static unsafe byte* IdentityBytePtrAlt(byte* _Arg) {
        return _Arg;
    }

    internal static unsafe void AssignByte(std.bbs* allocator, byte* _Ptr, byte* source) {
        *_Ptr = *source;
    }

    internal static unsafe std.awp** CopyAwpPointerAlt(std.awp** _Location, std.awp** source) {
        *_Location = *source;
        return _Location;
    }

    /// <summary>
    /// Reads the count through the pointer and requests that many bytes. No overflow check is
    /// needed because the element size is one byte.
    /// </summary>
    internal static unsafe byte* AllocBytesFromCount(std.bbs* _Al, ulong* _Count) {
        return (byte*)qmd(*_Count);
    }

    /// <summary>
    /// Ignores the allocator and reports ulong.MaxValue as the byte limit.
    /// </summary>
    internal static unsafe ulong MaxSizeBbs(std.bbs* allocator) {
        return ulong.MaxValue;
    }

    internal static unsafe nlohmann.json_abi_v3_11_3.ul* MoveUlPointer(nlohmann.json_abi_v3_11_3.ul* _Location, nlohmann.json_abi_v3_11_3.ul* source) {
        return qgt(_Location, source);
    }

    /// <summary>
    /// The first eight bytes of the awg object are read as a signed value. qxh then gets that
    /// value, the same address viewed as an axr, and the source element.
    /// </summary>
    internal static unsafe std.awp* ConstructAwpAt(std.awg* allocator, std.awe* value) {
        long first = *(long*)allocator;
        return qxh((std.axr*)allocator, first, value);
    }

    internal static unsafe byte* AssignByteAlt(byte* _Location, byte* source) {
        *_Location = *source;
        return _Location;
    }

    /// <summary>
    /// Requests exactly _Count bytes from qmd. The allocator is ignored and zero is passed through
    /// as is.
    /// </summary>
    internal static unsafe byte* AllocBytesBlock(std.bbs* allocator, ulong _Count) {
        return (byte*)qmd(_Count);
    }

    internal static unsafe std.awe* IdentityAwePtr(std.awe* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Copies through qxj with destination first. The allocator is unused.
    /// </summary>
    internal static unsafe void AssignAwe(std.axr* allocator, std.awe* _Ptr, std.awe* source) {
        qxj(_Ptr, source);
    }

    /// <summary>
    /// Placement form: size and tag are ignored and the caller's buffer comes back unchanged, so
    /// nothing is allocated here. The tag's namespace only selects this overload among the four
    /// AllocatePlacement variants.
    /// </summary>
    internal static unsafe void* AllocatePlacement(ulong size, void* _Where, u.__clr_placement_new_t tag) {
        return _Where;
    }

    /// <summary>
    /// Reads the first eight bytes of the duration as a signed tick count. WriteChronoTicks stores
    /// into the same slot, so a write followed by a read returns the written value.
    /// </summary>
    internal static unsafe long ReadChronoTicks(std.chrono.ov* duration) {
        return *(long*)duration;
    }

    internal static unsafe std.chrono.ov* WriteChronoTicks(std.chrono.ov* duration, long* _Val) {
        *(long*)duration = *_Val;
        return duration;
    }

    internal static unsafe void* AllocatePlacement(ulong size, void* _Where, al.__clr_placement_new_t tag) {
        return _Where;
    }

    /// <summary>
    /// Matching placement release: AllocatePlacement allocated nothing, so there is nothing to
    /// free, and the body is empty.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place, al.__clr_placement_new_t tag) {
    }

    /// <summary>
    /// Assigns the static luk to lue. ResetLvbFromLvh, ResetLvqFromLvw and ResetLwkFromLwq repeat
    /// this for their own field pairs.
    /// </summary>
    internal static void ResetLueFromLuk() {
        lue = luk;
    }

    internal static unsafe void DestroyEnzObject(Math.enz* obj) {
        tjn((std.eoe*)obj);
    }

    /// <summary>
    /// tjm runs on the polygon first. Only when bit 0 of flags is set does delete then get 96
    /// bytes, so flags 1 or 3 free it and flags 0 or 2 leave the storage allocated. The same
    /// pointer is returned in every case, even after delete was called.
    /// </summary>
    internal static unsafe void* DestroyGeoJsonPolygon(NavVis.Ivion.GeoJsonPolygon* polygon, uint flags) {
        tjm(polygon);
        if ((flags & 1u) != 0u) {
            delete(polygon, 96ul);
        }
        return polygon;
    }

    /// <summary>
    /// Other is never read, so the assignment changes no field of self. Returning self still lets
    /// chained assignments resolve to the left operand. AssignEoqOperator below works the same way.
    /// </summary>
    [SpecialName]
    internal static unsafe std.eoo* AssignEooOperator(std.eoo* self, std.eoo* other) {
        return self;
    }

    [SpecialName]
    internal static unsafe std.eoq* AssignEoqOperator(std.eoq* self, std.eoq* other) {
        return self;
    }

    /// <summary>
    /// Runs tjv on the same address viewed as epp and returns the original pointer for chaining.
    /// </summary>
    internal static unsafe Eigen.epe* DisposeEpeObject(Eigen.epe* obj) {
        tjv((Eigen.epp*)obj);
        return obj;
    }

    /// <summary>
    /// Reinterprets the block and forwards to DisposeEpyObject, which casts again and calls tjw, so
    /// both entry points end in the same call.
    /// </summary>
    internal static unsafe void DisposeEpxObject(Eigen.@internal.Block8Bytes12* obj) {
        DisposeEpyObject((Eigen.@internal.Block8Bytes26*)obj);
    }

    internal static unsafe void DisposeEpyObject(Eigen.@internal.Block8Bytes26* obj) {
        tjw((Eigen.@internal.eqb*)obj);
    }

    /// <summary>
    /// Same flag rule as the polygon routine, with tjn as the destroy step and a 64-byte delete
    /// when bit 0 is set. DestroyEnzObject runs only the tjn step.
    /// </summary>
    internal static unsafe void* DestroyEnzWithFree(Math.enz* obj, uint flags) {
        tjn((std.eoe*)obj);
        if ((flags & 1u) != 0u) {
            delete(obj, 64ul);
        }
        return obj;
    }

    internal static unsafe void* AllocatePlacement(ulong size, void* _Where, ah.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place, ah.__clr_placement_new_t tag) {
    }

    internal static void ResetLvbFromLvh() {
        lvb = lvh;
    }

    /// <summary>
    /// Destroys through tjx and, when bit 0 of flags is set, deletes 248 bytes. The pointer is
    /// returned either way.
    /// </summary>
    internal static unsafe void* DestroyImageFilter(NavVis.Ivion.ImageFilter* filter, uint flags) {
        tjx(filter);
        if ((flags & 1u) != 0u) {
            delete(filter, 248ul);
        }
        return filter;
    }

    internal static unsafe void* AllocatePlacement(ulong size, void* _Where, ab.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place, ab.__clr_placement_new_t tag) {
    }

    internal static void ResetLvqFromLvw() {
        lvq = lvw;
    }

    /// <summary>
    /// Destroys through tkh and, when bit 0 is set, deletes 368 bytes. This matches the 368-byte
    /// per-element size in FreeImageInfoArray and the delete in DestroyImageInfoHandle.
    /// </summary>
    internal static unsafe void* DestroyImageInfo(NavVis.Ivion.ImageInfo* info, uint flags) {
        tkh(info);
        if ((flags & 1u) != 0u) {
            delete(info, 368ul);
        }
        return info;
    }

    internal static unsafe Eigen.eti* DisposeEtiObject(Eigen.eti* obj) {
        tkk((Eigen.bcj*)obj);
        return obj;
    }

    internal static unsafe void* AllocatePlacement(ulong size, void* _Where, bh.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place, bh.__clr_placement_new_t tag) {
    }

    /// <summary>
    /// Zeroes the first eight bytes and returns the container. NoOpContainerBase leaves it
    /// untouched.
    /// </summary>
    internal static unsafe std._Container_base12* ResetContainerBase(std._Container_base12* container) {
        *(long*)container = 0L;
        return container;
    }

    internal static unsafe void NoOpContainerBase(std._Container_base12* container) {
    }

    /// <summary>
    /// Zeroes the proxy's first eight bytes. The Ref variant below does the same and also returns
    /// the proxy for chaining.
    /// </summary>
    internal static unsafe void ClearContainerProxyPtr(std._Basic_container_proxy_ptr12* proxy) {
        *(long*)proxy = 0L;
    }

    internal static unsafe std._Basic_container_proxy_ptr12* ClearContainerProxyPtrRef(std._Basic_container_proxy_ptr12* proxy) {
        *(long*)proxy = 0L;
        return proxy;
    }

    /// <summary>
    /// Accepts any order value without checking it, so out-of-range values pass silently.
    /// </summary>
    internal static void _Check_memory_order(uint _Order) {
    }

    internal static unsafe void NoOpRefCountBase(std._Ref_count_base* counter) {
    }

    /// <summary>
    /// Returns null for every type query, whatever the type_info.
    /// </summary>
    internal static unsafe void* NullTypeInfo(std._Ref_count_base* counter, type_info* type) {
        return null;
    }

    internal static void ResetLwkFromLwq() {
        lwk = lwq;
    }

    /// <summary>
    /// The base pointer is the first eight bytes of m, and tkx is given base, row, column. Elements
    /// are fetched from (3,3) back to (0,0), but the constructor receives them row by row, so for
    /// example element (1,2) becomes the seventh argument, m12.
    /// </summary>
    internal static unsafe CLI.Matrix44 ReadMatrix44(std.jt* m) {
        double m33 = *tkx(*(long*)m, 3L, 3L);
        double m32 = *tkx(*(long*)m, 3L, 2L);
        double m31 = *tkx(*(long*)m, 3L, 1L);
        double m30 = *tkx(*(long*)m, 3L, 0L);
        double m23 = *tkx(*(long*)m, 2L, 3L);
        double m22 = *tkx(*(long*)m, 2L, 2L);
        double m21 = *tkx(*(long*)m, 2L, 1L);
        double m20 = *tkx(*(long*)m, 2L, 0L);
        double m13 = *tkx(*(long*)m, 1L, 3L);
        double m12 = *tkx(*(long*)m, 1L, 2L);
        double m11 = *tkx(*(long*)m, 1L, 1L);
        double m10 = *tkx(*(long*)m, 1L, 0L);
        double m03 = *tkx(*(long*)m, 0L, 3L);
        double m02 = *tkx(*(long*)m, 0L, 2L);
        double m01 = *tkx(*(long*)m, 0L, 1L);
        double m00 = *tkx(*(long*)m, 0L, 0L);
        return new CLI.Matrix44(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
    }

    /// <summary>
    /// This and the next five Dispose helpers all reinterpret their object as eup and call tkn, so
    /// six distinct types share one teardown.
    /// </summary>
    internal static unsafe void DisposeEugObject(std.eug* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe void DisposeEuhObject(std.euh* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe void DisposeEuiObject(std.eui* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe void DisposeEujObject(std.euj* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe void DisposeEukObject(std.euk* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe void DisposeEulObject(std.eul* obj) {
        tkn((std.eup*)obj);
    }

    internal static unsafe std._Container_base12* IdentityContainerBase(std._Container_base12* _Val) {
        return _Val;
    }

    internal static unsafe std.mf* IdentityMfPtr(std.mf* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the new pointer and returns the previous one, an exchange in a single call. *_New_val
    /// is read as void* and cast, so any pointer stored there is accepted.
    /// </summary>
    internal static unsafe std._Stop_state* ExchangeStopState(std._Stop_state** _Val, void** _New_val) {
        std._Stop_state* previous = *_Val;
        *_Val = (std._Stop_state*)*_New_val;
        return previous;
    }

    internal static unsafe std.pk* IdentityPkPtr(std.pk* _Arg) {
        return _Arg;
    }

    internal static unsafe std.rp* IdentityRpPtr(std.rp* _Arg) {
        return _Arg;
    }

    internal static unsafe std.big* IdentityBigPtr(std.big* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// The handle's first eight bytes hold the object pointer, which is returned without a null
    /// check. The other Read*From* helpers follow the same rule.
    /// </summary>
    internal static unsafe NavVis.Ivion.IvionApi* ReadIvionApiFromEua(std.eua* handle) {
        return *(NavVis.Ivion.IvionApi**)handle;
    }

    internal static unsafe NavVis.Ivion.ImageInfo* ReadImageInfoFromEuo(std.euo* handle) {
        return *(NavVis.Ivion.ImageInfo**)handle;
    }

    /// <summary>
    /// A null stored pointer skips both calls. Otherwise the object gets tkh and a 368-byte delete.
    /// The handle keeps the old pointer value afterwards, so it must not be destroyed again.
    /// </summary>
    internal static unsafe void DestroyImageInfoHandle(std.euo* handle) {
        NavVis.Ivion.ImageInfo* info = *(NavVis.Ivion.ImageInfo**)handle;
        if (info != null) {
            tkh(info);
            delete(info, 368ul);
        }
    }

    internal static unsafe NavVis.Ivion.Dataset* ReadDatasetFromEur(std.eur* handle) {
        return *(NavVis.Ivion.Dataset**)handle;
    }

    /// <summary>
    /// Unlike DestroyImageInfoHandle, the Dataset, alternate ImageInfo, Site and SiteModelElement
    /// handles pass the whole handle to rea, reb, rec or red rather than reading the pointer here.
    /// </summary>
    internal static unsafe void DestroyDatasetHandle(std.eur* handle) {
        rea(handle);
    }

    internal static unsafe NavVis.Ivion.ImageInfo* ReadImageInfoFromEus(std.eus* handle) {
        return *(NavVis.Ivion.ImageInfo**)handle;
    }

    internal static unsafe void DestroyImageInfoHandleAlt(std.eus* handle) {
        reb(handle);
    }

    internal static unsafe NavVis.Ivion.Site* ReadSiteFromEut(std.eut* handle) {
        return *(NavVis.Ivion.Site**)handle;
    }

    internal static unsafe void DestroySiteHandle(std.eut* handle) {
        rec(handle);
    }

    internal static unsafe NavVis.Ivion.SiteModelElement* ReadSiteModelElementFromEuu(std.euu* handle) {
        return *(NavVis.Ivion.SiteModelElement**)handle;
    }

    internal static unsafe NavVis.Ivion.SiteModelElement* ReadSiteModelElementFromEuuAlt(std.euu* handle) {
        return *(NavVis.Ivion.SiteModelElement**)handle;
    }

    internal static unsafe void DestroySiteModelElementHandle(std.euu* handle) {
        red(handle);
    }

    internal static unsafe Eigen.aak* ReadAakFromJt(std.jt* handle) {
        return *(Eigen.aak**)handle;
    }

    /// <summary>
    /// The first eight bytes are treated as a buffer pointer. A non-null value is deleted with 128
    /// bytes, the same size FreeAakBuffer uses for the pointer that ReadAakFromJt returns.
    /// </summary>
    internal static unsafe void FreeJtBuffer(std.jt* handle) {
        void* buffer = *(void**)handle;
        if (buffer != null) {
            delete(buffer, 128ul);
        }
    }

    internal static unsafe void DestroyXy(std.xy* future) {
        rek((std.xz*)future);
    }

    internal static unsafe void DestroyPx(std.px* future) {
        rer((std.aeo*)future);
    }

    internal static unsafe void DestroyZz(std.zz* future) {
        rev(future);
    }

    /// <summary>
    /// Negates the operand before handing it to tky. For operand 5, 0 - 5 wraps to 4294967291,
    /// which is 2^32 - 5, so adding it modulo 2^32 equals subtracting 5.
    /// </summary>
    internal static unsafe uint NegateAafAtomic(std.aag* atomic, uint _Operand, std.memory_order _Order) {
        return tky((std.aaf*)atomic, unchecked(0u - _Operand), _Order);
    }

    internal static unsafe ulong* ReadUlongPtrFromCxf(std.cxf* condition) {
        return *(ulong**)condition;
    }

    internal static unsafe void DestroyCxf(std.cxf* condition) {
        rey(condition);
    }

    internal static unsafe std.ue* IdentityUePtr(std.ue* category) {
        return category;
    }

    /// <summary>
    /// Destroys through tko and, when bit 0 of flags is set, deletes 192 bytes. The same pointer is
    /// returned either way.
    /// </summary>
    internal static unsafe void* DestroyUserCredentials(NavVis.Ivion.UserCredentials* credentials, uint flags) {
        tko(credentials);
        if ((flags & 1u) != 0u) {
            delete(credentials, 192ul);
        }
        return credentials;
    }

    internal static unsafe std.lr* IdentityLrArg(std.lr* _Arg) {
        return _Arg;
    }

    internal static unsafe std._Container_proxy* IdentityContainerProxy(std._Container_proxy* _Val) {
        return _Val;
    }

    internal static unsafe std._Container_base12** IdentityContainerBasePtrPtr(std._Container_base12** _Arg) {
        return _Arg;
    }

    internal static unsafe std.chrono.mv* IdentityChronoMvArg(std.chrono.mv* _Arg) {
        return _Arg;
    }

    internal static unsafe tf.Node.DependentAsync* IdentityDependentAsync(tf.Node.DependentAsync* _Val) {
        return _Val;
    }

    internal static unsafe NavVis.Ivion.IvionApi* IdentityIvionApi(NavVis.Ivion.IvionApi* _Val) {
        return _Val;
    }

    /// <summary>
    /// Components are fetched z first, then y, then x, but the constructor receives them as x, y,
    /// z.
    /// </summary>
    internal static unsafe CLI.Vector3 ReadVector3FromBmm(Math.bmm* v) {
        double z = *tld(v);
        double y = *tle(v);
        double x = *tlf(v);
        return new CLI.Vector3(x, y, z);
    }

    /// <summary>
    /// Overwrites the stored pointer without destroying the previous one. A caller replacing a live
    /// object must destroy it first, for example with DestroyImageInfoHandle.
    /// </summary>
    internal static unsafe std.euo* AssignImageInfoHandle(std.euo* handle, NavVis.Ivion.ImageInfo* _Ptr) {
        *(NavVis.Ivion.ImageInfo**)handle = _Ptr;
        return handle;
    }

    internal static unsafe std.eua* IdentityEuaArg(std.eua* _Arg) {
        return _Arg;
    }

    internal static unsafe NavVis.Ivion.Dataset* IdentityDatasetPtr(NavVis.Ivion.Dataset* _Ptr) {
        return _Ptr;
    }

    internal static unsafe NavVis.Ivion.ImageInfo* IdentityImageInfoPtr(NavVis.Ivion.ImageInfo* _Ptr) {
        return _Ptr;
    }

    internal static unsafe NavVis.Ivion.Site* IdentitySitePtr(NavVis.Ivion.Site* _Ptr) {
        return _Ptr;
    }

    internal static unsafe NavVis.Ivion.UserCredentials* IdentityUserCredentialsPtr(NavVis.Ivion.UserCredentials* _Val) {
        return _Val;
    }

    internal static unsafe NavVis.Ivion.SiteModelElement* IdentitySiteModelElementPtr(NavVis.Ivion.SiteModelElement* _Ptr) {
        return _Ptr;
    }

    /// <summary>
    /// A container proxy is released as 16 bytes, which equals AllocContainerProxyArray's size for
    /// a count of 1.
    /// </summary>
    internal static unsafe void FreeContainerProxy(std.agm* _Al, std._Container_proxy* _Ptr) {
        qip(_Ptr, 16ul);
    }

    internal static unsafe std.pw* IdentityPwPtr(std.pw* _Arg) {
        return _Arg;
    }

    internal static unsafe std.pr* IdentityPrPtr(std.pr* _Arg) {
        return _Arg;
    }

    internal static unsafe std.ahg* IdentityAhgPtr(std.ahg* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Same exchange as ExchangeStopState, for a void** slot.
    /// </summary>
    internal static unsafe void** ExchangeVoidPointer(void*** _Val, void** _New_val) {
        void** previous = *_Val;
        *_Val = (void**)*_New_val;
        return previous;
    }

    internal static unsafe int* AsIntPtrFromAhj(std.ahj* _Source) {
        return (int*)_Source;
    }

    internal static unsafe ulong* IdentityUlongPtr(ulong* _Ptr) {
        return _Ptr;
    }

    internal static unsafe Eigen.dep* IdentityDepPtr(Eigen.dep* _Arg) {
        return _Arg;
    }

    internal static unsafe long* AsLongPtrFromAie(std.aie* _Source) {
        return (long*)_Source;
    }

    internal static unsafe std.evm* AsEvmFromEvl(std.evl* source) {
        return (std.evm*)source;
    }

    /// <summary>
    /// The deleter is unused. A null pointer is skipped. Otherwise tkh runs and 368 bytes are
    /// deleted, matching DestroyImageInfo with bit 0 set.
    /// </summary>
    internal static unsafe void DestroyImageInfoInEvm(std.evm* deleter, NavVis.Ivion.ImageInfo* _Ptr) {
        if (_Ptr != null) {
            tkh(_Ptr);
            delete(_Ptr, 368ul);
        }
    }

    internal static unsafe NavVis.Ivion.IvionApi* ReadIvionApiFromEvc(std.evc* handle) {
        return *(NavVis.Ivion.IvionApi**)handle;
    }

    internal static unsafe std.dex* AsDexFromDei(std.dei* source) {
        return (std.dex*)source;
    }

    internal static unsafe std.evr* AsEvrFromEvq(std.evq* source) {
        return (std.evr*)source;
    }

    /// <summary>
    /// Deletes 128 bytes without a null check of its own, unlike FreeJtBuffer.
    /// </summary>
    internal static unsafe void FreeAakBuffer(std.evr* deleter, Eigen.aak* _Ptr) {
        delete(_Ptr, 128ul);
    }

    internal static unsafe std.ahg* SelectAhgAllocator(std.ahg* allocator, std.ahg* _Al) {
        return allocator;
    }

    internal static unsafe std.ahg* AsAhgFromZz(std.zz* source) {
        return (std.ahg*)source;
    }

    internal static unsafe std.ahg* AsAhgFromZzAlt(std.zz* source) {
        return (std.ahg*)source;
    }

    /// <summary>
    /// Two's-complement negation, so 1 becomes 4294967295 and 0 stays 0.
    /// </summary>
    internal static uint NegateUint(uint _Value) {
        return unchecked(0u - _Value);
    }

    /// <summary>
    /// Casts and forwards to DisposeAmwObject, which casts again and calls tlc.
    /// </summary>
    internal static unsafe void DisposeAmvObject(Eigen.@internal.Block8Bytes16* obj) {
        DisposeAmwObject((Eigen.@internal.Block8Bytes29*)obj);
    }

    internal static unsafe void DisposeAmwObject(Eigen.@internal.Block8Bytes29* obj) {
        tlc((Eigen.@internal.apx*)obj);
    }

    /// <summary>
    /// The tag is unused. The pointer stored at source is copied into the target's first eight
    /// bytes and the target is returned.
    /// </summary>
    internal static unsafe std.evl* AssignEvlFromImageInfo(std.evl* target, std._Zero_then_variadic_args_t tag, NavVis.Ivion.ImageInfo** source) {
        *(NavVis.Ivion.ImageInfo**)target = *source;
        return target;
    }

    internal static unsafe void FreeContainerProxyAlt(std.agm* _Al, std._Container_proxy* _Ptr) {
        qip(_Ptr, 16ul);
    }

    internal static unsafe std._Container_proxy* IdentityContainerProxyAlt(std._Container_proxy* _Ptr) {
        return _Ptr;
    }

    /// <summary>
    /// Pointer elements need no per-element teardown, so the range and the allocator are ignored.
    /// The same holds for NoOpUlongRange and the chrono no-ops.
    /// </summary>
    internal static unsafe void NoOpVoidRange(void** _First, void** _Last, std.ahg* _Al) {
    }

    internal static unsafe void*** IdentityVoidPtrPtr(void*** _Arg) {
        return _Arg;
    }

    internal static unsafe void** ReadVoidPtrValue(void*** _Val) {
        return *_Val;
    }

    internal static unsafe std.ahg* IdentityAhgArg(std.ahg* _Arg) {
        return _Arg;
    }

    internal static unsafe void*** IdentityVoidPtrArg(void*** _Arg) {
        return _Arg;
    }

    internal static unsafe void*** IdentityVoidPtrVal(void*** _Arg) {
        return _Arg;
    }

    internal static unsafe void** LoadVoidPtrIterator(void*** _It) {
        return *_It;
    }

    internal static unsafe void** LoadVoidPtrSentinel(void*** _Se) {
        return *_Se;
    }

    internal static unsafe void DestroyIvionApi(NavVis.Ivion.IvionApi* _Obj) {
        tlb(_Obj);
    }

    internal static unsafe Eigen.dfq* IdentityDfqPtr(Eigen.dfq* _Arg) {
        return _Arg;
    }

    internal static unsafe void NoOpChronoMv(std.apm* allocator, std.chrono.mv* _Ptr) {
    }

    internal static unsafe std.px* IdentityPxPtr(std.px* _Arg) {
        return _Arg;
    }

    internal static unsafe void NoOpUlongRange(ulong* _First, ulong* _Last, std.cyc* _Al) {
    }

    internal static unsafe Eigen.bmv* IdentityBmvPtr(Eigen.bmv* _Arg) {
        return _Arg;
    }

    internal static unsafe std.ewf* AsEwfFromEur(std.eur* source) {
        return (std.ewf*)source;
    }

    /// <summary>
    /// Per-element byte sizes in this group are 208 for Dataset, 368 for ImageInfo, 128 for Site,
    /// 320 for SiteModelElement and 120 for Attribute. For example, releasing 2 sites passes 256
    /// bytes to qip.
    /// </summary>
    internal static unsafe void FreeDatasetArray(std.ewf* allocator, NavVis.Ivion.Dataset* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 208ul);
    }

    internal static unsafe std.ewf* IdentityEwfPtr(std.ewf* allocator) {
        return allocator;
    }

    internal static unsafe std.ewg* AsEwgFromEus(std.eus* source) {
        return (std.ewg*)source;
    }

    internal static unsafe void FreeImageInfoArray(std.ewg* allocator, NavVis.Ivion.ImageInfo* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 368ul);
    }

    internal static unsafe std.ewg* IdentityEwgPtr(std.ewg* allocator) {
        return allocator;
    }

    internal static unsafe std.ewh* AsEwhFromEut(std.eut* source) {
        return (std.ewh*)source;
    }

    internal static unsafe void FreeSiteArray(std.ewh* allocator, NavVis.Ivion.Site* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 128ul);
    }

    internal static unsafe std.ewh* IdentityEwhPtr(std.ewh* allocator) {
        return allocator;
    }

    internal static unsafe std.ewi* AsEwiFromEuu(std.euu* source) {
        return (std.ewi*)source;
    }

    internal static unsafe void FreeSiteModelElementArray(std.ewi* allocator, NavVis.Ivion.SiteModelElement* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 320ul);
    }

    internal static unsafe std.ewi* IdentityEwiPtr(std.ewi* allocator) {
        return allocator;
    }

    internal static unsafe std.dex* AsDexFromDey(std.dey* source) {
        return (std.dex*)source;
    }

    internal static unsafe std.dex* SelectDexAllocator(std.dex* allocator, std.dex* _Al) {
        return allocator;
    }

    internal static unsafe std.dex* AsDexFromDeiAlt(std.dei* source) {
        return (std.dex*)source;
    }

    internal static unsafe void FreeAttributeArray(std.dex* allocator, Entwine.Attribute* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 120ul);
    }

    /// <summary>
    /// 1152921504606846975 is ulong.MaxValue divided by 16, so that count times 16 gives
    /// 18446744073709551600 and still fits. Larger counts take the qag branch first.
    /// </summary>
    internal static unsafe std._Container_proxy* AllocContainerProxyArray(std.agm* allocator, ulong _Count) {
        if (_Count > 1152921504606846975ul) {
            qag();
        }
        return (std._Container_proxy*)qmd(_Count * 16ul);
    }

    internal static unsafe std.ahg* AsAhgFromAhh(std.ahh* source) {
        return (std.ahg*)source;
    }

    internal static unsafe std.ahg* AsAhgFromAhhAlt(std.ahh* source) {
        return (std.ahg*)source;
    }

    /// <summary>
    /// The holder's first eight bytes hold a zz pointer. Null skips rev, so an empty holder is left
    /// alone. A non-null one gets the same rev call as DestroyZz.
    /// </summary>
    internal static unsafe void FreeArxBuffer(std.arx* holder) {
        std.zz* state = *(std.zz**)holder;
        if (state != null) {
            rev(state);
        }
    }

    /// <summary>
    /// Same reserve pattern as the auw and azr versions: rjj supplies the limit, rjh handles an
    /// oversized request, and rji performs the reservation.
    /// </summary>
    internal static unsafe void ReserveZzCapacity(std.zz* container, ulong _Newcapacity) {
        if (_Newcapacity > rjj(container)) {
            rjh();
        }
        rji(container, _Newcapacity);
    }

    /// <summary>
    /// Pointers take eight bytes each, so 5 elements release 40 bytes. FreeUlongArray uses the same
    /// eight-byte stride.
    /// </summary>
    internal static unsafe void FreeVoidPtrArray(std.ahg* allocator, void** _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 8ul);
    }

    internal static unsafe std.ahg* IdentityAhgPtrAlt(std.ahg* allocator) {
        return allocator;
    }

    internal static unsafe std.cyc* AsCycFromCxf(std.cxf* source) {
        return (std.cyc*)source;
    }

    internal static unsafe void FreeUlongArray(std.cyc* allocator, ulong* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 8ul);
    }

    /// <summary>
    /// Destroys through tlb and, when bit 0 of flags is set, deletes 368 bytes. DestroyIvionApi
    /// runs only the tlb step.
    /// </summary>
    internal static unsafe void* DestroyIvionApiWithFree(NavVis.Ivion.IvionApi* api, uint flags) {
        tlb(api);
        if ((flags & 1u) != 0u) {
            delete(api, 368ul);
        }
        return api;
    }

    internal static unsafe NavVis.Ivion.ImageInfo** IdentityImageInfoPtrPtr(NavVis.Ivion.ImageInfo** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// 2305843009213693951 is ulong.MaxValue divided by 8, and times 8 it gives
    /// 18446744073709551608. The count is read once through the pointer and that same value is both
    /// checked and multiplied.
    /// </summary>
    internal static unsafe void** AllocVoidPtrArray(std.ahg* _Al, ulong* _Count) {
        ulong count = *_Count;
        if (count > 2305843009213693951ul) {
            qag();
        }
        return (void**)qmd(count * 8ul);
    }

    internal static unsafe void** IdentityVoidPtrAlt(void** _Ptr) {
        return _Ptr;
    }

    internal static unsafe void** IdentityVoidPtrVal2(void** _Val) {
        return _Val;
    }

    internal static unsafe NavVis.Ivion.Dataset* IdentityDatasetPtrAlt(NavVis.Ivion.Dataset* _Ptr) {
        return _Ptr;
    }

    /// <summary>
    /// The Destroy*Element helpers run only the per-object teardown and ignore the allocator.
    /// Storage goes back through the matching Free*Array call with its per-element size.
    /// </summary>
    internal static unsafe void DestroyDatasetElement(std.ewf* allocator, NavVis.Ivion.Dataset* _Ptr) {
        rjp(_Ptr);
    }

    internal static unsafe NavVis.Ivion.ImageInfo* IdentityImageInfoPtrAlt(NavVis.Ivion.ImageInfo* _Ptr) {
        return _Ptr;
    }

    internal static unsafe void DestroyImageInfoElement(std.ewg* allocator, NavVis.Ivion.ImageInfo* _Ptr) {
        tkh(_Ptr);
    }

    internal static unsafe NavVis.Ivion.Site* IdentitySitePtrAlt(NavVis.Ivion.Site* _Ptr) {
        return _Ptr;
    }

    internal static unsafe void DestroySiteElement(std.ewh* allocator, NavVis.Ivion.Site* _Ptr) {
        rjs(_Ptr);
    }

    internal static unsafe NavVis.Ivion.SiteModelElement* IdentitySiteModelElementPtrAlt(NavVis.Ivion.SiteModelElement* _Ptr) {
        return _Ptr;
    }

    internal static unsafe void DestroySiteModelElementElement(std.ewi* allocator, NavVis.Ivion.SiteModelElement* _Ptr) {
        rju(_Ptr);
    }

    internal static unsafe Entwine.Attribute* IdentityAttributePtr(Entwine.Attribute* _Ptr) {
        return _Ptr;
    }

    internal static unsafe void DestroyAttributeElement(std.dex* allocator, Entwine.Attribute* _Ptr) {
        rkb(_Ptr);
    }

    internal static unsafe std.dex* IdentityDexPtr(std.dex* _Arg) {
        return _Arg;
    }

    internal static unsafe Entwine.Attribute** IdentityAttributePtrPtr(Entwine.Attribute** _Arg) {
        return _Arg;
    }

    internal static unsafe Entwine.Attribute* LoadAttributePtrIterator(Entwine.Attribute** _It) {
        return *_It;
    }

    internal static unsafe Entwine.Attribute* LoadAttributePtrSentinel(Entwine.Attribute** _Se) {
        return *_Se;
    }

    internal static unsafe void NoOpChronoMvLocation(std.chrono.mv* _Location) {
    }

    internal static unsafe std.xy* IdentityXyPtr(std.xy* _Arg) {
        return _Arg;
    }

    internal static unsafe Eigen.bud* IdentityBudPtr(Eigen.bud* _Arg) {
        return _Arg;
    }

    internal static unsafe std.chrono.mv* IdentityChronoMvPtr(std.chrono.mv* _Ptr) {
        return _Ptr;
    }

    internal static unsafe void NoOpAuf(std.SizedRecord81Size24* record) {
    }

    /// <summary>
    /// Count times 16 bytes, matching AllocContainerProxyArray for the same count.
    /// FreeContainerProxy is the count-1 case.
    /// </summary>
    internal static unsafe void FreeContainerProxyArray(std.agm* _Al, std._Container_proxy* _Ptr, ulong _Count) {
        qip(_Ptr, _Count * 16ul);
    }

    internal static unsafe std.ewg* AsEwgFromEvi(std.evi* source) {
        return (std.ewg*)source;
    }

    internal static unsafe std.ewf* AsEwfFromEvh(std.evh* source) {
        return (std.ewf*)source;
    }

    internal static unsafe std.ewh* AsEwhFromEvj(std.evj* source) {
        return (std.ewh*)source;
    }

    internal static unsafe std.ewi* AsEwiFromEvk(std.evk* source) {
        return (std.ewi*)source;
    }

    internal static unsafe std.dex* AsDexFromDeyAlt(std.dey* source) {
        return (std.dex*)source;
    }

    /// <summary>
    /// Zero-handle check as in FreeBcvBuffer, with reg as the release call.
    /// </summary>
    internal static unsafe void FreeDgiBuffer(std.dgi* holder) {
        ulong buffer = *(ulong*)holder;
        if (buffer != 0ul) {
            reg(buffer);
        }
    }

    /// <summary>
    /// Same reserve pattern again: rks supplies the limit, rkq handles an oversized request, and
    /// rkr performs the reservation.
    /// </summary>
    internal static unsafe void ReserveDeiCapacity(std.dei* container, ulong _Newcapacity) {
        if (_Newcapacity > rks(container)) {
            rkq();
        }
        rkr(container, _Newcapacity);
    }

    internal static unsafe std.apm* AsApmFromAvu(std.avu* source) {
        return (std.apm*)source;
    }
}
