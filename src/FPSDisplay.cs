/*
 * Periodically samples the frame rate in a coroutine and draws the rounded value in an IMGUI
 * label.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float count;
    string label = "";
    // Start is called before the first frame update
    System.Collections.IEnumerator Start()
    {
        GUI.depth = 2;
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // The reciprocal of one frame's delta time, so 0.02 s gives 50.
            count = (1 / Time.deltaTime);
            label = "FPS :" + (Mathf.Round(count));
            yield return new WaitForSeconds(0.5f);
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(5, 40, 100, 25), label);
    }
}
