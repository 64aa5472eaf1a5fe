/*
 * Moves this object between its menu placement under its starting parent and the player camera.
 * Awake records that parent and the world pose. switchToGameOrMenu acts only when the mode
 * actually changes, tracked by isSetupForMenu.
 */
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    private Transform mPlayer;
    private Vector3 menuPos;
    private Quaternion menuRot;

    public Transform PlayerCamera;

    private bool isSetupForMenu = true;

    private void Awake()
    {
        mPlayer = this.transform.parent;
        menuPos = this.transform.position;
        menuRot = this.transform.rotation;
        isSetupForMenu = true;
    }

    public void switchToGameOrMenu(bool game)
    {
        if(game && isSetupForMenu)
        {
            transform.SetParent(PlayerCamera, true);
            isSetupForMenu = false;
        } else if (!game && !isSetupForMenu)
        {
            // SetParent keeps the current world pose, so the saved menu pose is restored
            // explicitly afterwards.
            transform.SetParent(mPlayer);
            transform.position = menuPos;
            transform.rotation = menuRot;
            isSetupForMenu = true;
        }
    }

    public void detatchFromPlayerBeforeJump()
    {

        transform.parent = null;
    }
}
