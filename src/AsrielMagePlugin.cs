/*
 * Adds three extra skins to the MageBody body and attaches physics-driven prefab parts to them
 * through the RuneFoxMods dynamic-skin library. Start sets the shared Instance, runs the
 * extension's hook setup, loads the embedded asset bundle, defers skin creation until BodyCatalog
 * is available, hooks Language.LoadStrings for the skin names, moves three bundle materials onto
 * the game's shader, and then builds the part modifications in AfterStart. When the catalog is
 * ready, BodyCatalogInit subscribes the extension to three skin-added events. It then builds each
 * SkinDef from the body's renderers and appends it to both the skin controller and the catalog,
 * and each event hands the new SkinDef to the shared DynamicSkinManager. Every later step reads
 * the static assetBundle, Instance and the two static helper objects, so the order of steps inside
 * Start matters.
 */
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using static RoR2.SkinDef;
using RoR2.UI;
using RuneFoxMods.DynamicSkins;
using EntityStates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using static AsrielMage.AsrielMagePlugin;

namespace AsrielMage
{
    /// <summary>
    /// BepInEx reads this attribute to load the class as a plugin; the strings are the plugin's
    /// unique ID, its display name and its version.
    /// </summary>
    [BepInPlugin("com.PelroZo.AsrielMage", "Asriel Mage", "1.0.0")]
    public class AsrielMagePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned at the top of Start. Static members read it through InstanceLogger and use it
        /// as the sender of the skin-added events, so none of them may run before Start.
        /// </summary>
        internal static AsrielMagePlugin Instance { get; private set; }
        /// <summary>
        /// Yields null until Start assigns Instance, because of the null-conditional access; every
        /// caller in this class runs after that assignment.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;
        /// <summary>
        /// Loaded once in Start and read later by the shader swap, the three skin builders and
        /// every Modification constructor, so it has to be loaded before any of them run.
        /// </summary>
        private static AssetBundle assetBundle;

        // Materials in need of replacement with RoR2's shader to make Assets work.
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// Parameterless delegate type for the four lifecycle points below; each field holds the
        /// extension method that is subscribed to it just before it is invoked.
        /// </summary>
        public delegate void VoidDelegate();
        private static VoidDelegate BeforeStartDelegate;
        private static VoidDelegate AfterStartDelegate;
        private static VoidDelegate BeforeBodyCatalogDelegate;
        private static VoidDelegate AfterBodyCatalogDelegate;

        /// <summary>
        /// Both objects are created during static initialization, so they exist before Start. The
        /// nested extension reaches the manager only through this static field.
        /// </summary>
        private static DynamicSkinExtension _DynamicSkinExtension = new DynamicSkinExtension();
        private static DynamicSkinManager _DynamicSkinManager = new DynamicSkinManager();

