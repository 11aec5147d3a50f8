// 업데이트 프로그램이 시작하는 다른 OMS 프로그램들(OMS 클라이언트, 자체 업데이트 프로그램, 공지 보기)의 대체물(stand-in).
// 각 이름으로 컴파일되며, 시작된 이름을 작업 폴더의 started.log 에 한 줄 적을 뿐이다.
using System;
using System.IO;
using System.Reflection;

class OmsProgram
{
	static void Main()
	{
		File.AppendAllText("started.log", Path.GetFileName(Assembly.GetEntryAssembly().Location) + Environment.NewLine);
	}
}
