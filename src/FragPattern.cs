/*
 * Turns a text grid into a layout of collectible stars and Mega objects, placed column by column.
 * parsePattern converts the pattern string into patternArray and sizes. init rolls the repetition
 * count and vertical thickness and resets the Mega bookkeeping. Columns are then built either all
 * at once by buildIt or one at a time through buildColumnFromPackNb. Both rely on buildColumn,
 * which creates one Mega per repetition, stacks copies of each filled cell upward and moves the
 * Mega onto 'X' cells. init must run before any build, because it sets m_transform and megaList.
 */
using System.Collections;
using UnityEngine;

public class FragPattern : MonoBehaviour
{
    [Space(10)]
    [Header("Gameplay")]
    [Tooltip("Probability of appearance in the level")]
    public float density = 1;

    [TextArea(1, 40)]
    [Tooltip("Any character will create a Fragment. Use space or - to separate them. 40 lines maximum.")]
    public string pattern;
    /// <summary>
    /// Indexed [column, row], with row 0 being the top text line. A cell holds 0 for empty, 1 for a
    /// star or 2 for a Mega cell.
    /// </summary>
    int[,] patternArray;

    [Tooltip("Repeat between 1 and Repetition times randomly.")]
    public bool randomRepetition;

    [Space(10)]
    [Header("Repetitions")]
    [Tooltip("Repeat the patterns a certain number of times.")]
    public int repetition = 1;

    [Tooltip("Number of empty column added between repetitions")]
    public int repetitionSpacer = 2;

    [Space(10)]
    [Header("Vertical thickness")]
    [Tooltip("Repeat each fragment vertically a certain number of times.")]
    public int vertical = 1;

    [Tooltip("Maximum amount of random vertical repetition.")]
    public int maxVertical = 10;

    [Tooltip("Density to repeat each fragment vertically between 1 and vertical randomly.")]
    public float randomVerticalDensity;

    /// <summary>
    /// World distance between neighbouring cells on both axes.
    /// </summary>
    int spaceBtwItems = 1;

    [Space(10)]
    [Header("Size")]
    [Tooltip("Sizes are calculated atomatically")]
    public int sizeX = 20;
    /// <summary>
    /// parsePattern overwrites both sizes with the longest line's length and the line count.
    /// </summary>
    public int sizeY = 10;

    [Space(10)]
    bool parsed = false;

    Transform m_transform;
    int gameObjectLayer;
    int totalLength;
    /// <summary>
    /// Repetition count and vertical thickness as rolled by init for this instance.
    /// </summary>
    int mRepetition;
    int mVertical;

    /// <summary>
    /// Holds one Mega per repetition, indexed by repetition number.
    /// </summary>
    System.Collections.Generic.List<Transform> megaList;
    /// <summary>
    /// Highest repetition that already has a Mega in megaList, or -1 when there is none.
    /// </summary>
    int currentRepetition;
    bool containsMega = false;

    private void Awake()
    {
        // Skipped when getTotalLength has already parsed and initialised this object before Awake.
        if (!parsed)
        {
            parsePattern();
            init();
        }
    }

    private void init()
    {
        m_transform = transform;
        gameObjectLayer = gameObject.layer;
        megaList = new System.Collections.Generic.List<Transform>();
        currentRepetition = -1;

        // Random.Range with int bounds excludes the maximum, so this gives 1 to repetition
        // inclusive.
        mRepetition = (randomRepetition ? Random.Range(1, repetition + 1) : repetition);
        // Columns of all repetitions plus the spacers between them. For example, sizeX 20 with 3
        // repetitions and spacer 2 gives 20*3 + 2*2 = 64.
        totalLength = sizeX * mRepetition + repetitionSpacer * (mRepetition - 1);

        // Gives 2 to maxVertical-1 copies, e.g. 2 to 9 with the default 10; otherwise vertical.
        mVertical = (Random.Range(0, 1.0f) < randomVerticalDensity ? Random.Range(2, maxVertical) : vertical);
    }

