/*
 * Checks the physics pieces a skin adds to a mage model: where each one attaches, the bone
 * settings it carries, and that it comes off again. Each test builds a fresh model with
 * Game.NewModel, so the shared Game.Model never changes. The second test removes the "head" bone
 * and checks that only the pieces for that bone fail, each with a logged warning.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace AsrielMage.Tests
{
    public class DynamicSkinManagerTests
    {
        /// <summary>
        /// Passing true also searches inactive children, and First throws if no bone has the name.
        /// </summary>
        private static Transform Bone(GameObject model, string name) =>
            model.GetComponentsInChildren<Transform>(true).First(t => t.gameObject.name == name);

        [Fact]
        public void SkinAttachesItsPiecesWithBonePhysics_AndAnotherSkinTakesThemOff()
        {
            var model = Game.NewModel();
            Game.Skins[2].Apply(model);
            // The expected list below has eight entries, the number one skin attaches, so the
            // earlier skin's pieces are replaced rather than added to.
            Game.Skins[1].Apply(model);

            // In hierarchy order, each bone's pieces after its child bones, in the order of their numbers.
            var pieces = model.GetComponentsInChildren<DynamicBone>(true);
            Assert.Equal(
                new[] { "clavicle.l Cape1L(Clone)", "clavicle.r Cape1R(Clone)", "head Ear1L(Clone)", "head Ear1R(Clone)",
                    "head Hair1(Clone)", "head Hair2(Clone)", "chest Cape1(Clone)", "pelvis TailBase(Clone)" },
                pieces.Select(p => p.transform.parent.gameObject.name + " " + p.gameObject.name));
            // Index 7 is "pelvis TailBase(Clone)" in the order asserted above.
            var tail = pieces[7];
            Assert.Equal(("Tail", 0.2f, 0.05f, 0.8f, 0.8f, 0f), (tail.m_Root.gameObject.name, tail.m_Damping, tail.m_Elasticity, tail.m_Stiffness, tail.m_Inert, tail.m_Radius));
            var ear = pieces[2];
            Assert.Equal(("Ear1L", 0.85f, 0.6f, 0.075f), (ear.m_Root.gameObject.name, ear.m_Stiffness, ear.m_Inert, ear.m_Radius));
            // The physics root sits inside the attached piece, one level down.
            Assert.Same(ear.transform, ear.m_Root.parent);

            Game.Skins[0].Apply(model);
            Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
        }

        [Fact]
        public void MissingBone_IsWarnedAbout_AndTheOtherPiecesStillAttach()
        {
            var model = Game.NewModel();
            Object.Destroy(Bone(model, "head").gameObject);

            // Trim drops the final newline, so Split yields exactly one entry per logged line.
            var log = Game.Capture(() => Game.Skins[3].Apply(model)).Trim().Split('\n');

            Assert.Equal(4, log.Length);
            Assert.All(log, line => Assert.Contains("[Warning:Asriel Mage] Failed to attach", line));
            Assert.All(log, line => Assert.Contains("no bone \"head\"", line));
            // Four failed and four attached pieces add up to the eight a skin attaches.
            Assert.Equal(4, model.GetComponentsInChildren<DynamicBone>(true).Length);
        }
    }
}
