/*
 * Scene-singleton camera rig that wires up a follow camera, a train shake, a volume-light render
 * pass and several screen covers, masks, sky and fog controllers held as children. Init must be
 * called with the player: it runs the base singleton setup, configures the poser, and in play mode
 * moves one layer onto a separate camera rendering to a shared texture. After that, FixedUpdate
 * drives the poser each physics step and keeps the audio listener under the camera. Other code
 * reaches the covers, masks and controllers through the getters, and controls the train shake
 * through the wrapper methods.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[ExecuteInEditMode]
public class MainCamera : SingletonBehaviourInScene<MainCamera>
{
    [SerializeField, Me(true)]
    private Camera mCamera;
    [SerializeField, Me(true)]
    private PoserCamera mPoser;
    [SerializeField, Me(true)]
    private TrainCameraQuake mTrainQuake;

    [SerializeField, Child("VolumeLightCamera", true)]
    private Camera mVolumeLightCamera;
    [SerializeField, Child("TrainTunnelCover", true)]
    private SpriteRenderer mTrainTunnelCover;
    [SerializeField, Child("TrainTunnelCoverMask", true)]
    private SpriteMask mTrainTunnelCoverMask;
    [SerializeField, Child("RailBridgeMask", true)]
    private SpriteMask mRailBridgeMask;
    [SerializeField, Child("PhotoFlashCover", true)]
    private SpriteRenderer mPhotoFlashCover;
    [SerializeField, Child("AudioListener", true)]
    private AudioListener mAudioListener;
    [SerializeField, Child("HouseQteScreenCover", true)]
    private SpriteRenderer mHouseQteScreenCover;
    [SerializeField, Child("Sky", true)]
    private SkyCtrl mSkyCtrl;
    [SerializeField, Child("FogDust", true)]
    private FogDustCtrl mFogDustCtrl;


    private const float cCameraDistance = 164f;

    private RenderTexture mColorTexture;
    private float mAspect;
    private AssetReferenceGameObject _ref;

    public Camera GetCamera()
    {
        return mCamera;
    }

    public PoserCamera poser { get { return mPoser; } }

    /// <summary>
    /// Only enables the component; the base Awake is deferred to InitCore, so with
    /// ExecuteInEditMode the singleton setup happens only when Init is called.
    /// </summary>
    protected override void Awake()
    {
        enabled = true;
    }


    private void InitCore()
	{
        // prefab validate のため
        base.Awake();

        mPoser.SetCameraLerpTime(0.4306f, 0);
        mPoser.SetCameraEaseSpeed(600f);

        mPoser.SetAimMargin(new Vector3(5, 5));
        mPoser.SetUpdateType(PoserUpdateType.Fixed);

        // Kept out of edit mode so the editor does not create render textures or change culling
        // masks.
        if(Application.isPlaying ){
            EnableVolumeLight();
        }
    }

    public void Init(Player player)
    {
        InitCore();

        // Follows the player in 2D at the fixed distance of 164 units.
        poser.InitFollow2d(player, cCameraDistance);

        mSkyCtrl.Init();
        mFogDustCtrl.Init();
    }

    /// <summary>
    /// The poser is set to the Fixed update type in InitCore, so it is advanced here rather than in
    /// Update.
    /// </summary>
    private void FixedUpdate()
    {
        poser.MyUpdate();
        // talker の mix の原因になるため
        mAudioListener.transform.position = new Vector3( transform.position.x, -76f, 0);
    }

    //-------------------
    // camera quake

    public void EnableTrainQuake()
    {
        // The poser owns quake start and stop; this class only hands it the train quake component.
        poser.TryStartQuake(mTrainQuake);
    }
    public void DisableTrainQuake()
    {
        poser.TryStopQuake(mTrainQuake);
    }

    public void SetTrainSpeedRate( float rate )
    {
        mTrainQuake.SetSpeedRate( rate );
    }

    //---------------------

    private void EnableVolumeLight()
    {
        // Mask bit 256 is layer 8: it is added to the volume-light camera and removed from the
        // main camera, so that layer renders only into the texture.
        mVolumeLightCamera.cullingMask = mVolumeLightCamera.cullingMask
            | 256
            ;
        mCamera.cullingMask = mCamera.cullingMask
            & ~256
            ;

        InitRenderTexture();
    }

    public SpriteRenderer GetPhotoFlashCover()
    {
        return mPhotoFlashCover;
    }

    public SpriteRenderer GetTrainTunnelCover()
    {
        return mTrainTunnelCover;
    }
    public SpriteMask GetTrainTunnelCoverMask()
    {
        return mTrainTunnelCoverMask;
    }
    public SpriteMask GetRailBridgeMask()
    {
        return mRailBridgeMask;
    }

    public float GetCameraHalfWidth()
    {
        Camera camera = GetCamera();
        // Half the visible width in world units; for example, an orthographic size of 5 with a
        // 16:9 aspect gives 5 × 1.778 ≈ 8.89.
        return camera.orthographicSize * camera.aspect;
    }

    public void RegisterTrainBack(Transform train_back)
    {
        mTrainQuake.RegisterTrainBack(train_back);
    }
    public void ClearTrainBack()
    {
        mTrainQuake.ClearTrainBack();
    }

    //----------
    // 赤背景編

    private void InitRenderTexture()
    {
        // A 960×540 target with a 24-bit depth buffer, created again on every Init call that runs
        // in play mode.
        mColorTexture = new RenderTexture(960, 540, 24);
        mColorTexture.Create();

        mVolumeLightCamera.targetTexture = mColorTexture;

        // Published globally so any shader sampling _VolumeLightTexture reads the volume-light
        // camera's output.
        Shader.SetGlobalTexture("_VolumeLightTexture", mColorTexture);
    }

    public SpriteRenderer GetHouseQteScreenCover()
    {
        return mHouseQteScreenCover;
    }

    public SkyCtrl GetSkyCtrl()
    {
        return mSkyCtrl;
    }

    public FogDustCtrl GetFogDustCtrl()
    {
        return mFogDustCtrl;
    }
}
