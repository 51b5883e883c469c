using System.Collections.Generic;
using UnityEngine;

// Usage:
// Create a parent gameobject having a SkinnedMeshRenderer
// Add CombineSkinnedMeshRenderer as a component to the SkinnedMeshRenderer
// Drag and drop an existing skinned mesh into the [Attached] property
public class CombineSkinnedMeshRenderer : MonoBehaviour {
    [SerializeField] private GameObject m_attached;

    private void Start() {
        SkinnedMeshRenderer attached = m_attached.GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer current = this.GetComponent<SkinnedMeshRenderer>();
        // Create a dictionary of bone names to attached bones for
        // reuse in the next step
        Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
        foreach (Transform bone in attached.bones) {
            // If two bones share a name, the later one wins.
            bones[bone.name] = bone;
        }
        // Iterate over the bones of the parent and reassign them
        // from the current renderer to the ones from the attached
        {
            var target = current;
            Transform[] targetBones = target.bones;
            for (int i = 0; i < targetBones.Length; ++i) {
                string boneName = targetBones[i].name;
                Transform bone;
                if (!bones.TryGetValue(boneName, out bone)) {
                    // Debug.Break pauses the editor. The slot keeps its original bone.
                    Debug.LogError("failed to get bone: " + boneName);
                    Debug.Break();
                } else {
                    targetBones[i] = bone;
                }
            }
            // The edited array has to be assigned back for the renderer to use the new bones.
            target.bones = targetBones;
        }
    }
}
