/*
 * Tests LicenceInfo's licence check against prepared licence files, and the form of the two
 * machine identifiers it reads. Each licence case moves the process's working folder before
 * calling the check. The machine cases assert only the shape of each identifier, not its value.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GetLicenceDetails.Standalone;
using Xunit;

namespace GetLicenceDetails.Tests
{
	// The licence file is read from the working folder: each case runs in a folder of tests/data.
	public class CheckMemberLicenseTests
	{
		/// <summary>
		/// CallerFilePath fills in this source file's path at compile time, so tests/data is found
		/// beside it wherever the runner starts.
		/// </summary>
		private static bool Check(string folder, bool checkMacId, bool checkvolume, out string errorMsg, [CallerFilePath] string here = "")
		{
			Directory.SetCurrentDirectory(Path.Combine(Path.GetDirectoryName(here), "data", folder));
			// The check takes the message by ref, so it is cleared first and the check may fill
			// it.
			errorMsg = null;
			return new LicenceInfo().CheckMemberLicense(checkMacId, checkvolume, ref errorMsg);
		}

		[Fact]
		public void MissingOrEmptyFileIsRefused()
		{
			// An empty folder name resolves to tests/data itself, which is expected to hold no
			// licmgr_MIS.lic.
			Assert.False(Check("", true, true, out string msg));
			Assert.Equal("licmgr_MIS.lic file not exists!", msg);
			// For an empty file only the refusal is asserted, not its message.
			Assert.False(Check("empty", true, true, out msg));
		}

		[Fact]
		public void WrongUserTypeIsRefused()
		{
			Assert.False(Check("usertype", false, false, out string msg));
			Assert.Equal("Invalid user type license file. Please contact administrator.", msg);
		}

		/// <summary>
		/// With either machine check asked, the expired file is expected to be refused as invalid;
		/// only with both off does the expiry message appear.
		/// </summary>
		[Theory]
		[InlineData(true, false, "Invalid license file. Please contact administrator.")]
		[InlineData(false, true, "Invalid license file. Please contact administrator.")]
		[InlineData(false, false, "Member license expired. Please contact administrator.")]
		public void ExpiredLicenceIsRefusedAtEachCheckAsked(bool checkMacId, bool checkvolume, string expected)
		{
			Assert.False(Check("expired", checkMacId, checkvolume, out string msg));
			Assert.Equal(expected, msg);
		}
	}

	public class MachineTests
	{
		[Fact]
		public void MacAddressIsThisMachines()
		{
			// Expects six uppercase hex pairs joined by hyphens, such as 0A-1B-2C-3D-4E-5F.
			Assert.Matches(new Regex("^([0-9A-F]{2}-){5}[0-9A-F]{2}$"), LicenceInfo.GetMacAddress());
		}

		[Fact]
		public void HDDVolumeIsEightHexDigits()
		{
			Assert.Matches(new Regex("^[0-9A-F]{8}$"), LicenceInfo.GetHDDVolume());
		}
	}
}
