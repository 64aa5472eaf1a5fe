/*
 * Builds one stretch of level by procedural generation and then fills it with pickups, spawners
 * and tutorial triggers. buildIt walks along x from the segment's own position, one platform per
 * step, until distance is covered. Each step picks a height change, ramps, mountain, turn, stacked
 * secondaries, an optional vertical branch after a turn, a warp and a car lane. Every platform
 * except district ones is handed to the populatePlatform coroutine, which walks it in
 * starsDistance steps and places items under shared cooldowns. Fields such as currentPosY,
 * previousPlatform, previousWasVertical and lastSecondariesPositions carry state from one step,
 * and one buildIt call, to the next. FixedUpdate destroys the segment once it has scrolled past
 * Config.killX.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelSegment : MonoBehaviour
{
	
	/// <summary>
	/// Length along x that buildIt fills. The loop only checks it before each step, so the last
	/// platform, warp or car lane can run past it; realDistance records the span actually built.
	/// </summary>
	public float distance = 100;
	
	/// <summary>
	/// Lower z bound for turns: a platform below it that turns is forced to TurnLeft. A vertical
	/// branch after a TurnRight is capped at 90% of the room down to this bound.
	/// </summary>
	public float minDepth = 30;
	
	/// <summary>
	/// Upper z bound for turns: above it a turn is forced to TurnRight. A vertical branch after a
	/// TurnLeft is capped at 90% of the room up to this bound.
	/// </summary>
	public float maxDepth = 120;

	[Header("Plateforms")]
	
	public int minPlatformLength = 1;
	
	/// <summary>
	/// Exclusive upper bound of the integer Random.Range, so with 1 and 7 main platforms get
	/// lengths 1 to 6. It is also passed to the tutorial platform setters.
	/// </summary>
	public int maxPlatformLength = 7;

	/// <summary>
	/// Same exclusive bound rule applies to the vertical lengths, so 2 and 7 give 2 to 6.
	/// </summary>
	public int minVerticalLength = 2;
	public int maxVerticalLength = 7;
	
	/// <summary>
	/// Height floor for main platforms. Going below it clamps the height and queues three forced
	/// climbs.
	/// </summary>
	public float minPlatformY = 15;
	
	/// <summary>
	/// Height ceiling for main platforms. Going above it clamps the height and queues two forced
	/// drops.
	/// </summary>
	public float maxPlatformY = 50;

	/// <summary>
	/// Guards the AdditionalFloors adjustment, since min and max platform heights are changed in
	/// place and would otherwise rise on every rebuild.
	/// </summary>
	private bool additionalFloorsAdded;
	
	/// <summary>
	/// Chance that a step changes height at all. Otherwise the step is plain and keeps its height.
	/// </summary>
	public float HeightChangePercent = .7f;
	
	/// <summary>
	/// Chance that a main platform ends in a turn and spawns a vertical branch. Above 0.5 it also
	/// lets a district trigger follow a TurnRight.
	/// </summary>
	public float turnsDensity = .2f;

	[Header("Secondaries")]
	
	public float secondariesDensity = .8f;
	
	/// <summary>
	/// Exclusive upper bound of Random.Range(1, maxNbOfSecondaries), so the default 3 gives one or
	/// two secondaries.
	/// </summary>
	public int maxNbOfSecondaries = 3;
    
	/// <summary>
	[Header("Populate")]
    /// Cooldown between stars and stars, and between enemies and ennemies
    /// </summary>
    public int minSpaceBtwItems = 3;
    
    /// <summary>
    /// Cooldown between stars and enemies
    /// </summary>
	public int minSpaceBtwEnemiesOrObstacles = 9;
	
	[Header("Fragments")]
	
	public float starsDensity = .15f;
	
	/// <summary>
	/// Lift of the item row above the platform start. Enemy and obstacle spawners subtract it again
	/// to sit on the floor.
	/// </summary>
	public float starPosHeightFromFloor = .4f;
	
	/// <summary>
	/// Step length of populatePlatform: a platform gets floor(width / starsDistance) steps, and all
	/// cooldowns and pattern lengths count in these steps.
	/// </summary>
	public float starsDistance = 1;

	[Header("Fragments Patterns")]
	
	public float patternsDensity = 1;
	/// <summary>
	/// Chance that a fragment pattern is built 3 or 6 units higher than the item row.
	/// </summary>
	public float airPatternDensity = .3f;
	/// <summary>
	/// Chance of a landmark instead of a normal pattern, multiplied by secondaries_posFromTop. A
	/// main platform that had secondaries drawn has that value set to 0 and so gets no landmark.
	/// </summary>
	public float fragLandmarkDensity = 0.2f;

	[Header("Enemies")]
    
    public float enemiesDensity = .1f;
    
    /// <summary>
    /// Passed to each enemy spawner, except on tutorial platforms where 0 is passed.
    /// </summary>
    public float enemiesRunningPercent = .6f;

    public float enemiesSpeed = 1f;

    [Header("Warp")]
    public float warpDensity = .2f;

    [Header("Obstacles")]
    public float obstaclesDensity = 0.1f;

    [Header("Cars Jump")]
    public float carsJumpDensity = 0.1f;

    [Header("Bonus")]
    public float bonusDensity = .05f;

    [Header("Vars")]
    public bool isFirstSegmentOfLevel = false;
    /// <summary>
    /// Makes the first platform of this segment the third tutorial platform and keeps secondaries
    /// off it.
    /// </summary>
    public bool isSecondSegmentOfLevel = false;
    
    /// <summary>
    /// Last main or vertical platform built. Its ramp2Type and PlatformIndex seed the next
    /// platform, and buildIt reads its exit height after the loop.
    /// </summary>
    public Platform previousPlatform;
    /// <summary>
    /// Set when the last step ended with a warp, cleared otherwise.
    /// </summary>
    public bool previousWasWarp = false;
    /// <summary>
    /// When set, the next step is forced flat with no warp. This holds across buildIt calls until a
    /// step without a turn clears it.
    /// </summary>
    public bool previousWasVertical = false;

    /// <summary>
    /// Ramp2 positions of the secondaries built for the latest main platform that got any. A step
    /// without secondaries leaves the list unchanged. Null means there are none to check against.
    /// </summary>
    public List<Vector3> lastSecondariesPositions = null;
    
    /// <summary>
    /// z where the last step ended, after any vertical branch.
    /// </summary>
    public float lastPosZ;
    
    /// <summary>
    /// -99 means no height yet, so buildIt draws a random start height. Afterwards it holds the
    /// height where the next platform should start.
    /// </summary>
    public float currentPosY = -99 ;
    
    /// <summary>
    /// One floor in world units; every height change is a whole number of floors times this.
    /// </summary>
    public float FloorHeight = 2.5f;
    
    /// <summary>
    /// Holds the start x during buildIt, then the built span. FixedUpdate uses half of it to find
    /// the segment's middle.
    /// </summary>
    public float realDistance = 0;
    
    Transform m_transform;
    
    public Vector3 firstPos = Vector3.zero;

    /// <summary>
    /// Static, so triggers from every segment share one list. Destroyed triggers remain as entries
    /// and are skipped by the Unity null test when reactivated.
    /// </summary>
    public static List<TutorialTrigger> tutorialTriggers = new List<TutorialTrigger>();

    /// <summary>
    /// Limits each buildIt call to at most one district trigger.
    /// </summary>
    bool districtChanged = false;
    /// <summary>
    /// Copied from this object in Awake and applied to every platform, warp, spawner and pickup
    /// instantiated here.
    /// </summary>
    int gameObjectLayer = 8;

    /// <summary>
    /// These four flags are cached from the game config in Awake and gate each kind of item in
    /// populatePlatform.
    /// </summary>
    private bool starsEnabled = false;
    private bool enemiesEnabled = false;
    private bool obstaclesEnabled = false;
    private bool bonusEnabled = false;
    /// <summary>
    /// Reads the config flags, registers the segment with DistrictManager and clears leftover
    /// secondary positions before any build.
    /// </summary>
    void Awake() {
	    starsEnabled = GameLoader.CurrentGameConfig.starsEnabled;
	    enemiesEnabled = GameLoader.CurrentGameConfig.enemiesEnabled;
	    obstaclesEnabled = GameLoader.CurrentGameConfig.obstaclesEnabled;
	    bonusEnabled = GameLoader.CurrentGameConfig.bonusEnabled;
	    m_transform = transform;

	    DistrictManager.changeLevel(this);

		gameObjectLayer = this.gameObject.layer;
		this.lastSecondariesPositions = null;
    }

	/// <summary>
	/// Removes the segment once its middle passes killX. For example, a start x of -150 with a span
	/// of 100 gives -100, which is below a killX of -90. It calls the segment manager before
	/// destroying itself.
	/// </summary>
	void FixedUpdate()
    {
        // Self-nettoyage depuis la fin
        if (m_transform.localPosition.x + realDistance / 2 < Config.killX)
        {
            GenericSingleton<Config>.Instance.SegmentManager.builtNewLevelSegments_InCoroutine(0);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Generates the whole segment. fromEditor is passed to each Platform.buildIt. synchronous
    /// makes populatePlatform run to the end at once instead of one step per frame.
    /// </summary>
    public void buildIt(bool fromEditor, bool synchronous)
    {
        districtChanged = false;
        
        m_transform = transform;

        Vector3 pos = m_transform.position;
        // Start x; the loop measures distance from here.
        float x = pos.x;
        
        var tutoIsInProgress = GenericSingleton<MainLoop>.Instance.tutorialIsInProgress();

        int additionalFloors = GameLoader.CurrentGameConfig.AdditionalFloors;
        
        if(additionalFloors > 0 && !additionalFloorsAdded) {
           // These fields are raised in place, once, so a rebuild does not raise them again. For
           // example, 3 additional floors add 2.4 to both bounds.
           additionalFloorsAdded = true;
           maxPlatformY += additionalFloors * 0.8f;
           minPlatformY += additionalFloors * 0.8f;
        }

        // Continues from the previous segment's exit height when one is known. Otherwise the first
        // tutorial segment starts in the upper third of the range, for example 33 to 50 when
        // maxPlatformY is 50, and any other segment starts anywhere in range, truncated to a whole
        // number.
        if (currentPosY > -99)
        {
            pos.y = currentPosY;
        }
        else if (isFirstSegmentOfLevel && tutoIsInProgress)
        {
            pos.y = (int)Random.Range(maxPlatformY * 2 / 3, maxPlatformY);
        }
        else
        {
            pos.y = (int)Random.Range(minPlatformY, maxPlatformY);
        }

        GameObject go;

        int platformNb = 0;
        
        realDistance = pos.x;

        // Counts of forced climbs and drops still queued after the height was clamped to a bound.
        int multiUp = 0;
        int multiDown = 0;
        while (pos.x - x < distance)
        {
            // Each step draws a warp, a car lane (never together with a warp) and whether the
            // height stays plain.
            bool isWarpSegment = Random.Range(0f, 1f) < warpDensity;

            bool isCarsJumpSegment = Random.Range(0f, 1f) < carsJumpDensity && !isWarpSegment;

            bool isPlain = !(Random.Range(0f, 1f) < HeightChangePercent);

            int heightAmplitude = 4;
			float piPercent = 0;
			
            for (int i = 0 ; i < heightAmplitude ; i++) {
	            piPercent += 1f / heightAmplitude * (i + 1);
            }
			// piPercent sums 0.25 × (1 + 2 + 3 + 4) = 2.5, so the chance of going up is 2.5 / 3.5,
			// about 0.71, among non-plain steps.
			float chanceGoingUp = piPercent / (piPercent + 1);

			bool goingUp = !isPlain && Random.Range(0f, 1f) < chanceGoingUp;

			// Up is always one floor. A drop is 1 to 4 floors, since the integer upper bound 5 is
			// exclusive. On a plain step n does not move the height, but the ramp matching below
			// still reads it.
			var n = goingUp ? 1 : -Random.Range(1, heightAmplitude + 1);

			bool isInclinedSegment = !goingUp && !isPlain;
			
			// A drop of exactly one floor; the ramp matching treats it separately.
			bool previousWasInclinedWarp = isInclinedSegment && n == -1;

            // A queued climb overrides the draw and marks the step as going up.
            if (multiUp > 0) {
	            isInclinedSegment = false;
	            previousWasInclinedWarp = false;
	            isPlain = false;
	            goingUp = true;
	            multiUp--;
            }
            else if (multiDown > 0) {
	            isInclinedSegment = true;
	            goingUp=isPlain = false;
	            n = -Random.Range(1, heightAmplitude + 1);
	            previousWasInclinedWarp = n == -1;
	            multiDown--;
            }

            // After a vertical branch the step is flattened and gets no warp. This overrides any
            // queued climb or drop, although the queue counters have already been decremented.
            if (previousWasVertical) {
	            isWarpSegment = false;
	            isPlain = true;
	            n = 0;
	            goingUp = false;
	            isInclinedSegment = false;
	            previousWasInclinedWarp = false;
            }
            
            bool slash1TutorialSegment = false;
            if (tutoIsInProgress)
            {
            		 if (isFirstSegmentOfLevel)
            		 {
                         // platformNb still counts only the platforms already built, so 0 is the
                         // first platform of this buildIt call and 1 the second.
                         if (platformNb == 0)
                         {
                             isCarsJumpSegment = false;
                         }
                         // The second tutorial platform gets a forced drop from Random.Range(-2,
                         // -4) and a car lane.
                         if(platformNb == 1)
                         {
                             slash1TutorialSegment = true;
                             n = Random.Range(-2, -4);
                             isCarsJumpSegment = true;
                         }
                         
                         
                     }
                     else if(isSecondSegmentOfLevel && platformNb == 0)
                    {
                    		    slash1TutorialSegment = true;
                        n = 2;
                    }
            }
            
            
            // Height moves on non-plain steps, except on the first platform of the first segment.
            // The tutorial steps force it.
            if (((platformNb != 0 || !isFirstSegmentOfLevel) && !isPlain) || slash1TutorialSegment)
            {
                pos.y += n * FloorHeight;
            }

            // Clamps to the height range and queues forced moves back. For example, with
            // minPlatformY 15, a height of 10 becomes 15 and the next three steps climb.
            if (pos.y < minPlatformY)
            {
                pos.y = minPlatformY;
                multiUp += 3;
            }else
            if (pos.y > maxPlatformY)
            {
                pos.y = maxPlatformY;
                multiDown += 2;
            }
            

            go = Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_Platform, pos, Quaternion.identity);

            go.layer = this.gameObjectLayer;
            
            Transform go_transform = go.transform;
            go_transform.parent = transform;
            platformNb++;
            go_transform.name = "Platform " + platformNb;

            var platform = go.GetComponent<Platform>();
            
            // Random ramps from the first three and first four Platform.SideType values by
            // underlying number. Later rules may replace them.
            platform.ramp1Type = (Platform.SideType) Random.Range(0, 3);
            platform.ramp2Type = (Platform.SideType) Random.Range(0, 4);
            
            if (!isFirstSegmentOfLevel)
            {
	            // Mountains are only drawn outside the first segment.
	            platform.randomizeMountain();

	            // The upward slope rises one floor per 10 units of x. For example, a platform at x
	            // 0 and y 20 with FloorHeight 2.5 reaches 27.5 at a secondary at x 30. If that
	            // secondary sits at y 27, the gap is under 6 and the mountain is dropped.
	            if (platform.mountainType == Platform.MountainType.Up)
	            {
		            // gérer s'il y a un plateau sur la trajectoire de la montagne; si une plateforme secondaire est trop proche de la platforme principale, on tombe dedans
		            var count = this.lastSecondariesPositions != null ? this.lastSecondariesPositions.Count : 0;
		            for (int i = 0; i < count; ++i)
		            {
			            var sp = this.lastSecondariesPositions[i];
			            var newSp = new Vector3(sp.x, pos.y + (sp.x - pos.x) / 10 * FloorHeight, pos.z);
			            if (Mathf.Abs(newSp.y - sp.y) < 6 && newSp.x < sp.x + 5)
			            {
				            platform.mountainType = Platform.MountainType.None;
				            break;
			            }
		            }
	            }
            }

            // Near a depth bound the turn goes back toward the middle. Otherwise left and right
            // are equally likely.
            if (Random.Range(0f, 1f) < turnsDensity)
            {
                if (pos.z < minDepth)
                {
                    platform.ramp2Type = Platform.SideType.TurnLeft;
                }
				else if (pos.z > maxDepth) {
					platform.ramp2Type = Platform.SideType.TurnRight;
				}
				else if (Random.Range(0f, 1f) < 0.5f) {
					platform.ramp2Type = Platform.SideType.TurnLeft;
				} else {
					platform.ramp2Type = Platform.SideType.TurnRight;
				}
            }
            // The very first platform of a level has no entry ramp.
            if(platformNb == 1 && isFirstSegmentOfLevel) {
            	    platform.ramp1Type = Platform.SideType.NoRamp;
            }

            var prevRamp2Type = Platform.SideType.NoRamp;
            // With no previous platform, the index falls back to SegmentsManager.menuPlatformIndex
            // and the previous ramp is treated as NoRamp.
            var prevRampPlatformIndex = SegmentsManager.menuPlatformIndex;
            if (previousPlatform)
            {
                prevRamp2Type = previousPlatform.ramp2Type;
                
                prevRampPlatformIndex = previousPlatform.PlatformIndex;
            }
            
            // Drawn before the building and the secondaries, which are sized from it. A district
            // platform is given its own length by setAsDistrict below.
            platform.length = Random.Range(minPlatformLength, maxPlatformLength);
            platform.randomizeBuilding();
            // After a vertical branch a building gets ramps at both ends. On a climb after a
            // building with only a start ramp, a Both ramp becomes EndOnly.
            if (platform.isBuilding) 
            {
	            if (previousWasVertical) {
		            platform.buildingRampType = Platform.BuildingRampType.Both;
	            } else if (previousPlatform) {
		            if (goingUp && platform.buildingRampType == Platform.BuildingRampType.Both) {
			            if (previousPlatform.isBuilding && previousPlatform.buildingRampType == Platform.BuildingRampType.StartOnly) {
				            platform.buildingRampType = Platform.BuildingRampType.EndOnly;
			            }
		            }
	            }
            }
            
            // The platform inherits the previous index; a district trigger below may change it.
            platform.PlatformIndex = prevRampPlatformIndex;
            
            // Only steps of at most one floor match ramp1 to the previous ramp2. Bigger drops keep
            // the random ramp1.
            if (Mathf.Abs(n) <= 1)
            {
	            if (isPlain)
	            {
		            // A flat step after an Up exit picks Up, Down or NoRamp with equal chance.
		            // After a continuing ramp or a turn it keeps ContinuesRamp.
		            if (prevRamp2Type == Platform.SideType.Up)
		            {
			            Platform.SideType[] array =
			            {
				            Platform.SideType.Up,
				            Platform.SideType.Down,
				            Platform.SideType.NoRamp
			            };
			            platform.ramp1Type = array[Random.Range(0, array.Length)];
		            }
		            else if(prevRamp2Type == Platform.SideType.ContinuesRamp)
		            {
			            platform.ramp1Type = Platform.SideType.ContinuesRamp;
		            }
		            else if (prevRamp2Type == Platform.SideType.Down)
		            {
			            Platform.SideType[] array2 =
			            {
				            Platform.SideType.Down,
				            Platform.SideType.NoRamp
			            };
			            platform.ramp1Type = array2[Random.Range(0, array2.Length)];
		            }
		            else if (prevRamp2Type == Platform.SideType.NoRamp)
		            {
			            Platform.SideType[] array3 =
			            {
				            Platform.SideType.Up,
				            Platform.SideType.Down
			            };
			            platform.ramp1Type = array3[Random.Range(0, array3.Length)];
		            }
		            else if (prevRamp2Type == Platform.SideType.TurnLeft || prevRamp2Type == Platform.SideType.TurnRight)
		            {
			            platform.ramp1Type = Platform.SideType.ContinuesRamp;
		            }
	            }
	            else if (goingUp)
	            {
		            // On a climb an Up exit continues, a continuing ramp turns Down, and NoRamp
		            // stays NoRamp.
		            if (prevRamp2Type == Platform.SideType.Up)
		            {
			            platform.ramp1Type = Platform.SideType.ContinuesRamp;
		            }
		            else if (prevRamp2Type == Platform.SideType.Down)
		            {
			            Platform.SideType[] array4 =
			            {
				            Platform.SideType.Down,
				            Platform.SideType.NoRamp
			            };
			            platform.ramp1Type = array4[Random.Range(0, array4.Length)];
		            }
		            else if (prevRamp2Type == Platform.SideType.ContinuesRamp)
		            {
			            platform.ramp1Type = Platform.SideType.Down;
		            }
		            else if (prevRamp2Type == Platform.SideType.NoRamp)
		            {
			            platform.ramp1Type = Platform.SideType.NoRamp;
		            }
	            }
	            else if (previousWasInclinedWarp)
	            {
		            // On a one-floor drop a Down exit continues, a continuing ramp turns Up, and
		            // NoRamp yields Down or NoRamp.
		            if (prevRamp2Type == Platform.SideType.Down)
		            {
			            platform.ramp1Type = Platform.SideType.ContinuesRamp;
		            }
		            else if (prevRamp2Type == Platform.SideType.ContinuesRamp)
		            {
			            platform.ramp1Type = Platform.SideType.Up;
		            }
		            else if (prevRamp2Type == Platform.SideType.NoRamp)
		            {
			            Platform.SideType[] array5 =
			            {
				            Platform.SideType.Down,
				            Platform.SideType.NoRamp
			            };
			            platform.ramp1Type = array5[Random.Range(0, array5.Length)];
		            }
	            }
            }

			// A district trigger is placed at most once per build. It is never placed right after
			// a TurnLeft, and after a TurnRight only when turnsDensity exceeds 0.5. It is placed
			// only when DistrictManager asks for one at this x. Later secondaries and any vertical
			// branch take the district's PlatformIndex.
			if (!districtChanged && prevRamp2Type != Platform.SideType.TurnLeft && 
			    (turnsDensity > 0.5f || prevRamp2Type != Platform.SideType.TurnRight) &&
			    DistrictManager.mustAddDistrictTriggerNow(pos.x)) {
				districtChanged = true;
				DistrictManager.districtTriggerAddedNow(pos.x);
				platform.randomizeTypeWithDifferentOne();
				platform.setAsDistrict();
				prevRampPlatformIndex = platform.PlatformIndex;
			}
            
            if (!isFirstSegmentOfLevel) {
	            // Secondaries are skipped on the first segment, on the first platform of the
	            // second segment, and on platforms of length 2 or less.
	            if (!(platformNb == 1 && isSecondSegmentOfLevel) && platform.length > 2 && Random.Range(0f, 1f) < secondariesDensity) {
		            Vector3 posSecondary = pos;
		            var basePlatformMountainType = platform.mountainType;
		            // One unit shorter than the main platform, one more if it is a building, but
		            // never below minPlatformLength. For example, length 6 as a building gives 4,
		            // so secondaries draw lengths 1 to 3.
		            int maxPlatformLengthSecondary = Mathf.Max(minPlatformLength, platform.length - 1 - (platform.isBuilding ? 1 : 0));

		            List<Vector3> newSecondariesList = null;

		            int totNbOfSecondaries = Random.Range(1, maxNbOfSecondaries);
		            // A main platform with secondaries is marked 0, the bottom of the stack.
		            platform.secondaries_posFromTop = 0;
		            for (int i = 0; i < totNbOfSecondaries; i++) {
			            int platformSecondaryLength =
				            Random.Range(minPlatformLength, maxPlatformLengthSecondary);

			            // posSecondary accumulates, so each secondary stacks 4 or 5 floors above
			            // the one before, and the first gets 2 more after an Up exit. For example,
			            // from y 20 with FloorHeight 2.5 the first lands at 30 or 32.5.
			            posSecondary.y += (Random.Range(4, 6) + (i == 0 && prevRamp2Type == Platform.SideType.Up ? 2 : 0)) * FloorHeight;

			            // currentPosY still holds the previous platform's height here. An exact
			            // match adds another 4 or 5 floors.
			            if (posSecondary.y == currentPosY)
				            posSecondary.y += Random.Range(4, 6) * FloorHeight;

			            // The x offset comes in 6-unit steps within the room left on the main
			            // platform. For example, length 6 and secondary length 2 give 6 to 24.
			            // After a turn the room shrinks by i + 1 more.
			            if (platform.ramp2Type == Platform.SideType.TurnLeft ||
			                platform.ramp2Type == Platform.SideType.TurnRight) {
				            posSecondary.x += Random.Range(1f, Mathf.Max(1f, platform.length - platformSecondaryLength - i - 1)) *
				                              6;
			            }
			            else {
				            posSecondary.x +=
					            Random.Range(1f, Mathf.Max(1f, platform.length - platformSecondaryLength)) * 6;
			            }

			            // gérer s'il y a un plateau sur la trajectoire de la montagne; si une plateforme secondaire est trop proche de la platforme principale, on tombe dedans
			            {
				            var count = this.lastSecondariesPositions != null ? this.lastSecondariesPositions.Count : 0;
				            for (int j = 0; j < count; ++j)
				            {
					            var sp = this.lastSecondariesPositions[j];
					            // Integer Random.Range(1, 2) is always 1, so an overlapping
					            // secondary moves to sp.x + 15. Its length loses 15, which with
					            // the default lengths leaves minPlatformLength.
					            if (Mathf.Abs(posSecondary.y - sp.y) < 6 && posSecondary.x < sp.x + 5)
					            {
						            float newSpX = sp.x + 5 + Random.Range(1, 2) * 10;
						            platformSecondaryLength = Mathf.Max(minPlatformLength, (int) (platformSecondaryLength - (newSpX - sp.x)));
						            posSecondary.x = newSpX;
					            }
				            }
			            }

			            GameObject goSecondary = Instantiate(
				            GenericSingleton<Config>.Instance.Prefabs.prefab_Platform,
				            posSecondary,
				            Quaternion.identity);
			            
			            goSecondary.layer = this.gameObjectLayer;

			            Transform goSecondary_transform = goSecondary.transform;
			            goSecondary_transform.parent = transform;
			            goSecondary_transform.name = "Platform_Secondary " + platformNb;

			            var platformSecondary = goSecondary.GetComponent<Platform>();
			            // Height rank within the stack. With two secondaries they get 0.5 and 1,
			            // which later scale the item densities in populatePlatform.
			            platformSecondary.secondaries_posFromTop = ((float) i + 1) / totNbOfSecondaries;
			            platformSecondary.ramp1Type = (Platform.SideType) Random.Range(0, 3);
			            platformSecondary.ramp2Type =
				            (Platform.SideType) Random.Range(0, 3);
			            
			            // Over an upward main mountain each secondary also becomes an upward
			            // mountain with an Up exit, so it follows the slope.
			            if (basePlatformMountainType == Platform.MountainType.Up) {
				            platformSecondary.mountainType = Platform.MountainType.Up;
				            platformSecondary.ramp2Type = Platform.SideType.Up;
				            var newSecondaryPosY = pos.y + FloorHeight * ((posSecondary.x - pos.x) / 10 + 1);
				            // Above an upward mountain, a secondary must clear the slope by 4
				            // floors. If it does not, it is lifted 3 to 4 floors above the slope.
				            // The adjusted height is where it is built, and what populatePlatform
				            // and the next secondary use.
				            if (posSecondary.y - FloorHeight * 4 < newSecondaryPosY)
				            {
					            posSecondary.y = newSecondaryPosY + Random.Range(3, 5) * FloorHeight;
					            goSecondary_transform.position = posSecondary;
				            }
			            }
			            // The next secondary checks this secondary's mountain type instead of the
			            // main platform's.
			            basePlatformMountainType = platformSecondary.mountainType;
			            
			            platformSecondary.PlatformIndex = prevRampPlatformIndex;

			            platformSecondary.length = platformSecondaryLength;
			            // Secondaries are kept plain: no back building and not a building. They
			            // are built before their ramp2 position is read.
			            platformSecondary.withBackBuilding = false;
			            platformSecondary.ForceNoBackBuilding = true;
			            platformSecondary.setIsBuilding(false);
			            platformSecondary.buildIt(fromEditor);

			            // The list is created on the first secondary and replaces
			            // lastSecondariesPositions only after the whole stack is built.
			            if (i == 0) {
				            newSecondariesList = new List<Vector3>();
			            }
			            newSecondariesList.Add(platformSecondary.getRamp2Position());

			            // Secondaries are populated from their possibly lifted position, with no
			            // direction, and never as the first platform.
			            StartCoroutine(populatePlatform(platformSecondary, posSecondary,
				            platformSecondary.calculateSize(), platformNb,
				            false, 0, synchronous));
		            }

		            this.lastSecondariesPositions = newSecondariesList;
		            
	            }
            }
            
            // The exit height is recorded before the mountain adjustment below.
            currentPosY = pos.y;
            
            previousPlatform = platform;

            bool isFirstPlatform = false;
            
            // The first two platforms of the first segment become tutorial platforms one and two.
            // Clearing the flag after the second makes every later step and build normal.
            if (isFirstSegmentOfLevel) {
	            if (platformNb == 1) {
		            isFirstPlatform = true;
		            platform.setAsFirstPlatform(maxPlatformLength);
	            }
	            else if (platformNb == 2) {
		            platform.setAsSecondTutorialPlatform(maxPlatformLength);
		            isFirstSegmentOfLevel = false;
	            }
            } else if (isSecondSegmentOfLevel && platformNb == 1) {
	            platform.setAsThirdTutorialPlatform(maxPlatformLength);
            }

            // A downward mountain is removed unless pos.y exceeds (length + 2) floors above
            // minPlatformY. For example, length 4, FloorHeight 2.5 and minPlatformY 15 require
            // more than 30.
            if (platform.mountainType == Platform.MountainType.Down && pos.y <= (platform.length + 2) * FloorHeight + minPlatformY) {
	            platform.mountainType = Platform.MountainType.None;
            }

            if (platformNb == 1) {
	            firstPos = platform.transform.position;
            }

            // The platform must be built before its size and ramp positions are read.
            platform.buildIt(fromEditor);
            
            Vector3 size = platform.calculateSize();
            
            // A mountain moves the exit by one floor per unit of length. For example, a Down
            // mountain of length 3 lowers it by 7.5.
            if (platform.mountainType != Platform.MountainType.None) {
	            n = (platform.mountainType != Platform.MountainType.Down ? 1 : -1) * platform.length;
	            currentPosY += n * FloorHeight;
            }

            // District platforms get no items.
            if (!platform.isDistrict) {
	            StartCoroutine(populatePlatform(platform, pos, size, platformNb, isFirstPlatform, 0,
		            synchronous));
            }
            
            pos.x += size.x;
            // The next platform starts where a mountain ends.
            pos.y = currentPosY;

            // ---------------------- VERTICAL
            if (platform.ramp2Type == Platform.SideType.TurnLeft || platform.ramp2Type == Platform.SideType.TurnRight) {
	            previousWasVertical = true;
	            
	            var posVertical = platform.getRamp2Position();
	            
	            var goVertical = Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_Platform,
		            posVertical,
		            Quaternion.identity);

	            goVertical.layer = this.gameObjectLayer;

	            Transform goVertical_transform = goVertical.transform;
	            goVertical_transform.parent = transform;
	            goVertical_transform.name = "Platform_V " + platformNb;

	            var verticalPlatform = goVertical.GetComponent<Platform>();

	            // +1 for TurnRight and -1 for TurnLeft. It sets the rotation sign and is passed to
	            // spawners placed on the branch.
	            var direction = platform.ramp2Type != Platform.SideType.TurnLeft ? 1 : -1;
	            
	            verticalPlatform.isVertical = true;
	            verticalPlatform.ramp1Type = Platform.SideType.ContinuesRamp;
	            verticalPlatform.ramp2Type =
		            platform.ramp2Type != Platform.SideType.TurnLeft ? Platform.SideType.TurnRight : Platform.SideType.TurnLeft;

	            verticalPlatform.PlatformIndex = prevRampPlatformIndex;
	            
	            // calcul de la longueur maximum en fonction de la position du canyon
	            {
		            Vector3 vp = goVertical_transform.position;
		            float vCurr = vp.z;
		            // 90% of the room toward the bound the turn heads for. For example, z 80 with
		            // minDepth 30 after a TurnRight gives 45. Zero or less becomes 1, and
		            // populatePlatform caps the branch's item steps at this distance.
		            int vMaxDesiredDist = (int)((platform.ramp2Type != Platform.SideType.TurnLeft? 
		                                            vCurr - this.minDepth : this.maxDepth - vCurr) * 0.9f);
		            
		            verticalPlatform.length = Random.Range(minVerticalLength, maxVerticalLength);
		            verticalPlatform.maxDesiredDistance = vMaxDesiredDist <= 0 ? 1 : vMaxDesiredDist;
	            }
	            
	            verticalPlatform.randomizeMountain();
	            verticalPlatform.randomizeBuilding();

	            verticalPlatform.buildIt(fromEditor);

	            // Populated synchronously before the rotation, so items parented to the branch
	            // turn with it.
	            StartCoroutine(populatePlatform(verticalPlatform, posVertical,
		            verticalPlatform.calculateSize(), platformNb,
		            false, direction, true));
	            
	            goVertical_transform.rotation = Quaternion.Euler(goVertical_transform.rotation.x, direction * 90, goVertical_transform.rotation.z);

	            // Read after rotating, so the next step starts at the branch's real end.
	            posVertical = verticalPlatform.getRamp2Position();
	            
	            pos.z = posVertical.z;
	            pos.x = posVertical.x;
	            pos.y = posVertical.y;

	            previousPlatform = verticalPlatform;
	            
	            // A mountain on the branch shifts currentPosY, which the next step does not read
	            // before resetting it.
	            if (verticalPlatform.mountainType != Platform.MountainType.None) {
		            n = (verticalPlatform.mountainType != Platform.MountainType.Down ? 1 : -1) * verticalPlatform.length;
		            currentPosY += n * FloorHeight;
	            }
            }
            else {
	            previousWasVertical = false;
            }

            lastPosZ = pos.z;
            
			// -------------------- WARP

            if(isWarpSegment)
            {
                previousWasWarp = true;
                go = Instantiate(
                    GenericSingleton<Config>.Instance.Prefabs.prefab_Warp, 
                    pos,
                    Quaternion.identity);

                go.transform.parent = transform;
                
                go.layer = this.gameObjectLayer;
                
                go.transform.rotation = Quaternion.Euler(90,go.transform.rotation.y,go.transform.rotation.z);

                var warp = go.GetComponent<Warp>();
                
                if (warp)
                {
                	size = warp.calculateSize();
	                pos.x += size.x / 2;
	                go.transform.position = pos;
	                
	                pos.x += size.x / 2;
                }
            }
            else
            {
                previousWasWarp = false;
            }
            
            
            // ----------------- CARS
            if (isCarsJumpSegment && prevRamp2Type != Platform.SideType.TurnLeft && prevRamp2Type != Platform.SideType.TurnRight) {
            	// Net shift past the lane: 6 + (-2.5) = 3.5 in the tutorial, and 3 + 3 = 6
            	// otherwise.
            	var carsJumpPosOffset = 6f;
                if(tutoIsInProgress)
                {
                    pos.x += carsJumpPosOffset;
                }
                else
                {
                    pos.x += carsJumpPosOffset / 2;
                }
                
                var prefab = GenericSingleton<Config>.Instance.Prefabs.prefab_CarLane;
                GameObject carsJump = Instantiate(prefab, pos, Quaternion.identity);
                var laneTransform = carsJump.transform;
                laneTransform.parent = transform;
                
                CarLane lane = carsJump.GetComponent<CarLane>();
                if (lane) {
	                // Depth 60 and one level. The lane is moved back 30 in z so it is centered on
	                // the path.
	                lane.lineDepth = 60;
	                lane.maxNblevels = 1;
	                Vector3 posLane = laneTransform.position;
	                laneTransform.position = new Vector3(posLane.x,posLane.y,posLane.z - lane.lineDepth / 2);
                }

                if (tutoIsInProgress) {
	                pos.x -= 2.5f;
                }
                else {
	                pos.x += carsJumpPosOffset / 2;
                }
            }
        }

        // Span actually built, from the start x to where the last step ended.
        realDistance = pos.x - realDistance;

        var ramp2Y = previousPlatform.getRamp2PositionY();
        // -999 marks no ramp2 height. Otherwise the next segment starts at this segment's last
        // exit height.
        if (ramp2Y != -999f) {
	        this.currentPosY = ramp2Y;
        }
    }

    /// <summary>
    /// Clears the children and carried state, then rebuilds synchronously, so all items appear at
    /// once.
    /// </summary>
    public void buildForEditor() {
        clean();
        buildIt(true, true);
    }
    
    /// <summary>
    /// Resets the carried flags and secondary positions but keeps currentPosY and previousPlatform.
    /// Children are collected first and then destroyed.
    /// </summary>
    public void clean() {
	    
	    previousWasVertical = false;
	    previousWasWarp = false;
	    this.lastSecondariesPositions = null;
	    
	    List<GameObject> children = new List<GameObject>();
	    
		foreach (Transform child in transform) {
			children.Add(child.gameObject);
		}

		children.ForEach(child => Destroy(child));
	}
    
     /// <summary>
     /// Walks a platform in starsDistance steps and places at most one new item kind per step
     /// through an else-if chain. Fragment columns come first, then enemies, then obstacles, then
     /// one bonus. When not synchronous it yields one frame per step and per built column.
     /// </summary>
     public IEnumerator populatePlatform(Platform plt, Vector3 pos, Vector3 size, int p, bool isFirstPlatform, float direction, bool synchronous) {

	    // -4 lets the first pattern start. The counter runs down each step, so a pattern builds
	    // columns while it is 0 or more, and a new one can start only once it falls below -3.
	    int currentPackNb = -4;
		int currentAirY = 0;
		FragPattern currentFragPattern = null;
		bool currentIsAirPattern = false;

	    float dist = starsDistance;
	    Vector3 starPos = pos;
	    starPos.y += starPosHeightFromFloor;
	    float starPosyInit = starPos.y;

	    // Shared spacing counter, decremented each step. With the default 3, nothing random is
	    // placed before step 3.
	    int cooldown = minSpaceBtwItems;

	    int c = 0;
	    
	    int e = 0;
	    
	    int o = 0;

	    float sizex = size.x;

	    // Vertical branches limit the walked width to their maxDesiredDistance.
	    if (plt.maxDesiredDistance > 0 && plt.maxDesiredDistance < sizex) {
		    sizex = plt.maxDesiredDistance;
	    }
	    
	    int len = Mathf.FloorToInt(sizex / dist);
			
	    var isFirstTutorialPlatform = plt.isFirstTutorialPlatform;
	    
	    var isSecondTutorialPlatform = plt.isSecondTutorialPlatform;
	    var isThirdTutorialPlatform = plt.isThirdTutorialPlatform;
	    
	    var isTutorialPlatform = isSecondTutorialPlatform || plt.isThirdTutorialPlatform;

	    // The tutorial enemy goes at step 45 on the second tutorial platform, or at its last step when
	    // it is shorter, and at step 10 on the third. Elsewhere it is -1, which no step matches.
	    // Nothing else random is placed until 80 steps after it.
	    int sSlashTutorialEnemy = isSecondTutorialPlatform ? Mathf.Min(45, len - 1) : plt.isThirdTutorialPlatform ? 10: -1;
	    int sSlashTutorialEnemyCoolDown = isTutorialPlatform ? sSlashTutorialEnemy + 80 : -1;
	    bool bonusAdded = false;

	    // Scales the star and bonus chances from 0.5 on a main platform with secondaries up to 1
	    // on the top secondary.
	    var proportionalSecondaryRatio = 0.5f + plt.secondaries_posFromTop / 2;
	    
	    // Slope of the item row on ramps and mountains, in units of height per unit of x.
	    float tiltRatio = 0.25f;

	    // An Up entry ramp starts the row one floor higher and slopes it down across the ramp, and
	    // a Down entry does the reverse.
	    if (plt.ramp1Type == Platform.SideType.Up)
	    {
		    starPos.y += FloorHeight;
	    }
	    else if (plt.ramp1Type == Platform.SideType.Down)
	    {
		    starPos.y -= FloorHeight;
	    }
	    
	    for (int s = 0; s < len; s++)
	    {
		    bool isOnRamps = false;

		    bool enemiesTutorialNow = s == sSlashTutorialEnemy;
		    
		    float yRatio;

		    // Before ramp1Dist the entry ramp sets the slope, after ramp2Dist the exit ramp does,
		    // and in between the mountain does. Steps on either ramp block enemies and obstacles.
		    if (s * dist < plt.ramp1Dist) {
			    isOnRamps = true;
			    if (plt.ramp1Type == Platform.SideType.Up) {
				    yRatio = -tiltRatio;
			    } else if (plt.ramp1Type == Platform.SideType.Down) {
				    yRatio = tiltRatio;
			    } else {
				    yRatio = 0;
			    }
		    } else if (s * dist > plt.ramp2Dist) {
			    isOnRamps = true;
			    if (plt.ramp2Type == Platform.SideType.Up) {
				    yRatio = tiltRatio;
			    } else if (plt.ramp2Type == Platform.SideType.Down) {
				    yRatio = -tiltRatio;
			    } else {
				    yRatio = 0;
			    }
		    } else if (plt.mountainType == Platform.MountainType.Up) {
			    yRatio = tiltRatio;
		    } else if (plt.mountainType == Platform.MountainType.Down) {
			    yRatio = -tiltRatio;
		    } else {
			    yRatio = 0f;
		    }
		    
		    // ------------ STARS

		    if (starsEnabled && currentPackNb < -3 && cooldown <= 0 && Random.Range(0f,1f) < starsDensity * proportionalSecondaryRatio && s > sSlashTutorialEnemy)
		    {
				currentIsAirPattern = Random.Range(0f, 1f) < airPatternDensity;

		    	// Air height of 3 or 6, used only if the pattern is an air one.
		    	currentAirY = Random.Range(1, 3) * 3;
		    	
                GameObject pat;
			    if (Random.Range(0f, 1f) < fragLandmarkDensity * plt.secondaries_posFromTop) {
				    pat = (GenericSingleton<Config>.Instance.Prefabs.prefabs_fragLandmarks).PickRandom();
			    } else {
				    pat = (GenericSingleton<Config>.Instance.Prefabs.prefabs_fragPatterns).PickRandom();
			    }
			    var go = Instantiate(pat, starPos,
			    	Quaternion.identity, plt.transform);
			    
			    go.layer = this.gameObjectLayer;

			    currentFragPattern =
				    go.GetComponent<FragPattern>();
			    
			    go.transform.parent =
				    plt.transform;

			    if (currentFragPattern) {
				    // Without a FragPattern component the counter stays below -3, so no columns
				    // are built. For example, a total length of 5 builds columns 5 down to 0 over
				    // six steps and sets the cooldown to 3 + 5 = 8.
				    currentPackNb = currentFragPattern.getTotalLength();
			    }

			    cooldown = minSpaceBtwItems + currentPackNb;
		    }
		    
		    
		    // ---------------- ENEMIES TRIGGERS

		    if (currentPackNb >= 0 && starsEnabled && !enemiesTutorialNow && !isFirstTutorialPlatform) {
			    var actualPos = starPos;
			    if (currentIsAirPattern && !isSecondTutorialPlatform) {
				    actualPos.y += currentAirY;
			    }

			    if (currentFragPattern) {
				    currentFragPattern.buildColumnFromPackNb(currentPackNb, actualPos);
				    if (!synchronous) {
					    yield return null;
				    }
			    }
		    }
		    else if (enemiesTutorialNow || enemiesEnabled && s > sSlashTutorialEnemyCoolDown && !isOnRamps && cooldown <= 0 && 
		             Random.Range(0f, 1f) < enemiesDensity && !isFirstPlatform) {
			    // The extra 1 covers the decrement at the end of this step. With 9, the next item
			    // can come 10 steps later.
			    cooldown = minSpaceBtwEnemiesOrObstacles + 1;
			    
			    var actualPos = starPos;
			    // Back down to floor level.
			    actualPos.y -= starPosHeightFromFloor;

				var go = Instantiate(
				    GenericSingleton<Config>.Instance.Prefabs.prefab_EnemySpawner, 
				    actualPos,
				    Quaternion.identity);
				go.transform.parent = plt.transform;
				
				go.layer = this.gameObjectLayer;
				
				++e;

			    var enemySpawner = go.GetComponent<EnemySpawner>();
			    if (enemySpawner) {
			    	// When tutorial actived, je rend les ennemies non runners
				    if (!isTutorialPlatform) {
					    enemySpawner.setEnemiesRunningPercent(enemiesRunningPercent);
				    }
				    else {
					    enemySpawner.setEnemiesRunningPercent(0);
				    }
				    enemySpawner.setEnemiesSpeed(enemiesSpeed);
				    DistrictManager.enemySpawner(enemySpawner);
				    // The spawner becomes the tutorial trigger; the argument is true on the third
				    // tutorial platform.
				    if (s == sSlashTutorialEnemy) {
					    enemySpawner.setAsTutorialTrigger(plt.isThirdTutorialPlatform);
				    }

				    if (plt.isVertical) {
					    enemySpawner.spawnRotationY = direction * 90;
					    enemySpawner.isVertical = plt.isVertical;
					    enemySpawner.direction = direction;
				    }
			    }
			    
			// ------------ OBSTACLES TRIGGERS
		    } else if (obstaclesEnabled && s > sSlashTutorialEnemyCoolDown && !isOnRamps && cooldown <= 0 &&
		               Random.Range(0f, 1f) < obstaclesDensity && !isFirstPlatform) {
			    cooldown = minSpaceBtwEnemiesOrObstacles + 1;

			    var actualPos = starPos;
			    actualPos.y -= starPosHeightFromFloor;

			    var go = Instantiate(
				    GenericSingleton<Config>.Instance.Prefabs.prefab_ObstacleSpawner, 
				    actualPos,
				    Quaternion.identity);
			    go.transform.parent = plt.transform;
			    
			    go.layer = this.gameObjectLayer;
			    o++;

			    var obsSpawner = go.GetComponent<ObstacleSpawner>();
			    if (obsSpawner) {
				    obsSpawner.setIsOnBuilding(plt.isBuilding);
				    DistrictManager.obstacleSpawner(obsSpawner);
				    if (plt.isVertical) {
					    obsSpawner.spawnRotationY = direction * 90;
				    }
			    }
			    
			    // --------------- BONUS
			    
		    } else if(bonusEnabled && !bonusAdded && cooldown <= 0 && Random.Range(0f, 1f) < bonusDensity * proportionalSecondaryRatio && !isFirstPlatform && !isTutorialPlatform) {
			    cooldown = minSpaceBtwItems;
			    bonusAdded = true;
			    
			    var actualPos = starPos;

			    GameObject prefab;
			    if (Random.Range(0f, 1f) < 0.5f) {
				    actualPos.y += 1.1f;
				    prefab = (GenericSingleton<Config>.Instance.Prefabs).prefab_Bonus1;
			    }
			    else {
				    actualPos.y += 0.8f;
				    prefab = (GenericSingleton<Config>.Instance.Prefabs).prefab_Bonus2;
			    }

			    var go = Instantiate(
				    prefab, 
				    actualPos,
				    Quaternion.identity);
			    go.transform.parent = plt.transform;
			    
			    go.layer = this.gameObjectLayer;
		    }
		    
		    // Tutorial triggers go on the last step of the first and second tutorial platforms and
		    // on step 3 of the third. They are shifted along x, parented to the segment, and kept
		    // in the static list.
		    if ((isFirstTutorialPlatform || isSecondTutorialPlatform) && s == len - 1 ||
		        isThirdTutorialPlatform && s == 3) {

			    var actualPos = starPos;

			    if (isFirstTutorialPlatform) {
				    actualPos.x -= 12.15f;
			    }
			    else if(isSecondTutorialPlatform) {
				    actualPos.x -= 6.55f;
			    }
			    else if (isThirdTutorialPlatform) {
				    actualPos.x += 12f;
			    }
			    
			    var go = Instantiate(
				    GenericSingleton<Config>.Instance.Prefabs.prefab_TutorialTrigger, 
				    actualPos,
				    Quaternion.identity,
				    this.transform);
			    go.layer = this.gameObject.layer;

			    TutorialTrigger tutoTrigger =
				    go.GetComponent<TutorialTrigger>();

			    if (tutoTrigger) {
				    if (isFirstTutorialPlatform) {
					    tutoTrigger.tutorial = GestureTutorialUI.TutoType.Jump1;
				    }
				    else if(isSecondTutorialPlatform) {
					    tutoTrigger.tutorial = GestureTutorialUI.TutoType.LongJump;
				    } else if (isThirdTutorialPlatform) {
					    tutoTrigger.tutorial = GestureTutorialUI.TutoType.EndOfTutorial;
				    }
					    
				    tutorialTriggers.Add(tutoTrigger);
			    }
		    }

		    // Advances the row by one step along x and along the current slope.
		    starPos.x += dist;
		    starPos.y += yRatio * dist;
		    
		    // Both counters fall every step, whether or not something was placed.
		    cooldown--;
		    currentPackNb--;
		    
		    if (!synchronous) {
			    yield return null;
		    }
	    }
    }

    /// <summary>
    /// Re-arms every tutorial trigger ever registered and skips the destroyed ones.
    /// </summary>
    public static void reactivateAllTutorialTriggers()
    {
	    if (tutorialTriggers != null)
	    {
		    for (int i = 0; i < tutorialTriggers.Count; ++i) 
		    {
			    TutorialTrigger tutoTrigger = tutorialTriggers[i];
			    if (tutoTrigger) {
				    tutoTrigger.reactivateTrigger();
			    }
		    }
	    }
    }

} // class
