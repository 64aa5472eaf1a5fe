// Stand-in for the CScape building generator's BuildingModifier: the fields the game sets, and a box building of that many floors, width and depth.
using UnityEngine;

namespace CScape
{
    public class BuildingModifier : MonoBehaviour
    {
        public int floorNumber = 10;
        public int buildingWidth = 10;
        public int buildingDepth = 10;
        public Vector4 colorVariation, colorVariation2, colorVariation3;
        public int uniqueMapping;
        public int materialId1, materialId2, materialId3, materialId4;
        public float windowOpen, pattern;
        public Vector2[] roofOffsetX;
        public float[] roofOffsetY;
        public Vector2[] roofOffsetZ;

        /// <summary>A floor, and a unit of width and depth, are 3 units of the building's own scale.</summary>
        const float Unit = 3f;

        public void AwakeCity()
        {
            if (!GetComponent<MeshFilter>()) gameObject.AddComponent<MeshFilter>();
            if (!GetComponent<MeshRenderer>()) gameObject.AddComponent<MeshRenderer>();
        }

        /// <summary>Rebuilds the building's mesh: a box from its origin, floorNumber floors high.</summary>
        public void UpdateCity()
        {
            Vector3 size = new Vector3(buildingWidth * Unit, floorNumber * Unit, buildingDepth * Unit);
            GetComponent<MeshFilter>().sharedMesh = Mesh.Box(size * 0.5f, size, "Building");
        }
    }
}
