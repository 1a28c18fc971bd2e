/*
 * Picks a display color and a label for a network element by testing its role in a fixed order:
 * internal transfer, then both ends, then origin. GetColor and GetLabel use the same order, so an
 * element's color and label always match.
 */
using System;
using System.Windows.Media;

internal static class ChangeStyle
{
    internal static Color GetColor(NetworkElement element)
    {
        // The internal-transfer test comes first, so it wins even when Type is Both.
        bool flag = element?.IsInternalTransfer() ?? false;
        Color result;
        if (flag)
        {
            result = Colors.DarkViolet;
        }
        else
        {
            bool flag2 = element?.Type == RoutingEnums.ConnectionEnd.Both;
            if (flag2)
            {
                result = Colors.RoyalBlue;
            }
            else
            {
                // A null element fails every earlier test and also lands on IndianRed, the same as
                // an element that does not accept origins.
                result = (((element != null) ? new bool?(element.AcceptsOrigin()) : null) == true) ? Colors.SeaGreen : Colors.IndianRed;
            }
        }
        return result;
    }

    internal static string GetLabel(NetworkElement element)
    {
        bool flag = element?.IsInternalTransfer() ?? false;
        string result;
        if (flag)
        {
            result = RuntimeGuard.Lookup(1924607330);
        }
        else
        {
            bool flag2 = element?.Type == RoutingEnums.ConnectionEnd.Both;
            if (flag2)
            {
                result = RuntimeGuard.Lookup(1924647470);
            }
            else
            {
                // As in GetColor, a null element falls through to the last label.
                result = (((element != null) ? new bool?(element.AcceptsOrigin()) : null) == true) ? RuntimeGuard.Lookup(1924647441) : RuntimeGuard.Lookup(1924629912);
            }
        }
        return result;
    }
}
