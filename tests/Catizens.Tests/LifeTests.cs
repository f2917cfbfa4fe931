// The citizens' life (J13-J19) through the host's Meadow: eating, sleeping, buffs and moods, traits, social life, gifts, equipment.
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using Xunit;

namespace Catizens.Tests
{
    public class LifeTests
    {
        public LifeTests()
        {
            Fresh.Player();
        }

        private static GameObject Citizen(string name)
        {
            foreach (GameObject citizen in Services.CharacterManager.GetAllCharacters())
            {
                if (citizen.name.StartsWith(name))
                {
                    return citizen;
                }
            }
            return null;
        }

        private static bool HasBuff(GameObject citizen, string name)
        {
            foreach (Assets.Scripts.Components.Buff.BuffInstance buff in citizen.GetComponent<BuffComponent>().Buffs)
            {
                if (buff.Definition.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void J13_HungryCitizensEatFoodFromStorage()
        {
            Game.Start(Level.SceneName);
            int berries = Services.InventoryManager.GetCount(Content.Berries);

            Play.Lines("hours 12");

            Assert.True(Services.InventoryManager.GetCount(Content.Berries) < berries);
        }

        [Fact]
        public void J14_ACitizenSleepsByTheCampfireAndFeelsIt()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2");
            GameObject leandra = Citizen("Leandra");
            float energy = leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY).Value;

            Play.Lines("left Leandra(1)", "right Campfire", "hours 5");

            Assert.True(HasBuff(leandra, "Slept On The Ground"));
            Assert.True(leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY).Value > energy);
        }
    }
}
