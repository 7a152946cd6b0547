/*
 * Prints this machine's MAC address and C: volume serial, then checks the licence against both.
 */
using System;
using GetLicenceDetails.Standalone;

string msg = "";
Console.WriteLine("MAC address: " + LicenceInfo.GetMacAddress());
Console.WriteLine("Volume C: serial: " + LicenceInfo.GetHDDVolume());
Console.WriteLine("Licence accepted: " + new LicenceInfo().CheckMemberLicense(true, true, ref msg) + " " + msg);
