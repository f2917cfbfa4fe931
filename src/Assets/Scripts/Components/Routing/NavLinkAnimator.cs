/*
 * Moves a NavMeshAgent across an off-mesh link by setting its transform directly, while an
 * optional portal animator plays. OnStartLink starts the animation and picks the first phase.
 * UpdateLink reads the router's current NavLinkStatus, steps the agent toward that phase's target
 * and returns the next status, going from start point to the midpoint slot (when usable) to the
 * end point. At the end point it clears the animation flag, completes the link, refreshes the
 * router's height offset and returns Completed.
 */
using UnityEngine;
using UnityEngine.AI;

// handles highlighting a portal as a character walks through it
namespace Assets.Scripts.Components.Routing
{
  public class NavLinkAnimator : MonoBehaviour
  {
    private const string kAnimatingParamName = "IsAnimating";

    public Animator PortalAnimator;
    [Tooltip( "Add a separate slot component to the same object as the NavLinkAnimator" )]
    public SlotComponent.SlotName MidpointSlot;
    public bool ForceStartAtStartPos = false;

    private SlotComponent mSlotComp;
    /// <summary>
    /// Cleared while the component is disabled. It only gates starting the portal animation in
    /// OnStartLink; stopping it at the end of the link is not gated.
    /// </summary>
    private bool mShouldAnimatePortal = true;

    private void Awake()
    {
      mSlotComp = GetComponent<SlotComponent>();
    }

    private void OnEnable()
    {
      mShouldAnimatePortal = true;
    }

    private void OnDisable()
    {
      mShouldAnimatePortal = false;
    }

    /// <summary>
    /// First phase: the start point when forced, the midpoint when a slot name is set and a
    /// SlotComponent was found in Awake, otherwise the end point.
    /// </summary>
    public RoutingComponent.NavLinkStatus OnStartLink( RoutingComponent router )
    {
      if (PortalAnimator != null && mShouldAnimatePortal == true)
      {
        PortalAnimator.SetBool( kAnimatingParamName, true );
      }

      if (ForceStartAtStartPos == true)
      {
        return RoutingComponent.NavLinkStatus.GoingToStartPoint;
      }

      // no nav links used the mid points yet, we can enable it later if we decide they might need it
      if (MidpointSlot != SlotComponent.SlotName.UNKNOWN && mSlotComp != null)
      {
        return RoutingComponent.NavLinkStatus.GoingToMidpoint;
      }

      return RoutingComponent.NavLinkStatus.GoingToEndPoint;
    }

    // given an active router, plays the animation on the animator, makes the animation move to position+velocity*time
    public RoutingComponent.NavLinkStatus UpdateLink( RoutingComponent router )
    {
      NavMeshAgent agent = router.GetComponent<NavMeshAgent>();
      OffMeshLinkData linkData = agent.currentOffMeshLinkData;

      // Link points are raised by baseOffset to match the agent's transform height, so the exact
      // arrival check below can succeed.
      Vector3 goTo = linkData.endPos + Vector3.up * agent.baseOffset;

      // The router faces the link's end point even while heading to the start point or midpoint.
      router.TurnToFace( goTo );

      if (router.CurrentNavLinkStatus == RoutingComponent.NavLinkStatus.GoingToStartPoint)
      {
        goTo = linkData.startPos + Vector3.up * agent.baseOffset;
      }
      else if (router.CurrentNavLinkStatus == RoutingComponent.NavLinkStatus.GoingToMidpoint)
      {
        goTo = mSlotComp.GetSlotWorldPosition( MidpointSlot );
      }

      // MoveTowards never overshoots, so the agent lands exactly on goTo; e.g. speed 3.5 over a
      // 0.02 s frame moves 0.07 units.
      agent.transform.position = Vector3.MoveTowards( agent.transform.position, goTo, agent.speed * Time.deltaTime );

      if (agent.transform.position == goTo)
      {
        if (router.CurrentNavLinkStatus == RoutingComponent.NavLinkStatus.GoingToStartPoint)
        {
          // went to startpos, now continue on our way
          if (MidpointSlot != SlotComponent.SlotName.UNKNOWN && mSlotComp != null)
          {
            return RoutingComponent.NavLinkStatus.GoingToMidpoint;
          }

          return RoutingComponent.NavLinkStatus.GoingToEndPoint;
        }
        else if (router.CurrentNavLinkStatus == RoutingComponent.NavLinkStatus.GoingToMidpoint)
        {
          return RoutingComponent.NavLinkStatus.GoingToEndPoint;
        }
        else
        {
          // did that is, disable the portal
          if (PortalAnimator != null)
          {
            if (PortalAnimator.GetBool( kAnimatingParamName ) == true)
            {
              PortalAnimator.SetBool( kAnimatingParamName, false );
            }
          }

          agent.CompleteOffMeshLink();

          router.UpdateHeightOffset();

          return RoutingComponent.NavLinkStatus.Completed;
        }
      }

      return router.CurrentNavLinkStatus;
    }
  }
}
