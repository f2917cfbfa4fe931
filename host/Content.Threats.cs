// Threats' assets: the weather kinds and the cats' wetness and warmth, the shelter they seek from rain and snow; a rock out in the fog of war.
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static WeatherService.WeatherTuning[] Weathers { get; private set; }
        public static CatalogInfo Shelter { get; private set; }
        public static CatalogInfo SunnyRock { get; private set; }

        static partial void RegisterThreats(TuningService tuning)
        {
            // The weather: sunny most of the time, rain that soaks the cats, snow that chills them.
            Weathers = new[]
            {
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Sunny", Weather(WeatherDefinition.WeatherTypes.Sunny, "Sunny")), Weight = 2, DurationHoursMin = 8f, DurationHoursMax = 14f },
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Rain", Weather(WeatherDefinition.WeatherTypes.Rain, "Rain", new MotiveFloatPair { Motive = Motive.DRYNESS, Value = -25f })), Weight = 1, DurationHoursMin = 4f, DurationHoursMax = 8f },
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Snow", Weather(WeatherDefinition.WeatherTypes.Snow, "Snow", new MotiveFloatPair { Motive = Motive.TEMPERATURE, Value = -20f })), Weight = 1, DurationHoursMin = 4f, DurationHoursMax = 8f },
            };
            Weathers[2].Def.SnowChangePerSecDay = 0.005f;
            Weathers[2].Def.SnowChangePerSecNight = 0.01f;
            MotiveDefinition[] weatherMotives =
            {
                Add("Tuning/Motives/Dryness", MakeMotive(Motive.DRYNESS, 0f)),
                Add("Tuning/Motives/Temperature", MakeMotive(Motive.TEMPERATURE, 0f)),
            };

            // The shelter: the cats dry off and warm up under it.
            LoopingMotiveRestore shelter = Add("Tuning/Interactions/TakeShelter", Restore("Take Shelter", Motive.DRYNESS, 60f, LoopingAnimState.SleepOnGround));
            shelter.AdvertisedMotives = new[]
            {
                new MotiveAdvertisement { Motive = Motive.DRYNESS, AdvertisedValue = 60f, GrantedValue = 60f },
                new MotiveAdvertisement { Motive = Motive.TEMPERATURE, AdvertisedValue = 60f, GrantedValue = 60f },
            };
            Shelter = Add("Tuning/Catalog/Shelter", Catalog("Shelter", PersistableParentType.DECORATIONS, Provider("Shelter", shelter)));

            // A warm rock out in the meadow: the best place to relax, but the cats only go there on their own once they have seen it.
            LoopingMotiveRestore sunbathe = Add("Tuning/Interactions/Sunbathe", Restore("Sunbathe", Motive.RELAX, 90f, LoopingAnimState.SleepOnGround));
            sunbathe.AllowAutonomousSetting = AutonomousAllowance.OnlyIfNotInCompleteFog;
            SunnyRock = Add("Tuning/Catalog/SunnyRock", Catalog("Sunny Rock", PersistableParentType.DECORATIONS, Provider("SunnyRock", sunbathe)));

            MotiveComponent catMotives = CatInstance.CanonicalInstance.GetComponent<MotiveComponent>();
            catMotives.InitialMotives = Join(catMotives.InitialMotives, weatherMotives);
        }

        private static WeatherDefinition Weather(WeatherDefinition.WeatherTypes type, string name, params MotiveFloatPair[] perHour)
        {
            WeatherDefinition def = Unity.Asset<WeatherDefinition>(name);
            def.WeatherType = type;
            def.Name = L(name);
            def.SunLightColorCurve = new Gradient();
            def.AmbientLightColorCurve = new Gradient();
            def.MotiveChangePerHour = perHour;
            return def;
        }

        // An array with more items after those another area put there.
        private static T[] Join<T>(T[] first, params T[] more)
        {
            T[] all = new T[(first?.Length ?? 0) + more.Length];
            first?.CopyTo(all, 0);
            more.CopyTo(all, all.Length - more.Length);
            return all;
        }
    }
}