        /// <summary>
        /// Unity calls this when the plugin object starts. Instance comes first because BeforeStart
        /// reads Instance.Logger. The bundle has to be loaded before ReplaceShaders and AfterStart,
        /// since both load assets from it. Skin creation is not done here; it is handed to the
        /// BodyCatalog availability callback.
        /// </summary>
        private void Start()
        {
            // Assigned before anything else so that InstanceLogger and the event sender are usable
            // from this point on.
            Instance = this;

            BeforeStart();

            // Reads the asset bundle that is embedded in this assembly as a manifest resource; the
            // using block disposes the stream once LoadFromStream returns.
            using (Stream assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AsrielMage.pelrozoasrielmage"))
                assetBundle = AssetBundle.LoadFromStream(assetStream);

            // BodyCatalogInit runs once BodyCatalog is available, which FindBodyPrefab and
            // FindBodyIndex in the skin builders depend on.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // MonoMod hook on Language.LoadStrings. The handler receives the original method as
            // orig, so LanguageLoadStrings can run it and then add the skin tokens.
            HookEndpointManager.Add(typeof(RoR2.Language).GetMethod(nameof(RoR2.Language.LoadStrings)), (Action<Action<RoR2.Language>, RoR2.Language>)LanguageLoadStrings);
            // Depends on assetBundle from the lines above, and retargets the three body materials
            // that the skins later use for their body renderer.
            ReplaceShaders();

            AfterStart();
        }

        /// <summary>
        /// Subscribes the extension's BeforeStart to the static delegate and invokes it at once, so
        /// subscribing and calling happen together; the other three lifecycle methods repeat this
        /// pattern.
        /// </summary>
        private void BeforeStart()
        {
            BeforeStartDelegate += _DynamicSkinExtension.BeforeStart;
            BeforeStartDelegate?.Invoke();
        }

        /// <summary>
        /// Runs last in Start, after the bundle is loaded, because every Modification the extension
        /// builds here is given assetBundle.
        /// </summary>
        private void AfterStart()
        {
            AfterStartDelegate += _DynamicSkinExtension.AfterStart;
            AfterStartDelegate?.Invoke();
        }

        /// <summary>
        /// Called first in BodyCatalogInit. The extension subscribes to the three skin-added events
        /// here, and that has to happen before any builder raises one.
        /// </summary>
        private static void BeforeBodyCatalogInit()
        {
            BeforeBodyCatalogDelegate += _DynamicSkinExtension.BeforeBodyCatalogInit;
            BeforeBodyCatalogDelegate?.Invoke();
        }

        /// <summary>
        /// Runs after all three skins are added and the Awake hook is removed; the extension's
        /// handler for this point has an empty body.
        /// </summary>
        private static void AfterBodyCatalogInit()
        {
            AfterBodyCatalogDelegate += _DynamicSkinExtension.AfterBodyCatalogInit;
            AfterBodyCatalogDelegate?.Invoke();
        }

        /// <summary>
        /// Gives each listed material the game's HGStandard shader, which is loaded through
        /// Addressables, while the materials themselves come from the bundle.
        /// </summary>
        private static void ReplaceShaders()
        {
            // RoR2 Shader - Bodies
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", new string[] { "Assets/TexMat/BodyMatCape.mat", "Assets/TexMat/BodyMat.mat", "Assets/TexMat/BodyMatCute.mat"});
        }
        /// <summary>
        /// WaitForCompletion blocks until the Addressables load finishes, so the shader is ready
        /// before the loop starts. If a path is missing from the bundle, LoadAsset returns null and
        /// setting its shader throws out of Start before AfterStart runs.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                // The static list keeps a reference to each material whose shader was replaced.
                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// Hook body for Language.LoadStrings. The three tokens set here match the nameToken of
        /// each SkinDef and the token passed to each Modification, so renaming one means renaming
        /// all of them.
        /// </summary>
        private static void LanguageLoadStrings(Action<RoR2.Language> orig, RoR2.Language self)
        {
            // orig loads the language's own strings before the three skin names are set.
            orig(self);

            self.SetStringByToken("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", "Asriel");
            self.SetStringByToken("PELROZO_SKIN_ASRIELSKINDEF_NAME", "Asriel (no cape)");
            self.SetStringByToken("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", "Good Ending");

        }

        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }
        /// <summary>
        /// Runs once the body catalog is available. While the Awake hook is active, the
        /// ScriptableObject.CreateInstance&lt;SkinDef&gt; call in each builder runs the empty
        /// Nothing instead of SkinDef's own Awake, before any of the skin's fields are filled.
        /// </summary>
        private static void BodyCatalogInit()
        {
            BeforeBodyCatalogInit();

            var awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            HookEndpointManager.Add(awake, (Action<Action<SkinDef>, SkinDef>)Nothing);

            // The call order decides the skin indices. For example, if MageBody starts with 3
            // skins, the cape skin gets index 3, the capeless skin gets 4 and the cute skin gets
            // 5.
            AddMageBodyAsrielCapeSkinDefSkin();
            AddMageBodyAsrielSkinDefSkin();
            AddMageBodyAsrielSkinDefCuteSkin();

            // Removed with a delegate to the same static method, which compares equal to the one
            // that was added, so SkinDefs created afterward run their normal Awake.
            HookEndpointManager.Remove(awake, (Action<Action<SkinDef>, SkinDef>)Nothing);

            AfterBodyCatalogInit();
        }

