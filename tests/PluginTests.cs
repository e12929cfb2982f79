/*
 * Checks the plug-in's start against the shared Game state: the three skins it adds to the mage
 * body once the body catalog is available, their materials' shader, their language names, their
 * definition contents, and the warnings when a body lacks what they need. BuildSkinsFor reruns the
 * plug-in's skin building through reflection on a catalog holding a single body. It then puts the
 * shared catalog and skin arrays back, so later tests still find Game.MageBody. The assembly
 * attribute runs tests one at a time, so this swap never overlaps another test.
 */
using RoR2;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

namespace AsrielMage.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// One entry per added skin, in the order they follow the base skin: name token, icon name,
        /// body material name and body mesh name.
        /// </summary>
        private static readonly (string token, string icon, string material, string mesh)[] NewSkins =
        {
            ("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", "AsrielCapeSkinDefIcon", "BodyMatCape", "BodyDynCape"),
            ("PELROZO_SKIN_ASRIELSKINDEF_NAME", "AsrielSkinDefIcon", "BodyMat", "BodyDyn"),
            ("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME", "AsrielSkinDefCuteIcon", "BodyMatCute", "BodyCute"),
        };

        [Fact]
        public void Start_WaitsForTheBodyCatalog_ThenEachNewSkinAttachesItsEightPieces()
        {
            // An empty start log means starting the plug-in printed nothing. A count of 1 before
            // MakeAvailable shows that only the base skin existed until the catalog was ready.
            Assert.Equal("", Game.StartLog);
            Assert.Equal(1, Game.SkinsBeforeCatalog);
            // Skip(1) leaves out the base skin.
            foreach (var skin in Game.Skins.Skip(1))
            {
                var model = Game.NewModel();
                skin.Apply(model);
                Assert.Equal(8, model.GetComponentsInChildren<DynamicBone>(true).Length);
            }
        }

        [Fact]
        public void BundleMaterials_CarryTheGameShader()
        {
            // WaitForCompletion loads the shader synchronously. Assert.Same below requires that
            // exact instance, not merely a shader with the same name.
            var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            // Entry 0 is the body renderer, renderers[7] in the test further down.
            var materials = Game.Skins.Skip(1).Select(skin => skin.rendererInfos[0].defaultMaterial).ToArray();

            Assert.Equal(NewSkins.Select(s => s.material), materials.Select(m => m.name));
            Assert.All(materials, material => Assert.Same(shader, material.shader));
        }

        [Fact]
        public void SkinNames_AreSetEachTimeALanguageLoads()
        {
            // Two fresh languages show that the names are set on every load, not only on the
            // first.
            foreach (var language in new[] { new Language(), new Language() })
            {
                language.LoadStrings();
                language.SetStringByToken("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME", "stale");
                // Loading again after the overwrite must replace "stale" with the plug-in's value.
                language.LoadStrings();

                Assert.Equal("Asriel", language.GetString("PELROZO_SKIN_ASRIELCAPESKINDEF_NAME"));
                Assert.Equal("Asriel (no cape)", language.GetString("PELROZO_SKIN_ASRIELSKINDEF_NAME"));
                Assert.Equal("Good Ending", language.GetString("PELROZO_SKIN_ASRIELSKINDEFCUTE_NAME"));
            }
        }

        [Fact]
        public void ThreeSkins_AreAddedToMageBody_BuiltWhileAwakeDoesNothing()
        {
            var renderers = Game.Model.GetComponentsInChildren<Renderer>(true);
            var skins = Game.Skins;

            // Four skins: the base skin plus the three in NewSkins.
            Assert.Equal(4, skins.Length);
            // The catalog must hold this same array at the mage body's index, not a copy.
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(Game.MageBody)]);
            for (int i = 0; i < NewSkins.Length; i++)
            {
                var skin = skins[i + 1];
                var expected = NewSkins[i];
                Assert.Equal(expected.token, skin.nameToken);
                Assert.Equal(expected.icon, skin.icon.name);
                Assert.Same(skins[0], Assert.Single(skin.baseSkins));
                // Renderers 0, 1 and 6 are switched off. The next line checks shouldActivate is
                // false for each one.
                Assert.Equal(new[] { renderers[0], renderers[1], renderers[6] }.Select(r => r.gameObject), skin.gameObjectActivations.Select(a => a.gameObject));
                Assert.All(skin.gameObjectActivations, a => Assert.False(a.shouldActivate));
                // The body renderer comes first. The other four get no material and have shadows
                // turned off.
                Assert.Equal(new[] { renderers[7], renderers[3], renderers[4], renderers[2], renderers[5] }, skin.rendererInfos.Select(r => r.renderer));
                Assert.All(skin.rendererInfos.Skip(1), r => Assert.True(r.defaultMaterial == null && r.defaultShadowCastingMode == ShadowCastingMode.Off));
                Assert.Same(renderers[7], Assert.Single(skin.meshReplacements).renderer);

                // Applying each skin to the shared model confirms its mesh replacement and
                // material reach the body renderer.
                skin.Apply(Game.Model);
                var body = (SkinnedMeshRenderer)renderers[7];
                Assert.Equal(expected.material, body.sharedMaterial.name);
                Assert.Equal(expected.mesh, body.sharedMesh.name);
            }

            // Awake works again after: a skin it bakes before its fields are set applies nothing.
            var later = ScriptableObject.CreateInstance<SkinDef>();
            later.rendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderers[7], defaultMaterial = new Material() } };
            later.Apply(Game.Model);
            // The material was not put on the renderer, so this skin applied nothing.
            Assert.NotSame(later.rendererInfos[0].defaultMaterial, renderers[7].sharedMaterial);
        }

        [Theory]
        [InlineData("no MageBody", "skin because \"MageBody\" doesn't exist")]
        [InlineData("no ModelLocator", "because it doesn't have \"ModelLocator\" component")]
        [InlineData("no ModelSkinController", "because it doesn't have \"ModelSkinController\" component")]
        public void BodyWithoutWhatTheSkinNeeds_IsWarnedAbout(string missing, string warning)
        {
            // Naming the body "CommandoBody" makes the lookup of "MageBody" fail.
            var body = new GameObject(missing == "no MageBody" ? "CommandoBody" : "MageBody");
            // Only this case gets a ModelLocator with a model. The "no ModelLocator" case leaves a
            // bare "MageBody" object.
            if (missing == "no ModelSkinController")
                body.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlMage").transform;

            var log = BuildSkinsFor(body).Trim().Split('\n');

            // One warning line for each of the three skins.
            Assert.Equal(3, log.Length);
            Assert.All(log, line => Assert.Contains("[Warning:Asriel Mage] Failed to add \"", line));
            Assert.All(log, line => Assert.Contains(warning, line));
        }

        [Fact]
        public void FieldThatFails_IsNamed_AndTheSkinIsNotAdded()
        {
            var body = Game.NewModel().transform.parent.gameObject;
            var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
            // Keeping only the first two renderers makes index 6 in the activations missing. That
            // raises IndexOutOfRangeException, and the failing field is named.
            foreach (var renderer in model.GetComponentsInChildren<Renderer>(true).Skip(2))
                UnityEngine.Object.Destroy(renderer.gameObject);

            var log = BuildSkinsFor(body);

            Assert.Contains("[Warning:Asriel Mage] Field causing issue: Game Object Activations", log);
            Assert.Contains("[Error  :Asriel Mage] System.IndexOutOfRangeException", log);
            // Only the base skin remains, so a skin whose field fails is not added.
            Assert.Single(model.GetComponent<ModelSkinController>().skins);
        }

        // Runs the plug-in's skin building again, as when the body catalog becomes available, on a
        // catalog holding this body alone; the shared catalog comes back after, as it was.
        private static string BuildSkinsFor(GameObject body)
        {
            // BodyCatalogInit is private and static, hence these binding flags and the null target
            // in Invoke.
            var bodyCatalogInit = typeof(AsrielMagePlugin).GetMethod("BodyCatalogInit", BindingFlags.Static | BindingFlags.NonPublic);
            var mageBody = Game.MageBody;
            // The shared skin arrays are kept so they can be put back after the single-body
            // catalog has been used.
            var catalogSkins = BodyCatalog.skins;
            BodyCatalog.SetBodyPrefabs(new[] { body });
            try
            {
                return Game.Capture(() => bodyCatalogInit.Invoke(null, null));
            }
            finally
            {
                // The finally block restores the shared catalog even when the invoked method
                // throws.
                BodyCatalog.SetBodyPrefabs(new[] { mageBody });
                BodyCatalog.skins = catalogSkins;
            }
        }
    }
}
