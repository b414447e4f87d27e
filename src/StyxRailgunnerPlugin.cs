/*
 * Builds an extra "Styx" skin for the RailgunnerBody from an asset bundle embedded in the plugin
 * assembly, and attaches physics-driven prefab parts to it through a DynamicSkinManager. Start
 * loads the bundle and gives a bundled material the game's HGStandard shader. It also detours
 * Language.LoadStrings to register the skin's display name and defers skin creation until the body
 * catalog is ready. Around each of these phases a static delegate runs the matching method of the
 * nested DynamicSkinExtension. That extension hooks SkinDef.Apply, creates twelve Modifications
 * with dynamic bone settings, and hands the finished SkinDef to the manager when the skin-added
 * event fires. The bundle must be loaded before ReplaceShaders, AfterStart and the body catalog
 * callback, because all of them read assets from it.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using RuneFoxMods.DynamicSkins;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace StyxRailgunner
{
    /// <summary>
    /// BepInEx identifies the plugin by this GUID string; the other two arguments are its display
    /// name and version.
    /// </summary>
    [BepInPlugin("com.PelroZo.StyxRailgunner", "Styx Railgunner", "1.0.0")]
    public class StyxRailgunnerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned at the top of Start, so InstanceLogger yields null until Start has run.
        /// </summary>
        internal static StyxRailgunnerPlugin Instance { get; private set; }
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Loaded once in Start and shared by every asset lookup here, including the Modifications
        /// built in AfterStart.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Both objects are static so that the nested extension class can reach the manager and the
        /// plugin's static event without holding a plugin reference.
        /// </summary>
        private static DynamicSkinExtension _DynamicSkinExtension = new DynamicSkinExtension();
        private static DynamicSkinManager _DynamicSkinManager = new DynamicSkinManager();

        /// <summary>
        /// The four delegates below are hook points; each wrapper method subscribes the extension's
        /// matching method and then invokes the delegate.
        /// </summary>
        public delegate void VoidDelegate();
        private static VoidDelegate BeforeStartDelegate;
        private static VoidDelegate AfterStartDelegate;
        private static VoidDelegate BeforeBodyCatalogDelegate;
        private static VoidDelegate AfterBodyCatalogDelegate;

        /// <summary>
        /// Unity calls Start once before the first frame. The order below puts the logger and the
        /// Apply hook first, then the bundle, then everything that reads from the bundle.
        /// </summary>
        private void Start()
        {
            Instance = this;

            BeforeStart();

            // The resource name is the assembly's default namespace plus the bundle file name;
            // GetManifestResourceStream returns null if no embedded resource has that exact name.
            using (var AssetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("StyxRailgunner.pelrozostyxrailgunner"))
            {
                assetBundle = AssetBundle.LoadFromStream(AssetStream);
            }

            // FindBodyPrefab and BodyCatalog.skins only work once the catalog is built, so skin
            // creation is deferred to this callback instead of running in Start.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Installs a MonoMod detour on Language.LoadStrings; the handler receives the original
            // method and the Language instance.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

            // Must follow the bundle load, because it loads a material from assetBundle.
            ReplaceShaders();

            // Runs last because InitializeModifications passes the now-loaded assetBundle to every
            // Modification.
            AfterStart();
        }

        private void BeforeStart()
        {
            BeforeStartDelegate += _DynamicSkinExtension.BeforeStart;
            BeforeStartDelegate?.Invoke();
        }
        private void AfterStart()
        {
            AfterStartDelegate += _DynamicSkinExtension.AfterStart;
            AfterStartDelegate?.Invoke();
        }
        private static void BeforeBodyCatalogInit()
        {
            BeforeBodyCatalogDelegate += _DynamicSkinExtension.BeforeBodyCatalogInit;
            BeforeBodyCatalogDelegate?.Invoke();
        }
        private static void AfterBodyCatalogInit()
        {
            AfterBodyCatalogDelegate += _DynamicSkinExtension.AfterBodyCatalogInit;
            AfterBodyCatalogDelegate?.Invoke();
        }
        /// <summary>
        /// Holds the materials whose shader was swapped; entries are only ever added, never read
        /// back or cleared.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        private static void ReplaceShaders()
        {
            // The shader is an Addressables key from the base game; the material path is the same
            // one the skin's RendererInfo loads later.
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", new string[] { "Assets/TexMat/StyxMat.mat" });
        }

        /// <summary>
        /// WaitForCompletion blocks until the shader is loaded. Every listed material then gets
        /// that shader. A path missing from the bundle makes LoadAsset return null, so the shader
        /// assignment throws out of Start before AfterStart runs.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);

                material.shader = shader;

                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// The original runs first so that the token set afterwards is not replaced by the strings
        /// it loads.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);

            self.SetStringByToken("PELROZO_SKIN_STYXRGSKINDEF_NAME", "Styx");
        }
        /// <summary>
        /// Used as a detour body for SkinDef.Awake; because it never calls orig, the real Awake is
        /// skipped while the detour is installed.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }
        /// <summary>
        /// Runs the before hook, builds the skin with SkinDef.Awake suppressed, then removes the
        /// detour and runs the after hook.
        /// </summary>
        private static void BodyCatalogInit()
        {
            BeforeBodyCatalogInit();
            // Awake is non-public, so the lookup needs NonPublic | Instance. CreateInstance calls
            // Awake at once, before the skin's fields are filled in, so the detour makes that call
            // do nothing.
            var method = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            HookEndpointManager.Add(method, (Action<Action<SkinDef>, SkinDef>)Nothing);

            AddRailgunnerBodyStyxRGSkinDefSkin();

            HookEndpointManager.Remove(method, (Action<Action<SkinDef>, SkinDef>)Nothing);
            AfterBodyCatalogInit();
        }
        /// <summary>
        /// Payload of the skin-added event: the new SkinDef and the body prefab it was added to.
        /// </summary>
        public class SkinAddedArgs : EventArgs
        {
            public SkinDef skinDef { get; }
            public GameObject bodyPrefab { get; }

            public SkinAddedArgs(SkinDef newSkinDef, GameObject newGameObject)
            {
                skinDef = newSkinDef;
                bodyPrefab = newGameObject;
            }
        }
        /// <summary>
        /// Subscribed by DynamicSkinExtension.BeforeBodyCatalogInit, which BodyCatalogInit calls
        /// before the skin is built and the event is raised.
        /// </summary>
        private static event EventHandler<SkinAddedArgs> RailgunnerBodyStyxRGSkinDefSkinAddedEvent;
        private static void RailgunnerBodyStyxRGSkinDefSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            // Handlers run synchronously inside AddRailgunnerBodyStyxRGSkinDefSkin's try block,
            // with the plugin Instance as sender.
            RailgunnerBodyStyxRGSkinDefSkinAddedEvent.Invoke(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }
        /// <summary>
        /// Looks up the body, its model and its ModelSkinController, logging a warning and
        /// returning at the first missing piece. It then fills a new SkinDef, appends it to the
        /// controller and the catalog, and raises the skin-added event.
        /// </summary>
        private static void AddRailgunnerBodyStyxRGSkinDefSkin()
        {
            string bodyName = "RailgunnerBody";
            string skinName = "StyxRGSkinDef";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Unity's bool conversion treats both null and destroyed objects as missing.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{typeof(ModelLocator).Name}\" component");
                    return;
                }

                // If modelTransform is null, reading gameObject throws, and the general catch
                // below logs it.
                GameObject model = modelLocator.modelTransform.gameObject;
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{typeof(ModelSkinController).Name}\" component");
                    return;
                }

                // The true argument includes inactive children. Indices 0, 2, 3 and 4 below depend
                // on this hierarchy order; a model with fewer than five renderers throws inside
                // TryCatchThrow, which names the field that failed.
                var renderers = model.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                // Each field assignment is wrapped so that a failure is reported with its label
                // (here "Icon") through a FieldException.
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\StyxRailgunner\\Icons\\StyxRGSkinDefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "PELROZO_SKIN_STYXRGSKINDEF_NAME";
                skin.rootObject = model;
                // Uses the controller's first existing skin as the base skin; an empty skins array
                // throws and is reported as "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    skinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);


                // When the skin is applied, the GameObject of renderers[3] is switched off.
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[] {
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[3].gameObject,
                        shouldActivate = false,
                    },
                    
                });
                // renderers[2] gets the bundled StyxMat, the same material whose shader
                // ReplaceShaders swapped for HGStandard.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/TexMat/StyxMat.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    
                });
                // Replaces the meshes on renderers 2, 0 and 4 with three bundled meshes, one per
                // renderer.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\StyxRailgunner\\Meshes\\DynamicStyx.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\StyxRailgunner\\Meshes\\backpackDyn.mesh"),
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\StyxRailgunner\\Meshes\\gunDyn.mesh"),
                        renderer = renderers[4]
                    },
                    
                });
                // Empty arrays rather than null, so this skin has no minion or projectile ghost
                // replacements.
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Array.Resize allocates a longer array and copies the old entries. For example,
                // with 3 existing skins the new array has length 4 and the new skin goes to index
                // 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // Points the catalog entry for this body at the controller's new array, so both
                // see the added skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

                // Raised only after the skin is registered, so handlers get a SkinDef that is
                // already in the catalog.
                RailgunnerBodyStyxRGSkinDefSkinAdded(skin, bodyPrefab);
            }
            catch (FieldException e)
            {
                // The FieldException message is the field label passed to TryCatchThrow, and its
                // inner exception is the original error.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Catches any other failure, such as a missing modelTransform or an exception
                // thrown by an event handler.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Wraps a failure from a single SkinDef field assignment, using the field label as its
        /// message.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }
        /// <summary>
        /// Does nothing for a null action. Any exception is rethrown as a FieldException carrying
        /// the label, with the original kept as the inner exception.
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
        /// Plugs the dynamic-part logic into the plugin's four hook points; it works through the
        /// static _DynamicSkinManager and the static assetBundle.
        /// </summary>
        public class DynamicSkinExtension
        {
            internal void BeforeStart()
            {
                // Instance is assigned in Start before BeforeStart calls this, so Logger is
                // available here.
                _DynamicSkinManager.InstanceLogger = Instance.Logger;

                // Creating the Hook and calling Apply routes every SkinDef.Apply call through the
                // manager's SkinDefApply. The Hook object is not kept anywhere.
                new Hook(typeof(SkinDef).GetMethod("Apply"), (Action<Action<SkinDef, GameObject>, SkinDef, GameObject>)_DynamicSkinManager.SkinDefApply).Apply();
            }
            /// <summary>
            /// Order matters: the Modifications must exist before dynamic bone data is attached to
            /// them, and both steps must finish before they are registered.
            /// </summary>
            internal void AfterStart()
            {
                InitializeModifications();

                InitializeDynamicBones();

                AddModificationsToList();
            }
            internal void BeforeBodyCatalogInit()
            {
                // Subscribing here, before AddRailgunnerBodyStyxRGSkinDefSkin raises the event,
                // lets onSkinAdded receive the new SkinDef.
                RailgunnerBodyStyxRGSkinDefSkinAddedEvent += onSkinAdded;
            }
            internal void AfterBodyCatalogInit()
            {

            }
            /// <summary>
            /// One Modification per bundled prefab: three wing parts per side, two ears, three hair
            /// parts and a tail.
            /// </summary>
            private Modification StyxRGSkinDefWing11LModification;
            private Modification StyxRGSkinDefWing21LModification;
            private Modification StyxRGSkinDefWing31LModification;
            private Modification StyxRGSkinDefEarRModification;
            private Modification StyxRGSkinDefEarLModification;
            private Modification StyxRGSkinDefHair1Modification;
            private Modification StyxRGSkinDefHair2Modification;
            private Modification StyxRGSkinDefHair3Modification;
            private Modification StyxRGSkinDefWing11RModification;
            private Modification StyxRGSkinDefWing21RModification;
            private Modification StyxRGSkinDefWing31RModification;
            private Modification StyxRGSkinDefTailModification;
            /// <summary>
            /// Packs the physics settings into a DynamicBoneData and stores it on the given
            /// Modification; a null modification throws.
            /// </summary>
            private void InitializeDynamicBone(Modification modification, string boneName, float m_Damping, AnimationCurve m_DampingDistrib, float m_Elasticity, AnimationCurve m_ElasticityDistrib, float m_Stiffness, AnimationCurve m_StiffnessDistrib, float m_Inert, AnimationCurve m_InertDistrib, float m_Radius, AnimationCurve m_RadiusDistrib, float m_EndLength, Vector3 m_EndOffset, Vector3 m_Gravity, Vector3 m_Force, List<DynamicBoneColliderData> colliders, List<string> exclusions, DynamicBone.FreezeAxis freezeAxis)
            {
                modification.dynamicBoneData = new DynamicBoneData(boneName, m_Damping, m_DampingDistrib, m_Elasticity, m_ElasticityDistrib, m_Stiffness, m_StiffnessDistrib, m_Inert, m_InertDistrib, m_Radius, m_RadiusDistrib, m_EndLength, m_EndOffset, m_Gravity, m_Force, colliders, exclusions, freezeAxis);
            }

            /// <summary>
            /// Each call passes the prefab name, the bone it attaches to, the body name, the skin's
            /// name token, an integer, true and the bundle. The same integer is used again for each
            /// modification in AddModificationsToList, so the two lists must be changed together.
            /// </summary>
            private void InitializeModifications()
            {
                StyxRGSkinDefWing11LModification = new Modification("Wing11L.prefab", "hand.l", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 27, true, assetBundle);
                StyxRGSkinDefWing21LModification = new Modification("Wing21L.prefab", "hand.l", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 29, true, assetBundle);
                StyxRGSkinDefWing31LModification = new Modification("Wing31L.prefab", "hand.l", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 31, true, assetBundle);
                StyxRGSkinDefEarRModification = new Modification("EarR.prefab", "head", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 38, true, assetBundle);
                StyxRGSkinDefEarLModification = new Modification("EarL.prefab", "head", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 40, true, assetBundle);
                StyxRGSkinDefHair1Modification = new Modification("Hair1.prefab", "head", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 42, true, assetBundle);
                StyxRGSkinDefHair2Modification = new Modification("Hair2.prefab", "head", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 43, true, assetBundle);
                StyxRGSkinDefHair3Modification = new Modification("Hair3.prefab", "head", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 44, true, assetBundle);
                StyxRGSkinDefWing11RModification = new Modification("Wing11R.prefab", "hand.r", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 68, true, assetBundle);
                StyxRGSkinDefWing21RModification = new Modification("Wing21R.prefab", "hand.r", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 70, true, assetBundle);
                StyxRGSkinDefWing31RModification = new Modification("Wing31R.prefab", "hand.r", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 72, true, assetBundle);
                StyxRGSkinDefTailModification = new Modification("Tail.prefab", "pelvis", "RailgunnerBody", "PELROZO_SKIN_STYXRGSKINDEF_NAME", 119, true, assetBundle);

            }
            /// <summary>
            /// All bones share damping 0.2, elasticity 0.05 and inert 0.6, with null distribution
            /// curves. Stiffness is 0.85 for wings and hair, 0.5 for ears and 0.4 for the tail.
            /// Wings collide with a chest collider and ears and hair with a head collider.
            /// </summary>
            private void InitializeDynamicBones()
            {
                InitializeDynamicBone(StyxRGSkinDefWing11LModification, "Wing11L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefWing21LModification, "Wing21L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefWing31LModification, "Wing31L", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefEarRModification, "EarR", 0.2f, null, 0.05f, null, 0.5f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("head", DynamicBoneCollider.Direction.Y, new Vector3(0, 0.1f, -0.05f), DynamicBoneCollider.Bound.Outside, 0.11f, 0f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefEarLModification, "EarL", 0.2f, null, 0.05f, null, 0.5f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("head", DynamicBoneCollider.Direction.Y, new Vector3(0, 0.1f, -0.05f), DynamicBoneCollider.Bound.Outside, 0.11f, 0f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefHair1Modification, "Hair1", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.03f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("head", DynamicBoneCollider.Direction.Y, new Vector3(0, 0.1f, -0.05f), DynamicBoneCollider.Bound.Outside, 0.11f, 0f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefHair2Modification, "Hair2", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.03f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("head", DynamicBoneCollider.Direction.Y, new Vector3(0, 0.1f, -0.05f), DynamicBoneCollider.Bound.Outside, 0.11f, 0f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefHair3Modification, "Hair3", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.03f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("head", DynamicBoneCollider.Direction.Y, new Vector3(0, 0.1f, -0.05f), DynamicBoneCollider.Bound.Outside, 0.11f, 0f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefWing11RModification, "Wing11R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefWing21RModification, "Wing21R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                InitializeDynamicBone(StyxRGSkinDefWing31RModification, "Wing31R", 0.2f, null, 0.05f, null, 0.85f, null, 0.6f, null, 0.05f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { new DynamicBoneColliderData("chest", DynamicBoneCollider.Direction.Y, new Vector3(0, -0.1f, 0), DynamicBoneCollider.Bound.Outside, 0.15f, 0.6f) }, new List<string> { }, DynamicBone.FreezeAxis.None);
                // The bone name "Tail001" differs from the prefab name, and the collider list is
                // empty, so the tail collides with nothing.
                InitializeDynamicBone(StyxRGSkinDefTailModification, "Tail001", 0.2f, null, 0.05f, null, 0.4f, null, 0.6f, null, 0.03f, null, 0, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new List<DynamicBoneColliderData> { }, new List<string> { }, DynamicBone.FreezeAxis.None);

            }
            /// <summary>
            /// Registers each Modification under the skin's name token, using the same integer it
            /// was created with in InitializeModifications.
            /// </summary>
            private void AddModificationsToList()
            {
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 27, StyxRGSkinDefWing11LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 29, StyxRGSkinDefWing21LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 31, StyxRGSkinDefWing31LModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 38, StyxRGSkinDefEarRModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 40, StyxRGSkinDefEarLModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 42, StyxRGSkinDefHair1Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 43, StyxRGSkinDefHair2Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 44, StyxRGSkinDefHair3Modification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 68, StyxRGSkinDefWing11RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 70, StyxRGSkinDefWing21RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 72, StyxRGSkinDefWing31RModification);
                _DynamicSkinManager.AddModification("PELROZO_SKIN_STYXRGSKINDEF_NAME", 119, StyxRGSkinDefTailModification);

            }
            /// <summary>
            /// Gives the manager the SkinDef built in AddRailgunnerBodyStyxRGSkinDefSkin; the body
            /// prefab in the args is not used.
            /// </summary>
            private static void onSkinAdded(object sender, SkinAddedArgs e)
            {
                _DynamicSkinManager.AddSkinDef(e.skinDef);
            }
        }
    }
}
