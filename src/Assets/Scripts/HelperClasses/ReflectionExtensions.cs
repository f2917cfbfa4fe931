/*
 * Collects a type's fields across its whole inheritance chain, including fields that GetFields
 * alone would not return from base classes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

namespace Assets.Scripts.HelperClasses
{
    public static class ReflectionExtensions
    {
        public static List<FieldInfo> GetAllFields(this Type type, BindingFlags flags)
        {
            if (type == typeof(object))
            {
                return new List<FieldInfo>();
            }

            // Recurses to object first and then appends only the fields each level declares, so
            // base-class fields come first: for C : B, the result is B's fields followed by C's.
            List<FieldInfo> fields = GetAllFields(type.BaseType, flags);
            fields.AddRange(type.GetFields(flags | BindingFlags.DeclaredOnly));
            return fields;
        }
    }
}
