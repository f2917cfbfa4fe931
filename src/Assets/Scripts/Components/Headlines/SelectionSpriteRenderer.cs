/*
 * Draws selection as a tinted sprite sized to the footprint, plus an optional facing sprite.
 * SetSize puts the facing sprite 0.5 past the front edge; for example, depth 3 gives local z 2.0.
 * The image swaps between focused and selected only when FocusedSpriteImage is assigned.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Headlines
{
    public class SelectionSpriteRenderer : SelectionRenderer
    {
        public SpriteRenderer SelectionSprite;
        public SpriteRenderer FacingSprite;
        public Sprite FocusedSpriteImage;
        public Sprite SelectedSpriteImage;

        public override void SetSize(Vector2 size)
        {
            SelectionSprite.size = size;
            
            //Account for rotation
            if (FacingSprite != null)
            {
                Vector3 newPos = FacingSprite.transform.localPosition;
                newPos.z = size.y / 2f + 0.5f;

                FacingSprite.transform.localPosition = newPos;
            }
        }

        public override void SetColorAndSprite(Color color, bool isFocus)
        {
            SelectionSprite.color = color;
            if (FacingSprite != null)
            {
                FacingSprite.color = color;
            }
            if (FocusedSpriteImage != null) // Sorry for writing this so awkwardly. It is so an old game can upgrade
            {
                SelectionSprite.sprite = (isFocus) ? FocusedSpriteImage : SelectedSpriteImage;
            }
        }
    }
}
