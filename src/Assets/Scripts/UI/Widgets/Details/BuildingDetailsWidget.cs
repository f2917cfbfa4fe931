/*
 * Extends the base details panel for placed objects, adding the building's icon, buffs, health bar
 * and residents, and handling clicks on its portrait. ShowDetails runs the base setup first, so
 * the name, abilities and event listeners are in place before the building-specific fields are
 * filled.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components;

namespace Assets.Scripts.UI.Widgets.Details
{
  public class BuildingDetailsWidget : BaseDetailsWidget {
    public Image ThumbnailImage;
    public BuffListWidget BuffList;
    public Slider HealthSlider;
    public TMPro.TextMeshProUGUI HealthValue;
    public SetResidentsWidget ResidentsWidget;


    BuildingComponent mDisplayedBuilding;

    public override bool ValidForObject(GameObject obj)
    {
      if (obj.GetComponent<IPlacedObjectInstance>() != null)
      {
        return true;
      }

      return false;
    }

    public void OnPortraitClicked()
    {
      if (mDisplayedBuilding != null)
      {
        // A double click zooms the camera to the building and consumes the click; the tip is tried
        // on every click while a building is shown.
        if (Services.UI.IsDoubleClicking())
        {
          Services.UI.RequestCameraZoomToTarget(mDisplayedBuilding.gameObject);
          Services.UI.ConsumeDoubleClick();
        }
        Services.Tips.TryTriggerTip("Tip_ViewingInsideBuildings");
      }
    }

    public override void ShowDetails(GameObject obj)
    {
      base.ShowDetails(obj);

      mDisplayedBuilding = obj.GetComponent<BuildingComponent>();

      CatalogInfo catalogInfo = Services.Catalog.GetCatalog(obj);

      ThumbnailImage.sprite = catalogInfo.Icon;
      // The image is hidden when the catalog gives no icon.
      ThumbnailImage.enabled = ThumbnailImage.sprite != null;

      BuffList.DisplayBuffsFor(obj);

      MotiveComponent data = obj.GetComponent<MotiveComponent>();
      if (data != null)
      {
        var health = data.GetMotiveData(Motive.HEALTH);

        if (health != null)
        {
          // Health is rounded up for display, so 42.3 of 100 shows as 43/100; without motive or
          // health data the slider keeps its previous values.
          int healthInt = Mathf.CeilToInt(health.Value);
          HealthSlider.maxValue = health.MaxValueWithOverride;
          HealthSlider.value = healthInt;

          if (HealthValue != null)
          {
            HealthValue.text = HealthSlider.value + "/" + HealthSlider.maxValue;
          }
        }
      }

      ResidentsWidget.ShowResidents(obj);
    }
  }
}
