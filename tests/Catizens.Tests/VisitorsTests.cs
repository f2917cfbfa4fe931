// The second level's visitors (J43-J44) through the host: crows at the farm plot, the undead's coffin.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using Xunit;
using static Assets.Scripts.Service.FactionManager;
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    public class VisitorsTests
    {
        public VisitorsTests()
        {
            Fresh.Player();
            Game.Start(Level.SecondLevelName);
        }

        private static List<GameObject> Named(string name)
        {
            return Services.CharacterManager.GetAllCharacters().Where(c => c.name.StartsWith(name)).ToList();
        }

        // By day a flock comes to the town's farm plot, lands and eats the crop.
        [Fact]
        public void J44_CrowsEatTheCrop()
        {
            Play.Lines("key F3", "hours 23");
            Assert.Equal(3, Named("Crow").Count);
            bool damaged = false;
            for (int step = 0; step < 40 && !damaged; step++)
            {
                Play.Lines("hours 0.25");
                damaged = Object.FindObjectsOfType<FarmDirtPlotComponent>().Any(bed => bed.IsDamaged);
            }
            Assert.True(damaged);

        }

        // After the first night an undead comes to its coffin and lies in it (a posture in which it cannot be attacked).
        [Fact]
        public void J44_TheUndeadLiesInItsCoffinByDay()
        {
            Play.Lines("key F3", "hours 24");
            GameObject undead = Assert.Single(Named("Old Bones"));
            Assert.Equal(FactionType.UNDEAD, Services.Factions.GetFaction(undead));
            Assert.IsType<LyingInCoffinPosture>(undead.GetComponent<PostureComponent>().CurrentPosture);

        }
    }
}
