using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;

namespace OMS_AutoUpdate.Tests
{
	/// <summary>
	/// 만들어진 업데이트 프로그램을 버전 파일과 함께 새 폴더에 놓고, 사용자처럼 그 폴더에서 MONO_IOMAP=all 로 실행한다.
	/// 메시지 상자는 xdotool 로 찾아 Ctrl+C 로 글을 복사(xclip 으로 읽음)하고 Enter 로 답한다.
	/// </summary>
	public class Updater : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Updater).Assembly.Location), "../.."));
		public static readonly string ServedFiles = Path.Combine(Root, "stubs/files");
		public static readonly DataSet Served = ReadServedVersions();
		public const string VersionFile = "OMS_Version.ini";
		public readonly string Folder;
		private Process process;

		public Updater(string versionFile, string serviceUrl = "http://127.0.0.1:8080/AutoUpdate.asmx")
		{
			Folder = Path.Combine(Path.GetTempPath(), "oms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			File.Copy(Path.Combine(Root, "bin/OMS_AutoUpdate.exe"), Path.Combine(Folder, "OMS_AutoUpdate.exe"));
			string config = File.ReadAllText(Path.Combine(Root, "bin/OMS_AutoUpdate.exe.config"));
			File.WriteAllText(Path.Combine(Folder, "OMS_AutoUpdate.exe.config"), config.Replace("http://127.0.0.1:8080/AutoUpdate.asmx", serviceUrl));
			File.WriteAllText(Path.Combine(Folder, VersionFile), versionFile);
		}

		private static DataSet ReadServedVersions()
		{
			DataSet ds = new DataSet();
			ds.ReadXml(Path.Combine(Root, "stubs/Versions.xml"));
			return ds;
		}

		public static string ServedVersion(string table, string fileName)
		{
			return (string)Served.Tables[table].Select("FileName = '" + fileName + "'")[0]["Version"];
		}

		/// <summary>
		/// 업데이트 프로그램 자체는 최신으로 적힌 버전 파일(자체 업데이트를 건너뛴다)
		/// </summary>
		public static string CurrentUpdaterVersion()
		{
			return "[VersionAutoUpdate]\nOMS_AutoUpdate.exe=" + ServedVersion("dsVersionAutoUpdate", "OMS_AutoUpdate.exe") + "\n";
		}

		public void Start()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "OMS_AutoUpdate.exe");
			info.WorkingDirectory = Folder;
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			process = Process.Start(info);
		}

		public int WaitForExit()
		{
			Assert.IsTrue(process.WaitForExit(90000), "the updater did not end");
			return process.ExitCode;
		}

		public bool HasExited
		{
			get { return process.HasExited; }
		}

		/// <summary>
		/// 보이는 창과 컨트롤들의 제목
		/// </summary>
		public static string[] WindowNames()
		{
			return Command("xdotool", "search --onlyvisible --name . getwindowname %@").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// caption 제목의 창을 기다려 메시지 글을 읽고 Enter 로 답한다.
		/// </summary>
		public static string Answer(string caption)
		{
			string before = Command("xclip", "-o -selection clipboard");
			string text = before;
			for(int i = 0; i < 10 && (text.Length == 0 || text == before); i++)
			{
				PressKey(caption, "ctrl+c");
				text = Command("xclip", "-o -selection clipboard");
			}
			Command("xdotool", "key Return");
			Thread.Sleep(1000);
			return text;
		}

		/// <summary>
		/// caption 제목의 창을 기다려 그 창에 key 를 누른다.
		/// </summary>
		public static void PressKey(string caption, string key)
		{
			Thread.Sleep(500);
			Command("xdotool", "windowfocus --sync " + FindWindow(caption) + " key " + key);
		}

		/// <summary>
		/// caption 제목의 보이는 창을 30초까지 기다린다(xdotool --name 은 한글 제목을 찾지 못해 제목을 하나씩 비교한다).
		/// 창이 보이기 전에는 짧게 사는 프로세스를 띄우지 않는다: 시작 검사가 프로세스 목록을 읽는 중에 끝나는 프로세스는 그 검사를 깨뜨린다.
		/// </summary>
		private static string FindWindow(string caption)
		{
			Command("xdotool", "search --sync --onlyvisible --name .");
			for(int i = 0; i < 100; i++)
			{
				foreach(string window in Command("xdotool", "search --onlyvisible --name .").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if(Command("xdotool", "getwindowname " + window).TrimEnd('\n') == caption)
						return window;
				}
				Thread.Sleep(300);
			}
			Assert.Fail("no window " + caption);
			return null;
		}

		/// <summary>
		/// 대체 OMS 프로그램들이 started.log 에 적은 이름들(count 줄이 될 때까지 잠시 기다린다)
		/// </summary>
		public string[] Started(int count)
		{
			string log = Path.Combine(Folder, "started.log");
			for(int i = 0; i < 50 && (File.Exists(log) ? File.ReadAllLines(log).Length : 0) < count; i++)
				Thread.Sleep(200);
			string[] names = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
			Array.Sort(names);
			return names;
		}

		public string[] Files()
		{
			return Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
		}

		public static string Command(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("timeout", "30 " + file + " " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using(Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		public void Dispose()
		{
			if(process != null && !process.HasExited)
				process.Kill();
			Directory.Delete(Folder, true);
		}
	}
}
