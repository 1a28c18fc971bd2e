/*
 * Immutable two-value pair compared by value, so it can serve as a dictionary key or set element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Clipper2Lib;
using OsmSharp;
using VHelper;

        /// <summary>
        /// Tuple-like class for 2 elements
        /// </summary>
        internal sealed class Pair<T0, T1> {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private readonly T0 first;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private readonly T1 second;
            [System.Diagnostics.DebuggerHidden]
            public Pair(T0 first, T1 second) {
                this.first = first;
                this.second = second;
            }
            public T0 GetFirst() => first;
            public T1 GetSecond() => second;
            /// <summary>
            /// The same reference returns true at once; otherwise obj must be a Pair with the same
            /// type arguments, and both elements must match under the default equality comparers,
            /// which treat two nulls as equal.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            public override bool Equals(object obj) => this == obj as Pair<T0, T1> || obj is Pair<T0, T1> && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, ((Pair<T0, T1>)obj).first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, ((Pair<T0, T1>)obj).second);
            /// <summary>
            /// Mixes the two element hashes from the same default comparers Equals uses, so equal
            /// pairs always hash alike; element order matters, so swapped values usually hash
            /// differently.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            public override int GetHashCode() => (-1310371027 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
            /// <summary>
            /// A null element reaches the format as a null argument rather than having ToString
            /// called on it.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            public override string ToString() => string.Format(null, RuntimeGuard.Lookup(1924538461), new object[2]
            {
                 first != null ? first.ToString() :  null,
                 second != null ? second.ToString() :  null
            });
        }
