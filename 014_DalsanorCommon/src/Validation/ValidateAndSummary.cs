/*
 * Builds a tree of validation or summary messages for an object graph. The object first writes its
 * own messages into a fresh TreeList. Unless it sets SelfCanceled, each public property value that
 * implements the same interface, directly or as an array element, is then processed the same way
 * and its tree added to the result. IsValid reduces the tree to a single flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsanor.Common.Collections.Generic;
using System.Reflection;

namespace Dalsanor.Common.Validation
{
    public static class ValidateAndSummary
    {
        public static bool IsValid(IValidatable inObject, bool validateMembers)
        {
            return Validate(inObject, validateMembers).EmptyListInAllTree;
        }

        public static TreeList<string> Validate(IValidatable inObject, bool validateMembers)
        {
            TreeList<string> result = new TreeList<string>();
            ReportArgs args = new ReportArgs();
            // SelfCanceled is read only after the object's own Validate has run, so that call
            // decides whether members are visited.
            inObject.Validate(result, args);
            if (validateMembers && !args.SelfCanceled)
            {
                // Nested members always recurse with validateMembers true, so the flag only
                // matters at the top level.
                IValidatable[] members = PropertiesGetter.GetProperties<IValidatable>(inObject);
                if(members != null)
                    foreach (IValidatable member in members)
                        result.Add(Validate(member, true));
            }
            return result;
        }

        public static TreeList<string> Summary(ISummarizable inObject, bool summMembers)
        {
            TreeList<string> result = new TreeList<string>();
            ReportArgs args = new ReportArgs();
            inObject.Summary(result, args);
            if (summMembers && !args.SelfCanceled)
            {
                ISummarizable[] members = PropertiesGetter.GetProperties<ISummarizable>(inObject);
                if (members != null)
                    foreach (ISummarizable member in members)
                        result.Add(Summary(member, true));
            }
            return result;
        }
    }

    static class PropertiesGetter
    {
        /// <summary>
        /// Casts the collected values, which the untyped overload has already checked to be
        /// assignable to T.
        /// </summary>
        public static T[] GetProperties<T>(object inObject)
        {
            List<T> result = new List<T>();
            foreach (object obj in GetProperties(inObject, typeof(T)))
                result.Add((T)obj);
            return result.ToArray();
        }

        /// <summary>
        /// Reflects over the runtime type's public properties. Array-typed properties contribute
        /// their non-null elements that are assignable to inType. A property whose declared type is
        /// assignable contributes its non-null value.
        /// </summary>
        public static object[] GetProperties(object inObject, Type inType)
        {
            List<object> result = new List<object>();
            foreach(PropertyInfo propinfo in inObject.GetType().GetProperties())
            {
                Type proptype = propinfo.PropertyType;
                if (proptype.IsArray)
                {
                    Array array = (Array)propinfo.GetValue(inObject, null);
                    if (array != null)
                    {
                        foreach (object obj in array)
                            if (obj != null)
                                if (inType.IsAssignableFrom(obj.GetType()))
                                    result.Add(obj);
                    }
                }
                if (inType.IsAssignableFrom(proptype))
                {
                    object value = propinfo.GetValue(inObject, null);
                    if (value != null)
                        result.Add(value);
                }
            }
            return result.ToArray();
        }
    }
}
