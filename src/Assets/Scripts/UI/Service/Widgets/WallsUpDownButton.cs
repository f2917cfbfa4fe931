/*
 * A toggle button that mirrors the UI service's walls-up state. Clicking flips that state in the
 * service, while the button's sprites and label follow the state whenever a walls-changed event
 * arrives.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets 
{
  public class WallsUpDownButton : ToggleButton, IGlobalEventHandler
  {
    public Button WallsToggleButton;
    
    [Header( "Walls Up Sprite State")]
    public SpriteState WallsUp;
    [Header( "Walls Down Sprite State")]
    public SpriteState WallsDown;
    public TextMeshProUGUI ButtonText;
    public LocalizedString WallsUpText;
    public LocalizedString WallsDownText;

    protected override void Start()
    {
      base.Start();
      Services.EventsManager.AddListener(GlobalEventType.kBuildingWallsUpChanged, gameObject);
    }

    /// <summary>
    /// The event data is ignored and the current state is read straight from the service.
    /// </summary>
    public void OnEvent( GlobalEventType eventType, BaseEventData eventData )
    {
      SetIsActive( Services.UI.IsWallsUp );
    }
    
    public void ToggleWallsUpDown()
    {
      Services.UI.SetWallsUp( !Services.UI.IsWallsUp );
      // Clearing the selection keeps the button from staying selected after the click.
      EventSystem.current.SetSelectedGameObject(null);
    }

    public override void SetIsActive( bool isWallsUp )
    {
      base.SetIsActive( isWallsUp );
      // Swaps the whole sprite state set and uses that state's disabled sprite as the resting
      // image, so the graphic matches walls up or down.
      WallsToggleButton.spriteState = isWallsUp ? WallsUp : WallsDown;
      WallsToggleButton.image.sprite = isWallsUp ? WallsUp.disabledSprite : WallsDown.disabledSprite;
      ButtonText.text = Localization.LocalizeString( isWallsUp ? WallsUpText : WallsDownText );
    }
  }
}
