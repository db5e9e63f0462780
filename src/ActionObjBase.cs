/*
 * Base for objects the player can lock onto. CanLockOn decides whether targeting is allowed;
 * LockOn and LockOff drive the shared LockOnEffect and an optional guide. While locked, a looping
 * DOTween pulses a tint on the lock renderers. Awake builds that tween for the main renderer, and
 * AppendLockOnSprite(s) or ResetTween rebuild it for a larger set. Each build picks one colour
 * channel, either the material's _OverlayColor or the SpriteRenderer's own colour, and
 * CtrlLockOnColor writes through that channel.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public abstract class ActionObjBase : CacheBehaviour
{
    /// <summary>
    /// Default pulse colours for materials with _OverlayColor: alpha 0.05 at the on end, 0.1 at the
    /// fade end, and clear when off.
    /// </summary>
    static readonly Color cLockOnColor     = new Color(1.0f, 0.9f, 0.9f, 0.05f);
    static readonly Color cLockOnFadeColor = new Color(1.0f, 0.9f, 0.9f, 0.1f);
    static readonly Color cLockOffColor    = Color.clear;

    [SerializeField] private Vector3  mLockOnDirectPos;

    [SerializeField, HideInInspector] protected bool needLamp = true;

    [SerializeField, Me(true)] protected SpriteRenderer mRenderer;
    [SerializeField, Me(true)] protected Collider2D     mCollider;

    [SerializeField] private eLockOnPosType mLockOnPosType;

    /// <summary>
    /// The property id is resolved once, so CtrlLockOnColor does not hash the string on every tween
    /// step.
    /// </summary>
    private static readonly int OverlayColor = Shader.PropertyToID("_OverlayColor");

    private bool mIsLampHit;
    protected Tweener mLockTween;

    protected Renderer[] mLockRenderers;
    /// <summary>
    /// When true, CtrlLockOnColor writes SpriteRenderer.color instead of the material overlay;
    /// InitTweenCore sets it if any renderer has _Color but no _OverlayColor.
    /// </summary>
    private bool mIsLockAnimAsAlbedo;
    protected Color mLockOnColor;
    private Color mLockOnFadeColor;
    protected Color mLockOffColor;
    private bool mIsLockOn;
    /// <summary>
    /// LockOn clears it, and NeedUpdateLockOn reports true while it is set, so a subclass can set
    /// it to ask for a fresh lock.
    /// </summary>
    protected bool mNeedUpdateLockOn;

    protected virtual bool IsDisableIfHide()
    {
        return false;
    }

    public virtual bool CanActionByUp()
    {
        return false;
    }

    public virtual bool CanActionByDown()
    {
        return false;
    }

    protected virtual void Awake()
    {
        InitTween(mRenderer);
    }

    protected virtual void InitTween(params Renderer[] renderers)
    {
        InitTweenCore(renderers);
    }

    private void InitTweenCore(Renderer[] renderers)
    {
        // Colours go back to the defaults on every build and are then overridden per renderer
        // below; with several _Color-only renderers, the last one's tint becomes the off colour.
        mLockRenderers = renderers;
        mLockOnFadeColor = cLockOnFadeColor;
        mLockOnColor = cLockOnColor;
        mLockOffColor = cLockOffColor;

        foreach (var renderer in renderers)
        {
            if (!renderer.material.HasProperty("_OverlayColor")
            &&  !renderer.material.HasProperty("_Color"))
            {
                Debug.LogWarningFormat(this, "ActionObj[{0}] material dont have _OverlayColor or _Color",  renderer.gameObject.name);
            }

            // _Colorにしか対応してないマテリアルがある時か
            if (!renderer.material.HasProperty("_OverlayColor")
            &&  renderer.material.HasProperty("_Color"))
            {
                // The off colour is the sprite's current tint, so LockOff restores it. The pulse
                // uses the same tint at alpha 0.3 and 0.1; a white sprite pulses between
                // (1,1,1,0.3) and (1,1,1,0.1).
                mLockOffColor = (renderer as SpriteRenderer).color;
                mLockOnFadeColor = KuuColor.ColorWithAlpha(mLockOffColor, 0.3f);
                mLockOnColor = KuuColor.ColorWithAlpha(mLockOffColor, 0.1f);
                mIsLockAnimAsAlbedo = true;
            }
        }

        // One yoyo cycle lasts 0.3125 s, pulsing between the fade and on colours; it starts paused
        // and waits for LockOn. A tween made before for fewer renderers is killed first.
        mLockTween?.Kill();
        // t runs 0→1→0, and each step lerps from the fade colour to the on colour and pushes the
        // result to every lock renderer.
        mLockTween = DOTween.To(t =>
        {
            CtrlLockOnColor(Color.Lerp(mLockOnFadeColor, mLockOnColor, t));
        }, 0, 1, 0.3125f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        mLockTween.Pause();

        // Renderers start in the off state, so no tint shows before the first LockOn.
        CtrlLockOnColor(mLockOffColor);
    }

    // オブジェクトに後から新しいレンダラがが追加されたりした時に使用
    public void ResetTween(params Renderer[] renderers)
    {
        // The play state is read before Kill because the rebuilt tween always starts paused.
        var is_playing = false;
        if (mLockTween != null)
        {
            is_playing = mLockTween.IsPlaying();
            mLockTween.Kill();
            mLockTween = null;
        }

        InitTweenCore(renderers);

        if (is_playing)
        {
            mLockTween.Play();
        }

        if (mIsLockOn)
        {
            LockOnEffect.gi().LockOn(this);
            TryShowLockOnGuide();
        }
    }

    /// <summary>
    /// The lock renderers become the main renderer plus the given ones, replacing any extras added
    /// earlier.
    /// </summary>
    protected void AppendLockOnSprite(Renderer sprite)
    {
        InitTween(mRenderer, sprite);
    }

    protected void AppendLockOnSprites(params Renderer[] sprites)
    {
        var renderers = new List<Renderer>();
        renderers.Add(mRenderer);
        renderers.AddRange(sprites);
        InitTween(renderers.ToArray());
    }

    protected virtual void Update()
    {
        // Only the locked object pushes its type, so the effect follows subclasses whose
        // GetLockOnType changes while locked.
        if (mIsLockOn)
        {
            LockOnEffect.gi().TryChangeLockOnType(GetLockOnType());
        }
    }

    /// <summary>
    /// Checks run in this order: lamp light (skipped when needLamp is false), then an ActionObjBase
    /// in front (only if IsDisableIfHide), then the component's enabled flag. Any failure refuses
    /// the lock.
    /// </summary>
    public virtual bool CanLockOn()
    {
        if (needLamp)
        {
            if (!LampUtil.CalcIsInLamp(mCollider))
            {
                return false;
            }
        }

        if (IsDisableIfHide())
        {
            if (CalcIsExistInFrontObject())
            {
                return false;
            }
        }

        if (!enabled)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true if any overlapping ActionObjBase has a smaller z, which counts as being in
    /// front. Triggers are included, only the first 32 overlaps are examined, and colliders without
    /// ActionObjBase are skipped.
    /// </summary>
    private bool CalcIsExistInFrontObject()
    {
        var overlaps = new Collider2D[32];
        var filter = new ContactFilter2D();
        filter.useTriggers = true;
        var count = mCollider.OverlapCollider(filter, overlaps);
        for (var i = 0; i < count; i++)
        {
            var action_obj = overlaps[i].GetComponent<ActionObjBase>();
            if (action_obj == null)
            {
                continue;
            }

            // 手前にあるならロックオンできなくする
            if (action_obj.transform.position.z < transform.position.z)
            {
                return true;
            }
        }
        return false;
    }

    protected virtual LockOnType GetLockOnType()
    {
        return LockOnType.Radial;
    }

    public virtual eActionTips GetLockOnActionTips()
    {
        return eActionTips.Touch;
    }

    public virtual void LockOn()
    {
        mNeedUpdateLockOn = false;
        // Rewind restarts the pulse from the fade colour on every lock instead of resuming
        // mid-cycle.
        mLockTween.Rewind();
        mLockTween.Play();

        LockOnEffect.gi().LockOn(this);
        var type = GetLockOnType();
        LockOnEffect.gi().ChangeType(type);
        // LockOff, Update and ResetTween rely on this flag rather than asking LockOnEffect who is
        // locked.
        mIsLockOn = true;

        TryShowLockOnGuide();
    }

    /// <summary>
    /// Nothing is shown unless IsEnableLockOnGuide is true; an Invalid tip logs an error and shows
    /// nothing.
    /// </summary>
    private void TryShowLockOnGuide()
    {
        if (IsEnableLockOnGuide())
        {
            var tips = GetLockOnActionTips();
            if (tips == eActionTips.Invalid)
            {
                Debug.LogError("IsEnableLockOnGuideがtrueなのにGetCombinationActionTipsが未実装", this);
                return;
            }
            LockOnGuideCtrl.gi().ShowGuide(this, tips);
        }
    }

    protected virtual bool IsEnableLockOnGuide()
    {
        // By default, only Combination lock types show a guide.
        return GetLockOnType() == LockOnType.Combination;
    }

    public bool IsNeedShowLockOnGuide()
    {
        // ターゲットとして選ばれていないとGuide出さない
        if (!Player.Instance.IsTargetObject(this))
        {
            return false;
        }

        if (!IsEnableLockOnGuide())
        {
            return false;
        }

        return true;
    }

    public virtual void LockOff()
    {
        // Pausing and restoring the off colour happen on every call, but LockOnEffect.LockOff runs
        // only while this object's lock flag is set, so a second call does not reach it.
        mLockTween.Pause();
        CtrlLockOnColor(mLockOffColor);

        if (mIsLockOn)
        {
            if (!LockOnEffect.gi().IsLockTarget(this))
            {
                Debug.LogWarningFormat(this, "LockOffが呼ばれたときに[{0}]がロックオン対象になっていません", this);
            }
            LockOnEffect.gi().LockOff();
            mIsLockOn = false;
        }
    }

    /// <summary>
    /// Renderer and Collider modes return the top-centre of the bounds at this object's own z; a
    /// centre of (2,1) with y extent 0.5 gives (2,1.5,z). Direct mode turns the serialized local
    /// offset into world space.
    /// </summary>
    public Vector3 GetLockOnPosition()
    {
        if (mLockOnPosType == eLockOnPosType.Renderer)
        {
            if (mRenderer == null)
            {
                Debug.LogError("mRendererがnullなのにLockOnPosがRenderer設定です", this);
                return transform.position;
            }
            return new Vector3(mRenderer.bounds.center.x, mRenderer.bounds.center.y + mRenderer.bounds.extents.y, transform.position.z);
        }
        else if (mLockOnPosType == eLockOnPosType.Direct)
        {
            return transform.TransformPoint(mLockOnDirectPos);
        }
        else if (mLockOnPosType == eLockOnPosType.Collider)
        {
            return new Vector3(mCollider.bounds.center.x, mCollider.bounds.center.y + mCollider.bounds.extents.y, transform.position.z);
        }
        Debug.LogError("Unreachable code", this);
        return transform.position;
    }

    public Vector3 GetCenterPos()
    {
        return mCollider.bounds.center;
    }

    /// <summary>
    /// Applies one colour to every lock renderer through whichever channel InitTweenCore chose.
    /// </summary>
    protected void CtrlLockOnColor(Color color)
    {
        foreach (var renderer in mLockRenderers)
        {
            if (mIsLockAnimAsAlbedo)
            {
                (renderer as SpriteRenderer).color = color;
            }
            else
            {
                renderer.material.SetColor(OverlayColor, color);
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {

    }

    public override string ToString()
    {
        return gameObject.name + ":[" + base.ToString() + "]";
    }

    protected void DisableCollider()
    {
        mCollider.enabled = false;
    }

    protected void EnableCollider()
    {
        mCollider.enabled = true;
    }

    public virtual ActionObjBase TryGetLockProxy()
    {
        return this;
    }

    /// <summary>
    /// Writes SpriteRenderer.color on every lock renderer, whatever channel the tween uses.
    /// </summary>
    protected void ChangeRenderersColorAll(Color color)
    {
        foreach (var renderer in mLockRenderers)
        {
            (renderer as SpriteRenderer).color = color;
        }
    }

    /// <summary>
    /// True when a subclass has set the flag, or when the guide is enabled and LockOnGuideCtrl
    /// reports that the current tip must be shown or changed.
    /// </summary>
    public bool NeedUpdateLockOn()
    {
        if (mNeedUpdateLockOn)
        {
            return true;
        }

        if (IsEnableLockOnGuide() && LockOnGuideCtrl.gi().IsNeedChangeOrShowGuide(GetLockOnActionTips()))
        {
            return true;
        }

        return false;
    }

    protected void ShowTouchCaption(string key)
    {
        // The text key is looked up under "Monologue/" followed by the current level name.
        var dir = string.Format("Monologue/{0}", Global.gi().GetLevelName());
        GameScene.Instance.Monologue.PlayTextByKey(dir, key);
    }
}
