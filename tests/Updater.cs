using System;
using System.Diagnostics;
using System.IO;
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

		/// <summary>
		/// caption 제목의 창을 기다려 메시지 글을 읽고 Enter 로 답한다.
		/// </summary>
		public static string Answer(string caption)
		{
			PressKey(caption, "ctrl+c");
			string text = Command("xclip", "-o -selection clipboard");
			Command("xdotool", "key Return");
			Thread.Sleep(1000);
			return text;
		}

		/// <summary>
		/// caption 제목의 창을 기다려 그 창에 key 를 누른다.
		/// </summary>
		public static void PressKey(string caption, string key)
		{
			string window = Command("xdotool", "search --sync --onlyvisible --name \"^" + caption + "$\"").Split('\n')[0];
			Thread.Sleep(500);
			Command("xdotool", "windowfocus --sync " + window + " key " + key);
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
			string[] names = Directory.GetFiles(Folder);
			for(int i = 0; i < names.Length; i++)
				names[i] = Path.GetFileName(names[i]);
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}

		public static string Command(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("timeout", "30 " + file + " " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using(Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.AreEqual(0, p.ExitCode, file + " " + arguments + " failed");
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
