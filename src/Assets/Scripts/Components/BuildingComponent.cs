/*
 * Drives a placed building from placement through timed construction to completion, and later
 * through renovations. Construction progress is kept in minutes and reveals the BuildOrder pieces
 * in sequence, mirrors the progress into the health motive, and on completion installs furniture
 * and turns on navigation links, fog of war and animation. Saved state (progress, furniture ids,
 * refund, furniture version) is restored through OnRestore and OnLevelLoaded, which either resume
 * construction or reattach the saved furniture. ConstructionHelpers clears characters and
 * gatherable stacks out of a footprint by moving them to slots or in front of an obstacle.
 */
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.MiniMap;
using FoW;
using HighlightPlus;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// Listens for global events, is persisted and registers with the town as a placed object that
    /// can be refunded and constructed.
    /// </summary>
    [DisallowMultipleComponent]
    public class BuildingComponent : MonoBehaviour, IGlobalEventHandler, IPersistable, ILevelLoadedListener, IPlacedObjectWithRefund, IPlacedObjectInstance, IConstructableObject
    {
        /// <summary>
        /// Construction length in game minutes; mBuildProgress counts up to this value and a
        /// building is complete once it reaches it.
        /// </summary>
        public float MinutesToComplete = 240;
        /// <summary>
        /// Set by OnPlaced; when false at level load, an unfinished building is treated as already
        /// built.
        /// </summary>
        [PersistedField]
        private bool mCanBeConstructed;
        /// <summary>
        /// Persisted so a scratched building stays out of the town's placed object list after a
        /// reload.
        /// </summary>
        [PersistedField]
        private bool mIsCompletelyScratched;

        public bool IsCompletelyScratched
        {
            get { return mIsCompletelyScratched; }
            set
            {
                // Registration only changes when the value actually flips, so setting the same
                // value twice does not register or remove the building twice.
                if (mIsCompletelyScratched != value)
                {
                    mIsCompletelyScratched = value;
                    if (mIsCompletelyScratched)
                    {
                        // scratched buildings are removed from the placed
                        // objects list so nobody can target them.
                        Services.Town.RemovePlacedObject(this);
                    }
                    else
                    {
                        // Clearing the scratched state makes the building targetable again by
                        // putting it back in the town's list.
                        Services.Town.RegisterPlacedObject(this);
                    }
                }
            }
        }

        public int MinutesToConstruct
        {
            // Truncates the float length, so 240.7 minutes reports as 240.
            get { return (int)MinutesToComplete; }
        }

        public bool CanBeConstructed
        {
            get { return mCanBeConstructed; }
        }

        public float PercentageCompleted
        {
            // Float divided by int gives a float, e.g. 60 of 240 minutes gives 0.25; a length
            // below 1 truncates the divisor to 0, which yields infinity or NaN rather than an
            // exception.
            get { return mBuildProgress / MinutesToConstruct; }
        }

        public int TownPopularityContribution
        {
            // Exposes the inspector value PopularityContribution through the interface property.
            get { return PopularityContribution; }
        }

        public IEnumerable<long> InstalledFurnitureIds
        {
            // Returns the stored list itself, which is null until PlaceFurniture first runs.
            get { return mInstalledFurnitureIds; }
        }

        /// <summary>
        /// When false, PlaceFurniture still resets the id list and furniture version but creates
        /// nothing.
        /// </summary>
        public bool InstallFurnitureOnComplete = true;

        /// <summary>
        /// List of objects to turn on one at a time to show 'construction' of the building. 
        /// This should be ordered from the lowest parts of the building to the tallest.
        /// </summary>
        public List<GameObject> BuildOrder;

        /// <summary>
        /// Furniture created on completion, placed at these positions and rotations relative to the
        /// building.
        /// </summary>
        public List<FurnitureLocationData> InstalledFurniture;

        /// <summary>
        /// Compared with mSavedFurnitureVersion in OnRestore; raising it above the saved value
        /// makes a loaded building rebuild its furniture.
        /// </summary>
        public int FurnitureVersion;

        /// <summary>
        /// If a renovation causes the building to change the items it installs, we still want
        /// to revert the items back to the default when the construction is removed/restarted.
        /// We keep track of the last known version of the furniture that was installed and 
        /// revert to that version when we restart.
        /// </summary>
        [PersistedField]
        [System.ComponentModel.DefaultValue(0)]
        private int mSavedFurnitureVersion = 0;

        /// <summary>
        /// Progress in minutes, not a fraction; persisted so construction resumes where it stopped.
        /// </summary>
        [PersistedField]
        [SerializeField]
        [ReadOnly]
        private float mBuildProgress;
        /// <summary>
        /// Layer the object had in Awake; HideInterior restores it after ShowInterior switched to
        /// the walls-down layer.
        /// </summary>
        private int mInitialLayer;
        /// <summary>
        /// Cost returned once in OnDestroy if the building is destroyed before any progress was
        /// made.
        /// </summary>
        [PersistedField]
        private AbilityCostTuning mRefund;
        /// <summary>
        /// Cached lazily by EnsureHealthMotiveInitialized; stays null when the object has no
        /// MotiveComponent.
        /// </summary>
        private MotiveIntensityPair mHealthMotive;
        /// <summary>
        /// First material array seen for each renderer, so placeholder materials can be swapped
        /// back.
        /// </summary>
        private Dictionary<Renderer, Material[]> mOriginalMaterialMap;
        /// <summary>
        /// Routes are paths functionally try to stay in the center of (for the most part).
        /// Important if the slots are very close together or next to the building - without routes characters
        /// likely will build and take damage from under the building.
        /// </summary> 
        public SlotComponent.SlotName[] ConstructionRoutingSlots;
        /// <summary>
        /// Main Entrance is generally where delivery dudes and characters will attempt to go when waiting for the building to
        /// finish construction.
        /// </summary>
        public SlotComponent.SlotName MainEntranceSlot;

        /// <summary>
        /// Value reported through TownPopularityContribution.
        /// </summary>
        public int PopularityContribution;
        public List<GameObject> RenovationBuildObjects;

        /// <summary>
        /// One furniture entry: which catalog item to create and where, in the building's local
        /// space.
        /// </summary>
        [Serializable]
        public class FurnitureLocationData
        {
            public CatalogInfo CatalogInfo;
            public Vector3 Position;
            public Vector3 Rotation;
        }

        /// <summary>
        /// A named change set: objects swapped during the work and catalog items replaced when it
        /// finishes.
        /// </summary>
        [Serializable]
        public class Renovation
        {
            public string Name;
            /// <summary>
            /// Per-renovation duration, separate from the building's MinutesToComplete.
            /// </summary>
            public int MinutesToComplete = 120;
            public GameObjectReplacement[] ConstructionChanges;
            public CatalogReplacement[] FurnitureChanges;
        }

        /// <summary>
        /// Looked up by Name in SetUnderRenovation and CompleteRenovation; the first matching name
        /// is not the only one used, every entry with that name is applied.
        /// </summary>
        public Renovation[] Renovations;

        private void Awake()
        {
            // Recorded before any interior toggling can change the layer.
            mInitialLayer = gameObject.layer;
        }

        /// <summary>
        /// If the prefab's furniture version is newer than the one saved, every saved furniture
        /// object still present is destroyed and the set is created again from InstalledFurniture,
        /// which also records the new version.
        /// </summary>
        private void OnRestore()
        {
            if (FurnitureVersion > mSavedFurnitureVersion && mInstalledFurnitureIds != null)
            {
                // Iterates a copy so the loop does not depend on the stored list while objects are
                // being destroyed; PlaceFurniture then replaces the list anyway.
                List<long> installedFurnitureIds = new List<long>(mInstalledFurnitureIds);
                foreach (long id in installedFurnitureIds)
                {
                    GameObject obj = Services.ObjectManager.GetObject(id);
                    if (obj != null)
                    {
                        Utils.DestroyObjectSafe(obj);
                    }
                }

                PlaceFurniture();
            }
        }

        /// <summary>
        /// Resumes or finishes construction after load: unfinished buildings that were placed keep
        /// building under placeholder materials, unfinished ones never placed are jumped to full
        /// progress, and finished ones reattach their saved furniture.
        /// </summary>
        public void OnLevelLoaded()
        {
            if (mBuildProgress < MinutesToComplete)
            {
                if (mCanBeConstructed)
                {
                    // Re-applies the placeholder material and road-source disabling, since these
                    // are not persisted.
                    DisableComponentsWhileConstructing();
                }
                else
                {
                    // A building in the level that was never placed through OnPlaced is completed
                    // at once; the following visual update reveals every piece and calls
                    // OnCompleted(false), which creates fresh furniture.
                    mBuildProgress = MinutesToComplete;
                }

                UpdateVisualsBasedOnProgress();
            }
            else
            {
                // The restore path reuses the saved furniture ids instead of creating new
                // furniture.
                OnCompleted(true);
            }

            PlaceableObjectComponent comp = GetComponent<PlaceableObjectComponent>();
            if (comp != null)
            {
                // Clears ground clutter under the footprint at the current position and rotation.
                comp.RemoveGroundClutter(transform.position, transform.rotation, 0.0f);
            }
        }

        /// <summary>
        /// Turns off navigation links, fog of war and animation, which OnCompleted turns back on,
        /// and subscribes to the walls and UI state events handled in OnEvent.
        /// </summary>
        private void Start()
        {
            foreach (NavMeshLink link in GetComponentsInChildren<NavMeshLink>())
            {
                link.enabled = false;
            }

            FogOfWarUnit fow = GetComponent<FogOfWarUnit>();
            if (fow != null)
            {
                fow.enabled = false;
            }

            Animator animat = GetComponent<Animator>();
            if (animat != null)
            {
                animat.enabled = false;
            }

            Services.EventsManager.AddListener(GlobalEventType.kBuildingWallsUpChanged, gameObject, 0);
            Services.EventsManager.AddListener(GlobalEventType.kUIStateChanged, gameObject, 0);

            // A building without a faction is given the player's faction, which PlaceFurniture and
            // OnCompleted later copy onto its furniture.
            FactionComponent faction = GetComponent<FactionComponent>();
            if (faction == null)
            {
                faction = gameObject.AddComponent<FactionComponent>();
                faction.SetFaction(Services.Factions.PlayerFactionType);
            }

            // Assign the correct shape to show on the minimap
            faction.Shape = MiniMapDisplay.Shape.Square;
        }

        /// <summary>
        /// Starts a freshly placed building at zero progress: pieces get the placeholder material,
        /// the building becomes constructable, and characters standing on any of its volumes are
        /// moved out.
        /// </summary>
        public void OnPlaced()
        {
            DisableComponentsWhileConstructing();
            mCanBeConstructed = true;
            ConstructionHelpers.PushCharactersFromFootprint(this, includeAllAreaTypes: true);

            // Health is set to 0 through CoroutineUtils.InvokeInRealtime with a 0 delay rather
            // than directly in this call.
            StartCoroutine(CoroutineUtils.InvokeInRealtime(() =>
            {
                SetHealthValue(0);
            }, 0));
        }

        /// <summary>
        /// Only acts when BuildOrder is set; each piece gets the NotYetBuilt material and road
        /// volumes stop feeding the navmesh until that piece is reached in
        /// UpdateVisualsBasedOnProgress.
        /// </summary>
        private void DisableComponentsWhileConstructing()
        {
            if (BuildOrder != null)
            {

                // turn off the build order objects in case someone places navmesh stuff early
                foreach (GameObject obj in BuildOrder)
                {
                    ChangeMaterial(obj, GlobalGameData.Tuning.NotYetBuilt);
                    NavMeshModifierVolume vol = obj.GetComponent<NavMeshModifierVolume>();
                    if (vol != null && vol.area == Utils.NavMeshAreas.Road)
                    {
                        // Assumes every road volume in BuildOrder also carries a NavMeshSourceTag.
                        vol.GetComponent<NavMeshSourceTag>().enabled = false;
                    }
                }

                // Loot is disabled only inside the BuildOrder check; UpdateVisualsBasedOnProgress
                // re-enables it on the next progress step.
                LootComponent lootComp = GetComponent<LootComponent>();
                if (lootComp != null)
                {
                    lootComp.enabled = false;
                }
            }
        }

        /// <summary>
        /// Takes a fraction of the maximum: 0.5 with a maximum of 200 sets the motive to 100;
        /// without a motive component nothing happens.
        /// </summary>
        public void SetHealth(float percent)
        {
            EnsureHealthMotiveInitialized();
            if (mHealthMotive != null)
            {
                mHealthMotive.SetValue(percent * mHealthMotive.MaxValueWithOverride);
            }
        }

        /// <summary>
        /// Looks the health motive up on first use and retries on later calls while none is found,
        /// so every health method is a no-op until a MotiveComponent exists.
        /// </summary>
        private void EnsureHealthMotiveInitialized()
        {
            if (mHealthMotive == null)
            {
                MotiveComponent motiveComp = GetComponent<MotiveComponent>();
                if (motiveComp != null)
                {
                    motiveComp.EnsureInitialized();
                    mHealthMotive = motiveComp.GetMotiveData(Motive.HEALTH);
                    // Called once after lookup, before any value is set.
                    mHealthMotive.OnStatsChanged();
                }
            }
        }

        /// <summary>
        /// Sets an absolute health value, unlike SetHealth which takes a fraction.
        /// </summary>
        public void SetHealthValue(int healthValue)
        {
            EnsureHealthMotiveInitialized();
            if (mHealthMotive != null)
            {
                mHealthMotive.SetValue(healthValue);
            }
        }

        /// <summary>
        /// Truncates the motive value to an int and returns 0 when the building has no health
        /// motive.
        /// </summary>
        public int GetHealthValue()
        {
            EnsureHealthMotiveInitialized();
            if (mHealthMotive != null)
            {
                return (int)mHealthMotive.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// False when there is no health motive; otherwise true for any value below the maximum,
        /// including during construction when health follows progress.
        /// </summary>
        public bool HasBeenDamaged()
        {
            EnsureHealthMotiveInitialized();
            return mHealthMotive != null && mHealthMotive.Value < mHealthMotive.MaxValueWithOverride;
        }

        /// <summary>
        /// Turns off everything that would change navigation: child modifier volumes (including
        /// inactive ones) with their source tags, obstacles, navmesh prefab instances and links.
        /// </summary>
        private void DisableFootprint()
        {
            NavMeshModifierVolume[] volumes = GetComponentsInChildren<NavMeshModifierVolume>(true);
            foreach (NavMeshModifierVolume volume in volumes)
            {
                // A volume on the root object is left enabled and only reported.
                if (volume.gameObject != gameObject)
                {
                    NavMeshSourceTag source = volume.GetComponent<NavMeshSourceTag>();
                    if (source != null)
                    {
                        source.enabled = false;
                    }
                    else
                    {
                        Debug.Log(volume + " has a navmeshmodifier volume but no NavMeshSourceTag");
                    }
                    volume.enabled = false;
                }
                else
                {
                    Debug.LogWarning("NavMeshModifierVolume component found on BuildingCOmponent object. This doesn't make sense. Please move to a child object.");
                }
            }

            NavMeshObstacle[] obstacles = GetComponentsInChildren<NavMeshObstacle>();
            foreach (NavMeshObstacle obstacle in obstacles)
            {
                obstacle.enabled = false;
            }

            NavMeshPrefabInstance[] prefabObstacles = GetComponentsInChildren<NavMeshPrefabInstance>();
            foreach (NavMeshPrefabInstance prefabObstacle in prefabObstacles)
            {
                prefabObstacle.enabled = false;
            }

            NavMeshLink[] localLinks = GetComponentsInChildren<NavMeshLink>();
            foreach (NavMeshLink localLink in localLinks)
            {
                localLink.enabled = false;
            }
        }

        /// <summary>
        /// True once progress reaches the full length; IncrementProgress stops adding after this.
        /// </summary>
        public bool IsConstructionComplete()
        {
            return mBuildProgress >= MinutesToComplete;
        }


        /// <summary>
        /// Replaces every material slot on every renderer under target with the given material,
        /// recording the renderer's original array only the first time so repeated calls keep the
        /// real originals.
        /// </summary>
        private void ChangeMaterial(GameObject target, Material material)
        {
            if (mOriginalMaterialMap == null)
            {
                mOriginalMaterialMap = new Dictionary<Renderer, Material[]>();
            }

            // One shared array of four slots is assigned to each renderer.
            Material[] materialSlots = new Material[] { material, material, material, material };

            foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
            {
                if (!mOriginalMaterialMap.ContainsKey(renderer))
                {
                    mOriginalMaterialMap[renderer] = renderer.materials;
                }
                renderer.materials = materialSlots;
            }
        }

        /// <summary>
        /// Restores recorded materials under target; renderers never passed through ChangeMaterial
        /// are left as they are.
        /// </summary>
        private void RevertMaterial(GameObject target)
        {
            if (mOriginalMaterialMap == null)
            {
                return;
            }

            foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
            {
                if (mOriginalMaterialMap.ContainsKey(renderer))
                {
                    renderer.materials = mOriginalMaterialMap[renderer];
                }
            }

        }

        /// <summary>
        /// Reveals BuildOrder pieces whose time has come, sets health to the progress fraction, and
        /// completes the building once progress reaches MinutesToComplete.
        /// </summary>
        private void UpdateVisualsBasedOnProgress()
        {
            if (BuildOrder != null && BuildOrder.Count > 0)
            {
                int objects = BuildOrder.Count;
                // Subtracting 0.01 puts the last threshold just below the full length: with 240
                // minutes and 4 pieces each slot is 59.99, pieces appear at 59.99, 119.98, 179.97
                // and 239.96, so all are revealed by completion.
                float timePerObject = (MinutesToComplete / objects) - .01f;
                for (int i = 0; i < BuildOrder.Count; ++i)
                {
                    // Pieces already revealed pass this check again on every update, so reverting
                    // and re-enabling must tolerate repeats.
                    if (mBuildProgress >= (i + 1) * timePerObject)
                    {
                        GameObject obj = BuildOrder[i];
                        RevertMaterial(obj);

                        NavMeshModifierVolume vol = obj.GetComponent<NavMeshModifierVolume>();
                        if (vol != null && vol.area == Utils.NavMeshAreas.Road)
                        {
                            NavMeshSourceTag ta = vol.GetComponent<NavMeshSourceTag>();
                            if (ta != null)
                            {
                                // Road navmesh sources disabled in
                                // DisableComponentsWhileConstructing come back only when their
                                // piece is built.
                                ta.enabled = true;
                            }
                            else
                            {
                                Debug.LogWarning("Building has a road modifier without a NavMeshSourceTag also attached to said road. This won't work");
                            }
                        }
                    }
                }
            }

            // Health follows progress: 120 of 240 minutes gives half health.
            float percentComplete = mBuildProgress / MinutesToComplete;
            SetHealth(percentComplete);
            LootComponent lootComp = GetComponent<LootComponent>();
            if (lootComp != null)
            {
                lootComp.enabled = true;
            }

            if (IsConstructionComplete())
            {
                // Can run several times if progress is added after completion through other paths;
                // IncrementProgress itself returns early once complete.
                OnCompleted(false);
            }
        }

        /// <summary>
        /// On restore it reparents and re-tags the saved furniture; otherwise it creates new
        /// furniture. Both paths then apply walls state, re-enable links, fog of war and animation,
        /// notify other components and register with the town.
        /// </summary>
        private void OnCompleted(bool isRestore)
        {
            if (isRestore)
            {
                FactionComponent faction = Utils.GetOrAddComponent<FactionComponent>(gameObject);
                // Requires mInstalledFurnitureIds to have been loaded; ids whose objects no longer
                // exist are skipped.
                foreach (long ids in mInstalledFurnitureIds)
                {
                    GameObject obj = Services.ObjectManager.GetObject(ids);
                    if (obj != null)
                    {
                        // Saved furniture is parented back under the building, made unsellable and
                        // given the building's faction, matching what PlaceFurniture does for new
                        // furniture.
                        obj.transform.parent = transform;
                        DecorationComponent decoration = obj.GetComponent<DecorationComponent>();
                        if (decoration != null)
                        {
                            decoration.SetSellable(false);
                        }
                        FactionComponent objFaction = obj.GetComponent<FactionComponent>();
                        if (objFaction != null)
                        {
                            objFaction.SetFaction(faction.Faction);
                        }
                    }
                }
            }
            else
            {
                PlaceFurniture();
            }

            // Applies the current walls-up setting to the new interior.
            if (Services.UI.IsWallsUp)
            {
                HideInterior();
            }
            else
            {
                ShowInterior();
            }

            foreach (NavMeshLink link in GetComponentsInChildren<NavMeshLink>())
            {
                link.enabled = true;
            }

            FogOfWarUnit fow = GetComponent<FogOfWarUnit>();
            if (fow != null)
            {
                fow.enabled = true;
            }

            Animator animat = GetComponent<Animator>();
            if (animat != null)
            {
                animat.enabled = true;
                // Rebind resets the animator against the current hierarchy after it was disabled
                // through construction.
                animat.Rebind();
            }

            // Other components on the object can react to completion by implementing
            // OnBuildingCompleted; having none is allowed.
            SendMessage("OnBuildingCompleted", null, SendMessageOptions.DontRequireReceiver);

            if (IsCompletelyScratched == false)
            {
                // sometimes our buildings aren't registered properly - this should cover that
                Services.Town.RegisterPlacedObject(this);
            }
        }

        /// <summary>
        /// Ids of furniture created for this building, persisted so it can be found again after
        /// load.
        /// </summary>
        [PersistedField]
        private List<long> mInstalledFurnitureIds;

        /// <summary>
        /// Starts a new id list and records the current FurnitureVersion, then creates each
        /// InstalledFurniture entry as a child of the building, unsellable and in the building's
        /// faction.
        /// </summary>
        private void PlaceFurniture()
        {
            mInstalledFurnitureIds = new List<long>();
            mSavedFurnitureVersion = FurnitureVersion;

            FactionComponent faction = Utils.GetOrAddComponent<FactionComponent>(gameObject);

            if (InstallFurnitureOnComplete && InstalledFurniture != null && InstalledFurniture.Count > 0)
            {

                foreach (FurnitureLocationData data in InstalledFurniture)
                {
                    GameObject objParent = data.CatalogInfo.CreateNewObject(transform, data.Position, Quaternion.Euler(data.Rotation), true, true);

                    // Position and rotation are set again in local space after creation so they
                    // are relative to the building.
                    objParent.transform.localPosition = data.Position;
                    objParent.transform.localRotation = Quaternion.Euler(data.Rotation);
                    mInstalledFurnitureIds.Add(Utils.GetObjectId(objParent));

                    DecorationComponent decoration = objParent.GetComponent<DecorationComponent>();
                    if (decoration != null)
                    {
                        decoration.SetSellable(false);
                    }
                    
                    FactionComponent objFaction = objParent.GetComponent<FactionComponent>();
                    if (objFaction != null)
                    {
                        objFaction.SetFaction(faction.Faction);
                    }
                }
            }
        }

        /// <summary>
        /// replaces existing installed furniture items with the replacement catalog item without
        /// changing position or rotation.
        /// </summary>
        /// <param name="original">The catalog item used to search for match the installed furniture</param>
        /// <param name="replacement">The replacement game object</param>
        public void ReplaceFurniture(CatalogInfo original, CatalogInfo replacement)
        {
            // Removals are collected and applied after the loop so the ids being searched stay
            // intact.
            List<long> toRemove = new List<long>();
            // The loop runs over a copy because new ids are added to mInstalledFurnitureIds inside
            // it, which would break enumeration of the list itself.
            List<long> sourceList = new List<long>(mInstalledFurnitureIds);
            FactionComponent faction = Utils.GetOrAddComponent<FactionComponent>(gameObject);
            foreach (long id in sourceList)
            {
                GameObject obj = Services.ObjectManager.GetObject(id);
                if (obj != null)
                {
                    CatalogInfo info = Services.Catalog.GetCatalog(obj);
                    if (info != null && info.Equals(original))
                    {
                        // The replacement keeps the old object's local position and rotation and
                        // the building's faction before the old object is destroyed.
                        GameObject replacementObj = replacement.CreateNewObject(transform, obj.transform.position, obj.transform.rotation, true, true);
                        replacementObj.transform.localPosition = obj.transform.localPosition;
                        replacementObj.transform.localRotation = obj.transform.localRotation;
                        FactionComponent objFaction = replacementObj.GetComponent<FactionComponent>();
                        if (objFaction != null)
                        {
                            objFaction.SetFaction(faction.Faction);
                        }

                        mInstalledFurnitureIds.Add(Utils.GetObjectId(replacementObj));

                        toRemove.Add(id);
                        Utils.DestroyObjectSafe(obj);
                    }
                }
            }
            foreach (long id in toRemove)
            {
                mInstalledFurnitureIds.Remove(id);
            }
        }


        /// <summary>
        /// Adds the amount directly to mBuildProgress, so it is in the same minutes unit as
        /// MinutesToComplete; e.g. 240 minutes needs 240 in total, and a call after completion does
        /// nothing.
        /// </summary>
        public void IncrementProgress(float progressPercentage)
        {
            if (IsConstructionComplete())
            {
                return;
            }
            mBuildProgress += progressPercentage;

            UpdateVisualsBasedOnProgress();
        }

        /// <summary>
        /// Walls down: pieces tagged WallsDownHidden only cast shadows and lose their colliders,
        /// and the layer switches only if at least one such piece exists; BuildOrder must be
        /// non-null.
        /// </summary>
        public void ShowInterior()
        {
            bool foundInterior = false;
            foreach (GameObject obj in BuildOrder)
            {
                if (obj.tag == "WallsDownHidden")
                {
                    MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        renderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                    }

                    Collider[] colliders = obj.GetComponents<Collider>();
                    foreach (Collider col in colliders)
                    {
                        col.enabled = false;
                    }
                    foundInterior = true;
                }
            }

            if (foundInterior)
            {
                gameObject.layer = Utils.Layers.BuildingWallsDown;
            }
        }

        /// <summary>
        /// Walls up: tagged pieces cast shadows normally again and the object returns to the layer
        /// recorded in Awake.
        /// </summary>
        public void HideInterior()
        {
            foreach (GameObject obj in BuildOrder)
            {
                if (obj.tag == "WallsDownHidden")
                {
                    MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        renderer.shadowCastingMode = ShadowCastingMode.On;
                    }

                    Collider[] colliders = obj.GetComponents<Collider>();
                    foreach (Collider col in colliders)
                    {
                        col.enabled = false;
                    }
                }
            }

            gameObject.layer = mInitialLayer;
        }

        /// <summary>
        /// Walls changes only matter once the building is complete; UI state changes force the
        /// selection display visible in build mode, for player-faction buildings only.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kBuildingWallsUpChanged)
            {
                if (IsConstructionComplete())
                {
                    if (Services.UI.IsWallsUp)
                    {
                        HideInterior();
                    }
                    else
                    {
                        ShowInterior();
                    }
                }
            }
            else if (eventType == GlobalEventType.kUIStateChanged)
            {
                HeadlineManagerComponent headlines = GetComponent<HeadlineManagerComponent>();

                if (headlines != null && headlines.SelectionDisplay != null)
                {
                    bool enabled = Services.UI.GetCurrentState().StateType == StateType.IN_BUILD;
                    FactionComponent faction = GetComponent<FactionComponent>();
                    if (faction != null && faction.Faction == Services.Factions.PlayerFactionType)
                    {
                        headlines.SelectionDisplay.ForceVisible(enabled);
                        // Sends the display a selection change so it re-evaluates after the forced
                        // visibility change.
                        headlines.SelectionDisplay.OnEvent(GlobalEventType.kCharacterSelectChanged, null);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Nothing runs while services shut down, so quitting neither refunds nor touches the
            // town or characters.
            if (!Services.IsShuttingDown)
            {
                // Only a building destroyed with no progress gets its cost back, and clearing
                // mRefund keeps it to one refund.
                if (mBuildProgress <= 0 && mRefund != null)
                {
                    mRefund.RefundCost(1);
                    mRefund = null;
                }

                // Includes disabled volumes but only non-walkable ones, moving characters off the
                // spot the building leaves.
                ConstructionHelpers.PushCharactersFromFootprint(this, false, true);
                Services.Town.RemovePlacedObject(this);
            }
        }

        public long GetObjectId()
        {
            return Utils.GetObjectIdNoAdd(gameObject);
        }

        public string GetCatalogPath()
        {
            return Services.Catalog.GetCatalog(gameObject).AssetPath;
        }

        /// <summary>
        /// Applies the named renovation's object swaps; outside a restore it also reverts the
        /// placeholder material, replaces furniture and refreshes the highlight. It always ends
        /// with SetUnderRenovation(null), even if no name matched.
        /// </summary>
        public void CompleteRenovation(string renovationName, bool fromRestore = false)
        {
            if (Renovations != null)
            {
                foreach (Renovation renovation in Renovations)
                {
                    if (renovation.Name.Equals(renovationName))
                    {
                        foreach (GameObjectReplacement replacement in renovation.ConstructionChanges)
                        {
                            if (replacement.Original != null)
                            {
                                replacement.Original.SetActive(false);
                            }

                            if (replacement.Replacement != null)
                            {
                                replacement.Replacement.SetActive(true);
                                // During restore the placeholder material and furniture
                                // replacement are skipped; replaced furniture ids are already part
                                // of the persisted mInstalledFurnitureIds.
                                if (!fromRestore)
                                {
                                    RevertMaterial(replacement.Replacement);
                                }
                            }
                        }
                        if (!fromRestore)
                        {
                            foreach (CatalogReplacement replacement in renovation.FurnitureChanges)
                            {
                                ReplaceFurniture(replacement.OriginalCatalog, replacement.ReplacementCatalog);
                            }

                            // when the model renders, it doesn't make a new mesh so the highlights don't 
                            // update the shape correctly - this forces it to refresh with the appropriate mesh.
                            HighlightEffect highlight = GetComponent<HighlightEffect>();
                            if (highlight != null)
                            {
                                highlight.Refresh();
                            }
                        }
                    }
                }
            }

            // Clears renovation mode so installed furniture can be interacted with again.
            SetUnderRenovation(null);
        }

        /// <summary>
        /// A null or empty name ends renovation mode; any other name disables furniture
        /// interactions, resets their references and shows the named renovation's new objects under
        /// the placeholder material.
        /// </summary>
        public void SetUnderRenovation(string renovationName)
        {
            bool isUnderRenovation = !string.IsNullOrEmpty(renovationName);
            foreach (long id in mInstalledFurnitureIds)
            {
                GameObject obj = Services.ObjectManager.GetObject(id);
                if (obj != null)
                {
                    InteractionProviderComponent provider = obj.GetComponent<InteractionProviderComponent>();
                    if (provider != null)
                    {
                        provider.enabled = !isUnderRenovation;
                        if (isUnderRenovation)
                        {
                            ReferenceListComponent references = obj.GetComponent<ReferenceListComponent>();
                            if (references != null)
                            {
                                // Reservations on the furniture are reset while it is out of use.
                                references.OnReset();
                            }
                        }
                    }
                }
            }

            if (isUnderRenovation && Renovations != null)
            {
                foreach (Renovation renovation in Renovations)
                {
                    if (renovation.Name.Equals(renovationName))
                    {
                        foreach (GameObjectReplacement replacement in renovation.ConstructionChanges)
                        {
                            if (replacement.Original != null)
                            {
                                replacement.Original.SetActive(false);
                            }

                            if (replacement.Replacement != null)
                            {
                                replacement.Replacement.SetActive(true);
                                ChangeMaterial(replacement.Replacement, GlobalGameData.Tuning.NotYetBuilt);
                            }
                        }
                    }
                }

                // Only non-walkable enabled volumes are cleared while the renovation is in
                // progress.
                ConstructionHelpers.PushCharactersFromFootprint(this, false);
            }
        }

        /// <summary>
        /// Prepares a copy for previewing: it no longer affects navigation, reveals fog or gives
        /// loot.
        /// </summary>
        public void MakeVisualizer()
        {
            DisableFootprint();

            FogOfWarUnit fow = GetComponent<FogOfWarUnit>();
            if (fow != null)
            {
                fow.enabled = false;
            }

            LootComponent lootComp = GetComponent<LootComponent>();
            if (lootComp != null)
            {
                lootComp.enabled = false;
            }
        }

        /// <summary>
        /// Stored and persisted; OnDestroy uses it.
        /// </summary>
        public void SetRefund(AbilityCostTuning refund)
        {
            mRefund = refund;
        }

        public SlotComponent.SlotName[] GetConstructionRoutingSlots()
        {
            return ConstructionRoutingSlots;
        }
    }

    /// <summary>
    /// Moves characters and gatherable stacks out of areas a building or obstacle is about to
    /// occupy.
    /// </summary>
    public static class ConstructionHelpers
    {
        /// <summary>
        /// Added to half-extents for footprints (shrinking each side by 0.5) and subtracted for
        /// obstacles (growing each side by 0.5).
        /// </summary>
        private static readonly Vector3 sPushFootprintSizeModification = new Vector3(-0.5f, -0.5f, -0.5f);
        /// <summary>
        /// Extra clearance added past the largest obstacle extent when moving stacks.
        /// </summary>
        private static readonly float sRadiusAddition = 0.25f;

        /// <summary>
        /// Finds characters and reservable gatherable stacks inside the building's modifier
        /// volumes, then teleports characters to the nearest routing slot and moves stacks there
        /// directly. Requires a SlotComponent on the building.
        /// </summary>
        public static void PushCharactersFromFootprint(IConstructableObject building, bool includeAllAreaTypes, bool includeDisabled = false)
        {
            GameObject gameObject = building.gameObject;
            NavMeshModifierVolume[] volumes = gameObject.GetComponentsInChildren<NavMeshModifierVolume>(true);
            // Sets remove duplicates when volumes overlap and the same collider is hit twice.
            HashSet<InteractionQueueComponent> characters = new HashSet<InteractionQueueComponent>();
            HashSet<GameObject> gatherables = new HashSet<GameObject>();
            foreach (NavMeshModifierVolume volume in volumes)
            {
                if (volume.enabled || includeDisabled)
                {
                    //@NOTE: It would be nice if we did not push characters from "other" modifiers, as the modifiers
                    //       represents a state that the character may be going to.

                    if (includeAllAreaTypes || volume.area == Utils.NavMeshAreas.NotWalkable)
                    {
                        Vector3 position = volume.transform.TransformPoint(volume.center);
                        // Half-extents shrink by 0.5: a 10 by 4 by 10 volume gives 4.5, 1.5, 4.5,
                        // so objects right at the edge stay put.
                        Vector3 boxSize = (volume.size * 0.5f) + sPushFootprintSizeModification;
                        Collider[] hits = Physics.OverlapBox(position, boxSize, volume.transform.rotation, (Utils.LayersMasks.Character | Utils.LayersMasks.GameObject));
                        foreach (Collider collider in hits)
                        {
                            InteractionQueueComponent character = collider.GetComponent<InteractionQueueComponent>();
                            if (character != null)
                            {
                                characters.Add(character);
                            }
                            else
                            {
                                StackedGatherableComponent stack = collider.GetComponent<StackedGatherableComponent>();
                                if (stack != null)
                                {
                                    ReferenceListComponent references = stack.GetComponent<ReferenceListComponent>();
                                    // Stacks reserved by something else are left where they are.
                                    if (references == null || references.CanReserve(ReferenceListComponent.ReferenceType.RESERVED_SINGLE, gameObject))
                                    {
                                        gatherables.Add(stack.gameObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            SlotComponent slots = gameObject.GetComponent<SlotComponent>();
            SlotComponent.SlotName[] routingSlots = building.GetConstructionRoutingSlots();
            foreach (InteractionQueueComponent character in characters)
            {
                SlotComponent.SlotName closestSlot = slots.GetClosestSlot(character.transform.position, routingSlots);
                // Objects with no matching slot are not moved.
                if (closestSlot != SlotComponent.SlotName.UNKNOWN)
                {
                    Vector3 slotPosition = slots.GetSlotWorldPosition(closestSlot);
                    // Characters go through a queued teleport interaction; gatherables below are
                    // simply moved.
                    global::Assets.Scripts.Interactions.AssetDefinitions.TeleportHere.QueueTeleport(character.gameObject, slotPosition);
                }
            }

            foreach (GameObject pushMe in gatherables)
            {
                SlotComponent.SlotName closestSlot = slots.GetClosestSlot(pushMe.transform.position, routingSlots);
                if (closestSlot != SlotComponent.SlotName.UNKNOWN)
                {
                    Vector3 slotPosition = slots.GetSlotWorldPosition(closestSlot);
                    pushMe.transform.position = slotPosition;
                }
            }
        }

        /// <summary>
        /// Collects reservable stacks inside each obstacle and moves all of them to one point in
        /// front of the object, past its largest obstacle extent.
        /// </summary>
        public static void PushGatherablesFromObstacle(GameObject obj)
        {
            HashSet<GameObject> gatherables = new HashSet<GameObject>();

            NavMeshObstacle[] obstacles = obj.GetComponentsInChildren<NavMeshObstacle>(true);
            float maxObstacleSize = 0;
            foreach (NavMeshObstacle obstacle in obstacles)
            {
                Vector3 position = obstacle.transform.TransformPoint(obstacle.center);
                Collider[] hits = null;
                if (obstacle.shape == NavMeshObstacleShape.Box)
                {
                    // Half-extents grow by 0.5: a 2 by 2 by 2 box checks 1.5 on each side.
                    Vector3 boxSize = (obstacle.size * 0.5f) - sPushFootprintSizeModification;
                    hits = Physics.OverlapBox(position, boxSize, obstacle.transform.rotation, Utils.LayersMasks.GameObject);
                    // The half-extent vector's length is used as size: 1.5, 1.5, 1.5 gives about
                    // 2.6.
                    float boundSize = boxSize.magnitude;
                    if (maxObstacleSize < boundSize)
                    {
                        maxObstacleSize = boundSize;
                    }
                }
                else
                {
                    // Capsule and other shapes are checked as a vertical capsule of the obstacle's
                    // height around its center.
                    Vector3 verticalOffset = new Vector3(0, obstacle.height / 2, 0);
                    hits = Physics.OverlapCapsule(position - verticalOffset, position + verticalOffset, obstacle.radius, Utils.LayersMasks.GameObject);
                    if (maxObstacleSize < obstacle.radius)
                    {
                        maxObstacleSize = obstacle.radius;
                    }
                }

                foreach (Collider collider in hits)
                {
                    StackedGatherableComponent stack = collider.GetComponent<StackedGatherableComponent>();
                    if (stack != null)
                    {
                        ReferenceListComponent references = stack.GetComponent<ReferenceListComponent>();
                        if (references == null || references.CanReserve(ReferenceListComponent.ReferenceType.RESERVED_SINGLE, obj))
                        {
                            gatherables.Add(stack.gameObject);
                        }
                    }
                }
            }

            // Every stack goes to the same point: with a largest size of 2.6 it lands 2.85 units
            // ahead of the object; with no obstacles nothing was gathered.
            Vector3 newPosition = obj.transform.position + obj.transform.forward * (maxObstacleSize + sRadiusAddition);

            foreach (GameObject pushMe in gatherables)
            {
                pushMe.transform.position = newPosition;
            }
        }
    }
}
