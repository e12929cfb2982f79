/*
 * Carries every setting that DynamicSkinManager.AddDynamicBone copies onto a DynamicBone added to
 * an attached piece. The constructor sets each one once, as plain public fields. boneName and the
 * names in exclusions are looked up among the attached copy's own transforms, not among the body's
 * model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// The settings of the DynamicBone put on an attached piece, in DynamicBone's own field order.
    /// boneName names the bone chain inside the piece that becomes the DynamicBone's root.
    /// </summary>
    public class DynamicBoneData
    {
        /// <summary>
        /// Matched by exact GameObject name, inactive objects included. If no transform has that
        /// name, the DynamicBone's m_Root stays null.
        /// </summary>
        public string boneName;
        public float damping;
        /// <summary>
        /// The curves go to each DynamicBone by reference, so every piece built from one
        /// DynamicBoneData shares the same AnimationCurve objects.
        /// </summary>
        public AnimationCurve dampingDistrib;
        public float elasticity;
        public AnimationCurve elasticityDistrib;
        public float stiffness;
        public AnimationCurve stiffnessDistrib;
        public float inert;
        public AnimationCurve inertDistrib;
        public float radius;
        public AnimationCurve radiusDistrib;
        public float endLength;
        public Vector3 endOffset;
        public Vector3 gravity;
        public Vector3 force;
        public List<DynamicBoneColliderData> colliders;
        /// <summary>
        /// Must not be null, because AddDynamicBone calls Select on it directly. Each name the
        /// piece lacks becomes a null entry in m_Exclusions.
        /// </summary>
        public List<string> exclusions;
        public DynamicBone.FreezeAxis freezeAxis;

        public DynamicBoneData(string boneName, float damping, AnimationCurve dampingDistrib, float elasticity, AnimationCurve elasticityDistrib,
            float stiffness, AnimationCurve stiffnessDistrib, float inert, AnimationCurve inertDistrib, float radius, AnimationCurve radiusDistrib,
            float endLength, Vector3 endOffset, Vector3 gravity, Vector3 force, List<DynamicBoneColliderData> colliders, List<string> exclusions,
            DynamicBone.FreezeAxis freezeAxis)
        {
            this.boneName = boneName;
            this.damping = damping;
            this.dampingDistrib = dampingDistrib;
            this.elasticity = elasticity;
            this.elasticityDistrib = elasticityDistrib;
            this.stiffness = stiffness;
            this.stiffnessDistrib = stiffnessDistrib;
            this.inert = inert;
            this.inertDistrib = inertDistrib;
            this.radius = radius;
            this.radiusDistrib = radiusDistrib;
            this.endLength = endLength;
            this.endOffset = endOffset;
            this.gravity = gravity;
            this.force = force;
            this.colliders = colliders;
            this.exclusions = exclusions;
            this.freezeAxis = freezeAxis;
        }
    }
}
