/*
 * Spawns one randomly chosen building prefab as a child and sizes it through its
 * CScape.BuildingModifier. It then randomizes colours, facade materials and windows, and may add a
 * bar panel, holograms, an ad panel, a rooftop and physics components. Start runs buildIt at once
 * or, when Asynchronous is set, after a random delay. The buildDone flag lets buildIt run only
 * once until clean destroys every child and clears the flag. randomizedBuilding reads mainBuilding
 * and its BuildingModifier, so buildIt must have created them first. The two getters expose the
 * spawned building and its BoxCollider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingWrapper : MonoBehaviour
{
	public bool Asynchronous = false;
	[Header("Building Settings")]
	[Space(10)]
	public int nbFloors;
	private GameObject mainBuilding;
	
	public int minMatIndex = 0;
	/// <summary>
	/// Upper bounds here are exclusive because the integer Random.Range never returns its max. Note
	/// the pairing in randomizedBuilding: minMatIndex2 feeds materialId3 and minMatIndex4 feeds
	/// materialId4.
	/// </summary>
	public int maxMatIndex;
	public int minMatIndex1 = 0;
	public int maxMatIndex1;
    public int minMatIndex2 = 0;
	public int maxMatIndex2;
    public int minMatIndex4 = 0;
	public int maxMatIndex4;
	
	public int buildingWidth = 10;
	public int buildingDepth = 10;
	
	/// <summary>
	/// Must hold at least one colour, because randomizedBuilding indexes a random entry without a
	/// length check.
	/// </summary>
	public Color[] nightColors;
	/// <summary>
	/// buildIt overwrites openWindow, rndPatternHorizontal, faccadeStyles and rndColor before
	/// randomizedBuilding reads them, so values set in the inspector do not survive a build.
	/// </summary>
	public bool openWindow = false;
	public float minWindowOpen = .5f;
	public float maxWindowOpen = 100f;
	public bool rndPatternHorizontal;
	public bool faccadeStyles;
	public bool rndColor;
    
    [Header("Ad Panels")]
	[Space(10)]
    public bool withPanels = true;
    public float panelDensity = 0.7f;
    
    [Header("Bar Panels")]
    public bool withBarPanels = true;
    public float barPanelDensity = 0.7f;

    [Header("Top Hologram")]
    public bool withTopHologram = true;
    public float topHoloDensity = 0.1f;
    /// <summary>
    /// A top hologram is only placed on buildings with at least this many floors that are not
    /// platform buildings.
    /// </summary>
    public int minimalFloors = 80;

    [Header("Front Hologram")]
    public bool withFrontHologram = true;
    public float frontHoloDensity = 0.5f;

    [Header("Rooftops")]
    [Space(10)]
    public bool withRooftops = true;

    /// <summary>
    /// Picks from the platform building list, moves the front hologram higher and further out,
    /// rules out the top hologram and marks the BuildingCollider.
    /// </summary>
    public bool isWithPlatform = false;

    private RooftopGenerator rooftopGenerator;

    [Header("Physics")]
    public bool withCollider = false;

    /// <summary>
    /// Still adds the BoxCollider and Rigidbody, but skips adding and linking a BuildingCollider.
    /// </summary>
    public bool noBuildingCollider = false;

    private bool buildDone = false;

    /// <summary>
    /// Reset to null on every build, and set only when a front hologram is spawned and carries a
    /// Hologram component.
    /// </summary>
    public Hologram frontHolo;

    void Start()
    {
        if(!Asynchronous)
        {
            buildIt();
        } 
        else
        {
            StartCoroutine("buildItAsynchronous");
        }
    }

    public IEnumerator buildItAsynchronous()
    {
        // A random wait of 0 to 0.2 seconds spreads the builds of many wrappers over several
        // frames.
        yield return new WaitForSeconds(Random.Range(0f,0.2f));
        buildIt();
    }
	
	public void buildIt()
	{
        if (buildDone)
        {
            return;
        }
        else
        {
            buildDone = true;
        }

        openWindow = Random.value > .5f;
        rndPatternHorizontal = Random.value > .5f;
        faccadeStyles = true;
        rndColor = true;

        frontHolo = null;

        // Rooftops need both this flag and the global config. If the config disables them, the
        // field stays false for any later rebuild.
        withRooftops = withRooftops & GameLoader.CurrentGameConfig.rooftopsEnabled;

        if (withRooftops)
        {
            rooftopGenerator = GetComponent<RooftopGenerator>();
        }

        GameObject prefabToInstantiate;

        if (isWithPlatform)
        {
           prefabToInstantiate = GenericSingleton<Config>.Instance.Prefabs.BuildingsForPlatformsList.PickRandom();
        }
        else
        {
            prefabToInstantiate = GenericSingleton<Config>.Instance.Prefabs.BuildingsList.PickRandom();
        }

		// The prefab is parented after it is instantiated and its local position is then zeroed,
		// so it sits at the wrapper's origin. Assigning transform.parent keeps the world rotation,
		// so the building keeps identity world rotation whatever the wrapper's rotation is.
		mainBuilding = GameObject.Instantiate(prefabToInstantiate, Vector3.zero, Quaternion.identity);
		mainBuilding.transform.parent = transform;
		mainBuilding.transform.localPosition = Vector3.zero;
		CScape.BuildingModifier	buildingScript = mainBuilding.GetComponent<CScape.BuildingModifier>();
		
		if(buildingScript)
		{
			// Size and floor count are assigned before AwakeCity, and randomizedBuilding runs only
			// after it. Every later step is skipped if the prefab lacks a BuildingModifier.
			buildingScript.floorNumber = nbFloors;
			buildingScript.buildingDepth = buildingDepth;
			buildingScript.buildingWidth = buildingWidth;
			buildingScript.AwakeCity();

            randomizedBuilding();

            if (withCollider)
            {
                mainBuilding.AddComponent<BoxCollider>();
                Rigidbody rb = mainBuilding.AddComponent<Rigidbody>();
                // No gravity and all constraints frozen: the body takes part in collisions but
                // physics never moves or rotates it.
                rb.useGravity = false;
                rb.isKinematic = false;
                rb.constraints = RigidbodyConstraints.FreezeAll;
                BuildingCollider bc = mainBuilding.GetComponent<BuildingCollider>();
                
                if (!noBuildingCollider)
                {
                    if (bc == null)
                    {
                        bc = mainBuilding.AddComponent<BuildingCollider>();
                    }
                    bc.setParentBuildingWrapper(gameObject);
                }
                
                // bc can be null here when noBuildingCollider is set and the prefab has no
                // BuildingCollider of its own, hence the check.
                if (isWithPlatform && bc)
                {
                    bc.isPlatformBuilding = true;
                }
            }
		}

    }
	
	public void randomizedBuilding()
	{
		//get references to the script
		CScape.BuildingModifier	buildingScript = mainBuilding.GetComponent<CScape.BuildingModifier>();
		
		//daylight colours
		int i = Random.Range(0, nightColors.Length);
		// The integer Random.Range gives 0 to 8. The following channels scale a night colour from
		// 0..1 up to 0..9 and floor it: r = 0.5 gives 4.5, which becomes 4, and only a channel of
		// exactly 1 reaches 9.
		buildingScript.colorVariation.x = Random.Range(0, 9);
    	buildingScript.colorVariation.y = Mathf.Floor(nightColors[i].r * 9);
		buildingScript.colorVariation.z = Mathf.Floor(nightColors[i].g * 9);
		buildingScript.colorVariation.w = Mathf.Floor(nightColors[i].b * 9);
		
		//night colours
		buildingScript.colorVariation2.x = Random.Range(0, 9);
		buildingScript.colorVariation2.y = Random.Range(0, 9);
		buildingScript.colorVariation2.z = Random.Range(0, 9);
		buildingScript.colorVariation2.w = Random.Range(0, 9);	
		
		//night colours
		buildingScript.colorVariation3.x = Random.Range(0, 9);
		buildingScript.colorVariation3.y = Random.Range(0, 9);
		buildingScript.colorVariation3.z = Random.Range(0, 9);
		buildingScript.colorVariation3.w = Random.Range(0, 9);
		
		//unique mapping
		buildingScript.uniqueMapping = Random.Range(-160, 160);
	
		//faccade styles
		if(faccadeStyles)
		{
			buildingScript.materialId1 = Random.Range(minMatIndex, maxMatIndex);
			buildingScript.materialId2 = Random.Range(minMatIndex1, maxMatIndex1);
			buildingScript.materialId3 = Random.Range(minMatIndex2, maxMatIndex2);
			buildingScript.materialId4 = Random.Range(minMatIndex4, maxMatIndex4);
		}
		
		//open windows
		if(openWindow)
		{
			buildingScript.windowOpen = Random.Range(minWindowOpen, maxWindowOpen);
		}
		
		//anim windows on Horizontal or Vertical
		if(rndPatternHorizontal)
		{
			// When false, pattern keeps whatever value the prefab already has.
			buildingScript.pattern = Random.Range(0f, 1f);	
		}
		
		// Called after every field above is set, so the building picks up all the randomized
		// values in one update.
		buildingScript.UpdateCity();

        float scale;
        GameObject tempPanel;
        Vector3 position;

        if (withBarPanels)
        {
            // The bar panel sits at a local height equal to nbFloors, half a unit in front on z,
            // at a fixed scale of 30, and is turned 180 degrees to face the other way.
            float barScale = 30f;
            if (Random.Range(0f, 1f) < barPanelDensity)
            {
                tempPanel = GenericSingleton<Config>.Instance.Prefabs.BarPanelList.PickRandom();

                float z = -0.5f;

                position = new Vector3(0f, nbFloors, z);

                GameObject tempBarPanel = GameObject.Instantiate(tempPanel, position, Quaternion.identity);

                tempBarPanel.transform.parent = transform;
                // Instantiate places the panel by world position, so the local position is set
                // again after parenting.
                tempBarPanel.transform.localPosition = position;

                tempBarPanel.transform.localScale = new Vector3(barScale, barScale, barScale);
                tempBarPanel.transform.Rotate(0, 180, 0);
            }
        }

        // Decided once here because it also suppresses the ad panel further down: a building gets
        // a front hologram or an ad panel, never both.
        bool withFrontHolo = withFrontHologram && Random.Range(0f, 1f) < frontHoloDensity;

        if (withFrontHolo)
        {
            GameObject holoPrefab = GenericSingleton<Config>.Instance.Prefabs.FrontHologramList.PickRandom();
            GameObject hologram = GameObject.Instantiate(holoPrefab);
            if (isWithPlatform)
            {
                // Example: width 10, depth 10 and 20 floors give a local position of (15, 40, 32).
                position = new Vector3(buildingScript.buildingWidth * 1.5f, nbFloors * 2, buildingScript.buildingDepth * 3.2f);
            }
            else
            {
                float z = -1.5f;
                position = new Vector3(0f, nbFloors, z);
            }

            hologram.transform.parent = transform;
            hologram.transform.localPosition = position;
            hologram.transform.Rotate(0, 180, 0);

            frontHolo = hologram.GetComponent<Hologram>();

            if (frontHolo)
            {
                frontHolo.updateScale();
            }
        }

        // The probability roll comes first, and the floor and platform checks can still reject the
        // hologram afterwards.
        if (withTopHologram && Random.Range(0f, 1f) < topHoloDensity)
        {
        	
        	if(nbFloors >= minimalFloors && !isWithPlatform)
        	{
        		GameObject holoPrefab = GenericSingleton<Config>.Instance.Prefabs.TopHologramList.PickRandom();
        		GameObject hologram = GameObject.Instantiate(holoPrefab);
        		// Example: width 10, depth 10 and 80 floors place the top hologram at (15, 240,
        		// 15).
        		position = new Vector3(buildingScript.buildingWidth * 1.5f, nbFloors* 3, buildingScript.buildingDepth * 1.5f);

        		hologram.transform.parent = transform;
        		hologram.transform.localPosition = position;
        		hologram.transform.Rotate(0, 180, 0);

                var hologramScript = hologram.GetComponent<Hologram>();

                if (hologramScript)
                {
                    hologramScript.updateScale();
                }
        	}
            
        }

        if (withPanels && !withFrontHolo)
        {
            if (Random.Range(0f, 1f) < panelDensity)
            {
                // The integer Random.Range(2, 4) yields 2 or 3, so the panel scale is 20 or 30.
                scale = 10f * Random.Range(2, 4);

                float z = -1f;

                position = new Vector3(buildingScript.buildingWidth * 1.1f, nbFloors * 2, z);

                tempPanel = GameObject.Instantiate(
                    GenericSingleton<Config>.Instance.Prefabs.prefab_Panel_Random.PickRandom(),  
                    position,
                    Quaternion.identity
                );

                tempPanel.transform.parent = transform;
                tempPanel.transform.localPosition = position;

                tempPanel.transform.localScale = new Vector3(scale, scale, scale);
                tempPanel.transform.Rotate(0, 180, 0);
            }
        }

        // rooftopGenerator is only fetched when rooftops are enabled, and it stays null if the
        // component is missing.
        if (withRooftops && rooftopGenerator)
        {
            rooftopGenerator.randomizeRooftop(mainBuilding);
        }

	}
    
    public void clean()
	{
        // Children are gathered into a list first instead of being destroyed inside the transform
        // loop. Clearing buildDone lets buildIt run again.
        List<GameObject> childs = new List<GameObject>();
        foreach (Transform t in transform)
        {
            childs.Add(t.gameObject);
        }
        childs.ForEach(child => Destroy(child));
        buildDone = false;
	}
    
    public BoxCollider getMainCollider()
    {
        // Unity's object truthiness treats a destroyed building as false, so this returns null
        // once clean's destruction has taken effect.
        if(mainBuilding)
        {
            return mainBuilding.GetComponent<BoxCollider>();
        }
        else
        {
            return null;
        }
    }
    
    public GameObject getMainBuilding()
    {
        if(mainBuilding)
        {
            return mainBuilding;
        }
        else
        {
            return null;
        }
    }
}
