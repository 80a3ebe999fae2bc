/*
 * Shows a camera's live video in a window, plays its audio, records to AVI files and keeps its
 * settings in INI files. Background threads (ThreadForDisplay, ThreadForRecord) call Connect again
 * and again until the connection leaves Disconnected. The camera library then reports back through
 * the observer methods, which pass the work to the window's thread through Invoke. Audio bytes
 * from OnPCM collect in a shared memory stream, and the wave player pulls them through Read. The
 * static _conn, th, mode and lastAddress are shared by handlers and workers. The Wi-Fi helpers
 * build a WLAN profile for the camera's SSID and set, connect or delete it on each wireless
 * interface.
 */
using NativeWifi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AiBallAPI;
using NAudio.Wave;
using VistaButtonTest;

namespace AiBallRecorderDemo
{
	/// <summary>
	/// Plays three roles: the window, the observer that receives the camera's callbacks, and the
	/// audio source that the wave player reads from.
	/// </summary>
	public class AiBallDemoForm : System.Windows.Forms.Form, AiBallAPI.IAiBallObserver, NAudio.Wave.IWaveProvider
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pbAiBall;
		private System.Windows.Forms.ToolStripStatusLabel lblRecordProgress;
		private System.Windows.Forms.Label lblSearchStatus;
		private System.Windows.Forms.WebBrowser webBrowser1;
		private System.Windows.Forms.Button btnStartRecording;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.TextBox INFRAIP;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Button btnRecord;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button btnSetup;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button btBrightnessUp;
		private System.Windows.Forms.Button btBrightnessDown;
		private System.Windows.Forms.Button btContrastDown;
		private System.Windows.Forms.Button btContrastUp;
		private System.Windows.Forms.Button btDisconnect;
		private System.Windows.Forms.Button btStopRecord;
		private System.Windows.Forms.Button btSearch;
		private System.Windows.Forms.Button btSnapshot;
		private System.Windows.Forms.ListBox lstAiBalls;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Button btnConnect;
		private VistaButton vistaButton4;
		private VistaButton vistaButton5;
		private RadioButton rbtnuAP;
		private RadioButton rbtnAdhoc;
		private VistaButton vistaButton3;
		private Label lblMode;
		private VistaButton vistaButton1;
		/// <summary>
		/// State of the vistaButton1 record toggle: 1 when idle and 0 after it starts a recording
		/// worker. The recorder and settings view buttons set it back to 1.
		/// </summary>
		public static int flag = 1;
		public static int flg = 1;
		protected string DownloadPath;
		protected string ConfigFilePath;
		/// <summary>
		/// Either "INFRA" or "AP", set by the radio buttons, Load and saving. It is static, so the
		/// worker threads read the same value the handlers set.
		/// </summary>
		private static string mode;
		private string profileXml;
		/// <summary>
		/// The one camera connection. ThreadForDisplay replaces it, and the handlers and observer
		/// callbacks all act on it.
		/// </summary>
		private static AiBallAPI.AiBallConnection _conn;
		/// <summary>
		/// Address of the connection that ThreadForDisplay last built. A later run compares against
		/// it to decide whether to tear down the old connection first.
		/// </summary>
		private static string lastAddress;
		/// <summary>
		/// The camera's address in ad-hoc mode: 192.168.2.1 unless AIBALL_ADHOC_ADDRESS names another.
		/// </summary>
		private static readonly string AdHocAddress = Environment.GetEnvironmentVariable("AIBALL_ADHOC_ADDRESS") ?? "192.168.2.1";
		/// <summary>
		/// Writes one key into a section of an INI file. The handlers here always use section
		/// PREFERENCE.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "WritePrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long WritePrivateProfileString(
		 string section,
		 string key,
		 string val,
		 string filePath);

		/// <summary>
		/// Copies a key's value into retVal, or def when the key or file is missing. size caps how
		/// many characters are copied.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int GetPrivateProfileString(
		 string section,
		 string key,
		 string def,
		 StringBuilder retVal,
		 int size,
		 string filePath);

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the control tree. panel2 (live picture), panel3 (browser) and panel4 (settings)
		/// share the same 640 by 480 rectangle at (89,140). The handlers pick a view by making one
		/// panel visible and hiding the other two. Many controls are created hidden and very small
		/// but are still wired to handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AiBallDemoForm));
			this.lblRecordProgress = new System.Windows.Forms.ToolStripStatusLabel();
			this.lblSearchStatus = new System.Windows.Forms.Label();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.INFRAIP = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnStartRecording = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.btnRecord = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pbAiBall = new System.Windows.Forms.PictureBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.lblMode = new System.Windows.Forms.Label();
			this.rbtnuAP = new System.Windows.Forms.RadioButton();
			this.rbtnAdhoc = new System.Windows.Forms.RadioButton();
			this.vistaButton3 = new VistaButtonTest.VistaButton();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.btnSetup = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.btBrightnessUp = new System.Windows.Forms.Button();
			this.btBrightnessDown = new System.Windows.Forms.Button();
			this.btContrastDown = new System.Windows.Forms.Button();
			this.btContrastUp = new System.Windows.Forms.Button();
			this.btDisconnect = new System.Windows.Forms.Button();
			this.btStopRecord = new System.Windows.Forms.Button();
			this.btSearch = new System.Windows.Forms.Button();
			this.btSnapshot = new System.Windows.Forms.Button();
			this.lstAiBalls = new System.Windows.Forms.ListBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.btnConnect = new System.Windows.Forms.Button();
			this.vistaButton5 = new VistaButtonTest.VistaButton();
			this.vistaButton4 = new VistaButtonTest.VistaButton();
			this.vistaButton1 = new VistaButtonTest.VistaButton();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbAiBall)).BeginInit();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblRecordProgress
			// 
			this.lblRecordProgress.Name = "lblRecordProgress";
			this.lblRecordProgress.Size = new System.Drawing.Size(0, 17);
			// 
			// lblSearchStatus
			// 
			this.lblSearchStatus.AutoSize = true;
			this.lblSearchStatus.Location = new System.Drawing.Point(372, 170);
			this.lblSearchStatus.Name = "lblSearchStatus";
			this.lblSearchStatus.Size = new System.Drawing.Size(0, 13);
			this.lblSearchStatus.TabIndex = 13;
			// 
			// webBrowser1
			// 
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(556, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(640, 480);
			this.webBrowser1.TabIndex = 0;
			this.webBrowser1.Url = new System.Uri("", System.UriKind.Relative);
			// 
			// btnBrowse
			// 
			this.btnBrowse.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnBrowse.Location = new System.Drawing.Point(279, 170);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(52, 21);
			this.btnBrowse.TabIndex = 5;
			this.btnBrowse.Text = "...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// txtPath
			// 
			this.txtPath.BackColor = System.Drawing.SystemColors.Window;
			this.txtPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtPath.Location = new System.Drawing.Point(21, 170);
			this.txtPath.Name = "txtPath";
			this.txtPath.ReadOnly = true;
			this.txtPath.Size = new System.Drawing.Size(252, 21);
			this.txtPath.TabIndex = 3;
			// 
			// INFRAIP
			// 
			this.INFRAIP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.INFRAIP.Location = new System.Drawing.Point(22, 116);
			this.INFRAIP.Name = "INFRAIP";
			this.INFRAIP.Size = new System.Drawing.Size(252, 21);
			this.INFRAIP.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(20, 152);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(139, 15);
			this.label3.TabIndex = 1;
			this.label3.Text = "Folder to store video file:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(20, 98);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(83, 15);
			this.label2.TabIndex = 0;
			this.label2.Text = "URL of Ai-Ball";
			// 
			// btnStartRecording
			// 
			this.btnStartRecording.AutoEllipsis = true;
			this.btnStartRecording.Location = new System.Drawing.Point(12, 489);
			this.btnStartRecording.Name = "btnStartRecording";
			this.btnStartRecording.Size = new System.Drawing.Size(53, 23);
			this.btnStartRecording.TabIndex = 16;
			this.btnStartRecording.Text = "Start Recording";
			this.btnStartRecording.UseVisualStyleBackColor = true;
			this.btnStartRecording.Visible = false;
			this.btnStartRecording.Click += new System.EventHandler(this.btnStartRecording_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// btnRecord
			// 
			this.btnRecord.Location = new System.Drawing.Point(59, 460);
			this.btnRecord.Name = "btnRecord";
			this.btnRecord.Size = new System.Drawing.Size(44, 27);
			this.btnRecord.TabIndex = 17;
			this.btnRecord.UseVisualStyleBackColor = true;
			this.btnRecord.Visible = false;
			this.btnRecord.Click += new System.EventHandler(this.btnRecord_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.pbAiBall);
			this.panel2.Location = new System.Drawing.Point(89, 140);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(640, 480);
			this.panel2.TabIndex = 22;
			// 
			// pbAiBall
			// 
			this.pbAiBall.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.pbAiBall.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbAiBall.Location = new System.Drawing.Point(0, 0);
			this.pbAiBall.Name = "pbAiBall";
			this.pbAiBall.Size = new System.Drawing.Size(640, 480);
			this.pbAiBall.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbAiBall.TabIndex = 1;
			this.pbAiBall.TabStop = false;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.webBrowser1);
			this.panel3.Location = new System.Drawing.Point(89, 140);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(640, 480);
			this.panel3.TabIndex = 2;
			this.panel3.Visible = false;
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.Transparent;
			this.panel4.Controls.Add(this.lblMode);
			this.panel4.Controls.Add(this.rbtnuAP);
			this.panel4.Controls.Add(this.rbtnAdhoc);
			this.panel4.Controls.Add(this.vistaButton3);
			this.panel4.Controls.Add(this.label3);
			this.panel4.Controls.Add(this.INFRAIP);
			this.panel4.Controls.Add(this.btnBrowse);
			this.panel4.Controls.Add(this.label2);
			this.panel4.Controls.Add(this.txtPath);
			this.panel4.Location = new System.Drawing.Point(89, 140);
			this.panel4.Margin = new System.Windows.Forms.Padding(1);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(640, 480);
			this.panel4.TabIndex = 4;
			this.panel4.Visible = false;
			// 
			// lblMode
			// 
			this.lblMode.AutoSize = true;
			this.lblMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMode.Location = new System.Drawing.Point(20, 43);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new System.Drawing.Size(79, 15);
			this.lblMode.TabIndex = 11;
			this.lblMode.Text = "Select Mode:";
			// 
			// rbtnuAP
			// 
			this.rbtnuAP.AutoSize = true;
			this.rbtnuAP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rbtnuAP.Location = new System.Drawing.Point(118, 62);
			this.rbtnuAP.Name = "rbtnuAP";
			this.rbtnuAP.Size = new System.Drawing.Size(96, 19);
			this.rbtnuAP.TabIndex = 10;
			this.rbtnuAP.Text = "Infrastructure";
			this.rbtnuAP.UseVisualStyleBackColor = true;
			this.rbtnuAP.CheckedChanged += new System.EventHandler(this.rbtnuAP_CheckedChanged);
			// 
			// rbtnAdhoc
			// 
			this.rbtnAdhoc.AutoSize = true;
			this.rbtnAdhoc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rbtnAdhoc.Location = new System.Drawing.Point(22, 62);
			this.rbtnAdhoc.Name = "rbtnAdhoc";
			this.rbtnAdhoc.Size = new System.Drawing.Size(90, 19);
			this.rbtnAdhoc.TabIndex = 9;
			this.rbtnAdhoc.Text = "Ad-Hoc/uAP";
			this.rbtnAdhoc.UseVisualStyleBackColor = true;
			this.rbtnAdhoc.CheckedChanged += new System.EventHandler(this.rbtnAdhoc_CheckedChanged);
			// 
			// vistaButton3
			// 
			this.vistaButton3.BackColor = System.Drawing.Color.Transparent;
			this.vistaButton3.BackgroundImage = global::AiBallRecorder.Properties.Resources.save_button_upstate;
			this.vistaButton3.BackgroundImageLayout = ImageLayout.Center;
			this.vistaButton3.BaseColor = System.Drawing.Color.Transparent;
			this.vistaButton3.ButtonColor = System.Drawing.Color.Transparent;
			this.vistaButton3.ButtonStyle = VistaButton.Style.Flat;
			this.vistaButton3.ButtonText = null;
			this.vistaButton3.CausesValidation = false;
			this.vistaButton3.CornerRadius = 18;
			this.vistaButton3.ForeColor = System.Drawing.Color.Transparent;
			this.vistaButton3.GlowColor = System.Drawing.Color.Silver;
			this.vistaButton3.HighlightColor = System.Drawing.Color.Silver;
			this.vistaButton3.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vistaButton3.ImageSize = new System.Drawing.Size(80, 32);
			this.vistaButton3.Location = new System.Drawing.Point(17, 211);
			this.vistaButton3.Margin = new System.Windows.Forms.Padding(0);
			this.vistaButton3.Name = "vistaButton3";
			this.vistaButton3.Size = new System.Drawing.Size(86, 33);
			this.vistaButton3.TabIndex = 8;
			this.vistaButton3.Click += new System.EventHandler(this.vistaButton3_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.btnSetup);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(69, 0);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Configure Ai-Ball";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// btnSetup
			// 
			this.btnSetup.Location = new System.Drawing.Point(486, 291);
			this.btnSetup.Name = "btnSetup";
			this.btnSetup.Size = new System.Drawing.Size(98, 23);
			this.btnSetup.TabIndex = 4;
			this.btnSetup.Text = "Show Setup";
			this.btnSetup.UseVisualStyleBackColor = true;
			this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.btBrightnessUp);
			this.tabPage1.Controls.Add(this.btBrightnessDown);
			this.tabPage1.Controls.Add(this.btContrastDown);
			this.tabPage1.Controls.Add(this.btContrastUp);
			this.tabPage1.Controls.Add(this.btDisconnect);
			this.tabPage1.Controls.Add(this.btStopRecord);
			this.tabPage1.Controls.Add(this.btSearch);
			this.tabPage1.Controls.Add(this.btSnapshot);
			this.tabPage1.Controls.Add(this.lstAiBalls);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(69, 0);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// btBrightnessUp
			// 
			this.btBrightnessUp.BackColor = System.Drawing.Color.Black;
			this.btBrightnessUp.Enabled = false;
			this.btBrightnessUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrightnessUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btBrightnessUp.ForeColor = System.Drawing.Color.White;
			this.btBrightnessUp.Image = ((System.Drawing.Image)(resources.GetObject("btBrightnessUp.Image")));
			this.btBrightnessUp.Location = new System.Drawing.Point(272, 343);
			this.btBrightnessUp.Name = "btBrightnessUp";
			this.btBrightnessUp.Size = new System.Drawing.Size(10, 22);
			this.btBrightnessUp.TabIndex = 5;
			this.btBrightnessUp.Text = "+";
			this.btBrightnessUp.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btBrightnessUp.UseVisualStyleBackColor = false;
			this.btBrightnessUp.Visible = false;
			this.btBrightnessUp.Click += new System.EventHandler(this.btBrightnessUp_Click);
			// 
			// btBrightnessDown
			// 
			this.btBrightnessDown.BackColor = System.Drawing.Color.Black;
			this.btBrightnessDown.Enabled = false;
			this.btBrightnessDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrightnessDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btBrightnessDown.ForeColor = System.Drawing.Color.White;
			this.btBrightnessDown.Image = ((System.Drawing.Image)(resources.GetObject("btBrightnessDown.Image")));
			this.btBrightnessDown.Location = new System.Drawing.Point(236, 337);
			this.btBrightnessDown.Name = "btBrightnessDown";
			this.btBrightnessDown.Size = new System.Drawing.Size(10, 25);
			this.btBrightnessDown.TabIndex = 8;
			this.btBrightnessDown.Text = "-";
			this.btBrightnessDown.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btBrightnessDown.UseVisualStyleBackColor = false;
			this.btBrightnessDown.Visible = false;
			this.btBrightnessDown.Click += new System.EventHandler(this.btBrightnessDown_Click);
			// 
			// btContrastDown
			// 
			this.btContrastDown.BackColor = System.Drawing.Color.Black;
			this.btContrastDown.Enabled = false;
			this.btContrastDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btContrastDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btContrastDown.ForeColor = System.Drawing.Color.White;
			this.btContrastDown.Image = ((System.Drawing.Image)(resources.GetObject("btContrastDown.Image")));
			this.btContrastDown.Location = new System.Drawing.Point(220, 334);
			this.btContrastDown.Name = "btContrastDown";
			this.btContrastDown.Size = new System.Drawing.Size(10, 23);
			this.btContrastDown.TabIndex = 6;
			this.btContrastDown.Text = "-";
			this.btContrastDown.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btContrastDown.UseVisualStyleBackColor = false;
			this.btContrastDown.Visible = false;
			this.btContrastDown.Click += new System.EventHandler(this.btContrastDown_Click);
			// 
			// btContrastUp
			// 
			this.btContrastUp.BackColor = System.Drawing.Color.Black;
			this.btContrastUp.Enabled = false;
			this.btContrastUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btContrastUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btContrastUp.ForeColor = System.Drawing.Color.White;
			this.btContrastUp.Image = ((System.Drawing.Image)(resources.GetObject("btContrastUp.Image")));
			this.btContrastUp.Location = new System.Drawing.Point(204, 339);
			this.btContrastUp.Name = "btContrastUp";
			this.btContrastUp.Size = new System.Drawing.Size(10, 23);
			this.btContrastUp.TabIndex = 7;
			this.btContrastUp.Text = "+";
			this.btContrastUp.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btContrastUp.UseVisualStyleBackColor = false;
			this.btContrastUp.Visible = false;
			this.btContrastUp.Click += new System.EventHandler(this.btContrastUp_Click);
			// 
			// btDisconnect
			// 
			this.btDisconnect.Enabled = false;
			this.btDisconnect.Location = new System.Drawing.Point(170, 341);
			this.btDisconnect.Name = "btDisconnect";
			this.btDisconnect.Size = new System.Drawing.Size(28, 23);
			this.btDisconnect.TabIndex = 0;
			this.btDisconnect.Text = "Disconnect";
			this.btDisconnect.UseVisualStyleBackColor = true;
			this.btDisconnect.Visible = false;
			this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
			// 
			// btStopRecord
			// 
			this.btStopRecord.Enabled = false;
			this.btStopRecord.Location = new System.Drawing.Point(24, 342);
			this.btStopRecord.Name = "btStopRecord";
			this.btStopRecord.Size = new System.Drawing.Size(10, 23);
			this.btStopRecord.TabIndex = 3;
			this.btStopRecord.Text = "Stop Recording";
			this.btStopRecord.UseVisualStyleBackColor = true;
			this.btStopRecord.Visible = false;
			this.btStopRecord.Click += new System.EventHandler(this.btStopRecord_Click);
			// 
			// btSearch
			// 
			this.btSearch.Location = new System.Drawing.Point(138, 340);
			this.btSearch.Name = "btSearch";
			this.btSearch.Size = new System.Drawing.Size(10, 23);
			this.btSearch.TabIndex = 11;
			this.btSearch.Text = "Search";
			this.btSearch.UseVisualStyleBackColor = true;
			this.btSearch.Visible = false;
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			// 
			// btSnapshot
			// 
			this.btSnapshot.Enabled = false;
			this.btSnapshot.Location = new System.Drawing.Point(154, 340);
			this.btSnapshot.Name = "btSnapshot";
			this.btSnapshot.Size = new System.Drawing.Size(10, 23);
			this.btSnapshot.TabIndex = 9;
			this.btSnapshot.Text = "Snapshot";
			this.btSnapshot.UseVisualStyleBackColor = true;
			this.btSnapshot.Visible = false;
			this.btSnapshot.Click += new System.EventHandler(this.btSnapshot_Click);
			// 
			// lstAiBalls
			// 
			this.lstAiBalls.FormattingEnabled = true;
			this.lstAiBalls.Location = new System.Drawing.Point(53, 340);
			this.lstAiBalls.Name = "lstAiBalls";
			this.lstAiBalls.Size = new System.Drawing.Size(79, 4);
			this.lstAiBalls.TabIndex = 12;
			this.lstAiBalls.Visible = false;
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(16, 435);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(77, 18);
			this.tabControl1.TabIndex = 15;
			this.tabControl1.Visible = false;
			// 
			// tabPage3
			// 
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(69, 0);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Preference";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(12, 460);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(38, 23);
			this.btnConnect.TabIndex = 23;
			this.btnConnect.Text = "Connect";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Visible = false;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// vistaButton5
			// 
			this.vistaButton5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton5.BaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton5.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton5.ButtonStyle = VistaButton.Style.Flat;
			this.vistaButton5.ButtonText = null;
			this.vistaButton5.Cursor = Cursors.Hand;
			this.vistaButton5.GlowColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton5.HighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_upstate;
			this.vistaButton5.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vistaButton5.ImageSize = new System.Drawing.Size(76, 76);
			this.vistaButton5.Location = new System.Drawing.Point(7, 260);
			this.vistaButton5.Name = "vistaButton5";
			this.vistaButton5.Size = new System.Drawing.Size(76, 76);
			this.vistaButton5.TabIndex = 27;
			this.vistaButton5.Click += new System.EventHandler(this.vistaButton5_Click);
			// 
			// vistaButton4
			// 
			this.vistaButton4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton4.BaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton4.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton4.ButtonStyle = VistaButton.Style.Flat;
			this.vistaButton4.ButtonText = null;
			this.vistaButton4.Cursor = Cursors.Hand;
			this.vistaButton4.GlowColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton4.HighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_upstate;
			this.vistaButton4.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vistaButton4.ImageSize = new System.Drawing.Size(76, 76);
			this.vistaButton4.Location = new System.Drawing.Point(8, 168);
			this.vistaButton4.Name = "vistaButton4";
			this.vistaButton4.Size = new System.Drawing.Size(76, 76);
			this.vistaButton4.TabIndex = 26;
			this.vistaButton4.Click += new System.EventHandler(this.vistaButton4_Click);
			// 
			// vistaButton1
			// 
			this.vistaButton1.AutoSize = true;
			this.vistaButton1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton1.BaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton1.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton1.ButtonStyle = VistaButton.Style.Flat;
			this.vistaButton1.ButtonText = null;
			this.vistaButton1.CornerRadius = 18;
			this.vistaButton1.ForeColor = System.Drawing.Color.Transparent;
			this.vistaButton1.GlowColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton1.HighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(212)))), ((int)(((byte)(205)))));
			this.vistaButton1.Image = global::AiBallRecorder.Properties.Resources.record_button_upstate;
			this.vistaButton1.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vistaButton1.ImageSize = new System.Drawing.Size(112, 32);
			this.vistaButton1.Location = new System.Drawing.Point(346, 628);
			this.vistaButton1.Name = "vistaButton1";
			this.vistaButton1.Size = new System.Drawing.Size(114, 36);
			this.vistaButton1.TabIndex = 24;
			this.vistaButton1.Click += new System.EventHandler(this.vistaButton1_Click);
			// 
			// AiBallDemoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.WindowFrame;
			this.BackgroundImage = global::AiBallRecorder.Properties.Resources.background4;
			this.ClientSize = new System.Drawing.Size(784, 731);
			this.Controls.Add(this.vistaButton5);
			this.Controls.Add(this.vistaButton4);
			this.Controls.Add(this.vistaButton1);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.btnRecord);
			this.Controls.Add(this.btnStartRecording);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.lblSearchStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "AiBallDemoForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Ai-Ball AV Recorder";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AiBallDemoForm_FormClosing);
			this.Load += new System.EventHandler(this.AiBallDemoForm_Load);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbAiBall)).EndInit();
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private delegate void DrawImageDelegate(AiBallAPI.AiBallConnection aConn, byte[] aData);

		/// <summary>
		/// Called on the camera's thread for each frame. Off the window's thread, it calls itself
		/// again through Invoke, which blocks until the frame is drawn. Exceptions from Invoke,
		/// such as those raised once the window is gone, are dropped.
		/// </summary>
		private void DrawImage(AiBallAPI.AiBallConnection aConn, byte[] aData)
		{
			if (InvokeRequired)
			{
				try
				{
					Invoke(new DrawImageDelegate(DrawImage), aConn, aData);
				}
				catch (Exception ex)
				{
				}
			}
			else
			{
				// Each frame is expected to be a complete encoded image that Image.FromStream can
				// decode. The frame it replaces is shown no more.
				System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(aData));
				// The old image is kept until the picture box has the new one, so it is disposed
				// only after nothing displays it.
				System.Drawing.Image shown = pbAiBall.Image;
				pbAiBall.Image = img;
				if (shown != null)
				{
					shown.Dispose();
				}
			}
		}

		private delegate void UpdateRecordProgressDelegate(AiBallAPI.AiBallConnection aConn, int bytesWritten);

		/// <summary>
		/// Shows the byte count reported by OnRecordProgress, passed to the window's thread the
		/// same way DrawImage does it.
		/// </summary>
		private void UpdateRecordProgress(AiBallAPI.AiBallConnection aConn, int bytesWritten)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new UpdateRecordProgressDelegate(UpdateRecordProgress), aConn, bytesWritten);
				}
				else
				{
					lblRecordProgress.Text = bytesWritten + " bytes written";
				}
			}
			catch (Exception ex)
			{
			}
		}

		private delegate void SearchCompletedDelegate(string[] ips);

		/// <summary>
		/// Runs on the search thread from DoSearch and hops to the window's thread. Three
		/// addresses, for example, give "3 Ai-Balls found" and three list entries. Clearing
		/// _searching lets btSearch_Click start another search.
		/// </summary>
		private void SearchCompleted(string[] ips)
		{
			if (InvokeRequired)
			{
				Invoke(new SearchCompletedDelegate(SearchCompleted), new object[] { ips });
			}
			else
			{
				lblSearchStatus.Text = ips.Length + " Ai-Balls found";
				lstAiBalls.Items.Clear();
				lstAiBalls.Items.AddRange(ips);
				btSearch.Enabled = true;
				_searching = false;
			}
		}

		bool Settings = false;
		bool IsStartStreaming = false;
		AiBallAPI.AiBallEngine _engine;
		NAudio.Wave.IWavePlayer _waveOut;

		/// <summary>
		/// Creates the engine and the audio buffer, then starts the player reading from this form.
		/// It opens on the live-view panel, with the recorder button drawn pressed.
		/// </summary>
		public AiBallDemoForm()
		{
		  
			InitializeComponent();

			_engine = new AiBallEngine();
			_ms = new MemoryStream();
			
			_waveOut = new WaveOut();
			// Init reads WaveFormat, and Play starts calling Read, which reads _ms. _ms must
			// therefore be created before these two lines.
			_waveOut.Init(this);
			_waveOut.Play();

			panel2.Visible = true;
			panel3.Visible = false;
			panel4.Visible = false;

			vistaButton3.Image = global::AiBallRecorder.Properties.Resources.save_button_upstate;
			vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_upstate;
			vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_downstate;
			vistaButton1.Image = global::AiBallRecorder.Properties.Resources.record_button_upstate;
			vistaButton1.Visible = true;

		}

		/// <summary>
		/// Set when the camera reports Streaming. SetButtonState reads it to decide whether a
		/// Disconnected status should start a reconnect.
		/// </summary>
		bool IsStreaming = false;
		private delegate void SetButtonStateDelegate(AiBallAPI.ConnectionStatus status);
		private static System.Threading.ThreadStart ts;
		private static System.Threading.ThreadStart tst;
		/// <summary>
		/// Holds the latest display or record worker. Each new worker overwrites it, so only the
		/// most recent one can be aborted by the handlers or on closing.
		/// </summary>
		private static System.Threading.Thread th;
		/// <summary>
		/// Holds the latest setupthread worker.
		/// </summary>
		private static System.Threading.Thread thr;
		/// <summary>
		/// Sets the camera controls to match the status, on the window's thread. Disconnected
		/// disables all of them except Stop Recording, which it leaves as it was. Streaming enables
		/// the same set. Recording also enables Stop Recording. Search is enabled again for every
		/// status.
		/// </summary>
		private void SetButtonState(AiBallAPI.ConnectionStatus status)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new SetButtonStateDelegate(SetButtonState), status);
				}
				else
				{
					if (status == AiBallAPI.ConnectionStatus.Disconnected)
					{
						// A drop during streaming starts ThreadForDisplay again to reconnect.
						// Clearing IsStreaming means each drop starts only one reconnect thread,
						// until the next Streaming status sets it again. Like the one from Load,
						// it runs in the background, so it does not keep the process alive
						// after the form closes.
						if (IsStreaming == true)
						{
							ts = new System.Threading.ThreadStart(ThreadForDisplay);
							th = new System.Threading.Thread(ts);
							th.IsBackground = true;
							th.Start();
							IsStreaming = false;
						}
						btBrightnessDown.Enabled = false;
						btBrightnessUp.Enabled = false;
						btContrastDown.Enabled = false;
						btContrastUp.Enabled = false;
						btDisconnect.Enabled = false;
						btSnapshot.Enabled = false;
					}
					else if (status == AiBallAPI.ConnectionStatus.Streaming)
					{
						IsStreaming = true;
						btBrightnessDown.Enabled = true;
						btBrightnessUp.Enabled = true;
						btContrastDown.Enabled = true;
						btContrastUp.Enabled = true;
						btDisconnect.Enabled = true;
						btSnapshot.Enabled = true;
					}
					else if (status == AiBallAPI.ConnectionStatus.Recording)
					{
						btBrightnessDown.Enabled = true;
						btBrightnessUp.Enabled = true;
						btContrastDown.Enabled = true;
						btContrastUp.Enabled = true;
						btDisconnect.Enabled = true;
						btStopRecord.Enabled = true;
						btSnapshot.Enabled = true;
					}

					btSearch.Enabled = true;
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// True from the start of ThreadForDisplay until its connection succeeds or first fails or
		/// drops. It lets that first error pass without a message box.
		/// </summary>
		bool _initialConnection = false;

		/// <summary>
		/// The first failure after ThreadForDisplay starts is silent; later failures show a message
		/// box. In both cases the connection at _conn's address is removed and the controls go to
		/// Disconnected. If streaming had begun, that status starts a reconnect thread.
		/// </summary>
		public void OnConnectionError(AiBallAPI.AiBallConnection conn)
		{
			if (_initialConnection)
			{
				_initialConnection = false;
			}
			else
			{
				MessageBox.Show("Error connecting to AiBall");
				
			}
			_engine.RemoveAiBallConnection(_conn.IP);
			SetButtonState(AiBallAPI.ConnectionStatus.Disconnected);
		}

		/// <summary>
		/// Clears the first-attempt flag so later errors are reported, then enables the streaming
		/// controls.
		/// </summary>
		public void OnConnectionSuccessful(AiBallAPI.AiBallConnection conn)
		{
			_initialConnection = false;
			SetButtonState(AiBallAPI.ConnectionStatus.Streaming);
		}

		public void OnFrame(AiBallAPI.AiBallConnection conn, Byte[] frame)
		{
			DrawImage(conn, frame);
		}

		/// <summary>
		/// Appends the camera's audio bytes to the buffer that Read drains. The lock stops an
		/// append from landing in a stream that Read is about to replace.
		/// </summary>
		public void OnPCM(AiBallAPI.AiBallConnection conn, Byte[] pcm)
		{
			lock (_msLock)
			{
				_ms.Write(pcm, 0, pcm.Length);
			}
		}

		/// <summary>
		/// Does the same cleanup as OnConnectionError but never shows a message.
		/// </summary>
		public void OnDisconnect(AiBallAPI.AiBallConnection conn)
		{
			if (_initialConnection)
			{
				_initialConnection = false;
			}
			_engine.RemoveAiBallConnection(_conn.IP);
			SetButtonState(AiBallAPI.ConnectionStatus.Disconnected);

		}

		public void OnRecordProgress(AiBallAPI.AiBallConnection conn, int bytesWritten)
		{
			UpdateRecordProgress(conn, bytesWritten);
		}

		/// <summary>
		/// Infrastructure mode needs a typed address, so the address box is shown. If the box holds
		/// "0" or nothing, a sample hint is put in it instead.
		/// </summary>
		private void rbtnuAP_CheckedChanged(object sender, EventArgs e)
		{
			if (rbtnuAP.Checked)
			{
				INFRAIP.Enabled = true;
				INFRAIP.Visible = true;
				string url = INFRAIP.Text;
				if ((url != "0") && (((url.Length) != 0)))
				{
					INFRAIP.Text = url;
				}
				else
				{
				  INFRAIP.Text = "192.168.1.XXX or example.dyndns.org";
				} 
				label2.Visible = true;
				mode = "INFRA";
			}

		}

		/// <summary>
		/// Ad-hoc mode connects to the fixed ad-hoc address, so the address box and its label are
		/// hidden.
		/// </summary>
		private void rbtnAdhoc_CheckedChanged(object sender, EventArgs e)
		{
			if (rbtnAdhoc.Checked)
			{

				INFRAIP.Enabled = false;
				INFRAIP.Visible = false;
				label2.Visible = false;
				mode = "AP";
			}
		}

		private void btDisconnect_Click(object sender, EventArgs e)
		{

		}

		public static string typeinfo(object ob)
		{
			MessageBox.Show(ob.GetType().ToString());
			MessageBox.Show(ob.GetType().FullName);
			return ob.ToString();
		}
		/// <summary>
		/// Decodes only the first SSIDLength bytes of the fixed-size SSID array as ASCII.
		/// </summary>
		private static string GetStringForSSID(Wlan.Dot11Ssid ssid)
		{
			return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
		}

		/// <summary>
		/// Builds a profile for the camera network's SSID on each wireless interface, sets it, then
		/// deletes it by that name. Afterwards the machine holds no profile under that name. With
		/// config false the SSID comes from key DefaultSSID in ConfigFilePath; with true it comes
		/// from key SSID in preference.ini beside the executable. Any failure ends the method
		/// quietly.
		/// </summary>
		public void Disconnect(bool config)
		{

			try
			{

				NativeWifi.WlanClient wirelessClient = new NativeWifi.WlanClient();

				foreach (NativeWifi.WlanClient.WlanInterface wlanInterface in wirelessClient.Interfaces)
				{


					Wlan.WlanAvailableNetwork[] availNets = wlanInterface.GetAvailableNetworkList(0);
					foreach (Wlan.WlanAvailableNetwork avail in availNets)
					{
						var cipher = avail.dot11DefaultCipherAlgorithm;
					}


					string _default_ssid = "Trek Ai-Ball";

					if (config == false)
					{
						StringBuilder HomeSSid = new StringBuilder(256);

						GetPrivateProfileString("PREFERENCE", "DefaultSSID", "Trek Ai-Ball", HomeSSid, 256, ConfigFilePath);
						string hSSid = HomeSSid.ToString();

						// The read returns its default when the key is absent, so this check only
						// skips an empty value, keeping the built-in name.
						if (hSSid.Length > 0)
						{
							_default_ssid = hSSid;
						}

					}
					else
					{

						StringBuilder newSSid = new StringBuilder(256);
						string iniPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\preference.ini" ;
						GetPrivateProfileString("PREFERENCE", "SSID", "Trek Ai-Ball", newSSid, 256, iniPath);
						string nSSid = newSSid.ToString();
						if (nSSid.Length > 0)
						{
							_default_ssid = nSSid;
						}
 
					}

					// mode "Ad-Hoc" gives an IBSS profile that connects manually. Any other mode
					// gives an ESS profile for a hidden network that connects automatically. Both
					// use open authentication with no encryption.
					if (mode == "Ad-Hoc")
					{
						profileXml = "<?xml version=\"1.0\"?>" +
						 "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
						 "<name>" + _default_ssid + "</name>" +
						 "<SSIDConfig>" +
						 "<SSID>" +
						 "<name>" + _default_ssid + "</name>" +
						 "</SSID>" +
						 "</SSIDConfig>" +
						 "<connectionType>IBSS</connectionType>" +
						 "<connectionMode>manual</connectionMode>" +
						 "<MSM>" +
						 "<security>" +
						 "<authEncryption>" +
						 "<authentication>open</authentication>" +
						 "<encryption>none</encryption>" +
						 "<useOneX>false</useOneX>" +
						 "</authEncryption>" +
						 "</security>" +
						 "</MSM>" +
						 "</WLANProfile>";
					}
					else
					{

						profileXml = "<?xml version=\"1.0\" ?>" +
						 "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
						 "<name>" + _default_ssid + "</name>" +
						 "<SSIDConfig>" +
						 "<SSID>" +
						 "<name>" + _default_ssid + "</name>" +
						 "</SSID>" +
						 "<nonBroadcast>true</nonBroadcast>" +
						 "</SSIDConfig>" +
						 "<connectionType>ESS</connectionType>" +
						 "<connectionMode>auto</connectionMode>" +
						 "<MSM>" +
						 "<security>" +
						 "<authEncryption>" +
						 "<authentication>open</authentication>" +
						 "<encryption>none</encryption>" +
						 "<useOneX>false</useOneX>" +
						 "</authEncryption>" +
						 "</security>" +
						 "</MSM>" +
						 "</WLANProfile>";

					}

					// With overwrite set to true, this replaces any all-user profile of the same
					// name before the profile is deleted.
					wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);

					wlanInterface.DeleteProfile(_default_ssid);
				}
			}
			catch (Exception ex)
			{
			}
		}
		/// <summary>
		/// Chooses the SSID and builds the profile as Disconnect does, but reads both keys from
		/// preference.ini beside the executable, capped at 100 characters. It then asks each
		/// interface to connect with that profile.
		/// </summary>
		public void ConnectWiFi(bool config)
		{
			try
			{
				NativeWifi.WlanClient wirelessClient = new NativeWifi.WlanClient();
				foreach (NativeWifi.WlanClient.WlanInterface wlanInterface in wirelessClient.Interfaces)
				{
					foreach (Wlan.WlanProfileInfo p_info in wlanInterface.GetProfiles())
					{
						string storedXml;
						storedXml = wlanInterface.GetProfileXml(p_info.profileName);
					}

					string _default_ssid = "Trek Ai-Ball";
					if (config == false)
					{
						StringBuilder HomeSSid = new StringBuilder(100);

						GetPrivateProfileString("PREFERENCE", "DefaultSSID", "Trek Ai-Ball", HomeSSid, 100, System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\preference.ini");
						string hSSid = HomeSSid.ToString();
						if (hSSid.Length > 0)
						{
							_default_ssid = hSSid;
						}
					}
					else
					{
						StringBuilder newSSid = new StringBuilder(100);
						string iniPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\preference.ini";
						GetPrivateProfileString("PREFERENCE", "SSID", "Trek Ai-Ball", newSSid, 100, iniPath);
						string nSSid = newSSid.ToString();
						if (nSSid.Length > 0)
						{
							_default_ssid = nSSid;
						}
					}

					if (mode == "Ad-Hoc")
					{
						profileXml = "<?xml version=\"1.0\"?>" +
						"<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
						"<name>" + _default_ssid + "</name>" +
						"<SSIDConfig>" +
						"<SSID>" +
						"<name>" + _default_ssid + "</name>" +
						"</SSID>" +
						"</SSIDConfig>" +
						"<connectionType>IBSS</connectionType>" +
						"<connectionMode>manual</connectionMode>" +
						"<MSM>" +
						"<security>" +
						"<authEncryption>" +
						"<authentication>open</authentication>" +
						"<encryption>none</encryption>" +
						"<useOneX>false</useOneX>" +
						"</authEncryption>" +
						"</security>" +
						"</MSM>" +
						"</WLANProfile>";

					}
					else
					{
						profileXml = "<?xml version=\"1.0\" ?>" +
						 "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
						 "<name>" + _default_ssid + "</name>" +
						 "<SSIDConfig>" +
						 "<SSID>" +
						 "<name>" + _default_ssid + "</name>" +
						 "</SSID>" +
						 "<nonBroadcast>true</nonBroadcast>" +
						 "</SSIDConfig>" +
						 "<connectionType>ESS</connectionType>" +
						 "<connectionMode>auto</connectionMode>" +
						 "<MSM>" +
						 "<security>" +
						 "<authEncryption>" +
						 "<authentication>open</authentication>" +
						 "<encryption>none</encryption>" +
						 "<useOneX>false</useOneX>" +
						 "</authEncryption>" +
						 "</security>" +
						 "</MSM>" +
						 "</WLANProfile>";

					}

					wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);
					// Connect is given the profile name, which here is the same string as the
					// SSID.
					wlanInterface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, _default_ssid);
					Wlan.WlanAvailableNetwork[] availNets = wlanInterface.GetAvailableNetworkList(0);

				}
			}
			catch (Exception ex)
			{
			}
		}
		/// <summary>
		/// Joins the camera network, then records the current connection to a fixed file on drive
		/// C.
		/// </summary>
		private void btRecord_Click(object sender, EventArgs e)
		{
			ConnectWiFi(false);
			_conn.StartRecording(@"c:\test.avi");

		}

		/// <summary>
		/// Puts the controls back into the streaming state before stopping the recording and
		/// clearing the byte count.
		/// </summary>
		private void btStopRecord_Click(object sender, EventArgs e)
		{
			SetButtonState(AiBallAPI.ConnectionStatus.Streaming);
			_conn.StopRecording();
			lblRecordProgress.Text = "";
		}

		/// <summary>
		/// Audio bytes received from the camera but not yet handed to the player.
		/// </summary>
		MemoryStream _ms;
		/// <summary>
		/// Guards _ms, which Read replaces, between OnPCM and Read.
		/// </summary>
		readonly object _msLock = new object();
		/// <summary>
		/// Called by the wave player on its own thread, and it always reports count bytes so
		/// playback keeps going. If the buffer holds count bytes or fewer, it returns silence and
		/// keeps those bytes for a later call. Otherwise it hands out the oldest count bytes and
		/// rebuilds the stream from the rest. For example, 1000 buffered bytes and a count of 640
		/// give 640 bytes out and a new stream of 360.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			lock (_msLock)
			{
				if (_ms.Length <= count)
				{
					Array.Clear(buffer, offset, count);
					return count;
				}

				byte[] b = _ms.ToArray();
				Array.Copy(b, 0, buffer, offset, count);
				_ms.Dispose();
				_ms = new MemoryStream();
				// After this write the position sits at the end, so OnPCM keeps appending after
				// the leftover bytes.
				_ms.Write(b, count, b.Length - count);
				return count;
			}
		}

		private NAudio.Wave.WaveFormat _waveFormat;
		/// <summary>
		/// The player treats every byte from Read as 8000 Hz, 16-bit, mono audio, which is 16000
		/// bytes per second. The camera's PCM must match this format to play at the right speed.
		/// </summary>
		public NAudio.Wave.WaveFormat WaveFormat
		{
			get
			{
				if (_waveFormat == null)
					_waveFormat = new NAudio.Wave.WaveFormat(8000, 16, 1);
				return _waveFormat;
			}
		}

		/// <summary>
		/// Drops the connection and aborts the latest worker. It then stops and frees the player,
		/// so Read is no longer called.
		/// </summary>
		private void AiBallDemoForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_conn != null)
				_conn.Disconnect();

			// th is first set in Load, so it already exists by the time the window can close.
			if (th.IsAlive)
			{
				th.Abort();
			}

			_waveOut.Stop();
			_waveOut.Dispose();


		}

		/// <summary>
		/// Each brightness or contrast button sends its step straight to the current connection.
		/// </summary>
		private void btContrastUp_Click(object sender, EventArgs e)
		{
			_conn.ContrastUp();
		}

		private void btContrastDown_Click(object sender, EventArgs e)
		{
			_conn.ContrastDown();
		}

		private void btBrightnessUp_Click(object sender, EventArgs e)
		{
			_conn.BrightnessUp();
		}

		private void btBrightnessDown_Click(object sender, EventArgs e)
		{
			_conn.BrightnessDown();
		}

		/// <summary>
		/// Saves the current frame to a fixed path on drive C.
		/// </summary>
		private void btSnapshot_Click(object sender, EventArgs e)
		{
			_conn.SaveSnapshot(@"c:\test.jpg");
		}

		/// <summary>
		/// Restores settings from preference.ini in the user's application data folder. Without
		/// that file, it opens the settings panel, suggests the Videos folder and selects
		/// Infrastructure. In both cases it then starts ThreadForDisplay, which reads the mode and
		/// address just set.
		/// </summary>
		private void AiBallDemoForm_Load(object sender, System.EventArgs e)
		{
			StringBuilder setting = new StringBuilder(255);
			ConfigFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Ai-Ball AV Recorder\\preference.ini";

			if (File.Exists(ConfigFilePath))
			{
				// The "0" default marks a missing key. Both it and an empty value lead to the
				// sample hint text.
				GetPrivateProfileString("PREFERENCE", "INFRAIP", "0", setting, 256, ConfigFilePath);
				if ((setting.ToString() != "0") && (setting.ToString().Length != 0))
				{
					INFRAIP.Text = setting.ToString();
				}
				else
				{
					INFRAIP.Text = "192.168.1.XXX or example.dyndns.org";
				}

				// A missing PATH key puts "0" in the folder box.
				GetPrivateProfileString("PREFERENCE", "PATH", "0", setting, 256, ConfigFilePath);
				txtPath.Text = setting.ToString();

				// The profile API matches key names without regard to case, so this reads the MODE
				// key that vistaButton3_Click writes. Any other value leaves mode unset and no
				// radio button checked, and ThreadForDisplay then uses the ad-hoc address.
				GetPrivateProfileString("PREFERENCE", "mode", "0", setting, 256, ConfigFilePath);
				if (setting.ToString() == "AP")
				{
					// Setting Checked raises rbtnAdhoc_CheckedChanged, which also sets mode and
					// hides the address box.
					rbtnAdhoc.Checked = true;
					mode = "AP";
					INFRAIP.Enabled = false;
				}
				else if (setting.ToString() == "INFRA")
				{
					mode = "INFRA";
					rbtnuAP.Checked = true;
				}
			}
			else
			{
				MessageBox.Show("Please save the settings", "Ai-Ball AV Recorder");
				INFRAIP.Text = "";
				DownloadPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
				txtPath.Text = DownloadPath;

				vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_downstate;
				vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_upstate;
				panel2.Visible = false;
				panel3.Visible = false;
				panel4.Visible = true;
				// This raises rbtnuAP_CheckedChanged, which sets mode to INFRA. Because the box
				// was just emptied, it also fills in the sample hint.
				rbtnuAP.Checked = true;
			}

			// A background thread does not keep the process alive once the window closes.
			ts = new System.Threading.ThreadStart(ThreadForDisplay);
			th = new System.Threading.Thread(ts);
			th.IsBackground = true;

			th.Start();
		}

		bool _searching = false;
		/// <summary>
		/// _searching and the disabled button prevent a second search until SearchCompleted resets
		/// both.
		/// </summary>
		private void btSearch_Click(object sender, EventArgs e)
		{
			if (_searching)
				return;
			_searching = true;
			btSearch.Enabled = false;
			lblSearchStatus.Text = "Searching for Ai-Balls...";
			System.Threading.Thread search = new System.Threading.Thread(new System.Threading.ThreadStart(DoSearch));
			search.Start();
		}

		/// <summary>
		/// Runs the blocking search off the window's thread and hands the result to
		/// SearchCompleted.
		/// </summary>
		private void DoSearch()
		{
			string[] ips = _engine.SearchForAiBalls(3000);
			SearchCompleted(ips);
		}

		/// <summary>
		/// Toggles on its own text. Start runs ThreadForRecord and shows a progress page from the
		/// executable's folder. Stop ends the recording, the connection and the Wi-Fi profile, then
		/// aborts th.
		/// </summary>
		private void btnStartRecording_Click(object sender, EventArgs e)
		{
			if (btnStartRecording.Text == "Start Recording")
			{
				btnSetup.Visible=false;
				btnRecord.Enabled = false;
				ts = new System.Threading.ThreadStart(ThreadForRecord);
				th = new System.Threading.Thread(ts);
				th.Start();

				btnStartRecording.Text = "Stop Recording";
				IsStartStreaming = true;

				// Swaps the executable's file name for the page's name. For example,
				// C:\App\rec.exe becomes C:\App\Streaming Progress in Ad.htm.
				string path = System.Windows.Forms.Application.ExecutablePath;
				string[] paths = path.Split('\\');
				paths[paths.Length - 1] = "Streaming Progress in Ad.htm";
				string navpath = "";
				for (int i =0; i<paths.Length;i++)
				{
					if (i < paths.Length-1)
					 navpath = navpath + paths[i] + "\\";
					else
					 navpath = navpath + paths[i] ;
				}

				webBrowser1.Navigate(navpath);

			}
			else if (btnStartRecording.Text == "Stop Recording")
			{
				_conn.StopRecording();
				_conn.Disconnect();
				Disconnect(false);
				_engine.RemoveAiBallConnection(_conn.IP);
				btnRecord.Enabled = true;
				IsStreaming = false;

				btnStartRecording.Text = "Start Recording";
				th.Abort();
			}
		}

		public void writeLog(string str)
		{
		}

		/// <summary>
		/// Builds the single live connection. The address is INFRAIP in Infrastructure mode and the
		/// ad-hoc address setting otherwise.
		/// </summary>
		public void ThreadForDisplay()
		{
			// Set before connecting so that the first connection error stays silent.
			_initialConnection = true;
			// The address box and the picture belong to the window's thread. Once the window is
			// gone there is nothing left to display.
			string infraIP;
			try
			{
				// Reads the address on the window's thread. If the window is gone, Invoke throws
				// and the worker simply ends.
				infraIP = (string)Invoke(new Func<string>(() => INFRAIP.Text));
			}
			catch (Exception)
			{
				return;
			}
			// If the previous connection used this address or the ad-hoc one, it is disconnected,
			// removed from the engine and unsubscribed before the new one is made. The picture is
			// cleared on the window's thread.
			if (lastAddress == infraIP || lastAddress == AdHocAddress)
			{
				_conn.Disconnect();
				_engine.RemoveAiBallConnection(_conn.IP);
				_conn.RemoveObserver(this);
				BeginInvoke(new MethodInvoker(() => pbAiBall.Image = null));
			}
			// Any mode other than INFRA, including an unset mode, connects to the ad-hoc address.
			if (mode == "INFRA")
			{
				_conn = _engine.AddAiBallConnection(infraIP);
				lastAddress = infraIP;
			}
			else
			{
				_conn = _engine.AddAiBallConnection(AdHocAddress);
				lastAddress = AdHocAddress;
			}

			_conn.AddObserver(this);
			// Retries until the status leaves Disconnected. Each pass calls Connect, polls every
			// 500 ms while the status is Connecting, then waits another 500 ms before checking.
			do
			{

				_conn.Connect();
				while (_conn.Status == AiBallAPI.ConnectionStatus.Connecting)
				{
					System.Threading.Thread.Sleep(500);
				}
				System.Threading.Thread.Sleep(500);
			}
			while (_conn.Status == AiBallAPI.ConnectionStatus.Disconnected); 
		}
		/// <summary>
		/// Connects the existing _conn the same way ThreadForDisplay does, without creating a new
		/// connection. It then starts a recording file named from the local time.
		/// </summary>
		public void ThreadForRecord()
		{
			do
			{

				_conn.Connect();
				while (_conn.Status == AiBallAPI.ConnectionStatus.Connecting)
				{
					System.Threading.Thread.Sleep(500);
				}
				System.Threading.Thread.Sleep(500);
			}
			while (_conn.Status == AiBallAPI.ConnectionStatus.Disconnected);
			
			StringBuilder PathGetVal = new StringBuilder(255);

			// "0" is returned when the PATH key is absent. Then, as when it is empty, the file goes
			// to the Videos folder that a first start offers as PATH.
			GetPrivateProfileString("PREFERENCE", "PATH", "0", PathGetVal, 256, ConfigFilePath);

			string path;
			path = PathGetVal.ToString();

			if (path.Length > 0 && path != "0")
			{
				DateTime myDateTime = DateTime.Now;
				int year = myDateTime.Year;
				int month = myDateTime.Month;
				int day = myDateTime.Day;
				int hour = myDateTime.Hour;
				int minute = myDateTime.Minute;
				int second = myDateTime.Second;
				// Padding to two digits makes the names sort by time. At 9:07:02, for example, the
				// name ends in _090702.avi, after the year, month and day digits.
				string monthtmp = month < 10 ? "0" + month.ToString() : month.ToString();
				string daytmp = day < 10 ? "0" + day.ToString() : day.ToString();
				string hourtmp = hour < 10 ? "0" + hour.ToString() : hour.ToString();
				string minutetmp = minute < 10 ? "0" + minute.ToString() : minute.ToString();
				string secondtmp = second < 10 ? "0" + second.ToString() : second.ToString();

				string filename = year.ToString() + monthtmp + daytmp + "_" + hourtmp + minutetmp + secondtmp + ".avi";

				_conn.StartRecording(path + "\\" + filename);
			}
			else
			{

				DateTime myDateTime = DateTime.Now;
				int year = myDateTime.Year;
				int month = myDateTime.Month;
				int day = myDateTime.Day;
				int hour = myDateTime.Hour;
				int minute = myDateTime.Minute;
				int second = myDateTime.Second;
				string monthtmp = month < 10 ? "0" + month.ToString() : month.ToString();
				string daytmp = day < 10 ? "0" + day.ToString() : day.ToString();
				string hourtmp = hour < 10 ? "0" + hour.ToString() : hour.ToString();
				string minutetmp = minute < 10 ? "0" + minute.ToString() : minute.ToString();
				string secondtmp = second < 10 ? "0" + second.ToString() : second.ToString();

				string filename = year.ToString() + monthtmp + daytmp + "_" + hourtmp + minutetmp + secondtmp + ".avi";
				_conn.StartRecording(System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\" + filename);
			}

			System.Threading.Thread.EndThreadAffinity();

		}

		/// <summary>
		/// Writes the address and folder to preference.ini beside the executable, the file
		/// ConnectWiFi reads, rather than to ConfigFilePath.
		/// </summary>
		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{

				string configFilePath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\preference.ini";
				WritePrivateProfileString("PREFERENCE", "INFRAIP", INFRAIP.Text, configFilePath);
				WritePrivateProfileString("PREFERENCE", "PATH", txtPath.Text, configFilePath);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Shows the chosen folder and writes it under key SAVEPATH in ConfigFilePath. The PATH key
		/// that ThreadForRecord reads is written when the settings are saved.
		/// </summary>
		private void btnBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderDialog = new FolderBrowserDialog();
			folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
			if (folderDialog.ShowDialog() == DialogResult.OK )
			{
				string folderpath = folderDialog.SelectedPath;
				DownloadPath = folderpath;
				txtPath.Text = folderpath;
				try
				{

					WritePrivateProfileString("PREFERENCE", "SAVEPATH", DownloadPath, ConfigFilePath);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Waits 15 seconds before opening the camera's setup page at the same address used
		/// in ad-hoc mode.
		/// </summary>
		public void setupthread()
		{
			try
			{
				// Renaming the button to Next makes the following click take the Next branch of
				// btnSetup_Click.
				btnSetup.Text = "Next";

				System.Threading.Thread.Sleep(15000);
				writeLog("pointing to navigate");
				webBrowser1.Dock = DockStyle.None;
				webBrowser1.AllowNavigation = true;
				webBrowser1.Navigate("http://" + AdHocAddress + "/");
				webBrowser1.ScrollBarsEnabled = true;
				writeLog("navigate page in setupthrd");

			}
			catch (Exception ex)
			{

			}
		}
		/// <summary>
		/// Show Setup starts setupthread, then waits 20 seconds before navigating to the setup page
		/// itself. Next restores the label, removes the camera network profile named in
		/// preference.ini beside the executable, and selects the third tab.
		/// </summary>
		private void btnSetup_Click(object sender, EventArgs e)
		{
			if (btnSetup.Text == "Show Setup")
			{
				tst = new System.Threading.ThreadStart(setupthread);
				thr = new System.Threading.Thread(tst);

				thr.Start();
				writeLog("btnSetupstarted");

				System.Threading.Thread.Sleep(20000);
				webBrowser1.Navigate("http://" + AdHocAddress + "/");

			}
			else if (btnSetup.Text == "Next")
			{
				btnSetup.Text = "Show Setup";
				Disconnect(true);
				writeLog("Delete profile from showsetup");
				tabControl1.SelectedIndex = 2;
			}
		}

		/// <summary>
		/// Shows the live view and resets the record toggle.
		/// </summary>
		private void btnRecorder_Click(object sender, EventArgs e)
		{
			if (flag == 0)
			{
				flag = 1;

			}
			panel2.Visible = true;
			panel3.Visible = false;
			panel4.Visible = false;
		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			
			panel2.Visible = false;
			panel3.Visible = false;
			panel4.Visible = true;
		}

		/// <summary>
		/// Shows the browser panel and starts setupthread to load the camera's setup page.
		/// </summary>
		private void btnConfigureAiBall_Click(object sender, EventArgs e)
		{
			flg = 0;
			panel2.Visible = false;
			panel3.Visible = true;
			panel4.Visible = false;
			Settings = true;
			tst = new System.Threading.ThreadStart(setupthread);
			thr = new System.Threading.Thread(tst);

			thr.Start();
			writeLog("btnSetupstarted");
		}

		/// <summary>
		/// Toggles on its text. Connect starts ThreadForRecord on the existing _conn; Disconnect
		/// removes the camera's Wi-Fi profile.
		/// </summary>
		private void btnConnect_Click(object sender, EventArgs e)
		{
			if (btnConnect.Text == "Connect")
			{
				btnRecord.Visible = true;
				ts = new System.Threading.ThreadStart(ThreadForRecord);
				th = new System.Threading.Thread(ts);
				th.Start();

				btnConnect.Text = "Disconnect";

			}
			else if (btnConnect.Text == "Disconnect")
			{
				Disconnect(false);
				btnConnect.Text = "Connect";
				writeLog("Thread stoped");
			}
		}

		/// <summary>
		/// Works like btnStartRecording_Click, except that Stop leaves the Wi-Fi profile alone.
		/// Stop also resets btnStartRecording's label so both toggles agree.
		/// </summary>
		private void btnRecord_Click(object sender, EventArgs e)
		{
			if (btnRecord.Text == "Record")
			{
				btnRecord.Enabled = true;
				ts = new System.Threading.ThreadStart(ThreadForRecord);
				th = new System.Threading.Thread(ts);
				th.Start();
				writeLog("btnStartRecording_Click: Thread started");
				btnRecord.Text = "Stop";
				IsStartStreaming = true;

				string path = System.Windows.Forms.Application.ExecutablePath;
				string[] paths = path.Split('\\');
				paths[paths.Length - 1] = "Streaming Progress in Ad.htm";
				string navpath = "";
				for (int i = 0; i < paths.Length; i++)
				{
					if (i < paths.Length - 1)
						navpath = navpath + paths[i] + "\\";
					else
						navpath = navpath + paths[i];
				}

				webBrowser1.Navigate(navpath);

			}
			else if (btnRecord.Text == "Stop")
			{
				_conn.StopRecording();
				_conn.Disconnect();
				btnRecord.Text = "Record";
				
				_engine.RemoveAiBallConnection(_conn.IP);
				btnRecord.Enabled = true;
				IsStreaming = false;

				btnStartRecording.Text = "Start Recording";
				th.Abort();
				writeLog("Thread stoped");
			}
		}

		/// <summary>
		/// The visible record button. With flag 1 it starts ThreadForRecord and shows the stop
		/// image. With flag 0 it stops the recording, resets the labels and aborts th, but leaves
		/// the connection open, unlike the other Stop paths.
		/// </summary>
		private void vistaButton1_Click(object sender, EventArgs e)
		{
            if (flag == 0)
            {
                flag = 1;
				vistaButton1.Image = global::AiBallRecorder.Properties.Resources.record_button_upstate;
				_conn.StopRecording();
				btnRecord.Text = "Record";
				btnRecord.Enabled = true;
				IsStreaming = false;

				btnStartRecording.Text = "Start Recording";
				th.Abort();
            }

            else if (flag == 1)
            {
				flag = 0;
				vistaButton1.Image = global::AiBallRecorder.Properties.Resources.stop_button_upstate;
				
				btnRecord.Enabled = true;
				ts = new System.Threading.ThreadStart(ThreadForRecord);
				th = new System.Threading.Thread(ts);
				th.Start();
				writeLog("btnStartRecording_Click: Thread started");
				btnRecord.Text = "Stop";
                
            }
		}

		/// <summary>
		/// Saving tears down the live connection, so the next ThreadForDisplay builds a new one
		/// from these settings. It then writes the address, folder and mode to ConfigFilePath.
		/// </summary>
		private void vistaButton3_Click(object sender, EventArgs e)
		{
			if (_conn != null)
			{
				_conn.Disconnect();
				_engine.RemoveAiBallConnection(_conn.IP);
				_conn.RemoveObserver(this);
				pbAiBall.Image = null;
			}
			try
			{
				if (rbtnAdhoc.Checked)
				{
					mode = "AP";
				}
				else if (rbtnuAP.Checked)
				{
					mode = "INFRA";
				}
				
				WritePrivateProfileString("PREFERENCE", "INFRAIP", INFRAIP.Text, ConfigFilePath);
				WritePrivateProfileString("PREFERENCE", "PATH", txtPath.Text, ConfigFilePath);
				WritePrivateProfileString("PREFERENCE", "MODE", mode, ConfigFilePath);

				vistaButton3.Image = global::AiBallRecorder.Properties.Resources.save_button_downstate;
				MessageBox.Show("Settings saved successfully","Ai-Ball AV Recorder");
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// The recorder view aborts the latest worker and starts a new ThreadForDisplay, which
		/// reconnects with the current mode and address.
		/// </summary>
		private void vistaButton4_Click(object sender, EventArgs e)
		{
			if (th.IsAlive)
			{
				th.Abort();
			}
			ts = new System.Threading.ThreadStart(ThreadForDisplay);
			th = new System.Threading.Thread(ts);
			th.IsBackground = true;

			th.Start();
			if (flag == 0)
			{
				flag = 1;

			}
			panel2.Visible = true;
			panel3.Visible = false;
			panel4.Visible = false;

			vistaButton3.Image = global::AiBallRecorder.Properties.Resources.save_button_upstate;
			vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_upstate;
			vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_downstate;
			vistaButton1.Image = global::AiBallRecorder.Properties.Resources.record_button_upstate;
			vistaButton1.Visible = true;
		}

		/// <summary>
		/// The settings view shows panel4, hides the record button and resets the record toggle.
		/// </summary>
		private void vistaButton5_Click(object sender, EventArgs e)
		{
			if (flag == 0)
			{
				flag = 1;

			}
			panel2.Visible = false;
			panel3.Visible = false;
			panel4.Visible = true;

			vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_downstate;
			vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_upstate;
			vistaButton1.Visible = false;
		}

		/// <summary>
		/// Shows the browser panel, resets the record toggle and starts setupthread. After 15
		/// seconds it loads the camera's page at the ad-hoc address.
		/// </summary>
		private void vistaButton6_Click(object sender, EventArgs e)
		{
			if (flag == 0)
			{
				flag = 1;

			}
			flg = 0;
			panel2.Visible = false;
			panel3.Visible = true;
			panel4.Visible = false;
			Settings = true;

			vistaButton5.Image = global::AiBallRecorder.Properties.Resources.settings_button_upstate;
			vistaButton4.Image = global::AiBallRecorder.Properties.Resources.recorder_button_upstate;
			vistaButton1.Visible = false;

			tst = new System.Threading.ThreadStart(setupthread);
			thr = new System.Threading.Thread(tst);

			thr.Start();
		}
	}
}
