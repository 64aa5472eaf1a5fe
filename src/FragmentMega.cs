/*
 * A Mega fragment that, on its first hit, hands every other Fragment beneath it to its own parent
 * and plays their attract-to-player animation. Large hauls are announced with a stylized text. On
 * every hit it then runs the base hit handling with false and turns off its collider, and
 * blockAttractThemAll suppresses the release.
 */
using UnityEngine;

public class FragmentMega : Fragment {

    private bool attractThemAllDone = false;

    public override void isHitNow(bool withReturn = true)
    {
        if (!hasBeenHit && !attractThemAllDone)
        {
            var parent = transform.parent;
            // GetComponentsInChildren also returns this object's own Fragment. That is why the
            // instance-ID check below is needed, and the count includes this Mega.
            var itemsInside = GetComponentsInChildren<Fragment>();
            int itemsInsideLength = itemsInside.Length;

            for (int child = 0; child < itemsInsideLength; child++)
            {
                Fragment currentFragment = itemsInside[child];
                if (currentFragment && currentFragment.GetInstanceID() != GetInstanceID())
                {
                    currentFragment.transform.parent = parent;
                    currentFragment.playAttractToPlayerAnim();
                }
            }

            // A count above 25 shows, for example, '30 ' plus the localized word. From 40 on, an
            // exclamation mark is appended.
            if (itemsInsideLength > 25) {
                GenericSingleton<MainLoop>.Instance.StylizedText.TriggerText(itemsInsideLength+ " " + LocalizedText.GetLocalizedText("FRAGMENTS") + (itemsInsideLength < 40 ? string.Empty : "!"));
            }

            attractThemAllDone = true;
        }

        base.isHitNow(false);

        var collider = GetComponent<Collider>();
        if (collider)
        {
            collider.enabled = false;
        }
    }

    public void blockAttractThemAll() {
        attractThemAllDone = true;
    }

}
