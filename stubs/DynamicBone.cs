// Stand-in for the game's bone-physics components: the settings only. The simulation runs in the
// engine's frame loop, which isn't here.
using System.Collections.Generic;
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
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
    public List<DynamicBoneCollider> m_Colliders;
    public List<Transform> m_Exclusions;
    public FreezeAxis m_FreezeAxis;

    public enum FreezeAxis
    {
        None,
        X,
        Y,
        Z,
    }
}

/// <summary>
/// Only holds the collider's settings. In the real component, DynamicBone checks its particles
/// against it; here nothing reads them.
/// </summary>
public class DynamicBoneCollider : MonoBehaviour
{
    public Direction m_Direction;
    public Vector3 m_Center;
    public Bound m_Bound;
    public float m_Radius;
    public float m_Height;

    public enum Direction
    {
        X,
        Y,
        Z,
    }

    public enum Bound
    {
        Outside,
        Inside,
    }
}
