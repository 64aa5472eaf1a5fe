using UnityEngine;

[ExecuteInEditMode]
public class ScaleSlider : MonoBehaviour
{
	/// <summary>
	/// Only the x axis follows this value.
	/// </summary>
	public float scale = 1;
	
	// Update is called once per frame
	public void	Update () {
        // Runs in edit mode too, so y and z are reset to 1 every frame.
        this.transform.localScale = new Vector3(scale, 1, 1);
    }
}
