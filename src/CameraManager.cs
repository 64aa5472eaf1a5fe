/*
 * Drives a follow camera for a runner-style game. Once switched into game mode, it reparents
 * itself under a holder transform. Each LateUpdate then moves that holder toward a point offset
 * from `toFollow`, with one SmoothDamp pass for height and another for the horizontal axis. Other
 * code picks the offset and damping by setting state flags: per-frame grounded and run info,
 * dying, the slash tutorial, timed show-more-level, and building occlusion from trigger contact.
 * Rotation slerps toward the followed rotation plus a correction that depends on screen aspect.
 * Separate helpers tween the field of view for a speed boost and run a district Animator clip
 * whose interruption hands control back to the game camera.
 */
using DG.Tweening;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Filled from the Camera in Awake and compared against the aspect thresholds when the
    /// resolution rotation is chosen.
    /// </summary>
    public static float aspect;

    [Header("Smooth Follow")]
    [SerializeField]
    private Transform target;

    /// <summary>
    /// The goal point each frame is this transform's position plus desiredDistance rotated by its
    /// rotation, so the offsets below are in its local axes.
    /// </summary>
    public Transform toFollow;

    private Vector3 origin_offset;
    private Quaternion origin_rotation;

    /// <summary>
    /// gameCamera picks the mode; clearing gameCameraSwitchedDone makes the next LateUpdate redo
    /// the one-time parenting setup for that mode.
    /// </summary>
    private bool gameCamera = false;
    private bool gameCameraSwitchedDone = false;
    public GameObject gameCameraHolder;

    [Header("Distances")]
    public Vector3 defaultDistance = new Vector3(-0.5f, 0f, 0f);
    public Vector3 maxJumpDistance = new Vector3(3.1f, 0f, 0f);
    public Vector3 deathDistance = new Vector3(-1.1f, 0f, 0f);
    public Vector3 buildingFallDistance = new Vector3(-0.5f, 0f, -3f);
    public Vector3 slashTutorialDistance = new Vector3(-1.2f, 0f, 0f);
    public Vector3 showMoreLevelDistance = new Vector3(3.1f, 0f, 0f);

    private Vector3 currentDistance;
    /// <summary>
    /// Offset used by LateUpdate; many methods overwrite it, and the tutorial, occlusion and
    /// show-more branches in LateUpdate override it again every frame.
    /// </summary>
    private Vector3 desiredDistance;

    /// <summary>
    /// Multiplied by deltaTime and passed as SmoothDamp's smoothTime, so a larger value is slower:
    /// 60 at a 1/60 s frame gives a smoothTime of 1 s, while 8 gives about 0.13 s.
    /// </summary>
    public float smoothSpeedDistance = 60f;
    /// <summary>
    /// Rate per second at which maxSpeedDst, the horizontal speed cap, grows back after being reset
    /// to zero.
    /// </summary>
    public float easeInSpeedDistance = 1f;

    [Header("Jump speeds")]
    public float smoothSpeedUp = 9f;
    public float smoothSpeedDown = 4f;

    private bool mRunHorizontal;
    private bool mGrounded;
    private bool mDeath;
    private bool mDeath_JustDiedOnWideFloor;

    [Header("Fall along Buildings")]
    public float smoothSpeedFallBuilding = 3f;

    private bool mFallFromBuilding;

    [Header("Slash Tutorial")]
    public float smoothSpeedTutorial = 3f;

    private bool mSlashTutorial;

    [Header("Show More Level")]
    public float smoothSpeedShowMore = 10f;

    public float showMoreDuration = 1f;

    private bool mShowMoreLevel;
    private bool mShowMoreOnTurn;

    public float smoothSpeedLevel = 3f;

    [Header("Turn Show More Level")]
    public float smoothSpeedShowMoreOnTurn = 10f;

    private float showMoreOnTurnDuration = 2.5f;

    [Header("Camera building occlusion")]
    public float smoothSpeedBuildingOcclusion = 4f;

    public float buildingOcclusionDuration = 0.3f;

    private bool mBuildingOcclusion;

    public bool mInTutorials;

    /// <summary>
    /// Max-speed cap for the horizontal SmoothDamp, scaled by timeScale. It is reset to 0 when a
    /// state ends so movement eases in again, and set to 10000 or more to lift the cap.
    /// </summary>
    private float maxSpeedDst;

    static string buildingTag = "Building";
    static string districtAnimTag = "DistrictCamAnim";

    /// <summary>
    /// Base FOV for the speed-boost tween, captured from MainLoop's camera.
    /// </summary>
    private float initFov;

    private Quaternion defaultCamRotation;
    private Quaternion defaultHolderRotation;
    /// <summary>
    /// Aspect correction applied on top of toFollow's rotation; computed once per switch into game
    /// mode.
    /// </summary>
    private Quaternion resolutionRotation;

    /// <summary>
    /// Scratch values for restoring the camera's local pose after reparenting.
    /// </summary>
    private Vector3 localPos;
    private Quaternion localRot;
    private Vector3 localScl;

    private Transform holderTransform;
    private Transform targetTransform;
    private Transform mTransform;


    [Header("Rotation speeds")]
    public float resolutionRotationDamp = 0.2f;
    public float turnRightRotationDamp = 20f;
    public float turnLeftRotationDamp = 1.2f;
    /// <summary>
    /// Multiplied by deltaTime as the Slerp fraction: at 1/60 s, 20 closes a third of the gap per
    /// frame and 1.2 about 2%.
    /// </summary>
    private float rotationDamp;

    /// <summary>
    /// Single slot, so a second focusOnThis before backToPreviousFocus loses the original target.
    /// </summary>
    private Transform previousFollow;

    private bool freezeCamera = false;

    [Header("Resolution Rotation")]
    public Vector3 CamRotIphone6Aspect = new Vector3( 3.12f, -67.91f, 0f );
    public Vector3 CamRotIphoneXAspect = new Vector3( 3.12f, -70.72f, 0f );
    public Vector3 CamRotIPadAspect = new Vector3( 3.12f, -59f, 0f );

    /// <summary>
    /// Velocity state for the vertical and horizontal SmoothDamp passes; zeroed when show-more,
    /// occlusion or the tutorial ends.
    /// </summary>
    private Vector3 smoothDampVelocity1 = Vector3.zero;
    private Vector3 smoothDampVelocity2 = Vector3.zero;

    public static float aspect_iPhoneX = 1.9f;
    public static float aspect_iPad = 1.34f;
    public static float aspect_Wide3_2 = 1.51f;


    private void Awake()
    {
        mTransform = transform;
        holderTransform = gameCameraHolder.transform;

        gameCamera = false;
        gameCameraSwitchedDone = false;

        targetTransform = target.transform;

        currentDistance = defaultDistance;
        desiredDistance = defaultDistance;

        mDeath = false;
        mDeath_JustDiedOnWideFloor = false;

        aspect = GetComponent<Camera>().aspect;

        mSlashTutorial = false;

        mFallFromBuilding = false;

        mShowMoreLevel = false;

        mBuildingOcclusion = false;

        freezeCamera = false;

        initFov = GenericSingleton<MainLoop>.Instance.gameCamera.fieldOfView;
    }


    // note that camera rotation follow rotation, using offset (holder rot and rot are proposrtional to each other, ordered differently : euler -> rot -> holder since holder is the parent)

    // also note we match local position too even if it is proportional, otherwise it acts as a chain of syncing, like an elastic band

    void LateUpdate()
    {
        if ( !gameCameraSwitchedDone )
        {
            gameCameraSwitchedDone = true;

            if ( gameCamera )
            {
                // SetParent with worldPositionStays changes the local values, so they are saved
                // first and restored after. The non-game branch parents the camera to target and
                // the holder is snapped onto target's pose, so the camera keeps its place relative
                // to target.
                localPos = mTransform.localPosition;
                localRot = mTransform.localRotation;
                localScl = mTransform.localScale;

                holderTransform.position = targetTransform.position;
                holderTransform.rotation = targetTransform.rotation;
                holderTransform.localScale = targetTransform.localScale;

                mTransform.SetParent( holderTransform, true );

                mTransform.localPosition = localPos;
                mTransform.localRotation = localRot;
                mTransform.localScale = localScl;

                // Must be captured before startCameraRotationForiPhoneX, which reads both.
                defaultHolderRotation = holderTransform.rotation;
                defaultCamRotation = localRot;

                startCameraRotationForiPhoneX();

                rotationDamp = resolutionRotationDamp;
            }
            else
            {
                // Outside game mode the camera rides target directly and the holder is not driven.
                mTransform.parent = target;
            }
        }

        if ( gameCamera )
        {
            Vector3 toPosition = toFollow.position + toFollow.rotation * desiredDistance;

            Vector3 pos = holderTransform.position;

            // The height pass defaults to the slower down factor; it only switches to the up
            // factor when the holder is below the goal and the player is airborne.
            float speedDistance = smoothSpeedDown;
            if ( pos.y < toPosition.y )
            {
                if ( !mGrounded )
                {
                    speedDistance = smoothSpeedUp;

                    if ( !mDeath )
                    {
                        // Switching to the jump offset lifts the horizontal cap so the camera can
                        // swing out at once.
                        if ( !desiredDistance.Equals( maxJumpDistance ) )
                        {
                            maxSpeedDst = 10000f;
                        }

                        desiredDistance = maxJumpDistance;
                    }
                }
            }
            else
            {
                speedDistance = smoothSpeedDown;

                // Descending in the air returns to the default offset and zeroes the cap so the
                // horizontal move eases in.
                if ( !mGrounded && !mDeath && !mFallFromBuilding )
                {
                    if ( !desiredDistance.Equals( defaultDistance ) )
                    {
                        maxSpeedDst = 0f;
                    }

                    desiredDistance = defaultDistance;
                }

                // While falling along a building, only z eases toward buildingFallDistance.z. At
                // 1/60 s the fraction is 3*0.0167, about 5% per frame. This also replaces a death
                // offset's x and y with the default ones.
                if ( !mGrounded && pos.y>toPosition.y && mFallFromBuilding )
                {
                    desiredDistance.x = defaultDistance.x;
                    desiredDistance.y = defaultDistance.y;
                    desiredDistance.z = Mathf.Lerp( desiredDistance.z, buildingFallDistance.z, smoothSpeedFallBuilding*Time.deltaTime );
                }
            }

            // The tutorial takes precedence over every offset chosen above.
            if ( mSlashTutorial )
            {
                maxSpeedDst = 10000f;

                speedDistance = smoothSpeedTutorial;

                desiredDistance = slashTutorialDistance;
            }
            else
            {
                // Occlusion outranks show-more unless a building fall is under way. The tutorial
                // and occlusion branches leave smoothSpeedDistance alone, so the 8 set when those
                // states begin stays in force.
                if ( mBuildingOcclusion && !mFallFromBuilding )
                {
                    speedDistance = smoothSpeedBuildingOcclusion;

                    desiredDistance = defaultDistance;

                    maxSpeedDst = 1000000f;
                }
                else if ( mShowMoreLevel )
                {
                    maxSpeedDst = 1000000f;

                    speedDistance = smoothSpeedLevel;
                    desiredDistance = showMoreLevelDistance;

                    smoothSpeedDistance = mShowMoreOnTurn ? smoothSpeedShowMoreOnTurn : smoothSpeedShowMore;
                }
                else
                {
                    smoothSpeedDistance = 60f;
                }
            }

            // Only the y of this pass is used.
            Vector3 ySdampPos = Vector3.SmoothDamp( pos, toPosition, ref smoothDampVelocity1, speedDistance * Time.deltaTime );

            // After a reset to 0 with easeInSpeedDistance 1, the cap after half a second is 0.5
            // units per second, times timeScale.
            maxSpeedDst += Time.deltaTime * easeInSpeedDistance;
            Vector3 partialSdampPos = Vector3.SmoothDamp( pos, toPosition, ref smoothDampVelocity2, smoothSpeedDistance * Time.deltaTime, maxSpeedDst * Time.timeScale );

            toPosition.y = ySdampPos.y;

            // Only one horizontal axis is smoothed: z when running horizontally, otherwise x; the
            // other axis snaps to the goal.
            if ( mRunHorizontal )
            {
                if ( mInTutorials )
                {
                    // In tutorials the smoothed z is clamped between the current z and the goal,
                    // so it never overshoots or backs off. For example, pos.z 0, goal 5 and a
                    // smoothed 5.2 gives 5.
                    if ( pos.z < toPosition.z )
                    {
                        toPosition.z = Mathf.Clamp( partialSdampPos.z, pos.z, toPosition.z );
                    }
                    else if ( pos.z > toPosition.z )
                    {
                        toPosition.z = Mathf.Clamp( partialSdampPos.z, toPosition.z, pos.z );
                    }
                    else
                    {
                        toPosition.z = partialSdampPos.z;
                    }
                }
                else
                {
                    toPosition.z = partialSdampPos.z;
                }
            }
            else
            {
                toPosition.x = partialSdampPos.x;
            }

            // The correction is applied in toFollow's frame, after its rotation.
            Quaternion euler = toFollow.rotation * resolutionRotation;
            Quaternion rot = Quaternion.Slerp( holderTransform.rotation, euler, rotationDamp * Time.deltaTime );

            // When frozen, the SmoothDamp velocities above have already been updated, but the
            // holder stays put.
            if ( freezeCamera ){ return; } // don't update pos and rot

            holderTransform.SetPositionAndRotation( toPosition, rot );
        }
    }


    /// <summary>
    /// Takes effect at the next LateUpdate.
    /// </summary>
    public void startGameCamera()
    {
        gameCamera = true;
        gameCameraSwitchedDone = false;
    }

    public void stopGameCamera()
    {
        gameCamera = false;
        gameCameraSwitchedDone = false;
    }

    /// <summary>
    /// Snaps the holder onto target and resets every state flag, offset, cap and damping to
    /// defaults, then re-enables the camera Animator.
    /// </summary>
    public void targetMovedByScript()
    {
        holderTransform.SetPositionAndRotation( targetTransform.position, defaultHolderRotation );

        holderTransform.localScale = targetTransform.localScale;

        currentDistance = defaultDistance;

        desiredDistance = defaultDistance;

        mDeath = false;
        mDeath_JustDiedOnWideFloor = false;

        easeInSpeedDistance = 1f;

        maxSpeedDst = 0f;

        mSlashTutorial = false;

        mFallFromBuilding = false;

        mShowMoreLevel = false;

        mBuildingOcclusion = false;

        freezeCamera = false;

        initFov = GenericSingleton<MainLoop>.Instance.gameCamera.fieldOfView;

        rotationDamp = resolutionRotationDamp;

        Animator anim = GenericSingleton<MainLoop>.Instance.gameCamera.GetComponent<Animator>();
        anim.enabled = true;
    }


    /// <summary>
    /// An aspect above 1.9 picks the iPhoneX angles, an aspect of 1.34 or less picks the iPad
    /// angles, and anything between picks the iPhone6 angles. DeltaAngle gives the shortest signed
    /// difference, so a default yaw of 292.09 against -70.72 gives -2.81.
    /// </summary>
    public void startCameraRotationForiPhoneX()
    {
        Vector3 cameraRot;

        if ( aspect > aspect_iPhoneX )
        {
            cameraRot = CamRotIphoneXAspect;
        }
        else if(aspect <= aspect_iPad)
        {
            cameraRot = CamRotIPadAspect;
        }
        else
        {
            cameraRot = CamRotIphone6Aspect;   
        }

        Vector3 holderEuler = defaultHolderRotation.eulerAngles;

        Vector3 camEulerRotation = defaultCamRotation.eulerAngles;

        Vector3 resolutionDelta;
        resolutionDelta.x = Mathf.DeltaAngle( 360f+camEulerRotation.x, 360f + cameraRot.x  );
        resolutionDelta.y = Mathf.DeltaAngle( 360f+camEulerRotation.y, 360f+cameraRot.y );
        resolutionDelta.z = Mathf.DeltaAngle( 360f+camEulerRotation.z, 360f+cameraRot.z );

        resolutionRotation = Quaternion.Euler( resolutionDelta );
    }

    /// <summary>
    /// smoothSpeedLevel is set after showMoreLevelNow because that call resets it to 3.
    /// </summary>
    public void playerIsAboutToTurn(float direction)
    {
        changeRotationDamp( direction );

        showMoreLevelNow( true );

        smoothSpeedLevel = 25f;
    }

    public void playerJustTurn(float direction)
    {
        changeRotationDamp( direction );
    }

    /// <summary>
    /// A positive direction picks turnLeftRotationDamp; zero or negative picks
    /// turnRightRotationDamp.
    /// </summary>
    void changeRotationDamp(float direction)
    {
        if ( direction > 0f )
        {
            rotationDamp = turnLeftRotationDamp;
        }
        else
        {
            rotationDamp = turnRightRotationDamp;
        }
    }


    public void showMoreLevelNow( bool isForTurn=false )
    {
        mShowMoreLevel = true;
        mShowMoreOnTurn = isForTurn;

        smoothSpeedLevel = 3f;

        float rightDuration = isForTurn ? showMoreOnTurnDuration : showMoreDuration;

        // Restarting the timer means repeated calls extend the state rather than stacking.
        CancelInvoke( "stopShowMoreLevel" );
        Invoke( "stopShowMoreLevel", rightDuration );

        desiredDistance = showMoreLevelDistance;

        smoothSpeedDistance = isForTurn ? smoothSpeedShowMoreOnTurn : smoothSpeedShowMore;
    }

    /// <summary>
    /// Ends the state and zeroes the cap and velocities so the return eases in from rest.
    /// </summary>
    public void stopShowMoreLevel()
    {
        mShowMoreLevel = false;

        maxSpeedDst = 0f;

        smoothDampVelocity1 = Vector3.zero;
        smoothDampVelocity2 = Vector3.zero;

        smoothSpeedDistance = 60f;
    }

    public void updateInfoForThisFrame( bool isGrounded, bool runHorizontal, bool justHitABuilding )
    {
        mRunHorizontal = runHorizontal;

        mGrounded = isGrounded;

        // Landing restores the default offset unless dying, show-more or the tutorial holds its
        // own offset.
        if (isGrounded && !mDeath && !mShowMoreLevel && !mSlashTutorial )
        {
            desiredDistance = defaultDistance;
        }

        if ( !mDeath )
        {
            if ( justHitABuilding )
            {
                // Hitting a building while airborne starts the building-fall mode; hitting it
                // while grounded clears MainLoop's flag instead.
                mFallFromBuilding = !isGrounded;

                if (isGrounded)
                {
                    GenericSingleton<MainLoop>.Instance.justHitBuilding = false;
                }
            }
            else
            {
                if ( isGrounded )
                {
                    mFallFromBuilding = false;
                }
            }
        }
        else
        {
            // Once dying, only a death on a wide floor changes the fall flag, forcing the
            // building-fall z easing.
            if ( mDeath_JustDiedOnWideFloor ){ mFallFromBuilding = true; }
        }
    }

    public void justDiedOnWideFloor()
    {
        mDeath_JustDiedOnWideFloor = true;
    }

    public void isDying()
    {
        mDeath = true;

        // Rising and falling branches skip their offset changes while mDeath is set, so this
        // offset persists.
        desiredDistance = deathDistance;
    }

    public void setInSlashTutorial(bool isInSlashTutorial)
    {
        mSlashTutorial = isInSlashTutorial;

        if ( isInSlashTutorial )
        {
            desiredDistance = slashTutorialDistance;

            // Not restored by LateUpdate while the tutorial flag stays set.
            smoothSpeedDistance = 8f;
        }
        else
        {
            // Leaving resets the cap, velocities and smoothing so the return eases in.
            maxSpeedDst = 0f;

            smoothDampVelocity1 = Vector3.zero;
            smoothDampVelocity2 = Vector3.zero;

            smoothSpeedDistance = 60f;
        }
    }

    /// <summary>
    /// Unlike setInSlashTutorial(false), this leaves the cap, velocities and smoothSpeedDistance as
    /// they are.
    /// </summary>
    public void avoidSlashTutorialConflict()
    {
        mSlashTutorial = false;
    }

    public void focusOnThis(Transform focusTarget)
    {
        previousFollow = toFollow;
        toFollow = focusTarget;
    }

    public void backToPreviousFocus()
    {
        toFollow = previousFollow;
    }


    /// <summary>
    /// Runs every physics step while overlapping. A platform building stops the district clip and
    /// reports a hit to MainLoop, with no occlusion. Any other building restarts the occlusion
    /// timer, so occlusion ends buildingOcclusionDuration after the last contact.
    /// </summary>
    void OnTriggerStay( Collider other )
    {
        if ( other.CompareTag( buildingTag ) )
        {
            BuildingCollider bCol = other.GetComponent<BuildingCollider>();
            if ( bCol && bCol.isPlatformBuilding )
            {
                stopDistrictCamAnimIfNeeded();
                GenericSingleton<MainLoop>.Instance.playerJustHitABuilding();
                return;
            }

            if ( !mFallFromBuilding )
            {
                mBuildingOcclusion = true;

                CancelInvoke("stopBuildingOcclusion");
                Invoke("stopBuildingOcclusion", buildingOcclusionDuration);

                desiredDistance = defaultDistance;

                smoothSpeedDistance = 8f;
            }
        }
    }

    /// <summary>
    /// Mirrors stopShowMoreLevel: the flag is cleared and the horizontal pass restarts from zero
    /// speed.
    /// </summary>
    public void stopBuildingOcclusion()
    {
        mBuildingOcclusion = false;

        maxSpeedDst = 0f;

        smoothDampVelocity1 = Vector3.zero;
        smoothDampVelocity2 = Vector3.zero;

        smoothSpeedDistance = 60f;
    }

    public void freezeCameraNow()
    {
        freezeCamera = true;
    }

    public void unFreezeCamera()
    {
        freezeCamera = false;
    }

    /// <summary>
    /// Kills any running boost, then zooms to 1.05 times initFov over 0.4 s, back over 0.8 s, and
    /// finally sets initFov exactly. For example, 60 goes to 63 and back. The tweened value starts
    /// from the current FOV, so an interrupted boost continues from wherever it was.
    /// </summary>
    public void speedBoostEffect()
    {
        Camera gameCamera = GenericSingleton<MainLoop>.Instance.gameCamera;
        float fov = gameCamera.fieldOfView;
        float finalFov = initFov*1.05f;
        float durationIn = 0.4f;
        float durationOut = durationIn * 2f;

        DOTween.Kill( "BoostCamEffect", false );
        DOTween.Sequence().AppendCallback(delegate {

            DOTween.To(() => fov, x => fov = x, finalFov, durationIn).OnUpdate(() => { gameCamera.fieldOfView = fov; }).SetId("BoostCamEffect");
        
        }).SetEase( Ease.InOutSine ).AppendInterval(durationIn).AppendCallback(delegate {

            DOTween.To(() => fov, x => fov = x, initFov, durationOut).OnUpdate(() => { gameCamera.fieldOfView = fov; }).SetId("BoostCamEffect");
        
        }).SetEase( Ease.InOutSine ).AppendInterval(durationOut).AppendCallback(delegate {

            gameCamera.fieldOfView = initFov;

        }).SetId("BoostCamEffect");
    }

    /// <summary>
    /// Plays the district clip on every layer from its start, re-enabling the Animator first.
    /// </summary>
    public void playDistrictCamAnim()
    {
        Camera gameCamera = GenericSingleton<MainLoop>.Instance.gameCamera;
        Animator anim = gameCamera.GetComponent<Animator>();
        anim.enabled = true;
        anim.Play(districtAnimTag, -1, 0f);
    }

    /// <summary>
    /// Only when the district clip is playing does this jump it to its end, disable the Animator
    /// and request game mode, which reparents the camera at the next LateUpdate.
    /// </summary>
    public void stopDistrictCamAnimIfNeeded()
    {
        Camera gameCamera = GenericSingleton<MainLoop>.Instance.gameCamera;
        Animator anim = gameCamera.GetComponent<Animator>();
        if ( anim.enabled )
        {
            if(anim.GetCurrentAnimatorStateInfo(0).IsName(districtAnimTag))
            {
                anim.Play(districtAnimTag, -1, 1f);
                anim.enabled = false;

                startGameCamera();
            }
        }
    }
}
