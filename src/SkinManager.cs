using UnityEngine;

public class SkinManager : MonoBehaviour {
    // Different mesh transforms that need materials set.
    public MeshRenderer BodyMeshRenderer;
    /// <summary>
    /// Feet share the body material rather than having their own list.
    /// </summary>
    public MeshRenderer[] FeetMeshRenderer;
    public MeshRenderer[] LimbsMeshRenderer;

    // Different materials to apply to the different transforms.
    public Material[] BodyMaterials;
    public Material[] LimbMaterials;

    // Prefab initial skin value.
    public int SkinIndex = 1;
    
    void Awake () {
        Debug.Log("Body Materials: " + BodyMaterials.Length + ", Limb Materials: " + LimbMaterials.Length);

		// Always apply skin, even if it is the default.
		SetSkinIndex (SkinIndex);
    }

    // Change all materials to the new index value.
    public void SetSkinIndex (int index) {
		Debug.Log ("Setting skin to index " + index);
        SetBodyIndex(index);
        SetLimbsIndex(index);
    }

    // Keep the body and feet to the same mesh materials.
    void SetBodyIndex (int index) {
        // Clamps into range, so an index past the end uses the last material, e.g. 7 with 5
        // materials gives 4.
        if (index < 0)
        { index = 0; }
        else if (index >= BodyMaterials.Length)
        { index = BodyMaterials.Length-1; }
        
        // Body mesh.
        if (BodyMeshRenderer)
        { BodyMeshRenderer.material = BodyMaterials[index]; }

        // All feet meshes.
        for (int x = 0; x < FeetMeshRenderer.Length; ++x) {
            MeshRenderer feetRenderer = FeetMeshRenderer[x];
            if (feetRenderer) {
                feetRenderer.material = BodyMaterials[index];
            }
        }
    }

    // Set all limb materials to the same material.
    void SetLimbsIndex (int index) {
        // Clamped separately from the body, so body and limb material lists may differ in length.
        if (index < 0)
        { index = 0; }
        else if (index >= LimbMaterials.Length)
		{ index = LimbMaterials.Length - 1; }
		
		for (int x = 0; x < LimbsMeshRenderer.Length; ++x) {
			MeshRenderer limbRenderer = LimbsMeshRenderer[x];
			if (limbRenderer) {
				limbRenderer.material = LimbMaterials[index];
			}
		}
    }
}
