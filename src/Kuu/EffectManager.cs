// EffectManager (shoots effects from Resources "Prefab/Effect/<name>") and Effect (one shot that ends after its play).
using UniRx.Async;
using UnityEngine;

public class EffectManager : SingletonBehaviourCreateDontDestroy<EffectManager>
{
    const string cPrefabDir = "Prefab/Effect/";

    /// <summary>An effect at pos; with a parent it follows it and stays until Destroy(), otherwise it goes when played.</summary>
    public Effect Shot(EffectList effect, Vector3 pos, Transform parent = null) => Spawn(effect.ToString(), pos, null, parent);

    public Effect Shot(string effect, Vector3 pos, Quaternion rot) => Spawn(effect, pos, rot, null);

    Effect Spawn(string name, Vector3 pos, Quaternion? rot, Transform parent)
    {
        var prefab = Resources.Load<GameObject>(cPrefabDir + name);
        var go = prefab != null ? Instantiate(prefab) : new GameObject(name);
        go.name = name;
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = pos;
        if (rot.HasValue) go.transform.rotation = rot.Value;
        var effect = go.GetComponent<Effect>();
        if (effect == null) effect = go.AddComponent<Effect>();
        effect.mIsKeep = parent != null;
        return effect;
    }
}

public class Effect : CacheBehaviour
{
    const float cLifeNoAnim = 1f;   // an effect without an Animator plays this long
    const float cLifeMax = 10f;     // bound for an Animator that never ends its play

    internal bool mIsKeep;
    float mTime;

    bool IsDead()
    {
        if (mTime >= cLifeMax) return true;
        var anim = GetComponentInChildren<Animator>();
        if (anim == null) return mTime >= cLifeNoAnim;
        return mTime > 0f && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
    }

    void Update()
    {
        mTime += Time.deltaTime;
        if (!mIsKeep && IsDead()) Destroy(gameObject);
    }

    /// <summary>Ends when the effect has played (its Animator's one-time play, or a short time) or is destroyed.</summary>
    public async UniTask WaitDead()
    {
        await UniTask.WaitUntil(() => this == null || IsDead());
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
