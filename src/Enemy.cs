/*
 * Moves a running or standing enemy that becomes Debriable debris when cut. After
 * startRunningIfNeeded, FixedUpdate sets a constant force along the enemy's axis each step and, on
 * the first step, starts the move animation and a repeating speed cap. isVertical picks the axis
 * and direction the sign, and setFreezePositions locks the rigidbody to that axis.
 * DirectionTrigger turns it at corners via setVerticalDirection, unfreezeAllBeforeTurn and
 * smoothRotateAndMoveTo; hitting obstacles or other enemies reverses it through turnAroundNow.
 * Touching the running player ends the game unless god mode is on or the tutorial setup cleared
 * isDeadly.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This script is in charge of the enemy type. 
/// It will be fading out in the right direction and define where it can run to 
/// scaling it out and destroying it making its parent fading out if the enemy is killed( slashed ) by the player too.
/// </summary>
public class Enemy : Debriable
{
    /// <summary>
    /// Random runs with the chance passed to startRunningIfNeeded; AlwaysRun always runs; DoNotRun
    /// never starts from that call.
    /// </summary>
    public enum RunningType { DoNotRun, AlwaysRun, Random }
    public RunningType runningMode = RunningType.Random;
    public float heigthFromFloor;
    public bool alwaysRun = false;
    public float runSpeedFactor = 1f;
    [Header("Turn Around")]
    public float turnAroundCooldownTime = 1; //Time to wait before to turn around (the 3rd at 90° rotation)
    [Header("High Velocity Reduction")]
    public float HighVelocityReductionRatio = 0.5f;

    private Animator animator;
    private Rigidbody rb;

    /// <summary>
    /// isRunning enables the force in FixedUpdate; runningToLaunch means the animation and speed
    /// cap still have to start and is cleared once they do.
    /// </summary>
    private bool isRunning = false;
    private bool runningToLaunch = false;
    private float runningSpeed;

    /// <summary>
    /// False: runs along X with Z frozen; true: runs along Z with X frozen.
    /// </summary>
    public bool isVertical = false;
    public float direction;

    private Quaternion _smoothTargetRotation = Quaternion.identity;
    private Vector3 _smoothTargetPosition = Vector3.zero;
    private bool smoothRotationInProgress = false;

    private Transform m_transform;
    /// <summary>
    /// Offsets the turn-around target angle, which uses 90 plus the extra angle minus three times
    /// this value.
    /// </summary>
    public float customYRotation;

    /// <summary>
    /// Cleared only by the tutorial setup, so tutorial enemies do not end the game on contact.
    /// </summary>
    private bool isDeadly = true;
    private bool turnAroundInProgress = false;


    private ConstantForce m_constantForce;

    [Header("Tutorial")]
    public bool isTutorialEnemy;
    public SlashTutorialType TutorialType;
    private bool useTutorialMoveAnimation;
    public string UniqueId;

    void Start()
    {
        animator = GetComponent<Animator>();

        rb = GetComponent<Rigidbody>();
        m_constantForce = GetComponent<ConstantForce>();
        m_transform = transform;
        smoothRotationInProgress = false;
        turnAroundInProgress = false;
        // Replaces the inspector value with a random 1 to 1.3 seconds.
        turnAroundCooldownTime = 1f + Random.Range(0, 0.3f); //for little delay
        // A live enemy locks to its axis; one that starts as debris hides its first child instead.
        if (!isDebris)
        {
            setFreezePositions();
        }
        else // the first child must be the big parent gameobject
        {
            transform.GetChild(0).Deactivate();
        }
    }

    /// <summary>
    /// Set up the enemy by picking 1 among 3 possible option
    /// </summary>
    /// <param name="enemiesRunningPercent">The enemies running percent</param>
    public void startRunningIfNeeded(float enemiesRunningPercent, float speed)
    {
        // Example: Random mode with percent 0.3 runs when the draw falls below 0.3, about three
        // times in ten.
        if (runningMode == RunningType.AlwaysRun || (runningMode == RunningType.Random && Random.Range(0f, 1f) < enemiesRunningPercent))
        {
            isRunning = true;
            runningToLaunch = true;
            runningSpeed = speed;
        }
    }

    /// <summary>
    /// Rotates by rotationAngle on top of the current rotation and moves to targetPostion, both
    /// through the rigidbody over 0.5 s. smoothRotationInProgress blocks turnAroundNow until the
    /// move ends, then positions are frozen on the axis already set by setVerticalDirection.
    /// </summary>
    public void smoothRotateAndMoveTo(Vector3 rotationAngle, Vector3 targetPostion)
    {
        smoothRotationInProgress = true;
        _smoothTargetRotation = m_transform.rotation * Quaternion.Euler(rotationAngle);
        _smoothTargetPosition = targetPostion;
        float duration = 0.5f;
        rb.DORotate(_smoothTargetRotation.eulerAngles, duration);

        DOTween.Sequence().
        Append(rb.DOMove(_smoothTargetPosition, duration))
        .AppendCallback(() =>
       {
           setFreezePositions();
           smoothRotationInProgress = false;
       });
    }

    /// <summary>
    /// Raises the collision enter event.
    /// </summary>
    /// <param name="col">Col.</param>
    private void OnCollisionEnter(Collision col)
    {
        bool hitPlayer = col.gameObject.CompareTag("Player");
        // In god mode this collider pair stops colliding and nothing else happens.
        if (GameLoader.CurrentGameConfig.GodMode && hitPlayer)
        {
            Physics.IgnoreCollision(col.gameObject.GetComponent<Collider>(), GetComponent<Collider>());
            return;
        }


        if (!isDebris)
        {
            if (isDeadly && hitPlayer && GenericSingleton<MainLoop>.Instance.IsPlayerRunning)
            {
                // The name is cut at its first colon for GameOver; e.g. "Runner:3" gives "Runner".
                GenericSingleton<MainLoop>.Instance.GameOver(this.name.Split(':')[0]);
            }
            else if (col.gameObject.layer == Config.obstacleLayer || col.gameObject.layer == Config.enemyLayer)
            {
                turnAroundNow();
            }
            else if (col.gameObject.layer == Config.floorLayer)
            {
                // Landing on the floor layer shrinks the enemy over 1 s and destroys it half a
                // second after the shrink ends.
                float fadeDuration = 1f;
                gameObject.transform.DOScale(Vector3.zero, fadeDuration);
                Destroy(gameObject, fadeDuration + 0.5f);
            }
        }
        else
        {
            if (hitPlayer)
            {
                if (rb)
                {
                    // Halving the mass on each player hit makes the explosion force move it
                    // further. Ignoring the collider pair means this runs once per pair and the
                    // debris then passes through the player.
                    rb.mass *= 0.5f;
                    var forceMag = GameLoader.CurrentGameConfig.playerDebrisCollisionForce;
                    Physics.IgnoreCollision(col.gameObject.GetComponent<Collider>(), GetComponent<Collider>());
                    rb.AddExplosionForce(forceMag, transform.position, 30f);
                }
            }
        }
    }


    /// <summary>
    /// Call this to turn instantanely the enemy to its direction turn ( in buildings corners mostly )
    /// </summary>
    public void turnAroundNow()
    {
        // Ignored while a turn-around or a corner move runs. Flips direction, turning 0 into -1
        // since -0 equals 0, rotates over 0.5 s, then waits the cooldown before another turn is
        // allowed.
        if (!turnAroundInProgress && !smoothRotationInProgress)
        {
            turnAroundInProgress = true;
            direction = -direction;
            if (direction == 0) direction = -1;
            // Example: horizontal, customYRotation 0 and new direction -1 rotates to y = 90;
            // vertical with direction -1 adds 90, giving y = 180.
            float rotationAdditionalAngle = (isVertical) ? ((direction < 0) ? 90 : -90) : 0;
            DOTween.Sequence()
                .Append
                (
                    m_transform.DORotate(Vector3.up * (90f + rotationAdditionalAngle - customYRotation * 3) * (-direction), 0.5f)
                 )
                .AppendInterval(turnAroundCooldownTime)
                .AppendCallback
                (
                        () =>
                        {
                            turnAroundInProgress = false;
                        }
                );

            // Same axis here, so this reverses the rigidbody's velocity.
            setVerticalDirection(isVertical, direction);
        }
    }



    /// <summary>
    /// Call this when you setup the enemy first time , and after each turn around.
    /// </summary>
    /// <param name="vertical">If set to <c>true</c> means the enemy is going Horizontal if it is runned</param>
    public void setVerticalDirection(bool vertical, float d)
    {
        // Compared before isVertical is overwritten. Example: velocity (3, -1, 0) becomes (-3, -1,
        // 0) on the same axis and (0, -1, 3) when switching axis.
        bool sameAxis = isVertical == vertical;
        isVertical = vertical;
        direction = d;
        if (rb)
        {
            Vector3 vel = rb.velocity;
            // Swapping X and Z carries the current speed over to the new running axis; a turn
            // around on the same axis reverses it. The fall speed is kept.
            vel = sameAxis ? new Vector3(-vel.x, vel.y, -vel.z) : new Vector3(vel.z, vel.y, vel.x);
            rb.velocity = vel;
        }
    }

    /// <summary>
    /// Assigning FreezeRotation first drops earlier constraints, then the axis the enemy does not
    /// run along is frozen.
    /// </summary>
    public void setFreezePositions()
    {
        if (rb)
        {
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            if (isVertical)
            {
                rb.constraints |= RigidbodyConstraints.FreezePositionX;
            }
            else
            {
                rb.constraints |= RigidbodyConstraints.FreezePositionZ;
            }
        }
    }

    public void unfreezeAllBeforeTurn()
    {
        if (rb)
        {
            rb.constraints = RigidbodyConstraints.None;
        }
    }

    void FixedUpdate()
    {
        // Debris gets no running force or animation start.
        if (isDebris)
        {
            return;
        }
        if (isRunning && m_constantForce)
        {
            Vector3 run;
            if (isVertical)
            {
                // Vertical: positive direction goes +Z, otherwise -Z. Horizontal: zero or positive
                // goes -X, negative goes +X.
                run = direction > 0 ? Vector3.forward : Vector3.back;
            }
            else
            {
                run = direction >= 0 ? Vector3.left : Vector3.right;
            }

            // Set every step, so speed cuts in reduceHighVelocity carry into the force; e.g. speed
            // 2 and factor 1 gives magnitude 3.
            Vector3 force = runningSpeed * 1.5f * runSpeedFactor * run;
            m_constantForce.force = force;
        }
        if (isRunning && runningToLaunch && animator)
        {
            if (useTutorialMoveAnimation)
                animator.Play("MoveAnimationForTutorial");
            else
                animator.Play("MoveAnimation");
            // Starts the speed check every 0.2 s; runningToLaunch is cleared next, so this starts
            // once per launch.
            InvokeRepeating("reduceHighVelocity", 0.2f, 0.2f);
            runningToLaunch = false;

        }
    }

    /// <summary>
    /// When x speed reaches 9 either way, both x velocity and runningSpeed are multiplied by
    /// HighVelocityReductionRatio; with 0.5, -10 becomes -5 and the force halves. Only x speed is
    /// checked.
    /// </summary>
    private void reduceHighVelocity()
    {
        if (isRunning && rb && m_constantForce)
        {
            var vel = rb.velocity;
            if (Mathf.Abs(vel.x) >= 9)//max speed
            {

                rb.velocity = new Vector3(vel.x * HighVelocityReductionRatio, vel.y, vel.z);
                runningSpeed *= HighVelocityReductionRatio;
            }
        }
    }

    /// <summary>
    /// Editor context-menu entry that starts a run at speed 0.15.
    /// </summary>
    [ContextMenu("Run")]
    public void testRun()
    {
        isRunning = true;
        runningToLaunch = true;
        runningSpeed = 0.15f;
    }

    /// <summary>
    /// Makes this a harmless, always-running tutorial enemy and places a tutorial trigger as its
    /// child, shifted in -x by an amount chosen from the camera aspect ratio. Slash uses short
    /// offsets; other types use long offsets and link the trigger to this enemy.
    /// </summary>
    public void programSlashTutorialOnThisEnemy(SlashTutorialType type)
    {

        isTutorialEnemy = true;
        TutorialType = type;
        isDeadly = false;
        runningMode = RunningType.AlwaysRun;
        alwaysRun = true;
        isRunning = true;
        runningToLaunch = true;
        useTutorialMoveAnimation = true;

        var position = transform.position;
        if (type == SlashTutorialType.Slash)
        {
            if (CameraManager.aspect > CameraManager.aspect_iPhoneX)
                position.x -= 12;
            else if (CameraManager.aspect <= CameraManager.aspect_Wide3_2)
                position.x -= 10.5f;
            else
                position.x -= 11;
        }
        else
        {
            if (CameraManager.aspect > CameraManager.aspect_iPhoneX)
                position.x -= 45;
            else if (CameraManager.aspect <= CameraManager.aspect_iPad)
                position.x -= 32;
            else if (CameraManager.aspect <= CameraManager.aspect_Wide3_2)
                position.x -= 31f;
            else
                position.x -= 36;
        }

        // Parented to this enemy so the trigger moves with it, and put on the enemy's layer.
        var instanceTuto = Object.Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_TutorialTrigger,
            position, Quaternion.identity, transform);
        instanceTuto.layer = gameObject.layer;
        var newTutoTrigger = instanceTuto.GetComponent<TutorialTrigger>();
        if (newTutoTrigger)
        {
            if (type == SlashTutorialType.Slash)
            {
                newTutoTrigger.tutorial = GestureTutorialUI.TutoType.Slash;
            }
            else
            {
                newTutoTrigger.tutorial = GestureTutorialUI.TutoType.SlashLongDistance;
                newTutoTrigger.relatedObject = transform;
            }
        }
    }
}
