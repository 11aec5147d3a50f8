/*
 * Shows a progress window that downloads a list of files from an update location into the
 * application's startup folder on a background thread, then records the new versions in a version
 * INI file. The constructor stores the file list and a mode string, and Load starts a worker
 * thread running one of two download routines chosen by that mode. Each routine first requests
 * every file only to collect its ContentLength, then streams each file to disk in 1 KB chunks,
 * reporting progress through setters that marshal onto the UI thread. When it finishes,
 * statusFormClose is raised with true on success or false on any exception, and the form is closed
 * through BeginInvoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Data;
using OMS_AutoUpdate.iTEC21OMS_AutoUpdate;

namespace OMS_AutoUpdate
{
	/// <summary>
	/// AutoUpdate에 대한 요약 설명입니다.
	/// </summary>
	public class StatusForm : System.Windows.Forms.Form
	{		
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label labelFile;
		private System.Windows.Forms.ProgressBar progressBarFile;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label labelTotal;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.ProgressBar progressBarTotal;
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// File names relative to both the update path and the startup folder, as passed to the
		/// constructor.
		/// </summary>
		private string[] downloadList;
		/// <summary>
		/// Filled by the size-probing pass; GetAllFileSize throws while it is still null, so it
		/// must be set before any progress report.
		/// </summary>
		private long[] fileSizeList;
		private System.Threading.Thread threadDownload;
		private iTEC21OMS_AutoUpdate.AutoUpdate dau = new iTEC21OMS_AutoUpdate.AutoUpdate();
		/// <summary>
		/// Mode string: "Version" selects GetFileDownload and the INI section "Version"; any other
		/// value, null included, selects the self-update routine and section.
		/// </summary>
		private string startUpdate;

		public StatusForm(string[] m_downloadList, string m_startUpdate)
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
			downloadList = m_downloadList;
			startUpdate = m_startUpdate;
		}

		/// <summary>
		/// 사용중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form 디자이너에서 생성한 코드
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 이 메서드의 내용을 
		/// 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.labelFile = new System.Windows.Forms.Label();
			this.progressBarFile = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.labelTotal = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.progressBarTotal = new System.Windows.Forms.ProgressBar();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.labelFile);
			this.panel1.Controls.Add(this.progressBarFile);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.labelTotal);
			this.panel1.Controls.Add(this.labelTitle);
			this.panel1.Controls.Add(this.progressBarTotal);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(448, 182);
			this.panel1.TabIndex = 5;
			// 
			// labelFile
			// 
			this.labelFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelFile.Location = new System.Drawing.Point(8, 40);
			this.labelFile.Name = "labelFile";
			this.labelFile.Size = new System.Drawing.Size(434, 23);
			this.labelFile.TabIndex = 5;
			// 
			// progressBarFile
			// 
			this.progressBarFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBarFile.Location = new System.Drawing.Point(8, 72);
			this.progressBarFile.Name = "progressBarFile";
			this.progressBarFile.Size = new System.Drawing.Size(434, 16);
			this.progressBarFile.TabIndex = 4;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(188, 152);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "취소(&C)";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// labelTotal
			// 
			this.labelTotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelTotal.Location = new System.Drawing.Point(8, 120);
			this.labelTotal.Name = "labelTotal";
			this.labelTotal.Size = new System.Drawing.Size(434, 23);
			this.labelTotal.TabIndex = 2;
			// 
			// labelTitle
			// 
			this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelTitle.Location = new System.Drawing.Point(8, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(432, 23);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "다운로드창";
			// 
			// progressBarTotal
			// 
			this.progressBarTotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBarTotal.Location = new System.Drawing.Point(8, 96);
			this.progressBarTotal.Name = "progressBarTotal";
			this.progressBarTotal.Size = new System.Drawing.Size(434, 16);
			this.progressBarTotal.TabIndex = 0;
			// 
			// StatusForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(448, 182);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "StatusForm";
			this.Text = "다운로드";
			this.Load += new System.EventHandler(this.StatusForm_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// The form is moved to a fixed screen position, and the download starts only once the form
		/// has loaded.
		/// </summary>
		private void StatusForm_Load(object sender, System.EventArgs e)
		{
			this.Location = new System.Drawing.Point(286,80);
			GetDownloadThreadStart();
		}
		/// <summary>
		/// 다운로드 쓰레드 시작
		/// </summary>
		private void GetDownloadThreadStart()
		{
			if(startUpdate == "Version")
			{
				threadDownload = new Thread(new ThreadStart(GetFileDownload));
			}
			else
			{
				threadDownload = new Thread(new ThreadStart(GetFileDownloadSelfUpdate));
			}			
			threadDownload.Start();
		}
		/// <summary>
		/// 다운로드 폼 끌때 실행
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Raises statusFormClose with false and the current mode; stopping the worker thread
			// or closing the form is left to the subscriber.
			OnSend(false,startUpdate);
		}
		/// <summary>
		/// m_closeBit is true only after every file has downloaded and the version file has been
		/// written.
		/// </summary>
		public delegate void statusFormCloseHandler(bool m_closeBit, string m_startUpdate);
		public event statusFormCloseHandler statusFormClose;
		/// <summary>
		/// 닫기 호출스테이트 이벤트 처리구간 (다시실행)
		/// </summary>
		/// <param name="m_closeBit"></param>
		/// <param name="m_startUpdate"></param>
		public virtual void OnSend(bool m_closeBit, string m_startUpdate)
		{
			// With no subscriber nothing happens. Calls from the download routines run the
			// handlers on the worker thread, not on the UI thread.
			if(statusFormClose != null)
			{
				statusFormClose(m_closeBit, m_startUpdate);
			}
		}

		// 델리게이트(InvokeRequired를 사용해야 한다.)		
		private delegate void BoolDelegate(bool value);
		private delegate void StringDelegate(string value);		
		/// <summary>
		/// Called off the UI thread, the setter posts itself through BeginInvoke and returns at
		/// once; the posted call then runs on the UI thread and takes the else branch. The worker
		/// never waits for the label to update.
		/// </summary>
		private void SetLabelFile(string value)
		{
			if (labelFile.InvokeRequired)
			{				
				StringDelegate d = new StringDelegate(SetLabelFile);
				this.BeginInvoke(d, new object[] { value });
			}
			else
			{
				labelFile.Text = value;
			}
		}		
		private void SetLabelTotal(string value)
		{
			if (labelTotal.InvokeRequired)
			{				
				StringDelegate d = new StringDelegate(SetLabelTotal);
				this.BeginInvoke(d, new object[] { value });
			}
			else
			{
				labelTotal.Text = value;
			}			
		}				
		private void SetLabelTitle(string value)
		{
			if (labelTitle.InvokeRequired)
			{
				StringDelegate d = new StringDelegate(SetLabelTitle);
				this.BeginInvoke(d, new object[] { value });
			}
			else
			{
				labelTitle.Text = value;
			}
		}
		private delegate void IntDelegate(int value);		
		/// <summary>
		/// A ProgressBar rejects values outside Minimum..Maximum (0–100 by default), which is why
		/// SetStatus clamps percentages to 100.
		/// </summary>
		private void SetProgressBarFile(int value)
		{
			if (progressBarFile.InvokeRequired)
			{								
				IntDelegate d = new IntDelegate(SetProgressBarFile);
				this.BeginInvoke(d, new object[] { value });
			}
			else
			{
				progressBarFile.Value = value;
			}
		}
		private void SetProgressBarTotal(int value)
		{
			if (progressBarTotal.InvokeRequired)
			{
				IntDelegate d = new IntDelegate(SetProgressBarTotal);
				this.BeginInvoke(d, new object[] { value });
			}
			else
			{				
				progressBarTotal.Value = value;
			}			
		}				
				
		/// <summary>
		/// 다운로드 진행상황
		/// </summary>
		/// <param name="currCount">현재까지 다운받은 파일수</param>
		/// <param name="totalCount">총 다운 받을 파일 수</param>
		/// <param name="currSize">현재까지 다운 받은 파일량</param>
		/// <param name="currSizeForThisFile">현재파일을 다운받은 크기</param>
		/// <param name="totalSize">총 다운 받을 파일 전체량</param>
		/// <param name="currFileSize">현재화일 총량</param>
		/// <param name="currFileName">현재 화일명</param>
		private void SetStatus(int currCount, int totalCount, long currSize, long currSizeForThisFile, long totalSize, long currFileSize, string currFileName)
		{
			//현재 프로그레스 바를 증가시킨다.
			int currValue = totalSize > 0 ? (int)Math.Min(100, (100 * currSize) / totalSize) : 0;
			// Percentages use integer division, so they truncate. Example: currSize 2560 of
			// totalSize 10240 gives 100*2560/10240 = 25. Math.Min caps the value at 100 when more
			// bytes arrive than were reported, and a total of zero or less gives 0.
			int currValueForThisFile = currFileSize > 0 ? (int)Math.Min(100, (100 * currSizeForThisFile) / currFileSize) : 0;
			
			SetLabelFile(string.Format("{0} 파일 다운로드중. {1}% 완료", currFileName, currValueForThisFile));
			SetLabelTotal(string.Format("전체 {0}% 완료. ({1}/{2}개 진행중) {3}/{4} KByte"
				,currValue			//도달률
				,currCount			//현재 까지 다운로드한 파일 수
				,totalCount			//총 다운로드할 파일 수
				,currSize			//현재까지 다운로드한 파일량
				,totalSize));		//총 다운로드할 파일량
			SetProgressBarFile(currValueForThisFile);
			SetProgressBarTotal(currValue);
			// Pauses the worker briefly after each chunk's progress report.
			Thread.Sleep(1);
		}		
		/// <summary>
		/// 파일을 다운로드 하는곳
		/// </summary>
		private void GetFileDownload()
		{
			// The try covers probing, downloading and the INI write. Any failure shows a message
			// box from the worker thread, raises statusFormClose with false and closes the form.
			try 
			{
				//1. 각 파일들의 크기를 읽어온다.
				SetLabelTitle("다운로드할 파일목록과 크기를 가져옵니다.");
				// The first pass opens a full request for each file just to read its
				// ContentLength, which later becomes the per-file and total denominators.
				fileSizeList = new long[downloadList.Length];//다운로드할 파일의 값을 읽습니다.
				string updatePath = dau.GetUpdatePath();//파일다운로드 경로 
				
				for(int i = 0; i < downloadList.Length; i++)
				{
					//파일의 크기를 읽어온다.
					WebRequest request = WebRequest.Create(updatePath + "/" + downloadList[i]);//경로(Exe가 다운되는곳)
					WebResponse response = request.GetResponse();
					fileSizeList[i] = response.ContentLength;
					response.Close();
					SetLabelTitle(string.Format("{0}개의 파일의 크기 및 상태를 분석했습니다.", i + 1));
					Thread.Sleep(50);
				}
				//2. 파일을 다운로드한다.
				SetLabelTitle(string.Format("{0}개의 파일을 다운로드합니다.", downloadList.Length));				
				// Running byte count across all files; it is not reset between files.
				long totalSize = 0;
				//경로
				string folder = Application.StartupPath + "\\";				
				for(int i = 0; i < downloadList.Length; i++)
				{
					//파일 스트림을 받는다.
					string targetPath = GetPathInFolder(folder, downloadList[i]);
					WebRequest request = WebRequest.Create(updatePath + "/" + downloadList[i]);
					using(WebResponse response = request.GetResponse())
					using(Stream resStream = response.GetResponseStream())
					using(FileStream fs = new FileStream(targetPath, FileMode.Create))
					{
					//파일을 다운로드한다.
					long currSizeForThisFile = 0;
					byte[] data = new byte[1024];					
					while(true)
					{
						// Read returns 0 only at the end of the response stream, which ends the
						// loop for this file.
						int len = resStream.Read(data, 0, data.Length);
						if(len > 0)
						{
							fs.Write(data, 0, len);
							totalSize += len;
							currSizeForThisFile += len;
							// The grand total is re-summed from fileSizeList on every chunk.
							SetStatus(i + 1, downloadList.Length, totalSize, currSizeForThisFile, GetAllFileSize()
								, fileSizeList[i], downloadList[i]);
						}
						else
						{						
							// The streams are closed explicitly before the using blocks dispose
							// them again.
							fs.Close();
							resStream.Close();
							response.Close();							
							Thread.Sleep(50);
							break;
						}
					}
					}
				}
				// Versions are written only after every file has downloaded; an exception in any
				// file skips this step.
				SetVersionIniWrite(startUpdate);
				OnSend(true,startUpdate);
				// Closing must happen on the UI thread, so it is posted with BeginInvoke from the
				// worker.
				this.BeginInvoke(new MethodInvoker(this.Close));
			}
			catch(Exception ee)
			{
				MessageBox.Show(ee.Message + "\n\n관리자에게 문의하여 주십시오.","AutoUpdate",MessageBoxButtons.OK,MessageBoxIcon.Error);				
                OnSend(false, startUpdate);
				this.BeginInvoke(new MethodInvoker(this.Close));
			}
		}

		/// <summary>
		/// 자기 자신을 업데이트 하는 프로그램이 다운로드하는 헐뚱한곳
		/// </summary>
		private void GetFileDownloadSelfUpdate()
		{
			// Follows the same steps as GetFileDownload, differing only in the title text. The
			// mode passed to SetVersionIniWrite picks the INI section.
			try 
			{
				//1. 각 파일들의 크기를 읽어온다.
				SetLabelTitle("자기 자신을 업데이트 하는 프로그램 다운로드할 파일목록과 크기를 가져옵니다.");
				fileSizeList = new long[downloadList.Length];//다운로드할 파일의 값을 읽습니다.
				string updatePath = dau.GetUpdatePath();//파일다운로드 경로 

				for(int i = 0; i < downloadList.Length; i++)
				{
					//파일의 크기를 읽어온다.
					WebRequest request = WebRequest.Create(updatePath + "/" + downloadList[i]);//경로(Exe가 다운되는곳)
					WebResponse response = request.GetResponse();
					fileSizeList[i] = response.ContentLength;
					response.Close();
					SetLabelTitle(string.Format("{0}개의 파일의 크기 및 상태를 분석했습니다.", i + 1));
					Thread.Sleep(50);
				}
				//2. 파일을 다운로드한다.
				SetLabelTitle(string.Format("{0}개의 파일을 다운로드합니다.", downloadList.Length));				
				long totalSize = 0;
				//경로
				string folder = Application.StartupPath + "\\";
				for(int i = 0; i < downloadList.Length; i++)
				{
					//파일 스트림을 받는다.
					string targetPath = GetPathInFolder(folder, downloadList[i]);
					WebRequest request = WebRequest.Create(updatePath + "/" + downloadList[i]);
					using(WebResponse response = request.GetResponse())
					using(Stream resStream = response.GetResponseStream())
					using(FileStream fs = new FileStream(targetPath, FileMode.Create))
					{
					//파일을 다운로드한다.
					long currSizeForThisFile = 0;
					byte[] data = new byte[1024];					
					while(true)
					{
						int len = resStream.Read(data, 0, data.Length);
						if(len > 0)
						{
							fs.Write(data, 0, len);
							totalSize += len;
							currSizeForThisFile += len;
							SetStatus(i + 1, downloadList.Length, totalSize, currSizeForThisFile, GetAllFileSize()
								, fileSizeList[i], downloadList[i]);
						}
						else
						{						
							fs.Close();
							resStream.Close();
							response.Close();							
							Thread.Sleep(50);
							break;
						}
					}
					}
				}
				SetVersionIniWrite(startUpdate);
				OnSend(true, startUpdate);
				this.BeginInvoke(new MethodInvoker(this.Close));
			}
			catch(Exception ee)
			{
				MessageBox.Show(ee.Message + "\n\n관리자에게 문의하여 주십시오.","AutoUpdate",MessageBoxButtons.OK,MessageBoxIcon.Error);				
				 OnSend(false, startUpdate);
				this.BeginInvoke(new MethodInvoker(this.Close));
			}
		}
		/// <summary>
		/// 총 파일크기 알아오기
		/// </summary>
		/// <returns></returns>
		private long GetAllFileSize()
		{
			// Sums the probed ContentLength values.
			long totalFileSize = 0;
			if(fileSizeList == null)
				throw new Exception("파일들의 크기가 설정되지 않았습니다.");
			foreach(long fileSize in fileSizeList)
			{
				totalFileSize += fileSize;
			}
			return totalFileSize;
		}
		/// <summary>
		/// 폴더 안에 있는 파일의 전체 경로를 구한다.
		/// </summary>
		/// <param name="folder">기준 폴더</param>
		/// <param name="fileName">파일명</param>
		/// <returns></returns>
		private static string GetPathInFolder(string folder, string fileName)
		{
			// Example: with folder "C:\App\", "sub\a.dll" becomes "C:\App\sub\a.dll" and passes,
			// while "..\a.dll" becomes "C:\a.dll" and fails the prefix check. The trailing
			// separator keeps a sibling folder such as "C:\App2" from matching "C:\App". A rooted
			// fileName makes Path.Combine return it unchanged, so it passes only if it lies inside
			// the folder.
			string baseFull = Path.GetFullPath(folder);
			if(!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseFull += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
			if(!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
				throw new Exception(string.Format("{0} 파일의 경로가 올바르지 않습니다.", fileName));
			return fullPath;
		}
		/// <summary>
		/// 업데이트가 완료되면 버전파일에다 버전을 넣어준다.
		/// </summary>
		/// <param name="m_startUpdate"></param>
		private void SetVersionIniWrite(string m_startUpdate)
		{
			// Reads a version table from dau and stores each row's Version under its FileName key
			// in the version file named by dau.GetOMS_VersionFile(). That path is resolved inside
			// the startup folder; only the table and section names depend on the mode.
			DataSet ds;
			string versionFile;
			IniProcess vProcess;
			if(m_startUpdate == "Version")
			{
				ds = dau.GetVersionScaning();
				versionFile = GetPathInFolder(Application.StartupPath + "\\", dau.GetOMS_VersionFile());
				vProcess = new IniProcess();
				foreach(DataRow dr in ds.Tables["dsVersion"].Rows)
				{
					// Entries whose stored value already matches are not rewritten.
					if(dr["Version"].ToString() != vProcess.IniReadValue("Version",dr["FileName"].ToString(),versionFile))
					{
						vProcess.IniWriteValue("Version",dr["FileName"].ToString(),dr["Version"].ToString(),versionFile);
					}				
				}
			}
			else
			{
				ds = dau.GetVersionAutoSelfUpdateScaning();
				versionFile = GetPathInFolder(Application.StartupPath + "\\", dau.GetOMS_VersionFile());
				vProcess = new IniProcess();
				foreach(DataRow dr in ds.Tables["dsVersionAutoSelfUpdate"].Rows)
				{
					if(dr["Version"].ToString() != vProcess.IniReadValue("VersionAutoSelfUpdate",dr["FileName"].ToString(),versionFile))
					{
						vProcess.IniWriteValue("VersionAutoSelfUpdate",dr["FileName"].ToString(),dr["Version"].ToString(),versionFile);
					}				
				}
			}
		}
	}
}
