using System;
using System.Collections.Generic;
using System.IO;

namespace OMS_AutoUpdate
{
	/// <summary>
	/// 버전 파일(INI)의 값을 읽고 쓴다.
	/// </summary>
	public class IniProcess
	{
		/// <summary>
		/// section 의 key 값을 읽는다. 파일, 섹션, 키가 없으면 "" 이다.
		/// </summary>
		public string IniReadValue(string section, string key, string path)
		{
			if(!File.Exists(path))
				return "";
			List<string> lines = new List<string>(File.ReadAllLines(path));
			int sectionEnd;
			int keyLine = FindKey(lines, section, key, out sectionEnd);
			if(keyLine < 0)
				return "";
			string line = lines[keyLine];
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// section 의 key 에 값을 쓴다. 섹션이나 키가 없으면 더하고, 다른 줄은 그대로 둔다.
		/// </summary>
		public void IniWriteValue(string section, string key, string value, string path)
		{
			List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
			int sectionEnd;
			int keyLine = FindKey(lines, section, key, out sectionEnd);
			if(keyLine >= 0)
			{
				lines[keyLine] = key + "=" + value;
			}
			else if(sectionEnd >= 0)
			{
				lines.Insert(sectionEnd, key + "=" + value);
			}
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + value);
			}
			File.WriteAllLines(path, lines.ToArray());
		}

		/// <summary>
		/// section 안의 key 줄 번호를 찾는다(없으면 -1). sectionEnd 는 섹션의 마지막 값 줄 다음 번호(섹션이 없으면 -1).
		/// </summary>
		private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
		{
			sectionEnd = -1;
			bool inSection = false;
			for(int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if(line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
					if(inSection)
						sectionEnd = i + 1;
				}
				else if(inSection && line.Length > 0)
				{
					sectionEnd = i + 1;
					int eq = line.IndexOf('=');
					if(eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
						return i;
				}
			}
			return -1;
		}
	}
}
