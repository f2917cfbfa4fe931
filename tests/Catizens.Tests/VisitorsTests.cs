// The second level's visitors (J43-J44) through the host: crows at the farm plot, the undead's coffin, the abductor's cage.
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

        // By day a flock comes to the town's farm plot, lands and eats the crop; at nightfall the crows fly off to the exit.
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

            Play.Lines("hours " + (20f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Empty(Named("Crow"));
        }

        // The undead lies in its coffin by day, where it cannot be attacked; at night it rises and heads for the town's storage.
        [Fact]
        public void J44_TheUndeadRisesAtNight()
        {
            Play.Lines("key F3", "hours 24");
            GameObject undead = Assert.Single(Named("Old Bones"));
            Assert.Equal(FactionType.UNDEAD, Services.Factions.GetFaction(undead));
            Assert.IsType<LyingInCoffinPosture>(undead.GetComponent<PostureComponent>().CurrentPosture);

            Play.Lines("hours " + (20.5f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            float before = Vector3.Distance(undead.transform.position, new Vector3(7f, 0f, -4f));
            Play.Lines("hours 0.5");
            Assert.Equal(PostureType.STANDING, undead.GetComponent<PostureComponent>().CurrentPostureType);
            Assert.True(Vector3.Distance(undead.transform.position, new Vector3(7f, 0f, -4f)) < before);
        }

        // At night the abductor comes with its cage; a cat knocked out near it is carried off to the cage.
        [Fact]
        public void J43_TheAbductorCagesAKnockedOutCat()
        {
            Play.Lines("key F3", "hours 15");
            GameObject abductor = Assert.Single(Named("Grabber"));
            GameObject leandra = Citizen("Leandra");
            leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            for (int step = 0; step < 20 && !(leandra.GetComponent<PostureComponent>().CurrentPosture is SittingInCagePosture); step++)
            {
                Play.Lines("hours 0.1");
            }
            Assert.IsType<SittingInCagePosture>(leandra.GetComponent<PostureComponent>().CurrentPosture);
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Leandra has been carried off to a cage!");
        }
    }
}
