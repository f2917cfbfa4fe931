/*
 * Each button tracks one level definition on the level-select map. The owning screen places it
 * over a world-space marker and passes it save data, which decides whether the button is
 * clickable, complete, and glowing. A level that is unlocked but unfinished plays a one-time
 * reveal coroutine: the button image is hidden, the walk-to line grows point by point while sprite
 * saturation rises, and then the outline glow starts and the owner is asked to show the bounce
 * arrow. Update pulses the outline alpha once an outline exists. SetOwner must run before
 * UpdateRenderPosition, OnSelect or the end of the reveal, because each of these uses the owner.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using ModelShark;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.LevelSelect
{
    public class LevelButton : MonoBehaviour
    {
        public LevelDefinition LevelDef;
        public LocalizedString DefaultLevelDescription;

        public Transform InWorldTransform;
        public SpriteRenderer LevelSpriteImage;
        public LineRenderer WalkToLine;
        public AudioClip NewlyAvailableJingle;
        public float LineWidthMultiplier = 2.0f;
        public float WaitBeforeStartAnim = 0.1f;
        public float WalkingLineSpeed = 0.25f;
        public float GlowSpeedMultiplier;
        public float OutlineEffectDistance = 3;
        public Color OutlineEffectColor = Color.white;

        private LevelSelectScreen mOwner;
        private Outline mUIOutline;
        private float mGlowPercentage;
        private LevelMetaData mMetaData;

        public bool IsComplete { get; private set; }

        private bool mShouldGlow;
        private Image mImage;
        private bool mArePrereqsMet;
        private Coroutine mAnimation;

        private void Awake()
        {
            // Clicks go through OnSelect to the owning screen, so this component handles no other
            // input.
            this.GetComponent<Button>().onClick.AddListener(OnSelect);

            // Debug levels are hidden in player builds but stay visible in the editor.
            if (!Application.isEditor && LevelDef.IsDebug)
            {
                gameObject.SetActive(false);
            }

            if (WalkToLine != null)
            {
                WalkToLine.widthMultiplier = LineWidthMultiplier;
                // The line stays hidden until UpdateAvailability or the reveal animation turns it
                // on.
                WalkToLine.enabled = false;
            }
        }

        public void SetMetaData(LevelMetaData metaData)
        {
            mMetaData = metaData;
        }

        /// <summary>
        /// Converts the marker's viewport position (0..1) into an offset from the canvas centre
        /// scaled by canvas size; for example, viewport x 0.75 on a 1920-wide canvas gives
        /// (0.75-0.5)*1920 = 480. The marker object is deactivated so that only the UI button is
        /// shown.
        /// </summary>
        public void UpdateRenderPosition()
        {
            if (InWorldTransform != null)
            {
                InWorldTransform.gameObject.SetActive(false);

                Vector3 pointScreenPercent = Camera.main.WorldToViewportPoint(InWorldTransform.position);
                Vector2 size = mOwner.UICanvas.GetComponent<RectTransform>().sizeDelta;
                Transform transform = this.transform;

                var rect = (RectTransform)transform;
                var anchoredPosition = pointScreenPercent;
                anchoredPosition.x -= 0.5f;
                anchoredPosition.y -= 0.5f;
                anchoredPosition.x *= size.x;
                anchoredPosition.y *= size.y;

                var newPosition = new Vector2(anchoredPosition.x, anchoredPosition.y);
                rect.anchoredPosition = newPosition;
            }
        }

        /// <summary>
        /// Prerequisites control whether the button can be clicked, and glow means unlocked but not
        /// complete. The reveal runs only when the definition says it is due, the object is active
        /// (StartCoroutine needs this), and no animation is already running. It is marked as played
        /// straight away, so a later refresh will not replay it. In every other case the glow, full
        /// saturation and line are applied directly.
        /// </summary>
        public void UpdateAvailability(SaveFileMetaData saveFile)
        {
            mArePrereqsMet = LevelDef.ArePrereqsMet(saveFile);
            IsComplete = LevelDef.IsComplete(saveFile);

            mShouldGlow = (mArePrereqsMet && !IsComplete);

            Button button = this.GetComponent<Button>();
            button.interactable = mArePrereqsMet;

            if (mShouldGlow && LevelDef.ShouldPlayRevealAnimation(saveFile) && gameObject.activeInHierarchy && mAnimation == null)
            {
                mAnimation = StartCoroutine(AnimateLine());
                LevelDef.SetPlayedRevealAnimation(saveFile);
            }
            else
            {
                if (mShouldGlow)
                {
                    StartGlow();
                }

                if (button.interactable)
                {
                    if (LevelSpriteImage != null)
                    {
                        LevelSpriteImage.material.SetFloat("_Saturation", 1);
                    }
                    if (WalkToLine != null)
                    {
                        WalkToLine.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless mShouldGlow is set. It switches to the highlighted sprite for
        /// SpriteSwap buttons and reuses or adds an Outline. Setting mUIOutline is what lets Update
        /// start pulsing.
        /// </summary>
        private void StartGlow()
        {
            if (mShouldGlow)
            {
                Button button = this.GetComponent<Button>();
                if (button.transition == Selectable.Transition.SpriteSwap)
                {
                    this.GetComponent<Image>().sprite = button.spriteState.highlightedSprite;
                }

                mUIOutline = this.GetComponent<Outline>();

                mImage = GetComponent<Image>();
                mImage.enabled = true;
                mImage.DisableSpriteOptimizations();

                if (mUIOutline == null)
                {
                    mUIOutline = this.gameObject.AddComponent<Outline>();
                }

                mUIOutline.effectDistance = new Vector2(OutlineEffectDistance, -OutlineEffectDistance);
                mUIOutline.effectColor = OutlineEffectColor;
            }
        }

        private IEnumerator AnimateLine()
        {
            // The button image stays hidden until StartGlow re-enables it at the end.
            GetComponent<Image>().enabled = false;

            yield return new WaitForSecondsRealtime(WaitBeforeStartAnim);
            if (NewlyAvailableJingle != null)
            {
                GlobalGameData.Instance.PlayUIJingle(NewlyAvailableJingle);
            }

            Material instanceOfMaterial = null;
            if (LevelSpriteImage != null)
            {
                // Reading Renderer.material gives a per-renderer material instance, so saturation
                // changes affect only this sprite.
                instanceOfMaterial = LevelSpriteImage.material;
                instanceOfMaterial.SetFloat("_Saturation", 0);
            }
            if (WalkToLine != null)
            {
                // All original positions are copied into points before positionCount shrinks to
                // one. Each loop step then reveals one more point.
                int index = 0 + 1;
                Vector3[] points = new Vector3[WalkToLine.positionCount];
                int numPoints = WalkToLine.GetPositions(points);

                WalkToLine.positionCount = index;
                WalkToLine.enabled = true;
                while (index < numPoints)
                {
                    WalkToLine.positionCount = index + 1;
                    for (int i = 0; i < WalkToLine.positionCount; ++i)
                    {
                        WalkToLine.SetPosition(i, points[i]);
                    }

                    if (instanceOfMaterial != null)
                    {
                        // Saturation rises with each revealed point. With 4 points, index runs
                        // from 1 to 3, giving 2/4, 3/4 and then 4/4.
                        instanceOfMaterial.SetFloat("_Saturation", (index + 1.0f) / numPoints);
                    }
                    index++;
                    yield return new WaitForSecondsRealtime(WalkingLineSpeed);
                }
            }

            if (instanceOfMaterial != null)
            {
                instanceOfMaterial.SetFloat("_Saturation", 1);
            }
            StartGlow();
            // After a short pause the owner moves the bounce arrow onto this button.
            yield return new WaitForSecondsRealtime(WalkingLineSpeed);
            mOwner.DisplayBounceArrow(this);
        }

        private void Update()
        {
            if (mUIOutline == null)
            {
                return;
            }

            if (mShouldGlow)
            {
                // The alpha ping-pongs. It grows at GlowSpeedMultiplier per unscaled second, and
                // overshooting 0 or 1 flips the sign of the field itself before clamping. With a
                // multiplier of 2, alpha climbs from 0 to 1 in about half a second and then falls.
                mGlowPercentage += Time.unscaledDeltaTime * GlowSpeedMultiplier;
                if (mGlowPercentage > 1 || mGlowPercentage < 0)
                    GlowSpeedMultiplier = -GlowSpeedMultiplier;

                mGlowPercentage = Mathf.Clamp01(mGlowPercentage);
            }
            else
            {
                // Buttons that are not glowing keep a fully transparent outline.
                mGlowPercentage = 0;
            }

            var c = mUIOutline.effectColor;
            c.a = mGlowPercentage;
            mUIOutline.effectColor = c;
        }

        public void SetOwner(LevelSelectScreen owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// The title is always the level name. The body uses the default description once
        /// prerequisites are met; otherwise it uses the definition's tooltip, built from the save
        /// and the needsPrereqs text.
        /// </summary>
        public void UpdateTooltip(SaveFileMetaData saveFile, string needsPrereqs)
        {
            TooltipTrigger trigger = GetComponent<TooltipTrigger>();
            trigger.SetText("TitleText", Localization.LocalizeString(LevelDef.Name));

            string description = Localization.LocalizeString(DefaultLevelDescription);
            if (!mArePrereqsMet)
            {
                description = LevelDef.GetTooltip(saveFile, needsPrereqs);
            }
            trigger.SetText("BodyText", description);
        }

        public void OnSelect()
        {
            mOwner.OnLevelSelected(this);
        }
    }
}
