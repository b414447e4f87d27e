// Stand-in for the game's own assembly (namespace RoR2): the skin, body catalog and language types
// that the plug-in uses, doing what the game does with them and no more.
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
        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public MinionSkinReplacement[] minionSkinReplacements = Array.Empty<MinionSkinReplacement>();
        public ProjectileGhostReplacement[] projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>();

        private List<Action<Transform>> bakedChanges;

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

        /// <summary>
        /// The game's MinionSkinReplacement and ProjectileGhostReplacement carry what to change and
        /// what it becomes. These are empty, and Bake records no change for them.
        /// </summary>
        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            Bake();
        }

        /// <summary>
        /// Records each change the skin makes, the base skins' first, by the path of its object
        /// under rootObject, so the skin applies to any model built like rootObject.
        /// </summary>
        private void Bake()
        {
            var root = rootObject.transform;
            var changes = new List<Action<Transform>>();
            foreach (var skin in baseSkins.Append(this))
            {
                foreach (var info in skin.rendererInfos)
                {
                    var path = PathOf(root, info.renderer.transform);
                    changes.Add(model => Find(model, path).GetComponent<Renderer>().sharedMaterial = info.defaultMaterial);
                }
                foreach (var replacement in skin.meshReplacements)
                {
                    var path = PathOf(root, replacement.renderer.transform);
                    changes.Add(model => Find(model, path).GetComponent<SkinnedMeshRenderer>().sharedMesh = replacement.mesh);
                }
                foreach (var activation in skin.gameObjectActivations)
                {
                    var path = PathOf(root, activation.gameObject.transform);
                    changes.Add(model => Find(model, path).SetActive(activation.shouldActivate));
                }
            }
            bakedChanges = changes;
        }

        private static int[] PathOf(Transform root, Transform transform)
        {
            var path = new List<int>();
            for (; transform != root; transform = transform.parent)
            {
                path.Insert(0, transform.parent.children.IndexOf(transform));
            }
            return path.ToArray();
        }

        private static GameObject Find(Transform model, int[] path)
        {
            return path.Aggregate(model, (transform, index) => transform.GetChild(index)).gameObject;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
            if (bakedChanges == null)
            {
                Bake();
            }
            foreach (var change in bakedChanges)
            {
                change(modelObject.transform);
            }
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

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

    public enum BodyIndex
    {
        None = -1,
    }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        /// <summary>
        /// Runs the callback at once if the resource is available, else when it becomes so.
        /// </summary>
        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        public static ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        /// <summary>
        /// Fills the catalog, taking each body's skins from its model's ModelSkinController.
        /// </summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(SkinsOf).ToArray();
        }

        private static SkinDef[] SkinsOf(GameObject bodyPrefab)
        {
            var modelTransform = bodyPrefab.GetComponent<ModelLocator>()?.modelTransform;
            var skinController = modelTransform ? modelTransform.gameObject.GetComponent<ModelSkinController>() : null;
            return skinController ? skinController.skins : Array.Empty<SkinDef>();
        }

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return bodyPrefabs.FirstOrDefault(bodyPrefab => bodyPrefab.name == bodyName);
        }

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        /// <summary>
        /// Stands for reading the language's files. There are none here, so it only empties the
        /// table that a load replaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken.Clear();
        }

        public void SetStringByToken(string token, string localizedString)
        {
            stringsByToken[token] = localizedString;
        }

        public string GetLocalizedStringByToken(string token)
        {
            return stringsByToken.TryGetValue(token, out var localizedString) ? localizedString : token;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class ContentManager
    {
    }
}
