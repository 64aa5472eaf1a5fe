// Stand-in for the FennoTor SwipeController asset: whether the screen is pressed left of a given x.
using UnityEngine;

namespace FennoTor.SwipeController
{
    public class SwipeController : GenericSingleton<SwipeController>
    {
        /// <summary>True while a finger is down on the screen at an x below maxX.</summary>
        public bool isTapPressWithMaxX(float maxX)
        {
            if (Input.touchCount == 0) return false;
            Touch touch = Input.GetTouch(0);
            return touch.phase != TouchPhase.Ended && touch.position.x < maxX;
        }
    }
}
