/*
 * Recolors the scene by setting the color grading hue shift of a post-processing volume to entries
 * of Config's hue palette, and swaps in a random skybox. The palette index and applied hue live in
 * Config's statics, so they outlive this component. setNextRandomColors picks the next index and
 * hue; the instant methods then apply it at once, while changeHueAnim blends toward it.
 */
using EnumeratorExtension;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class EffectManager : MonoBehaviour {

    [Header("Parameters")]
    public bool randomColorsAtStart = true;

    [Header("Post Processing")]
    public PostProcessVolume m_volume;
    ColorGrading colorGradingLayer;
    float nextHue;

    void Awake()
    {
        if (m_volume && m_volume.profile)
        {
            // If the profile has no color grading, colorGradingLayer stays null and changeHue does
            // nothing.
            m_volume.profile.TryGetSettings(out colorGradingLayer);
        }
    }

    void OnEnable()
    {
        if (randomColorsAtStart)
        {
            changeToRandomColorPaletteNow();
            changeToRandomSkybox();
        }
        else
        {
            changeToInitialColorPaletteNow();
        }
    }
    
    public void changeToPreviousColorPaletteNow()
    {
        changeColors(Config.currentColorIndex);
    }

    public void changeToInitialColorPaletteNow()
    {
        Config.currentColorIndex = 0;
        changeToPreviousColorPaletteNow();
        changeToRandomSkybox();
    }
    
    public void changeToRandomColorPaletteNow()
    {
        setNextRandomColors();
        Config.currentHue = nextHue;
        changeColors(Config.currentColorIndex);
    }

    public void changeToRandomColorPaletteWithAnim()
	{
        setNextRandomColors();
        StartCoroutine(changeHueAnim());
    }

    public IEnumerator changeHueAnim()
    {
        var currentHue = Config.currentHue;
        var deltaHue = Mathf.Abs(nextHue - currentHue);
        float newHue = currentHue;
        // Runs 60 steps of deltaHue/60 in the needed direction, e.g. going from 10 to 70 adds 1
        // per step and ends at 70; Config.currentHue is written only after the last step.
        float sign = currentHue <= nextHue ? 1 : -1;

        for (var i = 0; i < 60; i++)
        {
            newHue += sign * deltaHue / 60;
            changeHue(newHue);
            yield return new WaitForSeconds(0.0001f);
        }
        Config.currentHue = newHue;

        yield return null;
    }

    public void changeHue(float hue)
    {
        if (colorGradingLayer)
            colorGradingLayer.hueShift.value = hue;
    }

    void changeFogTint(Color color)
    {
    }

    public void setNextRandomColors()
	{
        int previousColorIndex = Config.currentColorIndex;
        int newColorIndex = previousColorIndex;

        // Redraws until the index differs, e.g. with 3 hues and current index 1 it yields 0 or 2;
        // with a single hue the loop is skipped and the index is kept.
        while(newColorIndex == previousColorIndex && Config.Instance.hues.Length > 1)
        {
            newColorIndex = Random.Range(0, Config.Instance.hues.Length);
        }

        Config.currentColorIndex = newColorIndex;
        nextHue = Config.Instance.hues [newColorIndex];
    }

    public void changeColors(int colorIndex)
	{
		changeHue (Config.Instance.hues [colorIndex]);
		changeFogTint (Config.Instance.fogTints [colorIndex]);
	}

	public void changeToRandomSkybox()
	{
		RenderSettings.skybox = Config.Instance.skyBoxes.PickRandom ();
	}
}
