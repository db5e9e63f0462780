/*
 * Keeps one of three sky objects active at a time. Init maps each SkyType to its child transform
 * and shows Default, and ChangeSky switches by enum or by name.
 */
using System.Collections.Generic;
using UnityEngine;
public enum SkyType {
    Default,
    HouseA,
    Moon,
}

/// <summary>
/// ステージ背景側のスカイを制御する
/// </summary>
public class SkyCtrl : CacheBehaviour {
    [SerializeField]
    [Child(childName: "Default", root: true)]
    Transform mSkyDefault;
    [SerializeField]
    [Child(childName: "HouseA", root: true)]
    Transform mSkyHouseA;
    [SerializeField]
    [Child(childName: "Moon", root: true)]
    Transform mSkyMoon;

    Dictionary<SkyType, Transform> mSkyDic;
    SkyType mCurrentSky;

    public void Init() {
        this.mSkyDic = new Dictionary<SkyType, Transform>();
        this.mSkyDic.Add(SkyType.Default, mSkyDefault);
        this.mSkyDic.Add(SkyType.HouseA, mSkyHouseA);
        this.mSkyDic.Add(SkyType.Moon, mSkyMoon);
        //一番初めに有効となるスカイは決めておく
        ChangeSky(SkyType.Default);
    }

    public void ChangeSky(string sky_type_name) {
        // A name that does not parse gives SkyType.Default, the fallback passed here.
        SkyType type = KuuEnum.Parse(sky_type_name, SkyType.Default);
        ChangeSky(type);
    }

    void ChangeSky(SkyType sky_type) {
        this.mCurrentSky = sky_type;
        // Activates only the entry whose key matches and deactivates the others. Init must run
        // first, or mSkyDic is null.
        foreach(var key in this.mSkyDic.Keys) {
            this.mSkyDic[key].gameObject.SetActive(mCurrentSky == key);
        }
    }
}
