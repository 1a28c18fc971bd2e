// Runs the licence-server stand-in at the address given (default: the LicenseServerUrl setting's
// http://127.0.0.1:8765/) until the process is stopped.
using System;
using System.Threading;
using LicenseServer;

string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
using (new LicenseServerStandIn(address))
{
    Console.WriteLine("Licence-server stand-in refusing every request at " + address + " (Ctrl+C stops it).");
    Thread.Sleep(Timeout.Infinite);
}
