/*
 * Bends a mesh every frame, in edit and play mode, so that the corners of its XZ bounding box
 * follow four handle objects. Update can refresh the source mesh from the MeshFilter and snap the
 * handles onto the box corners. It then builds a fresh mesh from the source, which it never writes
 * to, and assigns that mesh to the MeshFilter.
 */
using UnityEngine;
namespace CScape
{
    [ExecuteInEditMode]
    public class FFD : MonoBehaviour
    {
        public Vector3 LD;
        public Vector3 RD;
        public Vector3 LT;
        public Vector3 RT;
        public GameObject LDG;
        public GameObject RDG;
        public GameObject LTG;
        public GameObject RTG;
        public Mesh meshOriginal;
        public Mesh newMesh;
        public bool align;
        public bool updateMesh;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (updateMesh)
            {
                // meshOriginal must already be set, or this flag raised, before the first Update,
                // because the bounds read below need it.
                meshOriginal = GetComponent<MeshFilter>().sharedMesh;
                updateMesh = false;
            }
            Bounds bounds = meshOriginal.bounds;
            if (align)
            {
                // Handles are placed around the object's world position and sized by the source
                // bounds; L and R mean -x and +x, D and T mean -z and +z.
                LDG.transform.localPosition = new Vector3(gameObject.transform.position.x - bounds.size.x * 0.5f, gameObject.transform.position.y, gameObject.transform.position.z - bounds.size.z * 0.5f);
                RDG.transform.localPosition = new Vector3(gameObject.transform.position.x + bounds.size.x * 0.5f, gameObject.transform.position.y, gameObject.transform.position.z - bounds.size.z * 0.5f);
                LTG.transform.localPosition = new Vector3(gameObject.transform.position.x - bounds.size.x * 0.5f, gameObject.transform.position.y, gameObject.transform.position.z + bounds.size.z * 0.5f);
                RTG.transform.localPosition = new Vector3(gameObject.transform.position.x + bounds.size.x * 0.5f,gameObject.transform.position.y, gameObject.transform.position.z + bounds.size.z * 0.5f);
                align = false;
            }
            // The mesh made on the frame before is freed; DestroyImmediate works in edit mode too.
            if (newMesh != null && newMesh != meshOriginal)
                DestroyImmediate(newMesh);
            newMesh = new Mesh();
            Vector3[] vertices = meshOriginal.vertices;
            for (int i = 0;i<vertices.Length;i++)
            {
                // Centring X and Z makes the box span -size/2 to +size/2, the range that the Remap
                // calls expect.
                vertices[i] = vertices[i] - new Vector3(bounds.center.x,0, bounds.center.z);
                // The vertex X is mapped between the bottom handles and between the top handles,
                // then blended by depth; for example, size.z=4 and z=1 give t=0.75. A zero width
                // or depth divides by zero.
                float xTwist = Mathf.LerpUnclamped(Remap(vertices[i].x, bounds.size.x * -0.5f, bounds.size.x * 0.5f, LDG.transform.localPosition.x, RDG.transform.localPosition.x), Remap(vertices[i].x, bounds.size.x * -0.5f, bounds.size.x * 0.5f, LTG.transform.localPosition.x, RTG.transform.localPosition.x), (vertices[i].z + bounds.size.z*0.5f)/bounds.size.z);
                float yTwist = Remap(vertices[i].z, bounds.size.z*-0.5f, bounds.size.z * 0.5f, LDG.transform.localPosition.z, LTG.transform.localPosition.z);
                float zTwist = Remap(vertices[i].z, bounds.size.z * -0.5f, bounds.size.z * 0.5f, RDG.transform.localPosition.z, RTG.transform.localPosition.z);
                // Z blends the left edge (LDG to LTG) with the right edge (RDG to RTG) by X, which
                // makes the handles a bilinear cage. Y is kept.
                vertices[i] = new Vector3(xTwist, vertices[i].y, Mathf.LerpUnclamped(yTwist, zTwist, (vertices[i].x + bounds.size.x * 0.5f) / bounds.size.x));
            }
            newMesh.vertices = vertices;
            // Normals are copied, not recomputed after the bend.
            newMesh.triangles = meshOriginal.triangles;
            newMesh.normals = meshOriginal.normals;
            newMesh.uv = meshOriginal.uv;
            GetComponent<MeshFilter>().mesh = newMesh;
        }
        public static float Remap (float value, float from1, float to1, float from2, float to2) {
            // Unclamped linear map: Remap(0,-1,1,0,10)=5, Remap(2,-1,1,0,10)=15.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
