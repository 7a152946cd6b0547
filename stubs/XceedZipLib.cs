// Stand-in for the XceedZipLib COM control (Windows only, not served here): it uncompresses
// a password-protected zip holding one entry and gives back that entry's bytes, through SharpZipLib.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace XceedZipLib
{
	public class XceedCompressionClass
	{
		public string EncryptionPassword { get; set; }

		public void Uncompress(ref object source, out object uncompressed, bool endOfData)
		{
			using (ZipInputStream zip = new ZipInputStream(new MemoryStream((byte[])source)))
			using (MemoryStream output = new MemoryStream())
			{
				zip.Password = EncryptionPassword;
				zip.GetNextEntry();
				zip.CopyTo(output);
				uncompressed = output.ToArray();
			}
		}
	}
}
