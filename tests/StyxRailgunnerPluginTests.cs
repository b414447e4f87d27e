/*
 * Tests the Styx Railgunner plug-in on the stub engine. A class fixture starts the plug-in once
 * and makes the catalog available with one built RailgunnerBody, and most tests then read that
 * body's skins, with Styx as the last entry and the base skin as the first. Other tests apply
 * those skins to freshly built models and compare bones, meshes and active states before and
 * after. Tests that refill the body catalog put the fixture's body back afterwards, and plug-in
 * warnings are checked by capturing Console output.
 */
using Example;
using RoR2;
using StyxRailgunner;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-in's state is static: it is started once, as the example starts it, with the
    /// stand-in RailgunnerBody in the body catalog.
    /// </summary>
    public class StartedPlugin
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the body exists when it is put
        /// in the catalog below.
        /// </summary>
        public readonly GameObject Body = Program.BuildRailgunnerBody();

        public StartedPlugin()
        {
            // The plug-in is started before the catalog is filled and made available, and the skin
            // tests then expect Styx already on Body.
            Program.StartPlugin();
            BodyCatalog.SetBodyPrefabs(new[] { Body });
            BodyCatalog.availability.MakeAvailable();
        }
    }

    public class StyxRailgunnerPluginTests : IClassFixture<StartedPlugin>
    {
        private readonly StartedPlugin plugin;

        public StyxRailgunnerPluginTests(StartedPlugin plugin)
        {
            this.plugin = plugin;
        }

        /// <summary>
        /// Read afresh on each use, so a test sees whatever skins array the controller holds at
        /// that moment.
        /// </summary>
        private SkinDef[] Skins => ModelOf(plugin.Body).GetComponent<ModelSkinController>().skins;
        private SkinDef Styx => Skins.Last();

        [Fact]
        public void Start_GivesStyxMatTheGameShader()
        {
            // Reads the plug-in's private static bundle by reflection; the stub bundle returns the
            // same Material on every load, so the shader set at start-up is visible here.
            var assetBundle = (AssetBundle)typeof(StyxRailgunnerPlugin).GetField("assetBundle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", assetBundle.LoadAsset<Material>("Assets/TexMat/StyxMat.mat").shader.name);
        }

        [Fact]
        public void LoadedStrings_NameTheSkinStyx()
        {
            var language = new Language();
            language.LoadStrings();

            Assert.Equal("Styx", language.GetLocalizedStringByToken("PELROZO_SKIN_STYXRGSKINDEF_NAME"));
        }

        [Fact]
        public void AvailableCatalog_AddsStyxToRailgunnerBody()
        {
            // Inactive objects are included, so renderers[3], whose object Styx deactivates, keeps
            // its index; indexes follow the stub's depth-first, child-order walk.
            var renderers = ModelOf(plugin.Body).GetComponentsInChildren<Renderer>(true);

            Assert.Equal("StyxRGSkinDef", Styx.name);
            // Same, not Equal: the catalog's skins for this body must be the very array the
            // controller holds.
            Assert.Same(Skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(plugin.Body)]);
            Assert.Equal(new[] { Skins[0] }, Styx.baseSkins);
            Assert.Equal("StyxRGSkinDefIcon", Styx.icon.name);
            // Equal compares sequences in order, so the replacements must come in this order with
            // these meshes.
            Assert.Equal(new[] { (renderers[2], "DynamicStyx"), (renderers[0], "backpackDyn"), (renderers[4], "gunDyn") }, Styx.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh.name)));
            var rendererInfo = Assert.Single(Styx.rendererInfos);
            Assert.Same(renderers[2], rendererInfo.renderer);
            Assert.Equal("StyxMat", rendererInfo.defaultMaterial.name);
            var activation = Assert.Single(Styx.gameObjectActivations);
            Assert.Same(renderers[3].gameObject, activation.gameObject);
            Assert.False(activation.shouldActivate);
            // The Awake hook is off again: a SkinDef made now bakes in Awake and throws on its unset
            // rootObject.
            Assert.ThrowsAny<Exception>(() => ScriptableObject.CreateInstance<SkinDef>());
        }

        [Fact]
        public void MissingBodyOrComponent_IsLoggedAndAddsNoSkin()
        {
            // The checks below refill the catalog with other bodies, so finally restores the
            // fixture's body, which later FindBodyIndex calls rely on.
            try
            {
                // A catalog whose only body has another name gives the missing-body warning.
                Assert.Contains("[Warning:Styx Railgunner] Failed to add \"StyxRGSkinDef\" skin because \"RailgunnerBody\" doesn't exist", AddSkinTo(new GameObject("CommandoBody")));

                var noController = Program.BuildRailgunnerBody();
                // The stub removes the component at once, so the plug-in's GetComponent finds
                // none.
                UnityEngine.Object.Destroy(ModelOf(noController).GetComponent<ModelSkinController>());
                Assert.Contains("because it doesn't have \"ModelSkinController\" component", AddSkinTo(noController));

                var noSkins = Program.BuildRailgunnerBody();
                var skinController = ModelOf(noSkins).GetComponent<ModelSkinController>();
                // With no skins there is no base skin to take, and the controller must stay empty
                // rather than get a partial Styx.
                skinController.skins = Array.Empty<SkinDef>();
                Assert.Contains("[Warning:Styx Railgunner] Field causing issue: Base Skins", AddSkinTo(noSkins));
                Assert.Empty(skinController.skins);
            }
            finally
            {
                BodyCatalog.SetBodyPrefabs(new[] { plugin.Body });
            }
        }

        [Fact]
        public void ApplyingStyx_PutsTheTwelvePartsOn()
        {
            var model = ModelOf(Program.BuildRailgunnerBody());

            Styx.Apply(model);

            var parts = model.GetComponentsInChildren<DynamicBone>(true);
            Assert.Equal(12, parts.Length);
            // Each tuple holds the slot the part's transform takes in every renderer's bones
            // array, the part's name and the bone it hangs under; the twelve tuples match the
            // count checked above.
            foreach (var (boneIndex, name, parentName) in new[] { (27, "Wing11L", "hand.l"), (29, "Wing21L", "hand.l"), (31, "Wing31L", "hand.l"), (38, "EarR", "head"), (40, "EarL", "head"), (42, "Hair1", "head"), (43, "Hair2", "head"), (44, "Hair3", "head"), (68, "Wing11R", "hand.r"), (70, "Wing21R", "hand.r"), (72, "Wing31R", "hand.r"), (119, "Tail", "pelvis") })
            {
                var part = parts.Single(dynamicBone => dynamicBone.name == name);
                Assert.Equal(parentName, part.transform.parent.name);
                Assert.All(RenderersOf(model), renderer => Assert.Same(part.transform, renderer.bones[boneIndex]));
            }
            var wing = parts.Single(dynamicBone => dynamicBone.name == "Wing21R");
            // The wing's dynamic bone is rooted at its own transform.
            Assert.Same(wing.transform, wing.m_Root);
            Assert.Equal(0.85f, wing.m_Stiffness);
            var chestCollider = Assert.Single(wing.m_Colliders);
            Assert.Equal(("chest", 0.15f, 0.6f), (chestCollider.name, chestCollider.m_Radius, chestCollider.m_Height));
            var ear = parts.Single(dynamicBone => dynamicBone.name == "EarL");
            Assert.Equal(0.5f, ear.m_Stiffness);
            var headCollider = Assert.Single(ear.m_Colliders);
            Assert.Equal(("head", 0.11f), (headCollider.name, headCollider.m_Radius));
            Assert.Equal("head", Assert.Single(parts.Single(dynamicBone => dynamicBone.name == "Hair3").m_Colliders).name);
            Assert.Empty(parts.Single(dynamicBone => dynamicBone.name == "Tail").m_Colliders);
        }

        [Fact]
        public void ApplyingAnotherSkin_TakesThePartsOffAgain()
        {
            var model = ModelOf(Program.BuildRailgunnerBody());
            // Snapshot of the model before any skin, to compare against after switching back.
            var transformCount = model.GetComponentsInChildren<Transform>(true).Length;
            var before = RenderersOf(model).Select(renderer => (renderer.bones, renderer.sharedMesh.name, renderer.gameObject.activeSelf)).ToArray();

            Styx.Apply(model);
            // Applying twice must not stack parts: still twelve, and each bones array grows by
            // twelve only once.
            Styx.Apply(model);
            Assert.Equal(12, model.GetComponentsInChildren<DynamicBone>(true).Length);
            Assert.All(RenderersOf(model), renderer => Assert.Equal(before[0].bones.Length + 12, renderer.bones.Length));
            // Applying the first (base) skin must undo Styx: same transform count, no parts or
            // colliders, and original bones, meshes and active states.
            Skins[0].Apply(model);

            Assert.Equal(transformCount, model.GetComponentsInChildren<Transform>(true).Length);
            Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
            Assert.Empty(model.GetComponentsInChildren<DynamicBoneCollider>(true));
            var renderers = RenderersOf(model);
            for (int i = 0; i < renderers.Length; i++)
            {
                // Equal on arrays compares element by element, so a rebuilt array holding the same
                // transforms passes.
                Assert.Equal(before[i].bones, renderers[i].bones);
                Assert.Equal(before[i].name, renderers[i].sharedMesh.name);
                Assert.Equal(before[i].activeSelf, renderers[i].gameObject.activeSelf);
            }
        }

        [Fact]
        public void PartsWithoutTheirBone_AreLoggedAndTheSkinStaysApplied()
        {
            var model = ModelOf(Program.BuildRailgunnerBody());
            // Renaming hand.l leaves the left wing parts without the parent they hang under.
            model.GetComponentsInChildren<Transform>(true).Single(transform => transform.name == "hand.l").name = "hand";

            var log = Logged(() => Styx.Apply(model));

            Assert.Contains("[Warning:Styx Railgunner] Failed to apply the dynamic parts of \"StyxRGSkinDef\"", log);
            // The mesh swap still happened, so the failure is only logged and the skin stays
            // applied.
            Assert.Equal("DynamicStyx", RenderersOf(model)[2].sharedMesh.name);
        }

        private static GameObject ModelOf(GameObject body)
        {
            return body.GetComponent<ModelLocator>().modelTransform.gameObject;
        }

        private static SkinnedMeshRenderer[] RenderersOf(GameObject model)
        {
            return model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        /// <summary>
        /// Fills the catalog with the one body and runs the plug-in's catalog callback again.
        /// </summary>
        private static string AddSkinTo(GameObject body)
        {
            BodyCatalog.SetBodyPrefabs(new[] { body });
            return Logged(() => typeof(StyxRailgunnerPlugin).GetMethod("BodyCatalogInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores it in finally even when the action
        /// throws, in which case the exception propagates and nothing is returned.
        /// </summary>
        private static string Logged(Action action)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
