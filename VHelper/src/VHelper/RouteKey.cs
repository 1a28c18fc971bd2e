/*
 * Identifies a route by zone type, decision number and route number in a small immutable value
 * type used for equality, hashing, sorting and text labels. A key comes from the constructor, from
 * a RouteChoice through Of, or from a label through TryParseDemandSource. DemandSource prints the
 * label form that the parser reads back. ToString prints only decision and route, joined by a
 * slash. Equality, hashing and ordering all use the same three fields.
 */
namespace VHelper
{
    using System;
    using System.Globalization;

    public readonly struct RouteKey : IEquatable<RouteKey>, IComparable<RouteKey>
    {
        private readonly RoutingEnums.ZoneType type;
        private readonly long decision;
        private readonly long route;
        public RouteKey(RoutingEnums.ZoneType type, long decision, long route)
        {
            this.type = type;
            this.decision = decision;
            this.route = route;
        }

        /// <summary>
        /// Copies the choice's three values at call time, so later changes to the choice don't
        /// reach the key.
        /// </summary>
        public static RouteKey Of(RouteChoice route)
        {
            return new RouteKey(route.RoutingType, route.RouteDecisionID, route.ID);
        }

        public RoutingEnums.ZoneType Type
        {
            get
            {
                return this.type;
            }
        }

        public long Decision
        {
            get
            {
                return this.decision;
            }
        }

        public long Route
        {
            get
            {
                return this.route;
            }
        }

        /// <summary>
        /// Leaves out the zone type, so Partial and Static keys with the same numbers print alike,
        /// for example "12/3". This text does not parse back: TryParseDemandSource keeps "3" after
        /// the slash and returns false.
        /// </summary>
        public override string ToString()
        {
            return this.Decision.ToString(CultureInfo.InvariantCulture) + "/" + this.Route.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Partial prints as P and every other type as S, so any type but Partial parses back as
        /// Static. Partial, decision 12, route 3 gives "P12.3". A negative number prints with a
        /// minus sign, and the parser rejects it because it allows no sign.
        /// </summary>
        public string DemandSource
        {
            get
            {
                return (this.Type == RoutingEnums.ZoneType.Partial ? "P" : "S") + this.Decision.ToString(CultureInfo.InvariantCulture) + "." + this.Route.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static bool TryParseDemandSource(string source, out RouteKey key)
        {
            // Set first so that every false return leaves default(RouteKey), with decision and
            // route zero.
            key = default(RouteKey);

            if (string.IsNullOrWhiteSpace(source))
            {
                return false;
            }

            string candidate = source.Trim();
            // Cuts the text at a two-space, double-slash, space marker before the slash search, so
            // a slash in the trailing text is never taken as the prefix separator. "S4.7  // note"
            // becomes "S4.7".
            int commentIndex = candidate.IndexOf("  // ", StringComparison.Ordinal);
            if (commentIndex >= 0)
            {
                candidate = candidate.Substring(0, commentIndex);
            }

            // Keeps only the text after the last slash, so "abc/P2.5" parses as P2.5.
            int slashIndex = candidate.LastIndexOf('/');
            if (slashIndex >= 0)
            {
                candidate = candidate.Substring(slashIndex + 1);
            }

            // The S or P form needs more than one character and exactly one dot. NumberStyles.None
            // rejects signs, spaces and separators, so "S 4.7" and "S4.7.1" fail. "P2.5" gives
            // Partial, decision 2, route 5.
            if (candidate.Length > 1 && (candidate[0] == 'S' || candidate[0] == 'P'))
            {
                string[] dynamicParts = candidate.Substring(1).Split('.');
                if (dynamicParts.Length != 2
                    || !long.TryParse(dynamicParts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long dynamicDecision)
                    || !long.TryParse(dynamicParts[1], NumberStyles.None, CultureInfo.InvariantCulture, out long dynamicRoute))
                {
                    return false;
                }

                key = new RouteKey(candidate[0] == 'P' ? RoutingEnums.ZoneType.Partial : RoutingEnums.ZoneType.Static, dynamicDecision, dynamicRoute);
                return true;
            }

            // Any other text must be two unsigned numbers joined by one dash, and is always read
            // as Static. "12-3" gives Static, decision 12, route 3. "-12-3" splits into three
            // parts and fails, and a number above long.MaxValue fails TryParse.
            string[] parts = candidate.Split('-');
            if (parts.Length != 2
                || !long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long decision)
                || !long.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out long route))
            {
                return false;
            }

            key = new RouteKey(RoutingEnums.ZoneType.Static, decision, route);
            return true;
        }

        public bool Equals(RouteKey other)
        {
            return this.Type == other.Type && this.Decision == other.Decision && this.Route == other.Route;
        }

        public override bool Equals(object obj)
        {
            return obj is RouteKey other && this.Equals(other);
        }

        /// <summary>
        /// Mixes decision, route and type by multiplying by 397 and XOR-ing. The unchecked block
        /// lets the products wrap instead of throwing. Casting the type to byte keeps only its low
        /// eight bits, and equal keys still always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = this.Decision.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Route.GetHashCode();
                return (hashCode * 397) ^ (byte)this.Type;
            }
        }

        /// <summary>
        /// Orders by the type's underlying value, then decision, then route. These are the fields
        /// Equals uses, so the result is 0 exactly when Equals is true.
        /// </summary>
        public int CompareTo(RouteKey other)
        {
            int result = this.Type.CompareTo(other.Type);
            if (result != 0)
            {
                return result;
            }

            result = this.Decision.CompareTo(other.Decision);
            if (result != 0)
            {
                return result;
            }

            return this.Route.CompareTo(other.Route);
        }

        public static bool operator ==(RouteKey left, RouteKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RouteKey left, RouteKey right)
        {
            return !left.Equals(right);
        }
    }
}
