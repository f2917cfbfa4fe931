/*
 * Restricts an enum field's inspector choices to a subrange of its values. The constructor stores
 * the enum type, an inclusive value range, and two settings for a property drawer. The first call
 * to GetNameList or GetValueList filters the enum once and caches matching name and value arrays.
 * Those arrays share the same order.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class RestrictedEnumAttribute : PropertyAttribute
    {
        public readonly Type EnumType;
        /// <summary>
        /// Inclusive bounds on the underlying enum values that are offered.
        /// </summary>
        private int mStartRange;
        private int mEndRange;
        public readonly string DepedencyVariable;
        public readonly bool DrawBoolValue;

        private string[] mCachedNames;
        private int[] mCachedValues;

        public RestrictedEnumAttribute(Type enumType, int startRange, int endRange, string depedencyVariable = null, bool drawBool = true)
        {
            EnumType = enumType;
            mStartRange = startRange;
            mEndRange = endRange;
            DepedencyVariable = depedencyVariable;
            DrawBoolValue = drawBool;
        }

        private void EnsureInitialized()
        {
            if (mCachedNames == null || mCachedValues == null)
            {
                // Enum.GetNames and Enum.GetValues list members in the same order, which keeps
                // names[i] and values[i] paired.
                string[] names = Enum.GetNames(EnumType);
                Array values = Enum.GetValues(EnumType);

                List<string> list = new List<string>();
                List<int> valueList = new List<int>();
                for (int i = 0; i < names.Length; i++)
                {
                    // Unboxing to int requires an int-backed enum; any other underlying type
                    // throws InvalidCastException.
                    int val = (int)values.GetValue(i);
                    // && binds tighter than ||, so 0 is always kept: for {None=0, A=1, B=5, C=12}
                    // with range 1–10, the lists are None, A and B.
                    if (val >= mStartRange && val <= mEndRange || val == 0)
                    {
                        list.Add(names[i]);
                        valueList.Add(val);
                    }
                }

                mCachedNames = list.ToArray();
                mCachedValues = valueList.ToArray();
            }
        }

        public string[] GetNameList()
        {
            EnsureInitialized();
            return mCachedNames;
        }

        public int[] GetValueList()
        {
            EnsureInitialized();
            return mCachedValues;
        }
    }
}
