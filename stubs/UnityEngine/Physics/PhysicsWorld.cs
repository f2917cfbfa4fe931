// Part of the UnityEngine stand-in for Physics: the registry of colliders, the queries over it, and the per-frame trigger check.
using System;
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    internal static class PhysicsWorld
    {
        private static readonly List<Collider> sColliders = new List<Collider>();
        private static HashSet<long> sTouching = new HashSet<long>();

        static PhysicsWorld()
        {
            Player.FixedStep += Step;
        }

        internal static void Register(Collider c)
        {
            if (c.mRegistered)
            {
                return;
            }
            c.mRegistered = true;
            sColliders.Add(c);
        }

        internal static void Unregister(Collider c)
        {
            if (!c.mRegistered)
            {
                return;
            }
            c.mRegistered = false;
            sColliders.Remove(c);
        }

        // A query sees a collider that is enabled, on an object active in the hierarchy.
        internal static bool IsLive(Collider c)
        {
            return !c.mDestroyed && c.mEnabled && c.mGameObject != null && c.mGameObject.activeInHierarchy;
        }

        private static bool IsDead(Collider c)
        {
            bool dead = c.mDestroyed || c.mGameObject == null || c.mGameObject.mDestroyed;
            if (dead)
            {
                c.mRegistered = false;
            }
            return dead;
        }

        internal static Collider[] Overlap(int layerMask, Func<Collider, bool> test)
        {
            List<Collider> found = new List<Collider>();
            for (int i = 0; i < sColliders.Count; i++)
            {
                Collider c = sColliders[i];
                if (IsLive(c) && (layerMask & (1 << c.mGameObject.layer)) != 0 && test(c))
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // The nearest hit over all colliders in the mask.
        internal static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f || !(maxDistance >= 0f))
            {
                return false;
            }
            Collider best = null;
            float bestDistance = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            for (int i = 0; i < sColliders.Count; i++)
            {
                Collider c = sColliders[i];
                if (!IsLive(c) || (layerMask & (1 << c.mGameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.RaycastShape(origin, dir, Mathf.Min(maxDistance, bestDistance), out float distance, out Vector3 normal) && distance < bestDistance)
                {
                    best = c;
                    bestDistance = distance;
                    bestNormal = normal;
                }
            }
            if (best == null)
            {
                return false;
            }
            hit = new RaycastHit(origin + dir * bestDistance, bestNormal, bestDistance, best);
            return true;
        }

        private static long PairKey(Collider a, Collider b)
        {
            int ia = a.GetInstanceID();
            int ib = b.GetInstanceID();
            return ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
        }

        // Run at the start of each frame: trigger colliders that overlap another collider now and didn't last frame get OnTriggerEnter,
        // sent with the other collider to the scripts on both objects. As in Unity, only when one of the two has a Rigidbody.
        private static void Step()
        {
            // Only OnTriggerEnter comes from here, unlike Unity: a pair that stops overlapping
            // just drops out of sTouching, and no OnTriggerExit, OnTriggerStay or collision
            // messages are ever sent.
            sColliders.RemoveAll(IsDead);
            List<Collider> live = new List<Collider>();
            List<Box> boxes = new List<Box>();
            List<bool> bodies = new List<bool>();
            bool anyTrigger = false;
            foreach (Collider c in sColliders)
            {
                if (IsLive(c) && !(c is TerrainCollider) && c.TryGetBox(out Box box))
                {
                    live.Add(c);
                    boxes.Add(box);
                    bodies.Add(c.GetComponentInParent<Rigidbody>() != null);
                    anyTrigger |= c.mIsTrigger;
                }
            }
            if (!anyTrigger && sTouching.Count == 0)
            {
                return;
            }
            HashSet<long> now = new HashSet<long>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].mIsTrigger)
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    if (i == j || ReferenceEquals(live[i].mGameObject, live[j].mGameObject) || !(bodies[i] || bodies[j]) || !boxes[i].Intersects(boxes[j]))
                    {
                        continue;
                    }
                    long key = PairKey(live[i], live[j]);
                    if (now.Add(key) && !sTouching.Contains(key))
                    {
                        entered.Add((live[i], live[j]));
                    }
                }
            }
            sTouching = now;
            foreach ((Collider trigger, Collider other) in entered)
            {
                SendTrigger(trigger, other);
                SendTrigger(other, trigger);
            }
        }

        // Unity sends trigger messages to every script on the object, disabled ones too.
        private static void SendTrigger(Collider self, Collider other)
        {
            if (self.mDestroyed || other.mDestroyed || self.mGameObject == null || !self.mGameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in self.mGameObject.mComponents.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.mDestroyed && mb.mAwoken)
                {
                    Messages.Send(mb, "OnTriggerEnter", other);
                }
            }
        }
    }
}
