/*
 * Draws selection rings, a pooled health widget and a route line over a represented object. Start
 * lifts the headline root to the object's health-display height, subscribes to selection, focus,
 * highlight and combat events, and runs OnEvent once to set the initial state. OnEvent shows the
 * rings and route line only when the object is selected or visibility is forced. It keeps the
 * headline visible while the object is highlighted or in combat. While the headline is visible,
 * OnUpdate recolours the rings by the faction's reaction to the player and redraws the route from
 * the navigation path every frame.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.Widgets.Headlines;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Headlines
{
	[DisallowMultipleComponent]
	public class SelectionDisplayComponent : HeadlineComponent, IGlobalEventHandler
	{
		public SelectionRenderer SelectionPrefab;
		public float HealthScaleMultiplier = 0.5f;
		public HealthDisplayWidget HealthDisplayPrefab;
		public LineRenderer RouteRenderer;
		
		/// <summary>
		/// Set by ForceVisible but read only in OnEvent, so a caller must raise an event for it to
		/// take effect.
		/// </summary>
		private bool mForcedVisible;

		private List<SelectionRenderer> mSelectionRenderers;
		private HealthDisplayWidget mHealthDisplayRef;
		void Start()
		{
			HeadlineManagerComponent headlineComponent = RepresentativeObject.GetComponent<HeadlineManagerComponent>();
			Vector3 position = RootTransform.localPosition;
			position.y = headlineComponent.HealthDisplayHeight;
			RootTransform.localPosition = position;
			
			Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, this.gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kSelectedFocusCharacterChanged, this.gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kHighlightedObjectChanged, this.gameObject);
			
			Services.EventsManager.AddListener(GlobalEventType.kCombatStatusChanged, this.gameObject, RepresentativeObject.GetInstanceID());
			
			// Applies the current selection state right away instead of waiting for the first
			// event.
			OnEvent(GlobalEventType.kCharacterSelectChanged, null);
		}

		public override void SetVisible(bool isVisible)
		{
			base.SetVisible(isVisible);
			if (isVisible)
			{
				// The widget is fetched from the UI pool once and kept until hidden; repeated
				// SetVisible(true) calls reuse it and only refresh its target.
				if (mHealthDisplayRef == null)
				{
					mHealthDisplayRef =
						Services.UI.GetHeadline(HealthDisplayPrefab.gameObject).GetComponent<HealthDisplayWidget>();
				}

				mHealthDisplayRef.ScaleMultiplier = HealthScaleMultiplier;
				mHealthDisplayRef.DisplayHealthForObject(RepresentativeObject, RootTransform);
			}
			else if (mHealthDisplayRef != null)
			{
				// Clears the widget's target before returning it to the pool and dropping the
				// reference, so a later show fetches a new one.
				mHealthDisplayRef.DisplayHealthForObject(null, null);
				Services.UI.ReturnHeadline(mHealthDisplayRef.gameObject);
				mHealthDisplayRef = null;
			}
		}

		private void ChooseAndSetSelectionColor()
		{
			long instanceId = Utils.GetObjectId(RepresentativeObject);
			
			Color newColor = Services.Factions.GetFactionReactionColor(Services.Factions.PlayerFactionType,
				Services.Factions.GetFaction(instanceId));

			// Rings take the focused look when the UI treats this object as the selected object.
			SetSelectionSpriteFields(newColor, Services.UI.IsSelectedObject(instanceId));
		}
		
		public void AddSelectionSprite(Vector3 center, Vector2 size)
		{
			if (mSelectionRenderers == null)
			{
				mSelectionRenderers = new List<SelectionRenderer>();
			}

			SelectionRenderer newRenderer = Instantiate(SelectionPrefab, transform);
			newRenderer.SetSize(size);
			newRenderer.transform.localPosition = center;
			mSelectionRenderers.Add(newRenderer);
		}

		public SelectionRenderer GetSelectionRenderer(int index)
		{
			// Returns null when the list is missing or the index is past its end; the index must
			// not be negative.
			if (mSelectionRenderers != null && mSelectionRenderers.Count > index)
			{
				return mSelectionRenderers[index];
			}

			return null;
		}
		
		private void SetSelectionSpriteFields(Color color, bool isFocus)
		{
			if (mSelectionRenderers != null)
			{
				foreach (SelectionRenderer spriteRenderer in mSelectionRenderers)
				{
					spriteRenderer.SetColorAndSprite(color, isFocus);
				}
			}
		}

		public void ForceVisible(bool visible)
		{
			mForcedVisible = visible;
		}
		
		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			long instanceId = Utils.GetObjectId(RepresentativeObject);
			bool shouldShow = (Services.CharacterManager.IsSelected(instanceId) || Services.UI.IsSelectedObject(instanceId)) || mForcedVisible;
			bool shouldBestowOtherDetails = (Services.HighlightService.HighlightedObject == RepresentativeObject) || Services.Combat.IsInCombat(RepresentativeObject);

			if (mSelectionRenderers != null)
			{
				foreach (SelectionRenderer renderer in mSelectionRenderers)
				{
					renderer.gameObject.SetActive(shouldShow);
				}
			}

			if (RouteRenderer != null)
			{
				RouteRenderer.gameObject.SetActive(shouldShow);
			}
			
			if(!shouldShow && !shouldBestowOtherDetails)
			{
				SetVisible(false);
			}
			else
			{
				SetVisible(true);
			}
		}

		protected override void OnUpdate()
		{
			if (IsVisible)
			{
				ChooseAndSetSelectionColor();
				
				if (RouteRenderer != null)
				{
					RoutingComponent routingComponent = RepresentativeObject.GetComponent<RoutingComponent>();
					if (routingComponent != null && routingComponent.IsRouting)
					{
						Vector3[] path = routingComponent.NavAgentPath.corners;
						RouteRenderer.positionCount = (path.Length);
						for (int i = 0; i < path.Length; ++i)
						{
							Vector3 newPos = path[i];
							// hack to get the points raised above ground.
							newPos.y += .1f;
							// Points are written in reverse, so the line runs from the last corner
							// back to the first: with 3 corners, corner 0 lands at position 2.
							RouteRenderer.SetPosition(path.Length - i - 1, newPos);
						}
						RouteRenderer.enabled = true;
					}
					else
					{
						// Disabled while not routing, so an old path is not left on screen.
						RouteRenderer.enabled = false;
					}
				}
			}

		}
	}
}