        /// <summary>
        /// Event payload carrying the new SkinDef and the body prefab it was appended to; both
        /// properties are read-only after construction.
        /// </summary>
        public class SkinAddedArgs : EventArgs
        {
            public SkinDef skinDef { get; }
            public GameObject bodyPrefab { get; }
            public SkinAddedArgs(SkinDef newSkinDef, GameObject newGameObject) { skinDef = newSkinDef; bodyPrefab = newGameObject; }
        }

        /// <summary>
        /// Raised once the cape skin is in the catalog. Invoke is called on the field directly, so
        /// with no subscriber it throws a NullReferenceException, and the builder's general catch
        /// then logs the add as failed even though the skin is already appended.
        /// </summary>
        private static event EventHandler<SkinAddedArgs> MageBodyAsrielCapeSkinDefSkinAddedEvent;
        private static void MageBodyAsrielCapeSkinDefSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            MageBodyAsrielCapeSkinDefSkinAddedEvent.Invoke(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }
        /// <summary>
        /// Builds the cape skin for MageBody and registers it. A missing body prefab, ModelLocator
        /// or ModelSkinController logs a warning and returns before anything is changed. Each
        /// assignment wrapped in TryCatchThrow turns a failure into a FieldException labeled with
        /// the field, which the first catch logs; any other exception falls to the general catch.
        /// </summary>
        private static void AddMageBodyAsrielCapeSkinDefSkin()
        {
            var bodyName = "MageBody";
            var skinName = "AsrielCapeSkinDef";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Unity's bool conversion counts a destroyed object as missing as well as a null
                // reference, and the same holds for the component checks below.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                // modelTransform is dereferenced without a check, so a null transform throws here
                // and is logged by the general catch rather than by a warning.
                var model = modelLocator.modelTransform.gameObject;
                // The conditional covers a missing model GameObject, so the single check below
                // handles both a missing model and a missing controller.
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // Passing true includes inactive renderers, so the indices below count every
                // renderer under the model in hierarchy order. At least eight are needed, because
                // index 7 is used; a shorter array throws inside TryCatchThrow and is reported
                // under that field's label.
                var renderers = model.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                // Each TryCatchThrow label is the text logged as the field causing the issue; if
                // this load throws, for example, the log reads "Icon".
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AsrielMage\\Icons\\AsrielCapeSkinDefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME";
                skin.rootObject = model;
                // The new skin is layered on the controller's first skin. If the skins array is
                // empty, this throws and is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new []
                { 
                    skinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
                // The GameObjects of renderers 0, 1 and 6 are switched off while this skin is
                // applied.
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new[]
                {
                    new GameObjectActivation
                    {
                        gameObject = renderers[0].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[1].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[6].gameObject,
                        shouldActivate = false,
                    }
                });
                // Only renderer 7 gets a bundle material and casts shadows. The other four entries
                // keep a null default material, cast no shadows and ignore overlays.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // Same path that ReplaceShaders moved onto HGStandard during Start.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/TexMat/BodyMatCape.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[7] // Body
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[3] // Cape
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[4] // Ear1L
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[2] // Ear1R
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[5] // Hair1
                    }
                });
                // Replaces the mesh on renderer 7, the same renderer that received the body
                // material above.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
                {
                    new MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AsrielMage\\Meshes\\BodyDynCape.mesh"),
                        renderer = renderers[7]
                    }
                });
                // The two replacement lists are set to empty arrays rather than left unassigned.
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>());
                // Array.Resize allocates an array one entry longer, copies the old entries and
                // writes it back through ref, so the new skin goes at the last index. For example,
                // length 4 becomes 5 and the skin lands at index 4.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // The catalog entry for this body is replaced with the same array the controller
                // now holds, so both list the new skin at the same index.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

                // Raised only after the skin is in both arrays, so the handler receives a skin
                // that is already registered.
                MageBodyAsrielCapeSkinDefSkinAdded(skin,bodyPrefab);
            }
            catch (FieldException e)
            {
                // FieldException carries the field label as Message and the original error as
                // InnerException, so the log names the field first and then the underlying cause.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Catches failures outside the wrapped fields, such as a null modelTransform, an
                // error in name or rootObject, or the skin-added event throwing.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Same event pattern as the cape skin, raised for the capeless skin.
        /// </summary>
        private static event EventHandler<SkinAddedArgs> MageBodyAsrielSkinDefSkinAddedEvent;
        private static void MageBodyAsrielSkinDefSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            MageBodyAsrielSkinDefSkinAddedEvent.Invoke(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }
        /// <summary>
        /// Same steps as the cape skin builder with the same renderer indices; only the icon, name,
        /// token, body material and mesh differ.
        /// </summary>
        private static void AddMageBodyAsrielSkinDefSkin()
        {
            var bodyName = "MageBody";
            var skinName = "AsrielSkinDef";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var model = modelLocator.modelTransform.gameObject;
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = model.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AsrielMage\\Icons\\AsrielSkinDefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "PELROZO_SKIN_ASRIELSKINDEF_NAME";
                skin.rootObject = model;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new []
                { 
                    skinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new[]
                {
                    new GameObjectActivation
                    {
                        gameObject = renderers[0].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[1].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[6].gameObject,
                        shouldActivate = false,
                    }
                });
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // Plain body material, the second path that ReplaceShaders moved onto
                        // HGStandard.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/TexMat/BodyMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[7] // Body
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[3] // Cape
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[4] // Ear1L
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[2] // Ear1R
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[5] // Hair1
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
                {
                    new MeshReplacement
                    {
                        // Capeless body mesh, placed on renderer 7 like the other two skins'
                        // meshes.
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AsrielMage\\Meshes\\BodyDyn.mesh"),
                        renderer = renderers[7]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>());
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // This builder runs after the cape skin, so this skin sits one index after it in
                // the shared array.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

                MageBodyAsrielSkinDefSkinAdded(skin,bodyPrefab);
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Raised for the third skin, the last one appended in BodyCatalogInit.
        /// </summary>
        private static event EventHandler<SkinAddedArgs> MageBodyAsrielSkinDefCuteSkinAddedEvent;
        private static void MageBodyAsrielSkinDefCuteSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            MageBodyAsrielSkinDefCuteSkinAddedEvent.Invoke(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }
        /// <summary>
        /// Third copy of the builder, using the cute icon, token, material and mesh; it runs last,
        /// so its skin takes the final index.
        /// </summary>
        private static void AddMageBodyAsrielSkinDefCuteSkin()
        {
            var bodyName = "MageBody";
            var skinName = "AsrielSkinDefCute";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var model = modelLocator.modelTransform.gameObject;
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = model.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AsrielMage\\Icons\\AsrielSkinDefCuteIcon.png"));
                skin.name = skinName;
                skin.nameToken = "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME";
                skin.rootObject = model;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new []
                { 
                    skinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new[]
                {
                    new GameObjectActivation
                    {
                        gameObject = renderers[0].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[1].gameObject,
                        shouldActivate = false,
                    },
                    new GameObjectActivation
                    {
                        gameObject = renderers[6].gameObject,
                        shouldActivate = false,
                    }
                });
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // Third material that ReplaceShaders moved onto HGStandard.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/TexMat/BodyMatCute.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[7] // Body
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[3] // Cape
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[4] // Ear1L
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[2] // Ear1R
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = renderers[5] // Hair1
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
                {
                    new MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AsrielMage\\Meshes\\BodyCute.mesh"),
                        renderer = renderers[7]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>());
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // After this assignment the catalog and controller arrays hold all three added
                // skins, in the order the builders ran.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

                MageBodyAsrielSkinDefCuteSkinAdded(skin,bodyPrefab);
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Private marker exception that lets the builders tell a failure in a labeled field apart
        /// from any other failure.
        /// </summary>
        private class FieldException : Exception {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }
        /// <summary>
        /// Runs one field assignment and rethrows any exception as a FieldException, with the given
        /// label as message and the original as inner exception. A null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }

        /// <summary>
        /// Connects this plugin to the dynamic-skin library. It hooks SkinDef.Apply into the shared
        /// manager, builds and registers eight part modifications for each of the three skins, and
        /// passes each newly added SkinDef to the manager through the skin-added events. The plugin
        /// calls its four lifecycle methods in the order BeforeStart, AfterStart,
        /// BeforeBodyCatalogInit, AfterBodyCatalogInit.
        /// </summary>
        public class DynamicSkinExtension
        {
            // Modifications
            private Modification AsrielSkinDefTailBaseModification;
            /// <summary>
            /// There are eight fields per skin, one per part prefab, named by skin and then part;
            /// all three skins use the same eight prefabs.
            /// </summary>
            private Modification AsrielSkinDefCape1Modification;
            private Modification AsrielSkinDefCape1LModification;
            private Modification AsrielSkinDefCape1RModification;
            private Modification AsrielSkinDefEar1LModification;
            private Modification AsrielSkinDefEar1RModification;
            private Modification AsrielSkinDefHair1Modification;
            private Modification AsrielSkinDefHair2Modification;
            private Modification AsrielCapeSkinDefTailBaseModification;
            private Modification AsrielCapeSkinDefCape1Modification;
            private Modification AsrielCapeSkinDefCape1LModification;
            private Modification AsrielCapeSkinDefCape1RModification;
            private Modification AsrielCapeSkinDefEar1LModification;
            private Modification AsrielCapeSkinDefEar1RModification;
            private Modification AsrielCapeSkinDefHair1Modification;
            private Modification AsrielCapeSkinDefHair2Modification;
            private Modification AsrielSkinDefCuteTailBaseModification;
            private Modification AsrielSkinDefCuteCape1Modification;
            private Modification AsrielSkinDefCuteCape1LModification;
            private Modification AsrielSkinDefCuteCape1RModification;
            private Modification AsrielSkinDefCuteEar1LModification;
            private Modification AsrielSkinDefCuteEar1RModification;
            private Modification AsrielSkinDefCuteHair1Modification;
            private Modification AsrielSkinDefCuteHair2Modification;
            /// <summary>
            /// Runs during the plugin's Start after Instance is set, which the logger assignment
            /// needs. The Hook on SkinDef.Apply is applied at once, so from then on each
            /// SkinDef.Apply call goes through the manager's SkinDefApply, with the original method
            /// passed in.
            /// </summary>
            internal void BeforeStart()
            {
                // Hands the plugin's BepInEx logger to the shared manager.
                _DynamicSkinManager.InstanceLogger = Instance.Logger;

                var applyHook = new Hook(
                    typeof(SkinDef).GetMethod(nameof(SkinDef.Apply)),
                    (Action<Action<SkinDef, GameObject>, SkinDef, GameObject>)_DynamicSkinManager.SkinDefApply
                );
                applyHook.Apply();
            }
            /// <summary>
            /// InitializeModifications has to run first, because InitializeDynamicBones writes into
            /// the Modification objects it creates and would throw on null fields, and
            /// AddModificationsToList registers those same objects.
            /// </summary>
            internal void AfterStart()
            {
                InitializeModifications();
                InitializeDynamicBones();

                AddModificationsToList();
            }
            internal void BeforeBodyCatalogInit()
            {
                // The same static handler is added to all three events, so each skin reaches the
                // manager through the event its builder raises.
                MageBodyAsrielSkinDefSkinAddedEvent += onSkinAdded;
                MageBodyAsrielCapeSkinDefSkinAddedEvent += onSkinAdded;
                MageBodyAsrielSkinDefCuteSkinAddedEvent += onSkinAdded;
            }

            internal void AfterBodyCatalogInit()
            { }

            /// <summary>
            /// The three blocks differ only in the skin token; the prefab, bone and number of each
            /// part repeat unchanged across the skins.
            /// </summary>
            private void InitializeModifications()
            {
                // Each Modification takes a prefab name in the bundle, the bone to attach it to,
                // the body name, the skin name token, a number, a flag and the bundle. The same
                // token and number must be passed again to AddModification.
                // AsrielSkinDef
                AsrielSkinDefTailBaseModification = new Modification("TailBase.prefab", "pelvis", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 113, true, assetBundle);
                AsrielSkinDefCape1Modification = new Modification("Cape1.prefab", "chest", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 70, true, assetBundle);
                AsrielSkinDefCape1LModification = new Modification("Cape1L.prefab", "clavicle.l", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 28, true, assetBundle);
                AsrielSkinDefCape1RModification = new Modification("Cape1R.prefab", "clavicle.r", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 66, true, assetBundle);
                AsrielSkinDefEar1LModification = new Modification("Ear1L.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 34, true, assetBundle);
                AsrielSkinDefEar1RModification = new Modification("Ear1R.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 37, true, assetBundle);
                AsrielSkinDefHair1Modification = new Modification("Hair1.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 40, true, assetBundle);
                AsrielSkinDefHair2Modification = new Modification("Hair2.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEF_NAME", 41, true, assetBundle);
                // AsrielCapeSkinDef
                AsrielCapeSkinDefTailBaseModification = new Modification("TailBase.prefab", "pelvis", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 113, true, assetBundle);
                AsrielCapeSkinDefCape1Modification = new Modification("Cape1.prefab", "chest", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 70, true, assetBundle);
                AsrielCapeSkinDefCape1LModification = new Modification("Cape1L.prefab", "clavicle.l", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 28, true, assetBundle);
                AsrielCapeSkinDefCape1RModification = new Modification("Cape1R.prefab", "clavicle.r", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 66, true, assetBundle);
                AsrielCapeSkinDefEar1LModification = new Modification("Ear1L.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 34, true, assetBundle);
                AsrielCapeSkinDefEar1RModification = new Modification("Ear1R.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 37, true, assetBundle);
                AsrielCapeSkinDefHair1Modification = new Modification("Hair1.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 40, true, assetBundle);
                AsrielCapeSkinDefHair2Modification = new Modification("Hair2.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 41, true, assetBundle);
                // AsrielSkinDefCute
                AsrielSkinDefCuteTailBaseModification = new Modification("TailBase.prefab", "pelvis", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 113, true, assetBundle);
                AsrielSkinDefCuteCape1Modification = new Modification("Cape1.prefab", "chest", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 70, true, assetBundle);
                AsrielSkinDefCuteCape1LModification = new Modification("Cape1L.prefab", "clavicle.l", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 28, true, assetBundle);
                AsrielSkinDefCuteCape1RModification = new Modification("Cape1R.prefab", "clavicle.r", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 66, true, assetBundle);
                AsrielSkinDefCuteEar1LModification = new Modification("Ear1L.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 34, true, assetBundle);
                AsrielSkinDefCuteEar1RModification = new Modification("Ear1R.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 37, true, assetBundle);
                AsrielSkinDefCuteHair1Modification = new Modification("Hair1.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 40, true, assetBundle);
                AsrielSkinDefCuteHair2Modification = new Modification("Hair2.prefab", "head", "MageBody", "PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 41, true, assetBundle);
            }
            /// <summary>
            /// Sets the dynamic bone settings on every Modification. The values depend only on the
            /// part and not on the skin, so matching parts in the three skins get identical
            /// arguments. Each call builds its own empty collider and string lists, so no list is
            /// shared between modifications.
            /// </summary>
            private void InitializeDynamicBones()
            {
                AsrielSkinDefTailBaseModification.dynamicBoneData = new DynamicBoneData
                (
                    "Tail", 0.2f, null, 0.05f, null, 0.8f, null, 0.8f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCape1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCape1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1L", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCape1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1R", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                // The ear settings differ from the cape settings in only two values: 0.85 in place
                // of 0.8, and 0.075 in place of 0.05.
                AsrielSkinDefEar1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefEar1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                // Hair uses 0.2 where the tail and capes use 0.8, and 0 where the capes use 0.05;
                // the two hair parts share every value.
                AsrielSkinDefHair1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair1", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefHair2Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair2", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                // The cape skin's parts repeat the capeless skin's values above, part for part.
                AsrielCapeSkinDefTailBaseModification.dynamicBoneData = new DynamicBoneData
                (
                    "Tail", 0.2f, null, 0.05f, null, 0.8f, null, 0.8f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefCape1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefCape1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1L", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefCape1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1R", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefEar1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefEar1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefHair1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair1", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielCapeSkinDefHair2Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair2", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                // The cute skin's parts repeat the same values again.
                AsrielSkinDefCuteTailBaseModification.dynamicBoneData = new DynamicBoneData
                (
                    "Tail", 0.2f, null, 0.05f, null, 0.8f, null, 0.8f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteCape1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteCape1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1L", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteCape1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Cape1R", 0.2f, null, 0.05f, null, 0.8f, null, 0.6f, null, 0.05f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteEar1LModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteEar1RModification.dynamicBoneData = new DynamicBoneData
                (
                    "Ear1R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.075f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteHair1Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair1", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
                AsrielSkinDefCuteHair2Modification.dynamicBoneData = new DynamicBoneData
                (
                    "Hair2", 0.2f, null, 0.05f, null, 0.2f, null, 0.6f, null, 0f, null, 0f,
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    new List<DynamicBoneColliderData>(), new List<string>(), DynamicBone.FreezeAxis.None
                );
            }
            /// <summary>
            /// Registers all 24 modifications with the manager, eight under each skin token, in the
            /// order they were created.
            /// </summary>
            private void AddModificationsToList()
            {
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 113, AsrielSkinDefTailBaseModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 70, AsrielSkinDefCape1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 28, AsrielSkinDefCape1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 66, AsrielSkinDefCape1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 34, AsrielSkinDefEar1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 37, AsrielSkinDefEar1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 40, AsrielSkinDefHair1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEF_NAME", 41, AsrielSkinDefHair2Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 113, AsrielCapeSkinDefTailBaseModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 70, AsrielCapeSkinDefCape1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 28, AsrielCapeSkinDefCape1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 66, AsrielCapeSkinDefCape1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 34, AsrielCapeSkinDefEar1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 37, AsrielCapeSkinDefEar1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 40, AsrielCapeSkinDefHair1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", 41, AsrielCapeSkinDefHair2Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 113, AsrielSkinDefCuteTailBaseModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 70, AsrielSkinDefCuteCape1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 28, AsrielSkinDefCuteCape1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 66, AsrielSkinDefCuteCape1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 34, AsrielSkinDefCuteEar1LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 37, AsrielSkinDefCuteEar1RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 40, AsrielSkinDefCuteHair1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", 41, AsrielSkinDefCuteHair2Modification);
            }
            
            /// <summary>
            /// Handler shared by the three skin-added events. It ignores the sender and passes only
            /// the new SkinDef to the manager, once for each skin as its builder appends it.
            /// </summary>
            private static void onSkinAdded(object sender, SkinAddedArgs e)
            {
                _DynamicSkinManager.AddSkinDef(e.skinDef);
            }
        }
    }
}
