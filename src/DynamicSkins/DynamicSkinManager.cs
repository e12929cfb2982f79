/*
 * Detours SkinDef.Apply to attach extra pieces to a model. It keeps numbered Modifications per
 * skin name token and a set of registered SkinDefs. After the game's Apply runs, it destroys
 * whatever it attached to that model object before. Then, if the skin is registered and its token
 * has modifications, it instantiates each prefab under the bone with the matching name, in order
 * of number, adding a DynamicBone where data is given. The pieces it made are remembered per model
 * object for the next Apply, so AddModification and AddSkinDef must both come before the skin is
 * applied.
 */
using BepInEx.Logging;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// Attaches the pieces registered under a skin's name token to a model each time that skin is
    /// applied to it, and takes them off again when any skin is applied to that model after.
    /// </summary>
    public class DynamicSkinManager
    {
        /// <summary>
        /// Must be set before a registered skin with a piece that can't attach is applied, since
        /// SkinDefApply logs through it without a check.
        /// </summary>
        public ManualLogSource InstanceLogger;

        /// <summary>
        /// Keyed by name token, so two registered SkinDefs sharing a token get the same pieces. The
        /// int is the attach order, and equal numbers keep the order they were added in, because
        /// OrderBy is stable.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<int, Modification>>> modifications = new Dictionary<string, List<KeyValuePair<int, Modification>>>();
        /// <summary>
        /// Matched by object identity: a skin whose token has modifications attaches nothing unless
        /// this exact SkinDef was added.
        /// </summary>
        private readonly HashSet<SkinDef> skinDefs = new HashSet<SkinDef>();
        private readonly Dictionary<GameObject, List<GameObject>> attachedPieces = new Dictionary<GameObject, List<GameObject>>();

        /// <summary>
        /// Nothing rejects duplicates, so adding the same modification twice attaches it twice.
        /// </summary>
        public void AddModification(string skinNameToken, int number, Modification modification)
        {
            if (!modifications.TryGetValue(skinNameToken, out var skinModifications))
                modifications[skinNameToken] = skinModifications = new List<KeyValuePair<int, Modification>>();
            skinModifications.Add(new KeyValuePair<int, Modification>(number, modification));
        }

        public void AddSkinDef(SkinDef skinDef)
        {
            skinDefs.Add(skinDef);
        }

        /// <summary>
        /// Hooked onto SkinDef.Apply: the skin is applied first, then the pieces attached earlier
        /// come off the model, then the skin's own pieces go on in the order of their numbers.
        /// </summary>
        public void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);

            // This runs for every skin, registered or not, so switching to any skin strips the
            // earlier pieces. Clearing before attaching also keeps a re-applied skin from stacking
            // copies.
            if (attachedPieces.TryGetValue(modelObject, out var pieces))
            {
                foreach (var piece in pieces)
                    UnityEngine.Object.Destroy(piece);
                attachedPieces.Remove(modelObject);
            }
            if (!skinDefs.Contains(self) || !modifications.TryGetValue(self.nameToken, out var skinModifications))
                return;

            pieces = new List<GameObject>();
            // For example, modifications added with numbers 3, 1 and 2 attach in the order 1, 2,
            // 3.
            foreach (var modification in skinModifications.OrderBy(entry => entry.Key).Select(entry => entry.Value))
            {
                var bone = FindByName(modelObject, modification.boneName);
                // Unity's bool test treats null and destroyed alike. A missing bone or a prefab
                // absent from the bundle skips only that piece, and the rest still attach.
                if (!bone || !modification.prefab)
                {
                    var missing = bone ? $"\"{modification.prefabName}\" isn't in the asset bundle" : $"the model has no bone \"{modification.boneName}\"";
                    InstanceLogger.LogWarning($"Failed to attach \"{modification.prefabName}\" for \"{self.name}\": {missing}");
                    continue;
                }
                // The DynamicBone goes on this copy, so the bundle's prefab itself is left
                // unchanged.
                var attached = UnityEngine.Object.Instantiate(modification.prefab, bone);
                if (modification.dynamicBoneData != null)
                    AddDynamicBone(attached, modification.dynamicBoneData);
                pieces.Add(attached);
            }
            // Stored even when empty, so the next Apply finds the entry and clears it.
            attachedPieces[modelObject] = pieces;
        }

        private static void AddDynamicBone(GameObject piece, DynamicBoneData data)
        {
            var dynamicBone = piece.AddComponent<DynamicBone>();
            // Searched in the copy, so the root is the copy's own transform rather than the
            // prefab's.
            dynamicBone.m_Root = FindByName(piece, data.boneName);
            dynamicBone.m_Damping = data.damping;
            dynamicBone.m_DampingDistrib = data.dampingDistrib;
            dynamicBone.m_Elasticity = data.elasticity;
            dynamicBone.m_ElasticityDistrib = data.elasticityDistrib;
            dynamicBone.m_Stiffness = data.stiffness;
            dynamicBone.m_StiffnessDistrib = data.stiffnessDistrib;
            dynamicBone.m_Inert = data.inert;
            dynamicBone.m_InertDistrib = data.inertDistrib;
            dynamicBone.m_Radius = data.radius;
            dynamicBone.m_RadiusDistrib = data.radiusDistrib;
            dynamicBone.m_EndLength = data.endLength;
            dynamicBone.m_EndOffset = data.endOffset;
            dynamicBone.m_Gravity = data.gravity;
            dynamicBone.m_Force = data.force;
            dynamicBone.m_Exclusions = data.exclusions.Select(name => FindByName(piece, name)).ToList();
            dynamicBone.m_FreezeAxis = data.freezeAxis;
        }

        private static Transform FindByName(GameObject root, string name)
        {
            // Search order is the root first, then children depth first, with inactive objects
            // included. With duplicate names, the first one in that order wins, which is not
            // necessarily the shallowest.
            return root.GetComponentsInChildren<Transform>(true).FirstOrDefault(transform => transform.gameObject.name == name);
        }
    }
}
