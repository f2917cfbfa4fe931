using System;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.AI;

public static class Utils
{
    public const string kComma = ",";
    public static readonly char[] kCommaSeparator = { ',' };

    // How far from a point we look for the nav mesh when testing whether it can be reached.
    private const float kReacheableSampleDistance = 5f;

    // Step used when walking from a clear point towards a fogged one.
    private const float kFogTransitionStep = 1f;

    public static class Layers
    {
        public const int IgnoreRaycast = 2;
        public const int Terrain = 8;
        public const int Character = 9;
        public const int GameObject = 10;
        public const int Building = 11;
        public const int BuildingWallsDown = 12;
        public const int GroundClutter = 13;
        public const int Thumbnail = 14;
        public const int RuntimeNavMeshData = 15;
        public const int TerrainLevelModifier = 16;
        public const int UnityTerrainCollider = 17;

        public static void SetLayerRecursively(UnityEngine.GameObject obj, int layer)
        {
            if (obj == null)
            {
                return;
            }

            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }

    public static class LayersMasks
    {
        public const int Terrain = 1 << Layers.Terrain;
        public const int Character = 1 << Layers.Character;
        public const int GameObject = 1 << Layers.GameObject;
        public const int Building = 1 << Layers.Building;
        public const int BuildingWallsDown = 1 << Layers.BuildingWallsDown;
        public const int GroundClutter = 1 << Layers.GroundClutter;
        public const int RuntimeNavMeshData = 1 << Layers.RuntimeNavMeshData;
        public const int TerrainLevelModifier = 1 << Layers.TerrainLevelModifier;
        public const int UnityTerrainCollider = 1 << Layers.UnityTerrainCollider;

        // What the mouse can point at: a building whose walls are down lets the ray through to what is inside it.
        public const int InteractableMask = Terrain | Character | GameObject | Building;

        // What autonomy pings for interaction providers: buildings count whether their walls are up or down.
        public const int AutonomousInteractableMask = Character | GameObject | Building | BuildingWallsDown;
    }

    public static class NavMeshAreas
    {
        public const int Walkable = 0;
        public const int NotWalkable = 1;
        public const int Road = 3;
        public const int Grass = 4;
        public const int Indoor = 5;

        public const int WalkableMask = 1 << Walkable;
        public const int RoadMask = 1 << Road;
        public const int GrassMask = 1 << Grass;
        public const int IndoorMask = 1 << Indoor;

        public const int ReacheableMask = WalkableMask | RoadMask | GrassMask | IndoorMask;

        // Roads are for travelling: nobody should idle, groom or end up fleeing onto them.
        public const int DiscouragedMask = RoadMask;
        public const int UndiscouragedMask = ReacheableMask & ~DiscouragedMask;

        public const int BuildableMask = WalkableMask | RoadMask | GrassMask;
    }

    public static class Tags
    {
        private static readonly string[] sRoutableTags = { "Terrain", "Road", "Bridge", "Stairs" };

        public static bool IsRoutableTag(string tag)
        {
            return Array.IndexOf(sRoutableTags, tag) >= 0;
        }
    }

    public static class AnimStates
    {
        private static Dictionary<int, int> sHashes;

        internal static void Init()
        {
            Dictionary<int, int> hashes = new Dictionary<int, int>();
            foreach (OneShotAnimState state in Enum.GetValues(typeof(OneShotAnimState)))
            {
                hashes[(int)state] = Animator.StringToHash(state.ToString());
            }
            foreach (LoopingAnimState state in Enum.GetValues(typeof(LoopingAnimState)))
            {
                hashes[(int)state] = Animator.StringToHash(state.ToString());
            }
            sHashes = hashes;
        }

        // The hash of the animator state named after a OneShotAnimState or LoopingAnimState value.
        public static int GetHash(int animState)
        {
            if (sHashes == null)
            {
                Init();
            }

            int hash;
            if (!sHashes.TryGetValue(animState, out hash))
            {
                hash = Animator.StringToHash(animState.ToString());
                sHashes[animState] = hash;
            }
            return hash;
        }
    }

