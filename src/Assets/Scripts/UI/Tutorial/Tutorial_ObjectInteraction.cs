/*
 * Tutorial step that stages a fight with a spawned enemy, then has the characters pick up its loot
 * and put it into storage. SetUp spawns the enemy and sends it walking to a fixed spot. It then
 * starts a coroutine that teleports the characters, runs a Cinemachine transition onto the enemy
 * and only then shows the dialog at the first section. After that, the tutorial manager polls
 * CanAdvance, which checks combat, the enemy's destruction, carrying and inventory changes, and
 * moves through the sections with OnStartSection. Camera hand-offs follow one pattern: copy the
 * main camera's pose to the manager's clone camera and enable a transition camera, then disable
 * both and lock CameraMovement to the transition camera's final pose.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets;
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using EventType = Assets.Scripts.Service.Events.GlobalEventType;

namespace Assets.Scripts.UI.Tutorial
{
    public class Tutorial_ObjectInteraction : TutorialStep, IGlobalEventHandler
    {
        /// <summary>
        /// The numeric values are used as dialog page indices, and Complete jumps to page 5. None
        /// holds until WaitForEnemyArrive reaches AttackBoar, so CanAdvance returns false during
        /// the intro.
        /// </summary>
        private enum Section
        {
            None = -1,
            AttackBoar = 0,
            KillBoar = 1,
            PickUpLoot = 2,
            PutInStorage = 3,
            Complete = 5            //automatically advances
        }

        public int EnemyFocusSize;
        public Vector2 EnemyFocusPos = Vector2.zero;

        public CinemachineVirtualCamera TransitionCameraEnemy;
        public CharacterSpawnPoint EnemySpawner;
        public float EnemyLookAtZoomRatio = 0.4f;
        public float EnemyLookAtAngle = 35f;
        public Transform EnemySpawnLookAt;
        public Transform EnemyGoHere;
        public Transform CharacterTeleportPos;

        //storage aka player created backpack
        public GameObject StorageLocation;
        public float StorageLocationLookAtZoomRatio = 0.4f;
        public float StorageLocationLookAtAngle = 35f;
        public Transform StorageLocationLookAt;

        public CinemachineVirtualCamera TransitionToLoot;
        public CinemachineVirtualCamera TransitionToStorage;

        //tuning values for waits in seconds
        public float WaitBeforeAutoAdvanceToInventory = 20f;
        public float WaitBeforeClearLootFocus = 6f;
        /// <summary>
        /// Seconds into PickUpLoot after which CanAdvance turns autonomy back on if no one is
        /// carrying anything yet.
        /// </summary>
        public float WaitBeforeAutoGather = 10f;
        private Section mCurrentSection = Section.None;

        /// <summary>
        /// Set from the spawner. Unity's overloaded equality makes it compare equal to null once
        /// the enemy object is destroyed, which is how CanAdvance detects the kill.
        /// </summary>
        private GameObject mEnemy;
        /// <summary>
        /// Filled by OnLootDropped when the enemy's LootComponent drops loot; the PickUpLoot
        /// section depends on it.
        /// </summary>
        private GameObject mLoot;
        /// <summary>
        /// Set by any kGatherableChangedInInventory event, or directly when no loot exists. It
        /// moves PutInStorage to Complete.
        /// </summary>
        private bool mInventoryChanged;
        private float mPickUpLootStartTime;
        /// <summary>
        /// Handle to AdvanceStorageAfterAwhile, so the Complete section can stop it and undo its
        /// camera changes.
        /// </summary>
        private Coroutine mAdvanceAfterawhileRoutine;

        /// <summary>
        /// Camera and user input stay locked through the intro coroutine. Input is released at its
        /// end, but the camera lock is only released once KillBoar starts.
        /// </summary>
        public override void SetUp(TutorialManager manager)
        {
            Services.UI.CameraMovementScript.SetLock(true);
            Services.UI.IsUserInteractionLocked = true;
            manager.EnsureCharactersSpawned();
            mEnemy = EnemySpawner.SpawnAndDestroySelf();
            InteractionData idata = new InteractionData(mEnemy, Services.Terrain.TerrainObject, Interaction.InteractionPriority.COMBAT_NONCRITICAL, EnemyGoHere.position);
            InteractionQueueComponent queue = mEnemy.GetComponent<InteractionQueueComponent>();
            Interaction goHereInteraction = GlobalGameData.Tuning.GoHere2.CreateAndSetupInstance(idata);
            // The walk can't be cancelled, so the enemy keeps heading for EnemyGoHere.
            goHereInteraction.IsCancellable = false;
            queue.Add(goHereInteraction, true);
            // Records the loot object when the enemy drops it.
            mEnemy.GetComponent<LootComponent>().LootDroppedCallback += OnLootDropped;
            StartCoroutine(WaitForEnemyArrive(manager));
        }

        private void OnLootDropped(GameObject loot)
        {
            mLoot = loot;
        }

        /// <summary>
        /// Runs the intro with fixed waits. It gives 2 s at faster speed for the enemy to walk, 0.1
        /// s for the clone camera to take over and 10 s of transition onto the enemy, then 1 s at
        /// normal speed before control returns.
        /// </summary>
        private IEnumerator WaitForEnemyArrive(TutorialManager manager)
        {
            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Faster);
            yield return new WaitForSeconds(2f);

            // Keeps the enemy tied to the spot and facing it walked to.
            mEnemy.GetComponent<LeashComponent>().SetLeash(EnemyGoHere.position, EnemyGoHere.eulerAngles);
            manager.TeleportIfNecessary(manager.Character1, CharacterTeleportPos.position);
            // The second character stands two units behind the first along negative z.
            manager.TeleportIfNecessary(manager.Character2, CharacterTeleportPos.position + Vector3.back * 2); 

            CameraMovement cameraScript = Services.UI.CameraMovementScript;
            // The clone starts exactly at the main camera's pose, so the switch to the transition
            // camera begins from the current view.
            manager.MainCameraClone.transform.SetPositionAndRotation(cameraScript.transform.position, cameraScript.transform.rotation);
            manager.MainCameraClone.enabled = true;
            yield return new WaitForSeconds(.1f);
            TransitionCameraEnemy.enabled = true;
            TransitionCameraEnemy.LookAt = mEnemy.transform;

            yield return new WaitForSeconds(10f);

            manager.Dialog.SetController(this);
            manager.Dialog.Show();
            OnStartSection(manager, Section.AttackBoar);

            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Normal);
            yield return new WaitForSeconds(1);

            manager.Focus.FocusOnTransform(mEnemy.transform, Vector2.zero, EnemyFocusSize);
            manager.MainCameraClone.enabled = false;
            TransitionCameraEnemy.enabled = false;
            // Control returns to CameraMovement at the transition camera's final pose, following
            // the enemy, and input is unlocked.
            cameraScript.LockToCurrentLocation(TransitionCameraEnemy.transform, mEnemy.transform);
            cameraScript.FollowTarget(mEnemy);
            Services.UI.IsUserInteractionLocked = false;
        }

        /// <summary>
        /// Started by the PickUpLoot section. It moves the view to the loot and activates the
        /// storage object, then returns camera control and clears the loot focus after
        /// WaitBeforeClearLootFocus seconds.
        /// </summary>
        private IEnumerator FocusOnLootAndSpawnStorage(TutorialManager manager)
        {
            CameraMovement cameraScript = Services.UI.CameraMovementScript;
            cameraScript.SetLock(true);
            manager.MainCameraClone.transform.SetPositionAndRotation(cameraScript.transform.position, cameraScript.transform.rotation);
            manager.MainCameraClone.enabled = true;
            yield return new WaitForSeconds(.1f);
            TransitionToLoot.LookAt = mLoot.transform;
            TransitionToLoot.enabled = true;
            yield return new WaitForSeconds(1);
            StorageLocation.SetActive(true);
            if (mLoot != null)
            {
                manager.Focus.FocusOnTransform(mLoot.transform, Vector2.zero, 300);
            }

            yield return new WaitForSeconds(1);
            // The storage object is activated at runtime, so OnLevelLoaded is called here on each
            // of its ILevelLoadedListener components that is active and enabled.
            ILevelLoadedListener[] listeners2 = StorageLocation.GetComponents<ILevelLoadedListener>();
            for (int j = 0; j < listeners2.Length; j++)
            {
                if (((MonoBehaviour)listeners2[j] as MonoBehaviour).isActiveAndEnabled)
                {
                    listeners2[j].OnLevelLoaded();
                }
            }

            manager.MainCameraClone.enabled = false;
            yield return new WaitForSeconds(.1f);
            TransitionToLoot.enabled = false;
            // Control returns at the loot camera's pose. AdvanceStorageAfterAwhile waits for
            // TransitionToLoot to be disabled, as it was just above, before starting its own
            // transition.
            cameraScript.LockToCurrentLocation(TransitionToLoot.transform, TransitionToLoot.LookAt);
            cameraScript.SetLock(false);
            yield return new WaitForSeconds(WaitBeforeClearLootFocus);
            manager.Focus.ClearFocus();
        }

        /// <summary>
        /// Started when PutInStorage begins. Polling TransitionToLoot every half second keeps the
        /// storage transition from overlapping the loot transition.
        /// </summary>
        private IEnumerator AdvanceStorageAfterAwhile(TutorialManager manager)
        {
            while (TransitionToLoot.enabled)
            {
                yield return new WaitForSeconds(.5f);
            }
            CameraMovement cameraScript = Services.UI.CameraMovementScript;
            cameraScript.SetLock(true);
            manager.MainCameraClone.transform.SetPositionAndRotation(cameraScript.transform.position, cameraScript.transform.rotation);
            manager.MainCameraClone.enabled = true;
            yield return new WaitForSeconds(.1f);
            TransitionToStorage.enabled = true;

            // The speed-up tooltip is hidden again by CanAdvance once the game speed leaves
            // Normal, or when Complete starts.
            manager.SpeedUpTooltip.SetActive(true);
            yield return new WaitForSeconds(4);
            manager.MainCameraClone.enabled = false;

            yield return new WaitForSeconds(.1f);
            TransitionToStorage.enabled = false;
            cameraScript.LockToCurrentLocation(TransitionToStorage.transform, TransitionToStorage.LookAt);
            Services.UI.CameraMovementScript.SetLock(false);

            // Example with defaults: about 0.1 + 4 + 0.1 + 20 seconds after the loot transition
            // ends, the step completes if nothing has been stored. The section check keeps
            // Complete from starting twice.
            yield return new WaitForSeconds(WaitBeforeAutoAdvanceToInventory);
            if (mCurrentSection == Section.PutInStorage)
            {
                OnStartSection(manager, Section.Complete);
            }
        }

        private IEnumerator RemoveFocusAndUnlockCamera(TutorialManager manager, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            manager.Focus.ClearFocus();
            Services.UI.CameraMovementScript.SetLock(false);
        }

        private void OnStartSection(TutorialManager manager, Section section)
        {
            mCurrentSection = section;
            CameraMovement cameraScript = Services.UI.CameraMovementScript;
            manager.Dialog.ForceChangePage((int)section);
            switch (section)
            {
                case Section.KillBoar:
                    Services.AutonomyScheduler.RunAutonomy = true;
                    // Autonomy lets the characters fight. One second later the enemy focus is
                    // cleared and the camera lock from SetUp is released.
                    StartCoroutine(RemoveFocusAndUnlockCamera(manager, 1f));
                    break;
                case Section.PickUpLoot:
                    Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Normal);
                    // Autonomy stays off until CanAdvance re-enables it after WaitBeforeAutoGather
                    // seconds.
                    Services.AutonomyScheduler.RunAutonomy = false;
                    if(mLoot != null)
                    {
                        Services.EventsManager.AddListener(EventType.kGatherableChangedInInventory, gameObject);
                    }
                    else
                    {
                        Debug.LogError("No loot spawned in tutorial. cannot go on!");
                        // With no loot, the storage condition is already met, so PutInStorage
                        // completes on its first poll.
                        mInventoryChanged = true;
                    }
                    mPickUpLootStartTime = Time.time;
                    StartCoroutine(FocusOnLootAndSpawnStorage(manager));
                    break;
                case Section.PutInStorage:
                    Services.UI.CameraMovementScript.SetLock(false);
                    manager.Focus.ClearFocus();
                    mAdvanceAfterawhileRoutine = StartCoroutine(AdvanceStorageAfterAwhile(manager));
                    break;
                case Section.Complete:
                    // Reached either when something is stored or from the coroutine itself. If the
                    // coroutine is still mid-transition, the clone and storage cameras are turned
                    // off and control returns at the storage camera's pose.
                    if (mAdvanceAfterawhileRoutine != null)
                    {
                        StopCoroutine(mAdvanceAfterawhileRoutine);
                        manager.MainCameraClone.enabled = false;
                        if (TransitionToStorage.enabled)
                        {
                            TransitionToStorage.enabled = false;
                            Services.UI.CameraMovementScript.SetLock(false);
                            cameraScript.LockToCurrentLocation(TransitionToStorage.transform, TransitionToStorage.LookAt);
                        }
                        mAdvanceAfterawhileRoutine = null;
                    }
                    manager.SpeedUpTooltip.SetActive(false);
                    manager.Focus.ClearFocus();
                    break;
            }
        }

        /// <summary>
        /// Each section's condition calls OnStartSection. Only Complete returns true, on the poll
        /// after it starts, and no section changes while the dialog animates.
        /// </summary>
        public override bool CanAdvance(TutorialManager manager)
        {
            if (manager.Dialog.IsAnimating)
            {
                return false;
            }
            CameraMovement cameraScript = Services.UI.CameraMovementScript;

            switch (mCurrentSection)
            {
                case Section.AttackBoar:
                    //check if the character is fighting the boar
                    if (Services.Combat.IsInCombat(manager.Character1))
                    {
                        OnStartSection(manager, Section.KillBoar);
                    }
                    break;
                case Section.KillBoar:
                    //check if boar is dead
                    if(mEnemy == null)
                    {
                        OnStartSection(manager, Section.PickUpLoot);
                    }
                    break;
                case Section.PickUpLoot:
                    //if charcater hasn't auto picked up loot yet we can wait a bit and enable it
                    if(!Services.AutonomyScheduler.RunAutonomy && Time.time - mPickUpLootStartTime > WaitBeforeAutoGather)
                    {
                        // Example: with PickUpLoot starting at Time.time 30 and the default 10,
                        // autonomy comes back on the first poll after 40.
                        Services.AutonomyScheduler.RunAutonomy = true;
                    }
                    //check if any one is carrying loot
                    if (AreCharactersCarrying(manager))
                    {
                        OnStartSection(manager, Section.PutInStorage);
                    }
                    break;
                case Section.PutInStorage:
                    if (mInventoryChanged)
                    {
                        OnStartSection(manager, Section.Complete);
                    }
                    if(Services.DateTime.CurrentGameSpeed != DateTimeService.GameSpeed.Normal)
                    {
                        // The speed-up tooltip hides once the player changes the game speed away
                        // from Normal.
                        manager.SpeedUpTooltip.SetActive(false);
                    }
                    break;
                case Section.Complete:
                    return true;
            }
            return false;
        }


        /// <summary>
        /// True if either tutorial character is carrying anything, not only this loot.
        /// </summary>
        private bool AreCharactersCarrying(TutorialManager manager)
        {
            return CarryPosture.IsCarryingAnything(manager.Character1) 
                || CarryPosture.IsCarryingAnything(manager.Character2);
        }

        /// <summary>
        /// Any gatherable change in any inventory counts, not only in the storage. The listener is
        /// added in PickUpLoot only when loot exists.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            //check if player puts stuff in storage
            if (eventType == GlobalEventType.kGatherableChangedInInventory)
            {
                mInventoryChanged = true;
            }
        }
    }
}
