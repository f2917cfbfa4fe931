using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// Used to block placement, pathing, and other things that require spaces/exclusivity.
    /// </summary>
    [DisallowMultipleComponent]
    public class ReferenceListComponent : MonoBehaviour
    {
        /// <summary>
        /// Who is referencing this blocker
        /// </summary>
        public enum ReferenceType
        {
            NONE,

            /// <summary>
            /// This is a one to one blocker, for instance, dragging two objects to the table
            /// </summary>
            ROUTING_SINGLE,

            /// <summary>
            /// Placement on a surface
            /// </summary>
            RESERVED_SINGLE,

            /// <summary>
            /// Movement to a surface
            /// </summary>
            ROUTING_MULTIPLE,

            /// <summary>
            /// Reservation on a surface
            /// </summary>
            RESERVE_MULTIPLE,

            /// <summary>
            /// Generic refs, like mailboxes
            /// </summary>
            GENERIC
        }

        private static bool sShouldLog = false;

        /// <summary>
        /// Returns if the blocker of a type of reference is satisfied, or false if it is not satisfied and you cannot add the reference.
        /// </summary>
        public bool TryReserve(ReferenceType refType, IReferer referer, bool forceReserve)
        {
            // Checks run in order: NONE, null referer, self-reservation, then blocking.
            // forceReserve skips only the blocking check. A duplicate referer is still rejected,
            // and to the caller that false looks the same as being blocked.
            if (refType == ReferenceType.NONE)
            {
                // Should never happen but whatever
                return false;
            }

            if (referer == null)
            {
                Debug.LogError("Attempting to reserve " + this.gameObject.name + " with a null referer");
                return false;
            }

            var representativeObject = referer.GetRepresentativeObject();
            // A referer that stands for this same object is never added, even with forceReserve.
            if (representativeObject == gameObject)
            {
                // We don't want to reserve ourselves
                return false;
            }

            if (!CanReserve(refType, representativeObject) && !forceReserve)
            {
                return false;
            }

            List<IReferer> refList;
            // Per-type lists are created on first use and stay in the dictionary after they empty.
            if (!mReferences.TryGetValue(refType, out refList))
            {
                refList = new List<IReferer>();
                mReferences[refType] = refList;
            }

            if (refList.Contains(referer))
            {
                Log("Already added " + representativeObject + " to " + gameObject + "'s reserve list: " + refType);
                return false;
            }
            else
            {
                Log("Adding " + representativeObject + " to " + gameObject + "'s reserve list: " + refType);
                refList.Add(referer);
                return true;
            }
        }

        /// <summary>
        /// Checks if we are either empty or just have our contains as the only referer.
        /// Example: If we have Table.Reserved_Single and Table.Reserved_Multiple, then VacuumA->Table returns false.
        ///          If we have Table.Reserved_Multiple only, and we have Table.Reserved_Multiple from otherReference, then Table.Can_Reserve(Table.Reserved_Single, VacuumA) will return true
        ///          because otherReference is the only referer in the Reserved_Multiple category.
        /// </summary>
        private bool ListEmptyOrOnlyContains(ReferenceType refType, GameObject contains)
        {
            // A type with no list counts as empty. The reserver's own entries and entries whose
            // object is gone never block. For example, a RESERVE_MULTIPLE held by A alone does not
            // stop A from taking RESERVED_SINGLE.
            List<IReferer> refs;
            if (mReferences.TryGetValue(refType, out refs))
            {
                foreach (IReferer iReferer in refs)
                {
                    var reference = iReferer.GetRepresentativeObject();
                    // We need to filter null references, because IReferer isn't always properly removed.
                    if (reference != null && reference != contains)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void Log(string str)
        {
            if (sShouldLog)
            {
                Debug.Log(str);
            }
        }

        private Dictionary<ReferenceType, List<IReferer>> mReferences
            = new Dictionary<ReferenceType, List<IReferer>>();

        /// <summary>
        /// GENERIC and NONE are not listed here, so they never show up as blocking.
        /// </summary>
        private static ReferenceType[] sReferersThatBlock =
            new ReferenceType[]
            {
                                ReferenceType.RESERVED_SINGLE,
                                ReferenceType.RESERVE_MULTIPLE,
                                ReferenceType.ROUTING_MULTIPLE,
                                ReferenceType.ROUTING_SINGLE,
            };

        public IEnumerable<IReferer> GetBlockingReferers()
        {
            // Built fresh on each call, in the order of sReferersThatBlock. A referer held under
            // two types appears twice.
            var allReferers = new List<IReferer>();
            foreach (var blockingType in sReferersThatBlock)
            {
                List<IReferer> referers;
                if (mReferences.TryGetValue(blockingType, out referers) && referers != null && referers.Count > 0)
                {
                    allReferers.AddRange(referers);
                }
            }
            return allReferers;
        }


        public bool IsInUse()
        {
            // Counts only the two reservation types, so routing references alone never make the
            // object in use.
            List<IReferer> referers;

            if (mReferences.TryGetValue(ReferenceType.RESERVED_SINGLE, out referers) && referers != null && referers.Count > 0)
            {
                return true;
            }

            if (mReferences.TryGetValue(ReferenceType.RESERVE_MULTIPLE, out referers) && referers != null && referers.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if you can reserve with the given ref type.
        /// Which reservation types, in order, which will block each other?
        /// RESERVED_SINGLE, RESERVED_MULTIPLE, ROUTING_MULTIPLE, ROUTING_SINGLE
        /// </summary>
        public bool CanReserve(ReferenceType refType, GameObject reserver)
        {
            // Goes through the hierarchy RESERVED_SINGLE, RESERVED_MULTIPLE, ROUTING_MULTIPLE, ROUTING_SINGLE
            // To determine if we can reserve with the input refType based on the existing references held by this object.
            switch (refType)
            {
                case ReferenceType.NONE:
                    // Should never happen, but return true anyways since there is no block anyways
                    return true;
                case ReferenceType.ROUTING_SINGLE:
                {
                        // We can reserve a single rout as long as they are the only refs
                        foreach (var reference in mReferences.Keys)
                        {
                            // ROUTING_SINGLE is blocked by another object held under any type,
                            // GENERIC included. Only the NONE key is skipped.
                            if (reference != ReferenceType.NONE)
                            {
                                if (!ListEmptyOrOnlyContains(reference, reserver))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }
                    // RESERVED_SINGLE ignores other objects' routing references. Only the two
                    // reservation types block it.
                    case ReferenceType.RESERVED_SINGLE:
                    {
                        // We can reserve a single only as long as they are the only refs on the RESERVED_SINGLE and RESERVED_MULTIPLE lists.
                        if (!ListEmptyOrOnlyContains(ReferenceType.RESERVED_SINGLE, reserver))
                        {
                            return false;
                        }
                        if (!ListEmptyOrOnlyContains(ReferenceType.RESERVE_MULTIPLE, reserver))
                        {
                            return false;
                        }
                        break;
                    }
                // Other ROUTING_MULTIPLE holders do not block this one, so many routers can share
                // the object.
                case ReferenceType.ROUTING_MULTIPLE:
                    {
                        // We can reserve a multiple only as long as they are the ONLY reservation on the ROUTING_SINGLE and RESERVED_SINGLE lists.
                        if (!ListEmptyOrOnlyContains(ReferenceType.ROUTING_SINGLE, reserver))
                        {
                            return false;
                        }
                        if (!ListEmptyOrOnlyContains(ReferenceType.RESERVED_SINGLE, reserver))
                        {
                            return false;
                        }
                        break;
                    }
                case ReferenceType.RESERVE_MULTIPLE:
                    {
                        // We can reserve a multiple only as long as they are the only refs on the Reserved single
                        if (!ListEmptyOrOnlyContains(ReferenceType.RESERVED_SINGLE, reserver))
                        {
                            return false;
                        }
                        break;
                    }
            }
            // Also reached for GENERIC, which no existing reference blocks.
            return true;
        }

        /// <summary>
        /// Removes a ref from our list of referenced objects.
        /// </summary>
        /// <param name="refType">What kind of ref to remove from</param>
        /// <param name="referer">The referer we want to remove</param>
        public void RemoveFromReferenceList(ReferenceType refType, IReferer referer)
        {
            List<IReferer> refList;
            if (mReferences.TryGetValue(refType, out refList))
            {
                // Removing an absent referer, or removing from a type never used, is a silent
                // no-op.
                if(refList.Remove(referer))
                {
                    Log("Removing " + referer.GetRepresentativeObject() + " from " + gameObject + "'s " + refType + " ref list");
                }
            }
        }

        /// <summary>
        /// Removes all object references in all lists.
        /// </summary>
        public void RemoveFromAllReferenceLists(GameObject obj)
        {
            foreach (var refList in mReferences.Values)
            {
                // Also drops referers whose object is already gone, under every type.
                refList.RemoveAll((IReferer x) => x.GetRepresentativeObject() == null || x.GetRepresentativeObject() == obj);
            }
            Log("Removing " + obj + " from " + gameObject + "'s references");
        }

        private void OnDestroy()
        {
            // During shutdown no referer is notified and the lists are left as they are.
            if (!Services.IsShuttingDown)
            {
                Log("On destroy called for " + gameObject);
                OnReset();
            }
        }

        private void OnDisable()
        {
            // A disable followed by a destroy calls OnReset twice. The second call finds the lists
            // already cleared.
            if (!Services.IsShuttingDown)
            {
                Log("On disable called for " + gameObject);
                OnReset();
            }
        }

        public void OnReset()
        {
            // Let all our references know that this is getting destroyed / disabled.
            // The referer may decide to do things, most notably, pawns in Service.
            var refTypes = new List<ReferenceType>(mReferences.Keys);
            foreach (var refType in refTypes)
            {
                var referers = new List<IReferer>(mReferences[refType]);
                foreach (var referer in referers)
                {
                    // Referers whose object is gone get no callback, but the Clear below still
                    // drops them.
                    if (referer.GetRepresentativeObject() != null)
                    {
                        referer.OnRefReset(refType, gameObject.GetInstanceID());
                    }
                }
            }

            // Cleared only after every notification, so callbacks run while their own entries are
            // still present.
            mReferences.Clear();
        }

        public interface IReferer
        {
            //invoked when our referenced object is destroyed / reset
            void OnRefReset(ReferenceType refType, int instanceId);
            GameObject GetRepresentativeObject();
            string GetDebugInfo();
        }

        //an extension of the IReferer interface, for referencers that have a position and want to use the distance / direction part of the interface.
        public interface IRefererWithPosition
        {
            Vector3 GetDestination();
        }
    }
}
