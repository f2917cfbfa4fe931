// Stand-in for UnityEngine.AnimatorStateInfo: a snapshot of the state an Animator layer is playing.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Internal here so code in this assembly can fill the snapshot; Unity keeps these fields
        /// private behind the getters.
        /// </summary>
        internal int mShortNameHash;
        internal int mFullPathHash;
        internal int mTagHash;
        internal float mNormalizedTime;
        internal float mLength;
        internal float mSpeed;
        internal bool mLoop;

        public int shortNameHash
        {
            get { return mShortNameHash; }
        }

        public int fullPathHash
        {
            get { return mFullPathHash; }
        }

        public int tagHash
        {
            get { return mTagHash; }
        }

        public float normalizedTime
        {
            get { return mNormalizedTime; }
        }

        public float length
        {
            get { return mLength; }
        }

        public float speed
        {
            get { return mSpeed; }
        }

        public bool loop
        {
            get { return mLoop; }
        }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == mShortNameHash || hash == mFullPathHash;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == mTagHash;
        }
    }
}