    public static class BuildInfo
    {
        public static string Version { get; private set; }

        public static bool IsMac { get; private set; }

        internal static void Init()
        {
            Version = Application.version;
            IsMac = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        }
    }

    public static class Constants
    {
        public const string AnimationSpeed = "AnimationSpeed";

        private const string kSaveGameDirectoryName = "Saves";
        private const string kExportDirectoryName = "Exports";

        public static string GetFullSaveGameDirectoryPath()
        {
            return Application.persistentDataPath + "/" + kSaveGameDirectoryName;
        }

        public static string GetExportDirectoryPath()
        {
            return Application.persistentDataPath + "/" + kExportDirectoryName;
        }
    }

    public static void Init()
    {
        BuildInfo.Init();
        AnimStates.Init();
    }

    public static long GetObjectId(this GameObject obj)
    {
        if (obj == null)
        {
            return ObjectManager.kInvalidObjectId;
        }

        return GetOrAddComponent<ObjectIdComponent>(obj).Id;
    }

    public static long GetObjectIdNoAdd(this GameObject obj)
    {
        if (obj == null)
        {
            return ObjectManager.kInvalidObjectId;
        }

        ObjectIdComponent idComp = obj.GetComponent<ObjectIdComponent>();
        return idComp != null ? idComp.Id : ObjectManager.kInvalidObjectId;
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        T component = obj.GetComponent<T>();
        if (component == null)
        {
            component = obj.AddComponent<T>();
        }
        return component;
    }

    public static void DestroyObjectSafe(this GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            UnityEngine.Object.Destroy(obj);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }

    public static void DestroyImmediateSafe(GameObject obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }

