using UnityEngine;

namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// One piece of a skin: a prefab from the asset bundle, attached under the named bone of the
    /// body's model while the skin with the given name token is worn.
    /// </summary>
    public class Modification
    {
        public readonly string prefabName;
        public readonly string boneName;
        public readonly string bodyName;
        public readonly string skinNameToken;
        public readonly int number;
        // Kept as given; every caller passes true.
        public readonly bool flag;
        public readonly GameObject prefab;
        public DynamicBoneData dynamicBoneData;

        public Modification(string prefabName, string boneName, string bodyName, string skinNameToken, int number, bool flag, AssetBundle assetBundle)
        {
            this.prefabName = prefabName;
            this.boneName = boneName;
            this.bodyName = bodyName;
            this.skinNameToken = skinNameToken;
            this.number = number;
            this.flag = flag;
            prefab = assetBundle.LoadAsset<GameObject>(prefabName);
        }
    }
}
