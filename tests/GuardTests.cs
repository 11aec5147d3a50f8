/*
 * Checks that the updater ends without updating when it refuses to start, when the user cancels,
 * or when a request or download fails. Each test creates an Updater folder, starts the program,
 * answers its message boxes through Updater.Answer or PressKey, and waits for it to exit. It then
 * compares the folder's file names with the three files it started with, so no file may be added
 * or removed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

namespace OMS_AutoUpdate.Tests
{
	/// <summary>
	/// 시작 검사, 취소, 오류: 업데이트 없이 끝나고 폴더에 아무것도 쓰지 않는다.
	/// </summary>
	[TestFixture]
	public class GuardTests
	{
		/// <summary>
		/// The order must match Files(), which sorts ordinally, because AreEqual compares the
		/// arrays element by element.
		/// </summary>
		private static readonly string[] untouched = { "OMS_AutoUpdate.exe", "OMS_AutoUpdate.exe.config", Updater.VersionFile };

		/// <summary>
		/// count is how many copies of the named process run before the updater starts. message is
		/// the text expected in the refusal box.
		/// </summary>
		[TestCase("OMS_Client", 1, "이미 OMS 프로그램이 실행중입니다.")]
		[TestCase("OMS_AutoUpdate", 2, "이미 OMS Update 프로그램이 실행중입니다.")]
		public void RunningProcessRefusesUpdate(string processName, int count, string message)
		{
			string folder = Path.Combine(Path.GetTempPath(), "oms-guard-" + processName);
			Directory.CreateDirectory(folder);
			string program = Path.Combine(folder, processName);
			// A copy of sleep under this name shows up in the process list as processName.
			File.Copy("/bin/sleep", program, true);
			Process[] running = new Process[count];
			try
			{
				for(int i = 0; i < count; i++)
					running[i] = Process.Start(program, "60");
				using(Updater updater = new Updater(Updater.CurrentUpdaterVersion()))
				{
					updater.Start();
					StringAssert.Contains(message, Updater.Answer("프로그램 중복 실행."));
					// 종료 코드는 보지 않는다: Mono 는 Environment.Exit 때 주인 있는 메시지 상자의 종료자에서 GDI+ 오류로 255 를 낼 때가 있다.
					updater.WaitForExit();
					Assert.AreEqual(untouched, updater.Files());
				}
			}
			finally
			{
				// Entries stay null if a Process.Start call threw partway through the loop.
				foreach(Process p in running)
					if(p != null)
						p.Kill();
				Directory.Delete(folder, true);
			}
		}

		[Test]
		public void EscWhileCheckingEndsWithoutStartingOms()
		{
			// The OS accepts connections into the backlog, but nothing reads or answers them. The
			// updater's request therefore hangs, and its checking window stays open long enough to
			// receive Escape.
			TcpListener silentService = new TcpListener(IPAddress.Loopback, 0);
			silentService.Start();
			try
			{
				int port = ((IPEndPoint)silentService.LocalEndpoint).Port;
				using(Updater updater = new Updater(Updater.CurrentUpdaterVersion(), "http://127.0.0.1:" + port + "/AutoUpdate.asmx"))
				{
					updater.Start();
					Updater.PressKey("Optical Management System Update", "Escape");
					StringAssert.Contains("OMS 프로그램이 업데이트 되어야 OMS가 실행 가능합니다.", Updater.Answer("AutoUpdate"));
					// 창의 스레드에서 띄운 메시지 상자는 주인이 있다: 위와 같은 까닭으로 종료 코드는 보지 않는다.
					updater.WaitForExit();
					Assert.AreEqual(untouched, updater.Files());
				}
			}
			finally
			{
				silentService.Stop();
			}
		}

		[Test]
		public void FailedDownloadClosesProgressWindowAndEnds()
		{
			using(Updater updater = new Updater(Updater.CurrentUpdaterVersion()))
			{
				// A directory at the download's target path makes writing that file fail. GetFiles
				// does not list directories, so the untouched check still holds.
				Directory.CreateDirectory(Path.Combine(updater.Folder, "OMS_Client.exe"));
				updater.Start();
				StringAssert.Contains("관리자에게 문의하여 주십시오.", Updater.Answer("AutoUpdate"));
				// Waits up to 20 × 500 ms = 10 s for the progress window to close.
				for(int i = 0; i < 20 && Updater.WindowNames().Contains("다운로드"); i++)
					Thread.Sleep(500);
				CollectionAssert.DoesNotContain(Updater.WindowNames(), "다운로드");
				StringAssert.Contains("OMS 프로그램이 업데이트 되어야", Updater.Answer("AutoUpdate"));
				Assert.AreEqual(0, updater.WaitForExit());
				Assert.AreEqual(untouched, updater.Files());
			}
		}

		[Test]
		public void UnreachableServiceShowsErrorAndWritesNothing()
		{
			// Takes a port from the OS and then stops listening, so connections to it are refused.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			using(Updater updater = new Updater(Updater.CurrentUpdaterVersion(), "http://127.0.0.1:" + port + "/AutoUpdate.asmx"))
			{
				updater.Start();
				StringAssert.Contains("관리자에게 문의하여 주십시오.", Updater.Answer("AutoUpdate"));
				StringAssert.Contains("OMS 프로그램이 업데이트 되어야", Updater.Answer("AutoUpdate"));
				Assert.AreEqual(0, updater.WaitForExit());
				Assert.AreEqual(untouched, updater.Files());
			}
		}
	}
}
