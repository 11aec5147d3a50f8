// 업데이트 프로그램이 시작하는 다른 OMS 프로그램들(OMS 클라이언트, 자체 업데이트 프로그램, 공지 보기)의 대체물(stand-in).
// 각 이름으로 컴파일되며, 시작된 이름을 작업 폴더의 started.log 에 한 줄 적을 뿐이다.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Mono.Unix;
using Mono.Unix.Native;

class OmsProgram
{
	static void Main()
	{
		byte[] line = Encoding.UTF8.GetBytes(Path.GetFileName(Assembly.GetEntryAssembly().Location) + Environment.NewLine);
		// O_APPEND: 함께 시작된 대체물들이 서로의 줄을 덮어쓰지 않게 한 번의 쓰기로 끝에 붙인다.
		using(UnixStream log = new UnixFileInfo("started.log").Open(OpenFlags.O_WRONLY | OpenFlags.O_APPEND | OpenFlags.O_CREAT, FilePermissions.DEFFILEMODE))
			log.Write(line, 0, line.Length);
	}
}