    public static Transform FindChildRecursive(Transform parent, string name)
    {
        if (parent == null)
        {
            return null;
        }

        if (parent.name == name)
        {
            return parent;
        }

        foreach (Transform child in parent)
        {
            Transform found = FindChildRecursive(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static bool CanPerformActivity(this GameObject obj, ProfessionActivity activity)
    {
        if (obj == null)
        {
            return false;
        }

        // A character in the world has its profession on its description.
        ProfessionComponent profession = obj.GetComponent<ProfessionComponent>();
        CharacterInstanceComponent character = obj.GetComponent<CharacterInstanceComponent>();
        if (profession == null && character != null && character.Description != null)
        {
            profession = character.Profession;
        }
        return profession != null && profession.CanPerformActivity(activity);
    }

    public static Guid GetCharacterGuid(this GameObject obj)
    {
        if (obj == null)
        {
            return Guid.Empty;
        }

        // A character's description component sits on the character object itself, beside its RelationshipComponent.
        CharacterDescriptionComponent description = obj.GetComponent<CharacterDescriptionComponent>();
        return description != null ? description.GuidId : Guid.Empty;
    }

    public static FactionManager.FactionType GetFaction(GameObject obj)
    {
        FactionComponent faction = obj != null ? obj.GetComponent<FactionComponent>() : null;
        return faction != null ? faction.Faction : FactionManager.FactionType.UNKNOWN;
    }

    // The interaction the object is doing as others see it (what the queue weighs new requests against).
    private static Interaction GetCurrentInteraction(GameObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        InteractionQueueComponent queue = obj.GetComponent<InteractionQueueComponent>();
        return queue != null ? queue.CurrentVisibleInteraction : null;
    }

    public static Interaction.InteractionPriority GetRunningInteractionPriority(this GameObject obj)
    {
        Interaction current = GetCurrentInteraction(obj);
        return current != null ? current.Priority : Interaction.InteractionPriority.NONE;
    }

    public static bool CanBeInterruptedForSocials(GameObject obj)
    {
        Posture posture = obj != null ? PostureComponent.GetCurrentPosture(obj) : null;
        if (posture != null && !posture.CanBeInterruptedForSocials)
        {
            return false;
        }

        Interaction current = GetCurrentInteraction(obj);
        return current == null || current.Definition.CanBeInterruptedForSocials;
    }

    public static bool CurrentInteractionSatisfiesMotive(GameObject obj, Motive motive)
    {
        Interaction current = GetCurrentInteraction(obj);
        return current != null && current.AddsToMotive(motive);
    }

    public static bool CurrentPostureSatisfiesMotive(GameObject obj, Motive motive)
    {
        Posture posture = obj != null ? PostureComponent.GetCurrentPosture(obj) : null;
        return posture != null && posture.Tuning.AddsToMotive(motive);
    }

    public static Transform GetFirstReacheableTransform(Vector3 startPos, Transform[] destinations)
    {
        if (destinations == null)
        {
            return null;
        }

        foreach (Transform destination in destinations)
        {
            if (destination != null && IsReacheable(startPos, destination.position))
            {
                return destination;
            }
        }
        return null;
    }

    // Returns Vector3.negativeInfinity when none of the destinations can be reached.
    public static Vector3 GetFirstReacheableDestination(Vector3 startPos, List<Vector3> destinations)
    {
        if (destinations != null)
        {
            foreach (Vector3 destination in destinations)
            {
                if (IsReacheable(startPos, destination))
                {
                    return destination;
                }
            }
        }
        return Vector3.negativeInfinity;
    }

    private static bool IsReacheable(Vector3 startPos, Vector3 endPos)
    {
        Vector3 start;
        Vector3 end;
        if (!TerrainService.GetClosestRoutablePosition(startPos, kReacheableSampleDistance, out start) ||
            !TerrainService.GetClosestRoutablePosition(endPos, kReacheableSampleDistance, out end))
        {
            return false;
        }

        NavMeshPath path = new NavMeshPath();
        return NavMesh.CalculatePath(start, end, NavMesh.AllAreas, path) && path.status == NavMeshPathStatus.PathComplete;
    }

    // Walks from the clear point towards the fogged one and returns where the complete fog begins, so that
    // what arrives there comes out of the fog as close to clearPos as it can. foggedPos if there is no such edge.
    public static Vector3 GetFogTransitionPoint(Vector3 clearPos, Vector3 foggedPos)
    {
        if (Services.FogOfWar == null)
        {
            return foggedPos;
        }

        float distance = Vector3.Distance(clearPos, foggedPos);
        Vector3 direction = (foggedPos - clearPos).normalized;
        bool passedClearPoint = false;
        for (float travelled = 0f; travelled < distance; travelled += kFogTransitionStep)
        {
            Vector3 point = clearPos + direction * travelled;
            if (!Services.FogOfWar.IsInCompleteFog(point))
            {
                passedClearPoint = true;
            }
            else if (passedClearPoint)
            {
                return point;
            }
        }
        return foggedPos;
    }

    public static Vector3 GetGameObjectUIScreenPosition(this GameObject obj, Vector3 worldOffset)
    {
        return Services.UI.MainCamera.WorldToScreenPoint(obj.transform.position + worldOffset);
    }

    public static bool HasTrait(this GameObject obj, TraitType trait)
    {
        return TraitComponent.HasTrait(obj, trait);
    }

    public static bool HasAnyTrait(this GameObject obj, TraitType[] traits)
    {
        return TraitComponent.HasAnyTrait(obj, traits);
    }

    public static HistoryEntry GetLatestHistoryEntry(this GameObject obj, HistoryType historyType)
    {
        return HistoryTrackerComponent.GetLatestHistoryEntry(obj, historyType);
    }

    public static WeaponComponent GetWeapon(this GameObject obj)
    {
        return EquipmentRendererComponent.GetWeapon(obj);
    }

    public static RelationshipTuning.RelationshipTypeData GetRelationshipTuning(this GameObject obj, GameObject other)
    {
        return RelationshipComponent.GetRelationshipTuning(obj, other);
    }
}
