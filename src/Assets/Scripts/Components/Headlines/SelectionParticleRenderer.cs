/*
 * Shows selection with one of two particle systems: focus activates Focused, otherwise Selected,
 * and exactly one is active after each call. The colour goes to a system and every particle system
 * under it only when that system is turned on from inactive, so a new colour for the already
 * active one is not applied. startColor affects only particles emitted afterwards. Size is
 * ignored, and Start hides both systems.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Headlines
{
    public class SelectionParticleRenderer : SelectionRenderer
    {
        public ParticleSystem Focused;
        public ParticleSystem Selected;

        public override void SetColorAndSprite(Color color, bool isFocus)
        {
            if (isFocus == true && !Focused.gameObject.activeSelf)
            {
                SetColorOfParticles(Focused, color);
            }
            else if(isFocus == false && !Selected.gameObject.activeSelf)
            {
                SetColorOfParticles(Selected, color);
            }

            Focused.gameObject.SetActive(isFocus);
            Selected.gameObject.SetActive(!isFocus);
        }

        private void SetColorOfParticles(ParticleSystem system, Color color)
        {
            var ParticleChildren = system.GetComponentsInChildren<ParticleSystem>();

            for (int i = 0; i < ParticleChildren.Length; ++i)
            {
                var mainModule = ParticleChildren[i].main;
                mainModule.startColor = color;
            }
        }

        public override void SetSize(Vector2 size)
        {
            // No-op
        }

        private void Start()
        {
            Focused.gameObject.SetActive(false);
            Selected.gameObject.SetActive(false);
        }
    }
}
