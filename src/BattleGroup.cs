/*
 * Runs one side of a turn-based battle as a Unity component: up to five actor slots, plus a link
 * to the opposing group in matchGroup that most methods read. Init empties everything, and the
 * slots are then filled. Prepare copies the non-null slots into entryMembers, and SetGroupData
 * merges both sides and splits entryMembers into front and back rows by formation. Each turn,
 * EntryAttackMember queues the members able to act, and an attacker is taken from the head of that
 * queue. ActionToTargets then fills the shared target, targets, buffs and debuffs fields, which
 * ClearTargetData resets before the next action. The win or loss result comes from checking
 * whether either side's slots are all empty or dead, and Finish tears members down and empties the
 * lists while keeping the slots.
 */
using System.Linq;

public class BattleGroup : UnityEngine.MonoBehaviour {
	public TurnGroup groupType;
	public FormationType formation;
	public System.Collections.Generic.Queue<CActor> zombiQueue = new System.Collections.Generic.Queue<CActor>();
	[UnityEngine.HideInInspector]
	public CActor[] battleMembers = new CActor[5];
	[UnityEngine.HideInInspector]
	public System.Func<bool, System.Collections.IEnumerator> On_EndAttack;
	/// <summary>
	/// Per-action result lists. The Get*Targets methods only append, so ClearTargetData must run
	/// between actions or earlier targets carry over.
	/// </summary>
	protected System.Collections.Generic.List<CActor> targets = new System.Collections.Generic.List<CActor>();
	protected SkillItem useSkill;
	/// <summary>
	/// A target that is already set is kept by ActionToTargets and GetTargetInfo, so it persists
	/// until ClearTargetData or a provoke target replaces it.
	/// </summary>
	protected CActor attacker;
	protected CActor target;
	protected System.Collections.Generic.List<CActor> buffs = new System.Collections.Generic.List<CActor>();
	protected System.Collections.Generic.List<CActor> debuffs = new System.Collections.Generic.List<CActor>();
	public BattleGroup () {}
	/// <summary>
	/// Non-null slots of this group first, then those of matchGroup, rebuilt by
	/// EntryAllBattleMembers.
	/// </summary>
	public System.Collections.Generic.List<CActor> allBattleMembers = new System.Collections.Generic.List<CActor>();
	/// <summary>
	/// Own non-null slots in slot order as of Prepare. Dead members stay in this list, and callers
	/// filter them with IsValidBattleMember when they use it.
	/// </summary>
	public System.Collections.Generic.List<CActor> entryMembers = new System.Collections.Generic.List<CActor>();
	/// <summary>
	/// Front and back rows are a prefix/suffix split of entryMembers made by DivideFrontAndBack.
	/// Enemy targeting always tries a living front member first.
	/// </summary>
	public System.Collections.Generic.List<CActor> frontMembers = new System.Collections.Generic.List<CActor>();
	public System.Collections.Generic.List<CActor> backMembers = new System.Collections.Generic.List<CActor>();
	/// <summary>
	/// Members allowed to act this turn, with the next attacker at the head. GetMemberByOrder only
	/// peeks, and OnUseAttackMember or OnUseSkillMember remove entries.
	/// </summary>
	protected System.Collections.Generic.Queue<CActor> attackOrderQueue = new System.Collections.Generic.Queue<CActor>();
	/// <summary>
	/// Static, so one value is shared by every BattleGroup instance.
	/// </summary>
	public static bool BattleTimeOut = false;
	public int DieCount = 0;
	/// <summary>
	/// The single arrow-mark object created by ShowSelectedFlag. At most one is kept, because a new
	/// one destroys the old.
	/// </summary>
	protected UnityEngine.GameObject flagObj;
	/// <summary>
	/// Cleared by GetSelectedTarget once the member is dead.
	/// </summary>
	protected CActor selectedTarget;
	/// <summary>
	/// The member currently showing the turn indicator, switched by TurnOrderMark.
	/// </summary>
	protected CActor orderTarget;
	/// <summary>
	/// Reused buffer returned by GetTargetableList. Every call clears and refills this same
	/// instance, so a caller holding an earlier result sees it change.
	/// </summary>
	private System.Collections.Generic.List<CActor> targetableList = new System.Collections.Generic.List<CActor>();
	public bool autoBattle
	{
		get;
		set;
	}
	public bool isResult
	{
		get;
		set;
	}
	public BattleResult battleResult
	{
		get;
		set;
	}
	/// <summary>
	/// The opposing group. It must be assigned before SetGroupData, targeting, result checks or
	/// effect updates, since those dereference it without a null check.
	/// </summary>
	public BattleGroup matchGroup
	{
		get;
		set;
	}
	public virtual System.Collections.IEnumerator StartAttack () {
		yield return null;
	}
	public virtual System.Collections.IEnumerator AttackInOrder () {
		yield return null;
	}
	/// <summary>
	/// Resets the die counter, empties all member lists and the order queue, and nulls all five
	/// slots. The slots must be filled again before Prepare.
	/// </summary>
	public void Init ()
	{
		DieCount = 0;
		ClearMembers ();
		for (int i = 0; i < battleMembers.Length; i++) {
			battleMembers [i] = null;
		}
	}
	public void ResetFlag()
	{
		autoBattle = false;
		isResult = false;
		battleResult = BattleResult.None;
	}
	private void ClearMembers ()
	{
		allBattleMembers.Clear ();
		entryMembers.Clear ();
		frontMembers.Clear ();
		backMembers.Clear ();
		attackOrderQueue.Clear ();
	}
	/// <summary>
	/// Revives every filled slot for a new battle and appends it to entryMembers. Nothing is
	/// cleared first, so calling this twice without Init or Finish in between lists each member
	/// twice.
	/// </summary>
	public virtual void Prepare ()
	{
		ResetFlag ();
		for (int i = 0; i < battleMembers.Length; i++) {
			if (battleMembers [i] != null) {
				battleMembers [i].UpdateWhenOffscreen (true);
				battleMembers [i].HeadUpStatus (true);
				battleMembers [i].ShowIndicate (false);
				// Clearing IsDie here is what lets IsValidBattleMember accept members left dead by
				// an earlier battle.
				battleMembers [i].Status.IsDie = false;
				battleMembers [i].IsOut = false;
				battleMembers [i].ProvokeTarget = null;
				entryMembers.Add (battleMembers [i]);
			}
		}
	}
	/// <summary>
	/// Resets visuals, effects and passive data on every filled slot, then empties the member
	/// lists. Slots are kept, so the same members can be prepared again.
	/// </summary>
	public virtual void Finish (bool hide = true)
	{
		for (int i = 0; i < battleMembers.Length; i++) {
			if (battleMembers [i] != null) {
				battleMembers [i].DimmedSlot (true);
				battleMembers [i].UpdateWhenOffscreen (false);
				battleMembers [i].HeadUpStatus (false);
				battleMembers [i].ShowTargetMark (false, null);
				battleMembers [i].ShowIndicate (false);
				battleMembers [i].ResetColorEffect ();
				battleMembers [i].ActivateSkillEffect (false);
				battleMembers [i].ProvokeTarget = null;
				battleMembers [i].ClearStateEffects ();
				battleMembers [i].ClearPassiveSkillData ();
				if (hide) {
					// Respawns the member far below the scene so it is out of view without being
					// destroyed.
					battleMembers [i].StartSpawn (new UnityEngine.Vector3 (0f, -1000f, 0f));
				}
			}
		}
		ClearMembers ();
	}
	private void FrontAndBackTargets ()
	{
		// Picks how many entry members form the front row: Attack 1, Normal 2, Balance 3, Defence
		// 4. Any other formation value leaves both rows as they were.
		switch (formation) {
		case FormationType.Attack:
			DivideFrontAndBack (1, 4);
			break;
		case FormationType.Balance:
			DivideFrontAndBack (3, 2);
			break;
		case FormationType.Normal:
			DivideFrontAndBack (2, 3);
			break;
		case FormationType.Defence:
			DivideFrontAndBack (4, 1);
			break;
		}
	}
	/// <summary>
	/// Only fcount decides the split: the first fcount entries go to the front and the rest to the
	/// back. For example, Normal (2, 3) with four entry members gives two front and two back; with
	/// one entry member the back row is empty.
	/// </summary>
	private void DivideFrontAndBack (int fcount, int bcount)
	{
		frontMembers.Clear ();
		backMembers.Clear ();
		for (int i = 0; i < entryMembers.Count; i++) {
			if (i < fcount) {
				frontMembers.Add (entryMembers [i]);
			} else {
				backMembers.Add (entryMembers [i]);
			}
		}
		TELSAVAN.LogWarning ("GroupType = " + groupType);
		for (int j = 0; j < frontMembers.Count; j++) {
			TELSAVAN.LogWarning ("     @front = " + frontMembers [j].Status.NAME + " - " + frontMembers [j].Status.ID);
		}
		for (int k = 0; k < backMembers.Count; k++) {
			TELSAVAN.LogWarning ("     @back = " + backMembers [k].Status.NAME + " - " + backMembers [k].Status.ID);
		}
	}
	/// <summary>
	/// Merges both sides and splits the rows, then binds each living member to this group and its
	/// opponent. It needs matchGroup set and entryMembers filled by Prepare.
	/// </summary>
	public void SetGroupData ()
	{
		EntryAllBattleMembers ();
		SetBattleGroup ();
	}
	public void EntryAllBattleMembers ()
	{
		allBattleMembers.Clear ();
		for (int i = 0; i < battleMembers.Length; i++) {
			if (battleMembers [i] != null) {
				allBattleMembers.Add (battleMembers [i]);
			}
		}
		for (int j = 0; j < matchGroup.battleMembers.Length; j++) {
			if (matchGroup.battleMembers [j] != null) {
				allBattleMembers.Add (matchGroup.battleMembers [j]);
			}
		}

		// The row split reads entryMembers, not allBattleMembers, so only this group's own members
		// are divided here.
		FrontAndBackTargets ();
	}
	/// <summary>
	/// Hands each living member this group and the opposing group, so members can reach both sides.
	/// </summary>
	public void SetBattleGroup ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.SetBattleData (this, matchGroup);
			}
		}
	}
	/// <summary>
	/// This method and the per-member broadcasts below act only on non-null, non-dead slots; dead
	/// members receive nothing.
	/// </summary>
	public void StartBattle ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.BattleStart ();
				pActor.BattleStand ();
			}
		}
	}
	public void EndBattle ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.BattleEnd ();
			}
		}
	}
	public void StartTurn ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.TurnOnStart ();
			}
		}
	}
	public void EndTurn ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.TurnOnEnd ();
			}
		}
	}
	/// <summary>
	/// Central liveness rule: true only for a non-null member whose Status.IsDie is false.
	/// </summary>
	public bool IsValidBattleMember (CActor member)
	{
		if (member != null && !member.Status.IsDie) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Returns true when no slot holds a living member, including when every slot is empty.
	/// </summary>
	public bool IsDieOfAllBattleMembers ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				return false;
			}
		}
		return true;
	}
	public bool IsDieOfAllMatchMembers ()
	{
		CActor[] members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Returns true once every non-null enemy slot has IsOut set. On each call that finds a member
	/// not yet out, it starts that member's ZombiDie2 coroutine and returns false. Because
	/// WaitForEndTurn polls this every frame, it can start that coroutine on many frames.
	/// </summary>
	public bool IsOutOfAllMatchMembers ()
	{
		CActor[] members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor cActor = members [i];
			if (cActor != null && !cActor.IsOut) {
				base.StartCoroutine (matchGroup.battleMembers [i].ZombiDie2 ());
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// The turn's attack phase ends only when no living own member still has IsTurnPrgs set and no
	/// living enemy still has IsHitReaction set.
	/// </summary>
	public bool IsEndOfTurnAttack ()
	{
		if (IsEndAttackPlayerGroup () && IsEndReactionMatchGroup ()) {
			TELSAVAN.Log ("IsEndOfTurnAttack : true");
			return true;
		}
		return false;
	}
	public bool IsEndAttackPlayerGroup ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor) && pActor.IsTurnPrgs) {
				return false;
			}
		}
		return true;
	}
	public bool IsEndReactionMatchGroup ()
	{
		CActor[] members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor) && pActor.IsHitReaction) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// True when every living member reports IsAttackReady. An all-dead or empty group is ready at
	/// once.
	/// </summary>
	public bool WaitForAllReady ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor actor = members [i];
			if (IsValidBattleMember (actor) && !actor.IsAttackReady ()) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Same check as WaitForAllReady.
	/// </summary>
	public bool IsTurnReady ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor actor = members [i];
			if (IsValidBattleMember (actor) && !actor.IsAttackReady ()) {
				return false;
			}
		}
		return true;
	}
	public void GoToBattlePos ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.GoToBattlePos ();
			}
		}
	}
	protected void UpdateStatAmpEffects ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.StatAmp_OnEffect ();
			}
		}
	}
	/// <summary>
	/// Own living members get both the per-turn effect and the turn count. Living enemies get the
	/// per-turn effect only, so enemy effect counters are not advanced here.
	/// </summary>
	protected void UpdateStateEffects ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor cActor = members [i];
			if (IsValidBattleMember (cActor)) {
				cActor.StateEffect_OnTurnEffect ();
				cActor.StateEffect_OnTurnCount ();
			}
		}
		members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor cActor = members [i];
			if (IsValidBattleMember (cActor)) {
				cActor.StateEffect_OnTurnEffect ();
			}
		}
	}
	protected void UpdatePassiveEffects ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.PassiveEffect_OnTurnCount ();
			}
		}
	}
	/// <summary>
	/// Runs both the ally-death and enemy-death passive checks on every living member, whichever
	/// kind of death happened.
	/// </summary>
	public void CheckPassiveEffect ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor pActor = members [i];
			if (IsValidBattleMember (pActor)) {
				pActor.CheckPassiveCondition ("Ally_Die");
				pActor.CheckPassiveCondition ("Enemy_Die");
			}
		}
	}
	/// <summary>
	/// Advances skill turn counters for living members on both sides.
	/// </summary>
	protected void UpdateActionSkill ()
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor cActor = members [i];
			if (IsValidBattleMember (cActor)) {
				cActor.SkillTurnCount ();
			}
		}
		members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			CActor cActor = members [i];
			if (IsValidBattleMember (cActor)) {
				cActor.SkillTurnCount ();
			}
		}
	}
	/// <summary>
	/// Rebuilds the order queue from entryMembers in slot order and returns how many can act; 0
	/// means nobody acts this turn.
	/// </summary>
	protected int EntryAttackMember ()
	{
		attackOrderQueue.Clear ();
		System.Collections.Generic.List<CActor> list = new System.Collections.Generic.List<CActor> ();
		for (int i = 0; i < entryMembers.Count; i++) {
			if (IsValidBattleMember (entryMembers [i])) {
				// A living member whose state effect makes it pass the turn is left out of the
				// queue.
				if (!entryMembers [i].StateEffect_TurnPass ()) {
					list.Add (entryMembers [i]);
				}
			} else if (entryMembers [i] != null && !entryMembers [i].IsOut && !entryMembers [i].IsDieroad ()) {
				entryMembers [i].ZombiDie ();
			}
		}
		for (int j = 0; j < list.Count; j++) {
			attackOrderQueue.Enqueue (list [j]);
		}
		int count = attackOrderQueue.Count;
		string msg = string.Concat (new object[]
		{
			groupType.ToString (),
			" EntryMembers ( ",
			count,
			" ) = ",
			GetBattleMemberNames (list)
		});
		TELSAVAN.Log (msg);
		return count;
	}
	/// <summary>
	/// Joins names with a trailing separator, for example "A - B - ". An empty list gives an empty
	/// string.
	/// </summary>
	protected string GetBattleMemberNames (System.Collections.Generic.List<CActor> pMembers)
	{
		string text = string.Empty;
		for (int i = 0; i < pMembers.Count; i++) {
			text = text + pMembers [i].Status.NAME + " - ";
		}
		return text;
	}
	/// <summary>
	/// On total loss, marks this group Lose and the opponent Win. Only this group's isResult is
	/// set.
	/// </summary>
	protected bool IsEntryResultEnd ()
	{
		if (IsDieOfAllBattleMembers ()) {
			isResult = true;
			battleResult = BattleResult.Lose;
			matchGroup.battleResult = BattleResult.Win;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Mirror of IsEntryResultEnd: when every enemy slot is empty or dead, this group wins.
	/// </summary>
	protected bool IsBattleResultEnd ()
	{
		if (IsDieOfAllMatchMembers ()) {
			isResult = true;
			battleResult = BattleResult.Win;
			matchGroup.battleResult = BattleResult.Lose;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Must run before each new action, because ActionToTargets keeps an existing target and the
	/// target lists only grow.
	/// </summary>
	protected void ClearTargetData ()
	{
		useSkill = null;
		attacker = null;
		target = null;
		targets.Clear ();
		buffs.Clear ();
		debuffs.Clear ();
	}
	/// <summary>
	/// In step mode (BattleManager.IsTurnPrgs), waits frame by frame until IsTurnStep is raised,
	/// then lowers it, so each raise releases one waiting caller. Outside step mode it finishes at
	/// once.
	/// </summary>
	protected virtual System.Collections.IEnumerator WaitTurnPrgs ()
	{
		if (BattleManager.IsTurnPrgs) {
			while (true) {
				if (BattleManager.IsTurnStep) {
					BattleManager.IsTurnStep = false;
					break;
				}
				yield return null;
			}
		}
		yield break;
	}
	protected virtual System.Collections.IEnumerator WaitForTargets ()
	{
		yield return null;
	}
	/// <summary>
	/// Always returns true. The attacker is dequeued only when it yields a skill; if AutoUseSkill
	/// returns null, it stays at the head of the queue. An empty queue returns true with attacker
	/// null.
	/// </summary>
	protected virtual bool WaitForTarget_Auto ()
	{
		attacker = GetMemberByOrder ();
		if (attacker == null) {
			return true;
		}
		DisableTargetting ();
		useSkill = attacker.AutoUseSkill ();
		if (useSkill != null) {
			OnUseAttackMember ();
			// ActionToTargets sets the target field as a side effect, which is what the null check
			// below reads.
			CActor autoTargets = GetAutoTargets (useSkill, attacker);
			if (target == null) {
				TELSAVAN.LogError ("AutoTargett - target is null");
			}
			return true;
		}
		TELSAVAN.LogError ("AutoTargett - useSkill is null");
		return true;
	}
	protected virtual bool WaitForTarget_Manual ()
	{
		return true;
	}
	/// <summary>
	/// If this group has already won, it waits until every enemy has finished going out. Otherwise
	/// it waits for the attack and hit reactions to end. ClearEndTurn runs in both cases.
	/// </summary>
	protected virtual System.Collections.IEnumerator WaitForEndTurn ()
	{
		if (IsBattleResultEnd ()) {
			while (true) {
				if (IsOutOfAllMatchMembers ()) {
					break;
				}
				yield return null;
			}
		} else {
			while (true) {
				if (IsEndOfTurnAttack ()) {
					break;
				}
				yield return null;
			}
		}
		ClearEndTurn ();
		yield break;
	}
	protected virtual void ClearEndTurn ()
	{
	}
	/// <summary>
	/// Peeks without removing, so repeated calls return the same member until OnUseAttackMember
	/// dequeues it. Returns null on an empty queue.
	/// </summary>
	protected virtual CActor GetMemberByOrder ()
	{
		CActor result = null;
		if (attackOrderQueue.Count > 0) {
			result = attackOrderQueue.Peek ();
		} else {
			TELSAVAN.LogWarning ("attackOrderQueue Count == 0");
		}
		return result;
	}
	protected virtual void OnUseAttackMember ()
	{
		attackOrderQueue.Dequeue ();
	}
	/// <summary>
	/// Returns the first living entry member flagged as clicked, or null.
	/// </summary>
	protected virtual CActor GetSlotClickedMember ()
	{
		CActor result = null;
		for (int i = 0; i < entryMembers.Count; i++) {
			if (IsValidBattleMember (entryMembers [i]) && entryMembers [i].IsSlotClicked) {
				result = entryMembers [i];
				break;
			}
		}
		return result;
	}
	/// <summary>
	/// Rotates the whole queue once, dropping every occurrence of _actor and resetting its click
	/// flag, while the others keep their order. For example, A, B, C with B gives A, C.
	/// </summary>
	protected virtual void OnUseSkillMember (CActor _actor)
	{
		CActor cActor = null;
		int count = attackOrderQueue.Count;
		for (int i = 0; i < count; i++) {
			cActor = attackOrderQueue.Dequeue ();
			if (cActor == _actor) {
				cActor.IsSlotClicked = false;
			} else {
				attackOrderQueue.Enqueue (cActor);
			}
		}
	}
	/// <summary>
	/// Both the attacker and the skill must be present before targeting proceeds.
	/// </summary>
	protected bool CheckAttackInfo (CActor _attacker, SkillItem _useSkill)
	{
		if (_attacker == null) {
			TELSAVAN.LogError ("_attacker is null = ");
			return false;
		}
		if (_useSkill == null) {
			TELSAVAN.LogError ("pSkill is null = " + _attacker.Status.NAME);
			attacker.Print_SkillInfo ();
			return false;
		}
		return true;
	}
	/// <summary>
	/// The toast is shown only for action skills. Its direction comes from the attacker field's IFF
	/// value.
	/// </summary>
	protected void ShowSkillToast (SkillItem _useSkill)
	{
		if (_useSkill.IsAction) {
			UseSkillToast useSkillToast = (UseSkillToast)NGUIScene.GetPanel ("UseSkillToast");
			if (useSkillToast != null) {
				useSkillToast.SetSkillName (_useSkill.ActiveInfo.Name);
				useSkillToast.SetDirection (attacker.Status.IFF);
				useSkillToast.Show ();
			} else {
				TELSAVAN.Log ("UseSkillToast Panel is null!");
			}
		}
	}
	/// <summary>
	/// Ally targeting returns this group's entry members. Otherwise it returns the enemy's front
	/// row while any front member lives, else the enemy's back row. Only living members are copied
	/// into the shared buffer.
	/// </summary>
	protected System.Collections.Generic.List<CActor> GetTargetableList (IFFType targetType)
	{
		targetableList.Clear ();
		System.Collections.Generic.List<CActor> list = null;
		if (targetType == IFFType.Ally) {
			list = entryMembers;
		} else {
			switch (matchGroup.formation) {
			case FormationType.Attack:
				list = matchGroup.GetTargetableFrontOrBackList (1, 4);
				break;
			case FormationType.Balance:
				list = matchGroup.GetTargetableFrontOrBackList (3, 2);
				break;
			case FormationType.Normal:
				list = matchGroup.GetTargetableFrontOrBackList (2, 3);
				break;
			case FormationType.Defence:
				list = matchGroup.GetTargetableFrontOrBackList (4, 1);
				break;
			}
		}
		for (int i = 0; i < list.Count; i++) {
			if (IsValidBattleMember (list [i])) {
				targetableList.Add (list [i]);
			}
		}
		return targetableList;
	}
	/// <summary>
	/// Returns the row list itself, so the result may contain dead members and callers must filter
	/// them.
	/// </summary>
	public System.Collections.Generic.List<CActor> GetTargetableFrontOrBackList (int fcount, int bcount)
	{
		for (int i = 0; i < frontMembers.Count; i++) {
			if (IsValidBattleMember (frontMembers [i])) {
				return frontMembers;
			}
		}
		return backMembers;
	}
	/// <summary>
	/// An existing target wins. Otherwise the first attack target, then the first buff target, then
	/// the first debuff target is used. If all are empty, an error is logged and null is returned.
	/// </summary>
	protected CActor GetTargetInfo ()
	{
		if (target == null) {
			if (targets.Count >= 1) {
				target = targets [0];
			} else if (buffs.Count >= 1) {
				target = buffs [0];
			} else if (debuffs.Count >= 1) {
				target = debuffs [0];
			} else {
				TELSAVAN.LogError ("AutoTarget - target is null");
			}
		}
		return target;
	}
	protected virtual CActor GetAutoTargets (SkillItem _useSkill, CActor _attacker)
	{
		return ActionToTargets (_useSkill, _attacker);
	}
	protected virtual CActor GetManualTargets (SkillItem _useSkill, CActor _attacker)
	{
		return ActionToTargets (_useSkill, _attacker);
	}
	/// <summary>
	/// Target priority is the provoke target, then a preset target, then a random one. Attack
	/// targets are collected only when UseClass contains "Attack". Buff and debuff targets come
	/// from the skill's state effects in every case.
	/// </summary>
	private CActor ActionToTargets (SkillItem _useSkill, CActor _attacker)
	{
		if (!CheckAttackInfo (_attacker, _useSkill)) {
			return null;
		}
		ShowSkillToast (_useSkill);
		// Provocation overrides even a target that was already set.
		if (_attacker.ProvokeTarget != null) {
			target = _attacker.ProvokeTarget;
		}
		if (target == null) {
			target = GetRandomTarget (_useSkill, _attacker);
		}
		if (_useSkill.UseClass.Contains ("Attack")) {
			GetAttackTargets (_useSkill, _attacker, target, targets);
		}
		GetBuffTargets (_useSkill, _attacker, target, buffs);
		GetDebuffTargets (_useSkill, _attacker, target, debuffs);
		return GetTargetInfo ();
	}
	/// <summary>
	/// Picks the living enemy with the highest GetSynastry score from the attacker, searching the
	/// back row only when no front member lives.
	/// </summary>
	private CActor GetSynastryTarget (CActor _attacker)
	{
		System.Collections.Generic.List<CActor> list = (from m in matchGroup.frontMembers
		where m != null && !m.Status.IsDie
		orderby _attacker.GetSynastry (m) descending
		select m).ToList<CActor> ();
		if (list.Count == 0) {
			list = (from m in matchGroup.backMembers
			where m != null && !m.Status.IsDie
			orderby _attacker.GetSynastry (m) descending
			select m).ToList<CActor> ();
		}
		if (list.Count >= 1) {
			return list [0];
		}
		TELSAVAN.LogError ("target is null = " + _attacker.Status.NAME);
		return null;
	}
	/// <summary>
	/// A UseClass of exactly "Buff" picks a random living ally. Any other class picks a random
	/// living enemy from the front row, falling back to the back row. Ordering by fresh Guids
	/// shuffles the list.
	/// </summary>
	private CActor GetRandomTarget (SkillItem _useSkill, CActor _attacker)
	{
		System.Collections.Generic.List<CActor> list = null;
		if (_useSkill.UseClass == "Buff") {
			list = (from m in entryMembers
			where m != null && !m.Status.IsDie
			orderby System.Guid.NewGuid ()
			select m).ToList<CActor> ();
		} else {
			list = (from m in matchGroup.frontMembers
			where m != null && !m.Status.IsDie
			orderby System.Guid.NewGuid ()
			select m).ToList<CActor> ();
			if (list.Count == 0) {
				list = (from m in matchGroup.backMembers
				where m != null && !m.Status.IsDie
				orderby System.Guid.NewGuid ()
				select m).ToList<CActor> ();
			}
		}
		if (list.Count >= 1) {
			return list [0];
		}
		TELSAVAN.LogError ("target is null = " + _attacker.Status.NAME);
		return null;
	}
	/// <summary>
	/// Builds a window of useRange living members of the target's side, in entry order, that always ends at or contains
	/// the target. Members are queued until the target is reached. If too many are queued, the
	/// oldest are dropped so the target is last. If too few are queued, later members are appended
	/// after it. For example, with five living enemies A to E, target D and range 2, the result is
	/// C, D. With target A and range 3, the result is A, B, C. If the target is not a living entry
	/// member, every living member is returned, whatever the range.
	/// </summary>
	private System.Collections.Generic.Queue<CActor> GetTargetMembersInUseRange (int useRange, CActor _attacker, CActor _target)
	{
		System.Collections.Generic.Queue<CActor> queue = new System.Collections.Generic.Queue<CActor> ();
		// The window is taken from this group's side when the target is one of its entry members,
		// otherwise from the opponent's entry members.
		System.Collections.Generic.List<CActor> members = entryMembers.Contains (_target) ? entryMembers : matchGroup.entryMembers;
		for (int i = 0; i < members.Count; i++) {
			if (IsValidBattleMember (members [i])) {
				queue.Enqueue (members [i]);
				if (members [i] == _target) {
					if (queue.Count == useRange) {
						break;
					}
					if (queue.Count > useRange) {
						int excess = queue.Count - useRange;
						for (int j = 0; j < excess; j++) {
							queue.Dequeue ();
						}
						break;
					}
					if (queue.Count < useRange) {
						int next = i + 1;
						// The forward fill scans a fixed span of indices and skips dead ones
						// without looking further. For example, range 3 with the target at index 0
						// scans indices 1 and 2 only; if index 1 is dead, the result is two
						// members.
						int end = useRange - queue.Count + next;
						for (int k = next; k < end; k++) {
							if (k < members.Count && IsValidBattleMember (members [k])) {
								queue.Enqueue (members [k]);
							}
						}
						break;
					}
				}
			}
		}
		return queue;
	}
	/// <summary>
	/// Range 1 or less hits only the chosen target, which may be null. Range 5 or more hits every
	/// living enemy entry member. Ranges 2 to 4 use the window around the target.
	/// </summary>
	protected void GetAttackTargets (SkillItem _useSkill, CActor _attacker, CActor _target, System.Collections.Generic.List<CActor> targets)
	{
		if (_useSkill.UseRange <= 1) {
			targets.Add (_target);
		} else if (_useSkill.UseRange >= 5) {
			for (int i = 0; i < matchGroup.entryMembers.Count; i++) {
				if (IsValidBattleMember (matchGroup.entryMembers [i])) {
					targets.Add (matchGroup.entryMembers [i]);
				}
			}
		} else if (_useSkill.UseRange > 1 && _useSkill.UseRange < 5) {
			System.Collections.Generic.Queue<CActor> targetMembersInUseRange = GetTargetMembersInUseRange (_useSkill.UseRange, _attacker, _target);
			while (targetMembersInUseRange.Count > 0) {
				targets.Add (targetMembersInUseRange.Dequeue ());
			}
		}
	}
	/// <summary>
	/// Handles every state effect of Buff type in the skill, appending for each one. A skill with
	/// two buff effects can therefore list the same ally twice. Range 5 or more covers every living
	/// own member.
	/// </summary>
	protected void GetBuffTargets (SkillItem _useSkill, CActor _attacker, CActor _target, System.Collections.Generic.List<CActor> buffs)
	{
		foreach (ActiveStateEffectInfo effectInfo in _useSkill.ActiveInfo.StateEffectList) {
			StateEffectInfo data = StateEffectData.GetData (effectInfo.Id);
			if (data != null) {
				if (data.Type == "Buff") {
					if (effectInfo.Range <= 1) {
						buffs.Add (_target);
					} else if (effectInfo.Range >= 5) {
						for (int i = 0; i < entryMembers.Count; i++) {
							if (IsValidBattleMember (entryMembers [i])) {
								buffs.Add (entryMembers [i]);
							}
						}
					} else if (effectInfo.Range > 1 && effectInfo.Range <= 4) {
						if (data.Id == "Heal" || data.Id == "Cure") {
							System.Collections.Generic.List<CActor> list = (from m in entryMembers
							where m != null && !m.Status.IsDie
							orderby m.Status.AbsHP descending
							select m).ToList<CActor> ();
							for (int j = 0; j < effectInfo.Range; j++) {
								if (j < list.Count) {
									buffs.Add (list [j]);
								}
							}
						} else {
							System.Collections.Generic.Queue<CActor> targetMembersInUseRange = GetTargetMembersInUseRange (effectInfo.Range, _attacker, _target);
							while (targetMembersInUseRange.Count > 0) {
								buffs.Add (targetMembersInUseRange.Dequeue ());
							}
						}
					}
					// This checks the accumulated list, so it logs only when no earlier effect has
					// added anyone either.
					if (buffs.Count <= 0) {
						TELSAVAN.LogError ("buffs Count is 0 = " + data.Id);
					}
				}
			}
		}
	}
	/// <summary>
	/// Mirror of GetBuffTargets for Debuff effects, except that range 5 or more covers every living
	/// enemy entry member and there is no Heal/Cure special case.
	/// </summary>
	protected void GetDebuffTargets (SkillItem _useSkill, CActor _attacker, CActor _target, System.Collections.Generic.List<CActor> debuffs)
	{
		foreach (ActiveStateEffectInfo effectInfo in _useSkill.ActiveInfo.StateEffectList) {
			StateEffectInfo data = StateEffectData.GetData (effectInfo.Id);
			if (data != null) {
				if (data.Type == "Debuff") {
					if (effectInfo.Range <= 1) {
						debuffs.Add (_target);
					} else if (effectInfo.Range >= 5) {
						for (int i = 0; i < matchGroup.entryMembers.Count; i++) {
							if (IsValidBattleMember (matchGroup.entryMembers [i])) {
								debuffs.Add (matchGroup.entryMembers [i]);
							}
						}
					} else if (effectInfo.Range > 1 && effectInfo.Range < 5) {
						System.Collections.Generic.Queue<CActor> targetMembersInUseRange = GetTargetMembersInUseRange (effectInfo.Range, _attacker, _target);
						while (targetMembersInUseRange.Count > 0) {
							debuffs.Add (targetMembersInUseRange.Dequeue ());
						}
					}
					if (debuffs.Count <= 0) {
						TELSAVAN.LogError ("debuffs Count is 0 = " + data.Id);
					}
				}
			}
		}
	}
	/// <summary>
	/// Showing always replaces any earlier arrow with a fresh instance of the ArrowMark prefab
	/// pinned to selectedTarget. Hiding destroys it and clears the reference.
	/// </summary>
	protected void ShowSelectedFlag (bool active)
	{
		if (active) {
			if (flagObj) {
				UnityEngine.Object.Destroy (flagObj);
			}
			flagObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate (UnityEngine.Resources.Load ("Prefabs/ArrowMark"));
			TargetMark targetMark = flagObj.AddComponent<TargetMark> ();
			targetMark.SetTarget (selectedTarget, string.Empty, false);
		} else if (flagObj) {
			UnityEngine.Object.Destroy (flagObj);
			flagObj = null;
		}
	}
	/// <summary>
	/// Drops a dead selection and hides its arrow, so callers get either a living target or null.
	/// </summary>
	protected CActor GetSelectedTarget ()
	{
		if (selectedTarget == null) {
			return null;
		}
		if (selectedTarget.Status.IsDie) {
			ShowSelectedFlag (false);
			selectedTarget = null;
			return null;
		}
		return selectedTarget;
	}
	/// <summary>
	/// Showing affects only living members on both sides, while hiding affects every non-null slot,
	/// so dead members are hidden too.
	/// </summary>
	protected void ShowHUStatus (bool active)
	{
		CActor[] members = battleMembers;
		for (int i = 0; i < members.Length; i++) {
			if (active) {
				if (IsValidBattleMember (members [i])) {
					members [i].ShowHUStatus (true);
				}
			} else {
				if (members[i] != null) {
					members [i].ShowHUStatus (false);
				}
			}

		}
		members = matchGroup.battleMembers;
		for (int i = 0; i < members.Length; i++) {
			if (active) {
				if (IsValidBattleMember (members [i])) {
					members [i].ShowHUStatus (true);
				}
			} else {
				if (members[i] != null) {
					members [i].ShowHUStatus (false);	
				}
			}

		}
	}
	public CActor CurOrderMember ()
	{
		return orderTarget;
	}
	/// <summary>
	/// Moves the turn indicator: the previous holder is switched off only when the holder changes,
	/// and null clears it.
	/// </summary>
	protected void TurnOrderMark (CActor order)
	{
		if (orderTarget != null && orderTarget != order) {
			orderTarget.ShowIndicate (false);
		}
		orderTarget = order;
		if (orderTarget != null) {
			orderTarget.ShowIndicate (true);
		}
	}
	/// <summary>
	/// Marks the queue head, or clears the mark when the queue is empty.
	/// </summary>
	protected void TurnOrderMark ()
	{
		if (attackOrderQueue.Count > 0) {
			TurnOrderMark (attackOrderQueue.Peek ());
		} else {
			TurnOrderMark (null);
		}
	}
	/// <summary>
	/// Clears marks on all own entry members first, then marks tMembers. With active true and no
	/// list, nothing ends up marked.
	/// </summary>
	protected void Targeting_AllyMark (bool active, System.Collections.Generic.List<CActor> tMembers = null)
	{
		this.TargetMark (entryMembers, false);
		if (active) {
			this.TargetMark (tMembers, true);
		}
	}
	protected void Targeting_EnemyMark (bool active, System.Collections.Generic.List<CActor> tMembers = null)
	{
		this.TargetMark (matchGroup.entryMembers, false);
		if (active) {
			this.TargetMark (tMembers, true);
		}
	}
	protected void Targeting_AllyIndicate (bool active, System.Collections.Generic.List<CActor> tMembers = null)
	{
		Indicate (entryMembers, false);
		if (active) {
			Indicate (tMembers, true);
		}
	}
	protected void Targeting_EnemyIndicate (bool active, System.Collections.Generic.List<CActor> tMembers = null)
	{
		Indicate (matchGroup.entryMembers, false);
		if (active) {
			Indicate (tMembers, true);
		}
	}
	/// <summary>
	/// Each mark is given the current attacker field, so it should be set before marking.
	/// </summary>
	protected void TargetMark (System.Collections.Generic.List<CActor> members, bool show)
	{
		if (members == null) {
			return;
		}
		for (int i = 0; i < members.Count; i++) {
			if (members [i] != null) {
				members [i].ShowTargetMark (show, attacker);
			}
		}
	}
	protected void Indicate (System.Collections.Generic.List<CActor> members, bool show)
	{
		if (members == null) {
			return;
		}
		for (int i = 0; i < members.Count; i++) {
			if (members [i] != null) {
				members [i].ShowIndicate (show);
			}
		}
	}
	/// <summary>
	/// Defaults to all own entry members. Allies get marks and indicators, and enemies get neither.
	/// </summary>
	protected void ReadySkillTargetAlly (System.Collections.Generic.List<CActor> tMembers = null)
	{
		if (tMembers == null) {
			tMembers = entryMembers;
		}
		Targeting_AllyMark (true, tMembers);
		Targeting_AllyIndicate (true, tMembers);
		Targeting_EnemyMark (false);
		Targeting_EnemyIndicate (false);
	}
	/// <summary>
	/// Enemies get marks only, with indicators off on both sides.
	/// </summary>
	protected void ReadySkillTargetEnemy (System.Collections.Generic.List<CActor> tMembers = null)
	{
		if (tMembers == null) {
			tMembers = matchGroup.entryMembers;
		}
		Targeting_AllyMark (false);
		Targeting_AllyIndicate (false);
		Targeting_EnemyMark (true, tMembers);
		Targeting_EnemyIndicate (false);
	}
	/// <summary>
	/// Identical behaviour to ReadySkillTargetEnemy.
	/// </summary>
	protected void EnemyTargetting (System.Collections.Generic.List<CActor> tMembers = null)
	{
		if (tMembers == null) {
			tMembers = matchGroup.entryMembers;
		}
		Targeting_AllyMark (false);
		Targeting_AllyIndicate (false);
		Targeting_EnemyMark (true, tMembers);
		Targeting_EnemyIndicate (false);
	}
	protected void DisableTargetting ()
	{
		Targeting_AllyMark (false);
		Targeting_AllyIndicate (false);
		Targeting_EnemyMark (false);
		Targeting_EnemyIndicate (false);
	}
	/// <summary>
	/// Undims the attacker's slot and returns to enemy marking, defaulting to all enemy entry
	/// members.
	/// </summary>
	public void CancelActivateSlot (CActor _attacker, System.Collections.Generic.List<CActor> tMembers = null)
	{
		_attacker.DimmedSlot (false);
		EnemyTargetting (tMembers);
	}
	/// <summary>
	/// Counts real time since startup, so the delay ignores Time.timeScale, unlike WaitForSeconds.
	/// </summary>
	protected System.Collections.IEnumerator Wait (float time)
	{
		float current = UnityEngine.Time.realtimeSinceStartup;
		while (UnityEngine.Time.realtimeSinceStartup - current < time) {
			yield return null;
		}
		yield break;
	}
	protected UnityEngine.Coroutine WaitforRealSeconds (float time)
	{
		return base.StartCoroutine (this.Wait (time));
	}
	/// <summary>
	/// Every branch calls TurnOnActionStart, and the critical flag does not change behaviour.
	/// Action skills add a 0.15 background effect, and auto battle then waits 0.8 seconds of scaled
	/// game time.
	/// </summary>
	protected virtual System.Collections.IEnumerator SkillAction (CActor _attacker, SkillItem _useSkill)
	{
		if (_useSkill.IsAction && _attacker.IsCritical) {
			BackgroundEffect.EffectOnce (_attacker, 0.15f);
			_attacker.TurnOnActionStart ();
			if (autoBattle) {
				yield return new UnityEngine.WaitForSeconds (0.8f);
			}
		} else if (_useSkill.IsAction && !_attacker.IsCritical) {
			BackgroundEffect.EffectOnce (_attacker, 0.15f);
			_attacker.TurnOnActionStart ();
			if (autoBattle) {
				yield return new UnityEngine.WaitForSeconds (0.8f);
			}
		} else {
			_attacker.TurnOnActionStart ();
			if (autoBattle) {
				yield return new UnityEngine.WaitForSeconds (0.8f);
			}
		}
		yield break;
	}
}
