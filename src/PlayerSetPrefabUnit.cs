/*
 * Drives one selectable player-appearance entry in a toggle list: SetData stores its thumbnail,
 * mesh, material, unlock price and unlocked flag, and OnToggle applies that mesh and material to
 * the shared player renderer when the entry turns on. The current first material's shader float is
 * tweened to 1, the stored material is swapped in, and its float is tweened back to 0. Both
 * durations come from the CustomizationUI. The buttons then show OK or unlock-with-price, based on
 * the unlocked state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class PlayerSetPrefabUnit : MonoBehaviour
{

    private Mesh mesh;
    private Material mat;

    public Image ThumbnailImage;
    public GameObject UnlockedState;

    public GameObject OkButton;
    public GameObject UnlockButton;

    public Text UnlockPriceText;
    public int UnlockPrice = 0;

    public static CustomizationUI customizationUI;
    public static CustomizationUI GetCustUI
    {
        get
        {
            // The scene search runs only while the cached value is null, and the static field is
            // shared by every entry.
            if (customizationUI == null)
            {
                customizationUI = GameObject.FindObjectOfType<CustomizationUI>();
            }
            return customizationUI;
        }
    }
    public void SetData(Sprite thumbnail, Mesh playerMesh,Material playerMat, bool isOn,  bool isUnlocked, int unlockPrice)
    {
        ThumbnailImage.SetImage(thumbnail);
        this.mesh = playerMesh;
        mat = playerMat;
        // An entry that starts off gets its material's float preset to 1, the same end value the
        // swap-out tween uses.
        if (!isOn)
        {
            mat.SetFloat(Shader.PropertyToID("Vector1_1FBF2DFF"), 1);
        }

        this.UnlockPrice = unlockPrice;
        GetComponent<Toggle>().isOn= isOn;
        UnlockedState.SetActive(isUnlocked);

    }

    private void UpdateButtons()
    {
        if (!UnlockedState.activeSelf)
        {
            OkButton.Deactivate();
            UnlockButton.Activate();
            UnlockPriceText.SetText(UnlockPrice);
        }
        else
        {
            OkButton.Activate();
            UnlockButton.Deactivate();
            UnlockPriceText.SetText(null);
        }
    }
    public void OnToggle(bool isOn)
    {
        if (isOn)
        {
            MainLoop.Instance.PlayerMesh.sharedMesh = this.mesh;
            // The edited array must be assigned back to the renderer for the swapped material to
            // take effect.
            Material[] playerMat = MainLoop.Instance.PlayerMesh.materials;
            playerMat[0].DOFloat(1, "Vector1_1FBF2DFF", GetCustUI.MaterialDissolveOutTime).OnComplete(() =>
            {
                playerMat[0] = mat;
                MainLoop.Instance.PlayerMesh.materials = playerMat;
                MainLoop.Instance.PlayerMesh.materials[0].DOFloat(0, "Vector1_1FBF2DFF", GetCustUI.MaterialDissolveInTime);
            });
            UpdateButtons();
        }
    }
}
