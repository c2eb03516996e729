/*
 * Counts live instances per type in one static dictionary shared by all instances. The constructor
 * increments the entry for the instance's runtime type and for each of its base types, and the
 * finalizer decrements the same entries. For example, if B derives from A and A derives from
 * ReferenceCounter, creating a B increments B, A, ReferenceCounter and object. GetCount reports 0
 * for a type that has never been counted.
 */
using System;
using System.Collections.Generic;

namespace Assets.framework.core.utils 
{
    public class ReferenceCounter
    {
        private static readonly Dictionary<Type, int> _references = (new Dictionary<Type, int> ());
        private readonly Type _type;

        public ReferenceCounter ()
        {
            // GetType returns the runtime subclass, so a derived instance is counted under its own
            // type and not under ReferenceCounter.
            this._type = this.GetType ();
            if (!ReferenceCounter._references.ContainsKey (this._type)) {
                ReferenceCounter._references.Add (this._type, 0);
            }
            ReferenceCounter._references [this._type] = ReferenceCounter._references [this._type] + 1;
            foreach (Type type in this.GetBaseTypes (this._type)) {
                if (!ReferenceCounter._references.ContainsKey (type)) {
                    ReferenceCounter._references.Add (type, 0);
                }
                ReferenceCounter._references [type] = ReferenceCounter._references [type] + 1;
            }
        }

        public static int GetCount (Type type)
        {
            if (!ReferenceCounter._references.ContainsKey (type)) {
                return 0;
            }
            return ReferenceCounter._references [type];
        }

        private IEnumerable<Type> GetBaseTypes (Type type)
        {
            Type baseType = type.BaseType;
            while (baseType != null) {
                yield return baseType;
                baseType = baseType.BaseType;
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance, so counts fall some time
        /// after the last reference is dropped, not at that moment.
        /// </summary>
        ~ReferenceCounter ()
        {
            ReferenceCounter._references [this._type] = ReferenceCounter._references [this._type] - 1;
            foreach (Type type in this.GetBaseTypes (this._type)) {
                ReferenceCounter._references [type] = ReferenceCounter._references [type] - 1;
            }
        }
    }
}
