/*
 * An exception that carries the id of the object being reset and a free-text reason; the
 * constructor does not set a base message.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class ResetException : Exception
    {
        public string Reason;

        private long mResetedObjectId;
        public long ResetedObjectId { get { return mResetedObjectId; } }
        public ResetException(long id, string reason)
        {
            mResetedObjectId = id;
            Reason = reason;
        }
    }
}
