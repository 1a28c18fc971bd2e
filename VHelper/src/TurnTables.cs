/*
 * Builds fixed direction lookup tables once, in the static constructor, before the class is first
 * used. Four TurnRecord entries each relate a primary direction key to seven other keys.
 * DirectionVectors maps four further keys to axis-aligned unit vectors. TurnMovesByApproach maps
 * each of those four keys, and then each record's primary key, to one or two vector keys. Every
 * key is a string from the runtime lookup, so the tables hold together only if those strings are
 * consistent.
 */
using System.Collections.Generic;
using System.Windows;

internal static class TurnTables
{
    private static readonly TurnRecord[] TurnRecords;
    private static readonly TurnKind[] TurnKinds;
    private static readonly Dictionary<string, Vector> DirectionVectors;
    private static readonly Dictionary<string, Dictionary<string, string[]>> TurnMovesByApproach;

    /// <summary>
    /// An exception from any lookup here makes the type initializer fail, and every later use of
    /// the class then throws TypeInitializationException.
    /// </summary>
    static TurnTables()
    {
        // Primary and Opposite always come from the same four-key set, and the records pair up:
        // the first two name each other as opposite, and so do the last two. Left, Right,
        // Secondary, Tertiary, Back and Reverse always use the four keys of DirectionVectors.
        TurnRecords = new[]
        {
            new TurnRecord
            {
                PrimaryDirection = RuntimeGuard.Lookup(1924558730),
                SecondaryDirection = RuntimeGuard.Lookup(1924536657),
                TertiaryDirection = RuntimeGuard.Lookup(1924536650),
                OppositeDirection = RuntimeGuard.Lookup(1924558720),
                LeftDirection = RuntimeGuard.Lookup(1924536664),
                RightDirection = RuntimeGuard.Lookup(1924536643),
                BackDirection = RuntimeGuard.Lookup(1924536650),
                ReverseDirection = RuntimeGuard.Lookup(1924536657)
            },
            new TurnRecord
            {
                PrimaryDirection = RuntimeGuard.Lookup(1924558720),
                SecondaryDirection = RuntimeGuard.Lookup(1924536657),
                TertiaryDirection = RuntimeGuard.Lookup(1924536664),
                OppositeDirection = RuntimeGuard.Lookup(1924558730),
                LeftDirection = RuntimeGuard.Lookup(1924536650),
                RightDirection = RuntimeGuard.Lookup(1924536643),
                BackDirection = RuntimeGuard.Lookup(1924536664),
                ReverseDirection = RuntimeGuard.Lookup(1924536657)
            },
            new TurnRecord
            {
                PrimaryDirection = RuntimeGuard.Lookup(1924601955),
                SecondaryDirection = RuntimeGuard.Lookup(1924536643),
                TertiaryDirection = RuntimeGuard.Lookup(1924536650),
                OppositeDirection = RuntimeGuard.Lookup(1924558844),
                LeftDirection = RuntimeGuard.Lookup(1924536664),
                RightDirection = RuntimeGuard.Lookup(1924536657),
                BackDirection = RuntimeGuard.Lookup(1924536650),
                ReverseDirection = RuntimeGuard.Lookup(1924536643)
            },
            new TurnRecord
            {
                PrimaryDirection = RuntimeGuard.Lookup(1924558844),
                SecondaryDirection = RuntimeGuard.Lookup(1924536664),
                TertiaryDirection = RuntimeGuard.Lookup(1924536643),
                OppositeDirection = RuntimeGuard.Lookup(1924601955),
                LeftDirection = RuntimeGuard.Lookup(1924536650),
                RightDirection = RuntimeGuard.Lookup(1924536657),
                BackDirection = RuntimeGuard.Lookup(1924536664),
                ReverseDirection = RuntimeGuard.Lookup(1924536643)
            }
        };

        // Holds both enum values in declaration order, Direct then Alternate.
        TurnKinds = new[] { TurnKind.Direct, TurnKind.Alternate };

        // Index initializers assign through the indexer, so two lookups that return the same
        // string would silently overwrite an entry instead of throwing; the four keys must be
        // distinct. Each vector is unit length along an axis, so it can be used as a direction
        // without normalizing.
        DirectionVectors = new Dictionary<string, Vector>
        {
            [RuntimeGuard.Lookup(1924536657)] = new Vector(0d, 1d),
            [RuntimeGuard.Lookup(1924536643)] = new Vector(0d, -1d),
            [RuntimeGuard.Lookup(1924536664)] = new Vector(1d, 0d),
            [RuntimeGuard.Lookup(1924536650)] = new Vector(-1d, 0d)
        };

        // The outer keys are the four DirectionVectors keys, and each inner dictionary covers the
        // four record primary keys. Read in the order written, the arrays of each inner dictionary
        // form a chain: every two-entry array starts with the last entry of the array before it.
        // No inner value ever names the key whose vector is the negation of the outer key's
        // vector.
        TurnMovesByApproach = new Dictionary<string, Dictionary<string, string[]>>
        {
            [RuntimeGuard.Lookup(1924536657)] = new Dictionary<string, string[]>
            {
                [RuntimeGuard.Lookup(1924601955)] = new[] { RuntimeGuard.Lookup(1924536650) },
                [RuntimeGuard.Lookup(1924558730)] = new[] { RuntimeGuard.Lookup(1924536650), RuntimeGuard.Lookup(1924536657) },
                [RuntimeGuard.Lookup(1924558720)] = new[] { RuntimeGuard.Lookup(1924536657), RuntimeGuard.Lookup(1924536664) },
                [RuntimeGuard.Lookup(1924558844)] = new[] { RuntimeGuard.Lookup(1924536664) }
            },
            [RuntimeGuard.Lookup(1924536650)] = new Dictionary<string, string[]>
            {
                [RuntimeGuard.Lookup(1924558844)] = new[] { RuntimeGuard.Lookup(1924536643) },
                [RuntimeGuard.Lookup(1924601955)] = new[] { RuntimeGuard.Lookup(1924536643), RuntimeGuard.Lookup(1924536650) },
                [RuntimeGuard.Lookup(1924558730)] = new[] { RuntimeGuard.Lookup(1924536650), RuntimeGuard.Lookup(1924536657) },
                [RuntimeGuard.Lookup(1924558720)] = new[] { RuntimeGuard.Lookup(1924536657) }
            },
            [RuntimeGuard.Lookup(1924536643)] = new Dictionary<string, string[]>
            {
                [RuntimeGuard.Lookup(1924558720)] = new[] { RuntimeGuard.Lookup(1924536664) },
                [RuntimeGuard.Lookup(1924558844)] = new[] { RuntimeGuard.Lookup(1924536664), RuntimeGuard.Lookup(1924536643) },
                [RuntimeGuard.Lookup(1924601955)] = new[] { RuntimeGuard.Lookup(1924536643), RuntimeGuard.Lookup(1924536650) },
                [RuntimeGuard.Lookup(1924558730)] = new[] { RuntimeGuard.Lookup(1924536650) }
            },
            [RuntimeGuard.Lookup(1924536664)] = new Dictionary<string, string[]>
            {
                [RuntimeGuard.Lookup(1924558730)] = new[] { RuntimeGuard.Lookup(1924536657) },
                [RuntimeGuard.Lookup(1924558720)] = new[] { RuntimeGuard.Lookup(1924536657), RuntimeGuard.Lookup(1924536664) },
                [RuntimeGuard.Lookup(1924558844)] = new[] { RuntimeGuard.Lookup(1924536664), RuntimeGuard.Lookup(1924536643) },
                [RuntimeGuard.Lookup(1924601955)] = new[] { RuntimeGuard.Lookup(1924536643) }
            }
        };
    }

    /// <summary>
    /// Mutable holder for the eight direction keys of one record; instances are created only in the
    /// static constructor.
    /// </summary>
    private sealed class TurnRecord
    {
        internal string PrimaryDirection;
        internal string SecondaryDirection;
        internal string TertiaryDirection;
        internal string OppositeDirection;
        internal string LeftDirection;
        internal string RightDirection;
        internal string BackDirection;
        internal string ReverseDirection;
    }

    /// <summary>
    /// The explicit values 0 and 1 keep the numeric mapping fixed even if the members are
    /// reordered.
    /// </summary>
    private enum TurnKind
    {
        Direct = 0,
        Alternate = 1
    }
}
