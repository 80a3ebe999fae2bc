/*
 * Finds cameras on the local network with an AiBallEngine search and shows them four at a time as
 * a paged grid, each tile fed by its own MainForm and refreshed by a 50 ms timer. Clicking a tile
 * pings its IP and, on a reply, opens that camera full size through a single AiBallConnection
 * whose IAiBallObserver callbacks arrive here. Callbacks and the search thread go through Invoke
 * before they touch any control. PCM audio from the single connection is buffered and pulled back
 * out by NAudio through this form's IWaveProvider members. Camera names live in the parallel
 * arrays cam_ip and cam_name, which are loaded from and saved to an INI file with the Win32
 * profile-string calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AiBallAPI;
using NAudio.Wave;
using System.IO;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Net.NetworkInformation;
using AiBallMultiview.Properties;
using System.Resources;

namespace AiBallMultiview
{
    /// <summary>
    /// One instance is the window, the observer registered on the single-view connection, and the
    /// wave source passed to WaveOut.Init, so all three roles share the same fields.
    /// </summary>
    public class AiBallDemoForm : System.Windows.Forms.Form, AiBallAPI.IAiBallObserver, NAudio.Wave.IWaveProvider
    {
        #region Definition
        private System.Windows.Forms.Button btDisconnect;
        private System.Windows.Forms.ToolStripStatusLabel lblRecordProgress;
        private System.Windows.Forms.Label lblSearchStatus;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer MultiTimer;
        private System.Windows.Forms.Panel Main_Panel;
        private System.Windows.Forms.Panel Connect_Panel;
        private System.Windows.Forms.ListBox lstAiBall;
        private System.Data.DataSet dataSet1;
        private System.Windows.Forms.Panel Search_Panel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.PictureBox PbAiball3;
        private System.Windows.Forms.PictureBox PbAiball1;
        private System.Windows.Forms.PictureBox PbAiball2;
        private System.Windows.Forms.PictureBox PbAiball;
        private VistaButtonTest.VistaButton vistaButton1;
        private System.Windows.Forms.Label mainlabel1;
        private System.Windows.Forms.Label mainlabel2;
        private Label label_ip2;
        private Label label_ip;
        private Label label_ip3;
        private Label label_ip1;
        private Button Bt_Record;
        private Button Bt_Pre;
        private Button Bt_Next;
        private Button Bt_Search;
        private Button Bt_Multi;
        private PictureBox PbAiball_Conn;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem File_Save;
        private ToolStripMenuItem File_Exit;
        private Label label_cam;
        private TextBox INFRAIP;
        private TextBox txtPath;
        private Label label_cam3;
        private Label label_cam2;
        private Label label_cam1;
        private Label label_conn;
        private ToolTip toolTip1;
        private TextBox text_name;
        private ListBox lstAiBall_name;
        private Label label_name;
        private MouseEventHandler text_name_MouseDown;
        #endregion
        #region valiable
        /// <summary>
        /// IP text read from a tile's hidden IP label when a rename starts in Write_Cam_name;
        /// text_name_KeyDown uses it to find the camera being renamed.
        /// </summary>
        private String IP = "";
        /// <summary>
        /// 0 means a drop of the single-view connection is unexpected, and OnDisconnect then shows
        /// the lost-signal message and returns to the start panel. Show_connect sets it to 0, and
        /// every path that leaves the single view or closes the program sets it to 1 first.
        /// </summary>
        private int flag;
        /// <summary>
        /// Set in GO_BACK_SEARCH to the number of IPs the last search returned.
        /// </summary>
        private int Length;
        /// <summary>
        /// Parallel to cam_name by index: entry i pairs a known IP with its display name. Only the
        /// first cam_num entries are valid, and that count is mirrored in the INI key NO_OF_CAM.
        /// </summary>
        private String[] cam_ip = new String[100];
        private String[] cam_name = new String[100];
        /// <summary>
        /// Count of valid cam_ip/cam_name entries and the index at which the next new camera is
        /// stored. Both SearchCompleted and a rename can raise it.
        /// </summary>
        private int cam_num;
        /// <summary>
        /// Folder chosen for recordings, either from File_Save_Click or, on a first start, the
        /// user's Videos folder.
        /// </summary>
        protected string DownloadPath;
        /// <summary>
        /// Set in AiBallDemoForm_Load to preference.ini under the user's application data folder,
        /// and used by every profile read and write.
        /// </summary>
        protected string ConfigFilePath;
        #endregion
        #region Imports
        /// <summary>
        /// Unicode entry point that writes key=val under [section] in the INI file at filePath.
        /// </summary>
        [DllImportAttribute("kernel32", EntryPoint = "WritePrivateProfileStringW", SetLastError = true,
        ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
        CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Unicode entry point that copies the value of key into retVal, writing at most size
        /// characters, or copies def when the key is absent.
        /// </summary>
        [DllImportAttribute("kernel32", EntryPoint = "GetPrivateProfileStringW", SetLastError = true,
        ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
        CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
        #region Delegate
        /// <summary>
        /// Signatures used when Invoke re-runs a method on the window's thread with the same
        /// arguments.
        /// </summary>
        private delegate void SearchCompletedDelegate(String[] ips);
        private delegate void DrawImageDelegate(AiBallConnection aConn, Byte[] aData);
        private delegate void SetButtonStateDelegate(ConnectionStatus status);
        private delegate void multi_search_viewDelegate(byte[] aData,byte[] bData,byte[] cData,byte[] dData);
        #endregion   
        /// <summary>
        /// When disposing is true, releases the designer container, which owns MultiTimer and
        /// toolTip1, before the base form cleans up.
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AiBallDemoForm));
        this.btDisconnect = new System.Windows.Forms.Button();
        this.lblRecordProgress = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblSearchStatus = new System.Windows.Forms.Label();
        this.MultiTimer = new System.Windows.Forms.Timer(this.components);
        this.dataSet1 = new System.Data.DataSet();
        this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
        this.Main_Panel = new System.Windows.Forms.Panel();
        this.mainlabel1 = new System.Windows.Forms.Label();
        this.mainlabel2 = new System.Windows.Forms.Label();
        this.vistaButton1 = new VistaButtonTest.VistaButton();
        this.Connect_Panel = new System.Windows.Forms.Panel();
        this.PbAiball_Conn = new System.Windows.Forms.PictureBox();
        this.label_name = new System.Windows.Forms.Label();
        this.lstAiBall_name = new System.Windows.Forms.ListBox();
        this.label_conn = new System.Windows.Forms.Label();
        this.lstAiBall = new System.Windows.Forms.ListBox();
        this.Search_Panel = new System.Windows.Forms.Panel();
        this.label_cam3 = new System.Windows.Forms.Label();
        this.label_cam2 = new System.Windows.Forms.Label();
        this.label_cam1 = new System.Windows.Forms.Label();
        this.PbAiball3 = new System.Windows.Forms.PictureBox();
        this.PbAiball1 = new System.Windows.Forms.PictureBox();
        this.PbAiball2 = new System.Windows.Forms.PictureBox();
        this.PbAiball = new System.Windows.Forms.PictureBox();
        this.label_ip1 = new System.Windows.Forms.Label();
        this.label_ip2 = new System.Windows.Forms.Label();
        this.label_ip3 = new System.Windows.Forms.Label();
        this.label_ip = new System.Windows.Forms.Label();
        this.text_name = new System.Windows.Forms.TextBox();
        this.label_cam = new System.Windows.Forms.Label();
        this.Bt_Record = new System.Windows.Forms.Button();
        this.Bt_Pre = new System.Windows.Forms.Button();
        this.Bt_Next = new System.Windows.Forms.Button();
        this.Bt_Search = new System.Windows.Forms.Button();
        this.Bt_Multi = new System.Windows.Forms.Button();
        this.menuStrip1 = new System.Windows.Forms.MenuStrip();
        this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.File_Save = new System.Windows.Forms.ToolStripMenuItem();
        this.File_Exit = new System.Windows.Forms.ToolStripMenuItem();
        this.INFRAIP = new System.Windows.Forms.TextBox();
        this.txtPath = new System.Windows.Forms.TextBox();
        this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
        ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
        this.Main_Panel.SuspendLayout();
        this.Connect_Panel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball_Conn)).BeginInit();
        this.Search_Panel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball3)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball2)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball)).BeginInit();
        this.menuStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // btDisconnect
        // 
        this.btDisconnect.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btDisconnect.Enabled = false;
        this.btDisconnect.Location = new System.Drawing.Point(12, 39);
        this.btDisconnect.Name = "btDisconnect";
        this.btDisconnect.Size = new System.Drawing.Size(32, 28);
        this.btDisconnect.TabIndex = 0;
        this.btDisconnect.Text = "Disconnect";
        this.btDisconnect.UseVisualStyleBackColor = true;
        this.btDisconnect.Visible = false;
        this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
        // 
        // lblRecordProgress
        // 
        this.lblRecordProgress.Name = "lblRecordProgress";
        this.lblRecordProgress.Size = new System.Drawing.Size(0, 17);
        // 
        // lblSearchStatus
        // 
        this.lblSearchStatus.AutoSize = true;
        this.lblSearchStatus.BackColor = System.Drawing.Color.Transparent;
        this.lblSearchStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.lblSearchStatus.Location = new System.Drawing.Point(101, 596);
        this.lblSearchStatus.Name = "lblSearchStatus";
        this.lblSearchStatus.Size = new System.Drawing.Size(2, 15);
        this.lblSearchStatus.TabIndex = 13;
        // 
        // MultiTimer
        // 
        this.MultiTimer.Interval = 50;
        this.MultiTimer.Tick += new System.EventHandler(this.MultiTimer_Tick);
        // 
        // dataSet1
        // 
        this.dataSet1.DataSetName = "NewDataSet";
        // 
        // saveFileDialog1
        // 
        this.saveFileDialog1.FileName = "Ai-ball";
        this.saveFileDialog1.Filter = "avi files (*.avi)|*.avi";
        this.saveFileDialog1.Title = "Choose file name";
        // 
        // Main_Panel
        // 
        this.Main_Panel.BackColor = System.Drawing.Color.White;
        this.Main_Panel.Controls.Add(this.mainlabel1);
        this.Main_Panel.Controls.Add(this.mainlabel2);
        this.Main_Panel.Controls.Add(this.vistaButton1);
        this.Main_Panel.Location = new System.Drawing.Point(13, 160);
        this.Main_Panel.Name = "Main_Panel";
        this.Main_Panel.Size = new System.Drawing.Size(481, 423);
        this.Main_Panel.TabIndex = 51;
        // 
        // mainlabel1
        // 
        this.mainlabel1.AutoSize = true;
        this.mainlabel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.mainlabel1.Location = new System.Drawing.Point(155, 202);
        this.mainlabel1.Name = "mainlabel1";
        this.mainlabel1.Size = new System.Drawing.Size(32, 15);
        this.mainlabel1.TabIndex = 67;
        this.mainlabel1.Text = "Click";
        // 
        // mainlabel2
        // 
        this.mainlabel2.AutoSize = true;
        this.mainlabel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.mainlabel2.Location = new System.Drawing.Point(235, 202);
        this.mainlabel2.Name = "mainlabel2";
        this.mainlabel2.Size = new System.Drawing.Size(108, 15);
        this.mainlabel2.TabIndex = 68;
        this.mainlabel2.Text = "to search for Ai-Balls.";
        // 
        // vistaButton1
        // 
        this.vistaButton1.BackColor = System.Drawing.Color.Transparent;
        this.vistaButton1.BackgroundImage = global::AiBallMultiview.Properties.Resources.search_button;
        this.vistaButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.vistaButton1.BaseColor = System.Drawing.Color.Transparent;
        this.vistaButton1.ButtonColor = System.Drawing.Color.DimGray;
        this.vistaButton1.ButtonText = null;
        this.vistaButton1.Enabled = false;
        this.vistaButton1.Location = new System.Drawing.Point(195, 192);
        this.vistaButton1.Name = "vistaButton1";
        this.vistaButton1.Size = new System.Drawing.Size(32, 31);
        this.vistaButton1.TabIndex = 65;
        // 
        // Connect_Panel
        // 
        this.Connect_Panel.BackColor = System.Drawing.Color.Transparent;
        this.Connect_Panel.Controls.Add(this.PbAiball_Conn);
        this.Connect_Panel.Controls.Add(this.label_name);
        this.Connect_Panel.Controls.Add(this.lstAiBall_name);
        this.Connect_Panel.Controls.Add(this.label_conn);
        this.Connect_Panel.Controls.Add(this.lstAiBall);
        this.Connect_Panel.Location = new System.Drawing.Point(13, 158);
        this.Connect_Panel.Name = "Connect_Panel";
        this.Connect_Panel.Size = new System.Drawing.Size(481, 421);
        this.Connect_Panel.TabIndex = 54;
        this.Connect_Panel.Visible = false;
        // 
        // PbAiball_Conn
        // 
        this.PbAiball_Conn.BackColor = System.Drawing.SystemColors.ControlText;
        this.PbAiball_Conn.Cursor = System.Windows.Forms.Cursors.Hand;
        this.PbAiball_Conn.Location = new System.Drawing.Point(0, 26);
        this.PbAiball_Conn.Name = "PbAiball_Conn";
        this.PbAiball_Conn.Size = new System.Drawing.Size(478, 392);
        this.PbAiball_Conn.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.PbAiball_Conn.TabIndex = 54;
        this.PbAiball_Conn.TabStop = false;
        this.PbAiball_Conn.Click += new System.EventHandler(this.PbAiball_Conn_Click);
        // 
        // label_name
        // 
        this.label_name.AutoSize = true;
        this.label_name.Location = new System.Drawing.Point(257, 7);
        this.label_name.Name = "label_name";
        this.label_name.Size = new System.Drawing.Size(0, 13);
        this.label_name.TabIndex = 84;
        // 
        // lstAiBall_name
        // 
        this.lstAiBall_name.FormattingEnabled = true;
        this.lstAiBall_name.Location = new System.Drawing.Point(8, 7);
        this.lstAiBall_name.Name = "lstAiBall_name";
        this.lstAiBall_name.Size = new System.Drawing.Size(25, 17);
        this.lstAiBall_name.TabIndex = 82;
        this.lstAiBall_name.Visible = false;
        // 
        // label_conn
        // 
        this.label_conn.AutoSize = true;
        this.label_conn.Location = new System.Drawing.Point(81, 8);
        this.label_conn.Name = "label_conn";
        this.label_conn.Size = new System.Drawing.Size(0, 13);
        this.label_conn.TabIndex = 79;
        this.label_conn.Visible = false;
        // 
        // lstAiBall
        // 
        this.lstAiBall.BackColor = System.Drawing.SystemColors.ScrollBar;
        this.lstAiBall.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.lstAiBall.ForeColor = System.Drawing.Color.Black;
        this.lstAiBall.FormattingEnabled = true;
        this.lstAiBall.Location = new System.Drawing.Point(38, 8);
        this.lstAiBall.Name = "lstAiBall";
        this.lstAiBall.Size = new System.Drawing.Size(32, 13);
        this.lstAiBall.TabIndex = 55;
        this.lstAiBall.Visible = false;
        // 
        // Search_Panel
        // 
        this.Search_Panel.BackColor = System.Drawing.Color.Transparent;
        this.Search_Panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Search_Panel.Controls.Add(this.label_cam3);
        this.Search_Panel.Controls.Add(this.label_cam2);
        this.Search_Panel.Controls.Add(this.label_cam1);
        this.Search_Panel.Controls.Add(this.PbAiball3);
        this.Search_Panel.Controls.Add(this.PbAiball1);
        this.Search_Panel.Controls.Add(this.PbAiball2);
        this.Search_Panel.Controls.Add(this.PbAiball);
        this.Search_Panel.Controls.Add(this.label_ip1);
        this.Search_Panel.Controls.Add(this.label_ip2);
        this.Search_Panel.Controls.Add(this.label_ip3);
        this.Search_Panel.Controls.Add(this.label_ip);
        this.Search_Panel.Controls.Add(this.text_name);
        this.Search_Panel.Controls.Add(this.label_cam);
        this.Search_Panel.Location = new System.Drawing.Point(16, 158);
        this.Search_Panel.Name = "Search_Panel";
        this.Search_Panel.Size = new System.Drawing.Size(475, 423);
        this.Search_Panel.TabIndex = 59;
        this.Search_Panel.Visible = false;
        // 
        // label_cam3
        // 
        this.label_cam3.AutoSize = true;
        this.label_cam3.Cursor = System.Windows.Forms.Cursors.IBeam;
        this.label_cam3.Location = new System.Drawing.Point(317, 203);
        this.label_cam3.Name = "label_cam3";
        this.label_cam3.Size = new System.Drawing.Size(0, 13);
        this.label_cam3.TabIndex = 72;
        this.label_cam3.Click += new System.EventHandler(this.label_cam3_Click);
        // 
        // label_cam2
        // 
        this.label_cam2.AutoSize = true;
        this.label_cam2.Cursor = System.Windows.Forms.Cursors.IBeam;
        this.label_cam2.Location = new System.Drawing.Point(78, 206);
        this.label_cam2.Name = "label_cam2";
        this.label_cam2.Size = new System.Drawing.Size(0, 13);
        this.label_cam2.TabIndex = 71;
        this.label_cam2.Click += new System.EventHandler(this.label_cam2_Click);
        // 
        // label_cam1
        // 
        this.label_cam1.AutoSize = true;
        this.label_cam1.Cursor = System.Windows.Forms.Cursors.IBeam;
        this.label_cam1.Location = new System.Drawing.Point(317, 10);
        this.label_cam1.Name = "label_cam1";
        this.label_cam1.Size = new System.Drawing.Size(0, 13);
        this.label_cam1.TabIndex = 70;
        this.label_cam1.Click += new System.EventHandler(this.label_cam1_Click);
        // 
        // PbAiball3
        // 
        this.PbAiball3.BackColor = System.Drawing.Color.Black;
        this.PbAiball3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.PbAiball3.Cursor = System.Windows.Forms.Cursors.Hand;
        this.PbAiball3.Location = new System.Drawing.Point(240, 224);
        this.PbAiball3.Name = "PbAiball3";
        this.PbAiball3.Size = new System.Drawing.Size(230, 172);
        this.PbAiball3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.PbAiball3.TabIndex = 60;
        this.PbAiball3.TabStop = false;
        this.PbAiball3.Click += new System.EventHandler(this.PbAiball3_Click);
        // 
        // PbAiball1
        // 
        this.PbAiball1.BackColor = System.Drawing.Color.Black;
        this.PbAiball1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.PbAiball1.Cursor = System.Windows.Forms.Cursors.Hand;
        this.PbAiball1.Location = new System.Drawing.Point(240, 28);
        this.PbAiball1.Name = "PbAiball1";
        this.PbAiball1.Size = new System.Drawing.Size(230, 172);
        this.PbAiball1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.PbAiball1.TabIndex = 60;
        this.PbAiball1.TabStop = false;
        this.PbAiball1.Click += new System.EventHandler(this.PbAiball1_Click);
        // 
        // PbAiball2
        // 
        this.PbAiball2.BackColor = System.Drawing.Color.Black;
        this.PbAiball2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.PbAiball2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.PbAiball2.Cursor = System.Windows.Forms.Cursors.Hand;
        this.PbAiball2.Location = new System.Drawing.Point(4, 224);
        this.PbAiball2.Name = "PbAiball2";
        this.PbAiball2.Size = new System.Drawing.Size(230, 172);
        this.PbAiball2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.PbAiball2.TabIndex = 60;
        this.PbAiball2.TabStop = false;
        this.PbAiball2.Click += new System.EventHandler(this.PbAiball2_Click);
        // 
        // PbAiball
        // 
        this.PbAiball.BackColor = System.Drawing.Color.Black;
        this.PbAiball.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.PbAiball.Cursor = System.Windows.Forms.Cursors.Hand;
        this.PbAiball.Location = new System.Drawing.Point(4, 28);
        this.PbAiball.Name = "PbAiball";
        this.PbAiball.Size = new System.Drawing.Size(230, 172);
        this.PbAiball.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.PbAiball.TabIndex = 37;
        this.PbAiball.TabStop = false;
        this.PbAiball.Click += new System.EventHandler(this.PbAiball_Click);
        // 
        // label_ip1
        // 
        this.label_ip1.AutoSize = true;
        this.label_ip1.Location = new System.Drawing.Point(416, 8);
        this.label_ip1.Name = "label_ip1";
        this.label_ip1.Size = new System.Drawing.Size(0, 13);
        this.label_ip1.TabIndex = 65;
        this.label_ip1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.label_ip1.Visible = false;
        // 
        // label_ip2
        // 
        this.label_ip2.AutoSize = true;
        this.label_ip2.Location = new System.Drawing.Point(192, 203);
        this.label_ip2.Name = "label_ip2";
        this.label_ip2.Size = new System.Drawing.Size(0, 13);
        this.label_ip2.TabIndex = 68;
        this.label_ip2.Visible = false;
        // 
        // label_ip3
        // 
        this.label_ip3.AutoSize = true;
        this.label_ip3.Location = new System.Drawing.Point(416, 203);
        this.label_ip3.Name = "label_ip3";
        this.label_ip3.Size = new System.Drawing.Size(0, 13);
        this.label_ip3.TabIndex = 66;
        this.label_ip3.Visible = false;
        // 
        // label_ip
        // 
        this.label_ip.AutoSize = true;
        this.label_ip.Cursor = System.Windows.Forms.Cursors.IBeam;
        this.label_ip.Location = new System.Drawing.Point(22, 8);
        this.label_ip.Name = "label_ip";
        this.label_ip.Size = new System.Drawing.Size(0, 13);
        this.label_ip.TabIndex = 67;
        this.label_ip.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.label_ip.Visible = false;
        // 
        // text_name
        // 
        this.text_name.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.text_name.Location = new System.Drawing.Point(81, 8);
        this.text_name.Name = "text_name";
        this.text_name.Size = new System.Drawing.Size(76, 13);
        this.text_name.TabIndex = 76;
        this.text_name.Visible = false;
        this.text_name.KeyDown += new System.Windows.Forms.KeyEventHandler(this.text_name_KeyDown);
        // 
        // label_cam
        // 
        this.label_cam.AutoSize = true;
        this.label_cam.Cursor = System.Windows.Forms.Cursors.IBeam;
        this.label_cam.Location = new System.Drawing.Point(83, 10);
        this.label_cam.Name = "label_cam";
        this.label_cam.Size = new System.Drawing.Size(0, 13);
        this.label_cam.TabIndex = 69;
        this.label_cam.Click += new System.EventHandler(this.label_cam_Click);
        // 
        // Bt_Record
        // 
        this.Bt_Record.BackColor = System.Drawing.Color.Transparent;
        this.Bt_Record.BackgroundImage = global::AiBallMultiview.Properties.Resources.record_up;
        this.Bt_Record.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Bt_Record.FlatAppearance.BorderColor = System.Drawing.Color.White;
        this.Bt_Record.FlatAppearance.BorderSize = 0;
        this.Bt_Record.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.Bt_Record.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.Bt_Record.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Bt_Record.ForeColor = System.Drawing.Color.Transparent;
        this.Bt_Record.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
        this.Bt_Record.Location = new System.Drawing.Point(237, 596);
        this.Bt_Record.Name = "Bt_Record";
        this.Bt_Record.Size = new System.Drawing.Size(33, 33);
        this.Bt_Record.TabIndex = 65;
        this.Bt_Record.UseVisualStyleBackColor = false;
        this.Bt_Record.EnabledChanged += new System.EventHandler(this.button_inactive);
        this.Bt_Record.Click += new System.EventHandler(this.Bt_Record_Click);
        this.Bt_Record.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_down);
        // 
        // Bt_Pre
        // 
        this.Bt_Pre.BackColor = System.Drawing.Color.Transparent;
        this.Bt_Pre.BackgroundImage = global::AiBallMultiview.Properties.Resources.left_up;
        this.Bt_Pre.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Bt_Pre.Enabled = false;
        this.Bt_Pre.FlatAppearance.BorderSize = 0;
        this.Bt_Pre.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.Bt_Pre.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.Bt_Pre.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Bt_Pre.Location = new System.Drawing.Point(435, 588);
        this.Bt_Pre.Name = "Bt_Pre";
        this.Bt_Pre.Size = new System.Drawing.Size(26, 31);
        this.Bt_Pre.TabIndex = 66;
        this.Bt_Pre.UseVisualStyleBackColor = false;
        this.Bt_Pre.EnabledChanged += new System.EventHandler(this.button_inactive);
        this.Bt_Pre.Click += new System.EventHandler(this.Bt_Pre_Click);
        this.Bt_Pre.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_down);
        this.Bt_Pre.MouseEnter += new System.EventHandler(this.button_over);
        this.Bt_Pre.MouseLeave += new System.EventHandler(this.button_up);
        this.Bt_Pre.MouseHover += new System.EventHandler(this.button_over);
        // 
        // Bt_Next
        // 
        this.Bt_Next.BackColor = System.Drawing.Color.Transparent;
        this.Bt_Next.BackgroundImage = global::AiBallMultiview.Properties.Resources.right_up;
        this.Bt_Next.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Bt_Next.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Bt_Next.Enabled = false;
        this.Bt_Next.FlatAppearance.BorderSize = 0;
        this.Bt_Next.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.Bt_Next.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.Bt_Next.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Bt_Next.Location = new System.Drawing.Point(462, 588);
        this.Bt_Next.Name = "Bt_Next";
        this.Bt_Next.Size = new System.Drawing.Size(26, 31);
        this.Bt_Next.TabIndex = 67;
        this.Bt_Next.UseVisualStyleBackColor = false;
        this.Bt_Next.EnabledChanged += new System.EventHandler(this.button_inactive);
        this.Bt_Next.Click += new System.EventHandler(this.Bt_Next_Click);
        this.Bt_Next.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_down);
        this.Bt_Next.MouseEnter += new System.EventHandler(this.button_over);
        this.Bt_Next.MouseLeave += new System.EventHandler(this.button_up);
        this.Bt_Next.MouseHover += new System.EventHandler(this.button_over);
        // 
        // Bt_Search
        // 
        this.Bt_Search.BackColor = System.Drawing.Color.Transparent;
        this.Bt_Search.BackgroundImage = global::AiBallMultiview.Properties.Resources.search_up;
        this.Bt_Search.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Bt_Search.FlatAppearance.BorderSize = 0;
        this.Bt_Search.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.Bt_Search.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.Bt_Search.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Bt_Search.Location = new System.Drawing.Point(51, 588);
        this.Bt_Search.Name = "Bt_Search";
        this.Bt_Search.Size = new System.Drawing.Size(33, 33);
        this.Bt_Search.TabIndex = 68;
        this.Bt_Search.UseVisualStyleBackColor = false;
        this.Bt_Search.EnabledChanged += new System.EventHandler(this.button_inactive);
        this.Bt_Search.Click += new System.EventHandler(this.Bt_Search_Click);
        this.Bt_Search.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_down);
        this.Bt_Search.MouseEnter += new System.EventHandler(this.button_over);
        this.Bt_Search.MouseLeave += new System.EventHandler(this.button_up);
        this.Bt_Search.MouseHover += new System.EventHandler(this.button_over);
        // 
        // Bt_Multi
        // 
        this.Bt_Multi.BackColor = System.Drawing.Color.Transparent;
        this.Bt_Multi.BackgroundImage = global::AiBallMultiview.Properties.Resources.multiview_up;
        this.Bt_Multi.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.Bt_Multi.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Bt_Multi.FlatAppearance.BorderSize = 0;
        this.Bt_Multi.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.Bt_Multi.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.Bt_Multi.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Bt_Multi.Location = new System.Drawing.Point(13, 588);
        this.Bt_Multi.Name = "Bt_Multi";
        this.Bt_Multi.Size = new System.Drawing.Size(33, 33);
        this.Bt_Multi.TabIndex = 69;
        this.Bt_Multi.UseVisualStyleBackColor = false;
        this.Bt_Multi.EnabledChanged += new System.EventHandler(this.button_inactive);
        this.Bt_Multi.Click += new System.EventHandler(this.Bt_Multi_Click);
        this.Bt_Multi.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_down);
        this.Bt_Multi.MouseLeave += new System.EventHandler(this.button_up);
        this.Bt_Multi.MouseHover += new System.EventHandler(this.button_over);
        // 
        // menuStrip1
        // 
        this.menuStrip1.BackColor = System.Drawing.Color.Transparent;
        this.menuStrip1.BackgroundImage = global::AiBallMultiview.Properties.Resources.batang;
        this.menuStrip1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.menuStrip1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
        this.menuStrip1.Location = new System.Drawing.Point(0, 0);
        this.menuStrip1.Name = "menuStrip1";
        this.menuStrip1.Size = new System.Drawing.Size(505, 24);
        this.menuStrip1.TabIndex = 73;
        this.menuStrip1.Text = "menuStrip1";
        // 
        // fileToolStripMenuItem
        // 
        this.fileToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.File_Save,
            this.File_Exit});
        this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
        this.fileToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
        this.fileToolStripMenuItem.Text = "File";
        // 
        // File_Save
        // 
        this.File_Save.BackColor = System.Drawing.Color.Transparent;
        this.File_Save.Name = "File_Save";
        this.File_Save.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
        this.File_Save.Size = new System.Drawing.Size(224, 22);
        this.File_Save.Text = "Save video files to...";
        this.File_Save.Click += new System.EventHandler(this.File_Save_Click);
        // 
        // File_Exit
        // 
        this.File_Exit.BackColor = System.Drawing.Color.Transparent;
        this.File_Exit.Name = "File_Exit";
        this.File_Exit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
        this.File_Exit.Size = new System.Drawing.Size(224, 22);
        this.File_Exit.Text = "Exit";
        this.File_Exit.Click += new System.EventHandler(this.File_Exit_Click);
        // 
        // INFRAIP
        // 
        this.INFRAIP.Location = new System.Drawing.Point(12, 59);
        this.INFRAIP.Name = "INFRAIP";
        this.INFRAIP.Size = new System.Drawing.Size(32, 20);
        this.INFRAIP.TabIndex = 75;
        this.INFRAIP.Visible = false;
        this.INFRAIP.WordWrap = false;
        // 
        // txtPath
        // 
        this.txtPath.Location = new System.Drawing.Point(12, 73);
        this.txtPath.Name = "txtPath";
        this.txtPath.Size = new System.Drawing.Size(32, 20);
        this.txtPath.TabIndex = 76;
        this.txtPath.Visible = false;
        // 
        // AiBallDemoForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
        this.BackgroundImage = global::AiBallMultiview.Properties.Resources.background3;
        this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.ClientSize = new System.Drawing.Size(505, 715);
        this.Controls.Add(this.menuStrip1);
        this.Controls.Add(this.txtPath);
        this.Controls.Add(this.INFRAIP);
        this.Controls.Add(this.Bt_Multi);
        this.Controls.Add(this.Bt_Search);
        this.Controls.Add(this.Bt_Next);
        this.Controls.Add(this.Bt_Pre);
        this.Controls.Add(this.Bt_Record);
        this.Controls.Add(this.lblSearchStatus);
        this.Controls.Add(this.btDisconnect);
        this.Controls.Add(this.Main_Panel);
        this.Controls.Add(this.Connect_Panel);
        this.Controls.Add(this.Search_Panel);
        this.Cursor = System.Windows.Forms.Cursors.Arrow;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MainMenuStrip = this.menuStrip1;
        this.MaximizeBox = false;
        this.Name = "AiBallDemoForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Ai-Ball Multiview";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AiBallDemoForm_FormClosing);
        this.Load += new System.EventHandler(this.AiBallDemoForm_Load);
        ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
        this.Main_Panel.ResumeLayout(false);
        this.Main_Panel.PerformLayout();
        this.Connect_Panel.ResumeLayout(false);
        this.Connect_Panel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball_Conn)).EndInit();
        this.Search_Panel.ResumeLayout(false);
        this.Search_Panel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball3)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball1)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball2)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.PbAiball)).EndInit();
        this.menuStrip1.ResumeLayout(false);
        this.menuStrip1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

        }
        #endregion

        #region New way
        #region picture_view
        /// <summary>
        /// Shows one JPEG-style frame of the single-view camera in PbAiball_Conn. A null frame
        /// leaves the current picture unchanged.
        /// </summary>
        private void DrawImage(AiBallConnection aConn, Byte[] aData)
        {
            // From a connection thread, Invoke runs this same method on the window's thread and
            // waits for it to finish. An exception from Invoke, such as one raised while the form
            // is closing, drops that frame.
            if (!InvokeRequired)
            {
                if (aData != null)
                {
                    // The MemoryStream is left open because GDI+ needs the source stream for as
                    // long as the Image is in use. The frame it replaces is shown no more.
                    Image shown = image;
                    image = Image.FromStream(new MemoryStream(aData));
                    PbAiball_Conn.Image = image;
                    if (shown != null)
                    {
                        shown.Dispose();
                    }
                }
            }
            else
            {
                try
                {
                    Invoke(new DrawImageDelegate(DrawImage), aConn, aData);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
        #region Variables
        /// <summary>
        /// The frame now shown in PbAiball_Conn. DrawImage disposes it once the next frame replaces
        /// it.
        /// </summary>
        private System.Drawing.Image image;
        /// <summary>
        /// Zero-based page of the grid. Tile k shows item[page * 4 + k], so page 1 shows indices 4
        /// to 7.
        /// </summary>
        private int page;
        /// <summary>
        /// ts and th hold the thread that Bt_Record_Click starts to run Recordname.
        /// </summary>
        private static ThreadStart ts; 
        private static ThreadStart tst; 
        private static Thread th;
        private static Thread thr;
        /// <summary>
        /// IPs returned by the last search. The search replaces this array, so its length is the
        /// number of cameras found. ip_conn can set entries to null.
        /// </summary>
        private String[] item = new String[100];
        /// <summary>
        /// Display names parallel to item by index. SearchCompleted fills them from cam_name or
        /// gives a new default name.
        /// </summary>
        private String[] item_name = new String[100];
        /// <summary>
        /// Slots 0 to 3 hold the picture currently assigned to each of the four tiles.
        /// </summary>
        private System.Drawing.Image[] img = new System.Drawing.Image[1000];
        /// <summary>
        /// The address most recently parsed by Ping_Connect.
        /// </summary>
        private IPAddress ipAddress;
        /// <summary>
        /// One MainForm per tile: multi feeds top-left PbAiball, multi1 top-right, multi2
        /// bottom-left, multi3 bottom-right. The grid reads their bData, IsConnected and alive().
        /// </summary>
        MainForm multi = new MainForm();
        MainForm multi1 = new MainForm();
        MainForm multi2 = new MainForm();
        MainForm multi3 = new MainForm();
        /// <summary>
        /// The single-view connection. It stays null until connect_aiball first runs, and keeps its
        /// last value after a disconnect.
        /// </summary>
        AiBallConnection _conn;
	    AiBallEngine _engine;
	    /// <summary>
	    /// Built on first use by the WaveFormat getter.
	    /// </summary>
	    WaveFormat _waveFormat;
	    /// <summary>
	    /// Player started in Load with this form as its source. If its creation failed it is null,
	    /// which is why the shutdown paths wrap Stop/Dispose in try.
	    /// </summary>
	    IWavePlayer _waveOut;
        /// <summary>
        /// PCM bytes appended by OnPCM and consumed from the front by Read.
        /// </summary>
        MemoryStream _ms;
        /// <summary>
        /// Guards _ms, which Read replaces, between OnPCM and Read.
        /// </summary>
        readonly object _msLock = new object();
        /// <summary>
        /// The tile that the next multi_search_view call decodes, cycling 0, 1, 2, 3, 0.
        /// </summary>
        int nextTile = 0;
        /// <summary>
        /// True from a search's start until SearchCompleted, so a Search click made in between
        /// returns before starting a second search thread.
        /// </summary>
        bool _searching;
        /// <summary>
        /// Set to 1 when recording starts, so button_inactive leaves Bt_Record's stop image in
        /// place. Leaving the single view resets it to 0.
        /// </summary>
        int intention = 0;
        #endregion
        /// <summary>
        /// _ms is created here, before Load hands this form to WaveOut, so Read and OnPCM never
        /// find it null.
        /// </summary>
        public AiBallDemoForm()
        {
            InitializeComponent();
            _engine = new AiBallEngine();
            _ms = new MemoryStream();
        }
        /// <summary>
        /// Maps a connection status to which of the five buttons are enabled. Each Enabled change
        /// fires button_inactive, which swaps the button images to match.
        /// </summary>
        private void SetButtonState(ConnectionStatus status)
        {
            if (!InvokeRequired)
            {
                switch (status)
                {
                    case ConnectionStatus.Disconnected:
                        Bt_Multi.Enabled = false;
                        Bt_Record.Enabled = false;
                        Bt_Search.Enabled = true;
                        // item is null before the first search, because Load clears it, so the
                        // paging buttons keep their state until results exist.
                        if (item != null)
                        {
                            // Paging is offered only when more than one page exists: 5 found IPs
                            // enable both arrows, while 4 disable them.
                            if (item.Length > 4)
                            {
                                Bt_Next.Enabled = true;
                                Bt_Pre.Enabled = true;
                            }
                            else
                            {
                                Bt_Next.Enabled = false;
                                Bt_Pre.Enabled = false;
                            }
                        }
                        break;
                    case ConnectionStatus.Streaming:
                        Bt_Multi.Enabled = true;
                        Bt_Record.Enabled = true;
                        Bt_Search.Enabled = false;
                        Bt_Next.Enabled = false;
                        Bt_Pre.Enabled = false;
                        break;
                    case ConnectionStatus.Recording:
                        Bt_Multi.Enabled = false;
                        Bt_Record.Enabled = true;
                        Bt_Search.Enabled = false;
                        Bt_Next.Enabled = false;
                        Bt_Pre.Enabled = false;
                        break;
                }
            }
            else
            {
                try
                {
                    Invoke(new SetButtonStateDelegate(SetButtonState), status);
                }
                catch (Exception)
                {
                }
            }
        }
        #region IAiBallObserver Members
        /// <summary>
        /// Reports the failure and returns the buttons to the Disconnected state so a new search
        /// can start.
        /// </summary>
        public void OnConnectionError(AiBallConnection conn)
        {
            MessageBox.Show("Error connecting to AiBall");
            SetButtonState(ConnectionStatus.Disconnected);
        }

        public void OnConnectionSuccessful(AiBallConnection conn)
        {
            SetButtonState(ConnectionStatus.Streaming);
        }

        /// <summary>
        /// Every frame from the single-view connection goes straight to DrawImage, which handles
        /// the thread switch.
        /// </summary>
        public void OnFrame(AiBallConnection conn, Byte[] frame)
        {
            DrawImage(conn, frame);
        }

        /// <summary>
        /// Appends under _msLock because Read may swap _ms for a new stream at the same moment.
        /// </summary>
        public void OnPCM(AiBallConnection conn, Byte[] pcm)
        {
            lock (_msLock)
            {
                _ms.Write(pcm, 0, pcm.Length);
            }
        }

        /// <summary>
        /// Shows the placeholder image, and only when flag is 0 returns to the start panel with the
        /// lost-signal message. Each control is updated through Invoke, and failures are ignored so
        /// a disconnect during shutdown does not throw.
        /// </summary>
        public void OnDisconnect(AiBallConnection conn)
        {
            SetButtonState(ConnectionStatus.Disconnected);
            try
            {
                PbAiball_Conn.Invoke(new MethodInvoker(() => PbAiball_Conn.Image = Resources.Nulldisplay));
            }
            catch (Exception)
            { }
            if (flag == 0)
            {
                try
                {
                    Main_Panel.Invoke(new MethodInvoker(() => Main_Panel.Visible = true));
                    Connect_Panel.Invoke(new MethodInvoker(() => Connect_Panel.Visible = false));
                    MessageBox.Show("We lost the signal");
                }
                catch (Exception)
                {
                }
            }
            try
            {
                lblSearchStatus.Invoke(new MethodInvoker(() => lblSearchStatus.Text = ""));
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Every progress report reasserts the Recording state: Bt_Record stays enabled as the stop
        /// control and the rest are disabled.
        /// </summary>
        public void OnRecordProgress(AiBallConnection conn, int bytesWritten)
        {
            SetButtonState(ConnectionStatus.Recording);
        }
        #endregion
        #region IWaveProvider Members
        /// <summary>
        /// NAudio pulls audio here. If the buffer holds count bytes or fewer, the request is filled
        /// with zeros and the buffered bytes wait for a later call. For example, with 1000 buffered
        /// and count 1600 it returns silence; with 5000 buffered it copies the first 1600, keeps
        /// the other 3400 in a new stream, and returns 1600. The return value is count every time.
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

                // ToArray takes every byte written so far regardless of the stream's position, so
                // nothing already consumed must remain in _ms; rebuilding the stream from the tail
                // keeps that true.
                var b = _ms.ToArray();
                Array.Copy(b, 0, buffer, offset, count);
                _ms.Dispose();
                _ms = new MemoryStream();
                _ms.Write(b, count, b.Length - count);

                return count;
            }
        }
        /// <summary>
        /// 8000 samples a second, 16-bit, one channel, so one second of audio is 8000 × 2 = 16000
        /// bytes of PCM.
        /// </summary>
        public WaveFormat WaveFormat
        {
            get
            {
                if (_waveFormat == null)
                {
                    _waveFormat = new WaveFormat(8000, 16, 1);
                }

                return _waveFormat;
            }

        }
        #endregion
        /// <summary>
        /// Calls disconnect on all four tile sources, which ends the grid streams before the single
        /// view takes over or the program exits.
        /// </summary>
        private void Disconnect_multi()
        {
            if (multi != null)
                multi.disconnect();
            if (multi1 != null)
                multi1.disconnect();
            if (multi2 != null)
                multi2.disconnect();
            if (multi3 != null)
                multi3.disconnect();
        }

        /// <summary>
        /// Assumes _conn was set by connect_aiball; it is reached only from the single view.
        /// </summary>
        private void btDisconnect_Click(object sender, EventArgs e)
        {
            _conn.Disconnect();
            _engine.RemoveAiBallConnection(_conn.IP);
            Main_Panel.Visible = true;
        }
        #region connect
        /// <summary>
        /// Reads the IP from the one entry Show_connect placed and selected in lstAiBall, so that
        /// selection must exist when this runs. The tiles are disconnected only after the single
        /// connection has been started.
        /// </summary>
        private void Connect()
        {
            connect_aiball(lstAiBall.SelectedItem.ToString());
            PbAiball_Conn.Visible = true;
            Disconnect_multi();
        }
        #endregion
        #endregion
        #region search
        /// <summary>
        /// Runs on the worker thread started by Bt_Search_Click and blocks in SearchForAiBalls.
        /// SearchCompleted and SetButtonState both marshal to the window's thread themselves.
        /// </summary>
        private void DoSearch()
        {
            String[] ips = _engine.SearchForAiBalls(3000);
            SearchCompleted(ips);
            SetButtonState(ConnectionStatus.Disconnected);
        }

        /// <summary>
        /// For each found IP, looks up a saved name in cam_ip. An IP with no saved name gets the
        /// name "CAM" + cam_num and is appended to the arrays and the INI file. For example, with
        /// cam_num 2 an unknown IP becomes CAM2, is saved as CAM2_IP and CAM2_NAME, and NO_OF_CAM
        /// is set to 3.
        /// </summary>
        private void SearchCompleted(String[] ips)
        {
            if (!InvokeRequired)
            {
                item = ips;
                for (int walt = 0; walt < 100000; walt++) ;//walt control
                for (int i = 0; i < ips.Length; i++)
                {
                    item_name[i] = "";
                    // There is no break, so if one IP is saved more than once, the last matching
                    // entry gives the name.
                    for (int j = 0; j < cam_num; j++)
                    {
                        if (ips[i] == cam_ip[j])
                        {
                            item_name[i] = cam_name[j];
                        }
                    }
                    if (item_name[i] == "")
                    {
                        item_name[i] = "CAM" + cam_num;
                        cam_name[cam_num] = item_name[i];
                        cam_ip[cam_num] = item[i];
                        WritePrivateProfileString("PREFERENCE", "NO_OF_CAM", (cam_num + 1).ToString(), ConfigFilePath);
                        WritePrivateProfileString("PREFERENCE", "CAM" + cam_num + "_IP", item[i], ConfigFilePath);
                        WritePrivateProfileString("PREFERENCE", "CAM" + cam_num + "_NAME", item_name[i], ConfigFilePath);
                        cam_num++;
                    }
                }
                _searching = false;
                for (int walt = 0; walt < 100; walt++) ;//walt control
                GO_BACK_SEARCH(ips);
            }
            else
            {
                // Called from the search thread, so the work is re-run on the window's thread with
                // the same array.
                Invoke(new SearchCompletedDelegate(SearchCompleted), new object[] { ips });
            }
        }
        #region back
        /// <summary>
        /// Refreshes the grid for the current page from ips. It clears the name labels, shows the
        /// count, stores the list, connects the tiles, then fills the hidden IP labels. ip_text
        /// reads each tile's alive() only after search_connect has connected that tile.
        /// </summary>
        private void GO_BACK_SEARCH(String[] ips)
        {
            this.cam_name_reset();
            lblSearchStatus.Text = ips.Length + " Ai-Balls found";
            Bt_Search.Enabled = true;
            item = ips;
            Length = ips.Length;
            search_connect();
            ip_text();
        }
        private void cam_name_reset()
        {
            label_cam.ResetText();
            label_cam1.ResetText();
            label_cam2.ResetText();
            label_cam3.ResetText();
        }
        /// <summary>
        /// Fills the hidden per-tile IP labels from each source's alive(). Slots past the end of
        /// item, or nulled by ip_conn, are left empty. Renaming matches a camera to its tile
        /// through these labels.
        /// </summary>
        private void ip_text()
        {
            iptext_reset();
            if (item != null)
            {
                if (item.Length > page * 4 && item[page * 4] != null)
                {
                    label_ip.Text = multi.alive();
                }
                if (item.Length > 1 + page * 4 && item[1 + page * 4] != null)
                {
                    label_ip1.Text = multi1.alive();
                }
                if (item.Length > 2 + page * 4 && item[2 + page * 4] != null)
                {
                    label_ip2.Text = multi2.alive();
                }
                if (item.Length > 3 + page * 4 && item[3 + page * 4] != null)
                {
                    label_ip3.Text = multi3.alive();
                }
            }
        }
        private void iptext_reset()
        {
            label_ip.ResetText();
            label_ip1.ResetText();
            label_ip2.ResetText();
            label_ip3.ResetText();

        }
        #endregion
        #region combine back with conn
        /// <summary>
        /// Connects tile k only when item has an entry at page * 4 + k. It also sets the tile's
        /// name, its tooltips and the centred label. For example, with 6 IPs on page 1, tiles 0 and
        /// 1 get indices 4 and 5, and tiles 2 and 3 are skipped. Enabling MultiTimer at the end
        /// starts the tile refresh.
        /// </summary>
        private void search_connect()
        {
            Thread.Sleep(5);
                for (int walt = 0; walt < 100; walt++) ;//walt control
                if (item.Length >= 1 + page * 4)
                {
                    multi.connect(item[page * 4]);
                    label_cam.Text = item_name[page*4];
                    toolTip1.SetToolTip(this.PbAiball, item[page * 4]);
                    toolTip1.SetToolTip(this.label_cam, item[page * 4]);
                    label_location(label_cam, PbAiball);
                }
                if (item.Length >= 2 + page * 4)
                {
                    multi1.connect(item[1 + page * 4]);
                    label_cam1.Text = item_name[1 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball1, item[1 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam1, item[1 + page * 4]);
                    label_location(label_cam1, PbAiball1);
                }
                if (item.Length >= 3 + page * 4)
                {
                    multi2.connect(item[2 + page * 4]);
                    label_cam2.Text = item_name[2 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball2, item[2 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam2, item[2 + page * 4]);
                    label_location(label_cam2, PbAiball2);

                }
                if (item.Length >= 4 + page * 4)
                {
                    multi3.connect(item[3 + page * 4]);
                    label_cam3.Text = item_name[3 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball3, item[3 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam3, item[3 + page * 4]);
                    label_location(label_cam3, PbAiball3);
                }
                for (int walt = 0; walt < 100000; walt++) ;//walt control
                MultiTimer.Enabled = true;
        }
        #endregion
        #region connect to aiball
        /// <summary>
        /// The form is registered as observer before Connect, so it receives the connection's first
        /// success, error or frame callback.
        /// </summary>
        private void connect_aiball(String ip)
        {
            _conn = _engine.AddAiBallConnection(ip);
            _conn.AddObserver(this);
            _conn.Connect();
        }
        #endregion
        #region connect click events
        /// <summary>
        /// Each tile click opens the IP its source reports through alive().
        /// </summary>
        private void PbAiball_Click(object sender, EventArgs e)
        {
            Show_connect(multi.alive());
        }

        private void PbAiball1_Click(object sender, EventArgs e)
        {
            Show_connect(multi1.alive());
        }

        private void PbAiball2_Click(object sender, EventArgs e)
        {
            Show_connect(multi2.alive());
        }

        private void PbAiball3_Click(object sender, EventArgs e)
        {
            Show_connect(multi3.alive());
        }
        /// <summary>
        /// Opens the single view only if the IP answers a ping; otherwise the click does nothing.
        /// flag is set to 0 so a later drop counts as lost signal. lstAiBall is filled and selected
        /// before Connect reads it, and deselected afterwards.
        /// </summary>
        private void Show_connect(String ip)
        {
            bool ping;
            ping = Ping_Connect(ip);
            flag = 0;
            if (ping)
            {
                lstAiBall.Items.Clear();
                lstAiBall.Items.Add(ip);
                lstAiBall.SetSelected(0, true);
                label_conn.Text = ip;
                this.Connect();
                this.Connect_Panel.Visible = true;
                this.Search_Panel.Visible = false;
                this.Main_Panel.Visible = false;
                lstAiBall.SetSelected(0, false);
                // Fills lstAiBall_name, whose selected item Recordname uses to name the recording
                // file.
                Get_CamName(ip);
                toolTip1.SetToolTip(PbAiball_Conn, ip);
            }
        }
        /// <summary>
        /// Finds the display name for ip in item/item_name and shows it centred over the single
        /// view. There is no break, so with a repeated IP the last match wins.
        /// </summary>
        private void Get_CamName(String ip)
        {
            for (int j = 0; j < item.Length; j++)
            {
                if (item[j] == ip)
                {
                    lstAiBall_name.Items.Clear();
                    lstAiBall_name.Items.Add(item_name[j]);
                    lstAiBall_name.SetSelected(0, true);
                    label_name.Text = item_name[j];
                    label_location(label_name,PbAiball_Conn);
                }
            }
        }
        #endregion
        /// <summary>
        /// flag = 1 before disconnecting suppresses the lost-signal message during shutdown. The
        /// try also covers _waveOut being null when audio failed to start. Closing the main form
        /// ends the program; Application.Exit here would raise this event again, without end.
        /// </summary>
        private void AiBallDemoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            flag = 1;
            if (_conn != null)
            {
                _conn.Disconnect();
            }
            try
            {
                _waveOut.Stop();
                _waveOut.Dispose();
            }
            catch (Exception)
            {
            }
            Disconnect_multi();
        }
        /// <summary>
        /// Clears item so SetButtonState leaves paging off, then starts audio playback. Next it
        /// either loads the saved folder and camera list from an existing INI file or, on a first
        /// start, writes the Videos folder as PATH. An audio failure is ignored and leaves the
        /// program without sound.
        /// </summary>
        private void AiBallDemoForm_Load(object sender, EventArgs e)
        {
            item = null;//camname reset
            SetButtonState(ConnectionStatus.Disconnected);
            Main_Panel.Visible = true;
            try
            {
                _waveOut = new WaveOut();
                // Init makes WaveOut pull samples through this form's Read and WaveFormat.
                _waveOut.Init(this);
                _waveOut.Play();
            }
            catch (Exception)
            {
            }
            //preference file
            StringBuilder temp = new StringBuilder(255);
            ConfigFilePath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Ai-Ball Multiview\preference.ini");
            if (File.Exists(ConfigFilePath))
            {
                GetPrivateProfileString("PREFERENCE", "PATH", "0", temp, 256, ConfigFilePath);
                txtPath.Text = temp.ToString();
                GetPrivateProfileString("PREFERENCE", "NO_OF_CAM", "0", temp, 256, ConfigFilePath);
                // A missing NO_OF_CAM yields the default "0", so no cameras are loaded. The loop
                // then reads CAM0_IP/CAM0_NAME up to CAM{n-1}.
                cam_num = STRING_TO_INT(temp.ToString());
                for (int i = 0; i < cam_num; i++)
                {
                    GetPrivateProfileString("PREFERENCE", "CAM" + i + "_IP", "0", temp, 256, ConfigFilePath);
                    cam_ip[i] = temp.ToString();
                    GetPrivateProfileString("PREFERENCE", "CAM" + i + "_NAME", "0", temp, 256, ConfigFilePath);
                    cam_name[i] = temp.ToString();
                }
                return;
            }
            else
            {
                INFRAIP.Text = "";
                DownloadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
                txtPath.Text = DownloadPath;
                WritePrivateProfileString("PREFERENCE", "PATH", DownloadPath, ConfigFilePath);
            }
        }
        #region some function
        /// <summary>
        /// Parses a decimal digit string from right to left, weighting digits by 1, 10, 100 and so
        /// on. For example, "12" gives 2 × 1 + 1 × 10 = 12, and an empty string gives 0. It expects
        /// only the characters '0' to '9'.
        /// </summary>
        private int STRING_TO_INT(String NUM)
        {
            int len, num = 0, temp = 0, digitnum = 1;
            char[] a;
            len = NUM.Length;
            a = NUM.ToCharArray();
            for (int i = len; i != 0; i--)
            {

                // Subtracting 48, the character code of '0', turns a digit character into its
                // value.
                temp = (a[i - 1] - 48) * digitnum;
                num = num + temp;
                digitnum = digitnum * 10;
            }
            return num;
        }
        #endregion

        /// <summary>
        /// Decodes at most one tile's bytes per call and reassigns all four PictureBoxes. A tile
        /// whose source has no frame data shows the Nulldisplay placeholder.
        /// </summary>
        private void multi_search_view(Byte[] aData,Byte[] bData,Byte[] cData,Byte[] dData)
        {
            if (!InvokeRequired)
            {
                // Only one of the four tiles is decoded per tick, in turn through nextTile =
                // 0,1,2,3. At the 50 ms timer interval, each tile gets a new frame every 200 ms,
                // while all four PictureBoxes are reassigned every tick.
                switch (nextTile)
                {
                    case 0:
                        if (aData != null)
                        {
                            img[0] = Image.FromStream(new MemoryStream(aData));
                        }
                        else
                        {
                            img[0] = Resources.Nulldisplay;
                        }
                        nextTile = 1;
                        break;
                    case 1:
                        if (bData != null)
                        {
                            img[1] = Image.FromStream(new MemoryStream(bData));
                        }
                        else
                        {
                            img[1] = Resources.Nulldisplay;
                        }
                        nextTile = 2;
                        break;
                    case 2:
                        if (cData != null)
                        {
                            img[2] = Image.FromStream(new MemoryStream(cData));
                        }
                        else
                        {
                            img[2] = Resources.Nulldisplay;
                        }
                        nextTile = 3;
                        break;
                    case 3:
                        if (dData != null)
                        {
                            img[3] = Image.FromStream(new MemoryStream(dData));
                        }
                        else
                        {
                            img[3] = Resources.Nulldisplay;
                        }
                        nextTile = 0;
                        break;
                }
                for (int walt = 0; walt < 1000; walt++) ;//walt control
                PbAiball.Image = img[0];
                PbAiball1.Image = img[1];
                PbAiball2.Image = img[2];
                PbAiball3.Image = img[3];

                // The name label of each tile whose source is not connected is cleared on every
                // refresh.
                if (multi.IsConnected == false)
                {
                    label_cam.Text = "";
                }
                if (multi1.IsConnected == false)
                {
                    label_cam1.Text = "";
                }
                if (multi2.IsConnected == false)
                {
                    label_cam2.Text = "";
                }
                if (multi3.IsConnected == false)
                {
                    label_cam3.Text = "";
                }
            }
            else
            {
                // MultiTimer is a Windows Forms timer whose ticks already run on the window's
                // thread, so this branch serves only callers on other threads.
                Invoke(new multi_search_viewDelegate(multi_search_view), aData,bData,cData,dData);
            }
        }

        private void MultiTimer_Tick(object sender, EventArgs e)
        {
            // Hands the four sources' bData to multi_search_view every 50 ms while the grid is
            // active.
            multi_search_view(multi.bData,multi1.bData,multi2.bData,multi3.bData);
        }
        /// <summary>
        /// Blanks all four tiles before a new search or page switch, but only when the first tile's
        /// source reports a non-null alive().
        /// </summary>
        private void return_view()
        {
            if (multi.alive() != null)
            {
                PbAiball.Image = null;
                PbAiball1.Image = null;
                PbAiball2.Image = null;
                PbAiball3.Image = null;
            }
        }
        #region connect_change
        /// <summary>
        /// Leaves the single view and returns to the grid. flag is set to 1 first so the deliberate
        /// disconnect shows no lost-signal message. ip_conn then pings every found IP so that
        /// unreachable cameras are nulled before the grid is rebuilt.
        /// </summary>
        private void PbAiball_Conn_Click(object sender, EventArgs e)
        {
            lblSearchStatus.Text = "";
            intention = 0;
            flag = 1;
            this.btDisconnect_Click(sender, e);
            if (this.item != null)
            {
                ip_conn();
                this.GO_BACK_SEARCH(this.item);
            }
            this.Search_Panel.Visible = true;
            this.Connect_Panel.Visible = false;
            this.Main_Panel.Visible = false;
        }
        /// <summary>
        /// Sets to null each entry of item that does not answer a ping, keeping the array length.
        /// ip_text and Ping_Connect skip null entries.
        /// </summary>
        private void ip_conn()
        {
            for (var k = 0; k < item.Length; k++)
            {
                if (!Ping_Connect(item[k]))
                {
                    item[k] = null;
                }
            }
        }
        #endregion
        #region Button event effect
        /// <summary>
        /// Wired to EnabledChanged on all five buttons, and redraws every button's image from its
        /// Enabled state, not just the sender's. An enabled Bt_Record keeps its image while
        /// intention is 1.
        /// </summary>
        private void button_inactive(object sender, System.EventArgs e)
        {
            if (Bt_Multi.Enabled == false)
            {
                Bt_Multi.BackgroundImage = Resources.multiview_inactive;
            }
            else
            {
                Bt_Multi.BackgroundImage = Resources.multiview_up;
            }
            if (Bt_Record.Enabled == false)
            {
                Bt_Record.BackgroundImage = Resources.record_inactive;
            }
            else if (intention == 0)
            {
                Bt_Record.BackgroundImage = Resources.record_up;
            }
            if (Bt_Search.Enabled == false)
            {
                Bt_Search.BackgroundImage = Resources.search_inactive;
            }
            else
            {
                Bt_Search.BackgroundImage = Resources.search_up;
            }
            if (Bt_Next.Enabled == false)
            {
                Bt_Next.BackgroundImage = Resources.right_inactive;
            }
            else
            {
                Bt_Next.BackgroundImage = Resources.right_up;
            }
            if (Bt_Pre.Enabled == false)
            {
                Bt_Pre.BackgroundImage = Resources.left_inactive;
            }
            else
            {
                Bt_Pre.BackgroundImage = Resources.left_up;
            }
        }

        /// <summary>
        /// Shows the pressed image of the button under the mouse. Bt_Record is enabled only by the
        /// Streaming and Recording states, and those come from _conn's callbacks or its recording
        /// toggle, so _conn is set whenever its Status is read here.
        /// </summary>
        private void button_down(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Bt_Multi.Enabled == true && sender.Equals(Bt_Multi))
            {
                Bt_Multi.BackgroundImage = Resources.multiview_down;
            }
            if (Bt_Record.Enabled == true && sender.Equals(Bt_Record))
            {
                if (_conn.Status == ConnectionStatus.Recording)
                {
                    Bt_Record.BackgroundImage = Resources.stop_down;
                }
                else
                {
                    Bt_Record.BackgroundImage = Resources.record_down;
                }
            }
            if (Bt_Search.Enabled == true && sender.Equals(Bt_Search))
            {
                Bt_Search.BackgroundImage = Resources.search_down;
            }
            if (Bt_Next.Enabled == true && sender.Equals(Bt_Next))
            {
                Bt_Next.BackgroundImage = Resources.right_down;
            }
            if (Bt_Pre.Enabled == true && sender.Equals(Bt_Pre))
            {
                Bt_Pre.BackgroundImage = Resources.left_down;
            }
        }

        /// <summary>
        /// Hover image for the sender. Bt_Record has no hover handling and keeps its record or stop
        /// image.
        /// </summary>
        private void button_over(object sender, System.EventArgs e)
        {
            if (Bt_Multi.Enabled == true && sender.Equals(Bt_Multi))
            {
                Bt_Multi.BackgroundImage = Resources.multiview_over;
            }
            if (Bt_Search.Enabled == true && sender.Equals(Bt_Search))
            {
                Bt_Search.BackgroundImage = Resources.search_over;
            }
            if (Bt_Next.Enabled == true && sender.Equals(Bt_Next))
            {
                Bt_Next.BackgroundImage = Resources.right_over;
            }
            if (Bt_Pre.Enabled == true && sender.Equals(Bt_Pre))
            {
                Bt_Pre.BackgroundImage = Resources.left_over;
            }
        }

        /// <summary>
        /// Restores the normal image when the mouse leaves an enabled button.
        /// </summary>
        private void button_up(object sender, EventArgs e)
        {
            if (Bt_Multi.Enabled == true && sender.Equals(Bt_Multi))
            {
                Bt_Multi.BackgroundImage = Resources.multiview_up;
            }
            if (Bt_Search.Enabled == true && sender.Equals(Bt_Search))
            {
                Bt_Search.BackgroundImage = Resources.search_up;
            }
            if (Bt_Next.Enabled == true && sender.Equals(Bt_Next))
            {
                Bt_Next.BackgroundImage = Resources.right_up;
            }
            if (Bt_Pre.Enabled == true && sender.Equals(Bt_Pre))
            {
                Bt_Pre.BackgroundImage = Resources.left_up;
            }
        }
        /// <summary>
        /// Chooses Bt_Record's image from the single connection's current status: inactive when
        /// disconnected, record while streaming, stop while recording.
        /// </summary>
        private void button_Record(object sender, EventArgs e)
        {
            if (_conn.Status == ConnectionStatus.Disconnected)
            {
                Bt_Record.BackgroundImage = Resources.record_inactive;
            }
            else if (_conn.Status == ConnectionStatus.Streaming)
            {
                Bt_Record.BackgroundImage = Resources.record_up;
            }
            else if (_conn.Status == ConnectionStatus.Recording)
                Bt_Record.BackgroundImage = Resources.stop_up;
        }
        #endregion
        #region Button click event
        #region record
        /// <summary>
        /// Toggles recording on the single connection. Stopping returns to the Streaming state and
        /// lets the view be clicked again. Starting runs Recordname on a new thread, sets intention
        /// so the stop image survives button_inactive, and disables PbAiball_Conn so the view
        /// cannot be left while recording.
        /// </summary>
        private void Bt_Record_Click(object sender, EventArgs e)
        {
            if (_conn.Status == ConnectionStatus.Recording)
            {
                _conn.StopRecording();
                lblSearchStatus.Text = "Recorded";
                SetButtonState(ConnectionStatus.Streaming);
                this.PbAiball_Conn.Enabled = true;
                Bt_Record.BackgroundImage = Resources.record_up;               
            }
            else
            {
                Thread.Sleep(1);
                ts = new ThreadStart(Recordname);
                th = new Thread(ts);
                th.Start();                
                intention = 1;
                lblSearchStatus.Text = "Recording...";
                PbAiball_Conn.Enabled = false;
            }
        }
        #endregion
        #region multiview back
        /// <summary>
        /// Returns from the single view to the grid like PbAiball_Conn_Click, but rebuilds it from
        /// the current item list without pinging first.
        /// </summary>
        private void Bt_Multi_Click(object sender, EventArgs e)
        {
            lblSearchStatus.Text = "";
            intention = 0;
            flag = 1;
            this.btDisconnect_Click(sender, e);
            if (this.item != null)
            {
                this.GO_BACK_SEARCH(this.item);
            }
            this.Search_Panel.Visible = true;
            this.Connect_Panel.Visible = false;
            this.Main_Panel.Visible = false;
        }
        #endregion
        #region search
        /// <summary>
        /// Resets to page 0 and ends every grid and single stream before the _searching check, so a
        /// repeated click still disconnects. The search itself runs on a worker thread; this local
        /// th is separate from the static field.
        /// </summary>
        private void Bt_Search_Click(object sender, EventArgs e)
        {
            page = 0;
            iptext_reset();
            this.return_view();
            this.Disconnect_multi();
            if (_conn != null)
            {
                _conn.Disconnect();
            }
            if (_searching)
            {
                return;
            }
            _searching = true;
            this.Search_Panel.Visible = true;
            Bt_Search.Enabled = false;
            this.Main_Panel.Visible = false;
            lblSearchStatus.Text = "Searching...";
            Thread th = new Thread(DoSearch);
            th.Start();
        }
        #endregion
        #region next and back
        /// <summary>
        /// button_over restores the hover image after the click. Stepping back from page 1 to 0
        /// disconnects all four sources and reconnects them to indices 0 to 3, with the timer
        /// stopped during the switch and restarted after it.
        /// </summary>
        private void Bt_Pre_Click(object sender, EventArgs e)
        {
            button_over(sender, e);
            if (page == 0)
            {
                MessageBox.Show("This is first page");
            }
            else
            {
                page--;
                multi.disconnect();
                multi1.disconnect();
                multi2.disconnect();
                multi3.disconnect();
                MultiTimer.Enabled = false;
                return_view();
                if (item.Length >= 1 + page * 4)
                {
                    multi.connect(item[page * 4]);
                    label_cam.Text = item_name[page*4];
                    toolTip1.SetToolTip(this.PbAiball, item[page * 4]);
                    toolTip1.SetToolTip(this.label_cam, item[page * 4]);
                    label_location(label_cam, PbAiball);
                }
                if (item.Length >= 2 + page * 4)
                {
                    multi1.connect(item[1 + page * 4]);
                    label_cam1.Text = item_name[1 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball1, item[1 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam1, item[1 + page * 4]);
                    label_location(label_cam1, PbAiball1);
                }
                if (item.Length >= 3 + page * 4)
                {
                    multi2.connect(item[2 + page * 4]);
                    label_cam2.Text = item_name[2 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball2, item[2 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam2, item[2 + page * 4]);
                    label_location(label_cam2, PbAiball2);
                }
                if (item.Length >= 4 + page * 4)
                {
                    multi3.connect(item[3 + page * 4]);
                    label_cam3.Text = item_name[3 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball3, item[3 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam3, item[3 + page * 4]);
                    label_location(label_cam3, PbAiball3);
                }
                MultiTimer.Enabled = true;
                // Renaming finds a tile's camera by its IP label, so the labels follow the page.
                ip_text();
            }
        }

        private void Bt_Next_Click(object sender, EventArgs e)

        {
            button_over(sender, e);
            // (item.Length - 1) / 4 is the last page index. For example, 9 IPs give 8 / 4 = 2, so
            // pages 0 to 2 exist, while 4 IPs give 0 and there is no next page.
            if((item.Length-1)/4>page)
            {
                multi.disconnect();
                multi1.disconnect();
                multi2.disconnect();
                multi3.disconnect();
                MultiTimer.Enabled = false;
                return_view();
                page++;
                if (item.Length >= 1 + page * 4)
                {
                    multi.connect(item[0 + page * 4]);
                    label_cam.Text = item_name[page * 4];
                    toolTip1.SetToolTip(this.PbAiball, item[page * 4]);
                    toolTip1.SetToolTip(this.label_cam, item[page * 4]);
                    label_location(label_cam, PbAiball);
                }
                if (item.Length >= 2 + page * 4)
                {
                    multi1.connect(item[1 + page * 4]);
                    label_cam1.Text = item_name[1 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball1, item[1 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam1, item[1 + page * 4]);
                    label_location(label_cam1, PbAiball1);
                }
                if (item.Length >= 3 + page * 4)
                {
                    multi2.connect(item[2 + page * 4]);
                    label_cam2.Text = item_name[2 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball2, item[2 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam2, item[2 + page * 4]);
                    label_location(label_cam2, PbAiball2);
                }
                if (item.Length >= 4 + page * 4)
                {
                    multi3.connect(item[3 + page * 4]);
                    label_cam3.Text = item_name[3 + page * 4];
                    toolTip1.SetToolTip(this.PbAiball3, item[3 + page * 4]);
                    toolTip1.SetToolTip(this.label_cam3, item[3 + page * 4]);
                    label_location(label_cam3, PbAiball3);
                }
                MultiTimer.Enabled = true;
                // Renaming finds a tile's camera by its IP label, so the labels follow the page.
                ip_text();
            }
            else MessageBox.Show("no more Aiball");
        }
        #endregion
        #endregion

        #region Multicast ping

        /// <summary>
        /// Sends one ICMP echo with a 120 ms timeout and DontFragment set, and returns true only on
        /// IPStatus.Success. A null ip returns false without sending. Text that is not an IP
        /// address makes IPAddress.Parse throw.
        /// </summary>
        public bool Ping_Connect(String ip)//Don't remove. It's use for can't connect Ai-Ball
        {
            int answered=0;
            if ((ip != null) )
            {
                this.ipAddress = IPAddress.Parse(ip);

                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128, 
                // but change the fragmentation behavior.
                options.DontFragment = true;

                string data = "Are you alive?";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 120;
                PingReply reply = pingSender.Send(ipAddress, timeout, buffer, options);
                pingSender.Dispose();
                if (reply.Status == IPStatus.Success)
                {
                    answered = 1;
                }
                else
                {
                    answered = 0;
                }
            }
            if (answered == 1)
            {
                return true;
            }
            return false;
        }
        #endregion 

        #region record

        /// <summary>
        /// Starts recording on the single connection to an .avi file named from the selected entry
        /// of lstAiBall_name plus the current time, in the form name_DDMMYY_HHMM. For example, CAM0
        /// at 09:05 gives a name ending in _0905.avi.
        /// </summary>
        public void Recordname()
        {
            // Started on its own thread; the button and the name list are the window's.
            if (InvokeRequired)
            {
                // Called from the thread Bt_Record_Click starts, so the work is re-run on the
                // window's thread and this call returns.
                Invoke(new MethodInvoker(Recordname));
                return;
            }
            Bt_Record.BackgroundImage=Resources.stop_up;
            
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString("PREFERENCE", "PATH", "0", temp, 256, ConfigFilePath);
            String RPATH=temp.ToString();
            // "0" is the default when PATH is absent; then, as when it is empty, the file goes to
            // the Videos folder that a first start writes as PATH.
            if (RPATH.Length > 0 && RPATH != "0")
            {
                DateTime thisday = DateTime.Now;
                int year = thisday.Year, month = thisday.Month, day = thisday.Day, hour = thisday.Hour, min = thisday.Minute, sec = thisday.Second;
                String year_two=year.ToString();
                // A four-digit year loses its first two characters, leaving the last two digits
                // for the file name.
                if (year.ToString().Length == 4)
                {
                    year_two = year_two.Remove(0, 2);
                }
                String temp_month, temp_day, temp_hour, temp_min, temp_sec,temp_year;
                // Each part is padded to two digits, so month 7 becomes "07".
                temp_month = month < 10 ? "0" + month.ToString() : month.ToString();
                temp_day = day < 10 ? "0" + day.ToString() : day.ToString();
                temp_hour = hour < 10 ? "0" + hour.ToString() : hour.ToString();
                temp_min = min < 10 ? "0" + min.ToString() : min.ToString();
                temp_sec = sec < 10 ? "0" + sec.ToString() : sec.ToString();
                _conn.StartRecording(RPATH + "\\" + lstAiBall_name.SelectedItem.ToString() + "_" + temp_day + temp_month + year_two + "_" + temp_hour + temp_min  + ".avi");
            }
            else
            {
                DateTime thisday = DateTime.Now;
                int year = thisday.Year, month = thisday.Month, day = thisday.Day, hour = thisday.Hour, min = thisday.Minute, sec = thisday.Second;
                String year_two=year.ToString();
                if (year.ToString().Length == 4)
                {
                    year_two = year_two.Remove(0, 2);
                }
                String temp_month, temp_day, temp_hour, temp_min, temp_sec, temp_year;
                temp_month = month < 10 ? "0" + month.ToString() : month.ToString();
                temp_day = day < 10 ? "0" + day.ToString() : day.ToString();
                temp_hour = hour < 10 ? "0" + hour.ToString() : hour.ToString();
                temp_min = min < 10 ? "0" + min.ToString() : min.ToString();
                temp_sec = sec < 10 ? "0" + sec.ToString() : sec.ToString();
                // Same name as the branch above, but the file goes to the user's Videos folder.
                _conn.StartRecording(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\" + lstAiBall_name.SelectedItem.ToString() + "_" + temp_day + temp_month + year_two + "_" + temp_hour + temp_min + ".avi");
            }
            
        }
        #endregion
        #region Change Cam name       
        #region Rename reaction
        /// <summary>
        /// Enter saves the typed name for the camera whose IP was captured in Write_Cam_name. It
        /// renames every saved entry with that IP, or appends a new entry and INI keys when there
        /// is none. It then updates item_name and the tile whose hidden IP label matches. An empty
        /// name is rejected with a message and the box stays open.
        /// </summary>
        private void text_name_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (text_name.Text != "")
                {
                    int found = 0;
                    for (int i = 0; i < cam_num; i++)
                    {
                        // There is no break, so every saved entry with this IP gets the new name
                        // and its INI key is rewritten.
                        if (IP == cam_ip[i])
                        {
                            cam_name[i] = text_name.Text;
                            WritePrivateProfileString("PREFERENCE", "CAM" + i + "_NAME", text_name.Text, ConfigFilePath);
                            found = 1;
                        }
                    }
                    if (found == 0)
                    {
                        cam_ip[cam_num] = IP;
                        cam_name[cam_num] = text_name.Text;
                        WritePrivateProfileString("PREFERENCE", "NO_OF_CAM", (cam_num + 1) + "", ConfigFilePath);
                        WritePrivateProfileString("PREFERENCE", "CAM" + cam_num + "_IP", IP, ConfigFilePath);
                        WritePrivateProfileString("PREFERENCE", "CAM" + cam_num + "_NAME", text_name.Text, ConfigFilePath);
                        cam_num++;
                    }
                    int j;
                    // Stops at the first item equal to IP. IP comes from a tile label, which is
                    // empty for a tile without a camera; then no tile shows the name.
                    for (j = 0; j < item.Length && IP != item[j]; j++) ;
                    if (j < item.Length)
                    {
                        item_name[j] = text_name.Text;
                        if (item[j] == label_ip.Text)
                        {
                            label_cam.Text = item_name[j];
                            label_location(label_cam, PbAiball);
                        }
                        else if (item[j] == label_ip1.Text)
                        {
                            label_cam1.Text = item_name[j];
                            label_location(label_cam1, PbAiball1);
                        }
                        else if (item[j] == label_ip2.Text)
                        {
                            label_cam2.Text = item_name[j];
                            label_location(label_cam2, PbAiball2);
                        }
                        else if (item[j] == label_ip3.Text)
                        {
                            label_cam3.Text = item_name[j];
                            label_location(label_cam3, PbAiball3);
                        }
                    }
                    text_name.Visible=false;
                    MessageBox.Show("Save Success");
                }
                else
                {
                    MessageBox.Show("Please type correctly");
                }

            }
        }
        #endregion
        #region Click label_cam
        /// <summary>
        /// Each name label starts a rename for its own tile, paired with that tile's hidden IP
        /// label.
        /// </summary>
        private void label_cam1_Click(object sender, EventArgs e)
        {
            Write_Cam_name(label_ip1, label_cam1);
        }

        private void label_cam2_Click(object sender, EventArgs e)
        {
            Write_Cam_name(label_ip2, label_cam2);
        }

        private void label_cam3_Click(object sender, EventArgs e)
        {
            Write_Cam_name(label_ip3, label_cam3);
        }
        private void label_cam_Click(object sender, EventArgs e)
        {
            Write_Cam_name(label_ip, label_cam);
        }
        #endregion
        /// <summary>
        /// Captures the tile's IP, lays text_name over the name label with the current name, and
        /// hides the label. Pressing Enter in text_name finishes the rename.
        /// </summary>
        private void Write_Cam_name(Label ip,Label cam)
        {
            IP = ip.Text;
            text_name.Location = cam.Location;
            text_name.Visible=true;
            text_name.Text = cam.Text;
            cam.Visible = false;
        }
        /// <summary>
        /// Centres center horizontally over control and keeps its Y. For example, PbAiball1 at Left
        /// 240, Width 230 has its middle at 355, so a label 40 wide moves to X 335. It also makes
        /// the label visible again, which brings back a label hidden by a rename.
        /// </summary>
        private void label_location(Control center, Control control)
        {
            center.Location = new Point((control.Left + control.Width / 2) - (center.Width / 2), center.Location.Y);
            center.Visible = true;
        }
        #endregion

        #region Menustrip events
        /// <summary>
        /// Runs the same steps as AiBallDemoForm_FormClosing, with flag set first, then calls
        /// Application.Exit, which closes the form and so runs FormClosing's steps once more.
        /// </summary>
        private void File_Exit_Click(object sender, EventArgs e)
        {
            flag = 1;
            if (_conn != null)
            {
                _conn.Disconnect();
            }
            try
            {
                _waveOut.Stop();
                _waveOut.Dispose();
            }
            catch (Exception)
            {
            }
            Disconnect_multi();
            Application.Exit();
        }

        /// <summary>
        /// Lets the user pick a recordings folder and stores it under both SAVEPATH and PATH. Load
        /// and Recordname read only PATH.
        /// </summary>
        private void File_Save_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                string s = fbd.SelectedPath;
                DownloadPath = s;
                txtPath.Text = s;
                try
                {
                    WritePrivateProfileString("PREFERENCE", "SAVEPATH", DownloadPath, ConfigFilePath);
                }

                catch (Exception ex1)
                {
                    MessageBox.Show(ex1.ToString());
                }
                try
                {
                    WritePrivateProfileString("PREFERENCE", "PATH", txtPath.Text, ConfigFilePath);
                    MessageBox.Show("Settings saved successfully", "Ai-Ball Multivew", MessageBoxButtons.OK);

                }
                catch (Exception )
                {
                }
            }
        }
        
        #endregion
        #endregion
    }
}
