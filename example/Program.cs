// The host's part, as BepInEx and the game would do it: the game's MageBody and body catalog, the
// loader putting the plug-in on a GameObject, the engine calling its Start, a language loading, and
// each MageBody skin applied to the model in turn, with what a player would see of it.
using AsrielMage;
using RoR2;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

var mageBody = Host.BuildMageBody();
BodyCatalog.SetBodyPrefabs(new[] { mageBody });
Host.StartPlugin();
BodyCatalog.availability.MakeAvailable();
var language = new Language();
language.LoadStrings();
language.SetStringByToken("MAGE_DEFAULT_SKIN_NAME", "Default");

var model = mageBody.GetComponent<ModelLocator>().modelTransform.gameObject;
var skins = model.GetComponent<ModelSkinController>().skins;
foreach (var skin in skins.Skip(1).Append(skins[0]))
{
    skin.Apply(model);
    Console.WriteLine(Host.Describe(model, language.GetString(skin.nameToken)));
}

public static class Host
{
    public static readonly string[] Bones = { "pelvis", "chest", "clavicle.l", "clavicle.r", "head" };
    private static readonly string[] RendererNames = { "Part0", "Part1", "Ear1R", "Cape", "Ear1L", "Hair1", "Part6", "Body" };

    /// <summary>MageBody as the game has it: a body with ModelLocator, and its model with one skin, eight renderers and the bones.</summary>
    public static GameObject BuildMageBody()
    {
        var body = new GameObject("MageBody");
        var model = new GameObject("mdlMage");
        model.transform.parent = body.transform;
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
        var renderers = RendererNames.Select(name =>
        {
            var part = new GameObject(name);
            part.transform.parent = model.transform;
            var renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMaterial = new Material { name = "matMage" + name, shader = shader };
            renderer.sharedMesh = new Mesh { name = "mdlMage" + name };
            return renderer;
        }).ToArray();
        var parent = model.transform;
        foreach (var bone in Bones)
        {
            var transform = new GameObject(bone).transform;
            transform.parent = parent;
            if (bone == "pelvis" || bone == "chest")
                parent = transform;
        }
        // A skin the game loads has its fields set before it bakes.
        model.AddComponent<ModelSkinController>().skins = new[]
        {
            new SkinDef
            {
                name = "skinMageDefault",
                nameToken = "MAGE_DEFAULT_SKIN_NAME",
                rootObject = model,
                gameObjectActivations = new[] { 0, 1, 6 }.Select(i => new SkinDef.GameObjectActivation { gameObject = renderers[i].gameObject, shouldActivate = true }).ToArray(),
                rendererInfos = renderers.Select(r => new CharacterModel.RendererInfo { renderer = r, defaultMaterial = r.sharedMaterial, defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On }).ToArray(),
                meshReplacements = renderers.Select(r => new SkinDef.MeshReplacement { renderer = r, mesh = r.sharedMesh }).ToArray(),
            }
        };
        return body;
    }

    /// <summary>The loader puts the plug-in on a GameObject, and the engine calls its Start.</summary>
    public static AsrielMagePlugin StartPlugin()
    {
        var plugin = new GameObject("BepInEx_Manager").AddComponent<AsrielMagePlugin>();
        typeof(AsrielMagePlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        return plugin;
    }

    /// <summary>What a player sees of the model: the body's look, the hidden parts, and the pieces on each bone.</summary>
    public static string Describe(GameObject model, string displayName)
    {
        var renderers = model.GetComponentsInChildren<Renderer>(true);
        var body = (SkinnedMeshRenderer)renderers[7];
        var lines = new[]
        {
            displayName,
            $"  body: material {body.sharedMaterial?.name}, shader {body.sharedMaterial?.shader?.name}, mesh {body.sharedMesh?.name}",
            $"  hidden: {string.Join(", ", renderers.Where(r => !r.gameObject.activeSelf).Select(r => r.gameObject.name).DefaultIfEmpty("none"))}",
        }.ToList();
        foreach (var bone in model.GetComponentsInChildren<Transform>(true).Where(t => Bones.Contains(t.gameObject.name)))
            foreach (var piece in model.GetComponentsInChildren<DynamicBone>(true).Where(d => d.transform.parent == bone))
                lines.Add($"  {bone.gameObject.name}: {piece.gameObject.name} root {piece.m_Root?.gameObject.name}, damping {piece.m_Damping}, elasticity {piece.m_Elasticity}, stiffness {piece.m_Stiffness}, inert {piece.m_Inert}, radius {piece.m_Radius}");
        return string.Join(Environment.NewLine, lines);
    }
}
