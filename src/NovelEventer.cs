/*
 * Runs the game-side commands of a novel script in a Unity scene. GetCallbacks maps each command
 * name to an async handler, and each handler takes that command's attributes as a string
 * dictionary. Handlers read their parameters from the dictionary and look up scene objects by name
 * through GetNovelObj. They then drive the camera, stills, talkers, characters, gates, stage
 * areas, lamps and BGM. A handler that awaits holds the script until its work ends. LoadNovel
 * records the camera's target before the base load so that a later focus on "non" can return to
 * it.
 */
using Kuu.Core.NovelEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;

public class NovelEventer : NovelEventerBase
	{
	/// <summary>
	/// Objects outside this eventer's hierarchy that scripts can name. GetNovelObj searches them
	/// after the direct children, and "ghost" picks the first entry carrying a GhostBase.
	/// OnDrawGizmos draws a line to each non-null entry.
	/// </summary>
	public	Transform[]						mRefNovelObjs;
	/// <summary>
	/// Faded out and then deactivated by OpenWipe_Ie; OpenWipe_Ie is the only code shown here that
	/// uses it.
	/// </summary>
	protected	KuiComponent					mBlackPanel;
	/// <summary>
	/// Set in LoadNovel from the camera poser's current target. DoCameraFocus follows it again when
	/// obj is "non".
	/// </summary>
	private	ICameraTarget					mInitialCameraTarget;

	private void Start()
		{
		Global.gi();
		// Enumerating a Transform visits only its direct children, so each object placed directly
		// under the eventer starts inactive. DoAppear re-enables plain objects with
		// SetActive(true). GetNovelObj can still find these objects because Transform.Find also
		// returns inactive children.
		foreach(Transform t in this.transform)
			{
			t.gameObject.SetActive(false);
			}
		}

	/// <summary>
	/// Builds a fresh table on every call. Dictionary.Add throws on a repeated key, so each command
	/// name may appear only once. The keys are the lowercase names used in the script.
	/// </summary>
	override public Dictionary<string,NovelEventCallback>	GetCallbacks()
		{
		Dictionary<string,NovelEventCallback>	callbacks = new Dictionary<string,NovelEventCallback>();
		//オブジェクト関連--
		callbacks.Add("focus",						DoCameraFocus);
		callbacks.Add("camskiplerp",				DoCameraSkipLerp);
		callbacks.Add("camlookhere",				DoCamLookHere);
		callbacks.Add("effect",						DoEffect);
		callbacks.Add("wipe",						DoWipe);
		callbacks.Add("showstillnow",				DoShowStillNow);
		callbacks.Add("showstill",					DoShowStill);
		callbacks.Add("hidestill",					DoHideStill);
		callbacks.Add("closecinemaband",			DoCloseCinemaBand);
		callbacks.Add("clearlevel",					DoClearLevel);
		callbacks.Add("changearea",					DoChangeArea);
		callbacks.Add("showarea",					DoShowArea);
		callbacks.Add("appear",						DoAppear);
		callbacks.Add("disappear",					DoDisappear);
		callbacks.Add("opengate",					DoOpenGate);
		callbacks.Add("closegate",					DoCloseGate);
		callbacks.Add("changetrainback",			DoChangeTrainBack);
		callbacks.Add("showrailbridge",				DoShowRailBridge);
		callbacks.Add("arrivaltrain",				DoArrivalTrain);
		callbacks.Add("startballcoaster",			DoStartBallCoaster);
		callbacks.Add("deadfireworks",				DoDeadFireworks);
		callbacks.Add("discardholdobj",				DoDiscardHoldObj);
		callbacks.Add("holdobj",					DoHoldObj);
		callbacks.Add("spacesuitphoto",				DoSpacesuitPhoto);
		callbacks.Add("changeskinnormal",			DoChangeSkinToNormal);
		callbacks.Add("changeskinghost",			DoChangeSkinToGhost);
		callbacks.Add("appearsetqte3",				DoAppearSetQte3);
		callbacks.Add("changearealivingtomoon",		DoChangeAreaLivingToMoon);
		callbacks.Add("changeareamoontoliving",		DoChangeAreaMoonToLiving);
		callbacks.Add("changeareameetingmoveguide",	DoChangeAreaMeetingMoveGuide);
		callbacks.Add("dustareacleanall",			DoDustAreaCleanAll);
		callbacks.Add("lampshow",					DoLampShow);
		callbacks.Add("lamphide",					DoLampHide);
		callbacks.Add("changedramalampcolor",		DoChangeDramaLampColor);
		callbacks.Add("hidetwinkleall",				DoHideTwinkleAll);
		callbacks.Add("toggleroomlampswitch",		DoToggleRoomLampSwitch);
		callbacks.Add("warp",						DoWarp);
		callbacks.Add("warpy",						DoWarpY);
		callbacks.Add("moveto",						DoMoveTo);
		callbacks.Add("initpath",					DoInitPath);
		callbacks.Add("movepath",					DoMovePath);
		callbacks.Add("look",						DoLook);
		callbacks.Add("inittalker",					DoInitTalker);
		callbacks.Add("setballoonrow",				DoSetBalloonRow);
		callbacks.Add("changetalker",				DoChangeTalker);
		callbacks.Add("anim",						DoPlayAnim);
		callbacks.Add("changeskin",					DoChangeSkin);
		callbacks.Add("clearskin",					DoClearSkin);
		callbacks.Add("vanishghost",				DoVanishGhost);
		callbacks.Add("vanishcake",					DoVanishCake);
		callbacks.Add("fadeoutbgm",					DoFadeoutBgm);
		callbacks.Add("playbgmwithfadeout",			DoPlayBgmWithFadeout);
		callbacks.Add("playbgmwithfadein",			DoPlayBgmWithFadein);
		callbacks.Add("changebgmvolume",			DoChangeBgmVolume);
		//--
		return callbacks;
		}

#region イベント番長
	/// <summary>
	/// Needs no cleanup when the script ends or is suspended, so it completes at once.
	/// </summary>
	override public UniTask	OnEndOrSuspend()
		{
		return UniTask.CompletedTask;
		}
	/// <summary>
	/// Passes the id of the ended sub-process to GameScene. GameScene can then release whatever it
	/// holds for that process, such as its talk view.
	/// </summary>
	override public UniTask OnSubProcessEnd(string process_id)
		{
		SingletonMonoBehaviour<GameScene>.Instance.OnNovelSubProcessKilled(process_id);
		return UniTask.CompletedTask;
		}
#endregion

//以下、個別にいじる処理ただし、記述方法はビジュアルノベルから引き継ぐ形となることに注意。

#region 各オブジェクトへの同期的働きかけ
#region カメラフォーカス
	async UniTask DoCameraFocus(Dictionary<string,string> attr)
		{
		// Only the main process may move the camera. A focus command from a sub-process returns
		// without doing anything.
		if(!NovelEventerBase.IsMainProcess(attr)){ return; }
		RequireKeys(DoCameraFocus, attr, "obj");

		//先にターゲットを取得しておく
		bool	has_obj = attr.TryGetValue("obj", out string obj_name);
		// A time of -1 is passed to StartFollow2d when the attribute is missing. A time of 0 also
		// triggers SkipLerp below, so the camera snaps to the target instead of easing.
		float time = -1;
		KuuDic.TryGetValueT<float>(ref time, attr, "time");
		KuuDebug.Warning(has_obj, this, "cannot find obj arg");
		//カメラを切り替えます
		if(obj_name== "non")
			{
			// "non" returns the camera to the target recorded in LoadNovel.
			SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(mInitialCameraTarget, -1, time);
			}
		else if(obj_name == "here")
			{
			// Looking at the current spot takes no duration, so an explicit time is rejected here.
			KuuNovel.Assert(time == -1, "time is invalid focus at here");
			SingletonBehaviourInScene<MainCamera>.gi().poser.StartLookAtHere();
			}
		else
			{
			Transform	obj = GetNovelObj(obj_name);
			// An object with no ICameraTarget component is wrapped in a LitTransTarget, so any
			// named transform can be followed.
			ICameraTarget target = obj.GetComponent<ICameraTarget>();
			if(target != null)
				{
				SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(target, -1, time);
				}
			else
				{
				LitTransTarget tar = new LitTransTarget(obj);
				SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(tar, -1, time);
				}
			}

		if(time == 0)
			{
			SingletonBehaviourInScene<MainCamera>.gi().poser.SkipLerp();
			}
		// The script resumes only after the poser reports that the camera has settled, whether it
		// eased or snapped.
		await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();
		}
#endregion
#region コンポーネント初期化ウィザード

	async	UniTask DoWipe(Dictionary<string,string> attr)
		{
		// If "close" is missing, close_str stays null and is_close is false, so after the warning
		// the wipe is hidden.
		KuuDebug.Warning(attr.TryGetValue("close", out string close_str), this, "cannot find obj arg");
		// Only the exact string "true" covers the screen; any other value uncovers it.
		bool	is_close = (close_str == "true");
		float	time = -1;
		KuuDic.TryGetValueT<float>(ref time, attr, "time");
		FadeEffect	fade = GameUiPanel.gi().GetDemoWipe();
		if(is_close)
			{
			await	fade.Show(time);
			}
		else
			{
			await	fade.Hide(time);
			}
		}

	/// <summary>
	/// A still that is already on screen gets its image swapped with ChangeStillImage. Otherwise
	/// the image is set first and the still is then shown. A missing name leaves still_name as an
	/// empty string.
	/// </summary>
	async	UniTask DoShowStill(Dictionary<string,string> attr)
		{
		string still_name = "";
		KuuDic.TryGetValueT<string>(ref still_name, attr, "name");

		StillCtrl ctrl = GameUiPanel.gi().GetStillCtrl();

		if(ctrl.IsVisible())
			{
			await ctrl.ChangeStillImage(still_name);
			}
		else
			{
			ctrl.SetStillImage(still_name);
			await ctrl.Show();
			}
		}

	/// <summary>
	/// Sets the image and shows it immediately, so the command completes without waiting on any
	/// transition.
	/// </summary>
	UniTask DoShowStillNow(Dictionary<string,string> attr)
		{
		string still_name = "";
		KuuDic.TryGetValueT<string>(ref still_name, attr, "name");

		StillCtrl ctrl = GameUiPanel.gi().GetStillCtrl();
		ctrl.SetStillImage(still_name);
		ctrl.ShowNow();
		return UniTask.CompletedTask;
		}
	async	UniTask DoHideStill(Dictionary<string,string> attr)
		{
		await GameUiPanel.gi().GetStillCtrl().Hide();
		}
	async	UniTask DoCloseCinemaBand(Dictionary<string,string> attr)
		{
		await SingletonMonoBehaviour<GameScene>.Instance.CloseCinemaBand();
		}

	/// <summary>
	/// An object implementing ICharacterActor plays the animation through its own PlayAnim. Any
	/// other object must carry an Animator, and the state is started with Animator.Play.
	/// </summary>
	public async UniTask DoPlayAnim(Dictionary<string,string> attr)
		{
		RequireKeys(DoPlayAnim, attr, new string[] { "obj", "anim" });
		string	anim_name = null;
		KuuDic.GetValue(ref anim_name, attr, "anim");

		bool	is_wait = false;
		KuuDic.TryGetValueT<bool>(ref is_wait, attr, "wait");
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		ICharacterActor actor = KuuComp.TryGetInterface<ICharacterActor>(this, obj);
		if(actor != null)
			{
			await actor.PlayAnim(anim_name, is_wait);
			}
		else
			{
			Animator anim = KuuComp.Get<Animator>(this, obj);
			anim.Play(anim_name);

			//最初のフレームですぐ解除すると、まだ最後のアニメが出る、１フレーム待つ
			await UniTask.Yield();

			// The command waits for the animation only when "wait" is true and the state counts as
			// one-time, so a looping state never holds the script.
			if(is_wait && KuuAnim.IsPlayOneTime(anim))
				{
				await KuuAnim.WaitOneTime(anim);
				}
			anim = null;
			}
		}
	public async UniTask DoChangeSkin(Dictionary<string,string> attr)
		{
		RequireKeys(DoPlayAnim, attr, new string[] { "obj", "skinname" });
		string	skin_name = null;
		KuuDic.GetValue(ref skin_name, attr, "skinname");
		GhostBase ghost = GetNovelObjByKey<GhostBase>(attr, "obj");

		// A target without a GhostBase is skipped silently. The method awaits nothing, so it
		// finishes synchronously.
		if(ghost != null)
			{
			ghost.ChangeAnimSkin(skin_name);
			}
		}
	public async UniTask DoClearSkin(Dictionary<string,string> attr)
		{
		RequireKeys(DoPlayAnim, attr, new string[] { "obj" });
		GhostBase ghost = GetNovelObjByKey<GhostBase>(attr, "obj");

		// As with changeskin, a missing GhostBase makes this a no-op.
		if(ghost != null)
			{
			ghost.ClearAnimSkin();
			}
		}
	/// <summary>
	/// 幽霊を消滅させます
	/// </summary>
	/// <param name="attr"></param>
	/// <returns></returns>
	public async UniTask DoVanishGhost(Dictionary<string,string> attr)
		{
		RequireKeys(DoVanishGhost, attr, new string[] { "obj" });
		GhostBase ghost = GetNovelObjByKey<GhostBase>(attr, "obj");

		// Returns immediately if the object has no GhostBase.
		if(ghost != null)
			{
			await ghost.Vanish();
			}
		}
	/// <summary>
	/// 幽霊に食べられたケーキを消滅させます
	/// </summary>
	/// <param name="attr"></param>
	/// <returns></returns>
	public async UniTask DoVanishCake(Dictionary<string,string> attr)
		{
		RequireKeys(DoVanishCake, attr, new string[] { "obj" });
		HouseQteCake cake = GetNovelObjByKey<HouseQteCake>(attr, "obj");

		// Returns immediately if the object has no HouseQteCake component.
		if(cake != null)
			{
			await cake.Vanish();
			}
		}
#endregion
#region カメラフォーカス
	public	UniTask DoCameraSkipLerp(Dictionary<string,string> attr)
		{
		SingletonBehaviourInScene<MainCamera>.gi().poser.SkipLerp();
		return	UniTask.CompletedTask;
		}
#endregion
#region ワープ
	// デバッグ用、だんめん上強制的にワープさせます
	public	UniTask DoWarp(Dictionary<string,string> attr)
		{
		RequireKeys(DoWarp, attr, new string[] { "obj", "target" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		Transform	target = GetNovelObjByKeyTrans(attr, "target");

		// X comes from LitTrans.Position of the target and y always stays the same. Z is copied
		// from the target only when "usez" is true. Example: obj at (1,2,3), target at x=10 and
		// z=7, usez unset: obj ends at (10,2,3).
		bool	usez = false;
		KuuDic.TryGetValueT<bool>(ref usez, attr, "usez");

		//ワープ命令	ここから--
		obj.position = new Vector3(
								LitTrans.Position(target.transform).x,
								obj.transform.position.y,
								(usez) ? target.transform.position.z : obj.transform.position.z);
		//--
		return UniTask.CompletedTask;
		}
	// デバッグ用、だんめん上強制的にワープさせます
	// Y座標のみワープする
	public	UniTask DoWarpY(Dictionary<string,string> attr)
		{
		RequireKeys(DoWarpY, attr, new string[] { "obj", "target" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		Transform	target = GetNovelObjByKeyTrans(attr, "target");

		// The offset is added to the target's y. Example: target y 4 with offset -1 puts the
		// object at y 3.
		float	offset = 0;
		KuuDic.TryGetValueT<float>(ref offset, attr, "offset");

		//ワープ命令	ここから--
		KuuTrans.y(obj, target.position.y+offset);
		//--
		return UniTask.CompletedTask;
		}
#endregion

#region ルームQTE
	public UniTask DoCamLookHere(Dictionary<string,string> attr)
		{
		SingletonBehaviourInScene<MainCamera>.gi().poser.StartLookAtHere();
		return UniTask.CompletedTask;
		}
	public async UniTask DoEffect(Dictionary<string,string> attr)
		{
		string	storage = null;
		// "storage" is not checked by RequireKeys. The effect spawns at the object's position and
		// rotation, and the command waits until the effect instance is dead.
		KuuDic.GetValueT<string>(ref storage, attr, "storage");
		Transform	transobj = GetNovelObjByKeyTrans(attr, "obj");
		await EffectManager.gi().Shot(storage, transobj.transform.position, transobj.transform.rotation).WaitDead();
		}
	public UniTask DoSetBalloonRow(Dictionary<string,string> attr)
		{
		RequireKeys(DoSetBalloonRow, attr, new string[] { "row" });

		// float.Parse throws on a value that is not a number, so "row" must be numeric.
		float	pos_row = float.Parse(attr["row"]);

		float	pos_x;
		if(attr.TryGetValue("x", out string pos_x_s))
			{
			pos_x = float.Parse(pos_x_s);
			}
		else
			{
			// If "x" is missing, the balloon uses 0.5. "offsetx" defaults to 0.
			pos_x = 0.5f;// 右寄せ指定
			}

		float	offset_x = attr.TryGetValue("offsetx", out string offset_x_s) ? float.Parse(offset_x_s) : 0;

		//UIのビューを指定している場合はビューの位置を動かし
		//そうで無い場合は、その荒を動かすようにしてほしい
		if(attr.TryGetValue("view", out string attrview))
			{
			int	view_index = 0;
			// An integer "view" targets that single view and "all" targets every view. Any other
			// value only logs an error, so no balloon position changes.
			if (int.TryParse(attrview, out view_index) == true)
				{
				SingletonMonoBehaviour<GameScene>.Instance.SetTalkBalloonPos(pos_row, offset_x, pos_x, view_index);
				}
			else if (attrview == "all")
				{
				SingletonMonoBehaviour<GameScene>.Instance.SetTalkBalloonPosAll(pos_row, offset_x, pos_x);
				}
			else
				{
				Debug.LogError("invalid view attribute for setballoonrow command: " + attrview);
				}
			}
		else
			{
			// With no "view" attribute, the id of the process that ran the command goes in the
			// view slot.
			SingletonMonoBehaviour<GameScene>.Instance.SetTalkBalloonPos(pos_row, offset_x, pos_x, NovelEventerBase.GetProcessId(attr));
			}

		// A default UniTask is already completed, so this returns synchronously like the other
		// handlers.
		return new UniTask();
		}
	public async UniTask DoInitTalker(Dictionary<string,string> attr)
		{
		RequireKeys(DoInitTalker, attr, new string[] { "obj" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		ITalkHost	host = KuuComp.GetWithCast<MonoBehaviour,ITalkHost>(this, obj);

		int	send_view = 0;
		if(	attr.TryGetValue("view", out string attrview))
			{
			// If TryParse fails it sets send_view to 0, so a bad "view" value logs an error and
			// falls back to view 0.
			if(int.TryParse(attrview, out send_view)==false)
				{
				Debug.LogError("parse error: " + attrview + " is not int value");
				}
			}
		string		pid = NovelEventerBase.GetProcessId(attr);
		NovelProc	process = GetProcess(pid);
		// The view is selected on this process's message presenter before GameScene binds the
		// host, the process and the view together.
		process.GetNovelMessage().Presenter.SelectView(send_view);
		await SingletonMonoBehaviour<GameScene>.Instance.InitTalkHostAndNovel(host, process, send_view, pid);
		}
	public async UniTask DoChangeTalker(Dictionary<string,string> attr)
		{
		RequireKeys(DoChangeTalker, attr, new string[] { "obj" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		ITalkHost	host = KuuComp.GetWithCast<MonoBehaviour,ITalkHost>(this, obj);

		//ビューはデフォルトで0
		int view_index = 0;
		//アトリビュートにビューがあればビューを変える、ない場合はデフォルトのまま
		if(	attr.TryGetValue("view", out string at_view))
			{
			if(int.TryParse(at_view, out view_index)==false)
				{
				Debug.LogError("parse error: " + at_view + " is not int value");
				}
			}


		string			pid = NovelEventerBase.GetProcessId(attr);
		NovelProc		process = GetProcess(pid);
		NovelMessage	message = process.GetNovelMessage();
		// When the new host is not yet this process's talker, the message window is hidden first,
		// so the old talker's window closes before the switch.
		if(SingletonMonoBehaviour<GameScene>.Instance.IsTalkHost(host,pid) == false)
			{
			await message.DoHideWindow(attr);
			}
		message.Presenter.SelectView(view_index);
		await SingletonMonoBehaviour<GameScene>.Instance.ChangeTalkHost(host, view_index, pid);
		}
	// 万能アピール判定君
	public async	UniTask DoAppear(Dictionary<string,string> attr)
		{
		RequireKeys(DoAppear, attr, new string[] { "obj" });
		Transform	transobj = GetNovelObjByKeyTrans(attr, "obj");
		// Actors appear through their own async transition. Any other object is just activated in
		// the same frame.
		ICharacterActor actor = KuuComp.TryGetInterface<ICharacterActor>(transobj, transobj);
		if(actor!=null)
			{
			await actor.AppearAsync();
			}
		else
			{
			//ただのゲームオブジェクトだったら、即時アピール
			transobj.gameObject.SetActive(true);
			}
		}
	// 万能撤収命令君
	public async	UniTask DoDisappear(Dictionary<string,string> attr)
		{
		RequireKeys(DoDisappear, attr, new string[] { "obj" });
		Transform	transobj = GetNovelObjByKeyTrans(attr, "obj");
		// Mirrors DoAppear: an actor leaves through DisappearAsync, and a plain object is
		// deactivated at once.
		ICharacterActor actor = KuuComp.TryGetInterface<ICharacterActor>(transobj, transobj);
		if(actor!=null)
			{
			await actor.DisappearAsync();
			}
		else
			{
			//ただのゲームオブジェクトだったら、即時撤収
			transobj.gameObject.SetActive(false);
			}
		}
	public async UniTask DoOpenGate(Dictionary<string,string> attr)
		{
		RequireKeys(DoOpenGate, attr, new string[] { "obj" });
		Transform transobj = GetNovelObjByKeyTrans(attr, "obj");
		// A GateController is preferred and is activated. Otherwise the object must implement
		// IGate; if it has neither, only an error is logged and the command completes.
		GateController	gc = KuuComp.TryGet<GateController>(this, transobj);
		if( gc != null )
			{
			await gc.ActivateAsync();
			}
		else
			{
			//アクティヴ改めオープンメゾットがそもそもないとダメ
			IGate	igate = transobj.GetComponent<IGate>();
			if(igate != null)
				{
				await igate.Open();
				}
			else
				{
				Debug.LogErrorFormat("{0} is not GateController nor IGate", transobj.gameObject.name);
				}
			}
		}
	public async UniTask DoCloseGate(Dictionary<string,string> attr)
		{
		RequireKeys(DoCloseGate, attr, new string[] { "obj" });
		Transform	transobj = GetNovelObjByKeyTrans(attr, "obj");
		// Same lookup order as DoOpenGate: GateController.DeactivateAsync first, then IGate.Close,
		// else an error log.
		GateController	gc = KuuComp.TryGet<GateController>(this, transobj);
		if( gc != null )
			{
			await gc.DeactivateAsync();
			}
		else
			{
			//アクティヴ改めオープンメゾットがそもそもないとダメ
			IGate	igate = transobj.GetComponent<IGate>();
			if(igate != null)
				{
				await igate.Close();
				}
			else
				{
				Debug.LogErrorFormat("{0} is not GateController nor IGate", transobj.gameObject.name);
				}
			}
		}
	async UniTask DoChangeTrainBack(Dictionary<string,string> attr)
		{
		RequireKeys(DoChangeTrainBack, attr, new string[]{ "back" });
		string	back = null;
		KuuDic.GetValue(ref back, attr, "back");
		// The "back" name goes to the train background controller of the current stage area. That
		// controller is looked up on every call.
		await SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.FindTrainBackCtrl().ChangeBack(back);
		}
	async UniTask DoShowRailBridge(Dictionary<string,string> attr)
		{
		RequireKeys(DoShowRailBridge, attr);
		await SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.FindTrainBackCtrl().ShowRailBridge();
		}
	async UniTask DoArrivalTrain(Dictionary<string,string> attr)
		{
		await SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.FindTrainBackCtrl().ArrivalTrain();
		}

	async UniTask DoStartBallCoaster(Dictionary<string,string> attr)
		{
		Transform transobj = GetNovelObjByKeyTrans(attr, "obj");
		await KuuComp.Get<GhostReception>(this, transobj).StartBallCoasterForDemo();
		}
	UniTask	DoDeadFireworks(Dictionary<string,string> attr)
		{
		//持ってるならやるだけ
		if(Player.Instance.IsHoldObj<Fireworks>())
			{
			Player.Instance.GetHoldObj<Fireworks>().DeadIfFire();
			}
		else
			{
			Debug.LogError("花火ゆうれいのデモ７でプレイヤーが花火を持っていません");
			}
		return	UniTask.CompletedTask;
		}
	UniTask DoDiscardHoldObj(Dictionary<string,string> attr)
		{
		// Takes the held object from the player and hides it. Nothing happens when the player
		// holds nothing.
		HoldableObject	held_obj = Player.Instance.StealHoldObj();
		if(held_obj != null)
			{
			held_obj.gameObject.SetActive(false);
			}
		return UniTask.CompletedTask;
		}
	UniTask	DoHoldObj(Dictionary<string,string> attr)
		{
		HoldableObject		hold_obj = GetNovelObjByKey<HoldableObject>(attr, "obj");
		// Hands the named object to the player. The object must carry a HoldableObject component.
		Player.Instance.HoldObj(hold_obj);
		return	UniTask.CompletedTask;
		}
	async UniTask DoSpacesuitPhoto(Dictionary<string,string> attr)
		{
		Spacesuit	spacesuit = GetNovelObjByKey<Spacesuit>(attr, "obj");
		await spacesuit.ClimbStairTakePhotoGetOffStair();
		}
	// スキンをノーマルに戻します
	UniTask DoChangeSkinToNormal(Dictionary<string,string> attr)
		{
		// The named object must be a Player, since the call goes straight to the component
		// GetNovelObjByKey returns.
		GetNovelObjByKey<Player>(attr, "obj").ChangeSkinToNormal();
		return	UniTask.CompletedTask;
		}
	// スキンをゴーストに変えます
	UniTask DoChangeSkinToGhost(Dictionary<string,string> attr)
		{
		GetNovelObjByKey<Player>(attr, "obj").ChangeSkinToGhost();
		return	UniTask.CompletedTask;
		}
	async UniTask	DoAppearSetQte3(Dictionary<string,string> attr)
		{
		await GetNovelObjByKey<HouseQteTwinkleDirector>(attr, "obj").AppearSetQte3();
		}
	// エリアを、月ルームに変えます
	async UniTask	DoChangeAreaLivingToMoon(Dictionary<string,string> attr)
		{
		// The player is placed at the "playerpos" object's position in the moon area. Player z is
		// not adjusted because show_player is false.
		Transform	player_pos_tr = GetNovelObjByKeyTrans(attr, "playerpos"); // 指定の位置に合わせる

		await ChangeAreaWithGirlCore(attr, false, "MoonForQte", player_pos_tr.position, 0.5f, 0.6f);
		}
	// エリアを、リビングルームに変えます
	async UniTask	DoChangeAreaMoonToLiving(Dictionary<string,string> attr)
		{
		// Uses a shorter 0.2 fade with no black hold and keeps the player's current position.
		// Because show_player is true, the player's z is managed during the switch as well.
		await ChangeAreaWithGirlCore(attr, true, "LivingForQte", Player.Instance.transform.position, 0.2f, 0.0f);
		}
	/// <summary>
	/// Temporary z given to the girl, and to the player when show_player is true, while the cover
	/// hides the screen. It is applied before and after the area move, and replaced by the new
	/// layer's playerZ at the end.
	/// </summary>
	const float	cHouseQteChangeAreaCharacterZ = -390;
	/// <summary>
	/// Steps in order: set the temporary z, fade the cover in, hold black, move to to_area with the
	/// player at player_pos facing right, move the girl into the new area, fade the cover out, then
	/// restore the real z. Example from LivingToMoon: a 0.5 fade-in, a 0.6 black hold, the switch,
	/// and a 0.5 fade-out.
	/// </summary>
	async UniTask	ChangeAreaWithGirlCore(Dictionary<string,string> attr, bool show_player, string to_area, Vector3 player_pos, float area_ease_time, float area_black_time)
		{
		GhostHouseQteGirl	girl = GetNovelObjByKey<GhostHouseQteGirl>(attr, "girl");
		Player	player = Player.Instance;
		//キャラクターたちを仮Zに引っ込める
		KuuTrans.z(girl.transform, cHouseQteChangeAreaCharacterZ);
		if(show_player)
			{
			KuuTrans.z(player.transform, cHouseQteChangeAreaCharacterZ);
			}

		//画面隠蔽マスクくん起動
		SpriteRenderer	cover = SingletonBehaviourInScene<MainCamera>.gi().GetHouseQteScreenCover();
		cover.gameObject.SetActive(true);
		// The cover starts fully transparent, so the fade-in starts from a clear screen.
		cover.color = KuuColor.ColorWithAlpha(cover.color, 0);						// α０にします

		//エリアを隠蔽します
		await Task.ForNrm(area_ease_time, (float t)=>
			{
			// ForNrm calls this lambda with t, and the alpha follows t, so the cover darkens as
			// the ease runs.
			cover.color = KuuColor.ColorWithAlpha(cover.color, t);
			});
		await KuuTime.Wait(area_black_time); // 一部の真っ黒な時間

		//黒いままエリアを移動
		StageArea	stage_area = SingletonMonoBehaviour<GameScene>.Instance.FindStageArea(to_area);
		AreaInInfo	to = new AreaInInfo()	{
											mPosition = player_pos,
											mIsRight = true,
											mStageArea = stage_area,
											mStageLayer = stage_area.GetDefaultLayer()
											};		// とりあえず左から登場
		// The area changes while the screen is black, so the player never sees the switch.
		await SingletonMonoBehaviour<GameScene>.Instance.ChangeStageAreaAsDemo(to, false);
		//キャラクター達のエリア切替（この処理を入れないと、表示上入れ替わらない
		girl.SetToStageArea(stage_area);
		ActorUtil.ChangeAreaByAnchor(girl.transform, girl.transform, Vector3.zero);
		//キャラクターたちをZを適正Zに引っ込める
		if(show_player)
			{
			KuuTrans.z(player.transform, cHouseQteChangeAreaCharacterZ);
			}
		KuuTrans.z(girl.transform, cHouseQteChangeAreaCharacterZ);

		//エリアを解放する
		await Task.ForNrm(area_ease_time, (float t)=>
			{
			// Alpha follows 1-t, the reverse of the fade-in.
			cover.color = KuuColor.ColorWithAlpha(cover.color, 1-t);
			});
		//画面隠蔽マスクくん終了
		cover.gameObject.SetActive(false);

		//キャラクターたちのZを適正正位置に戻す
		if(show_player)
			{
			// The final z comes from the new area's default layer, which is the layer given to
			// AreaInInfo above.
			KuuTrans.z(player.transform, stage_area.GetDefaultLayer().playerZ);
			}
		KuuTrans.z(girl.transform, stage_area.GetDefaultLayer().playerZ);
		}

	public async UniTask	DoChangeArea(Dictionary<string,string> attr)
		{
		RequireKeys(DoChangeArea, attr, new string[] { "obj" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		// An object implementing IAreaInObj supplies its own entry info and receives
		// OnAreaInCompolete after the move. Any other object gives the area found among its
		// parents, entered at the object's position on the default layer.
		IAreaInObj area_in_obj = KuuComp.TryGetWithCast<MonoBehaviour, IAreaInObj>(this, obj);
		if(area_in_obj != null)
			{
			//必要ならデモ画面開始
			await SingletonMonoBehaviour<GameScene>.Instance.ChangeStageAreaAsDemo(area_in_obj.GetAreaInInfo(), true);
			area_in_obj.OnAreaInCompolete();
			}
		else
			{
			//そうでなければ、自分の親オブジェクトにあるエリアに移動
			StageArea	stage_area = StageArea.FindInParent(obj);
			AreaInInfo	info = new AreaInInfo()	{
												mPosition = obj.position,
												mIsRight = true,
												mStageArea = stage_area,
												mStageLayer = stage_area.GetDefaultLayer()
												};		// とりあえず左から登場
			//必要ならデモ画面開始
			await SingletonMonoBehaviour<GameScene>.Instance.ChangeStageAreaAsDemo(info, true);
			}
		}
	public async UniTask	DoChangeAreaMeetingMoveGuide(Dictionary<string,string> attr)
		{
		RequireKeys(DoChangeAreaMeetingMoveGuide, attr, new string[] { "obj" });
		GhostMeetingMove	ghost = GetNovelObjByKey<GhostMeetingMove>(attr, "obj");
		await ghost.ChangeAreaInDemo();
		}
	public async UniTask	DoDustAreaCleanAll(Dictionary<string,string> attr)
		{
		RequireKeys(DoDustAreaCleanAll, attr, new string[] { "obj" });
		DustArea ctrl = GetNovelObjByKey<DustArea>(attr, "obj");
		//エリアのゴミを一掃します
		await ctrl.CleanAllDust();
		}
	public UniTask	DoLampShow(Dictionary<string,string> attr)
		{
		RequireKeys(DoLampShow, attr, new string[] { "obj" });
		Lamp	lamp = GetNovelObjByKey<Lamp>(attr, "obj");
		// A sound effect plays before the lamp is shown; DoLampHide plays none.
		AudioManager.gi().Play2dSe(SeList.SE36, 1);
		lamp.Show();
		return	UniTask.CompletedTask;
		}
	public UniTask	DoLampHide(Dictionary<string,string> attr)
		{
		RequireKeys(DoLampHide, attr, new string[] { "obj" });
		Lamp	lamp = GetNovelObjByKey<Lamp>(attr, "obj");
		lamp.Hide();
		return	UniTask.CompletedTask;
		}
	public UniTask	DoChangeDramaLampColor(Dictionary<string,string> attr)
		{
		RequireKeys(DoLampHide, attr, new string[] { "obj" });
		DramaLamp	lamp = GetNovelObjByKey<DramaLamp>(attr, "obj");
		// If "color" is missing, "normal" is used.
		string		color = "normal";
		KuuDic.TryGetValueT<string>(ref color, attr, "color");
		lamp.ChangeColorByName(color);
		return	UniTask.CompletedTask;
		}
	public UniTask	DoHideTwinkleAll(Dictionary<string,string> attr)
		{
		RequireKeys(DoHideTwinkleAll, attr, new string[] { "obj" });
		GetNovelObjByKey<HouseQteTwinkleDirector>(attr, "obj").HideTwinkleAll();
		return	UniTask.CompletedTask;
		}
	public async UniTask	DoToggleRoomLampSwitch(Dictionary<string,string> attr)
		{
		RequireKeys(DoToggleRoomLampSwitch, attr, new string[] { "obj" });
		// The lamp switch acts as if touched. The two waits below make the script resume only
		// after the player is idle again.
		GetNovelObjByKey<RoomLampSwitch>(attr, "obj").DoTouchAction();

		//アニメ移行が最初のフレームの内に行われないので強制的に１フレーム待たせる
		await	UniTask.Yield();
		//プレイヤーが待機にもどるまで待たせる
		await	UniTask.WaitUntil(()=> Player.Instance.IsIdle());
		}

	/// <summary>
	/// エリアのデモ入りをします
	/// エリアの名前をobjとして適用すれば、そのエリアに入ります
	/// </summary>
	/// <param name="attr"></param>
	/// <returns></returns>
	public async UniTask	DoShowArea(Dictionary<string,string> attr)
		{
		RequireKeys(DoShowArea, attr, new string[] { "obj" });
		Transform	transobj = GetNovelObjByKeyTrans(attr, "obj");
		// The stage area is the one found among the named object's parents. It is shown as a demo
		// at the object's position.
		StageArea	stage_area = StageArea.FindInParent(transobj);
		await SingletonMonoBehaviour<GameScene>.Instance.ShowStageAreaAsDemo(stage_area, transobj.position);
		}
	public async UniTask DoClearLevel(Dictionary<string,string> attr)
		{
		await SingletonMonoBehaviour<GameScene>.Instance.ClearLevel();
		}
	/// <summary>
	/// 指定のオブジェクトを、渡したターゲットに向かって、秒速speedで移動させて、ターゲットに到達させる。
	/// </summary>
	/// <param name="attr"></param>
	/// <returns></returns>
	async public UniTask DoMoveTo(Dictionary<string,string> attr)
		{
		RequireKeys(DoMoveTo, attr, new string[] { "obj" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		ICharacterActor	actor = KuuComp.GetInterface<ICharacterActor>(this, obj);
		Transform	target = GetNovelObjByKeyTrans(attr, "target");
		//スピードが入ってなければデフォルトを入れる
		float		speed = 20;
		KuuDic.TryGetValueT<float>(ref speed, attr, "speed");

		await ActorUtil.WalkToTarget(actor, target.transform.position.x, speed, true);
		}
	public UniTask	DoInitPath(Dictionary<string,string> attr)
		{
		RequireKeys(DoInitPath, attr, new string[] { "obj", "path" });
		Transform		obj = GetNovelObjByKeyTrans(attr, "obj");
		Transform		path_root = GetNovelObjByKeyTrans(attr, "path");
		KuuGraph		graph = KuuComp.Get<KuuGraph>(this, path_root);
		int start_idx = 0;
		// "from" picks the starting node and defaults to 0.
		KuuDic.TryGetValueT<int>(ref start_idx, attr, "from");
		KuuGraphRider	rider = KuuGraphRider.GenRailRider(graph, start_idx);
		//移動を始めたい方向に対して、X座標だけ動かす
		KuuTrans.x(obj.transform, rider.GetCurrentPos().x);
		bool	look_dir;
		Vector3	next = rider.CalcNextPos(0.1f, out _);
		// The object faces the next point 0.1 along the path. If that point's x is greater than or
		// equal to the object's x, it faces right, so a tie also faces right.
		look_dir = next.x-obj.transform.position.x >= 0;
		KuuComp.GetInterface<ICharacterActor>(this, obj).LookDir(look_dir);

		return UniTask.CompletedTask;
		}
	/// <summary>
	/// 指定のオブジェクトを、指定した線上の点に向かって、秒速speedで移動させて、到達させます。
	/// </summary>
	/// <param name="attr"></param>
	/// <returns></returns>
	async public UniTask DoMovePath(Dictionary<string,string> attr)
		{
		RequireKeys(DoMovePath, attr, new string[] { "obj", "path" });
		Transform		obj = GetNovelObjByKeyTrans(attr, "obj");
		ICharacterActor	actor = KuuComp.GetInterface<ICharacterActor>(this, obj);
		Transform		path_root = GetNovelObjByKeyTrans(attr, "path");
		KuuGraph		graph = KuuComp.Get<KuuGraph>(this, path_root);

		//指定があれば速度を、指定が無い場合は速度のデフォルトを入れる
		float		speed = 20;
		KuuDic.TryGetValueT<float>(ref speed, attr, "speed");

		//スタートがどこなのかを聞く（指定がない場合は、最初から）
		int		start_idx = 0;
		KuuDic.TryGetValueT<int>(ref start_idx, attr, "from");
		KuuGraphRider	rider = KuuGraphRider.GenRailRider(graph, start_idx);
		//トータルの到着場所
		int		dest_idx = rider.GetEndIdx();
		// "to" defaults to the graph's last index. The loop below still caps it at GetEndIdx, so a
		// larger value cannot run past the end.
		KuuDic.TryGetValueT<int>(ref dest_idx, attr, "to");

		//graphの最初はgraphの操作スタート位置にもどします
		bool	move_from = true;// 元の位置に移動でよろしいか,平面上である場合は、X座標のみ合わせる
		KuuDic.TryGetValueT<bool>(ref move_from, attr, "movefrom");
		// With "movefrom" true (the default), the actor first walks to the start node's x, unless
		// it is already within 0.0001 of it.
		if(move_from && !KuuMath.IsNear(obj.transform.position.x, rider.GetCurrentPos().x, 0.0001f))
			{
			await ActorUtil.WalkToTarget(actor, rider.GetCurrentPos().x, speed, false);
			}

		//ここからがスタート
		for(int i = start_idx+1; Mathf.Min(dest_idx, rider.GetEndIdx()) >= i; i++)
			{
			await ActorUtil.WalkToTarget(actor, rider.GetIdxPos(i).x, speed, true);
			}
		//１フレーム待たないと立ち止まるタイミングがずれてずり上がる
		await UniTask.Yield();
		}
	public UniTask DoLook(Dictionary<string,string> attr)
		{
		RequireKeys(DoLook, attr, new string[] { "obj", "dir" });
		Transform	obj = GetNovelObjByKeyTrans(attr, "obj");
		ICharacterActor	actor = KuuComp.GetInterface<ICharacterActor>(this, obj);
		// The first listed option, "l", gives false; any other result gives true, which faces
		// right.
		bool dir = ((KuuDic.GetValueEnumIdx(attr, "dir", "l", "r"))==0) ? false : true;
		actor.LookDir(dir);
		return	UniTask.CompletedTask;
		}
#endregion

#region BGM操作
	public async UniTask	DoFadeoutBgm(Dictionary<string,string> attr)
		{
		float	fade_time = -1;
		// If "time" is missing, -1 is passed to FadeoutBgm.
		KuuDic.TryGetValueT<float>(ref fade_time, attr, "time");
		await AudioManager.gi().FadeoutBgm(fade_time);
		}
	public async UniTask	DoPlayBgmWithFadeout(Dictionary<string,string> attr)
		{
		KuuNovel.RequireKeysCom<UniTask>(DoPlayBgmWithFadeout, attr, new string[] { "name" });
		string	bgm_name = "";
		KuuDic.GetValue(ref bgm_name, attr, "name");

		float	time = -1;
		KuuNovel.Assert(!string.IsNullOrEmpty(bgm_name), "name[{0}] is not registered for bgm name", bgm_name);
		// The name must parse into the BgmList enum, and an empty name fails the assert above.
		BgmList	bgm = KuuEnum.Parse<BgmList>(bgm_name);
		// The new track starts only after any needed fade-out of the current one finishes.
		await AudioManager.gi().FadeoutBgmIfNeed(bgm);	// 名前がつけられているのでまだマッチング検査はできていない
		AudioManager.gi().PlayBgm(bgm, time, false);
		}
	public async UniTask	DoPlayBgmWithFadein(Dictionary<string,string> attr)
		{
		KuuNovel.RequireKeysCom<UniTask>(DoPlayBgmWithFadein, attr, new string[] { "name" });
		string	bgm_name = "";
		KuuDic.GetValue(ref bgm_name, attr, "name");

		KuuNovel.Assert(!string.IsNullOrEmpty(bgm_name), "name[{0}] is not registered for bgm name", bgm_name);
		BgmList	bgm = KuuEnum.Parse<BgmList>(bgm_name);

		float	start_volume = 0;

		float	time = 1;
		KuuDic.TryGetValueT<float>(ref time, attr, "time");
		float	end_volume = 1;
		KuuDic.TryGetValueT<float>(ref end_volume, attr, "volume");
		// Playback starts at volume 0 and ramps to "volume" (default 1) over "time" (default 1).
		// Example: volume 0.8 goes from 0 to 0.8 as t runs.
		AudioManager.gi().PlayBgm(bgm, start_volume, false);
		await Task.ForNrm(time, (float t)=>AudioManager.gi().ChangeBgmVolume(KuuMath.CalcIpLerp(start_volume, end_volume, t)));
		}
	public async UniTask	DoChangeBgmVolume(Dictionary<string,string> attr)
		{
		KuuNovel.RequireKeysCom<UniTask>(DoChangeBgmVolume, attr, new string[] { "volume" });

		// The ramp starts from the current BGM volume, so repeated calls chain smoothly.
		float	start_volume = AudioManager.gi().GetBgmVolume();

		float	time = 1;
		KuuDic.TryGetValueT<float>(ref time, attr, "time");
		float	end_volume = 1;
		KuuDic.GetValue(ref end_volume, attr, "volume");
		await Task.ForNrm(time, (float t)=>AudioManager.gi().ChangeBgmVolume(KuuMath.CalcIpLerp(start_volume, end_volume, t)));
		}
#endregion

#endregion

#region 汎用機能
	/// <summary>
	/// Lookup order: an empty name logs an error and returns null. "pl" gives the player and
	/// "still" gives the still talker dummy. "ghost" gives the first referenced object with a
	/// GhostBase. Any other name is tried first as a child via Transform.Find, then as an exact
	/// name match in mRefNovelObjs. If nothing matches, the result is null.
	/// </summary>
	public override Transform GetNovelObj(string obj_str)
		{
		if (string.IsNullOrEmpty(obj_str))
			{
			KuuNovel.LogError("GetNovelObj called with empty string.");// nullが返されるので、これ以降どこかでnullエラーが出るはず
			return	null;
			}
		if(obj_str == "pl")
			{
			//プレイヤーへのレファレンスを上書きできるのでそれに対応する
			return	Player.Instance.transform;
			}
		else if(obj_str == "still")
			{
			return	GameUiPanel.gi().GetStillTalkerDummy();
			}
		else if(obj_str == "ghost")
			{
			foreach (Transform t in mRefNovelObjs)
				{
				if(t.GetComponent<GhostBase>() != null)
					{
					return	t;
					}
				}
			}
		else
			{
			//同じ階層にあるオブジェクトを探す
			Transform	tr = this.transform.Find(obj_str);
			if(tr != null)
				{
				return	tr;
				}

			//外部参照オブジェクトの中を探す
			foreach (Transform t in mRefNovelObjs)
				{
				if(t.name == obj_str)
					{
					return	t;
					}
				}
			}

		return null;
		}
#endregion

#region コルーチン
	/// <summary>
	/// Returns the started Coroutine so a caller can yield on it until the black panel has faded
	/// out and been deactivated.
	/// </summary>
	public Coroutine			OpenWipe()
		{
		return	(StartCoroutine(OpenWipe_Ie()));
		}
	IEnumerator OpenWipe_Ie()
		{
		//黒のマスク
		yield return mBlackPanel.HideCr();
		mBlackPanel.gameObject.SetActive(false);
		}
#endregion
#region デバッグ表示
	void	OnDrawGizmos()
		{
		if(mRefNovelObjs == null || mRefNovelObjs.Length == 0)
			{
			return;
			}
		// In the editor, an orange sphere of radius 5 marks the eventer, and a line runs to each
		// referenced object.
		Gizmos.color = new Color(1,0.6f,0);
		Gizmos.DrawWireSphere(this.transform.position, 5);
		foreach (Transform t in mRefNovelObjs)
			{
			if(t!=null)
				{
				Gizmos.DrawLine(this.transform.position, t.position);
				}
			}
		}
#endregion

#region 初期化
	/// <summary>
	/// The camera target is recorded before the base load, so a later focus on "non" can restore
	/// the view the scene began with.
	/// </summary>
	override public	NovelEngine	LoadNovel(TextAsset novel, IKuuNovelMessagePresenter message_presenter)
		{
		//カメラセット
		mInitialCameraTarget = SingletonBehaviourInScene<MainCamera>.gi().poser.GetTarget();
		//下のロードノベルに合わせる
		return	(base.LoadNovel(novel, message_presenter));
		}
#endregion
	}
