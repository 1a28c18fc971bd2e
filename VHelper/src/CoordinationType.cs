/*
 * How a signal timing plan's offset is referenced; VeloPLUS.NET compares it with the node's
 * offset-reference code (absolut 3, daily 1, vlschw 0).
 */
internal enum CoordinationType
{
    absolut,
    daily,
    vlschw
}
