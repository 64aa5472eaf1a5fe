/*
 * Drives three rain particle systems and a set of heavy-rain objects. setInGame switches between
 * tilted, drifting rain and vertical rain and toggles heavy rain. setEnabled and setHeavyRain
 * raise the main loop's rain start or stop events, the latter only while the player is running.
 */
using UnityEngine;

public class RainEffect : MonoBehaviour
{

    public GameObject[] heavyRainElements;
    public ParticleSystem rain1;
    public ParticleSystem rain2;
    public ParticleSystem rain3;

    /// <summary>
    /// Tracks whether heavyRainElements are active; setInGame reads it to decide whether to touch
    /// heavy rain at all.
    /// </summary>
    public bool heavyRain=true;



    public void changeToObliqueRain()
    {
        // Particle module structs write straight through to their system, so editing these locals
        // changes the live rain; z velocity is randomized per particle between -8 and -10.
        var v1 = rain1.velocityOverLifetime;
        v1.enabled = true;
        v1.z = new ParticleSystem.MinMaxCurve(-8f, -10f);
        var v2 = rain2.velocityOverLifetime;
        v2.enabled = true;
        v2.z = new ParticleSystem.MinMaxCurve(-8f, -10f);
        var v3 = rain3.velocityOverLifetime;
        v3.enabled = true;
        v3.z = new ParticleSystem.MinMaxCurve(-8f, -10f);
        // Only rain2 and rain3 are tilted; startRotationZ is in radians, so 0.436 is about 25
        // degrees.
        var main = rain2.main;
        main.startRotation3D = true;
        main = rain3.main;
        main.startRotation3D = true;
        main = rain2.main;
        main.startRotationZ = new ParticleSystem.MinMaxCurve(0.43633232f);
        main = rain3.main;
        main.startRotationZ = new ParticleSystem.MinMaxCurve(0.43633232f);
    }
    public void backToVerticalRain()
    {
        var v1 = rain1.velocityOverLifetime;
        v1.enabled = true;
        v1.z = new ParticleSystem.MinMaxCurve(0f);
        var v2 = rain2.velocityOverLifetime;
        v2.enabled = true;
        v2.z = new ParticleSystem.MinMaxCurve(0f);
        var v3 = rain3.velocityOverLifetime;
        v3.enabled = true;
        v3.z = new ParticleSystem.MinMaxCurve(0f);

        var main = rain2.main;
        main.startRotation3D = false;

        main = rain3.main;
        main.startRotation3D = false;

    }

    public void setEnabled(bool isRainEnabled)
    {
        gameObject.SetActive(isRainEnabled);
        if (isRainEnabled)
        {
            GenericSingleton<MainLoop>.Instance.OnRainStart.Invoke();
        }
        else
        {
            GenericSingleton<MainLoop>.Instance.OnRainStop.Invoke();
        }
    }

    /// <summary>
    /// The argument sets heavyRain only; the overall rain object is left as it is.
    /// </summary>
    public void setHeavyRain(bool isRainEnabled)
    {
        heavyRain = isRainEnabled;
        if(heavyRainElements!=null)
        foreach (GameObject element in heavyRainElements)
        {
           element.SetActive(heavyRain);
        }

        if (GenericSingleton<MainLoop>.Instance.IsPlayerRunning)
        {
            if(isRainEnabled)
                GenericSingleton<MainLoop>.Instance.OnRainStart.Invoke();
            else
                GenericSingleton<MainLoop>.Instance.OnRainStop.Invoke();
        }
    }

    public void setInGame(bool inGame)
    {
        if (inGame)
        {
            changeToObliqueRain();
        } else
        {
            backToVerticalRain();
        }

        // The outer if covers both branches, so nothing changes while heavyRain is already false:
        // entering the game turns heavy rain off, and leaving while it is still on calls
        // setHeavyRain(true) again.
        if(heavyRain)
        if (inGame)
        {
                setHeavyRain(false);
        } else
        {
                setHeavyRain(true);
        }
        
    }
}
