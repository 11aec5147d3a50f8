/*
 * Each test works with a fresh temp path that starts out missing. It writes and reads the file
 * only through IniProcess, and TearDown removes the file.
 */
using System.IO;
using NUnit.Framework;

namespace OMS_AutoUpdate.Tests
{
	/// <summary>
	/// 버전 비교가 기대는 버전 파일(INI) 규칙: 프로그램처럼 IniProcess 를 통해 읽고 쓴다.
	/// </summary>
	[TestFixture]
	public class IniProcessTests
	{
		private string versionFile;
		private IniProcess ini = new IniProcess();

		[SetUp]
		public void SetUp()
		{
			versionFile = Path.GetTempFileName();
			// GetTempFileName creates an empty file, so deleting it gives the case where the file
			// is missing.
			File.Delete(versionFile);
		}

		[TearDown]
		public void TearDown()
		{
			File.Delete(versionFile);
		}

		[Test]
		public void MissingFileSectionOrKeyReadsEmpty()
		{
			Assert.AreEqual("", ini.IniReadValue("Version", "OMS_Client.exe", versionFile));

			// OMS_Client.exe exists only under another section, so reading it under Version must
			// give an empty string.
			File.WriteAllText(versionFile, "[VersionAutoUpdate]\nOMS_Client.exe=1.0.0\n[Version]\nNotice.txt=1\n");
			Assert.AreEqual("", ini.IniReadValue("VersionAutoSelfUpdate", "OMS_Client.exe", versionFile));
			Assert.AreEqual("", ini.IniReadValue("Version", "OMS_Client.exe", versionFile));
			Assert.AreEqual("1", ini.IniReadValue("Version", "Notice.txt", versionFile));
		}

		[Test]
		public void WriteAddsSectionAndKeyThenReplacesValueKeepingOtherLines()
		{
			ini.IniWriteValue("Version", "OMS_Client.exe", "1.0.1", versionFile);
			Assert.AreEqual("1.0.1", ini.IniReadValue("Version", "OMS_Client.exe", versionFile));

			ini.IniWriteValue("VersionAutoSelfUpdate", "OMS_Client.exe", "7", versionFile);
			ini.IniWriteValue("Version", "Notice.txt", "2", versionFile);
			ini.IniWriteValue("Version", "OMS_Client.exe", "1.0.2", versionFile);

			// Version is created first. Notice.txt is inserted after Version's last value line,
			// before the next section header. Replacing a value keeps the line in its place.
			Assert.AreEqual(new string[] {
				"[Version]", "OMS_Client.exe=1.0.2", "Notice.txt=2",
				"[VersionAutoSelfUpdate]", "OMS_Client.exe=7" }, File.ReadAllLines(versionFile));
		}
	}
}