    [ContextMenu("Parse")]
    public void parsePattern()
    {
        if (!parsed)
        {
            parsed = true;
            // A newline counts one column for the line after it, so the first line starts at one
            // too: each line's last character is then measured.
            int currentSizeX = 1;
            int currentSizeY = 1;
            int maxSizeX = 0;
            int maxSizeY = 0;

            containsMega = false;

            // measure X / Y heigth
            foreach (char c in pattern)
            {
                if (c.Equals('\n'))
                {
                    // A newline met before any character of its line ends the measurement, so a
                    // blank line ends the pattern and text after it is neither measured nor read.
                    if (currentSizeX <= 1) break;
                    currentSizeY++;
                    currentSizeX = 0;
                }

                maxSizeX = (currentSizeX <= maxSizeX ? maxSizeX : currentSizeX);
                maxSizeY = (currentSizeY <= maxSizeY ? maxSizeY : currentSizeY);
                currentSizeX++;
            }

            // For example, the pattern 'ab', newline, 'cde' gives sizeX 3 and sizeY 2.
            sizeX = maxSizeX;
            sizeY = maxSizeY;
            patternArray = new int[sizeX, sizeY];

            currentSizeX = 0;
            currentSizeY = 0;

            // read pattern
            for (int cpt = 0; cpt < pattern.Length; cpt++)
            {
                char c = pattern[cpt];
                if (c.Equals('\n'))
                {
                    if (currentSizeX <= 1) break;
                    currentSizeY++;
                    currentSizeX = 0;
                    continue;
                }
                // Characters beyond the measured grid are consumed without being stored.
                if (currentSizeX >= sizeX || currentSizeY >= sizeY)
                {
                    currentSizeX++;
                    continue;
                }

                // 'X' marks a Mega cell, a space or '-' leaves the cell empty, and any other
                // character makes a star.
                if (c.Equals('X'))
                {
                    patternArray[currentSizeX, currentSizeY] = 2;
                    containsMega = true;
                }
                else if (c.Equals(' ') || c.Equals('-'))
                {
                    patternArray[currentSizeX, currentSizeY] = 0;
                }
                else
                {
                    patternArray[currentSizeX, currentSizeY] = 1;
                }

                currentSizeX++;
            }
        }
    }

    public void buildIt(bool fromEditor)
    {
        Vector3 spawnPoint = m_transform.position;
        float repetitionStartX = spawnPoint.x;
        int currentRepetitionSpacer = repetitionSpacer;
        int spaceValueX = sizeX;

        // A negative spacer makes repetitions overlap. Every repetition except the last builds
        // only sizeX + spacer columns, and the spacer is dropped from the step. For example, sizeX
        // 20 and spacer -3 give 17 columns per repetition, then a full 20 for the last one.
        if (repetitionSpacer < 0)
        {
            spaceValueX += currentRepetitionSpacer;
            currentRepetitionSpacer = 0;
        }

        for (int i = 0; i < mRepetition; i++)
        {
            // The last repetition gets its full width back, since no repetition follows to overlap
            // it.
            if (repetitionSpacer < 0 && (i == mRepetition - 1))
            {
                spaceValueX -= repetitionSpacer;
            }

            for (int c = 0; c < spaceValueX; c++)
            {
                spawnPoint.x = repetitionStartX + c * spaceBtwItems;

                buildColumn(c, spawnPoint, i);
            }
            // The next repetition starts after this one's columns plus the spacer; 20 columns and
            // spacer 2 move the start by 22.
            repetitionStartX += spaceValueX * spaceBtwItems + currentRepetitionSpacer;
        }
    }

    public int getTotalLength()
    {
        if (!parsed)
        {
            parsePattern();
            init();
        }

        return totalLength;
    }

