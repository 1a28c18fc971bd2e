/*
 * The reading mode NetworkLoader hands to LoadNetworkFile: Vissim when LoadNetwork reads a network
 * file, Trafficframe when LoadInpNetwork does.
 */
internal enum LoadMode
{
    Vissim,
    Trafficframe
}
