/*
 * Gives a GameObject a mesh reference that other code can use for slicing.
 */
using UnityEngine;

public class MeshHolderForTurboSlicer : MonoBehaviour
{
    public Mesh meshUsedForSlicing;   
}
