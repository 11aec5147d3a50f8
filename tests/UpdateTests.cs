/*
 * Runs the built updater from end to end against the local service and checks the results against
 * the tables read from Versions.xml. Each test uses its own Updater folder and version file. One
 * test updates files and starts programs, one watches the progress percentages, and one triggers
 * self-update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace OMS_AutoUpdate.Tests
{
	/// <summary>
	/// 만들어진 프로그램을 웹 서비스 대체물(stubs/)에 대고 끝까지 실행한다.
	/// </summary>
	[TestFixture]
	public class UpdateTests
	{
		[Test]
		public void UpdatesOmsAndSelfUpdaterFilesThenStartsOms()
		{
			// The updater is recorded as current, so self-update is skipped. OMS_Client.exe is
			// recorded at the served version, so it should not be downloaded.
			using(Updater updater = new Updater(Updater.CurrentUpdaterVersion()
				+ "[Version]\nOMS_Client.exe=" + Updater.ServedVersion("dsVersion", "OMS_Client.exe") + "\n"))
			{
				string recorded = Path.Combine(updater.Folder, "OMS_Client.exe");
				File.Copy(Path.Combine(Updater.ServedFiles, "OMS_Client.exe"), recorded);
				// An old timestamp that stays unchanged shows that the file was never rewritten.
				DateTime old = new DateTime(2000, 1, 1);
				File.SetLastWriteTime(recorded, old);

				updater.Start();
				Assert.AreEqual(0, updater.WaitForExit());

				Assert.AreEqual(old, File.GetLastWriteTime(recorded), "a file whose version is recorded was downloaded");
				IniProcess ini = new IniProcess();
				string versionFile = Path.Combine(updater.Folder, Updater.VersionFile);
				foreach(string table in new string[] { "dsVersion", "dsVersionAutoSelfUpdate" })
				{
					// Dropping the two-letter prefix gives the section name, e.g. "dsVersion"
					// becomes "Version".
					string section = table.Substring(2);
					foreach(DataRow row in Updater.Served.Tables[table].Rows)
					{
						string name = (string)row["FileName"];
						Assert.AreEqual(row["Version"], ini.IniReadValue(section, name, versionFile), section + " " + name);
						// OMS_Client.omsc is expected to arrive as OMS_Client.exe.config, and no
						// .omsc file should remain.
						string arrived = Path.Combine(updater.Folder, name == "OMS_Client.omsc" ? "OMS_Client.exe.config" : name);
						Assert.AreEqual(File.ReadAllBytes(Path.Combine(Updater.ServedFiles, name)), File.ReadAllBytes(arrived), name);
					}
				}
				Assert.IsFalse(File.Exists(Path.Combine(updater.Folder, "OMS_Client.omsc")));
				// Started sorts the names, so the expected array is in sorted order.
				Assert.AreEqual(new string[] { "OMS_Client.exe", "OMS_UpdateNoticeShow.exe" }, updater.Started(2));
			}
		}

		[Test]
		public void FilesSentWithoutTheirLengthShowProgressWithinHundredPercent()
		{
			using(Updater updater = new Updater(Updater.CurrentUpdaterVersion(), "http://127.0.0.1:8081/AutoUpdate.asmx"))
			{
				// 8081 의 서비스는 파일을 길이 없이 천천히 보낸다: 끝날 때까지 진행 창의 % 글을 모은다.
				updater.Start();
				// Waits for any visible window before polling, so the loop does not end before the
				// program shows one.
				Updater.Command("xdotool", "search --sync --onlyvisible --name .");
				List<int> shown = new List<int>();
				while(!updater.HasExited)
				{
					foreach(string name in Updater.WindowNames())
					{
						// The minus sign in the pattern lets negative values through, so the range
						// check below catches them.
						Match percent = Regex.Match(name, @"(-?\d+)% 완료");
						if(percent.Success)
							shown.Add(int.Parse(percent.Groups[1].Value));
					}
				}
				Assert.AreEqual(0, updater.WaitForExit());
				CollectionAssert.IsNotEmpty(shown);
				Assert.That(shown, Is.All.InRange(0, 100));
			}
		}

		[Test]
		public void NewUpdaterVersionStartsSelfUpdaterAndExitsWithOne()
		{
			// A recorded updater version below the served one makes the program start the
			// self-updater and exit with 1.
			using(Updater updater = new Updater("[VersionAutoUpdate]\nOMS_AutoUpdate.exe=0.0.1\n"))
			{
				File.Copy(Path.Combine(Updater.ServedFiles, "OMS_AutoSelfUpdate.exe"), Path.Combine(updater.Folder, "OMS_AutoSelfUpdate.exe"));
				updater.Start();
				Assert.AreEqual(1, updater.WaitForExit());
				Assert.AreEqual(new string[] { "OMS_AutoSelfUpdate.exe" }, updater.Started(1));
				// started.log is the only file added, and it sorts last ordinally because it
				// starts with a lowercase letter.
				Assert.AreEqual(new string[] { "OMS_AutoSelfUpdate.exe", "OMS_AutoUpdate.exe", "OMS_AutoUpdate.exe.config", Updater.VersionFile, "started.log" }, updater.Files());
			}
		}
	}
}
