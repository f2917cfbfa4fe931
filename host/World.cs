// The level's world as its scene holds it: terrain and navigation, the main camera, audio, fog of war, weather (off), highlight and
// thumbnail set-up, the persistable parents, and the world services' fields. The level is a flat 100 x 100 m meadow centred on the origin.
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using FoW;
using HighlightPlus;
using UnityEngine;
using VolumetricFogAndMist2;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static class World
    {
        public const float Size = 100f;

        public static void Build(GameObject services)
        {
            services.GetComponent<TerrainService>().Set("mTerrainComp", BuildTerrain());
            BuildNavigation();
            services.GetComponent<UIService>().CameraMovementScript = BuildMainCamera();
            BuildAudio(services.GetComponent<AudioManager>());
            BuildFogOfWar(services.GetComponent<FogOfWarService>());
            services.GetComponent<WeatherService>().EnableWeather = false;
            BuildHighlights(services.GetComponent<HighlightService>());
            BuildThumbnails(services.GetComponent<ThumbnailService>());
            services.GetComponent<ObjectManager>().PoolOwner = new GameObject("Pools");
            BuildPersistableParents();
            SetUpServices(services);
        }

        // The ground: a Unity terrain with grass, dirt and snow layers (the names TerrainComponent looks for), routable and on the Terrain layer.
        private static TerrainComponent BuildTerrain()
        {
            TerrainData data = new TerrainData();
            data.heightmapResolution = 33;
            data.size = new Vector3(Size, 10f, Size);
            data.alphamapResolution = 32;
            data.SetDetailResolution(32, 8);
            data.terrainLayers = new[] { new TerrainLayer { name = "Grass" }, new TerrainLayer { name = "Dirt" }, new TerrainLayer { name = "Snow" } };
            GameObject go = Terrain.CreateTerrainGameObject(data);
            go.transform.position = new Vector3(-Size / 2f, 0f, -Size / 2f);
            go.layer = Utils.Layers.Terrain;
            go.tag = "Terrain";
            TerrainComponent terrain = go.AddComponent<TerrainComponent>();
            terrain.MainTerrain = go.GetComponent<Terrain>();
            go.AddComponent<ObjectIdComponent>().ForceAssignNewStaticObjectId(ObjectManager.kTerrainObjectId);
            return terrain;
        }

        // The level's nav mesh is built at run time (TerrainService.BuildAllLocalNavMeshes): one builder over the whole terrain, walkable by default.
        private static void BuildNavigation()
        {
            LocalNavMeshBuilder builder = new GameObject("LocalNavMeshBuilder").AddComponent<LocalNavMeshBuilder>();
            builder.Size = new Vector3(Size, 40f, Size);
            builder.DefaultArea = Utils.NavMeshAreas.Walkable;
        }

        // The RTS camera, looking down at the level's centre from the south.
        private static CameraMovement BuildMainCamera()
        {
            GameObject go = new GameObject("Main Camera", typeof(Camera), typeof(CameraMovement), typeof(CameraShake));
            go.tag = "MainCamera";
            go.transform.SetPositionAndRotation(new Vector3(0f, 17.7f, -17.7f), Quaternion.Euler(45f, 0f, 0f));
            return go.GetComponent<CameraMovement>();
        }

        // Music and ambience: the four sources AudioManager instantiates, clip sets for day and night, and the pitch per game speed.
        private static void BuildAudio(AudioManager audio)
        {
            audio.BackgroundMusicPrefab = Source("BackgroundMusic", 0.1f, false);
            audio.AmbientMusicPrefab = Source("AmbientSounds", 0.5f, false);
            audio.LoopingAmbientSoundPrefab = Source("LoopingAmbientSound", 0.3f, true);
            audio.CombatMusicPrefab = Source("CombatMusic", 0.4f, true);
            audio.DayTimeBackgroundMusic = Clips("Day Music", 150f, 20f, 60f);
            audio.DayTimeBackgroundFancyTown = Clips("Fancy Town Music", 150f, 20f, 60f);
            audio.NightTimeBackgroundMusic = Clips("Night Music", 150f, 20f, 60f);
            audio.DayTimeAmbience = Clips("Day Ambience", 8f, 5f, 20f);
            audio.NightTimeAmbience = Clips("Night Ambience", 8f, 5f, 20f);
            audio.LoopingAmbientSoundDay = Clip("Meadow Day Loop", 30f);
            audio.LoopingAmbientSoundNight = Clip("Meadow Night Loop", 30f);
            audio.GameSpeedToPitch = new[] { 1f, 1f, 1f, 1.1f, 1.2f };
        }

        private static AudioSource Source(string name, float volume, bool loop)
        {
            AudioSource source = Unity.Prefab(name, typeof(AudioSource)).GetComponent<AudioSource>();
            source.volume = volume;
            source.loop = loop;
            source.playOnAwake = false;
            return source;
        }

        private static AudioManager.RandomizedAudio Clips(string name, float seconds, float minSilence, float maxSilence)
        {
            return new AudioManager.RandomizedAudio
            {
                Clips = new[] { Clip(name + " 1", seconds), Clip(name + " 2", seconds) },
                MinSecondsOfSilence = minSilence,
                MaxSecondsOfSilence = maxSilence,
            };
        }

        private static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 22050), 2, 22050, false);
        }

        // The fog of war over the terrain, with the volumetric fog that renders it (blur iterations per quality level, Very Low to Ultra).
        private static void BuildFogOfWar(FogOfWarService fog)
        {
            FogOfWar calculator = new GameObject("FogOfWar").AddComponent<FogOfWar>();
            calculator.mapSize = Size;
            calculator.mapResolution = new Vector2Int(128, 128);
            calculator.mapOffset = Vector2.zero;
            fog.Set("m_FogOfWarCalculator", calculator);
            fog.VolFog2 = new GameObject("Volumetric Fog").AddComponent<VolumetricFog>();
            fog.FogManager = new GameObject("VolumetricFogManager").AddComponent<VolumetricFogManager>();
            fog.BlurIterationsToQualityLevel = new[] { 0, 1, 1, 2, 2, 3 };
        }

        // One outline profile per two quality levels (HighlightService picks QualityLevel / 2).
        private static void BuildHighlights(HighlightService highlights)
        {
            highlights.ProfilesBasedOnQuality = new[]
            {
                Unity.Asset<HighlightProfile>("Highlight Low"),
                Unity.Asset<HighlightProfile>("Highlight Medium"),
                Unity.Asset<HighlightProfile>("Highlight High"),
            };
        }

        // The room portraits are rendered in (far below the level), and the camera save-game screenshots are taken with.
        private static void BuildThumbnails(ThumbnailService thumbnails)
        {
            GameObject room = Unity.Prefab("ThumbnailGenerationRoom");
            room.transform.position = new Vector3(0f, -200f, 0f);
            room.Child("Location");
            foreach (ThumbnailService.ThumbnailType type in Enum.GetValues(typeof(ThumbnailService.ThumbnailType)))
            {
                Camera camera = room.Child(type + "Camera", typeof(Camera)).GetComponent<Camera>();
                camera.cullingMask = 1 << Utils.Layers.Thumbnail;
                camera.targetTexture = new RenderTexture(ThumbnailService.kThumbnailSize, ThumbnailService.kThumbnailSize, ThumbnailService.kThumbnailDepth);
                camera.enabled = false;
            }
            thumbnails.ThumbnailGenerationRoomPrefab = room;

            Camera screenshot = new GameObject("ScreenshotCamera", typeof(Camera)).GetComponent<Camera>();
            screenshot.targetTexture = new RenderTexture(480, 270, 24);
            screenshot.enabled = false;
            thumbnails.ScreenshotCamera = screenshot;
        }

        // The scene objects catalog objects are parented to, one per type, named after it.
        private static void BuildPersistableParents()
        {
            foreach (PersistableParentType type in Enum.GetValues(typeof(PersistableParentType)))
            {
                if (type != PersistableParentType.NO_PARENT)
                {
                    new GameObject(type.ToString()).AddComponent<PersistableObjectParent>().ParentType = type;
                }
            }
        }

        // The other world services' designer data.
        private static void SetUpServices(GameObject services)
        {
            services.GetComponent<DateTimeService>().GameSpeedToTimeScale = new[] { 0f, 0.25f, 1f, 2f, 4f };

            FactionManager factions = services.GetComponent<FactionManager>();
            factions.FriendlyFactions = new[]
            {
                Pair(FactionType.PLAYER, FactionType.CATADEL),
                Pair(FactionType.PLAYER, FactionType.NEUTRAL),
                Pair(FactionType.PLAYER, FactionType.LIVESTOCK),
            };
            factions.HostileFactions = new[]
            {
                Pair(FactionType.PLAYER, FactionType.FOREST_HOSTILE),
                Pair(FactionType.PLAYER, FactionType.GOBLINS),
                Pair(FactionType.PLAYER, FactionType.UNDEAD),
            };

            services.GetComponent<ObjectiveManager>().ExpireHoursBasedOnDifficulty = new[] { 24, 48, 72 };
        }

        private static FactionPair Pair(FactionType a, FactionType b)
        {
            return new FactionPair { FactionA = a, FactionB = b };
        }
    }
}
