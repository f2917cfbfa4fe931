using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Catizens.Tests
{
    public class ScratchDebug
    {
        private readonly ITestOutputHelper mOut;
        public ScratchDebug(ITestOutputHelper o) { mOut = o; Fresh.Player(); }

        [Fact]
        public void Debug1()
        {
            Game.Start(Level.SceneName);
            Play.Output = new System.IO.StringWriter();
            Play.Lines("hours 0.2", "click Build", "click BuildingList/Rows/ItemDialogRow(Clone)", "click BuildButton", "left 3 -4", "click Close", "left House(Clone)");
            GameObject house = GameObject.Find("House(Clone)");
            mOut.WriteLine("state " + Services.UI.CurrentStateType + " selected " + Services.UI.SelectedObjectId + " house " + house.GetObjectId() + " faction " + Services.Factions.GetFaction(house.GetObjectId()));
            var sel = house.GetComponentInChildren<SelectionDisplayComponent>(true);
            mOut.WriteLine("sel " + (sel != null) + " visible " + (sel != null && sel.IsVisible));
            mOut.WriteLine("abilities " + house.GetComponent<AbilitiesComponent>().HasAnyAbilities());
            mOut.WriteLine(Play.Output.ToString());
        }
    }
}
