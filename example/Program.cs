/*
 * Runs the plug-in the way a host would. The body and its model are built first. Then the
 * plug-in's Start is invoked, the language is loaded, and the body catalog is filled and marked
 * available, in that order, so anything the plug-in queues with CallWhenAvailable runs inside
 * MakeAvailable. Main then reads the body's skins back from the catalog and applies the last one
 * and then the first to the same model. After each, it prints every renderer and every DynamicBone
 * with its colliders.
 */
using RoR2;
using StyxRailgunner;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part, what BepInEx and the game do: starts the plug-in, loads the language,
    /// fills the body catalog and applies the skins to a stand-in RailgunnerBody.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// If no string is set for this token, GetLocalizedStringByToken gives back the token
        /// itself, so the printed name shows whether one was set.
        /// </summary>
        private const string StyxToken = "PELROZO_SKIN_STYXRGSKINDEF_NAME";

        public static void Main()
        {
            var body = BuildRailgunnerBody();
            var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;

            StartPlugin();
            Console.WriteLine("Plug-in started");

            var language = new Language();
            language.LoadStrings();
            Console.WriteLine($"Skin name: {language.GetLocalizedStringByToken(StyxToken)}");

            BodyCatalog.SetBodyPrefabs(new[] { body });
            BodyCatalog.availability.MakeAvailable();
            // The catalog keeps one skin array per body, in SetBodyPrefabs order. This body is the
            // only entry, so FindBodyIndex gives 0, and the array is the one on the model's
            // ModelSkinController.
            var skins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)];
            Console.WriteLine($"RailgunnerBody skins: {string.Join(", ", skins.Select(skin => skin.name))}");

            Console.WriteLine("Applying Styx");
            // The Styx skin is taken to be the last entry. Applying the first entry, the default,
            // afterwards shows what the model is left with once Styx is replaced.
            skins.Last().Apply(model);
            Describe(model);

            Console.WriteLine("Applying the default skin");
            skins[0].Apply(model);
            Describe(model);
        }

        /// <summary>
        /// Adds the plug-in to a GameObject and runs its Start, as Unity does.
        /// </summary>
        public static StyxRailgunnerPlugin StartPlugin()
        {
            var plugin = new GameObject("BepInEx_Manager").AddComponent<StyxRailgunnerPlugin>();
            // Unity calls a MonoBehaviour's Start itself, but nothing does so here, so the
            // non-public method is found and invoked by reflection.
            typeof(StyxRailgunnerPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            return plugin;
        }

        /// <summary>
        /// The body with a ModelLocator; its model with a default skin, an armature of 120 bones and
        /// five renderers skinned to them, the fourth being the one that Styx hides.
        /// </summary>
        public static GameObject BuildRailgunnerBody()
        {
            var body = new GameObject("RailgunnerBody");
            var model = Child(body, "mdlRailgunner");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;

            var armature = Child(model, "Armature");
            var pelvis = Child(armature, "pelvis");
            var chest = Child(pelvis, "chest");
            Child(chest, "head");
            Child(chest, "hand.l");
            Child(chest, "hand.r");
            // GetComponentsInChildren lists the armature depth first: Armature, pelvis, chest,
            // head, hand.l, hand.r, then bone5 to bone119. Skip(1) drops Armature and leaves
            // pelvis to hand.r at 0 to 4, so starting at 5 puts each bone{i} at index i, 120 bones
            // in all.
            for (int i = 5; i < 120; i++)
            {
                Child(pelvis, $"bone{i}");
            }
            var bones = armature.GetComponentsInChildren<Transform>(true).Skip(1).ToArray();

            var defaultSkin = new SkinDef { name = "skinRailgunnerDefault", rootObject = model };
            var material = new Material { name = "matRailgunner", shader = new Shader { name = "RoR2/Base/Shaders/HGStandard.shader" } };
            foreach (var name in new[] { "Backpack", "Strap", "Body", "Hood", "Gun" })
            {
                var renderer = Child(model, name).AddComponent<SkinnedMeshRenderer>();
                renderer.bones = bones;
                renderer.sharedMaterial = material;
                renderer.sharedMesh = new Mesh { name = $"{name}Mesh" };
                // For each renderer the default skin records its material, its mesh and that it is
                // shown, so applying the skin puts all three back on all five renderers.
                defaultSkin.rendererInfos = defaultSkin.rendererInfos.Append(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = material }).ToArray();
                defaultSkin.meshReplacements = defaultSkin.meshReplacements.Append(new SkinDef.MeshReplacement { renderer = renderer, mesh = renderer.sharedMesh }).ToArray();
                defaultSkin.gameObjectActivations = defaultSkin.gameObjectActivations.Append(new SkinDef.GameObjectActivation { gameObject = renderer.gameObject, shouldActivate = true }).ToArray();
            }
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            return body;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // SetParent adds the child after its siblings. SkinDef's baked paths are child
            // indices, so this order fixes where each skin change lands.
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static void Describe(GameObject model)
        {
            // Inactive objects are included, so a renderer that a skin hides is still listed,
            // marked hidden.
            foreach (var renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Console.WriteLine($"  {renderer.name}: mesh {renderer.sharedMesh.name}, material {renderer.sharedMaterial.name} ({renderer.sharedMaterial.shader.name}), {(renderer.gameObject.activeSelf ? "shown" : "hidden")}, {renderer.bones.Length} bones");
            }
            var dynamicBones = model.GetComponentsInChildren<DynamicBone>(true);
            Console.WriteLine($"  parts: {dynamicBones.Length}");
            foreach (var dynamicBone in dynamicBones)
            {
                var colliders = string.Join(", ", dynamicBone.m_Colliders.Select(collider => $"{collider.name} radius {collider.m_Radius} height {collider.m_Height}"));
                // A part's DynamicBone sits on the part's instance, so its parent is the model
                // bone that the part hangs from.
                Console.WriteLine($"  {dynamicBone.name} on {dynamicBone.transform.parent.name}: stiffness {dynamicBone.m_Stiffness}, colliders [{colliders}]");
            }
        }
    }
}
