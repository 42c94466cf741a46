/*
 * Module1 collects small pointer-level helpers that copy, initialize, tear down and convert values
 * held through unmanaged pointers. Most copy-assign helpers either move one 8-byte word from other
 * into self or leave self as it is. A few hand the copy to a helper routine instead, and every one
 * of them returns self so results can be chained. Construct and Reset helpers view self as another
 * layout and pass it to one initializer or teardown routine, and several of them funnel through a
 * shared Reset helper. Delete helpers run a teardown routine first and free the block only when
 * bit 0 of flags is set, while the conversion helpers read components through accessor routines to
 * build CLI.Vector3 and System.Numerics.Matrix4x4 values.
 */
using Eigen;
using nlohmann;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

internal partial class Module1
{
	/// <summary>
	/// Copies exactly the first 8 bytes of other into self and returns self, so a caller can chain
	/// assignments the way a C++-style operator= allows. Any bytes past the first 8 in either value
	/// stay as they were. Neither pointer may be null, but self and other may be the same address,
	/// because a one-word copy onto itself changes nothing.
	/// </summary>
	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.cvq* CopyAssignJsonCvq(nlohmann.json_abi_v3_11_3.cvq* self, nlohmann.json_abi_v3_11_3.cvq* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	/// <summary>
	/// Same one-word copy as CopyAssignJsonCvq, typed for cyu. The 8-byte width comes from the long
	/// cast, not from the size of cyu.
	/// </summary>
	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dv.__l2.cyu* CopyAssignJsonCyu(nlohmann.json_abi_v3_11_3.dv.__l2.cyu* self, nlohmann.json_abi_v3_11_3.dv.__l2.cyu* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dw.__l2.cyt* CopyAssignJsonCyt(nlohmann.json_abi_v3_11_3.dw.__l2.cyt* self, nlohmann.json_abi_v3_11_3.dw.__l2.cyt* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dy.__l2.cyv* CopyAssignJsonCyv(nlohmann.json_abi_v3_11_3.dy.__l2.cyv* self, nlohmann.json_abi_v3_11_3.dy.__l2.cyv* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dz.__l2.cyw* CopyAssignJsonCyw(nlohmann.json_abi_v3_11_3.dz.__l2.cyw* self, nlohmann.json_abi_v3_11_3.dz.__l2.cyw* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.ea.__l2.cyx* CopyAssignJsonCyx(nlohmann.json_abi_v3_11_3.ea.__l2.cyx* self, nlohmann.json_abi_v3_11_3.ea.__l2.cyx* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	/// <summary>
	/// Another one-word copy; the dbq type sits under dx rather than under the namespace root, but
	/// the rule is the same: 8 bytes copied, self returned.
	/// </summary>
	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dx.__l2.dbq* CopyAssignJsonDbq(nlohmann.json_abi_v3_11_3.dx.__l2.dbq* self, nlohmann.json_abi_v3_11_3.dx.__l2.dbq* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dbj* CopyAssignJsonDbj(nlohmann.json_abi_v3_11_3.dbj* self, nlohmann.json_abi_v3_11_3.dbj* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.ed.__l2.dch* CopyAssignJsonDch(nlohmann.json_abi_v3_11_3.ed.__l2.dch* self, nlohmann.json_abi_v3_11_3.ed.__l2.dch* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dci* CopyAssignJsonDci(nlohmann.json_abi_v3_11_3.dci* self, nlohmann.json_abi_v3_11_3.dci* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.czk* CopyAssignJsonCzk(nlohmann.json_abi_v3_11_3.czk* self, nlohmann.json_abi_v3_11_3.czk* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.eb.__l2.dcr* CopyAssignJsonDcr(nlohmann.json_abi_v3_11_3.eb.__l2.dcr* self, nlohmann.json_abi_v3_11_3.eb.__l2.dcr* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	/// <summary>
	/// Reads nothing from other and writes nothing to self; it only returns self, so after a call
	/// the destination holds exactly what it held before.
	/// </summary>
	[SpecialName]
	internal static unsafe std.cyc* CopyAssignStdCyc(std.cyc* self, std.cyc* other)
	{
		return self;
	}

	/// <summary>
	/// Same one-word copy as the json helpers above; only the parameter list is laid out across
	/// lines.
	/// </summary>
	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.ef.__l2.cwx* CopyAssignJsonCwx(
		nlohmann.json_abi_v3_11_3.ef.__l2.cwx* self,
		nlohmann.json_abi_v3_11_3.ef.__l2.cwx* other
	)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe nlohmann.json_abi_v3_11_3.dgt* CopyAssignJsonDgt(nlohmann.json_abi_v3_11_3.dgt* self, nlohmann.json_abi_v3_11_3.dgt* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	/// <summary>
	/// Views the bnb storage as brv and lets pcz initialize it in place, then returns the same
	/// pointer so the caller can use the result of construction directly. No memory is allocated
	/// here, so self must already point at storage the caller owns.
	/// </summary>
	internal static unsafe Math.bnb* ConstructBnbFromBrv(Math.bnb* self)
	{
		pcz((Math.brv*)self);
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.ceu* CopyAssignCeu(Eigen.ceu* self, Eigen.ceu* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.bws* CopyAssignBws(Eigen.bws* self, Eigen.bws* other)
	{
		return self;
	}

	/// <summary>
	/// Hands the copy to tee after viewing both def values as dep, so the amount copied is decided
	/// by tee, not by a one-word cast. CopyAssignDefFromDep takes the same arguments but goes
	/// through abss instead.
	/// </summary>
	[SpecialName]
	internal static unsafe Math.def* CopyAssignDef(Math.def* self, Math.def* other)
	{
		tee((Eigen.dep*)self, (Eigen.dep*)other);
		return self;
	}

	[SpecialName]
	internal static unsafe std.dex* CopyAssignStdDex(std.dex* self, std.dex* other)
	{
		return self;
	}

	/// <summary>
	/// One 8-byte word from other into self, self returned; dno and dnp below copy nothing.
	/// </summary>
	[SpecialName]
	internal static unsafe Math.di.__l2.dla* CopyAssignDla(Math.di.__l2.dla* self, Math.di.__l2.dla* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe Math.di.__l2.dno* CopyAssignDno(Math.di.__l2.dno* self, Math.di.__l2.dno* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Math.di.__l2.dnp* CopyAssignDnp(Math.di.__l2.dnp* self, Math.di.__l2.dnp* other)
	{
		return self;
	}

	/// <summary>
	/// The Core copy helpers call their source rhs but keep the same rule: one 8-byte word moves
	/// from rhs to self and self is returned.
	/// </summary>
	[SpecialName]
	internal static unsafe Core.dli* CopyAssignCoreDli(Core.dli* self, Core.dli* rhs)
	{
		*(long*)self = *(long*)rhs;
		return self;
	}

	[SpecialName]
	internal static unsafe Core.dln* CopyAssignCoreDln(Core.dln* self, Core.dln* rhs)
	{
		*(long*)self = *(long*)rhs;
		return self;
	}

	[SpecialName]
	internal static unsafe Core.dlw* CopyAssignCoreDlw(Core.dlw* self, Core.dlw* rhs)
	{
		*(long*)self = *(long*)rhs;
		return self;
	}

	[SpecialName]
	internal static unsafe Core.dlx* CopyAssignCoreDlx(Core.dlx* self, Core.dlx* rhs)
	{
		*(long*)self = *(long*)rhs;
		return self;
	}

	[SpecialName]
	internal static unsafe Math.cx.__l2.dmz* CopyAssignDmz(Math.cx.__l2.dmz* self, Math.cx.__l2.dmz* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Math.cx.__l2.dov* CopyAssignDov(Math.cx.__l2.dov* self, Math.cx.__l2.dov* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Math.dk.__l2.dpv* CopyAssignDpv(Math.dk.__l2.dpv* self, Math.dk.__l2.dpv* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe std.dpz* CopyAssignStdDpz(std.dpz* self, std.dpz* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe std.dqc* CopyAssignStdDqc(std.dqc* self, std.dqc* other)
	{
		return self;
	}

	/// <summary>
	/// dnq and dnr get the one-word copy; the Eigen types that follow do not.
	/// </summary>
	[SpecialName]
	internal static unsafe Eigen.dnq* CopyAssignDnq(Eigen.dnq* self, Eigen.dnq* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.dnr* CopyAssignDnr(Eigen.dnr* self, Eigen.dnr* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	/// <summary>
	/// Like CopyAssignStdCyc, this returns self without reading other. The types drm, drn, drk,
	/// dnj, dnc and drl handled in this run are also built by the Construct helpers near the end of
	/// the class.
	/// </summary>
	[SpecialName]
	internal static unsafe Eigen.drm* CopyAssignDrm(Eigen.drm* self, Eigen.drm* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.drn* CopyAssignDrn(Eigen.drn* self, Eigen.drn* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.drk* CopyAssignDrk(Eigen.drk* self, Eigen.drk* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.dnj* CopyAssignDnj(Eigen.dnj* self, Eigen.dnj* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.dnc* CopyAssignDnc(Eigen.dnc* self, Eigen.dnc* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.drl* CopyAssignDrl(Eigen.drl* self, Eigen.drl* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.drs* CopyAssignDrs(Eigen.drs* self, Eigen.drs* other)
	{
		return self;
	}

	[SpecialName]
	internal static unsafe Eigen.drt* CopyAssignDrt(Eigen.drt* self, Eigen.drt* other)
	{
		return self;
	}

	/// <summary>
	/// Placement form of allocation: no memory is obtained, size is ignored, and the caller's
	/// buffer where comes back unchanged, so the object that follows is built in storage the caller
	/// already owns. The tag's type only selects this overload and its value is never read. If
	/// where is null, null is returned.
	/// </summary>
	internal static unsafe void* AllocatePlacement(ulong size, void* where, bs.__clr_placement_new_t tag)
	{
		return where;
	}

	/// <summary>
	/// Matching placement delete with an empty body. It frees nothing because the block came from
	/// the caller, and ownership of where stays with whoever passed it to AllocatePlacement.
	/// </summary>
	internal static unsafe void delete(void* _Block, void* _Where, bs.__clr_placement_new_t _UnUsed) {}

	/// <summary>
	/// Same placement rule as the bs overload. Only the tag type, bi, differs, which keeps the
	/// three allocate/delete pairs distinct for overload resolution.
	/// </summary>
	internal static unsafe void* AllocatePlacement(ulong size, void* where, bi.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static unsafe void delete(void* _Block, void* _Where, bi.__clr_placement_new_t _UnUsed) {}

	internal static unsafe void* AllocatePlacement(ulong size, void* where, ba.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static unsafe void delete(void* _Block, void* _Where, ba.__clr_placement_new_t _UnUsed) {}

	/// <summary>
	/// Views the raw block as chi and hands it to pic for in-place initialization. Nothing is
	/// returned, so the caller keeps using its own pointer.
	/// </summary>
	internal static unsafe void InitializeChi(Eigen.@internal.Block24Bytes19* self)
	{
		pic((Eigen.@internal.chi*)self);
	}

	internal static unsafe void InitializeChk(Eigen.@internal.Block24Bytes18* self)
	{
		pif((Eigen.@internal.chk*)self);
	}

	/// <summary>
	/// Builds chl by running the ccp initializer tcp on the same storage. ConstructChmFromCcp does
	/// the same for chm, so any change to tcp affects both types together.
	/// </summary>
	internal static unsafe Eigen.chl* ConstructChlFromCcp(Eigen.chl* self)
	{
		tcp((Eigen.ccp*)self);
		return self;
	}

	internal static unsafe Eigen.chm* ConstructChmFromCcp(Eigen.chm* self)
	{
		tcp((Eigen.ccp*)self);
		return self;
	}

	/// <summary>
	/// chn and cfi share tcq through a ccn view; cho and chp share tcr, and chq and chr share tct.
	/// </summary>
	internal static unsafe Eigen.chn* ConstructChnFromCcn(Eigen.chn* self)
	{
		tcq((Eigen.ccn*)self);
		return self;
	}

	internal static unsafe Eigen.cfi* ConstructCfiFromCcn(Eigen.cfi* self)
	{
		tcq((Eigen.ccn*)self);
		return self;
	}

	internal static unsafe Eigen.cho* ConstructChoFromCct(Eigen.cho* self)
	{
		tcr((Eigen.cct*)self);
		return self;
	}

	internal static unsafe Eigen.chp* ConstructChpFromCct(Eigen.chp* self)
	{
		tcr((Eigen.cct*)self);
		return self;
	}

	internal static unsafe Eigen.chq* ConstructChqFromCcs(Eigen.chq* self)
	{
		tct((Eigen.ccs*)self);
		return self;
	}

	internal static unsafe Eigen.chr* ConstructChrFromCcs(Eigen.chr* self)
	{
		tct((Eigen.ccs*)self);
		return self;
	}

	/// <summary>
	/// Passes cje, viewed as cjg, to pit. ResetCjf takes the same path, so both types rely on being
	/// readable as cjg.
	/// </summary>
	internal static unsafe void ResetCje(Eigen.@internal.cje* self)
	{
		pit((Eigen.@internal.cjg*)self);
	}

	internal static unsafe void ResetCjf(Eigen.@internal.cjf* self)
	{
		pit((Eigen.@internal.cjg*)self);
	}

	internal static unsafe void ResetCjh(Eigen.@internal.Block8Bytes07* self)
	{
		tcw((Eigen.@internal.ckz*)self);
	}

	/// <summary>
	/// Forwards to ResetCjk rather than calling tcv itself, so cji, cjj and clk all end in the
	/// single tcv call made there. Changing ResetCjk changes all three.
	/// </summary>
	internal static unsafe void ResetCji(Eigen.@internal.cji* self)
	{
		ResetCjk((Eigen.@internal.cjk*)self);
	}

	internal static unsafe void ResetCjj(Eigen.@internal.cjj* self)
	{
		ResetCjk((Eigen.@internal.cjk*)self);
	}

	/// <summary>
	/// Shared tail for ResetCji, ResetCjj and ResetClk: it views the value as cks and calls tcv.
	/// </summary>
	internal static unsafe void ResetCjk(Eigen.@internal.cjk* self)
	{
		tcv((Eigen.@internal.cks*)self);
	}

	internal static unsafe void ResetCjl(Eigen.@internal.Block24Bytes16* self)
	{
		pja((Eigen.@internal.cjm*)self);
	}

	/// <summary>
	/// cjn and cjo are initialized by tcy on a cfk view. The pairs that follow work the same way
	/// with tcz, tda and tdb, while cjv uses tdc on its own.
	/// </summary>
	internal static unsafe Eigen.cjn* ConstructCjnFromCfk(Eigen.cjn* self)
	{
		tcy((Eigen.cfk*)self);
		return self;
	}

	internal static unsafe Eigen.cjo* ConstructCjoFromCfk(Eigen.cjo* self)
	{
		tcy((Eigen.cfk*)self);
		return self;
	}

	internal static unsafe Eigen.cjp* ConstructCjpFromCfn(Eigen.cjp* self)
	{
		tcz((Eigen.cfn*)self);
		return self;
	}

	internal static unsafe Eigen.cjq* ConstructCjqFromCfn(Eigen.cjq* self)
	{
		tcz((Eigen.cfn*)self);
		return self;
	}

	internal static unsafe Eigen.cjr* ConstructCjrFromCfm(Eigen.cjr* self)
	{
		tda((Eigen.cfm*)self);
		return self;
	}

	internal static unsafe Eigen.cjs* ConstructCjsFromCfm(Eigen.cjs* self)
	{
		tda((Eigen.cfm*)self);
		return self;
	}

	internal static unsafe Eigen.cjt* ConstructCjtFromCfl(Eigen.cjt* self)
	{
		tdb((Eigen.cfl*)self);
		return self;
	}

	internal static unsafe Eigen.cju* ConstructCjuFromCfl(Eigen.cju* self)
	{
		tdb((Eigen.cfl*)self);
		return self;
	}

	internal static unsafe Eigen.cjv* ConstructCjvFromCfg(Eigen.cjv* self)
	{
		tdc((Eigen.cfg*)self);
		return self;
	}

	internal static unsafe void ResetCli(Eigen.@internal.Block32Bytes03* self)
	{
		pjn((Eigen.@internal.clj*)self);
	}

	internal static unsafe void ResetClk(Eigen.@internal.clk* self)
	{
		ResetCjk((Eigen.@internal.cjk*)self);
	}

	/// <summary>
	/// Two-step chain: ResetCll views its block as Block8Bytes03 and calls ResetClm, which calls
	/// tdf on the same address. Neither level does any other work.
	/// </summary>
	internal static unsafe void ResetCll(Eigen.@internal.Block8Bytes04* self)
	{
		ResetClm((Eigen.@internal.Block8Bytes03*)self);
	}

	internal static unsafe void ResetClm(Eigen.@internal.Block8Bytes03* self)
	{
		tdf((Eigen.@internal.cmt*)self);
	}

	/// <summary>
	/// cln and clo both go through ResetClp, which ends in tde.
	/// </summary>
	internal static unsafe void ResetCln(Eigen.@internal.cln* self)
	{
		ResetClp((Eigen.@internal.clp*)self);
	}

	internal static unsafe void ResetClo(Eigen.@internal.clo* self)
	{
		ResetClp((Eigen.@internal.clp*)self);
	}

	internal static unsafe void ResetClp(Eigen.@internal.clp* self)
	{
		tde((Eigen.@internal.cmq*)self);
	}

	/// <summary>
	/// ResetClq is also the target of ResetCsc further down, so clq and csc share the tdd call.
	/// </summary>
	internal static unsafe void ResetClq(Eigen.@internal.clq* self)
	{
		tdd((Eigen.@internal.cmn*)self);
	}

	internal static unsafe Eigen.clr* ConstructClrFromBwn(Eigen.clr* self)
	{
		tdh((Eigen.bwn*)self);
		return self;
	}

	internal static unsafe Eigen.buk* ConstructBukFromByy(Eigen.buk* self)
	{
		peq((Eigen.byy*)self);
		return self;
	}

	internal static unsafe void ResetCnh(Eigen.@internal.Block24Bytes14* self)
	{
		pjy((Eigen.@internal.cni*)self);
	}

	internal static unsafe void ResetCnj(Eigen.@internal.Block24Bytes13* self)
	{
		pkb((Eigen.@internal.cnk*)self);
	}

	/// <summary>
	/// Same two-step shape as ResetCll: ResetCnl forwards to ResetCnm, which calls tdi.
	/// </summary>
	internal static unsafe void ResetCnl(Eigen.@internal.Block8Bytes06* self)
	{
		ResetCnm((Eigen.@internal.Block8Bytes05*)self);
	}

	internal static unsafe void ResetCnm(Eigen.@internal.Block8Bytes05* self)
	{
		tdi((Eigen.@internal.con*)self);
	}

	internal static unsafe void ResetCow(Eigen.@internal.Block24Bytes05* self)
	{
		pkg((Eigen.@internal.cox*)self);
	}

	internal static unsafe void ResetCoy(Eigen.@internal.Block24Bytes08* self)
	{
		pkj((Eigen.@internal.coz*)self);
	}

	internal static unsafe Math.bmx* ConstructBmxFromBrw(Math.bmx* self)
	{
		pde((Math.brw*)self);
		return self;
	}

	internal static unsafe void ResetCqh(Eigen.@internal.Block24Bytes07* self)
	{
		pkm((Eigen.@internal.cqi*)self);
	}

	/// <summary>
	/// ResetCqj and ResetCrz start from different block types but both view them as cqk and call
	/// pkp, so the two share one reset path.
	/// </summary>
	internal static unsafe void ResetCqj(Eigen.@internal.Block24Bytes09* self)
	{
		pkp((Eigen.@internal.cqk*)self);
	}

	internal static unsafe void ResetCrx(Eigen.@internal.Block40Bytes03* self)
	{
		pks((Eigen.@internal.cry*)self);
	}

	internal static unsafe void ResetCrz(Eigen.@internal.Block24Bytes10* self)
	{
		pkp((Eigen.@internal.cqk*)self);
	}

	internal static unsafe void ResetCsa(Eigen.@internal.Block24Bytes21* self)
	{
		pkw((Eigen.@internal.csb*)self);
	}

	/// <summary>
	/// Forwards to ResetClq, so csc ends in the tdd call made there.
	/// </summary>
	internal static unsafe void ResetCsc(Eigen.@internal.csc* self)
	{
		ResetClq((Eigen.@internal.clq*)self);
	}

	/// <summary>
	/// csd, cse and csf are all built by tdr on a ctm view, even though cse lives in Eigen.internal
	/// and the other two do not.
	/// </summary>
	internal static unsafe Eigen.csd* ConstructCsdFromCtm(Eigen.csd* self)
	{
		tdr((Eigen.ctm*)self);
		return self;
	}

	internal static unsafe Eigen.@internal.cse* ConstructCseFromCtm(Eigen.@internal.cse* self)
	{
		tdr((Eigen.ctm*)self);
		return self;
	}

	internal static unsafe Eigen.csf* ConstructCsfFromCtm(Eigen.csf* self)
	{
		tdr((Eigen.ctm*)self);
		return self;
	}

	internal static unsafe void ResetCtn(Eigen.@internal.Block40Bytes11* self)
	{
		pld((Eigen.@internal.cto*)self);
	}

	internal static unsafe Eigen.ctp* ConstructCtpFromCqr(Eigen.ctp* self)
	{
		tdt((Eigen.cqr*)self);
		return self;
	}

	internal static unsafe Eigen.ctq* ConstructCtqFromCqr(Eigen.ctq* self)
	{
		tdt((Eigen.cqr*)self);
		return self;
	}

	/// <summary>
	/// Crosses from Math.ctt to Math.bmt before calling tai; the reset works on the bmt view of the
	/// same address.
	/// </summary>
	internal static unsafe void ResetCtt(Math.ctt* self)
	{
		tai((Math.bmt*)self);
	}

	internal static unsafe void ResetJsonDetailCuo(nlohmann.json_abi_v3_11_3.detail.cuo* self)
	{
		qeu((nlohmann.json_abi_v3_11_3.ul*)self);
	}

	/// <summary>
	/// cvg, cvh and cvi are all built by tdu on a cvy view.
	/// </summary>
	internal static unsafe Eigen.cvg* ConstructCvgFromCvy(Eigen.cvg* self)
	{
		tdu((Eigen.cvy*)self);
		return self;
	}

	internal static unsafe Eigen.@internal.cvh* ConstructCvhFromCvy(Eigen.@internal.cvh* self)
	{
		tdu((Eigen.cvy*)self);
		return self;
	}

	internal static unsafe Eigen.cvi* ConstructCviFromCvy(Eigen.cvi* self)
	{
		tdu((Eigen.cvy*)self);
		return self;
	}

	/// <summary>
	/// A Math type initialized through a std-namespace view: the brc storage is read as bnd and
	/// passed to szc.
	/// </summary>
	internal static unsafe Math.brc* ConstructBrcFromBnd(Math.brc* self)
	{
		szc((std.bnd*)self);
		return self;
	}

	internal static unsafe void ResetCvz(Eigen.@internal.Block40Bytes10* self)
	{
		plp((Eigen.@internal.cwa*)self);
	}

	/// <summary>
	/// cyi and cyj share the plw call through a cyk view; cyl/cym and czf/czg below pair up the
	/// same way with tdz and tea.
	/// </summary>
	internal static unsafe void ResetCyi(Eigen.@internal.cyi* self)
	{
		plw((Eigen.@internal.cyk*)self);
	}

	internal static unsafe void ResetCyj(Eigen.@internal.cyj* self)
	{
		plw((Eigen.@internal.cyk*)self);
	}

	internal static unsafe Eigen.cyl* ConstructCylFromCxo(Eigen.cyl* self)
	{
		tdz((Eigen.cxo*)self);
		return self;
	}

	internal static unsafe Eigen.cym* ConstructCymFromCxo(Eigen.cym* self)
	{
		tdz((Eigen.cxo*)self);
		return self;
	}

	internal static unsafe Eigen.czf* ConstructCzfFromCyb(Eigen.czf* self)
	{
		tea((Eigen.cyb*)self);
		return self;
	}

	internal static unsafe Eigen.czg* ConstructCzgFromCyb(Eigen.czg* self)
	{
		tea((Eigen.cyb*)self);
		return self;
	}

	internal static unsafe void ResetDav(Eigen.@internal.Block24Bytes06* self)
	{
		pmm((Eigen.@internal.daw*)self);
	}

	/// <summary>
	/// Forwards to ResetCjh, so dax ends in the same tcw call as that helper.
	/// </summary>
	internal static unsafe void ResetDax(Eigen.@internal.Block8Bytes08* self)
	{
		ResetCjh((Eigen.@internal.Block8Bytes07*)self);
	}

	internal static unsafe std.bmf* ConstructBmfFromBon(std.bmf* self)
	{
		szl((std.bon*)self);
		return self;
	}

	/// <summary>
	/// Copies the static field jzh into jzb. Later assignments to jzh are not seen by jzb unless
	/// this runs again.
	/// </summary>
	internal static void AssignJzbFromJzh()
	{
		jzb = jzh;
	}

	/// <summary>
	/// Same signature as CopyAssignDef, but the copy goes through abss instead of tee, so picking
	/// one over the other changes which helper does the work.
	/// </summary>
	internal static unsafe Math.def* CopyAssignDefFromDep(Math.def* self, Math.def* other)
	{
		abss((Eigen.dep*)self, (Eigen.dep*)other);
		return self;
	}

	/// <summary>
	/// Reads three components through accessor pointers: tef gives the value used as z, teg gives y
	/// and teh gives x, read in that order before the vector is built. For example, if tef, teg and
	/// teh point at 3, 2 and 1, the result is Vector3(1, 2, 3).
	/// </summary>
	internal static unsafe CLI.Vector3 ToVector3FromDef(Math.def* v)
	{
		double z = *tef(v);
		double y = *teg(v);
		double x = *teh(v);
		return new CLI.Vector3(x, y, z);
	}

	internal static unsafe Eigen.dfx* ConstructDfxFromDfs(Eigen.dfx* self)
	{
		tei((Eigen.dfs*)self);
		return self;
	}

	/// <summary>
	/// Runs rkc on the attribute, then frees its memory only when bit 0 of flags is set, passing
	/// 120 as the size; other flag bits are ignored. With flags 3, 3 &amp; 1 is 1 and the block is
	/// freed; with flags 2 it is only torn down. self is returned either way, but after a freeing
	/// call it no longer points at live memory.
	/// </summary>
	internal static unsafe void* DeleteEntwineAttribute(Entwine.Attribute* self, uint flags)
	{
		rkc(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 120ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// Forwards to ResetDgy, which calls tej; dgx and dgy share that one call.
	/// </summary>
	internal static unsafe void ResetDgx(Eigen.@internal.Block8Bytes13* self)
	{
		ResetDgy((Eigen.@internal.Block8Bytes27*)self);
	}

	internal static unsafe void ResetDgy(Eigen.@internal.Block8Bytes27* self)
	{
		tej((Eigen.@internal.dhd*)self);
	}

	/// <summary>
	/// Same destroy-then-maybe-free shape as DeleteEntwineAttribute, with sul as the teardown and
	/// 16 as the size. Teardown always runs before the free, so this method never touches the block
	/// after freeing it.
	/// </summary>
	internal static unsafe void* DeleteStdBht(std.bht* self, uint flags)
	{
		sul(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 16ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// Copies the static field kbf into kav, with the same one-time effect as AssignJzbFromJzh.
	/// </summary>
	internal static void AssignKavFromKbf()
	{
		kav = kbf;
	}

	/// <summary>
	/// Views the aal matrix as wo and reads its sixteen entries with tew(matrix, row, column),
	/// passing them to the Matrix4x4 constructor in row order, so entry (r, c) becomes field
	/// M(r+1)(c+1). For example, tew(matrix, 2, 3) becomes M34 and tew(matrix, 3, 0) becomes M41.
	/// Both indices run 0 to 3, and each result is dereferenced straight away.
	/// </summary>
	internal static unsafe System.Numerics.Matrix4x4 ToMatrix4x4FromAal(Eigen.aal* m)
	{
		Eigen.wo* matrix = (Eigen.wo*)m;
		return new System.Numerics.Matrix4x4(
			*tew(matrix, 0L, 0L), *tew(matrix, 0L, 1L), *tew(matrix, 0L, 2L), *tew(matrix, 0L, 3L),
			*tew(matrix, 1L, 0L), *tew(matrix, 1L, 1L), *tew(matrix, 1L, 2L), *tew(matrix, 1L, 3L),
			*tew(matrix, 2L, 0L), *tew(matrix, 2L, 1L), *tew(matrix, 2L, 2L), *tew(matrix, 2L, 3L),
			*tew(matrix, 3L, 0L), *tew(matrix, 3L, 1L), *tew(matrix, 3L, 2L), *tew(matrix, 3L, 3L));
	}

	internal static unsafe void ResetDjo(Math.djo* self)
	{
		tfj((Math.diy*)self);
	}

	/// <summary>
	/// Same z, y, x read order as ToVector3FromDef, but it first views bmv as bvs and uses tfp, tfq
	/// and tfr as the accessors. The values are then reordered so the vector is built as (x, y, z).
	/// </summary>
	internal static unsafe CLI.Vector3 ToVector3FromBmv(Eigen.bmv* v)
	{
		Eigen.bvs* vector = (Eigen.bvs*)v;
		double z = *tfp(vector);
		double y = *tfq(vector);
		double x = *tfr(vector);
		return new CLI.Vector3(x, y, z);
	}

	internal static unsafe void ResetAer(tf.aer* self)
	{
		tgb((tf.ala*)self);
	}

	/// <summary>
	/// Initializes dkh in place by passing tag and rotation unchanged to tgq, with self viewed as
	/// SizedRecord85Size52. ConstructDmiFromDol and ConstructDomFromDol do the same for dmi and
	/// dom, so all three share one construction path.
	/// </summary>
	internal static unsafe std.dkh* ConstructDkhFromDol(std.dkh* self, std.kj tag, Math.UnconstraintRotation* rotation)
	{
		tgq((std.SizedRecord85Size52*)self, tag, rotation);
		return self;
	}

	/// <summary>
	/// Translation counterpart of ConstructDkhFromDol: tgr receives the SizedRecord86Size52 view,
	/// the tag and the translation, and dmj and don use the same call.
	/// </summary>
	internal static unsafe std.dki* ConstructDkiFromDog(std.dki* self, std.kj tag, Math.UnconstraintTranslation* translation)
	{
		tgr((std.SizedRecord86Size52*)self, tag, translation);
		return self;
	}

	/// <summary>
	/// Tears down with tfn and frees with size 24 only when bit 0 of flags is set; DeleteStdDiw
	/// does the same with tfo.
	/// </summary>
	internal static unsafe void* DeleteStdDix(std.dix* self, uint flags)
	{
		tfn(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 24ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteStdDiw(std.diw* self, uint flags)
	{
		tfo(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 24ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// Passes first and second unchanged to tge with self viewed as aqw. xa and xc are built by the
	/// same call, so whatever tge requires of its arguments applies to both.
	/// </summary>
	internal static unsafe std.xa* ConstructXaFromAqw(std.xa* self, std.agf* first, std.amz* second)
	{
		tge((std.aqw*)self, first, second);
		return self;
	}

	internal static unsafe std.xc* ConstructXcFromAqw(std.xc* self, std.agf* first, std.amz* second)
	{
		tge((std.aqw*)self, first, second);
		return self;
	}

	/// <summary>
	/// Each Node delete helper calls its own teardown (tfs here) and frees only when bit 0 of flags
	/// is set. The size passed is 64 for Static, Runtime, NonpreemptiveRuntime, Condition and
	/// MultiCondition, 72 for Async, 80 for DependentAsync and 88 for Subflow.
	/// </summary>
	internal static unsafe void* DeleteNodeStatic(tf.Node.Static* self, uint flags)
	{
		tfs(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeRuntime(tf.Node.Runtime* self, uint flags)
	{
		tft(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeNonpreemptiveRuntime(tf.Node.NonpreemptiveRuntime* self, uint flags)
	{
		tfv(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// Differs from the other Node helpers only in its teardown routine tfw and in passing 88 as
	/// the size.
	/// </summary>
	internal static unsafe void* DeleteNodeSubflow(tf.Node.Subflow* self, uint flags)
	{
		tfw(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 88ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeCondition(tf.Node.Condition* self, uint flags)
	{
		tfx(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeMultiCondition(tf.Node.MultiCondition* self, uint flags)
	{
		tfy(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeAsync(tf.Node.Async* self, uint flags)
	{
		tfz(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 72ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteNodeDependentAsync(tf.Node.DependentAsync* self, uint flags)
	{
		tga(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 80ul);
		}
		return (void*)self;
	}

	internal static unsafe std.dmi* ConstructDmiFromDol(std.dmi* self, std.kj tag, Math.UnconstraintRotation* rotation)
	{
		tgq((std.SizedRecord85Size52*)self, tag, rotation);
		return self;
	}

	internal static unsafe std.dmj* ConstructDmjFromDog(std.dmj* self, std.kj tag, Math.UnconstraintTranslation* translation)
	{
		tgr((std.SizedRecord86Size52*)self, tag, translation);
		return self;
	}

	/// <summary>
	/// Returns self untouched; no field of aln is read or written.
	/// </summary>
	internal static unsafe std.aln* PassThroughAln(std.aln* self)
	{
		return self;
	}

	/// <summary>
	/// Views both bmm values as bmv and lets abso do the copy, so how much is copied is up to abso.
	/// </summary>
	internal static unsafe Math.bmm* CopyAssignBmmFromBmv(Math.bmm* self, Math.bmm* other)
	{
		abso((Eigen.bmv*)self, (Eigen.bmv*)other);
		return self;
	}

	internal static unsafe std.dom* ConstructDomFromDol(std.dom* self, std.kj tag, Math.UnconstraintRotation* rotation)
	{
		tgq((std.SizedRecord85Size52*)self, tag, rotation);
		return self;
	}

	internal static unsafe std.don* ConstructDonFromDog(std.don* self, std.kj tag, Math.UnconstraintTranslation* translation)
	{
		tgr((std.SizedRecord86Size52*)self, tag, translation);
		return self;
	}

	internal static unsafe Eigen.dns* ConstructDnsFromDms(Eigen.dns* self)
	{
		tgn((Eigen.dms*)self);
		return self;
	}

	/// <summary>
	/// Same shape as DeleteStdBht with tfl as the teardown and 16 as the size.
	/// </summary>
	internal static unsafe void* DeleteStdWe(std.we* self, uint flags)
	{
		tfl(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 16ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// dqz, dra and drb are all built by tgi on a dow view. The groups that follow share tgj (dng),
	/// tgk (dnh), tgl (dmx) and tgm (dsp) in the same way.
	/// </summary>
	internal static unsafe Eigen.dqz* ConstructDqzFromDow(Eigen.dqz* self)
	{
		tgi((Eigen.dow*)self);
		return self;
	}

	internal static unsafe Eigen.@internal.dra* ConstructDraFromDow(Eigen.@internal.dra* self)
	{
		tgi((Eigen.dow*)self);
		return self;
	}

	internal static unsafe Eigen.drb* ConstructDrbFromDow(Eigen.drb* self)
	{
		tgi((Eigen.dow*)self);
		return self;
	}

	internal static unsafe Eigen.drc* ConstructDrcFromDng(Eigen.drc* self)
	{
		tgj((Eigen.dng*)self);
		return self;
	}

	internal static unsafe Eigen.drd* ConstructDrdFromDng(Eigen.drd* self)
	{
		tgj((Eigen.dng*)self);
		return self;
	}

	internal static unsafe Eigen.dre* ConstructDreFromDnh(Eigen.dre* self)
	{
		tgk((Eigen.dnh*)self);
		return self;
	}

	internal static unsafe Eigen.@internal.drf* ConstructDrfFromDnh(Eigen.@internal.drf* self)
	{
		tgk((Eigen.dnh*)self);
		return self;
	}

	internal static unsafe Eigen.dnf* ConstructDnfFromDnh(Eigen.dnf* self)
	{
		tgk((Eigen.dnh*)self);
		return self;
	}

	internal static unsafe Eigen.drg* ConstructDrgFromDmx(Eigen.drg* self)
	{
		tgl((Eigen.dmx*)self);
		return self;
	}

	internal static unsafe Eigen.@internal.drh* ConstructDrhFromDmx(Eigen.@internal.drh* self)
	{
		tgl((Eigen.dmx*)self);
		return self;
	}

	internal static unsafe Eigen.dri* ConstructDriFromDmx(Eigen.dri* self)
	{
		tgl((Eigen.dmx*)self);
		return self;
	}

	internal static unsafe Eigen.drj* ConstructDrjFromDsp(Eigen.drj* self)
	{
		tgm((Eigen.dsp*)self);
		return self;
	}

	internal static unsafe Eigen.dmu* ConstructDmuFromDsp(Eigen.dmu* self)
	{
		tgm((Eigen.dsp*)self);
		return self;
	}

	/// <summary>
	/// drk and drl are initialized by pri on a dny view. The earlier CopyAssignDrk and
	/// CopyAssignDrl leave these same types unchanged, so state set here is not carried over by
	/// those copy helpers.
	/// </summary>
	internal static unsafe Eigen.drk* ConstructDrkFromDny(Eigen.drk* self)
	{
		pri((Eigen.dny*)self);
		return self;
	}

	internal static unsafe Eigen.drl* ConstructDrlFromDny(Eigen.drl* self)
	{
		pri((Eigen.dny*)self);
		return self;
	}

	/// <summary>
	/// drm and dnj are built by prf on a drs view, and drn and dnc by prg on a drt view below.
	/// </summary>
	internal static unsafe Eigen.drm* ConstructDrmFromDrs(Eigen.drm* self)
	{
		prf((Eigen.drs*)self);
		return self;
	}

	internal static unsafe Eigen.dnj* ConstructDnjFromDrs(Eigen.dnj* self)
	{
		prf((Eigen.drs*)self);
		return self;
	}

	internal static unsafe Eigen.drn* ConstructDrnFromDrt(Eigen.drn* self)
	{
		prg((Eigen.drt*)self);
		return self;
	}

	internal static unsafe Eigen.dnc* ConstructDncFromDrt(Eigen.dnc* self)
	{
		prg((Eigen.drt*)self);
		return self;
	}

	/// <summary>
	/// The three std delete helpers here all pass 64 as the size but each has its own teardown: stu
	/// for pr, tfu for sf and tgg for sg.
	/// </summary>
	internal static unsafe void* DeleteStdPr(std.pr* self, uint flags)
	{
		stu(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteStdSf(std.sf* self, uint flags)
	{
		tfu(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static unsafe void* DeleteStdSg(std.sg* self, uint flags)
	{
		tgg(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 64ul);
		}
		return (void*)self;
	}
}
