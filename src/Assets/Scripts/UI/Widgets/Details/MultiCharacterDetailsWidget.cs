/*
 * A details widget for a multi-character selection, valid only when the object is a character
 * instance and more than one character is selected. It shows the group's abilities and fills the
 * focus buttons with the selected characters, focused object first. Characters that don't fit on
 * the buttons are counted as "+N" in the name text.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Details
{
    public class MultiCharacterDetailsWidget : BaseDetailsWidget
    {
        public SelectableCharacterButton[] FocusButtons;

        public override bool ValidForObject(GameObject obj)
        {
            return (obj.GetComponent<CharacterInstanceComponent>() != null && Services.CharacterManager.GetNumCharactersSelected() > 1);
        }

        public override void ShowDetails(GameObject obj)
        {
            var list = Services.CharacterManager.GetSelectedCharactersList();
            // Moves the focused object to the front. If it is not in the list, Remove does nothing
            // and the object is still inserted.
            list.Remove(obj);
            list.Insert(0, obj);

            AbilitiesPanel.ShowGroupAbilities(list);

            int listCount = list.Count;
            int maxButtons = FocusButtons.Length;
            for(int i = 0; i < FocusButtons.Length; i++)
            {
                if(i < listCount)
                {
                    FocusButtons[i].SetCharacter(Utils.GetCharacterGuid(list[i]), false);
                    FocusButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    FocusButtons[i].gameObject.SetActive(false);
                }
            }

            // For example, seven characters with five buttons shows "+2", while five or fewer
            // clears the text.
            int numOver = listCount - maxButtons;
            if(numOver > 0)
            {
                Name.text = "+" + numOver.ToString();
            }
            else
            {
                Name.text = string.Empty;
            }
        }

        public override void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            base.OnEvent(eventType, eventData);
            // After the base handling, any event redraws the widget from the current selection.
            ShowDetails(Services.UI.GetSelectedObject());
        }
    }
}
