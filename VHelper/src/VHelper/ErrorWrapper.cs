/*
 * Grouping key of run errors: wraps one value and compares equal when the values do, so records
 * with the same value fall into one group.
 */
using System;
using System.Collections.Generic;

namespace VHelper
{
    internal sealed class ErrorWrapper<T> : IEquatable<ErrorWrapper<T>>
    {
        private readonly T value;

        public ErrorWrapper(T value)
        {
            this.value = value;
        }

        public T Value => value;

        public bool Equals(ErrorWrapper<T> other)
        {
            return other != null && EqualityComparer<T>.Default.Equals(value, other.value);
        }

        public override bool Equals(object obj) => Equals(obj as ErrorWrapper<T>);

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(value);
    }
}
