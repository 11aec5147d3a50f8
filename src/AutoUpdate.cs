/*
 * A Windows Forms updater that checks versions before the OMS client starts. On load it exits if
 * another copy of itself or the client is running. Otherwise a worker thread compares the
 * updater's own versions against a local INI file; a mismatch launches a separate self-update
 * program and exits. If there is none, it compares program files and then self-update files,
 * showing StatusForm to download each list of mismatches, and StatusForm's close event moves the
 * flow to the next stage. It ends by swapping in a config file, starting the client (plus a notice
 * viewer if needed) and exiting.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

namespace OMS_AutoUpdate
{
	public class AutoUpdate : System.Windows.Forms.Form
	{

        /// <summary>
        /// Lets SetNotice queue a call to itself on the UI thread when a worker thread calls it.
        /// </summary>
        delegate void NoticeDelegate(string m_notice);
        /// <summary>
        /// Reads the local version values from the version INI file; each stage reads its own
        /// section.
        /// </summary>
        IniProcess ini = new IniProcess();
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labNotice;


        /// <summary>
        /// 필요한 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Proxy that supplies the version DataSets and the file and program names that every stage
        /// uses.
        /// </summary>
        private OMS_AutoUpdate.iTEC21OMS_AutoUpdate.AutoUpdate dau = new OMS_AutoUpdate.iTEC21OMS_AutoUpdate.AutoUpdate();


		public AutoUpdate()
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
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
		/// 디자이너 지원에 필요한 메서드입니다.
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdate));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labNotice = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(135, 59);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(190, 70);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // labNotice
            // 
            this.labNotice.Location = new System.Drawing.Point(77, 169);
            this.labNotice.Name = "labNotice";
            this.labNotice.Size = new System.Drawing.Size(316, 33);
            this.labNotice.TabIndex = 8;
            this.labNotice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AutoUpdate
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(456, 266);
            this.ControlBox = false;
            this.Controls.Add(this.labNotice);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "AutoUpdate";
            this.Text = "Optical Management System Update";
            this.Load += new System.EventHandler(this.AutoUpdate_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// 해당 응용 프로그램의 주 진입점입니다.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new AutoUpdate());
		}

        /// <summary>
        /// Holds the DataSet that GetVersion or GetVersionAutoSelfUpdate fetched last.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Set only in the program-file stage, when Notice.txt is among the mismatched files;
        /// GetSelfProcessClose reads it later.
        /// </summary>
        private bool noticeShow = false;
        private Thread threadStart;
        /// <summary>
        /// The file names for the current stage that StatusForm should download; a new array
        /// replaces it on each stage.
        /// </summary>
        private string [] downloadList;
        /// <summary>
        /// Either "Version" or "VersionAutoSelfUpdate"; passed to StatusForm, which hands it back
        /// through its close event so the handler knows which stage finished.
        /// </summary>
        private string startUpdate;
        private StatusForm statusForm;

        private void AutoUpdate_Load(object sender, System.EventArgs e)
        {
            // Places the form at a fixed screen position.
            this.Location = new Point(282, 230);

            // The || short-circuits, so the client check runs only when no duplicate updater is
            // found; each check shows its own message before returning true.
            if (GetProcesCheck() || GetOMS_ProcesCheck())
            {
                Environment.Exit(0);
            }
            else
            {
                GetStartThreadStart();
            }
        }

        private void GetStartThreadStart()
        {
            // The version checks run off the UI thread so the form keeps painting; their status
            // text reaches the label through SetNotice.
            threadStart = new Thread(new ThreadStart(this.GetAutoUpdateCheck));
            threadStart.Start();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Compares the raw key code in WParam with Escape; pressing it ends the process
            // through GetClose.
            if (msg.WParam.ToInt32() == (int)Keys.Escape)
            {
                GetClose();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void GetClose()
        {
            const string exitNotice = "OMS Program Update 사용자 종료합니다.";
            const string updateNeededMessage = "OMS 프로그램이 업데이트 되어야 OMS가 실행 가능합니다.\n\n다시 OMS를 실행하여 주십시오";
            // From a worker thread this text is only queued with BeginInvoke, so it may not appear
            // before the message box blocks.
            SetNotice(exitNotice);
            System.Windows.Forms.MessageBox.Show(updateNeededMessage, "AutoUpdate",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            // Waits half a second after the message box, then ends the whole process with exit
            // code 0, including the other threads.
            Thread.Sleep(500);
            Environment.Exit(0);
        }

        private void SetNotice(string m_notice)
        {
            if (this.labNotice.InvokeRequired)
            {
                NoticeDelegate sn = new NoticeDelegate(SetNotice);
                // BeginInvoke queues the update and returns at once, so the worker does not wait
                // for the UI thread.
                this.BeginInvoke(sn, new object[] {m_notice});
            }
            else
            {
                this.labNotice.Text = m_notice;
            }
        }

        /// <summary>
        /// Run with BeginInvoke so that GetFileDownload, and the modal StatusForm it opens, runs on
        /// a thread-pool thread.
        /// </summary>
        private delegate void VoidDelegate();

        private void GetVersion()
        {
            const string checkNotice = "OMS 프로그램이 Update가 있는지 체크 중 입니다.";
            const string errorMessage = "OMS 프로그램 업데이트 항목 가져오기 오류입니다.\n\n관리자에게 문의하여 주십시오.";
            const string versionNotice = "OMS 프로그램 버젼 자료를 가져오는 중입니다.";
            const string countNotice = "OMS 프로그램 업데이트 항목은 총 {0}개 입니다.";
            
            SetNotice(checkNotice);

            // Expected to return a DataSet whose "dsVersion" table has FileName and Version
            // columns.
            ds = dau.GetVersionScaning();
            String downloadFile = String.Empty;
            string OMS_VersionFile = Application.StartupPath + @"\" + dau.GetOMS_VersionFile();

            // GetClose ends the process, so the loop below is not reached when the DataSet is
            // null.
            if (ds == null)
            {
                System.Windows.Forms.MessageBox.Show(errorMessage, "AutoUpdate",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                GetClose();
            }

            SetNotice(versionNotice);

            foreach (DataRow dRow in ds.Tables["dsVersion"].Rows)
            {
                SetNotice(dRow["FileName"] + " - " + dRow["Version"]);

                // Any difference between the server value and the value under section "Version",
                // keyed by file name, counts as an update; the strings are not ordered, so server
                // "1.2" against local "1.10" also triggers a download.
                if (dRow["Version"].ToString() != ini.IniReadValue("Version", dRow["FileName"].ToString(), OMS_VersionFile))
                {
                    // Builds a '$'-separated list; for example, mismatched A.dll and Notice.txt
                    // give "A.dll$Notice.txt", and Split then gives two entries.
                    if (downloadFile.Length == 0)
                    {
                        downloadFile = dRow["FileName"].ToString();
                        if (dRow["FileName"].ToString() == "Notice.txt")
                        {
                            this.noticeShow = true;
                        }
                    }
                    else
                    {
                        downloadFile = downloadFile + "$" + dRow["FileName"];
                        if (dRow["FileName"].ToString() == "Notice.txt")
                        {
                            this.noticeShow = true;
                        }
                    }
                }
            }

            if (downloadFile.Length != 0)
            {
                downloadList = downloadFile.Split('$');
            }
            else
            {
                // This branch is needed because "".Split('$') returns one empty string, which
                // would give a count of 1 instead of 0.
                downloadList = new string[0];
            }
            SetNotice(string.Format(countNotice, downloadList.Length));

            // With nothing to download, the flow goes straight to the self-update stage. Otherwise
            // the download runs asynchronously, and statusForm_statusFormClose continues the chain
            // once it ends.
            if (downloadList.Length == 0)
            {
                GetVersionAutoSelfUpdate();
            }
            else
            {
                startUpdate = "Version";
                VoidDelegate dth = new VoidDelegate(GetFileDownload);
                dth.BeginInvoke(null, null);    
            }
        }

        /// <summary>
        /// Works like GetVersion, but uses the "dsVersionAutoSelfUpdate" table and INI section and
        /// does not track Notice.txt. If nothing differs, it goes on to the final launch.
        /// </summary>
        private void GetVersionAutoSelfUpdate()
        {
            const string checkNotice = "AutoSelfUpdate Update가 있는지 체크 중 입니다.";
            const string errorMessage = "AutoSelfUpdate 업데이트 항목 가져오기 오류입니다.\n\n관리자에게 문의하여 주십시오.";
            const string versionNotice = "AutoSelfUpdate 버젼 자료를 가져오는 중입니다.";
            const string countNotice = "AutoSelfUpdate 업데이트 항목은 총 {0}개 입니다."; 

            SetNotice(checkNotice);

            ds = dau.GetVersionAutoSelfUpdateScaning();
            String downloadFile = String.Empty;
            string OMS_VersionFile = Application.StartupPath + @"\" + dau.GetOMS_VersionFile();

            if (ds == null)
            {
                System.Windows.Forms.MessageBox.Show(errorMessage, "AutoUpdate",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                GetClose();
            }

            SetNotice(versionNotice);

            foreach (DataRow dRow in ds.Tables["dsVersionAutoSelfUpdate"].Rows)
            {
                SetNotice(dRow["FileName"] + " - " + dRow["Version"]);

                if (dRow["Version"].ToString() != ini.IniReadValue("VersionAutoSelfUpdate", dRow["FileName"].ToString(), OMS_VersionFile))
                {
                    if (downloadFile.Length == 0)
                    {
                        downloadFile = dRow["FileName"].ToString();
                    }
                    else
                    {
                        downloadFile = downloadFile + "$" + dRow["FileName"];
                    }
                }
            }

            downloadList = new string[0];
            if (downloadFile.Length != 0)
            {
                downloadList = downloadFile.Split('$');
            }
            else
            {
                downloadList = new string[0];
            }
            SetNotice(string.Format(countNotice, downloadList.Length));

            if (downloadList.Length == 0)
            {
                GetSelfProcessClose();
            }
            else
            {
                startUpdate = "VersionAutoSelfUpdate";
                VoidDelegate dth = new VoidDelegate(GetFileDownload);
                dth.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which stays blocked for as long as the modal StatusForm is
        /// open.
        /// </summary>
        private void GetFileDownload()
        {
            ShowStatusForm();
        }

        /// <summary>
        /// Returns true when at least one row of "dsVersionAutoUpdate" differs from the
        /// "VersionAutoUpdate" INI section; two differing rows, for example, make VerCount 2 and
        /// the result true.
        /// </summary>
        private bool GetAutoUpdateVersionCheck()
	    {
            const string startNotice = "OMS Program Update Checking Start...";
            const string checkNotice = "AutoUpdate 프로그램 자체가 업데이트 있는지 체크...";
            const string errorMessage = "AutoUpdate 프로그램 항목 가져오기 오류입니다.\n\n관리자에게 문의하여 주십시오.";
            const string noUpdateNotice = "AutoUpdate 프로그램 업데이트는 없음...";
            const string updateNotice = "AutoUpdate 프로그램 업데이트가 존재합니다.";

            SetNotice(startNotice);

		    SetNotice(checkNotice);
            // This local ds hides the field, so the field is not changed here.
            DataSet ds = dau.GetVersionAutoUpdateScaning();   
            int VerCount = 0;
            string  OMS_VersionFile = Application.StartupPath + @"\" + dau.GetOMS_VersionFile();

            if (ds == null)
            {
                System.Windows.Forms.MessageBox.Show(errorMessage, "AutoUpdate",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                GetClose();
            }

            foreach (DataRow dRow in ds.Tables["dsVersionAutoUpdate"].Rows)
            {
                if (dRow["Version"].ToString() != ini.IniReadValue("VersionAutoUpdate", dRow["FileName"].ToString(), OMS_VersionFile))
                {
                    VerCount++;
                }
            }

            bool updateCheck;
            if (VerCount == 0)
            {
                SetNotice(noUpdateNotice);
                updateCheck = false;
            }
            else
            {
                SetNotice(updateNotice);
                updateCheck = true;
            }

            return updateCheck;
	    }

        private void GetAutoUpdateCheck()
        {
            const string startNotice = "AutoUpdate Program Update Checking Start...";
            const string contactAdmin = "\n\n관리자에게 문의하여 주십시오.";
            const string selfUpdateNotice = "AutoUpdate 프로그램을 업데이트 하기 위하여 새로운 프로세스를 시작중입니다.";

            SetNotice(startNotice);

            try
            {
                // Pauses 700 ms before the first server call.
                Thread.Sleep(700);
                if (GetAutoUpdateVersionCheck())
                {
                    SetNotice(selfUpdateNotice);
                    // Starts the self-update program from the startup directory, then exits with
                    // code 1, unlike the 0 used on the other exit paths.
                    ProcessStartInfo sInfo = new ProcessStartInfo(dau.GetOMSAutoSelfUpdate_appName());
                    sInfo.WorkingDirectory = Path.GetDirectoryName(Application.StartupPath + @"\");
                    Process.Start(sInfo);
                    Environment.Exit(1);
                }
                else
                {
                    // No self-update is needed, so the flow goes on to the program-file
                    // comparison.
                    GetVersion();
                }
            }
            catch (Exception ee)
            {
                // Catches exceptions from the self-check and from GetVersion on this thread; work
                // started with BeginInvoke runs on another thread and is outside this try.
                System.Windows.Forms.MessageBox.Show(ee.Message + contactAdmin, "AutoUpdate",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                GetClose();
            }
        }

        /// <summary>
        /// Returns true when more than one process is named OMS_AutoUpdate; the current process
        /// counts too, so one other copy gives i = 2.
        /// </summary>
        private bool GetProcesCheck()
        {
            const string runningMessage = "이미 OMS Update 프로그램이 실행중입니다.";
            bool running = false;
            int i = 0;

            System.Diagnostics.Process[] procesList = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process proc in procesList)
            {
                if (proc.ProcessName.Equals("OMS_AutoUpdate"))
                    i += 1;
            }

            if (i > 1)
            {
                // Hides the form before the error box, because the caller exits right after.
                this.Visible = false;
                MessageBox.Show(this, runningMessage,
                    "프로그램 중복 실행.", MessageBoxButtons.OK, MessageBoxIcon.Error);

                running = true;
            }
            else
            {
                running = false;
            }
            return running;
        }

        /// <summary>
        /// Any running OMS_Client process, even one, makes this return true.
        /// </summary>
        public bool GetOMS_ProcesCheck()
        {
            const string runningMessage = "이미 OMS 프로그램이 실행중입니다.\n\nOMS 프로그램을 종료하고 다시 실행하여 주십시오.";
            int i = 0;
            bool running;

            System.Diagnostics.Process[] procesList = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process proc in procesList)
            {
                if (proc.ProcessName.Equals("OMS_Client"))
                    i += 1;
            }

            if (i > 0)
            {
                this.Visible = false;
                MessageBox.Show(this, runningMessage,
                    "프로그램 중복 실행.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                
				running = true;
            }
            else
            {
                running = false;
            }
            return running;
        }

        public void ShowStatusForm()
        {
            // The close event is subscribed before ShowDialog because ShowDialog blocks until the
            // form closes.
            statusForm = new StatusForm(downloadList, startUpdate);
            statusForm.statusFormClose += new StatusForm.statusFormCloseHandler(statusForm_statusFormClose);
            statusForm.ShowDialog();
        }

        public void CloseStatusForm()
        {
            // Moves the call to the thread that owns statusForm when needed, then closes and
            // disposes it there.
            if (this.statusForm.InvokeRequired)
            {
                System.Windows.Forms.MethodInvoker delegateCloseStatus = new System.Windows.Forms.MethodInvoker(CloseStatusForm);
                this.statusForm.BeginInvoke(delegateCloseStatus);
            }
            else
            {
                statusForm.Close();
                statusForm.Dispose();
            }
        }

        /// <summary>
        /// m_closeBit false means the download did not finish normally, so the window is closed and
        /// the process ends. When true, a "Version" stage moves on to the self-update check and any
        /// other stage goes to the final launch.
        /// </summary>
        private void statusForm_statusFormClose(bool m_closeBit, string m_startUpdate)
        {
            const string completedNotice = "정상적인 업데이트를 완료하였습니다.";
            
            if (!m_closeBit)
            {
                CloseStatusForm();
                GetClose();
            }
            else
            {
                SetNotice(completedNotice);

                if (m_startUpdate == "Version")
                {
                    GetVersionAutoSelfUpdate();
                }
                else
                {
                    GetSelfProcessClose();
                }
            }
        }

        /// <summary>
        /// The final step of every successful path: it prepares the client config, starts the
        /// client and exits.
        /// </summary>
        private void GetSelfProcessClose()
        {
            const string m_notice1 = "환경설정 파일을 설정 중 입니다.";
            const string m_notice2 = "AutoUpdate을 종료하고 Optical Managerment System 프로그램을 시작중입니다.";
            
            SetNotice(m_notice1);
            
            FileInfo OMSServerIP = new FileInfo(Application.StartupPath + @"\OMS_Client.omsc");

            // When OMS_Client.omsc exists, it replaces OMS_Client.exe.config. The old config is
            // deleted first because MoveTo fails if the target exists, and FileInfo.Delete does
            // not throw when the file is missing.
            if (OMSServerIP.Exists)
            {
                FileInfo dataFile = new FileInfo(Application.StartupPath + @"\OMS_Client.exe.config");
                dataFile.Delete();

                // Move the file.
                OMSServerIP.MoveTo(Application.StartupPath + @"\OMS_Client.exe.config");
            }

            SetNotice(m_notice2);

            // Starts the client named by the proxy, with the updater's startup folder as its
            // working directory.
            ProcessStartInfo sInfo = new ProcessStartInfo(dau.GetOMS_appName());
            sInfo.WorkingDirectory = Path.GetDirectoryName(Application.StartupPath + @"\");
            Process.Start(sInfo);

            // Also starts the notice viewer when Notice.txt was updated in the program-file stage.
            if (noticeShow)
            {
                Process pc = new Process();
                pc.StartInfo.WorkingDirectory = Path.GetDirectoryName(Application.StartupPath + @"\");
                pc.StartInfo.FileName = dau.GetUpdateNoticeShow_appName();
                pc.Start();
            }
            // Waits one second after starting the programs, then exits with code 0.
            Thread.Sleep(1000);
            Environment.Exit(0);
        }
	}
}
