/*
 * Sets two global shader floats, volume light fog intensity and particle intensity, from
 * serialized outdoor or indoor values, so every shader that reads them changes at once. Awake
 * resets them to outdoor. The string overload parses a type name, with Outdoor as the fallback,
 * and forwards to the private switch. Because of ExecuteAlways, Awake also runs in edit mode.
 */
using System;
using UnityEngine;

[ExecuteAlways]
public class FogDustCtrl : CacheBehaviour
{
    [Header("屋外での値")]
    [SerializeField] [Range(0, 1)] private float mOutdoorVolumeLightFogIntensity = 1;
    [SerializeField] [Range(0, 1)] private float mOutdoorVolumeParticleIntensity = 1;

    [Header("屋内での値")]
    [SerializeField] [Range(0, 1)] private float mIndoorVolumeLightFogIntensity = .3f;
    [SerializeField] [Range(0, 1)] private float mIndoorVolumeParticleIntensity = .3f;

    /// <summary>
    /// The property IDs are looked up once, so each set call avoids a string lookup.
    /// </summary>
    private readonly static int VolumeLightFogIntensity = Shader.PropertyToID("_VolumeLightFogIntensity");
    private readonly static int VolumeLightParticleIntensity = Shader.PropertyToID("_VolumeLightParticleIntensity");
    private FogDustType mCurrentFog;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        ChangeFogType(FogDustType.Outdoor);
    }

    public void ChangeFogType(string fog_type_name)
    {
        // FogDustType.Outdoor is passed as the fallback value for names that can't be parsed.
        var fogType = KuuEnum.Parse(fog_type_name, FogDustType.Outdoor);
        ChangeFogType(fogType);
    }
    
    private void ChangeFogType(FogDustType fogDustType)
    {
        switch (fogDustType)
        {
            case FogDustType.Outdoor:
                Shader.SetGlobalFloat(VolumeLightFogIntensity, mOutdoorVolumeLightFogIntensity);
                Shader.SetGlobalFloat(VolumeLightParticleIntensity, mOutdoorVolumeParticleIntensity);
                break;
            case FogDustType.Indoor:
                Shader.SetGlobalFloat(VolumeLightFogIntensity, mIndoorVolumeLightFogIntensity);
                Shader.SetGlobalFloat(VolumeLightParticleIntensity, mIndoorVolumeParticleIntensity);
                break;
            default:
                // Any enum value other than Outdoor or Indoor throws, so adding a type means
                // adding a case here.
                throw new ArgumentOutOfRangeException(nameof(fogDustType), fogDustType, null);
        }
    }
}
