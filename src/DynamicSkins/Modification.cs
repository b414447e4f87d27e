using UnityEngine;

namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// A part that a skin hangs on a body's model: the bundled prefab, put under the bone named
    /// parentName, its own bones going into the model's bone arrays at boneIndex.
    /// </summary>
    public class Modification
    {
        public string prefabPath;
        public string parentName;
        public string bodyName;
        public string skinNameToken;
        public int boneIndex;
        public bool affectsBaseModel;
        public GameObject prefab;
        public DynamicBoneData dynamicBoneData;

        public Modification(string prefabPath, string parentName, string bodyName, string skinNameToken, int boneIndex, bool affectsBaseModel, AssetBundle assetBundle)
        {
            this.prefabPath = prefabPath;
            this.parentName = parentName;
            this.bodyName = bodyName;
            this.skinNameToken = skinNameToken;
            this.boneIndex = boneIndex;
            this.affectsBaseModel = affectsBaseModel;
            prefab = assetBundle.LoadAsset<GameObject>(prefabPath);
        }
    }
}
