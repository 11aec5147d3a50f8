<%@ WebService Language="C#" Class="AutoUpdateService" %>
// 업데이트 웹 서비스의 대체물(stand-in): 진짜 서버 대신 이 컴퓨터에서 돌린다.
// 버전 목록은 부를 때마다 Versions.xml 에서, 파일 이름들은 Web.config 의 appSettings 에서 읽는다.

using System;
using System.Configuration;
using System.Data;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class AutoUpdateService : WebService
{
	/// <summary>
	/// 업데이트 파일을 내려받을 주소: 요청이 온 주소의 /files 폴더(nginx 가 내준다)
	/// </summary>
	[WebMethod]
	public string GetUpdatePath()
	{
		return Context.Request.Url.GetLeftPart(UriPartial.Authority) + "/files";
	}

	[WebMethod]
	public string GetOMS_VersionFile()
	{
		return ConfigurationManager.AppSettings["OMS_VersionFile"];
	}

	[WebMethod]
	public string GetOMS_appName()
	{
		return ConfigurationManager.AppSettings["OMS_appName"];
	}

	[WebMethod]
	public string GetOMSAutoSelfUpdate_appName()
	{
		return ConfigurationManager.AppSettings["OMSAutoSelfUpdate_appName"];
	}

	[WebMethod]
	public string GetUpdateNoticeShow_appName()
	{
		return ConfigurationManager.AppSettings["UpdateNoticeShow_appName"];
	}

	[WebMethod]
	public DataSet GetVersionScaning()
	{
		return ReadVersionTable("dsVersion");
	}

	[WebMethod]
	public DataSet GetVersionAutoSelfUpdateScaning()
	{
		return ReadVersionTable("dsVersionAutoSelfUpdate");
	}

	[WebMethod]
	public DataSet GetVersionAutoUpdateScaning()
	{
		return ReadVersionTable("dsVersionAutoUpdate");
	}

	/// <summary>
	/// Versions.xml 에서 한 테이블(FileName, Version)만 담은 DataSet 을 만든다.
	/// </summary>
	private DataSet ReadVersionTable(string tableName)
	{
		DataSet versions = new DataSet();
		versions.ReadXml(Server.MapPath("Versions.xml"));
		DataSet ds = new DataSet(tableName);
		ds.Tables.Add(versions.Tables[tableName].Copy());
		return ds;
	}
}
