/*
 * Event payload holding one Guid, fixed at construction; BaseEventData is built with a null event
 * system.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class GuidEventData : BaseEventData
    {
        private Guid mGuidId;
        public Guid GuidId
        {
            get { return mGuidId; }
        }

        public GuidEventData(Guid id) : base(null)
        {
            mGuidId = id;
        }
    }
}
