/*
 * Fixed catalogue of player animator states. Each entry is a shared read-only instance holding one
 * state name. Instances are created once in static fields, so they can be passed and compared by
 * reference instead of repeating name strings. The second constructor argument groups entries in
 * steps of 100: idle, walk, swim, get-up, action, turn, Otto, sitting, an 800 block of item and
 * event moves, and bed.
 */
using UnityEngine;
using System;

/**************************************************
 * プレイヤーのアニメーション一覧
 **************************************************/
public class PlayerAnim
{
	//
	// アニメーションのステート名
	// (Playerのオブジェクト名と同一)
	//
	public readonly string state_name;

	public PlayerAnim(string _name, int _id)
	{
		state_name = _name;
	}


	/// <summary>
	/// Idle set: plain, carrying an item, carrying one on the head, and grabbing. The grabbing
	/// state is named Player_PushIdle rather than following the Idle pattern.
	/// </summary>
	public static readonly PlayerAnim Idle = new PlayerAnim("Player_Idle", 0);
	public static readonly PlayerAnim IdleItem = new PlayerAnim("Player_IdleItem", 10);
	public static readonly PlayerAnim IdleItemHead = new PlayerAnim("Player_IdleItemHead", 20);
	public static readonly PlayerAnim IdleGrab = new PlayerAnim("Player_PushIdle", 30);

	/// <summary>
	/// The walk set follows the idle set in the same order; its grabbing variant maps to the state
	/// Player_Push.
	/// </summary>
	public static readonly PlayerAnim Walk = new PlayerAnim("Player_Walk", 100);
	public static readonly PlayerAnim WalkItem = new PlayerAnim("Player_WalkItem", 110);
	public static readonly PlayerAnim WalkItemHead = new PlayerAnim("Player_WalkItemHead", 120);
	public static readonly PlayerAnim WalkGrab = new PlayerAnim("Player_Push", 130);

	/// <summary>
	/// Swimming has separate moving and idle states.
	/// </summary>
	public static readonly PlayerAnim Swim = new PlayerAnim("Player_Swim", 200);
	public static readonly PlayerAnim SwimIdle = new PlayerAnim("Player_SwimIdle", 210);

	public static readonly PlayerAnim GetUp = new PlayerAnim("Player_GetUp", 300);

	/// <summary>
	/// Action has head and front variants, as turning does below.
	/// </summary>
	public static readonly PlayerAnim Action = new PlayerAnim("Player_Action", 400);
	public static readonly PlayerAnim ActionHead = new PlayerAnim("Player_ActionHead", 410);
	public static readonly PlayerAnim ActionFront = new PlayerAnim("Player_ActionFront", 420);

	public static readonly PlayerAnim Turn = new PlayerAnim("Player_Turn", 500);
	public static readonly PlayerAnim TurnFront = new PlayerAnim("Player_TurnFront", 510);

	public static readonly PlayerAnim Otto = new PlayerAnim("Player_Otto", 600);

	public static readonly PlayerAnim Sitting = new PlayerAnim("Player_Sitting", 700);

	/// <summary>
	/// Item and event moves, numbered 800 to 930 in steps of 10; new entries in this block should
	/// keep the state name equal to the Animator state.
	/// </summary>
	public static readonly PlayerAnim HitItem = new PlayerAnim("Player_HitItem", 800);
	public static readonly PlayerAnim SwingDown = new PlayerAnim("Player_SwingDown", 810);
	public static readonly PlayerAnim UseTerminal = new PlayerAnim("Player_UseTerminal", 820);
	public static readonly PlayerAnim GetDown = new PlayerAnim("Player_GetDown", 830);
	public static readonly PlayerAnim Back = new PlayerAnim("Player_Back", 840);
	public static readonly PlayerAnim HoldItem = new PlayerAnim("Player_HoldItem", 850);
	public static readonly PlayerAnim UnHoldItem = new PlayerAnim("Player_UnHoldItem", 860);
	public static readonly PlayerAnim FallOver = new PlayerAnim("Player_FallOver", 870);
	public static readonly PlayerAnim CloseEyes = new PlayerAnim("Player_CloseEyes", 880);
	public static readonly PlayerAnim PullDownItem = new PlayerAnim("Player_PullDownItem", 890);
	public static readonly PlayerAnim Sleep = new PlayerAnim("Player_Sleep", 900);
	public static readonly PlayerAnim FallOverSlow = new PlayerAnim("Player_FallOverSlow", 910);
	public static readonly PlayerAnim TakeOutItem = new PlayerAnim("Player_TakeOutItem", 920);
	public static readonly PlayerAnim ActionItem = new PlayerAnim("Player_ActionItem", 930);

	/// <summary>
	/// Bed sequence states, numbered from 1000.
	/// </summary>
	public static readonly PlayerAnim GotoBed = new PlayerAnim("Player_GotoBed", 1000);
	public static readonly PlayerAnim GotoSleep = new PlayerAnim("Player_GotoSleep", 1010);
	public static readonly PlayerAnim ActionInBed = new PlayerAnim("Player_ActionInBed", 1020);

}
/** PlayerAnim **/
