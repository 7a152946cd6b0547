/*
 * Checks a local licence file against this machine. The file's bytes are decrypted and
 * decompressed, split on '@' into a LicMgrInfo, then tested in order: user type, optionally the
 * MAC address and the C: volume serial, and finally the expiry date. CheckMemberLicense is the
 * entry point, and the other methods serve it. A check that gets past the user type stores the
 * licence's maximum user count in m_nMaxUsers, and the expiry step stores the parsed date in
 * m_dtExpiry.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using XceedZipLib;
using System.IO;


namespace GetLicenceDetails.Standalone
{
	/// <summary>
	/// The fields are laid out in declaration order with no padding, and each string is held as a
	/// fixed-length inline character buffer when marshalled.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	public class LicMgrInfo
	{  
		public string MacAddr
		{
			get
			{
				return pMacAddr;
			}
			set
			{
				pMacAddr = value;
			}
		}
		public string HDDSerial
		{
			get
			{
				return pHDDSerial;
			}
			set
			{
				pHDDSerial = value;
			}
		}
		public string ExpiryDate
		{
			get
			{
				return pExpiryDate;
			}
			set
			{
				pExpiryDate = value;
			}
		}
		public short MaxUsers
		{
			get
			{
				return nMaxUsers;
			}
			set
			{
				nMaxUsers = value;
			}
		}
		public short UserType
		{
			get
			{
				return nUserType;
			}
			set
			{
				nUserType = value;
			}
		}

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=20)]
		private string pMacAddr = string.Empty;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=20)]
		private string pHDDSerial = string.Empty;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
		private string pExpiryDate = string.Empty;
		/// <summary>
		/// A value of -1 means no value was parsed. A UserType of -1 never equals 100, so it fails
		/// the user type check.
		/// </summary>
		private short nMaxUsers = -1;
		private short nUserType = -1;
	}

    public class LicenceInfo
    {
        /// <summary>
        /// APPTYPE_CHARTADMIN_USER takes the implicit value 101, and only 100 is accepted.
        /// </summary>
        private enum APP_USER_TYPE
        {
            APPTYPE_MIS_USER = 100,
            APPTYPE_CHARTADMIN_USER
        }
        /// <summary>
        /// This relative name is resolved against the process's current working directory, not the
        /// assembly's folder.
        /// </summary>
        private const string LIC_FILE_NAME = "licmgr_MIS.lic";
        /// <summary>
        /// This stays 1 unless a check reaches the user-count step, which overwrites it with the
        /// licence value.
        /// </summary>
        int m_nMaxUsers = 1;
        DateTime m_dtExpiry;

        /// <summary>
        /// Returns true only when every enabled check passes. Each failure after the file-existence
        /// test returns false at once, so later checks are skipped.
        /// </summary>
        public Boolean CheckMemberLicense(Boolean checkMacId,Boolean checkvolume,ref string ErrorMsg )
        {

            if(File.Exists(LIC_FILE_NAME) == false) //no license file. so dont allow
            {
                ErrorMsg = "licmgr_MIS.lic file not exists!";
                return false;
            }

            FileStream fs = new FileStream(LIC_FILE_NAME, FileMode.Open,FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            int nLen = (int)fs.Length;
            if(nLen <= 0)
                return false;

            byte[] data = new byte[nLen];
            data = br.ReadBytes(nLen);
            br.Close();
            fs.Close();
            LicMgrInfo classMgrInfo = null;

            classMgrInfo = UnCompressLicenseData(data);
            if(classMgrInfo == null)
            {
                ErrorMsg = "Error in reading license data.";
                return false;
            }

            // The license must carry user type 100 (APPTYPE_MIS_USER).
            if(classMgrInfo.UserType != (int)APP_USER_TYPE.APPTYPE_MIS_USER)
            {
                ErrorMsg = "Invalid user type license file. Please contact administrator.";
                return false;
            }
            m_nMaxUsers = classMgrInfo.MaxUsers;
            if(checkMacId == true)
            {
                String CurrentMacAddr = GetMacAddress();
                String LicMacAddr = classMgrInfo.MacAddr;

                // Both values are uppercased so hex letters match case-insensitively. The licence
                // must store the MAC with dashes, as GetMacAddress does.
                LicMacAddr = LicMacAddr.ToUpper();
                CurrentMacAddr = CurrentMacAddr.ToUpper();

                if(LicMacAddr != CurrentMacAddr)
                {
                    ErrorMsg = "Invalid license file. Please contact administrator.";
                    return false;
                }
            }
            if(checkvolume == true)
            {
                string strCurrVol = GetHDDVolume();
                string strLicHDDSerial = classMgrInfo.HDDSerial;

                // GetHDDVolume strips the dash from the serial, so the licence value must be
                // stored without it too.
                strCurrVol = strCurrVol.ToUpper();
                strLicHDDSerial = strLicHDDSerial.ToUpper();
                if(strLicHDDSerial != strCurrVol)
                {
                    ErrorMsg = "Invalid license file. Please contact administrator.";
                    return false;				
                }
            }
            string strExp = classMgrInfo.ExpiryDate;
            // The stored date has three ':'-separated fields, and the first two are swapped before
            // parsing. For example, fields a:b:c become "b/a/c 23:59:59", which is parsed with the
            // current culture's date rules.
            string[] arr = strExp.Split(new char[] {':'});
            string strDate = arr[1] + "/" + arr[0] + "/" + arr[2] + " 23:59:59";

            m_dtExpiry = Convert.ToDateTime(strDate);
            DateTime dtCurrTime = DateTime.Now;
            // The licence stays valid through the last second of its expiry day.
            if(dtCurrTime >=  m_dtExpiry)
            {
                ErrorMsg = "Member license expired. Please contact administrator.";
                return false;
            }	
            return true;
        }
		
        /// <summary>
        /// Takes the MAC of the first IP-enabled adapter in WMI enumeration order, with colons
        /// turned into dashes. It returns an empty string if no adapter is IP-enabled.
        /// </summary>
        public static string GetMacAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string macAddress = String.Empty;
            foreach(ManagementObject mo in moc)
            {
                if(macAddress == String.Empty)
                {
                    // Once a MAC is found, later adapters are skipped, but every object is still
                    // disposed.
                    if((bool)mo["IPEnabled"] == true) macAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            macAddress = macAddress.Replace(':', '-');
            return macAddress;
        }	
        /// <summary>
        /// The volume serial is the last space-separated token of the trimmed "vol c:" output. The
        /// dash inside it is removed.
        /// </summary>
        public static string GetHDDVolume()
        {
            string vol="";
            string result = RunSysCommand("vol c:");
            result = result.Trim();
            vol = result.Substring(result.LastIndexOf(" ")).Trim();
            vol = vol.Replace("-","");
            return vol;
        }
        /// <summary>
        /// Runs the command through cmd /c and returns everything it writes to standard output.
        /// ReadToEnd blocks until the output stream closes. Any exception yields an empty string.
        /// </summary>
        private static string RunSysCommand(string cmdText)
        {
            try 
            {
                ProcessStartInfo si = new ProcessStartInfo("cmd","/c " + cmdText);
                si.RedirectStandardOutput = true;
                si.UseShellExecute = false;
                si.CreateNoWindow = true;
			
                Process proc = new Process();
                proc.StartInfo = si;
                proc.Start();
                string s = proc.StandardOutput.ReadToEnd();
                return s;
            } 
            catch(Exception) 
            {
                return "";
            }
        }	
	
        /// <summary>
        /// The decoded text is ASCII with '@'-separated fields in this order: MAC, volume serial,
        /// expiry, max users, user type. Fields beyond the fifth are ignored. Convert.ToInt16
        /// throws if either numeric field is not a valid short.
        /// </summary>
        private LicMgrInfo UnCompressLicenseData(byte[] data)
        {	
            XceedCompressionClass objZip = new XceedCompressionClass();

            objZip.EncryptionPassword = "LICENSE_ENCRYPTION_PASSWORD";
            byte[] source = null;
            object objsource = null;
            object objdata = data;

            objZip.Uncompress(ref objdata,out objsource,true);
            if(objsource != null)
                source = (byte[])objsource;

            LicMgrInfo classLic = new LicMgrInfo();

            string line = Encoding.ASCII.GetString(source);
            string[] nums = line.Split(new char[] {'@'});
            classLic.MacAddr = nums[0];
            classLic.HDDSerial = nums[1];
            classLic.ExpiryDate = nums[2];
            classLic.MaxUsers = Convert.ToInt16(nums[3].ToString());
            classLic.UserType = Convert.ToInt16(nums[4].ToString());

            return classLic;
        }		
    }
}
