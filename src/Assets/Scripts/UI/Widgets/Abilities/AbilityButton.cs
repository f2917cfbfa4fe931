/*
 * A button that shows one ability for one user. Setup binds the two, refreshes the button's look
 * and, for abilities that ask for it, starts a coroutine that refreshes every tick; Clear unbinds,
 * hides the button and stops that loop. UpdateAvailability sets the learned look, the blocking
 * overlay with any cooldown fill, interactability and the tooltip. Clicks are passed on to the
 * owning AbilitiesGrid.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions.CustomYields;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ModelShark;

namespace Assets.Scripts.UI.Widgets.Abilities
{
    [DisallowMultipleComponent]
    public class AbilityButton : MonoBehaviour
    {
        public Button ButtonComponent;
        public Image BackgroundImage;
        public Image Icon;
        public Image Overlay;

        public Material NotYetLearnedMaterial;

        public Color BackgroundColorLearned;
        public Color BackgroundColorNotYetLearned;

        /// <summary>
        /// Optional; looked up on the same GameObject in Awake and may be null.
        /// </summary>
        protected ModelShark.TooltipTrigger mTooltip;
        protected AbilitiesGrid mOwner;

        public void SetOwner(AbilitiesGrid owner)
        {
            mOwner = owner;
        }

        private void Awake()
        {
            mTooltip = gameObject.GetComponent<ModelShark.TooltipTrigger>();
        }
        private void Start()
        {
            // Registered once in Start, so repeated Setup calls never add the listener twice.
            ButtonComponent.onClick.AddListener(HandleClick);
        }

        public virtual void Clear()
        {
            mAbility = null;
            mAbilityUser = null;
            this.gameObject.SetActive(false);
            if (mRepeatedUpdate != null)
            {
                StopCoroutine(mRepeatedUpdate);
                mRepeatedUpdate = null;
            }
        }

        protected Assets.Scripts.Components.Abilities.AbilityAssetDefinition mAbility;
        protected UnityEngine.GameObject mAbilityUser;
        protected Coroutine mRepeatedUpdate;
        public void Setup(AbilityAssetDefinition ability, GameObject user)
        {
            mAbility = ability;
            mAbilityUser = user;

            Icon.sprite = ability.Icon;
            // Starts full, so a blocked ability without a cooldown shows a complete overlay.
            Overlay.fillAmount = 1;

            UpdateAvailability();

            this.gameObject.SetActive(true);
            // Any earlier loop is stopped, so at most one refresh coroutine runs per button.
            if (mRepeatedUpdate != null)
            {
                StopCoroutine(mRepeatedUpdate);
                mRepeatedUpdate = null;
            }
            if (mAbility != null
                && mAbility.RepeatedlyUpdateAvailability)
                mRepeatedUpdate = StartCoroutine(RepeatedUpdate());
        }

        private IEnumerator RepeatedUpdate()
        {
            // Ends on its own once Clear sets mAbility to null.
            while (mAbility != null)
            {
                UpdateAvailability();
                yield return new WaitForNextTick();
            }
        }

        public virtual void UpdateAvailability()
        {
            if (mAbility == null)
                return;

            bool hasBeenLearned = HasBeenLearned();
            // A null material makes the image fall back to its default UI material.
            Icon.material = hasBeenLearned
                ?null
                :NotYetLearnedMaterial;
            BackgroundImage.color = hasBeenLearned
                ? BackgroundColorLearned
                : BackgroundColorNotYetLearned;

            bool usable = mAbility.CanBeUsed(mAbilityUser);
            // The overlay shows only when the ability cannot be used by this user.
            Overlay.enabled = !usable;

            IHasCooldown cooldownCheck = mAbility as IHasCooldown;
            if(cooldownCheck != null)
            {
                float percentRemaining = cooldownCheck.GetPercentCooldownRemaining(mAbilityUser);
                // Example: 0.25 remaining while unusable fills a quarter of the overlay; at 0 the
                // previous fill stays.
                if (percentRemaining > 0 && !usable)
                    Overlay.fillAmount = percentRemaining;
            }

            ButtonComponent.interactable = usable;
            if (mTooltip != null)
            {
                mAbility.FormatTooltip(mAbilityUser, mTooltip);
            }
        }

        /// <summary>
        /// Virtual, so subclasses can change how the learned state is decided.
        /// </summary>
        protected virtual bool HasBeenLearned()
        {
            return mAbility.HasBeenLearned(mAbilityUser);
        }

        public void HandleClick()
        {
            // Clicks are ignored until both an owner and an ability are set, and after Clear.
            if (mOwner != null
                && mAbility != null)
            {
                mOwner.OnAbilityClicked(this, mAbility, mAbilityUser);
                if (mTooltip != null)
                {
                    mTooltip.StopHover();
                }
            }
        }
    }
}
