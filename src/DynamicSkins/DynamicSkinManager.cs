/*
 * Hangs extra parts on a character model when one of a chosen set of skins is applied, and takes
 * them off when any other skin is applied to that model. Parts are filed per skin name token with
 * AddModification, and skins are chosen with AddSkinDef; both must happen before the skin is
 * applied. SkinDefApply wraps SkinDef.Apply. AddParts instantiates each part under its bone,
 * splices its transforms into the renderers' bone arrays and builds its DynamicBone, recording all
 * of it per model so that RemoveParts can undo it in reverse.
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
    /// Puts a remembered skin's parts on a model when that skin is applied to it, and takes them
    /// off again when another skin is.
    /// </summary>
    public class DynamicSkinManager
    {
        /// <summary>
        /// Must be set before a skin fails to apply, since the failure is written here.
        /// </summary>
        public ManualLogSource InstanceLogger;

        private readonly Dictionary<string, SortedList<int, Modification>> modificationsBySkin = new Dictionary<string, SortedList<int, Modification>>();
        private readonly HashSet<SkinDef> skinDefs = new HashSet<SkinDef>();
        private readonly Dictionary<GameObject, AppliedParts> appliedParts = new Dictionary<GameObject, AppliedParts>();

        /// <summary>
        /// What was put on one model, so that it can be taken off again.
        /// </summary>
        private class AppliedParts
        {
            public readonly List<GameObject> instances = new List<GameObject>();
            public readonly List<DynamicBoneCollider> colliders = new List<DynamicBoneCollider>();
            public readonly List<(int index, int count)> insertedBones = new List<(int index, int count)>();
        }

        /// <summary>
        /// Files the part under the skin's name token, ordered by bone index.
        /// </summary>
        public void AddModification(string skinNameToken, int boneIndex, Modification modification)
        {
            if (!modificationsBySkin.TryGetValue(skinNameToken, out var modifications))
            {
                modificationsBySkin[skinNameToken] = modifications = new SortedList<int, Modification>();
            }
            // Two parts of one skin with the same boneIndex make SortedList.Add throw an
            // ArgumentException.
            modifications.Add(boneIndex, modification);
        }

        public void AddSkinDef(SkinDef skinDef)
        {
            skinDefs.Add(skinDef);
        }

        /// <summary>
        /// The SkinDef.Apply hook. orig runs first, so the skin's meshes and materials are in place
        /// whatever happens to the parts.
        /// </summary>
        public void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            try
            {
                if (skinDefs.Contains(self))
                {
                    // A model that already has parts gets no more, so applying the skin again adds
                    // no second set.
                    if (!appliedParts.ContainsKey(modelObject))
                    {
                        AddParts(self, modelObject);
                    }
                }
                else if (appliedParts.TryGetValue(modelObject, out var parts))
                {
                    // Any skin not chosen with AddSkinDef takes the parts off.
                    RemoveParts(modelObject, parts);
                }
            }
            catch (Exception e)
            {
                // The exception is logged here and is not passed on to whatever applied the skin.
                InstanceLogger.LogWarning($"Failed to apply the dynamic parts of \"{self.name}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Parts go on in ascending bone index, so each part's bones land at the index it asks for
        /// in the bone arrays that the skin's meshes are skinned to.
        /// </summary>
        private void AddParts(SkinDef skinDef, GameObject modelObject)
        {
            var parts = appliedParts[modelObject] = new AppliedParts();
            var renderers = BaseRenderers(modelObject);
            // A skin in the set with no parts filed under its nameToken throws
            // KeyNotFoundException here, which SkinDefApply logs.
            foreach (var modification in modificationsBySkin[skinDef.nameToken].Values)
            {
                var instance = UnityEngine.Object.Instantiate(modification.prefab, FindTransform(modelObject, modification.parentName));
                // Instantiate adds "(Clone)" to the copy's name; setting the prefab's name back
                // keeps the part named as the prefab.
                instance.name = modification.prefab.name;
                parts.instances.Add(instance);
                if (modification.affectsBaseModel)
                {
                    // The part's root is in this list too, so it counts among the inserted bones.
                    var bones = instance.GetComponentsInChildren<Transform>(true);
                    foreach (var renderer in renderers)
                    {
                        var rendererBones = renderer.bones.ToList();
                        // Example: a part of 3 transforms at boneIndex 5 turns 120 bones into 123,
                        // with the part at 5 to 7 and the old bone 5 now at 8. A later part at
                        // index 10 counts in the 123-bone array.
                        rendererBones.InsertRange(modification.boneIndex, bones);
                        renderer.bones = rendererBones.ToArray();
                    }
                    parts.insertedBones.Add((modification.boneIndex, bones.Length));
                }
                if (modification.dynamicBoneData != null)
                {
                    AddDynamicBone(modification.dynamicBoneData, instance, modelObject, parts);
                }
            }
        }

        private static void AddDynamicBone(DynamicBoneData data, GameObject instance, GameObject modelObject, AppliedParts parts)
        {
            var partTransforms = instance.GetComponentsInChildren<Transform>(true);
            var dynamicBone = instance.AddComponent<DynamicBone>();
            dynamicBone.m_Root = partTransforms.FirstOrDefault(transform => transform.name == data.m_Root);
            dynamicBone.m_Damping = data.m_Damping;
            dynamicBone.m_DampingDistrib = data.m_DampingDistrib;
            dynamicBone.m_Elasticity = data.m_Elasticity;
            dynamicBone.m_ElasticityDistrib = data.m_ElasticityDistrib;
            dynamicBone.m_Stiffness = data.m_Stiffness;
            dynamicBone.m_StiffnessDistrib = data.m_StiffnessDistrib;
            dynamicBone.m_Inert = data.m_Inert;
            dynamicBone.m_InertDistrib = data.m_InertDistrib;
            dynamicBone.m_Radius = data.m_Radius;
            dynamicBone.m_RadiusDistrib = data.m_RadiusDistrib;
            dynamicBone.m_EndLength = data.m_EndLength;
            dynamicBone.m_EndOffset = data.m_EndOffset;
            dynamicBone.m_Gravity = data.m_Gravity;
            dynamicBone.m_Force = data.m_Force;
            dynamicBone.m_Colliders = new List<DynamicBoneCollider>();
            foreach (var colliderData in data.m_Colliders)
            {
                // Colliders go on the model's bones, not on the part, so destroying the instance
                // would leave them behind. Each one is therefore recorded for RemoveParts.
                var collider = FindTransform(modelObject, colliderData.m_ParentName).gameObject.AddComponent<DynamicBoneCollider>();
                collider.m_Direction = colliderData.m_Direction;
                collider.m_Center = colliderData.m_Center;
                collider.m_Bound = colliderData.m_Bound;
                collider.m_Radius = colliderData.m_Radius;
                collider.m_Height = colliderData.m_Height;
                dynamicBone.m_Colliders.Add(collider);
                parts.colliders.Add(collider);
            }
            dynamicBone.m_Exclusions = partTransforms.Where(transform => data.m_Exclusions.Contains(transform.name)).ToList();
            dynamicBone.m_FreezeAxis = data.m_FreezeAxis;
        }

        /// <summary>
        /// Takes the bones out last first, which gives back the bone arrays as they were.
        /// </summary>
        private void RemoveParts(GameObject modelObject, AppliedParts parts)
        {
            foreach (var renderer in BaseRenderers(modelObject))
            {
                var rendererBones = renderer.bones.ToList();
                // With parts of 3 bones at 5 and 2 at 10 on 120 bones, removing 2 at 10 and then 3
                // at 5 gives back the 120. In forward order, removing at 5 first would move the
                // second part to 7 and 8, so removing at 10 would take two of the model's own
                // bones.
                for (int i = parts.insertedBones.Count - 1; i >= 0; i--)
                {
                    rendererBones.RemoveRange(parts.insertedBones[i].index, parts.insertedBones[i].count);
                }
                renderer.bones = rendererBones.ToArray();
            }
            foreach (var collider in parts.colliders)
            {
                // In Unity, Destroy takes effect at the end of the frame, so the colliders and
                // parts can still be found until then.
                UnityEngine.Object.Destroy(collider);
            }
            foreach (var instance in parts.instances)
            {
                UnityEngine.Object.Destroy(instance);
            }
            // Dropping the record last lets the next chosen skin put parts on again.
            appliedParts.Remove(modelObject);
        }

        private static List<SkinnedMeshRenderer> BaseRenderers(GameObject modelObject)
        {
            var modelTransform = modelObject.transform;
            // Only the model's direct children are looked at, so renderers deeper down, such as
            // those inside parts hung on armature bones, keep their bone arrays.
            return Enumerable.Range(0, modelTransform.childCount).Select(i => modelTransform.GetChild(i).gameObject.GetComponent<SkinnedMeshRenderer>()).Where(renderer => renderer != null).ToList();
        }

        private static Transform FindTransform(GameObject root, string name)
        {
            // Searches the whole hierarchy depth first, inactive objects and the root included,
            // and takes the first matching name. No match throws InvalidOperationException.
            return root.GetComponentsInChildren<Transform>(true).First(transform => transform.name == name);
        }
    }
}