    /// <summary>
    /// i is the column within the pattern, pos is the column's base position and r is the
    /// repetition index. Repetitions must be reached in increasing order without skipping: a Mega
    /// is added only when r passes currentRepetition, and megaList[r] must then exist.
    /// </summary>
    public void buildColumn(int i, Vector3 pos, int r)
    {
        // Reparses when patternArray is missing, even if parsed is already set.
        if (patternArray == null)
        {
            parsed = false;
            parsePattern();
        }

        Transform currentMega = null;

        if (containsMega)
        {
            if (r > currentRepetition)
            {
                // The Mega is created at the base position of the first column built for its
                // repetition.
                GameObject lastMegaForPattern = Instantiate(Config.Instance.Prefabs.prefab_Mega, pos, Quaternion.identity);
                lastMegaForPattern.transform.parent = m_transform;
                lastMegaForPattern.layer = gameObjectLayer;
                megaList.Add(lastMegaForPattern.transform);
                currentRepetition++;
            }
            currentMega = megaList[r];
        }

        float oldPosY = pos.y;
        int vLastPos = -1;

        // Rows run top to bottom in the text, so row y sits sizeY-1-y cells above pos and row 0 is
        // the highest.
        for (int y = 0; y < sizeY; y++)
        {
            int currentValue = patternArray[i, y];

            if (currentValue > 0)
            {
                bool megaPlaced = false;

                for (int v = 0; v < mVertical; v++)
                {
                    // Each filled cell stacks mVertical copies upward, but copies reaching the
                    // height of the filled cell above are skipped. For example, with sizeY 3 and
                    // mVertical 3, row 0 fills heights 2, 3 and 4. Row 2 then fills only 0 and 1,
                    // because height 2 equals vLastPos.
                    if ((vLastPos < 0) || (((sizeY - 1 - y) + v) < vLastPos))
                    {
                        pos.y = oldPosY + ((sizeY - 1 - y) * spaceBtwItems) + (v * spaceBtwItems);

                        // Only the first copy of a Mega cell moves the Mega; any further copies
                        // become stars.
                        if (megaPlaced && currentValue == 2) currentValue = 1;

                        if (currentValue == 2)
                        {
                            // The offset is divided by the Mega's scale to express the collider
                            // shift in local units, while the first three children move by the
                            // world offset. GetChild expects at least three children.
                            Vector3 currentDistance = pos - currentMega.position;
                            Vector3 currentMegaScale = currentMega.localScale;

                            var currentMegaCollider = currentMega.gameObject.GetComponent<BoxCollider>();
                            if (currentMegaCollider)
                            {
                                currentMegaCollider.center = new Vector3(
                                    currentMegaCollider.center.x + currentDistance.x / currentMegaScale.x,
                                    currentMegaCollider.center.y + currentDistance.y / currentMegaScale.y,
                                    currentMegaCollider.center.z + currentDistance.z / currentMegaScale.z
                                );
                            }

                            for (int child = 0; child < 3; child++)
                            {
                                Transform currentChildOfMega = currentMega.GetChild(child);
                                if (currentChildOfMega)
                                {
                                    currentChildOfMega.position += currentDistance;
                                }
                            }

                            currentMega.Activate();
                            megaPlaced = true;
                        }
                        else
                        {
                            // Stars are parented to this repetition's Mega when the pattern
                            // contains one.
                            StartCoroutine(createStar(currentValue, pos, currentMega));
                        }
                    }
                }
                // Set only for filled cells, so empty rows do not limit the stack of the next
                // filled cell.
                vLastPos = (sizeY - 1 - y);
            }
        }
    }

    public IEnumerator createStar(int value, Vector3 pos, Transform currentMega, string name = null)
    {
        GameObject star = Instantiate(
            Config.Instance.Prefabs.prefab_Currency,
            pos,
            Quaternion.identity);

        var star_transform = star.transform;
        if (currentMega == null)
        {
            star_transform.parent = m_transform;
        }
        else
        {
            star_transform.parent = currentMega;
        }
        star.layer = gameObjectLayer;
        // Activation waits one frame after the star is created and parented.
        yield return null;
        star.Activate();
    }

    public void buildColumnFromPackNb(int packNb, Vector3 pos)
    {
        // Pack numbers count down from totalLength, so totalLength - packNb is the column offset
        // from the start, and each repetition spans sizeX + spacer offsets. Take totalLength 64,
        // sizeX 20 and spacer 2: packNb 64 gives column 0 of repetition 0, packNb 43 gives offset
        // 21, which is a spacer column, and packNb 42 gives column 0 of repetition 1.
        int i = (totalLength - packNb) % (sizeX + repetitionSpacer);
        int repetitionIndex = Mathf.FloorToInt((totalLength - packNb) / (sizeX + repetitionSpacer));

        // With a negative spacer, pack number 0 builds nothing.
        if (packNb == 0.0f && repetitionSpacer < 0.0f) return;

        // Offsets at or past sizeX fall in the spacer and place nothing.
        if (i < sizeX)
        {
            buildColumn(i, pos, repetitionIndex);
        }
    }

    [ContextMenu("TestColumn")]
    public void testBuildColumn()
    {
        clean();
        init();

        // Pack numbers count down from totalLength, so this is a column of the first repetition.
        buildColumnFromPackNb(totalLength - Random.Range(0, sizeX), Vector3.zero);
    }

    [ContextMenu("BuildIt")]
    public void buildForEditor()
    {
        clean();
        // init resets the Mega list and currentRepetition and rerolls repetitions and thickness,
        // so each editor build can differ.
        init();
        buildIt(true);
    }

    [ContextMenu("Clear")]
    public void clean()
    {
        System.Collections.Generic.List<GameObject> children = new System.Collections.Generic.List<GameObject>();
        // Children are gathered before any is destroyed. megaList is not cleared here; init clears
        // it.
        foreach (Transform child in transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));
    }


}
