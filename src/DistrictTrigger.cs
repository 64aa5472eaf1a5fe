using UnityEngine;
using DG.Tweening;

/// <summary>
/// This script will fire a new "District" when the player triggered it.
/// </summary>
public class DistrictTrigger : MonoBehaviour
{
    static readonly string thirdPersonName = "ThirdPersonController";
    bool asTriggedPlayer;

    void Start()
    {
        asTriggedPlayer = false;
    }

    /// <summary>
    /// When the player is triggered , the it change to a new district
    /// </summary>
    /// <param name="other">Other.</param>
    void OnTriggerEnter(Collider other)
    {
        // Fires once per trigger; name matching means only the object named ThirdPersonController
        // starts a district.
        if (!asTriggedPlayer && other.name == thirdPersonName)
        {
            asTriggedPlayer = true;
            changeDistrict();
        }
    }

    void changeDistrict()
    {
        var cm = GenericSingleton<MainLoop>.Instance.gameCamera;
        var ef = cm.GetComponent<EffectManager>();
        ef.changeToRandomColorPaletteWithAnim();
        GenericSingleton<MainLoop>.Instance.cameraManager.playDistrictCamAnim();
        // The level is raised before the main loop starts the district so it sees the new level.
        DistrictManager.newDistrictNow();
        GenericSingleton<MainLoop>.Instance.startNewDistrict();
    }
}
