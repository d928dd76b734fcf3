/*
 * Windows Forms tool that writes Intel HEX files to a board's flash over a serial port. It has two
 * tabs. The preloader tab works at 9600 baud: it sends a built-in loader, then streams the file
 * one record at a time. The firmware tab works at 115200 baud: it talks to code already on the
 * board, erases flash, writes pre-parsed records and can then send bulksrc.iic. Each button checks
 * the port, board and file, then packs them into one comma-separated argument for portWorker, and
 * DoWork picks its path from the third field. The worker reports back through ReportProgress,
 * using negative codes for log lines and 0..1000 for the progress bar; the static _isPortFinished
 * flag marks whether a run is active, and a one-second timer keeps the file lists in step with the
 * working directory.
 */
namespace ST10Programmer
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Reflection;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using ST10Programmer.Properties;
    using System.ComponentModel;

    /// <summary>
    /// Holds both tabs' controls and all of the transfer logic. Every port read and write runs on
    /// portWorker's thread, while the click handlers and ProgressChanged run on the UI thread.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static, so the worker method and the UI handlers see the same value; true means no
        /// transfer is running. It is set false just before RunWorkerAsync and set true again on
        /// the exit paths of DoWork, including a failed port open.
        /// </summary>
        static bool _isPortFinished;
	    /// <summary>
	    /// Starts true in the constructor, which then calls toolStripAdvanced_Click once to flip
	    /// it, so the form opens in simple mode with the file lists disabled.
	    /// </summary>
	    bool isAdvancedMode;
        System.Windows.Forms.TabControl    tabControl1;
        System.Windows.Forms.TabPage       tabPreloader;
        System.Windows.Forms.TabPage       tabFirmware;
        private System.Windows.Forms.StatusStrip        statusStrip1;
        private System.Windows.Forms.ToolStrip          toolStrip1;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ListView           listLog;
        private System.Windows.Forms.ListView           listFiles;
        private System.Windows.Forms.ComboBox           comboBoard;
        private System.Windows.Forms.ComboBox           comboPort;
        private System.Windows.Forms.Button             buttonUpdate;
        private System.Windows.Forms.Label              label1;
        private System.Windows.Forms.Label              label2;
        private System.Windows.Forms.ColumnHeader       columnHeader1;
        /// <summary>
        /// Runs either transfer. Its DoWork, ProgressChanged and RunWorkerCompleted handlers are
        /// wired in InitializeComponent, and both buttons set WorkerReportsProgress and
        /// WorkerSupportsCancellation before each run.
        /// </summary>
        private System.ComponentModel.BackgroundWorker  portWorker;
        private System.Windows.Forms.ToolStripProgressBar   toolStripProgressBar1;
        private System.Windows.Forms.TextBox            textSelectedFile;
        private System.Windows.Forms.Label              labelFiles;
        private System.Windows.Forms.ToolStripButton    toolStripAdvanced;
        private System.ComponentModel.IContainer        components;
        /// <summary>
        /// Ticks every 1000 ms, as set in InitializeComponent, and rescans the working directory
        /// for both file lists.
        /// </summary>
        private System.Windows.Forms.Timer              timer1;
        private System.Windows.Forms.ColumnHeader       columnHeader2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusVersion;
        private System.Windows.Forms.ComboBox comboFWboard;
        private System.Windows.Forms.ComboBox comboFWport;
        private System.Windows.Forms.Label    label3;
        private System.Windows.Forms.Label    labelFWfiles;
        private System.Windows.Forms.ListView listFWlog;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ListView listFWfiles;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button    FWupdate;
        private System.Windows.Forms.TextBox   textFWSelectedFile;
        private System.Windows.Forms.Label     label4;
        private System.Windows.Forms.GroupBox  groupBox1;
        private System.Windows.Forms.GroupBox  groupBox2;
        private System.Windows.Forms.CheckBox  checkBoxUSB;
        private System.Windows.Forms.Label labelRMIinternal;
        /// <summary>
        /// Hidden in the designer, yet FWsend and GetBoardType read its Checked state. FWsend uses
        /// it to choose the longer wake-up command, and GetBoardType uses it to skip the board-type
        /// request.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox10ByteCmd;

        /// <summary>
        /// Negative progress codes, kept apart from the 0..1000 progress-bar range. They tell
        /// portWorker_ProgressChanged to add the UserState text to the preloader log or the
        /// firmware log, or to clear the firmware log.
        /// </summary>
        const int BSLOG = -1;
        const int FWLOG = -2;
        const int FWLOG_CLEAR_LOG = -3;
        /// <summary>
        /// Board codes match item positions in the board combo boxes, where index 0 is the prompt.
        /// Index 3 of comboFWboard has no constant and is tested as a literal; GetBoardType returns
        /// the same codes.
        /// </summary>
        const int UnknownBoard    = 0;
        const int ControllerBoard = 1;
        const int MarkerBoard     = 2;
        const int UfMarker        = 4;

        /// <summary>
        /// Builds the controls and fills both port and board lists. When Program.commandLine holds
        /// exactly two entries (port name, then file), it starts a firmware update at once, and
        /// RunWorkerCompleted then exits the application.
        /// </summary>
        public Form1()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // custom
            tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed;
            // Owner drawing is switched on after InitializeComponent so that tabControl1_DrawItem
            // paints every tab header.
            tabControl1.DrawItem += new DrawItemEventHandler(this.tabControl1_DrawItem);

            // Index 0 of each port list is a prompt, and the click handlers treat SelectedIndex <
            // 1 as no port chosen. Both lists are filled in the same order, so an index names the
            // same port in each.
            comboPort.Items.Add("Select Port");
            comboFWport.Items.Add("Select Port");

            foreach ( string portName in SerialPort.GetPortNames() )
            {
                comboPort.Items.Add( portName );
                comboFWport.Items.Add( portName );
            }
            comboPort.SelectedIndex = 0;
            comboFWport.SelectedIndex = 0;

            comboBoard.Items.Add("Select Board");
            comboBoard.Items.Add("Ux Controller");
            comboBoard.Items.Add("Ux Marker");

            comboFWboard.Items.Add("Select Board");
            comboFWboard.Items.Add("Ux-Series Controller");
            comboFWboard.Items.Add("U-Series Marker");
            comboFWboard.Items.Add("UM Marker");
            comboFWboard.Items.Add("UF Marker");
            // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so the file
            // text boxes stay empty until the user picks a board.
            comboBoard.SelectedIndex = 0;
            comboFWboard.SelectedIndex = 0;

            // Index 1 is the firmware tab; DropDownPort and SelectedIndexChange treat index 1 the
            // same way.
            tabControl1.SelectedIndex = 1;

            // The bar spans the client width less 102 pixels, leaving room for the version label.
            // A Maximum of 1000 lets the worker report progress in tenths of a percent.
            toolStripProgressBar1.Size = new System.Drawing.Size(this.ClientSize.Width - 2 - 100, toolStripProgressBar1.Size.Height);
            toolStripProgressBar1.Minimum = 0;
            toolStripProgressBar1.Maximum = 1000;
            isAdvancedMode = true;
            toolStripAdvanced_Click(null, null);

            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);

            // Marks no transfer as running before the timer starts. FWupdate_Click, reached below
            // in command-line mode, checks this flag first.
            _isPortFinished = true;
            timer1.Start();

            // Other 
            {
                // Reads AssemblyFileVersionAttribute from the entry assembly. Indexing app[0]
                // needs the attribute to be present, or it throws.
                object[] app = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);

                this.toolStripStatusVersion.Text = " ver " + ((AssemblyFileVersionAttribute) app[0]).Version;

                tabControl1.SelectedIndex = 1; // Firmware
                // Command-line mode selects the controller board code, the given port and the
                // given file, then calls the click handler as if the button had been pressed.
                if ( Program.commandLine.Length == 2 )
                {
                    comboFWboard.SelectedIndex = ControllerBoard;
                    // With a drop-down list, setting Text selects the matching port name. If the
                    // port is absent, no port is selected and the update does not start.
                    comboFWport.Text = Program.commandLine[0];
			        textFWSelectedFile.Text = Program.commandLine[1];
                    FWupdate_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Paints one tab header. The selected tab gets a bold font, and its text moves down 4
        /// pixels; its gradient brush uses the same colour at both ends, so the fill looks solid.
        /// Only objects created here are disposed, so the event's font and the shared Brushes.Black
        /// are left alone, which is what the two reference checks at the end test.
        /// </summary>
        void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            Font f;
            Brush b, fb;
            Rectangle r = e.Bounds;
            
            if (e.Index == tabControl1.SelectedIndex)
            { 
                f = new Font(e.Font, FontStyle.Bold);
                b = new LinearGradientBrush(e.Bounds, SystemColors.Control, SystemColors.Control, LinearGradientMode.BackwardDiagonal);
                fb = Brushes.Black;
                r = new Rectangle(r.X, r.Y + 4, r.Width , r.Height - 4);
            }
            else
            {
                f = e.Font;
                b = new SolidBrush(SystemColors.Control);
                fb = new SolidBrush(Color.Black);
                r = new Rectangle(r.X, r.Y, r.Width , r.Height );
            }

            String tabName = this.tabControl1.TabPages[e.Index].Text;
            StringFormat format = new StringFormat();

            e.Graphics.FillRectangle(b, e.Bounds);
            e.Graphics.DrawString(tabName, f, fb, r, format);

            format.Dispose();
            b.Dispose();
            if ( f != e.Font ) f.Dispose();
            if ( fb != Brushes.Black ) fb.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread as the form closes. It requests cancellation, then blocks in 10 ms
        /// sleeps until DoWork sets _isPortFinished, giving up after 3000 rounds (about 30
        /// seconds). The wait helpers and write loops poll CancellationPending, so a transfer stops
        /// at its next check.
        /// </summary>
        void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        { 
            if ( portWorker.IsBusy )
            { 
                portWorker.CancelAsync();
            }

            for ( int i = 0 ; !_isPortFinished && i < 3000 ; i++ )
            { 
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// On each timer tick, both file lists are refreshed by the same rules.
        /// </summary>
        private void TimerEventProcessor(Object myObject,
                                            EventArgs myEventArgs)
        {
            UpdateListView(listFiles);
            UpdateListView(listFWfiles);
        }

        /// <summary>
        /// Keeps lv in step with the working directory. A new *.H86 file is added with its name as
        /// key, text and image key, so IndexOfKey finds it on later ticks and each name is listed
        /// once. Items whose file no longer exists are removed.
        /// </summary>
        private void UpdateListView(ListView lv)
        { 
            string selectedName = "";
			int i;
			

            if ( lv.SelectedItems.Count > 0 )
            {
				selectedName = lv.SelectedItems[0].Text;
            }

            DirectoryInfo dir = new DirectoryInfo(".");
            foreach (FileInfo file in dir.GetFiles("*.H86"))
            {
                i = lv.Items.IndexOfKey(file.Name);
                if ( i < 0 )
                { 
                    ListViewItem li = lv.Items.Add(file.Name, file.Name, file.Name);
                    if (selectedName == file.Name)
                    {
                        li.Selected = true;
                    }
                }
            }

            foreach ( ListViewItem lvi in lv.Items )
            { 
                bool fileFound = false;
                // Removal compares against every file in the directory, not only *.H86 files, so
                // an item stays listed as long as any file of that name exists.
                foreach (FileInfo file in dir.GetFiles())
                {
                    if ( lvi.Text == file.Name )
                    { 
                        fileFound = true;
                    }
                }

                // Remove not found file in list
                if ( !fileFound )
                { 
                    lv.Items[lvi.Index].Remove();
                }
            }
        }

        /// <summary>
        /// Preloader button. While the worker is busy, it only requests cancellation. Otherwise it
        /// checks the port, board and file, then starts the worker with the BS tag; the firmware
        /// button stays disabled until RunWorkerCompleted enables it again.
        /// </summary>
        private void buttonUpdate_Click(object sender, System.EventArgs e)
        { 
            string fpath = textSelectedFile.Text;

            if ( portWorker.IsBusy )
            { 
                portWorker.CancelAsync();
                return;
            }

            if ( comboPort.SelectedIndex < 1 )
            { 
                MessageBox.Show("Please select the port");
                return;
            }

            if ( comboBoard.SelectedIndex < 1 )
            { 
                MessageBox.Show("Please select the board");
                return;
            }

            // File.Exists resolves a bare name such as RS232FlashWriterCtrl.H86 against the
            // current directory, which is the same directory UpdateListView scans.
            if ( ! File.Exists( fpath ) )
            {
                MessageBox.Show("Cannot find file " + fpath );
                return;
            }

            listLog.Items.Clear();
            portWorker.WorkerReportsProgress = true;
            portWorker.WorkerSupportsCancellation = true;
            _isPortFinished = false;
            FWupdate.Enabled = false;
            buttonUpdate.Text = "Abort updating";
            // DoWork splits this on commas into exactly four fields: port, path, tag and board
            // index. The path must therefore hold no comma.
            portWorker.RunWorkerAsync( comboPort.Text + "," + fpath + ",BS," + comboBoard.SelectedIndex );
        }

        /// <summary>
        /// Runs on the worker thread. The FW tag opens the port at 115200 baud and hands it to
        /// GetBoardType and FWsend. Any other tag opens it at 9600 baud, probes the board with one
        /// zero byte, sends the loader through UploadBLSPreloader, waits for an erase reply and
        /// then streams the file through UploadFile.
        /// </summary>
        private void portWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        { 
            string[] sArg = ((string)e.Argument).Split(',');
            string portName = sArg[0];
            string fpath    = sArg[1];
            string bs       = sArg[2];
            int    boardIndex = System.Convert.ToInt32(sArg[3]);

            if ( bs == "FW" )
            {
                SerialPort port = new SerialPort();
                
                port.PortName = portName;
                port.BaudRate = 115200;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Handshake = Handshake.None;
                // Reads time out after 1.5 s and writes after 0.5 s. The protocol code mostly
                // polls BytesToRead rather than blocking in Read.
                port.ReadTimeout = 1500;
                port.WriteTimeout = 500;
                port.ReadBufferSize  = 1024; 
                port.WriteBufferSize = 1024; 
                port.ReceivedBytesThreshold = 1;
                port.DataReceived += new SerialDataReceivedEventHandler( this.portWorker_DataReceived );

			    try
                { 
                    // Both buffers are emptied right after opening, so bytes left from an earlier
                    // session are not taken as replies.
                    port.Open();        
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                }
                catch ( Exception ex ) 
                {
                    MessageBox.Show( ex.Message );
                    MessageBox.Show( "Cannot open port " + port.PortName );
                    _isPortFinished = true;
                    return;
                }

                try
                {
                    // Get board type
                    int bType = GetBoardType(port);
                
                    // Times the whole FWsend call, including its restarts and the USB stage, for
                    // the completion log line.
                    DateTime t = DateTime.Now;
                    FWsend(fpath, port);
                    TimeSpan d = DateTime.Now - t;
                
                    portWorker.ReportProgress( FWLOG, "Communication is completed! Duration is " + d.TotalSeconds + " secs");
                    // Resets the progress bar to empty.
                    portWorker.ReportProgress(0);
                }
                finally
                {
                    // Also when FWsend throws, so that the port can be opened again and a close
                    // does not wait for the timeout.
                    port.Close();    
                    _isPortFinished = true;
                }
            }
            
            else
            {
                SerialPort port = new SerialPort();
                
                port.PortName = portName;
                // Uses the same settings as the FW path apart from the 9600 baud rate.
                port.BaudRate = 9600;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Handshake = Handshake.None;
                port.ReadTimeout = 1500;
                port.WriteTimeout = 500;
                port.ReadBufferSize  = 1024; 
                port.WriteBufferSize = 1024; 
                port.ReceivedBytesThreshold = 1;
                port.DataReceived += new SerialDataReceivedEventHandler( this.portWorker_DataReceived );

			    try
                { 
                    port.Open();        
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                }
                catch ( Exception ) 
                {
                    MessageBox.Show( "Cannot open port " + port.PortName );
                    _isPortFinished = true;
                    return;
                }
                
                portWorker.ReportProgress(BSLOG, "Connecting ...");
                try
                {
                    // Check the board is present
                    byte[] tb = new byte[512];
                    // A single zero byte is the probe. Whatever has arrived after 100 ms is read,
                    // and if nothing has arrived, no board answered.
                    tb[0] = 0x00;
                    port.Write(tb, 0, 1);
                    Thread.Sleep(100);
                    int rxCount = port.BytesToRead;
                    port.Read(tb, 0, rxCount);
                    
                    if ( rxCount == 0 )
                    { 
                        portWorker.ReportProgress(BSLOG, "ERROR: Cannot connect the device. Please check the connection and power.");
                    }
                    else
                    { 
                        // Each non-zero byte is judged on its own, so one reply can log both a
                        // success and a wrong-ID line. Any single 0xD5 or 0xC5 among the bytes is
                        // enough to go on.
                        bool isBoardPresent = false;
                        for ( int i = 0 ; i < rxCount ; i++ )
                        {
                            if ( tb[i] != 0x00 )
                            {
                                if ( tb[i] == 0xD5 || tb[i] == 0xC5 )
                                {
                                    portWorker.ReportProgress(BSLOG, "The device is detected successfully !");
                                    isBoardPresent = true;
                                }
                                else
                                {
                                    portWorker.ReportProgress(BSLOG, "ERROR: Device does not been detected. Wrong ID");
                                }
                            }
                        }

                        if ( isBoardPresent )
                        { 
                            // Erase the FLASH
                            portWorker.ReportProgress(BSLOG, "Erasing FLASH ... ");

                            // Sends the start sequence and the loader. The erase reply is then
                            // read once after a fixed 3 s wait rather than polled.
                            UploadBLSPreloader(port);
							
							Thread.Sleep(3000);
                            rxCount = port.BytesToRead;
                            port.Read(tb, 0, rxCount);

                            if ( rxCount == 0 )
                            {
                                portWorker.ReportProgress(BSLOG, "ERROR: Cannot erase the device. Please start again.");
                            }
                            else
                            { 
                                // The erase counts as done if any received byte is 0x52 or 0x43.
                                bool isEraseSuccessful = false;
                                for ( int i = 0 ; i < rxCount ; i++ )
                                    if ( tb[i] != 0x00 )
                                        if ( tb[i] == 0x52 || tb[i] == 0x43 )
                                            isEraseSuccessful = true;

                                // Cancellation is checked here and again after UploadFile, so a
                                // cancelled run logs neither the start message nor the completion
                                // message.
                                if ( portWorker.CancellationPending == false )
                                { 
                                    if ( isEraseSuccessful )
                                    { 
                                        portWorker.ReportProgress(BSLOG, "Starting FLASH programming ...");
                                        UploadFile( fpath, port );
                                        portWorker.ReportProgress(0);
                                        if ( portWorker.CancellationPending == false )
                                        {
                                            portWorker.ReportProgress(BSLOG, "Communication is completed !");
                                        }
                                    }
                                    else
                                    { 
                                        portWorker.ReportProgress(BSLOG, "ERROR: The device does not been erased. Please start again.");
                                    }
                                }
                            }
                        }
                    }
                }
                catch ( Exception )
                { 
                    // Any exception thrown by a port read or write, or by hex parsing inside
                    // UploadFile, ends up here as one generic log line; the port is still closed
                    // below.
                    portWorker.ReportProgress(BSLOG, "ERROR: An exception was occurred. Please start again.");
                }
                
                port.Close();    
            }

            // Reached by both paths; in the FW path, the finally block has already set the flag.
            _isPortFinished = true;
        }

        /// <summary>
        /// Checks every element of buf, however many bytes the last Read filled.
        /// </summary>
        private bool IsBufferContain( byte[] buf, byte searchFor)
        { 
            foreach ( byte letter in buf )
                if ( letter == searchFor)
                    return true;

            return false;
        }

        private void portWorker_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends. It restores both buttons' text and enabled
        /// state, whichever tab started the run. It also shows any exception that DoWork let escape
        /// (the FW path has only try/finally, so errors from FWsend arrive as e.Error), and it
        /// exits in command-line mode.
        /// </summary>
        private void portWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            portWorker.Dispose();
            FWupdate.Enabled = true;
            FWupdate.Text = "Update firmware";
            buttonUpdate.Enabled = true;
            buttonUpdate.Text = "Update Preloader firmware";

            if ( e.Error != null )
            {
                MessageBox.Show( e.Error.Message );
            }

            if ( Program.commandLine.Length == 2 )
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Routes by code: the three negative codes go to the log lists, and any value from 0 up
        /// sets the bar. Every caller keeps its values within 0..1000, the bar's range, because a
        /// value above Maximum would make the setter throw; other negative values are ignored.
        /// </summary>
        private void portWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if ( e.ProgressPercentage == BSLOG )
            {
                listLog.Items.Add( (string) e.UserState );
            }
            else if ( e.ProgressPercentage == FWLOG )
            {
                listFWlog.Items.Add( (string) e.UserState );
            }
            else if ( e.ProgressPercentage == FWLOG_CLEAR_LOG )
            {
                listFWlog.Items.Clear();
            }
            else if ( e.ProgressPercentage >= 0 )
            {
                toolStripProgressBar1.Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Sends the 32-byte start sequence, waiting 100 ms before and after it, then writes the
        /// loader in one call. Before anything is sent, 0xFA60 plus the loader's last index must
        /// not exceed 65023. The loader may therefore be at most 928 bytes (64096 + 927 = 65023); a
        /// longer one returns false with nothing written.
        /// </summary>
        private bool UploadBLSPreloader(SerialPort port)
        { 
            // Generate the programming firmware
            byte[] ba = Our_Loader();

            // check for maximum length supported
            int val = (ba.Length - 1);
            val = 0xfa60 + val;
            if (val > 65023)
                return false;
            
            byte[] fast_start = {0xE6,0x0B,0x40,0xFA,0xE6,0x0A,0x20,0xFA,0xE6,0xF0,0x60,0xFA,0x9A,0xB7,0xFE,0x70,0xA4,0x00,0xB2,0xFE,0x7E,0xB7,0x86,0xF0,0x7B,0xFB,0x3D,0xF8,0xEA,0x00,0x60,0xFA};

            Thread.Sleep(100);
            port.Write( fast_start, 0, fast_start.Length);
            Thread.Sleep(100);

            // Upload firmware
            port.Write( ba, 0, ba.Length );
                    
            return true;
        }
        
        /// <summary>
        /// Returns the loader as a new byte array on each call. UploadBLSPreloader sends it
        /// unchanged after the start sequence and limits its length.
        /// </summary>
        private byte[] Our_Loader()
        {
	        byte[] b = { 
	        0xE6, 0x58, 0x52, 0x00,
            0xE6, 0x89, 0x84, 0x04,
            0xE6, 0x0B, 0x40, 0xFA,
            0xE6, 0x0A, 0x20, 0xFA,
            0xE6, 0x86, 0xAF, 0xC0,
            0xE6, 0x8A, 0x29, 0xC4,
            0xE6, 0x0C, 0x00, 0x20,
            0xB5, 0x4A,
            0xB5, 0xB5,
            0xE6, 0xF2, 0xA8, 0x2A,
            0xE6, 0xF5, 0x54, 0x15,
            0xE6, 0xF7, 0xA8, 0x00,
            0xE6, 0xF4, 0x54, 0x00,
            0xE6, 0x00, 0x00, 0x00,
            0xE6, 0x01, 0x01, 0x00,
            0xE6, 0x02, 0x02, 0x00,
            0xE6, 0x03, 0x03, 0x00,
            0xB8, 0x75,
            0xB8, 0x42,
            0xE6, 0xF1, 0xF0, 0x00,
            0xB8, 0x15,
            0x9A, 0xB6, 0xFE, 0x70,
            0xE6, 0x58, 0x43, 0x00,
            0xB8, 0x75,
            0xB8, 0x42,
            0xE6, 0xF1, 0x80, 0x00,
            0xB8, 0x15,
            0xB8, 0x75,
            0xB8, 0x42,
            0xE6, 0xF1, 0x10, 0x00,
            0xB8, 0x15,
            0xE6, 0xF1, 0xFF, 0xFF,
            0x42, 0xF1, 0x00, 0x10,
            0x3D, 0xF1,
            0x9A, 0xB6, 0xFE, 0x70,
            0xE6, 0x58, 0x52, 0x00,
            0xE6, 0xF1, 0x01, 0xF6,
            0xF0, 0xF1, 0xE0, 0x06,
            0x7E, 0xB7,
            0x9A, 0xB7, 0xFE, 0x70,
            0x02, 0xFF,
            0xB2, 0xFE,
            0x7E, 0xB7,
            0x9A, 0xB7, 0xFE, 0x70,
            0xA4, 0x01,
            0xB2, 0xFE,
            0x7E, 0xB7,
            0x09, 0xCD,
            0x19, 0xD0,
            0x40, 0x1F,
            0x3D, 0xF7,
            0xE7, 0xFD, 0xFF, 0x00,
            0x21, 0xDC,
            0x09, 0xD1,
            0x9A, 0xB7, 0xFE, 0x70,
            0xA4, 0x01,
            0xB2, 0xFE,
            0x49, 0xD9, 0x2D, 0x03,
            0xE6, 0x58, 0x46, 0x00,
            0x0D, 0xE0,
            0xE6, 0x58, 0x52, 0x00,
            0xF3, 0xF2, 0x01, 0xF6,
            0xE6, 0xFA, 0x02, 0xF6,
            0x47, 0xF2, 0x44, 0x00,
            0x2D, 0x0D,
            0x47, 0xF2, 0x41, 0x00,
            0x2D, 0x03,
            0xE6, 0x58, 0x55, 0x00,
            0x0D, 0xD1,
            0xF2, 0xF3, 0x02, 0xF6,
            0xF2, 0xF8, 0x04, 0xF6,
            0xE6, 0x58, 0x41, 0x00,
            0x0D, 0xCA,
            0x9A, 0xB6, 0xFE, 0x70,
            0xE6, 0x58, 0x53, 0x00,
            0xB8, 0x75,
            0xB8, 0x42,
            0xE6, 0xF1, 0xA0, 0x00,
            0xB8, 0x15,
            0x98, 0x1A,
            0xDC, 0x08,
            0xB8, 0x13,
            0xDC, 0x18,
            0x48, 0x1B, 0x3D, 0xFB,
            0x9A, 0xB6, 0xFE, 0x70,
            0xE6, 0x58, 0x31, 0x00,
            0x08, 0x32,
            0xCC, 0x00,
            0x40, 0xAF,
            0x8D, 0xE9,
            0x9A, 0xB6, 0xFE, 0x70,
            0xE6, 0x58, 0x57, 0x00,
            0x0D, 0xAE
            };

            return b;
        }
        /// <summary>
        /// Turns Pairs two-digit hex groups into a string with one char per byte, each in 0..255;
        /// for example, "0A1B" with Pairs 2 gives the chars 0x0A and 0x1B. Str must hold at least
        /// Pairs*2 hex digits, or Substring or Convert throws. SendData and FWsend later cast each
        /// char back to a byte.
        /// </summary>
        private string Hex2Str( string Str, int Pairs )
        { 
            string Res = "";
            int i;

            for ( i = 0 ; i < Pairs ; i++ )
            { 
                Res += (char)Convert.ToInt32(Str.Substring(i*2, 2),16);
            }

            return Res;
        }

        /// <summary>
        /// Polls every 50 ms, ms/50+1 times, and returns true as soon as either byte has been seen;
        /// with FWsend's 15000 that is 301 polls. It also returns false when cancellation is
        /// pending, so a caller that must tell timeout from cancel checks CancellationPending
        /// itself.
        /// </summary>
        private bool WaitBytesOR(SerialPort port, byte theByte1, byte theByte2, int ms)
        {
            byte[] b = new byte[512];
            int count;
            bool bFound1 = false, bFound2 = false;

            for ( int i = 0 ; i <= ms/50 ; i++ )
            {
                if ( portWorker.CancellationPending )
                    break;

                count = port.BytesToRead;
                port.Read(b, 0, count);
                if ( !bFound1 ) bFound1 = IsBufferContain( b, theByte1);
                if ( !bFound2 ) bFound2 = IsBufferContain( b, theByte2);

                if ( bFound1 || bFound2 )
                    return true;

                Thread.Sleep(50);
            }
            return false;
        }
        /// <summary>
        /// Needs theByte1 and either of the other two. Each byte may be seen in a different poll.
        /// </summary>
        private bool WaitByteAndEither(SerialPort port, byte theByte1, byte theByte2, byte theByte3, int ms)
        {
            byte[] b = new byte[512];
            int count;
            bool bFound1 = false, bFound2 = false, bFound3 = false;

            // Uses the same 50 ms polling as WaitBytesOR; SendData's 100 ms gives three polls.
            for ( int i = 0 ; i <= ms/50; i++)
            {
                if ( portWorker.CancellationPending )
                    break;

                count = port.BytesToRead;
                port.Read(b, 0, count);
                if ( !bFound1 ) bFound1 = IsBufferContain( b, theByte1);
                if ( !bFound2 ) bFound2 = IsBufferContain( b, theByte2);
                if ( !bFound3 ) bFound3 = IsBufferContain( b, theByte3);

                if ( bFound1 && ( bFound2 || bFound3 ) )
                    return true;

                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Succeeds only once both bytes have been seen, possibly in different polls. Its timeout
        /// and cancellation rules match WaitBytesOR, and ms = 100 gives three polls.
        /// </summary>
        private bool WaitBytes(SerialPort port, byte theByte1, byte theByte2, int ms)
        {
            byte[] b = new byte[512];
            int count;
            bool bFound1 = false, bFound2 = false;

            for ( int i = 0 ; i <= ms/50; i++)
            {
                if ( portWorker.CancellationPending )
                    break;

                count = port.BytesToRead;
                port.Read(b, 0, count);
                if ( !bFound1 ) bFound1 = IsBufferContain( b, theByte1);
                if ( !bFound2 ) bFound2 = IsBufferContain( b, theByte2);

                if ( bFound1 && bFound2 )
                    return true;

                Thread.Sleep(50);
            }
            return false;
        }
        /// <summary>
        /// Runs the same test as WaitBytes but sleeps 1 ms between polls and polls ms+1 times, so a
        /// reply is noticed sooner. FWsend uses it with ms = 300 for every flash record. The real
        /// wait can exceed ms because Thread.Sleep(1) often lasts longer than a millisecond.
        /// </summary>
        private bool WaitBytesFast(SerialPort port, byte theByte1, byte theByte2, int ms)
        {
            byte[] b = new byte[512];
            int count;
            bool bFound1 = false, bFound2 = false;

            for (int i = 0; i <= ms; i++)
            {
                if ( portWorker.CancellationPending )
                    break;

                count = port.BytesToRead;
                port.Read(b, 0, count);
                if ( !bFound1 ) bFound1 = IsBufferContain( b, theByte1);
                if ( !bFound2 ) bFound2 = IsBufferContain( b, theByte2);

                if ( bFound1 && bFound2 )
                    return true;

                Thread.Sleep(1);
            }
            return false;
        }

        /// <summary>
        /// Single-byte form of the 50 ms poll. FWsend uses it for its erase and ready replies, with
        /// waits from 500 to 10000 ms.
        /// </summary>
        private bool WaitByte(SerialPort port, byte theByte, int ms)
        {
            byte[] b = new byte[512];
            int count;

            for ( int i = 0 ; i <= ms/50; i++)
            {
                if ( portWorker.CancellationPending )
                    break;

                count = port.BytesToRead;
                port.Read(b, 0, count);
                if ( IsBufferContain( b, theByte) )
                    return true;

                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Sends an address frame: 0x05, 0x41, the four address bytes low first, and a checksum
        /// that makes 0x41 plus the address bytes sum to zero modulo 256. For s = 0x00012340, the
        /// bytes are 40 23 01 00, the sum is 0xA5 and the checksum is 0x5B. The frame is resent up
        /// to 25 times until both 0x52 and 0x41 arrive; after 25 failures the method logs an error
        /// and returns false, which makes UploadFile stop.
        /// </summary>
        private bool SendAddress(int s, SerialPort port)
        {
            int crc = 0x00;
            int i = 0;
            int address = 0;

            {

                for ( i = 0 ; i < 25 ; i++ )
                {
                    // The address is reloaded from s on each try, because the byte loop divides it
                    // down to zero.
                    address = s;
                    port.Write(new byte[]{0x05}, 0, 1);
                    port.Write(new byte[]{0x41}, 0, 1);

                    crc = 0x41;
                    for (int j = 0; j < 4; j++)
                    {
                        byte by = (byte)(address % 256);
                        port.Write(new byte[] { by }, 0, 1);
                        crc = crc + by;
                        address = address / 256;
                    }

                    crc = crc % 256;
                    crc = (256 - crc) % 256;                        
                    port.Write(new byte[]{(byte)crc}, 0, 1);

                    // Wait response
                    if ( WaitBytes( port, 0x52, 0x41, 100) )
                        break;
                }
                
                // The loop leaves i at 25 only when no try broke out, which is how failure is
                // detected here.
                if ( i == 25 )
                {
                    portWorker.ReportProgress(BSLOG, "ERROR: Cannot write an address to FLASH. Please start again.");
                    return false;
                }
            }
            return true;
        }
        

        /// <summary>
        /// Data frame: length+1, 44, the data bytes, then a checksum over 44 and the data that
        /// excludes the length byte. Each char of sData is sent as its low byte, so sData must hold
        /// values 0..255 as Hex2Str builds them.
        /// </summary>
        private bool SendData(int bLength, string sData, SerialPort port)
        {
            byte[] buf = new byte[512];
            int i = 0;
            int j;
            byte crc, data;

            // try to send 25 times
            for ( j = 0 ; j < 25 ; j++ )
            { 
                // The length byte counts the data plus the 0x44 byte, so a 16-byte record sends
                // 17.
                port.Write(new byte[]{(byte)(bLength+1)}, 0, 1);
                port.Write(new byte[]{0x44}, 0, 1);

                crc = 0x44;
                for (i = 0; i < bLength; i++)
                {
                    // Only the first bLength chars of sData are sent, each narrowed to a byte.
                    data = (byte)sData.Substring(i, 1)[0];
                    buf[0] = data;
                    port.Write(buf, 0, 1);
                    crc = (byte)( crc + data );
                }

                // Example: data 01 02 gives 0x44 + 1 + 2 = 0x47, so the checksum is 0xB9. The byte
                // arithmetic already wraps modulo 256.
                crc = (byte) (crc % 256 );
                crc = (byte) ((256 - crc) % 256 );

                port.Write(new byte[]{crc}, 0, 1);
                if ( WaitByteAndEither( port, 0x52, 0x57, 0x53, 100) )
                    break;
            }

            // As in SendAddress, j equals 25 only after every try has failed.
            if ( j == 25)
            {
                portWorker.ReportProgress(BSLOG, "ERROR: Cannot write data to FLASH. Please start again.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Streams an Intel HEX file to the loader one line at a time. A type 02 record sets a
        /// segment base (its value times 16), which is added to each later data record's 16-bit
        /// address. Each data record is sent as an address frame followed by a data frame, and
        /// other record types are skipped. Every line needs at least nine characters, or Substring
        /// throws. Returns false on cancellation or when a frame fails all its retries.
        /// </summary>
        private bool UploadFile(string fpath, SerialPort port)
        {
            portWorker.ReportProgress(0);

            int iLen = 0;
            int iOffset = 0, iAddress = 0;
            string sData;
            int wHigh = 0;

            FileInfo fInfo = new FileInfo(fpath);
            long fileSize = fInfo.Length;
            long filePos = 0;

            portWorker.ReportProgress(BSLOG, "Programming FLASH...");

            using ( StreamReader sr = File.OpenText(fpath) )
            {
                for (string s = sr.ReadLine(); s != null; s = sr.ReadLine())
                {
                    if ( portWorker.CancellationPending )
                        return false;

                    // Progress assumes each line ended in two characters (CR LF). Example: after
                    // 500 of 2000 bytes the bar reads 250 of 1000, and the cap stops the estimate
                    // from passing 1000.
                    filePos += s.Length + 2;
                    int progressValue = (int)(filePos*1000 / fileSize);
                    if ( progressValue > 1000 )
                        progressValue = 1000;

                    portWorker.ReportProgress( progressValue );

                    string recordType = s.Substring(7, 2);
                    int i = Convert.ToInt32(recordType, 16);
                    switch (i)
                    {
                        // Data             
                        case (0x00):

                            // A 16-byte record at address 0 is rebuilt before parsing. Its data
                            // becomes the first four bytes twice, followed by bytes 8 to 15 of the
                            // original line; only the data part of the rebuilt line is read below.
                            if (s.Substring(0, 9) == ":10000000")
                            {
                                StringBuilder ss = new StringBuilder(s.Length);
                                ss.Append(s.Substring(0, 9));
                                ss.Append(s.Substring(9, 8));
                                ss.Append(s.Substring(9, 8));
                                ss.Append(s.Substring(25, 16));
                                int ics = 0;
                                
                                for (int t = 9; t < 9+32; t+=2)
                                    ics += Convert.ToInt32(s.Substring(t, 2), 16);

                                ics = 0x100 - ics % 0x100;
                                ss.Append(ics.ToString("X"));
                                s = ss.ToString();
                            }

                            // Intel HEX fields: the byte count starts at index 1, the address at
                            // 3, the record type at 7 and the data at 9.
                            iLen = Convert.ToInt32(s.Substring(1, 2), 16);
                            iAddress = Convert.ToInt32(s.Substring(3, 4), 16);
                            iOffset = wHigh + iAddress;
                            sData = Hex2Str(s.Substring(9, iLen*2), iLen);
                        
                            // Data landing below 0x200 is replaced. At offset 0 the first eight
                            // bytes are kept. Then each 4-byte step up to and including iLen adds
                            // FA 01, the low address byte, and 0x80 plus the high byte. For a
                            // 16-byte record at 0x0100, the steps are 0, 4, 8, 12 and 16, which
                            // give 20 chars; SendData sends the first 16 of them.
                            if ( iOffset < 0x200 )
                            { 
                                char[] cmd = {(char)0xFA, (char)0x01};
                                string start16 = "";
                                int ofs = 0;

                                if ( iOffset == 0 )
                                {
                                    start16 = sData.Substring(0, 8);
                                    ofs = 8;
                                }                            

                                for ( int j = ofs ; j <= iLen ; j+=4 )
                                { 
                                    start16 = start16 + 
                                                    cmd[0] +
                                                    cmd[1] +
                                                    (char)(( (iAddress+j) % 0x100) & 0xFF) +
                                                    (char)((0x80 + (iAddress+j) / 0x100) & 0xFF);
                                }

                                sData = start16;                                
                            }

                            if ( !SendAddress(iOffset, port) )
                                return false;
                            
                            if ( !SendData(iLen, sData, port) )
                                return false;

                            break;

                        // Extended Segment Address
                        case (0x02):
                            // Example: :020000021000EC gives iLen 2, a value of 0x1000 and a base
                            // of 0x10000, so a later record at 0x0010 goes to 0x10010.
                            iLen = Convert.ToInt32(s.Substring(1, 2), 16);
                            wHigh = Convert.ToInt32(s.Substring(9, iLen*2), 16);
                            wHigh = wHigh*16;
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Toggles between simple and advanced mode. In simple mode both file lists and their
        /// labels are disabled, so the file name comes only from the board combo.
        /// </summary>
        private void toolStripAdvanced_Click(object sender, System.EventArgs e)
        {
            isAdvancedMode = !isAdvancedMode;

            if ( ! isAdvancedMode )
            { 
                toolStripAdvanced.Text = "Switch to Advanced Mode";
                listFiles.Enabled = false;
                labelFiles.Enabled = false;
                listFWfiles.Enabled = false;
                labelFWfiles.Enabled = false;
            }
            else
            { 
                toolStripAdvanced.Text = "Switch to Simple Mode";
                listFiles.Enabled = true;
                labelFiles.Enabled = true;
                listFWfiles.Enabled = true;
                labelFWfiles.Enabled = true;
            }
        }

        /// <summary>
        /// Firmware button. While _isPortFinished is false, it only requests cancellation, and only
        /// once. Otherwise it checks the port, board and file, then starts the worker with the FW
        /// tag. The constructor also calls it with null arguments in command-line mode.
        /// </summary>
        private void FWupdate_Click(object sender, System.EventArgs e)
        {
            if ( ! _isPortFinished )
            { 
                if ( ! portWorker.CancellationPending )
                {
                    portWorker.CancelAsync();
                }
                return;
            }

            string fpath = textFWSelectedFile.Text;

            if ( portWorker.IsBusy )
            { 
                MessageBox.Show("Action is not finished");
                return;
            }

            if ( comboFWport.SelectedIndex < 1 )
            { 
                MessageBox.Show("Please select the port");
                return;
            }

            if ( comboFWboard.SelectedIndex < 1 )
            { 
                MessageBox.Show("Please select the board");
                return;
            }

            if ( ! File.Exists( fpath ) )
            {
                MessageBox.Show("Cannot find file " + fpath );
                return;
            }

            listFWlog.Items.Clear();
            portWorker.WorkerReportsProgress = true;
            portWorker.WorkerSupportsCancellation = true;
            _isPortFinished = false;
            // The preloader button is disabled for the run and enabled again in
            // RunWorkerCompleted. FWupdate stays enabled so that it can abort.
            buttonUpdate.Enabled = false;
            FWupdate.Text = "Abort updating";
            portWorker.RunWorkerAsync( comboFWport.Text + "," + fpath + ",FW," + comboFWboard.SelectedIndex );
        }

        /// <summary>
        /// Fills in the default preloader file for the chosen board. Picking a file from the list
        /// later overwrites it through listFiles_SelectedIndexChanged.
        /// </summary>
        private void comboBoard_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if ( comboBoard.SelectedIndex == ControllerBoard ) 
            {
                textSelectedFile.Text = "RS232FlashWriterCtrl.H86";
            }
            else if ( comboBoard.SelectedIndex == MarkerBoard ) 
            {
                textSelectedFile.Text = "RS232FlashWriterMrkr.H86";
            }
            else
            { 
                textSelectedFile.Text = "Please select a board";
            }
        }

        /// <summary>
        /// Does the same for the firmware tab, with one default file per board index from 1 to 4.
        /// </summary>
        private void comboFWboard_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if ( comboFWboard.SelectedIndex == ControllerBoard ) 
            {
                textFWSelectedFile.Text = "Ux_Controller.H86";
            }
            else if ( comboFWboard.SelectedIndex == MarkerBoard ) 
            {
                textFWSelectedFile.Text = "U10_Marker.H86";
            }
            else if ( comboFWboard.SelectedIndex == 3 )
            {
                textFWSelectedFile.Text = "UM_Marker.H86";
            }
            else if ( comboFWboard.SelectedIndex == UfMarker )
            {
                textFWSelectedFile.Text = "UF_Marker.H86";
            }
            else
            { 
                textFWSelectedFile.Text = "Please select a board";
            }
        }

        /// <summary>
        /// Copies the selected item's name into the file box; clearing the selection leaves the box
        /// unchanged.
        /// </summary>
        private void listFiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if ( listFiles.SelectedItems.Count > 0 )
            {
                textSelectedFile.Text = listFiles.SelectedItems[0].Text;
            }
        }

        private void listFWfiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if ( listFWfiles.SelectedItems.Count > 0 )
            {
                textFWSelectedFile.Text = listFWfiles.SelectedItems[0].Text;
            }
        }

        /// <summary>
        /// Writes a hex file to code already running on the board. Each pass parses the whole file
        /// into records, wakes the board, erases flash, sends the record count, then writes each
        /// record and waits for its reply. More than 10 failed replies within a pass start a new
        /// pass from parsing, and a third pass is refused with a message to restart the board. When
        /// checkBoxUSB is set, bulksrc.iic from the working directory follows in 16-byte chunks.
        /// Errors and cancellation both end in a plain return.
        /// </summary>
        private void FWsend( string fpath, SerialPort port )
        {
            // restart
            int iResend = 0;
            while ( true )
            {
                iResend++;
                // iResend counts passes: passes 1 and 2 run and a third stops, so there is at most
                // one restart.
                if ( iResend > 2 )
                { 
                    portWorker.ReportProgress(FWLOG, "ERROR: Please restart the board.");
                    return;
                }

                // Clear Log
                portWorker.ReportProgress(FWLOG_CLEAR_LOG);
                portWorker.ReportProgress(0);

                int i = 0, iLen = 0, iOffset = 0, wHigh = 0, iAddress = 0;
                long iLongAddress;
                byte cData;

                FileInfo fInfo = new FileInfo(fpath);
                long fileSize = fInfo.Length;
                int rxCount;

                byte[] fBuf;
                // Rebuilt on each pass. Each item holds a type byte, the data length, four address
                // bytes low first, the data and a checksum.
                List<DownloadDataItem>  fList = new List<DownloadDataItem>(0);

                using ( StreamReader sr = File.OpenText(fpath) )
                {
                    for (string s = sr.ReadLine(); s != null; s = sr.ReadLine())
                    {
                        string recordType = s.Substring(7, 2);
                        i = Convert.ToInt32(recordType, 16);
                        switch (i)
                        {
                            // Data             
                            case (0x00):

                                iLen = Convert.ToInt32(s.Substring(1, 2), 16);
                                iAddress = Convert.ToInt32(s.Substring(3, 4), 16);
                                iOffset = wHigh + iAddress;

                                DownloadDataItem dItem = new DownloadDataItem();
                                dItem.DataType = 0x44;
                                dItem.DataLength = (byte)iLen;

                                // The checksum covers 0x44, the length, the four address bytes and
                                // the first iLen data bytes, then is negated modulo 256. Example:
                                // data 01 02 at 0x0100 sums to 0x44+2+0x01+1+2 = 0x4A, so the
                                // checksum is 0xB6.
                                int crc = 0x44 + iLen;
                                iLongAddress = iOffset;
                                dItem.StartAddress = new byte[4];
                                for (int j = 0; j < 4; j++)
                                {
                                    byte by = (byte)(iLongAddress % 256);
                                    dItem.StartAddress[j] = by;
                                    crc = crc + by;
                                    iLongAddress = iLongAddress / 256;
                                }

                                string sData = Hex2Str(s.Substring(9, iLen*2), iLen);
                                
                                // Records that land below 0x200 are not sent as they are. Each
                                // 4-byte step becomes FA 01, the low address byte, then 0x80 plus
                                // the high byte. The loop runs while j < iLen, so a 16-byte
                                // record at 0x0010 gives four entries (16 bytes). The first entry
                                // is FA 01 10 80.
                                if ( iOffset < 0x200 )
                                { 
                                    char[] cmd = {(char)0xFA, (char)0x01};
                                    string start16 = "";
                                    int ofs = 0;

                                    // At offset 0, the first four data bytes are kept as they are
                                    // and the steps start at j = 4.
                                    if ( iOffset == 0 )
                                    {
                                        start16 = sData.Substring(0, 4);
                                        ofs = 4;
                                    }                            

                                    for ( int j = ofs ; j < iLen ; j+=4 )
                                    { 
                                        start16 = start16 + 
                                                    cmd[0] +
                                                    cmd[1] +
                                                    (char)(0xFF & ( (iAddress+j) % 0x100)) +
                                                    (char)(0xFF & (0x80 + (iAddress+j) / 0x100));
                                    }

                                    dItem.Data = new byte[start16.Length];
                                    for ( int j = 0 ; j < start16.Length ; j++ )
                                        dItem.Data[j] = (byte)(start16[j]);
                                }
                                else
                                { 
                                    // Data at 0x200 and above is sent exactly as read.
                                    dItem.Data = new byte[sData.Length];
                                    for (int j = 0; j < sData.Length; j++)
                                        dItem.Data[j] = (byte)(sData[j]);
                                }

                                for (int j = 0; j < iLen; j++)
                                {
                                    crc = crc + dItem.Data[j];
                                }

                                cData = (byte)(crc % 256);
                                cData = (byte)((256 - cData) % 256);
                                dItem.CRC = cData;
                                
                                fList.Add(dItem);                           

                                break;

                            // Extended Segment Address
                            case (0x02):
                                iLen = Convert.ToInt32(s.Substring(1, 2), 16);
                                // Same segment rule as in UploadFile: the value times 16 becomes
                                // the base for later data records.
                                wHigh = Convert.ToInt32(s.Substring(9, iLen*2), 16);
                                wHigh = wHigh*16;
                                break;
                        }
                    }
                }

                // Sending ...
                rxCount = port.BytesToRead;
                // Drains pending input before the wake-up command so that old bytes are not taken
                // as its reply.
                port.Read(fBuf = new byte[255], 0, rxCount);
                portWorker.ReportProgress(FWLOG, "Connecting to the firmware ...");
                int infiniteLoop;
                // Up to five tries, each waiting up to 15 s for 0x55 or 0x52, so a silent board is
                // given about 75 s.
                for ( infiniteLoop = 0 ; infiniteLoop < 5 ; infiniteLoop++)
                { 
                    if (infiniteLoop >0) portWorker.ReportProgress(FWLOG, "Trying to establish connection N "  + ( infiniteLoop + 1 ).ToString() );

                    // The hidden option sends the two wake-up bytes followed by eight 0xFF bytes
                    // instead of the two alone.
                    if ( checkBox10ByteCmd.Checked )
                    { 
                        port.Write( 
                                    new byte[] {0x55, 0xAB, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF}
                                  , 0
                                  , 10
                                  );
                    }
                    else
                    { 
                        port.Write( 
                                    new byte[] {0x55, 0xAB}
                                  , 0
                                  , 2
                                  );
                    }

                    if (WaitBytesOR(port, 0x55, 0x52, 15000))
                        break;
                }

                if ( infiniteLoop >=5 )
                {
                    portWorker.ReportProgress(FWLOG, "ERROR: The device does not response. Please check the power or restart it.");
                    return;
                }

                // Catches a cancel that arrives after the board answered. A cancel during the
                // waits makes every try fail quickly, so the error branch above runs instead.
                if ( portWorker.CancellationPending )
                {
                    return;
                }

                rxCount = port.BytesToRead;
                port.Read(fBuf, 0, rxCount);

                // Replaced by a 10-byte array for the count header; only its first three bytes are
                // ever sent.
                fBuf = new byte[10];

                // Erase parameters
                int ll = fList.Count;
                byte cByte = (byte)(ll%256);
                fBuf[0] = cByte;
                fBuf[1] = (byte)(ll/256);
                cData = (byte)((cByte + ll/256)%256);
                cData = (byte)((256 - cData) % 256);
                fBuf[2] = cData;

                // The erase command; the replies waited for below carry the names given in their
                // comments.
                port.Write(new byte[] {0x53,0xAD}, 0, 2);
                
                // wait erase comfirmation
                if ( WaitByte(port, 0x4F, 10000) ) // SPECIAL_ERASE_ERASED
                {
                    portWorker.ReportProgress(FWLOG, "Erasing Flash EPROM ...");
                    // Waits for up to five erase-progress bytes, each within 6 s, moving the bar
                    // by 200 for each. A missing byte ends this wait early, and the flow carries
                    // on to the write phase either way.
                    for ( int j = 0 ; j < 5 ; j++ )
                    { 

                        if ( ! WaitByte(port, 0x43, 6000) ) // SPECIAL_ERASE_ERASING
                        {
                            break;
                        }
                        portWorker.ReportProgress( ( j + 1 ) * 1000 / 5);
                    }
                }
                else
                {
                    portWorker.ReportProgress(FWLOG, "Warning: The erase confirmation have not been received.");
                }

                portWorker.ReportProgress(FWLOG, "FLASH is erased.");
                portWorker.ReportProgress(0);

                // Wait for chip confirmation
                WaitByte(port, 0x52, 4000);// SPECIAL_ERASE_READY

                // SEND START UPDATE command 
                // Now START FIRMWARE UPDATE
                portWorker.ReportProgress(FWLOG, "Starting the firmware update ...");
                // Sends the three count-header bytes built above.
                port.Write(fBuf, 0, 3);

                // Check Confirmation
                WaitBytes(port, 0x4F, 0x52, 7000);

                if ( portWorker.CancellationPending )
                {
                    return;
                }

                // Erase is fused ...
                // Now write the cell
                infiniteLoop = 0;

                // If error with checksum that reply, repeat
                portWorker.ReportProgress(FWLOG, "Writing to FLASH Memory ...");

                bool restart = false;
                // ll1 advances only on a reply or on the last record. infiniteLoop is not reset
                // between records, so it counts failed replies across the whole pass, and the 11th
                // failure sets restart.
                for ( int ll1 = 0 ; ll1 < ll ;  )
                {
                    if ( portWorker.CancellationPending )
                    {
                        return;
                    }

                    if ( infiniteLoop > 10 )
                    { 
                        // Restart
                        restart = true;
                        break;
                    }

                    // The payload is the four address bytes, the data, then the checksum; a
                    // 16-byte record gives 21 bytes after the two header bytes.
                    int tsize = fList[ll1].StartAddress.Length + fList[ll1].Data.Length + 1;
                    byte[] theDataBytes = new byte[tsize];

                    fList[ll1].StartAddress.CopyTo(theDataBytes, 0);
                    fList[ll1].Data.CopyTo(theDataBytes, fList[ll1].StartAddress.Length);               
                    theDataBytes[tsize-1] = fList[ll1].CRC;

                    // Input is drained before each record so that only this record's reply is
                    // matched.
                    rxCount = port.BytesToRead;
                    port.Read(new byte[rxCount], 0, rxCount);

                    port.Write(new byte[] {fList[ll1].DataType, fList[ll1].DataLength}, 0, 2);
                    port.Write(theDataBytes, 0, tsize);

                    // Responce from target for each cell ...
                    if ( ! WaitBytesFast(port, 0x57, 0x52, 300) && ll1 < ll-1)
                    { 
                        infiniteLoop++;
                    }
                    else
                    {
                        // Reached on a reply, or for the last record, which is never retried.
                        // Progress is 1000*ll1/ll, so it stays below 1000.
                        portWorker.ReportProgress(1000 * ll1 / ll);
                        ll1++;
                    }

                }

                // A restart returns to the top of the while loop, which counts the pass and parses
                // the file again.
                if ( restart )
                {
                    continue;
                }

                bool ok = true;

                portWorker.ReportProgress(FWLOG, "Flash is updated!");

                // Optional second stage, sent over the same connection after the flash write.
                if ( checkBoxUSB.Checked )
                { 
                    // USB FIRMWARE UPDATE

                    // Check File exits
                    fpath = "bulksrc.iic";
                    if ( ! File.Exists( fpath ) )
                    {
                        MessageBox.Show("Cannot find USB firmware file - " + fpath );
                        return;
                    }

                    portWorker.ReportProgress(FWLOG, "Starting USB Firmware update ...");

                    string fname = "bulksrc.iic";
                    fInfo = new FileInfo(fname);
                    fileSize = fInfo.Length;
                    // Files under 1000 bytes are rejected, which also keeps iDataCommandCount at
                    // 63 or more and the progress divisor below above zero.
                    if ( fileSize < 1000 )
                    { 
                        portWorker.ReportProgress(FWLOG, "ERROR: " + fname + " is not correct file." );
                        return;
                    }

                    iLen = (int)fileSize;

                    // Same header layout as the flash record count: low byte, high byte, checksum.
                    cByte = (byte)(iLen%256);
                    fBuf = new byte[100];
                    fBuf[0] = cByte;
                    fBuf[1] = (byte)(iLen/256);
                    cData = (byte)((cByte + iLen/256)%256);
                    cData = (byte)((256 - cData) % 256);
                    fBuf[2] = cData;

                    byte wBytesPerCommand = 16;
                    // One command per 16 bytes, plus one more. A 4005-byte file gives 251 commands
                    // with 5 bytes in the last; a 4000-byte file also gives 251, with the last
                    // holding no data.
                    int iDataCommandCount = iLen / wBytesPerCommand + 1;
                    fList= new List<DownloadDataItem>(iDataCommandCount);

                    // Read file into structure
                    using ( FileStream fs = System.IO.File.OpenRead(fname) )
                    { 
                        
                        ulong wSourceAddress = 0;

                        for ( int j = 0; j < iDataCommandCount; j++ )
                        {
                            DownloadDataItem dItem = new DownloadDataItem();
                            ulong crc = 0;

                            dItem.DataType = 0x00;

                            dItem.Data = new byte[wBytesPerCommand];
                            rxCount = fs.Read(dItem.Data, 0, wBytesPerCommand);

                            // A short read is accepted only for the last chunk. Earlier in the
                            // file it throws, and the exception reaches RunWorkerCompleted as
                            // e.Error.
                            if ( rxCount != wBytesPerCommand )
                            {
                                byte[] tdItem = dItem.Data;
                                dItem.Data = new byte[rxCount];
                                for ( int k = 0 ; k < rxCount ; k++)
                                { 
                                    dItem.Data[k] = tdItem[k];
                                }

                                if ( j < iDataCommandCount -1 )
                                {
                                    throw new Exception("ERROR: Unexpected end of file " + fname);
                                }
                            }
                            // The checksum starts from the chunk length, then adds the address and
                            // data bytes, the same rule as the flash records but with type 0x00.
                            crc = (ulong)rxCount;

                            ulong tAddress = wSourceAddress;
                            dItem.StartAddress = new byte[4];
                            for (int k = 0; k < 4; k++)
                            {
                                byte by = (byte)(tAddress % 256);
                                dItem.StartAddress[k] = by;
                                crc = crc + by;
                                tAddress = tAddress / 256;
                            }

                            // Addresses start at 0 and advance by the bytes read, so chunk j
                            // starts at j*16.
                            wSourceAddress = wSourceAddress + (ulong)rxCount;                        
                            dItem.DataLength = (byte)rxCount;

                            // Calc CRC
                            for ( int k = 0 ; k < rxCount ; k++ )
                                crc = crc + dItem.Data[k];

                            cData = (byte)(crc % 256);
                            cData = (byte)((256 - cData) % 256);
                            dItem.CRC = cData;
                            
                            // Add command to array
                            fList.Add(dItem);
                        }
                    }

                    // Waits up to 2 s for 0x52 before sending the USB header; if it never arrives,
                    // the USB stage is skipped without a log line.
                    ok = WaitByte(port, 0x52, 2000);// SPECIAL_ERASE_READY
                    if ( ok )
                    { 
                        port.Write(fBuf, 0, 3);
                        portWorker.ReportProgress(0);
                        WaitByte(port, 0x52, 500);// SPECIAL_ERASE_READY
                        portWorker.ReportProgress(FWLOG, "Writing USB Firmware ... ");

                        // Unlike the flash loop, this one has no retry limit. A chunk is resent
                        // until WaitBytes sees both replies or cancellation is requested, and only
                        // the last chunk moves on without a reply.
                        for (int j = 0; j < iDataCommandCount; )
                        {
                            if ( portWorker.CancellationPending )
                            {
                                return;
                            }

                            int tsize = fList[j].StartAddress.Length + fList[j].Data.Length + 1;
                            byte[] theDataBytes = new byte[tsize];

                            fList[j].StartAddress.CopyTo(theDataBytes, 0);
                            fList[j].Data.CopyTo(theDataBytes, fList[j].StartAddress.Length);               
                            theDataBytes[tsize-1] = fList[j].CRC;

                            port.Write(new byte[] {fList[j].DataType, fList[j].DataLength}, 0, 2);
                            port.Write(theDataBytes, 0, tsize);

                            // Responce from target for each cell ...
                            if ( ! WaitBytes(port, 0x57, 0x52, 100) && j < iDataCommandCount-1)
                            { 
                                ;// do nothing
                            }
                            else
                            {
                                // Progress j*1000/(iDataCommandCount-1) reaches exactly 1000 on
                                // the last chunk.
                                portWorker.ReportProgress(j * 1000 / (iDataCommandCount-1));
                                j++;
                            }
                        }
                    }
                }

                // A finished pass ends here; only the restart path goes round the loop again.
                return;
            }
        }

        /// <summary>
        /// Classifies the board by how many bytes arrive within 100 ms. More than 40 gives
        /// UfMarker, 16 to 40 gives MarkerBoard, 6 to 15 gives ControllerBoard, and anything else
        /// gives UnknownBoard. When the hidden 10-byte option is checked, no request is sent, so
        /// only bytes that were already arriving are counted.
        /// </summary>
        int GetBoardType(SerialPort port)
        { 
            byte[] rxBytes = new byte[256];

            portWorker.ReportProgress(FWLOG, "Detecting the board type...");

            if ( ! checkBox10ByteCmd.Checked )
            { 
                // Request board type
                port.Write(new byte[]{0x49, 0xB7}, 0, 2);
            }

            Thread.Sleep(100);
            int rxCount = port.BytesToRead;
            port.Read(rxBytes, 0, rxCount);

            if ( rxCount > 40 )
                return UfMarker;
            
            else if ( rxCount > 15 )
                return MarkerBoard;

            else if ( rxCount > 5 )
                return ControllerBoard;

            return UnknownBoard;
        }

        /// <summary>
        /// Rebuilds both port lists each time either drop-down opens, so newly attached ports
        /// appear. The port chosen on the current tab is remembered and found again in both lists
        /// with FindString. If that port is gone, FindString gives -1 and both lists end up with no
        /// selection.
        /// </summary>
        private void DropDownPort(object sender, System.EventArgs e)
        {
			string name = null;
			if ( tabControl1.SelectedIndex == 1 )
			{
				if ( comboFWport.SelectedIndex >= 1 )
				{
					name = comboFWport.Text;
				}
			}
			else
			{
				if ( comboPort.SelectedIndex >= 1 )
				{
					name = comboPort.Text;
				}
			}

            comboPort.Items.Clear();
            comboFWport.Items.Clear();

            comboPort.Items.Add("Select Port");
            comboFWport.Items.Add("Select Port");

            foreach ( string portName in SerialPort.GetPortNames() )
            {
                comboPort.Items.Add( portName );
                comboFWport.Items.Add( portName );
            }
			if ( name != null )
			{
				comboPort.SelectedIndex = comboPort.FindString(name);
				comboFWport.SelectedIndex = comboFWport.FindString(name);
			}
        }

        /// <summary>
        /// Runs when the tab changes and copies the port index from the tab just left into the tab
        /// now shown. This relies on both lists holding the same items in the same order.
        /// </summary>
        private void SelectedIndexChange(object sender, System.EventArgs e)
        { 
            if ( tabControl1.SelectedIndex == 1 )
            {
                comboFWport.SelectedIndex = comboPort.SelectedIndex;
            }
            else
            { 
                comboPort.SelectedIndex = comboFWport.SelectedIndex;
            }
        }

        /// <summary>
        /// Standard designer disposal. components owns timer1, so the timer is disposed together
        /// with the form.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated. Besides layout, it wires the handlers the rest of the class relies
        /// on: DropDownPort, shared by both port combos; SelectedIndexChange, for tab changes; the
        /// three portWorker events; and the 1000 ms timer tick.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPreloader = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.textSelectedFile = new System.Windows.Forms.TextBox();
            this.comboPort = new System.Windows.Forms.ComboBox();
            this.comboBoard = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelFiles = new System.Windows.Forms.Label();
            this.listLog = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.listFiles = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.tabFirmware = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelRMIinternal = new System.Windows.Forms.Label();
            this.checkBox10ByteCmd = new System.Windows.Forms.CheckBox();
            this.checkBoxUSB = new System.Windows.Forms.CheckBox();
            this.comboFWboard = new System.Windows.Forms.ComboBox();
            this.textFWSelectedFile = new System.Windows.Forms.TextBox();
            this.listFWlog = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.labelFWfiles = new System.Windows.Forms.Label();
            this.listFWfiles = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.comboFWport = new System.Windows.Forms.ComboBox();
            this.FWupdate = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripAdvanced = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.portWorker = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPreloader.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabFirmware.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.RightToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tabControl1.Controls.Add(this.tabPreloader);
            this.tabControl1.Controls.Add(this.tabFirmware);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(543, 310);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChange);
            // 
            // tabPreloader
            // 
            this.tabPreloader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPreloader.Controls.Add(this.groupBox1);
            this.tabPreloader.Location = new System.Drawing.Point(4, 4);
            this.tabPreloader.Name = "tabPreloader";
            this.tabPreloader.Padding = new System.Windows.Forms.Padding(3);
            this.tabPreloader.Size = new System.Drawing.Size(535, 284);
            this.tabPreloader.TabIndex = 0;
            this.tabPreloader.Text = " Preloader  Update  ";
            this.tabPreloader.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonUpdate);
            this.groupBox1.Controls.Add(this.textSelectedFile);
            this.groupBox1.Controls.Add(this.comboPort);
            this.groupBox1.Controls.Add(this.comboBoard);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.labelFiles);
            this.groupBox1.Controls.Add(this.listLog);
            this.groupBox1.Controls.Add(this.listFiles);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(527, 276);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Update Preloader firmware";
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new System.Drawing.Point(64, 93);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(262, 32);
            this.buttonUpdate.TabIndex = 2;
            this.buttonUpdate.Text = "Update Preloader firmware";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // textSelectedFile
            // 
            this.textSelectedFile.Enabled = false;
            this.textSelectedFile.Location = new System.Drawing.Point(109, 37);
            this.textSelectedFile.Margin = new System.Windows.Forms.Padding(2);
            this.textSelectedFile.Name = "textSelectedFile";
            this.textSelectedFile.Size = new System.Drawing.Size(218, 20);
            this.textSelectedFile.TabIndex = 6;
            // 
            // comboPort
            // 
            this.comboPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPort.FormattingEnabled = true;
            this.comboPort.Location = new System.Drawing.Point(64, 65);
            this.comboPort.Name = "comboPort";
            this.comboPort.Size = new System.Drawing.Size(121, 21);
            this.comboPort.TabIndex = 0;
            this.comboPort.DropDown += new System.EventHandler(this.DropDownPort);
            // 
            // comboBoard
            // 
            this.comboBoard.AllowDrop = true;
            this.comboBoard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoard.FormattingEnabled = true;
            this.comboBoard.Location = new System.Drawing.Point(206, 65);
            this.comboBoard.Name = "comboBoard";
            this.comboBoard.Size = new System.Drawing.Size(121, 21);
            this.comboBoard.TabIndex = 1;
            this.comboBoard.SelectionChangeCommitted += new System.EventHandler(this.comboBoard_SelectionChangeCommitted);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 112);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(25, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Log";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Selected files";
            // 
            // labelFiles
            // 
            this.labelFiles.AutoSize = true;
            this.labelFiles.Location = new System.Drawing.Point(339, 15);
            this.labelFiles.Name = "labelFiles";
            this.labelFiles.Size = new System.Drawing.Size(71, 13);
            this.labelFiles.TabIndex = 5;
            this.labelFiles.Text = "Available files";
            // 
            // listLog
            // 
            this.listLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listLog.Location = new System.Drawing.Point(15, 130);
            this.listLog.Name = "listLog";
            this.listLog.Size = new System.Drawing.Size(312, 130);
            this.listLog.TabIndex = 4;
            this.listLog.UseCompatibleStateImageBehavior = false;
            this.listLog.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 411;
            // 
            // listFiles
            // 
            this.listFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.listFiles.GridLines = true;
            this.listFiles.HideSelection = false;
            this.listFiles.Location = new System.Drawing.Point(341, 32);
            this.listFiles.Name = "listFiles";
            this.listFiles.Size = new System.Drawing.Size(176, 232);
            this.listFiles.TabIndex = 3;
            this.listFiles.UseCompatibleStateImageBehavior = false;
            this.listFiles.View = System.Windows.Forms.View.Details;
            this.listFiles.SelectedIndexChanged += new System.EventHandler(this.listFiles_SelectedIndexChanged);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "";
            this.columnHeader2.Width = 240;
            // 
            // tabFirmware
            // 
            this.tabFirmware.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabFirmware.Controls.Add(this.groupBox2);
            this.tabFirmware.Location = new System.Drawing.Point(4, 4);
            this.tabFirmware.Name = "tabFirmware";
            this.tabFirmware.Padding = new System.Windows.Forms.Padding(3);
            this.tabFirmware.Size = new System.Drawing.Size(535, 284);
            this.tabFirmware.TabIndex = 1;
            this.tabFirmware.Text = "  Firmware   Update   ";
            this.tabFirmware.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.labelRMIinternal);
            this.groupBox2.Controls.Add(this.checkBox10ByteCmd);
            this.groupBox2.Controls.Add(this.checkBoxUSB);
            this.groupBox2.Controls.Add(this.comboFWboard);
            this.groupBox2.Controls.Add(this.textFWSelectedFile);
            this.groupBox2.Controls.Add(this.listFWlog);
            this.groupBox2.Controls.Add(this.labelFWfiles);
            this.groupBox2.Controls.Add(this.listFWfiles);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.comboFWport);
            this.groupBox2.Controls.Add(this.FWupdate);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(527, 276);
            this.groupBox2.TabIndex = 15;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Update Firmware";
            // 
            // labelRMIinternal
            // 
            this.labelRMIinternal.AutoSize = true;
            this.labelRMIinternal.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRMIinternal.ForeColor = System.Drawing.Color.Red;
            this.labelRMIinternal.Location = new System.Drawing.Point(404, 6);
            this.labelRMIinternal.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelRMIinternal.Name = "labelRMIinternal";
            this.labelRMIinternal.Size = new System.Drawing.Size(121, 13);
            this.labelRMIinternal.TabIndex = 16;
            this.labelRMIinternal.Text = "CALROREX internal version";
            this.labelRMIinternal.Visible = false;
            // 
            // checkBox10ByteCmd
            // 
            this.checkBox10ByteCmd.AutoSize = true;
            this.checkBox10ByteCmd.Location = new System.Drawing.Point(217, 17);
            this.checkBox10ByteCmd.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox10ByteCmd.Name = "checkBox10ByteCmd";
            this.checkBox10ByteCmd.Size = new System.Drawing.Size(107, 17);
            this.checkBox10ByteCmd.TabIndex = 15;
            this.checkBox10ByteCmd.Text = "Reset Diag. F/W";
            this.checkBox10ByteCmd.UseVisualStyleBackColor = true;
            this.checkBox10ByteCmd.Visible = false;
            // 
            // checkBoxUSB
            // 
            this.checkBoxUSB.AutoSize = true;
            this.checkBoxUSB.Location = new System.Drawing.Point(76, 17);
            this.checkBoxUSB.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxUSB.Name = "checkBoxUSB";
            this.checkBoxUSB.Size = new System.Drawing.Size(128, 17);
            this.checkBoxUSB.TabIndex = 15;
            this.checkBoxUSB.Text = "Update USB firmware";
            this.checkBoxUSB.UseVisualStyleBackColor = true;
            // 
            // comboFWboard
            // 
            this.comboFWboard.AllowDrop = true;
            this.comboFWboard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFWboard.FormattingEnabled = true;
            this.comboFWboard.Location = new System.Drawing.Point(206, 65);
            this.comboFWboard.Name = "comboFWboard";
            this.comboFWboard.Size = new System.Drawing.Size(121, 21);
            this.comboFWboard.TabIndex = 7;
            this.comboFWboard.SelectionChangeCommitted += new System.EventHandler(this.comboFWboard_SelectionChangeCommitted);
            // 
            // textFWSelectedFile
            // 
            this.textFWSelectedFile.Enabled = false;
            this.textFWSelectedFile.Location = new System.Drawing.Point(109, 37);
            this.textFWSelectedFile.Margin = new System.Windows.Forms.Padding(2);
            this.textFWSelectedFile.Name = "textFWSelectedFile";
            this.textFWSelectedFile.Size = new System.Drawing.Size(218, 20);
            this.textFWSelectedFile.TabIndex = 14;
            // 
            // listFWlog
            // 
            this.listFWlog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listFWlog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.listFWlog.Location = new System.Drawing.Point(15, 130);
            this.listFWlog.Name = "listFWlog";
            this.listFWlog.Size = new System.Drawing.Size(312, 135);
            this.listFWlog.TabIndex = 10;
            this.listFWlog.UseCompatibleStateImageBehavior = false;
            this.listFWlog.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "";
            this.columnHeader3.Width = 411;
            // 
            // labelFWfiles
            // 
            this.labelFWfiles.AutoSize = true;
            this.labelFWfiles.Location = new System.Drawing.Point(338, 18);
            this.labelFWfiles.Name = "labelFWfiles";
            this.labelFWfiles.Size = new System.Drawing.Size(71, 13);
            this.labelFWfiles.TabIndex = 12;
            this.labelFWfiles.Text = "Available files";
            // 
            // listFWfiles
            // 
            this.listFWfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listFWfiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4});
            this.listFWfiles.GridLines = true;
            this.listFWfiles.HideSelection = false;
            this.listFWfiles.Location = new System.Drawing.Point(341, 32);
            this.listFWfiles.Name = "listFWfiles";
            this.listFWfiles.Size = new System.Drawing.Size(183, 236);
            this.listFWfiles.TabIndex = 9;
            this.listFWfiles.UseCompatibleStateImageBehavior = false;
            this.listFWfiles.View = System.Windows.Forms.View.Details;
            this.listFWfiles.SelectedIndexChanged += new System.EventHandler(this.listFWfiles_SelectedIndexChanged);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "";
            this.columnHeader4.Width = 240;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Log";
            // 
            // comboFWport
            // 
            this.comboFWport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFWport.FormattingEnabled = true;
            this.comboFWport.Location = new System.Drawing.Point(64, 65);
            this.comboFWport.Name = "comboFWport";
            this.comboFWport.Size = new System.Drawing.Size(121, 21);
            this.comboFWport.TabIndex = 6;
            this.comboFWport.DropDown += new System.EventHandler(this.DropDownPort);
            // 
            // FWupdate
            // 
            this.FWupdate.Location = new System.Drawing.Point(64, 93);
            this.FWupdate.Name = "FWupdate";
            this.FWupdate.Size = new System.Drawing.Size(262, 32);
            this.FWupdate.TabIndex = 8;
            this.FWupdate.Text = "Update firmware";
            this.FWupdate.UseVisualStyleBackColor = true;
            this.FWupdate.Click += new System.EventHandler(this.FWupdate_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(38, 39);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Selected files";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar1,
            this.toolStripStatusVersion});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(569, 24);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(400, 18);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // toolStripStatusVersion
            // 
            this.toolStripStatusVersion.Name = "toolStripStatusVersion";
            this.toolStripStatusVersion.Size = new System.Drawing.Size(74, 19);
            this.toolStripStatusVersion.Text = "ver 1.0.0.xxx";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripAdvanced});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Location = new System.Drawing.Point(0, 3);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(26, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripAdvanced
            // 
            this.toolStripAdvanced.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripAdvanced.Image = global::ST10Programmer.Properties.Resources.advanced;
            this.toolStripAdvanced.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripAdvanced.Name = "toolStripAdvanced";
            this.toolStripAdvanced.Size = new System.Drawing.Size(23, 22);
            this.toolStripAdvanced.Text = "Open Advanced Mode";
            this.toolStripAdvanced.TextDirection = System.Windows.Forms.ToolStripTextDirection.Vertical90;
            this.toolStripAdvanced.Click += new System.EventHandler(this.toolStripAdvanced_Click);
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tabControl1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(543, 310);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanel.Controls.Add(this.toolStrip1);
            this.toolStripContainer1.Size = new System.Drawing.Size(569, 359);
            this.toolStripContainer1.TabIndex = 3;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // portWorker
            // 
            this.portWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.portWorker_DoWork);
            this.portWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.portWorker_RunWorkerCompleted);
            this.portWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.portWorker_ProgressChanged);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.TimerEventProcessor);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(569, 359);
            this.Controls.Add(this.toolStripContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "CALROREX In System Flash Programmer";
            this.tabControl1.ResumeLayout(false);
            this.tabPreloader.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabFirmware.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.RightToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.RightToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
