/*
 * Plain holders for DynamicBone and DynamicBoneCollider settings, kept until a part is put on a
 * model. DynamicSkinManager.AddDynamicBone then copies each field onto new components. Transforms
 * are named by string because the part's instance does not exist when these are built; the names
 * are matched exactly when the part goes on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// The settings of a part's DynamicBone, held until the part is put on a model. m_Root and
    /// m_Exclusions name transforms in the part.
    /// </summary>
    public class DynamicBoneData
    {
        /// <summary>
        /// Compared by exact name with the instance's transforms, the instance itself included. The
        /// first match becomes the root, and with no match the root is null.
        /// </summary>
        public string m_Root;
        public float m_Damping;
        /// <summary>
        /// AnimationCurve is a class, so every DynamicBone built from this data shares these same
        /// curve objects.
        /// </summary>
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
        /// <summary>
        /// Looped over when the part goes on, so it must not be null. An empty list gives no
        /// colliders.
        /// </summary>
        public List<DynamicBoneColliderData> m_Colliders;
        /// <summary>
        /// Every transform in the part whose name is in the list is excluded, so one name can
        /// exclude several transforms.
        /// </summary>
        public List<string> m_Exclusions;
        public DynamicBone.FreezeAxis m_FreezeAxis;

        public DynamicBoneData(string m_Root, float m_Damping, AnimationCurve m_DampingDistrib, float m_Elasticity, AnimationCurve m_ElasticityDistrib, float m_Stiffness, AnimationCurve m_StiffnessDistrib, float m_Inert, AnimationCurve m_InertDistrib, float m_Radius, AnimationCurve m_RadiusDistrib, float m_EndLength, Vector3 m_EndOffset, Vector3 m_Gravity, Vector3 m_Force, List<DynamicBoneColliderData> m_Colliders, List<string> m_Exclusions, DynamicBone.FreezeAxis m_FreezeAxis)
        {
            this.m_Root = m_Root;
            this.m_Damping = m_Damping;
            this.m_DampingDistrib = m_DampingDistrib;
            this.m_Elasticity = m_Elasticity;
            this.m_ElasticityDistrib = m_ElasticityDistrib;
            this.m_Stiffness = m_Stiffness;
            this.m_StiffnessDistrib = m_StiffnessDistrib;
            this.m_Inert = m_Inert;
            this.m_InertDistrib = m_InertDistrib;
            this.m_Radius = m_Radius;
            this.m_RadiusDistrib = m_RadiusDistrib;
            this.m_EndLength = m_EndLength;
            this.m_EndOffset = m_EndOffset;
            this.m_Gravity = m_Gravity;
            this.m_Force = m_Force;
            this.m_Colliders = m_Colliders;
            this.m_Exclusions = m_Exclusions;
            this.m_FreezeAxis = m_FreezeAxis;
        }
    }

    /// <summary>
    /// The settings of a DynamicBoneCollider, put on the model's bone named m_ParentName.
    /// </summary>
    public class DynamicBoneColliderData
    {
        /// <summary>
        /// Looked up across the whole model, inactive objects too. A name that matches nothing
        /// makes the part's application fail, and the failure is logged.
        /// </summary>
        public string m_ParentName;
        public DynamicBoneCollider.Direction m_Direction;
        public Vector3 m_Center;
        public DynamicBoneCollider.Bound m_Bound;
        public float m_Radius;
        public float m_Height;

        public DynamicBoneColliderData(string m_ParentName, DynamicBoneCollider.Direction m_Direction, Vector3 m_Center, DynamicBoneCollider.Bound m_Bound, float m_Radius, float m_Height)
        {
            this.m_ParentName = m_ParentName;
            this.m_Direction = m_Direction;
            this.m_Center = m_Center;
            this.m_Bound = m_Bound;
            this.m_Radius = m_Radius;
            this.m_Height = m_Height;
        }
    }
}
