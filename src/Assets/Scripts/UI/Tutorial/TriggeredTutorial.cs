/*
 * A tutorial step with no condition of its own: CanAdvance reports true on every poll.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using UnityEngine.UI;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.UI.Tutorial
{
    public class TriggeredTutorial : TutorialStep
    {
        public override bool CanAdvance(TutorialManager manager)
        {
            return true;
        }
    }
}
