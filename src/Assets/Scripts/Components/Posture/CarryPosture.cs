/*
 * Posture in which an actor holds an object. Attaching parents the object to a carry bone,
 * switches off its interactions and may add a carrying buff. Detaching drops the object at a
 * nearby routable spot and turns its interactions back on. Static helpers read the actor's
 * PostureComponent to find, test, start or end carrying: PickUpCarryTarget installs a new
 * CarryPosture and PutDown pops the current posture.
 */
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Buff;
using HighlightPlus;

namespace Assets.Scripts.Components.Postures
{
	[PersistedClass]
	public class CarryPosture : ObjectLinkedPosture 
	{
		public CarryPosture( ObjectLinkedPostureAssetDefinition tuning, GameObject actor, GameObject carriedObject )
			: base( tuning, actor, carriedObject ) {}
	
		protected override void AttachToObject()
		{
			var tuning = Tuning;
			GameObject obj = mLinkedObjectRef.Get();
			GameObject actor = mActorRef.Get();
            EquipmentRendererComponent equipRend = actor.GetComponent<EquipmentRendererComponent>();
            // The equipment renderer's carry bone wins when it exists, placed at its CarryOffset.
            // Otherwise the object goes under a child named Bone_Carry at zero local offset.
            bool useEquipPoint = equipRend != null && equipRend.CarryBone != null;
            
			obj.transform.parent = useEquipPoint ? equipRend.CarryBone : actor.transform.Find( "Bone_Carry" );
            obj.transform.localPosition = useEquipPoint ? equipRend.CarryOffset : Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            InteractionProviderComponent intProvComp = obj.GetComponent<InteractionProviderComponent>();
            // While the object is held it offers no interactions; DetachFromObject switches them
            // back on.
            if (intProvComp != null)
                intProvComp.enabled = false;

            // The carrying buff is only added on the equipment-bone path, while DetachFromObject
            // removes it whenever a BuffComponent exists.
            if (useEquipPoint)
            {
                actor.GetComponent<BuffComponent>().AddBuff(GlobalGameData.Tuning.CarryingItemBuff);
            }

            HighlightEffect highlightEffect = actor.GetComponent<HighlightEffect>();
            if (highlightEffect != null)
            {
                // Refreshed because the actor's child hierarchy has just changed.
                highlightEffect.Refresh();
            }
        }

		protected override void DetachFromObject()
		{
			GameObject obj = GetLinkedObject();
            GameObject actor = mActorRef.Get();

            if (obj != null)
            {
                Vector3 putDownPos;
                // Looks for a routable point within 100 units of the actor. If none is found, the
                // object is dropped at the actor's own position and a warning is logged.
                if (!TerrainService.GetClosestRoutablePosition(actor.transform.position, 100f, out putDownPos))
                {
                    Debug.LogWarning(actor.name + " Unable to find acceptable position to put down held object " + obj.name,
                        actor);
                    putDownPos = actor.transform.position;
                }

                // Re-parenting to the default persistence parent is what takes the object off the
                // actor's bone.
                obj.transform.parent = Services.Persistence.GetDefaultPersistenceParent(obj);
                obj.transform.position = putDownPos;

                InteractionProviderComponent intProvComp = obj.GetComponent<InteractionProviderComponent>();
                if (intProvComp != null)
                    intProvComp.enabled = true;
            }

            BuffComponent buffComp = actor.GetComponent<BuffComponent>();
            if(buffComp != null)
            {
                buffComp.RemoveBuff(GlobalGameData.Tuning.CarryingItemBuff);
            }

            HighlightEffect highlightEffect = actor.GetComponent<HighlightEffect>();
            if (highlightEffect != null)
            {
                highlightEffect.Refresh();
            }
		}

        /// <summary>
        /// Returns null when the actor has no PostureComponent or its current posture is not a
        /// CarryPosture.
        /// </summary>
        public static GameObject GetCarriedObject(GameObject actor)
        {
            var posComp = actor.GetComponent<PostureComponent>();
            if (posComp != null)
            {
                CarryPosture carryPost = posComp.CurrentPosture as CarryPosture;
                if (carryPost != null)
                {
                    return carryPost.mLinkedObjectRef.Get();
                }
            }

            return null;
        }

        public static bool IsCarryingAnything(GameObject actor)
        {
            var posComp = actor.GetComponent <PostureComponent>();
            if (posComp != null && posComp.CurrentPosture is CarryPosture)
                return true;
            return false;
        }

        /// <summary>
        /// Compares the carried object by reference. It is false when nothing is carried, even if
        /// target is null.
        /// </summary>
        public static bool IsCarryingTarget(GameObject actor, GameObject target)
        {
            var posComp = actor.GetComponent<PostureComponent>();
            if (posComp != null)
            {
                CarryPosture carryPost = posComp.CurrentPosture as CarryPosture;
                if (carryPost != null)
                {
                    return carryPost.mLinkedObjectRef.Get() == target;
                }
            }
            return false;
        }

        /// <summary>
        /// The CARRYING_OBJECT definition is looked up on the actor's own PostureComponent. The
        /// method returns true every time.
        /// </summary>
        public static bool PickUpCarryTarget(GameObject actor, GameObject carry)
        {
            PostureComponent movePost = actor.GetComponent<PostureComponent>();
            var carryPost = new CarryPosture(movePost.GetDefForPosture(PostureType.CARRYING_OBJECT) as ObjectLinkedPostureAssetDefinition,
                actor, carry);
            movePost.SetPosture(carryPost);
            return true;
        }

        /// <summary>
        /// Pops whatever posture is current; it does not check that it is a CarryPosture.
        /// </summary>
        public static void PutDown(GameObject actor)
        {
            PostureComponent postComp = actor.GetComponent<PostureComponent>();
            postComp.PopPosture();
        }

        public override RoutingComponent.WalkStyle GetGoHereWalkStyle()
        {
            return RoutingComponent.WalkStyle.Walk;
        }
    }
}
