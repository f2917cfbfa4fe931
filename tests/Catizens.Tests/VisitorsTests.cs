// The second level's visitors (J43-J44) through the host: crows at the farm plot, the undead's coffin, the abductor's cage.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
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
        // The decorations list: the Domestic Leandra's hay pile, the Socialite Tommath's nap spot (locked), the flower pot, the scarecrow.
        private const string ScarecrowRow = "DecorationList/Rows/BuildItemRow(Clone)[4]";

        public VisitorsTests()
        {
            Fresh.Player();
            Game.Start(Level.SecondLevelName);
        }

        /// <summary>
        /// Names are matched by prefix, so numbered instances such as "Crow(1)" are counted.
        /// </summary>
        private static List<GameObject> Named(string name)
        {
            return Services.CharacterManager.GetAllCharacters().Where(c => c.name.StartsWith(name)).ToList();
        }

        // By day a flock comes to the town's farm plot, lands and eats the crop; a cat coming near scares them up into the trees; at
        // nightfall they fly off to the exit and are gone. Two scarecrows placed in the town keep the next flock away.
        [Fact]
        public void J44_CrowsEatTheCropUntilScaredAndScarecrowsKeepThemAway()
        {
            Play.Lines("key F3", "hours 23");
            Assert.Equal(3, Named("Crow").Count);
            Assert.All(Named("Crow"), crow => Assert.Equal(FactionType.FOREST_HOSTILE, Services.Factions.GetFaction(crow)));
            bool damaged = false;
            // This takes at most 40 quarter hours (10 game hours) for the flock to damage a plot.
            for (int step = 0; step < 40 && !damaged; step++)
            {
                Play.Lines("hours 0.25");
                damaged = Object.FindObjectsOfType<FarmDirtPlotComponent>().Any(bed => bed.IsDamaged);
            }
            Assert.True(damaged);

            // Leandra is sent next to the plot so the crows are scared up.
            Play.Lines("left Leandra(2)", "right -5 2");
            bool scared = false;
            // At most 60 steps of 0.1 hour, which is 6 hours.
            for (int step = 0; step < 60 && !scared; step++)
            {
                Play.Lines("hours 0.1");
                scared = Named("Crow").Any(crow => crow.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.Definition is CrowFlyAway);
            }
            Assert.True(scared);
            bool perched = false;
            for (int step = 0; step < 30 && !perched; step++)
            {
                Play.Lines("hours 0.1");
                perched = Named("Crow").Any(crow => crow.GetComponent<PostureComponent>().CurrentPosture is PerchedPosture);
            }
            Assert.True(perched);

            // This advances to hour 22; from 15.5 it plays "hours 6.5". The invariant culture
            // keeps the decimal point a "." like the other lines, whatever the machine's locale.
            Play.Lines("hours " + (22f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            bool flyingOff = false;
            // The loop stops early once no crow is left. "|=" keeps a take-off that was seen in
            // any earlier step.
            for (int step = 0; step < 40 && Named("Crow").Count > 0; step++)
            {
                Play.Lines("hours 0.5");
                flyingOff |= Named("Crow").Any(crow => crow.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.Definition is FlyToTownExit);
            }
            Assert.True(flyingOff);
            Assert.Empty(Named("Crow"));

            // Each scarecrow needs its own BuildButton click before it is placed, at -11 0 and
            // then -3 -1.
            Play.Lines("click Build", "click " + ScarecrowRow, "click BuildButton", "left -11 0", "click BuildButton", "left -3 -1", "key Escape");
            Assert.Equal(2, Object.FindObjectsOfType<CatalogReferenceComponent>().Count(c => c.CatalogInfo == Content.Scarecrow));
            // This always lands on hour 9 of a later day, so the next flock's daytime has passed;
            // from 22.0 it plays 11 hours.
            Play.Lines("hours " + (33f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Empty(Named("Crow"));
        }

        // A crow left standing on the ground (not scared up) takes off at nightfall too and is gone within a few hours.
        [Fact]
        public void J44_CrowsStillOnTheGroundAtNightfallFlyOff()
        {
            Play.Lines("key F3", "hours 37");
            // The crows still on the ground are recorded now, so the later check looks only at
            // these.
            List<GameObject> standing = Named("Crow").Where(crow => crow.GetComponent<PostureComponent>().CurrentPostureType == PostureType.STANDING).ToList();
            Assert.NotEmpty(standing);

            Play.Lines("hours 4");
            // None of the recorded crows may remain among the characters.
            Assert.Empty(Named("Crow").Intersect(standing));
        }

        // After the first night an undead comes to its coffin and lies in it (a posture in which it cannot be attacked); at night it
        // rises and heads for the town's storage.
        [Fact]
        public void J44_TheUndeadLiesInItsCoffinByDayAndRisesAtNight()
        {
            Play.Lines("key F3", "hours 24");
            // Exactly one character may be lying in a coffin; more or none fails here.
            GameObject undead = Assert.Single(Services.CharacterManager.GetAllCharacters(), c => c.GetComponent<PostureComponent>().CurrentPosture is LyingInCoffinPosture);
            Assert.Equal(FactionType.UNDEAD, Services.Factions.GetFaction(undead));
            Assert.IsType<LyingInCoffinPosture>(undead.GetComponent<PostureComponent>().CurrentPosture);

            Play.Lines("hours " + (22f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // At hour 22 the undead is still in its coffin, so rising happens after this.
            Assert.IsType<LyingInCoffinPosture>(undead.GetComponent<PostureComponent>().CurrentPosture);
            Vector3 storage = new Vector3(7f, 0f, -4f);
            float fromCoffin = Vector3.Distance(GameObject.Find("Coffin").transform.position, storage);
            // The undead must end at least 5 units closer to storage than the coffin is, within 20
            // quarter hours (5 game hours).
            for (int step = 0; step < 20 && Vector3.Distance(undead.transform.position, storage) > fromCoffin - 5f; step++)
            {
                Play.Lines("hours 0.25");
            }
            Assert.True(Vector3.Distance(undead.transform.position, storage) <= fromCoffin - 5f);
        }

        // At night the abductor comes with its cage; a cat knocked out near it is carried off to the cage.
        [Fact]
        public void J43_TheAbductorCagesAKnockedOutCat()
        {
            Play.Lines("key F3", "hours 14");
            GameObject abductor = null;
            // This waits until the abductor exists and is within 30 units of the origin, for at
            // most 8 game hours.
            for (int step = 0; step < 40 && (abductor == null || Vector3.Distance(abductor.transform.position, Vector3.zero) > 30f); step++)
            {
                Play.Lines("hours 0.2");
                abductor = Named("Grabber").FirstOrDefault();
            }
            Assert.NotNull(abductor);
            GameObject leandra = Citizen("Leandra");
            // Zero health knocks Leandra out, which lets the abductor carry her off.
            leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            for (int step = 0; step < 40 && !(leandra.GetComponent<PostureComponent>().CurrentPosture is SittingInCagePosture); step++)
            {
                Play.Lines("hours 0.2");
            }
            Assert.IsType<SittingInCagePosture>(leandra.GetComponent<PostureComponent>().CurrentPosture);
            // The message text is compared exactly.
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Leandra has been carried off to a cage!");
        }
    }
}
