// Stand-in for the game (RoR2 and its DynamicBone component): a plain stand-in with only the members
// that the plug-in, src/ and the example call. Skins change renderers and activations directly;
// DynamicBone holds its settings but simulates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        // The skin as it was baked: from its fields as they were at that moment.
        private bool baked;
        private SkinDef[] bakedBaseSkins;
        private GameObjectActivation[] bakedActivations;
        private CharacterModel.RendererInfo[] bakedRendererInfos;
        private MeshReplacement[] bakedMeshReplacements;

        private void Awake() => Bake();

        private void Bake()
        {
            baked = true;
            bakedBaseSkins = (SkinDef[])baseSkins?.Clone() ?? Array.Empty<SkinDef>();
            bakedActivations = (GameObjectActivation[])gameObjectActivations?.Clone() ?? Array.Empty<GameObjectActivation>();
            bakedRendererInfos = (CharacterModel.RendererInfo[])rendererInfos?.Clone() ?? Array.Empty<CharacterModel.RendererInfo>();
            bakedMeshReplacements = (MeshReplacement[])meshReplacements?.Clone() ?? Array.Empty<MeshReplacement>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
            if (!baked)
                Bake();
            foreach (var baseSkin in bakedBaseSkins)
                baseSkin.Apply(modelObject);
            foreach (var activation in bakedActivations)
                activation.gameObject.SetActive(activation.shouldActivate);
            foreach (var info in bakedRendererInfos)
            {
                info.renderer.sharedMaterial = info.defaultMaterial;
                info.renderer.shadowCastingMode = info.defaultShadowCastingMode;
            }
            foreach (var replacement in bakedMeshReplacements)
                ((SkinnedMeshRenderer)replacement.renderer).sharedMesh = replacement.mesh;
        }

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }
    }

    public class UnlockableDef : ScriptableObject { }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public enum BodyIndex { None = -1 }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
                callback();
            else
                onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        // The game's own catalog set-up: each body's skins come from its model's ModelSkinController.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class Language
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // Rebuilds the string table; the stand-in has no language files, so it starts empty.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings() => strings.Clear();

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;
        public string GetString(string token) => strings.TryGetValue(token, out var localizedString) ? localizedString : token;
    }
}

namespace RoR2.ContentManagement
{
    public class ContentManager { }
}

namespace RoR2.UI
{
    public class HUD { }
}

namespace EntityStates
{
    public class EntityState { }
}

/// <summary>
/// This stub only holds the settings and never moves the chain under m_Root, unlike the game's
/// DynamicBone, which simulates that chain every frame.
/// </summary>
public class DynamicBone : MonoBehaviour
{
    public enum FreezeAxis { None, X, Y, Z }

    public Transform m_Root;
    public float m_Damping;
    public AnimationCurve m_DampingDistrib;
    public float m_Elasticity;
    public AnimationCurve m_ElasticityDistrib;
    public float m_Stiffness;
    public AnimationCurve m_StiffnessDistrib;
    public float m_Inert;
    public AnimationCurve m_InertDistrib;
    public float m_Radius;
    public AnimationCurve m_RadiusDistrib;
    public float m_EndLength;
    public Vector3 m_EndOffset;
    public Vector3 m_Gravity;
    public Vector3 m_Force;
    public List<Transform> m_Exclusions;
    public FreezeAxis m_FreezeAxis;
}
