using UnityEngine;

public class WideFloor : MonoBehaviour
{
    private Vector3 initPosition;
    private bool moved; // if true, it means that the floor is positioned forward in x axis

    void Start()
    {
        moved = false;
        // Checks once a second from the start, not every frame.
        InvokeRepeating("DistanceCheck", 0, 1);
    }

    //check if the floor is off camera view. If so, move it forward
    protected void DistanceCheck()
    {
        Vector3 pos = transform.localPosition;
        // The floor's far edge is taken as x plus scale.x times 10; once it is behind killX the
        // floor jumps ahead by twice that, scale.x times 20.
        if (pos.x + transform.localScale.x * 10 < Config.killX)
        {
            //save init position so we can come back to it if the user plays again
            if (!moved)
            {
                initPosition = transform.localPosition;
            }

            transform.Translate(transform.localScale.x * 2 * 10, 0, 0);
            moved = true;
        }
    }

    //bring this floor back to its original upon playing
    public void initWorld()
    {
        if (moved)
        {
            transform.localPosition = initPosition;
        }

        moved = false;
    }

    private void OnCollisionEnter(Collision col)
        {
        // Contact ends the run only while the player is running.
        if(col.transform.CompareTag("Player") && MainLoop.Instance.IsPlayerRunning)
        {
            MainLoop.Instance.cameraManager.justDiedOnWideFloor();
            MainLoop.Instance.GameOver(name);
        }
    }
}
