/*
 * Runs a window that lives in the tray. A background thread reads lens tracing data from a serial
 * port, shows each shape in the LensViewSimple control, writes it to a temporary file and starts
 * the program named in the registry. The tray menu stores a device type code in the registry and
 * calls SetType, which stops the running reader thread and starts the reader method for that code;
 * every reader shares the one port settings object and stops once threadshouldrun is cleared.
 * Readers never touch controls directly: list lines go through AddToList and redraws through
 * uicontext.Send, and both wait for the form's thread, so anything that waits for a reader to end
 * must keep pumping messages. ThreadTaskStepOneTwo works the other way round, answering job
 * requests with data from InnovationsInfo instead of receiving shapes.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms; 
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace EnvoyWatch
{
    public class WecoForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Byte values of the WECO framing. ThreadTaskWECO waits for WECO_SOM and ends a packet on
        /// WECO_EOM. WECO_ESC marks the next byte, which is masked with 0x7F. The reply is WECO_ACK
        /// plus a response struct carrying WECO_RSP, or WECO_NAK. WECO_ACK and WECO_NAK also answer
        /// the blocker's lines, and WECO_CTL opens OMA packets.
        /// </summary>
        public const int WECO_SOM = 22;
        public const int WECO_EOM = 25;
        public const int WECO_ACK = 6;
        public const int WECO_NAK = 21;
        public const int WECO_RSP = 23;
        public const int WECO_ERR = 24;
        public const int WECO_CTL = 28;
        public const int WECO_ESC = 27;
        public const int WECO_XON = 17;
        public const int WECO_XOFF = 19;
        public const int GERBER_ACK = 6;
        public const int GERBER_NAK = 21;
        /// <summary>
        /// GERBER_EOT is the last byte of each blocker answer in ThreadTaskStepOneTwo.
        /// </summary>
        public const int GERBER_EOT = 4;
        /// <summary>
        /// CR and LF are used by the OMA string helpers, which turn every line break into a single
        /// CR before fields are searched.
        /// </summary>
        public const int CR = 13;
        public const int LF = 10;

        /// <summary>
        /// Ends each text line the blocker sends; the readers themselves split incoming lines on CR
        /// alone.
        /// </summary>
        public string CRLF = "\r\n";
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ListBox lb_Status;
        private LensViewSimple LV;
        private ReSizer rs;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Run flag for the current reader thread. SetType sets it just before starting a thread,
        /// and SetType and WecoForm_Closing clear it and then wait. Readers test it only between
        /// bursts of input, and GetOMAPacket also ends its byte wait when it drops.
        /// </summary>
        private bool threadshouldrun = false;
        /// <summary>
        /// WriteOutShape does its work only while this is true; it starts true and no code here
        /// changes it.
        /// </summary>
        private bool ImEnvoyWatcher = true;
        /// <summary>
        /// Tracks whether the window is shown; HideWindow and ShowWindow keep it in step, and the
        /// tray click reads it to pick the other one.
        /// </summary>
        private bool vstatus = false;
        /// <summary>
        /// Serial settings shared by every reader and by SettingsForm. Each reader hands it to
        /// InitSettings after changing some fields, and those changes stay. ThreadTaskWECO turns on
        /// XON/XOFF receive flow and sets its characters, and the other readers except the OMA one
        /// set rxFlowX false. ThreadTaskOMA passes port on unchanged, so its flow control is
        /// whatever the previous reader or the loaded file left.
        /// </summary>
        private CommBase.CommBaseSettings port;
        /// <summary>
        /// The reader thread now running, replaced on each SetType; the constructor's SetType
        /// always creates one, which WecoForm_Closing relies on.
        /// </summary>
        private System.Threading.Thread trd;
        /// <summary>
        /// Runs the reader threads' list lines and redraws on the form's thread. Unlike the form's
        /// own Invoke, it does not depend on the form's handle, which a ShowInTaskbar change
        /// recreates.
        /// </summary>
        private WindowsFormsSynchronizationContext uicontext = new WindowsFormsSynchronizationContext();
        /// <summary>
        /// One item per device type under the Device Type submenu; SetType clears all six checks
        /// and checks the one matching the stored code.
        /// </summary>
        private System.Windows.Forms.MenuItem mi_WECO;
        private System.Windows.Forms.MenuItem mi_OptronicsASCII;
        private System.Windows.Forms.MenuItem mi_OptronicsBinary;
        private System.Windows.Forms.MenuItem mi_FTX;
        private System.Windows.Forms.MenuItem mi_OMA;
        private System.Windows.Forms.MenuItem mi_StepOneTwo;
        private System.Windows.Forms.MenuItem mi_TypeList;

        /// <summary>
        /// The order of steps matters. The designer controls must exist before LV is set up, the
        /// menu items must exist before SetType checks one of them, and port must be loaded before
        /// SetType starts a reader that reads it.
        /// </summary>
        public WecoForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            LV.rightsideonly = true;
            // Get the icon for the executable.
            System.Reflection.Assembly me = this.GetType().Assembly;
            System.IO.Stream s = me.GetManifestResourceStream("EnvoyWatch.App.ico");
            notifyIcon1.Icon = new System.Drawing.Icon(s);
            s.Close();
            // The same text serves as window caption and tray tooltip.
            this.Text = notifyIcon1.Text = "EnvoyWatcher .NET v0.5";
            notifyIcon1.Click += new EventHandler(notifyIcon1_Click);
            mi_TypeList = new MenuItem("Device Type");
            mi_WECO = new MenuItem("Weco Trace I/II",new EventHandler(OnWECO));
            mi_OptronicsASCII = new MenuItem("Optronics ASCII",new EventHandler(OnOptronicsASCII));
            mi_OptronicsBinary = new MenuItem("Optronics Binary",new EventHandler(OnOptronicsBinary));
            mi_FTX = new MenuItem("Gerber FTX", new EventHandler(OnFTX));
            mi_OMA = new MenuItem("OMA Tracer", new EventHandler(OnOMA));
            mi_StepOneTwo = new MenuItem("Step One/Two Blocker", new EventHandler(OnStepOneTwo));
            mi_TypeList.MenuItems.AddRange(new MenuItem[] { mi_WECO,mi_OptronicsASCII,mi_OptronicsBinary, mi_FTX, mi_OMA, mi_StepOneTwo });

            // Items whose text is "-" are drawn as separators by Windows Forms. The tray menu
            // therefore shows the type list, then port settings, display settings and the startup
            // shortcut, then Exit.
            notifyIcon1.ContextMenu = new ContextMenu(new MenuItem[] { mi_TypeList, new MenuItem("-"), new MenuItem("Port Config", new EventHandler(OnConfigPort)), new MenuItem("Display Config", new EventHandler(OnConfigDisplay)), new MenuItem("Run at windows start", new EventHandler(OnAddStartup)), new MenuItem("-"), new MenuItem("Exit", new EventHandler(Exit)) });

            rs = new ReSizer(this);

            // Any failure loading the XML file, a missing file included, falls back to default
            // settings with only the baud rate set to 9600.
            try
            {
                port = CommBase.CommBaseSettings.LoadFromXML("EnvoyWatch.xml");
            }
            catch
            { 
                port = new CommBase.CommBaseSettings();
                port.baudRate = 9600;
            }
            this.Closing += new CancelEventHandler(WecoForm_Closing);
            // Set in both cases, so loaded and default settings carry the same file name.
            port.filename = "EnvoyWatch.xml";
            // Starts the first reader thread, for the type stored by an earlier run or for the
            // default.
            SetType();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only a disposing call releases the designer container, which holds the tray icon; a
            // finalizer call goes straight to the base.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WecoForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.LV = new LensViewSimple();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lb_Status = new System.Windows.Forms.ListBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.LV);
            this.groupBox1.Location = new System.Drawing.Point(6, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Tracing";
            // 
            // LV
            // 
            this.LV.cloud = new System.Drawing.PointF[] {
                                                            ((System.Drawing.PointF)(resources.GetObject("resource")))};
            this.LV.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.LV.dbl = 0;
            this.LV.Location = new System.Drawing.Point(8, 16);
            this.LV.Name = "LV";
            this.LV.pt = new double[] {
                                          0};
            this.LV.Size = new System.Drawing.Size(184, 176);
            this.LV.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lb_Status);
            this.groupBox2.Location = new System.Drawing.Point(6, 208);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 200);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Status";
            // 
            // lb_Status
            // 
            this.lb_Status.Location = new System.Drawing.Point(8, 16);
            this.lb_Status.Name = "lb_Status";
            this.lb_Status.ScrollAlwaysVisible = true;
            this.lb_Status.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.lb_Status.Size = new System.Drawing.Size(184, 173);
            this.lb_Status.TabIndex = 0;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // WecoForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(206, 411);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "WecoForm";
            this.Text = "Envoy Watcher .NET";
            this.Load += new System.EventHandler(this.WecoForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Menu handlers
        private void WecoForm_Load(object sender, System.EventArgs e)
        {
            // Mono raises Load again each time the handle is recreated, as a ShowInTaskbar change
            // does; this setup runs once, as on Windows.
            this.Load -= new System.EventHandler(this.WecoForm_Load);
            // Starts hidden so the program lives only in the tray. vstatus must match Visible for
            // the icon click toggle to work. The hide is posted: Show makes the form visible again
            // after Load returns, and a ShowInTaskbar change while the window is being made leaves
            // Mono's first window on the screen.
            this.BeginInvoke(new MethodInvoker(HideWindow));
        }

        // The main entry point for the application.
        [STAThread]
        static void Main(string[] Args)
        {
            // Run returns when the form closes, which happens through the tray menu's Exit.
            Application.Run(new WecoForm());
        }

        /// <summary>
        /// Puts a shortcut to the program in the all-users Startup folder. Any exception, for
        /// example when the folder cannot be written, goes to Common.writeError instead of reaching
        /// the menu.
        /// </summary>
        private void OnAddStartup(object sender, System.EventArgs e)
        {
            try
            {
                ShellShortcut sl = new ShellShortcut(@"C:\Documents and Settings\All Users\Start Menu\Programs\Startup\envoywatch.lnk");
                // An empty Path means no shortcut with a target exists yet. A shortcut that is
                // already there is left as it is and only released.
                if (sl.Path.Length == 0)
                {
                    sl.Path = System.Windows.Forms.Application.StartupPath + @"\envoywatch.exe";
                    sl.IconPath = System.Windows.Forms.Application.StartupPath + @"\envoywatch.exe";
                    sl.Description = "e.lens Serial Communications";
                    sl.WorkingDirectory = System.Windows.Forms.Application.StartupPath;
                    sl.WindowStyle = ProcessWindowStyle.Normal;
                    sl.IconIndex = 0;
                    sl.Save();
                }
                sl.Dispose();
            }
            catch(System.Exception ex)
            {
                Common.writeError(ex);
            }
        }

        /// <summary>
        /// Each type handler stores its code in the EnvoyWatchType registry value and lets SetType
        /// restart the reader. The codes are 0 WECO, 1 Optronics ASCII, 2 Optronics Binary, 3 FTX,
        /// 4 OMA and 5 Step One/Two blocker. The choice survives restarts because SetType reads it
        /// back from the registry.
        /// </summary>
        private void OnWECO(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "0");
            SetType();

        }

        private void OnOptronicsASCII(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "1");
            SetType();
        }

        private void OnOptronicsBinary(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "2");
            SetType();
        }

        private void OnFTX(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "3");
            SetType();
        }

        private void OnOMA(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "4");
            SetType();
        }

        private void OnStepOneTwo(object sender, System.EventArgs e)
        {
            Common.SaveRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "5");
            SetType();
        }

        private void SetType()
        {
            // With no stored value, the type falls back to "4", the OMA tracer. Any value that is
            // not 1 to 5 selects WECO.
            string envoytype = Common.LoadRegKey_LocalMachine(@"Software\ElbeTra\elens", "EnvoyWatchType", "4");
            // All checks are cleared first, so exactly one item ends up checked whatever was
            // checked before.
            mi_WECO.Checked = false;
            mi_OptronicsASCII.Checked = false;
            mi_OptronicsBinary.Checked = false;
            mi_FTX.Checked = false;
            mi_OMA.Checked = false;
            mi_StepOneTwo.Checked = false;
            if (envoytype == "1")
                mi_OptronicsASCII.Checked = true;
            else if (envoytype == "2")
                mi_OptronicsBinary.Checked = true;
            else if (envoytype == "3")
                mi_FTX.Checked = true;
            else if (envoytype == "4")
                mi_OMA.Checked = true;
            else if (envoytype == "5")
                mi_StepOneTwo.Checked = true;
            else
                mi_WECO.Checked = true;
            // The old reader must end before a new one opens the same port. The wait pumps
            // messages because the reader's AddToList and redraw calls wait for this thread, so a
            // plain Join could wait forever on a thread that is itself waiting. Most readers only
            // see the cleared flag once their input runs dry; the OMA reader's byte wait also
            // tests it.
            if (trd != null)
            {
                threadshouldrun = false;
                while(trd.IsAlive)
                    Application.DoEvents();
            }
            if (envoytype == "1")
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskOptronicsASCII));
            else if (envoytype == "2")
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskOptronicsBinary));
            else if (envoytype == "3")
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskFTX));
            else if (envoytype == "4")
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskOMA));
            else if (envoytype == "5")
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskStepOneTwo));
            else
                trd = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadTaskWECO));
            // A background thread does not keep the process alive if it is still running when the
            // form closes.
            trd.IsBackground = true;
            // Set before Start, so the new loop does not see the false left by the stop above and
            // exit at once.
            threadshouldrun = true;
            trd.Start();
        }

        /// <summary>
        /// Reads WECO trace packets. It waits for WECO_SOM and collects bytes while undoing
        /// escapes. At WECO_EOM it maps the bytes onto WECO_Trace, answers, then shows and exports
        /// the shape. A packet that cannot be mapped gets WECO_NAK; one that grows past the struct
        /// size is dropped without a reply.
        /// </summary>
        private void ThreadTaskWECO()
        {
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList("Initing settings for WECO");
                // These XON/XOFF settings stay on the shared port object for later readers.
                port.XoffChar = CommBase.ASCII.DC3;
                port.XonChar = CommBase.ASCII.DC1;
                port.rxFlowX = true;
                cb.InitSettings(port);
                AddToList("Opening port");
                if (cb.Open())
                {
                    WECO_Trace wt;
                    byte[] buf = new byte[2048];
                    int wtcount = 0;
                    bool foundsom = false;
                    bool controlchar = false;
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        Application.DoEvents();
                        while (cb.CharsWaiting() != 0)
                        {
                            // Until a start byte arrives, every byte is read and dropped.
                            if (!foundsom)
                            {
                                byte b = cb.GetChar();
                                if (b == (byte)WECO_SOM)
                                {
                                    wtcount = 0;
                                    // The start byte is kept at buf[0], so the struct is mapped
                                    // from the packet's first byte and later bytes land at their
                                    // struct offsets.
                                    buf[wtcount] = (byte)WECO_SOM;
                                    wtcount++;
                                    foundsom = true;
                                    controlchar = false;
                                    AddToList("Got start of packet");
                                }
                            }
                            else
                            {
                                buf[wtcount] = cb.GetChar();
                                // The end test comes before the escape test, so a WECO_EOM ends
                                // the packet even right after WECO_ESC. The end byte is stored,
                                // but wtcount does not count it.
                                if (buf[wtcount] == WECO_EOM)
                                {
                                    AddToList("Got end of packet");
                                    try
                                    {
                                        // RawDeserialize reads only the first
                                        // Marshal.SizeOf(WECO_Trace) bytes of the 2048-byte
                                        // buffer. An exception while mapping lands in the catch
                                        // below, which answers WECO_NAK.
                                        wt = (WECO_Trace)RawDeserialize(buf, typeof(WECO_Trace));
                                        AddToList("Packet verified");
                                        WECO_Response wr = new WECO_Response();
                                        wr.rsp = (byte)WECO_RSP;
                                        wr.eom = (byte)WECO_EOM;
                                        AddToList("Sending response");
                                        byte[] sendbuff = RawSerialize(wr);
                                        // The acknowledgement byte goes out first, then the
                                        // serialized WECO_Response with its WECO_RSP and WECO_EOM
                                        // bytes.
                                        cb.SendBlocked(new byte[] { (byte)WECO_ACK });
                                        cb.SendBlocked(sendbuff);
                                        // Distances arrive in hundredths: a wt.dbl of 1850 gives
                                        // 18.5.
                                        double dbl = wt.dbl / 100.0;
                                        double circ = wt.circ / 100.0;
                                        // w lists the 512 radii in received order: startpoint,
                                        // then points[0] to points[510]. The next two loops rotate
                                        // that ring by 128 slots, so points[128] is the startpoint
                                        // and points[0] is w[384]. points stays in hundredths for
                                        // the export, while w is refilled in units for the view.
                                        double[] points = new double[512];
                                        double[] w = new double[512];
                                        w[0] = wt.startpoint;
                                        for (int i = 1; i < 512; i++)
                                            w[i] = wt.points[i - 1];
                                        for (int i = 128; i < 512; i++)
                                            points[i] = w[i - 128];
                                        for (int i = 0; i < 128; i++)
                                            points[i] = w[384 + i];
                                        for (int i = 0; i < 512; i++)
                                            w[i] = points[i] / 100.0;
                                        LV.pt = w;
                                        LV.Rotate(256, false, false);
                                        LV.dbl = dbl;
                                        // Send waits until the redraw has run, so the view is
                                        // updated before the export starts.
                                        uicontext.Send(delegate { LV.Invalidate(); LV.Update(); }, null);
                                        // WriteOutShape gets dbl in units, which it multiplies
                                        // back by 100, and radii in hundredths.
                                        WriteOutShape(LV.dbl, points);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        AddToList(ex.Message);
                                        AddToList("Packet unverified");
                                        cb.SendBlocked(new byte[] { (byte)WECO_NAK });
                                    }
                                    // Whether the packet was accepted or not, the following bytes
                                    // are searched for a new start byte.
                                    foundsom = false;
                                }
                                else
                                {
                                    // WECO_ESC itself is not stored: wtcount stays put and the
                                    // next byte overwrites its slot with the top bit cleared. ESC
                                    // followed by 0x96 therefore stores 0x16.
                                    if (controlchar)
                                    {
                                        buf[wtcount] &= 0x7F;
                                        controlchar = false;
                                        wtcount++;
                                    }
									else if (buf[wtcount] == WECO_ESC)
                                        controlchar = true;
									else
                                        wtcount++;
                                    // Checked after every byte that is not the end byte. Once
                                    // wtcount passes the struct size the packet is abandoned, no
                                    // reply is sent, and reading waits for a new start byte.
                                    if (wtcount > Marshal.SizeOf(typeof(WECO_Trace)))
                                    {
                                        AddToList("Incorrect packet size");
                                        wtcount = 0;
                                        foundsom = false;
                                    }
                                }
                            }
                        }
                    }
                    // Reached when threadshouldrun drops. If Open returns false, nothing is read
                    // and only the stop line follows.
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                // A port error ends this reader; it does not run again until SetType is called.
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
        }

        /// <summary>
        /// Reads the ASCII tracer format line by line, each line ended by CR. job holds the state:
        /// 0 takes a job number line, 1 a DBL line whose first character is skipped, and 2 collects
        /// 400 radius lines. After the 400th line the shape is shown and exported, and job returns
        /// to 0.
        /// </summary>
        private void ThreadTaskOptronicsASCII()
        {
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList("Initing settings for Optronics ASCII");
                // No XON/XOFF receive flow here, overriding what ThreadTaskWECO may have left on
                // port.
                port.rxFlowX = false;
                cb.InitSettings(port);
                AddToList("Opening port");
                if (cb.Open())
                {
                    int job = 0, points = 0;
                    double value;
                    char chin;
                    double[] wt3 = new double[512];
                    string cstr = "";
                    string dblstr = "";
                    // Deadline for the current job. Only a job number line restarts it, so a whole
                    // job must arrive within 15 seconds of its number line.
                    System.DateTime duetime = System.DateTime.Now.AddSeconds(15);
                    chin = (char)CommBase.ASCII.SOH;
                    // A single SOH byte is sent once after opening; after that the reader only
                    // listens.
                    cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { (byte)chin }));
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        Application.DoEvents();
                        while (cb.CharsWaiting() != 0) // do our stuff
                        {
                            chin = (char)cb.GetChar();
                            // Only CR ends a line; every other byte, LF included, is added to the
                            // line.
                            if (chin != (char)CommBase.ASCII.CR)
                                cstr += chin;
                            else
                            { 
                                // Checked at each line end. Once the 15 seconds are past, whatever
                                // line this is becomes the next job number.
                                if (System.DateTime.Now > duetime)
                                    job = 0;
                                if (job == 0) // get job #
                                {
                                    job = 1;
                                    AddToList("Receiving job " + cstr);
                                    duetime = System.DateTime.Now.AddSeconds(15);
                                }
                                // A DBL line that is empty or no number, or a shape line that is
                                // no number, drops the job; the next line is a job number again.
                                else if (job == 1 && (cstr.Length == 0 || !double.TryParse(cstr.Substring(1), out value)))
                                    job = 0;
                                else if (job == 1) // get points and dbl
                                {
                                    job = 2;
                                    // dblstr keeps the DBL text without its first character; it is
                                    // parsed again when the shape is complete.
                                    points = 0;
                                    dblstr = cstr.Substring(1);
                                    AddToList("DBL "+(double.Parse(dblstr) / 100.0).ToString("F2"));
                                }
                                else if (job == 2 && !double.TryParse(cstr, out value))
                                    job = 0;
                                else if (job == 2) // get shape
                                {
                                    // The shape needs 400 values.
                                    wt3[points] = double.Parse(cstr) / 100.0;
                                    points++;
                                    // With the 400th radius line, wt3[0] to wt3[399] hold the
                                    // radii in units and the conversion starts.
                                    if (points >= 400)
                                    {
                                        double[] ptsz, ptsz2;
                                        int i,j;

                                        // The loops fill ptsz[k] = wt3[(100 - k) mod 400] for k
                                        // from 0 to 400, walking the ring backwards from index
                                        // 100. So ptsz[0] is wt3[100], ptsz[100] is wt3[0],
                                        // ptsz[101] is wt3[399], and ptsz[400] is wt3[100] again.
                                        ptsz = new double[512];
                                        j = 100;
                                        for (i = 0; i < 100; i++, j--)
                                            ptsz[i] = wt3[j];
                                        ptsz[i] = wt3[0];
                                        i++;
                                        j = 399;
                                        for (; i < 200; i++, j--)
                                            ptsz[i] = wt3[j];
                                        j = 300;
                                        for (; i < 300; i++, j--)
                                            ptsz[i] = wt3[j];
                                        j = 200;
                                        for (; i <= 400; i++, j--)
                                            ptsz[i] = wt3[j];
                                        // ConvertShapes is handed ptsz with a count of 400 and
                                        // fills ptsz2 with 512 values, which then replace the
                                        // first 512 entries of wt3.
                                        Common.ConvertShapes(out ptsz2, 512, ptsz, 400);
                                        for (i = 0; i < 512; i++)
                                            wt3[i] = ptsz2[i];
                                        LV.pt = wt3;
                                        LV.Rotate(256, false, false);
                                        LV.dbl = double.Parse(dblstr) / 100.0;
                                        uicontext.Send(delegate { LV.Invalidate(); LV.Update(); }, null);
										// The export wants hundredths, so the shown units are
										// multiplied back into ptsz2, which is reused as the
										// export array.
										for(i=0;i<512;i++)
											ptsz2[i]=wt3[i]*100.0;
                                        WriteOutShape(LV.dbl, ptsz2);
                                        // Back to state 0: the next line is taken as the next job
                                        // number.
                                        job = 0;
                                    }
                                }
                                // Every CR clears the line text, whichever state handled it.
                                cstr = "";
                            }
                        }
                    }
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
        }

        /// <summary>
        /// Uses the same header lines and states as the ASCII reader, but the 400 radii follow the
        /// DBL line as raw two-byte words instead of text lines. In state 2 every byte, CR
        /// included, is data, so line ends matter only for the job and DBL lines.
        /// </summary>
        private void ThreadTaskOptronicsBinary()
        {
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList("Initing settings for Optronics Binary");
                port.rxFlowX = false;
                cb.InitSettings(port);
                AddToList("Opening port");
                if (cb.Open())
                {
                    int job = 0, points = 0;
                    double value;
                    int wordstate = 0;
                    char chin;
                    System.DateTime duetime = System.DateTime.Now.AddSeconds(15);
                    double[] wt3 = new double[512];
                    byte[] t = new byte[2];
                    string cstr = "";
                    string dblstr = "";
                    // Opens with a single STX byte instead of the ASCII reader's SOH.
                    chin = (char)CommBase.ASCII.STX;
                    cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { (byte)chin }));
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        Application.DoEvents();
                        while (cb.CharsWaiting() != 0) // do our stuff
                        {
                            chin = (char)cb.GetChar();
                            // A CR only ends a header line while the shape is not yet being read.
                            // In state 2 a CR byte is part of a binary word and is stored as data.
                            if (chin == (char)CommBase.ASCII.CR && job != 2)
                            {
                                // The 15-second deadline is only checked at header line ends.
                                // While words are being read, no deadline applies.
                                if (System.DateTime.Now > duetime)
                                    job=0;
                                if (job == 0) // get job #
                                {
                                    job = 1;
                                    AddToList("Receiving job "+cstr);
                                    duetime = System.DateTime.Now.AddSeconds(15);
                                }
                                // A DBL line that is empty or no number drops the job.
                                else if (job == 1 && (cstr.Length == 0 || !double.TryParse(cstr.Substring(1), out value)))
                                    job = 0;
                                else if (job == 1) // get points and dbl
                                {
                                    job = 2;
                                    points = 0;
                                    dblstr = cstr.Substring(1);
                                    AddToList("DBL "+(double.Parse(dblstr) / 100.0).ToString("F2"));
                                    // Word pairing restarts at the first byte after the DBL line.
                                    wordstate = 0;
                                }
                                cstr = "";
                            }
                            else
                            { // doing w/d nums
                                if (job == 2) // get shape
                                {
                                    // Bytes pair up in arrival order: t[0] gets the first and t[1]
                                    // the second, and the pair is mapped onto Optronics_Word.
                                    if (wordstate == 0)
                                    {
                                        t[0] = (byte)chin;
                                        wordstate++;
                                    }
                                    else
                                    {
                                        t[1] = (byte)chin;
                                        Optronics_Word Ophw = (Optronics_Word) RawDeserialize(t, typeof(Optronics_Word));
                                        wordstate = 0;
                                        // wd is in hundredths. 400 words, that is 800 bytes, make
                                        // one shape.
                                        wt3[points] = Ophw.wd / 100.0;
                                        points++;
                                        if (points >= 400)
                                        {
                                            double[] ptsz, ptsz2;
                                            int i,j;

                                            // The last two radii are replaced with the first
                                            // before the same reordering the ASCII reader uses.
                                            wt3[399] = wt3[0];
                                            wt3[398] = wt3[0];
                                            ptsz = new double[512];
                                            j = 100;
                                            for (i = 0; i < 100; i++, j--)
                                                ptsz[i] = wt3[j];
                                            ptsz[i] = wt3[0];
                                            i++;
                                            j = 399;
                                            for (; i < 200; i++, j--)
                                                ptsz[i] = wt3[j];
                                            j = 300;
                                            for (; i < 300; i++, j--)
                                                ptsz[i] = wt3[j];
                                            j = 200;
                                            for (; i <= 400; i++, j--)
                                                ptsz[i] = wt3[j];
                                            Common.ConvertShapes(out ptsz2, 512, ptsz, 400);
                                            for (i = 0; i < 512; i++)
                                                wt3[i] = ptsz2[i];
                                            LV.pt = wt3;
                                            LV.Rotate(256, false, false);
                                            LV.dbl = double.Parse(dblstr) / 100.0;
                                            uicontext.Send(delegate { LV.Invalidate(); LV.Update(); }, null);
                                            for(i=0;i<512;i++)
                                                ptsz2[i]=wt3[i]*100.0;
                                            WriteOutShape(LV.dbl, ptsz2);
                                            job = 0;
                                        }
                                    }
                                }
                                else if (chin != (char)CommBase.ASCII.CR)
                                    cstr += chin;
                            }
                        }
                    }
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
        }

        /// <summary>
        /// Reads the FTX text format: lines end at CR, and LF bytes are dropped. A line beginning
        /// "JOB " names the job and one beginning "DBL " gives the distance text. Any other line
        /// that parses to a nonzero number is the next radius, and at 400 radii the shape is shown
        /// and exported. JOB and DBL lines both restart the radius count, so a shape is read after
        /// its DBL line.
        /// </summary>
        private void ThreadTaskFTX()
        {
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList("Initing settings for FTX");
                port.rxFlowX = false;
                cb.InitSettings(port);
                AddToList("Opening port");
                if (cb.Open())
                {
                    string jobname = "";
					string dbl = "";
                    char chin;
                    int points = 0;
                    double[] wt = new double[512];
                    string cstr = "";
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        Application.DoEvents();
                        while (cb.CharsWaiting() != 0) // do our stuff
                        {
                            chin = (char)cb.GetChar();
                            // Ordinary bytes are added to the line, and continue skips the rest of
                            // the loop body. LF and CR leave the switch, and the test below lets
                            // only CR end a line.
                            switch (chin)
                            {
                                case (char)(CommBase.ASCII.LF):
                                    break;		// ignore '\n'
                                case (char)(CommBase.ASCII.CR):
                                    /* terminate command */
                                    break;
                                default:
                                    cstr += chin;
                                    continue;
                            }
                            if (chin != (char)CommBase.ASCII.LF)
                            {// if \n, dont do anything
								double x;
                                if (cstr.IndexOf("JOB ") == 0)
                                {
                                    // Takes the text after the prefix with surrounding spaces
                                    // trimmed, so "JOB  A12 " gives "A12".
                                    jobname = cstr.Substring(4).TrimStart(' ').TrimEnd(' ');
                                    AddToList("Receiving job " + jobname);
                                    points = 0;
                                }
                                else if (cstr.IndexOf("DBL ") == 0)
                                {
                                    // dbl is not cleared by a JOB line, so a job without its own
                                    // DBL line uses the previous job's value.
                                    dbl = cstr.Substring(4).TrimStart(' ').TrimEnd(' ');
                                    AddToList("DBL "+dbl);
                                    points = 0;
                                }
                               	else
								{
									x = 0.0;
									// TryParse is used to skip anything that is not a number. A
									// value that parses as 0 is dropped as well, so a real zero
									// radius is never stored. The tracer writes a decimal point
									// whatever the culture.
									double.TryParse( cstr, NumberStyles.Float , NumberFormatInfo.InvariantInfo, out x);
									if (x != 0.0)
									{
                                        // Radii are stored as sent, with no division by 100,
                                        // unlike the DBL value below. The export multiplies them
                                        // by 100, so a line reading 25.31 is written as 2531.
                                        wt[points] = x;
                                        points++;
                                        // A DBL that is missing or no number drops the shape.
                                        if (points >= 400 && !double.TryParse(dbl, out x))
                                            points = 0;
                                        else if (points >= 400)
                                        {
                                            double[] ptsz, ptsz2;
                                            int i,j;

                                            ptsz = new double[512];
                                            j = 100;
                                            for (i = 0; i < 100; i++, j--)
                                                ptsz[i] = wt[j];
                                            ptsz[i] = wt[0];
                                            i++;
                                            j = 399;
                                            for (; i < 200; i++, j--)
                                                ptsz[i] = wt[j];
                                            j = 300;
                                            for (; i < 300; i++, j--)
                                                ptsz[i] = wt[j];
                                            j = 200;
                                            for (; i <= 400; i++, j--)
                                                ptsz[i] = wt[j];
                                            Common.ConvertShapes(out ptsz2, 512, ptsz, 400);
                                            for(i=0;i<512;i++)
                                                wt[i]=ptsz2[i];
                                            LV.pt = wt;
                                            LV.Rotate(256, false, false);
                                            LV.dbl = double.Parse(dbl) / 100.0;
                                            uicontext.Send(delegate { LV.Invalidate(); LV.Update(); }, null);
                                            for(i=0;i<512;i++)
											    ptsz2[i]=wt[i]*100.0;
                                            WriteOutShape(LV.dbl, ptsz2);
                                            // After a shape the count restarts, so a further 400
                                            // radii without a new JOB or DBL line make another
                                            // shape with the same DBL.
                                            points = 0;
                                        }
									}

								}
                                    // The line text is cleared after every CR, whatever kind of
                                    // line it was.
                                    cstr = "";
                            }
                        }
                    }
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
        }

        /// <summary>
        /// This loop serves a blocker. SetType starts it for device type 5.
        /// </summary>
        private void ThreadTaskStepOneTwo()
        {
            // The state machine has two states. State 0 waits for a line starting "BL1" or "BL2"
            // and acknowledges it; any other line there gets WECO_NAK and the state stays 0. State
            // 1 takes the next line as a job name and answers with that job's data.
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList("Initing settings for Step One/Two Blocker");
                port.rxFlowX = false;
                cb.InitSettings(port);
                AddToList("Opening port");
                if (cb.Open())
                {
                    Boolean isstep2 = false;
                    string jobname = "";
                    char chin;
                    int state = 0;
                    string cstr = "";
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        Application.DoEvents();
                        while (cb.CharsWaiting() != 0) // do our stuff
                        {
                            chin = (char)cb.GetChar();
                            switch (chin)
                            {
                                case (char)(CommBase.ASCII.LF):
                                    break;		// ignore '\n'
                                case (char)(CommBase.ASCII.CR):
                                    /* terminate command */
                                    break;
                                default:
                                    cstr += chin;
                                    continue;
                            }
                            if (chin != (char)CommBase.ASCII.LF)
                            {// if \n, dont do anything
                                // The else if for state 1 further down pairs with this state test,
                                // since the inner BL1/BL2 chain ends in its own else.
                                if (state == 0)
                                   if (cstr.IndexOf("BL1") == 0)
                                   {
                                       // isstep2 picks which block of lines the answer carries.
                                       isstep2=false;
                                       AddToList("Step One Init");
                                       state = 1;
                                       cb.SendBlocked(new byte[] { (byte)WECO_ACK });
                                   }
                                   else if (cstr.IndexOf("BL2") == 0)
                                   {
                                       isstep2=true;
                                       AddToList("Step Two Init");
                                       state = 1;
                                       cb.SendBlocked(new byte[] { (byte)WECO_ACK });
                                   }
                                   else
                                   {
                                       cb.SendBlocked(new byte[] { (byte)WECO_NAK });
                                   }
                                else if (state == 1)
                                {
                                    InnovationsInfo ii;
                                    // The whole line is the job name. State returns to 0 after the
                                    // answer, whether or not the job was found.
                                    jobname = cstr;
                                    AddToList("Looking for job " + jobname);
                                    ii = new InnovationsInfo(jobname);
                                    // An unknown job gets WECO_NAK and no text.
                                    if (ii.jobexists == false)
                                    {
                                        cb.SendBlocked(new byte[] { (byte)WECO_NAK });
                                    }
                                    else
                                    {
                                        double[] wt;
                                        int i;

                                        wt = new double[100];
                                        // The shape is turned into 100 values only when ii.pt
                                        // holds more than WECO_EOM entries, the constant being
                                        // used here as a count. Otherwise wt stays all zero and no
                                        // shape lines are sent further down.
                                        if (ii.pt.Length > WECO_EOM) // if we have something
                                            Common.ConvertShapes(out wt, 100, ii.pt, ii.pt.Length);
                                        // Each reply line ends with CR LF.
                                        cb.SendBlocked("JOB " + jobname + CRLF);
                                        if (!isstep2)
                                        {
                                            // Every line is a keyword, then the right value, then
                                            // the left value. N2 and N0 format with the current
                                            // culture and its group separators: in an en-US
                                            // culture 1234.5 goes out as 1,234.50, and N0 rounds
                                            // 45.6 to 46.
                                            cb.SendBlocked("DIAM " + ii.right.BLS.ToString("N2") + " " + ii.left.BLS.ToString("N2") + CRLF);
                                            cb.SendBlocked("AXIS " + ii.right.AXS.ToString("N0") + " " + ii.left.AXS.ToString("N0") + CRLF);
                                            cb.SendBlocked("SEGIN " + ii.right.FBI.ToString("N2") + " " + ii.left.FBI.ToString("N2") + CRLF);
                                            cb.SendBlocked("SEGDN " + ii.right.FBD.ToString("N2") + " " + ii.left.FBD.ToString("N2") + CRLF);
                                            cb.SendBlocked("FRNT " + ii.right.NDX.ToString("N2") + " " + ii.left.NDX.ToString("N2") + CRLF);
                                            cb.SendBlocked("BLKIN " + ii.right.BLI.ToString("N2") + " " + ii.left.BLI.ToString("N2") + CRLF);
                                            cb.SendBlocked("BLKDN " + ii.right.BLD.ToString("N2") + " " + ii.left.BLD.ToString("N2") + CRLF);
                                            cb.SendBlocked("TYPE " + ii.right.BLM.ToString("N0") + " " + ii.left.BLM.ToString("N0") + CRLF);
                                            // Only the first BLM value that either side matches is
                                            // sent, so right 1 with left 2 sends just the SV line.
                                            // A value of 6, or any value not listed, adds no line
                                            // here.
                                            if (ii.right.BLM == 1 || ii.left.BLM == 1)
                                            { // plot
                                                cb.SendBlocked("SV " + ii.right.BLM.ToString("N0") + " " + ii.left.BLM.ToString("N0") + CRLF);
                                            }
                                            else if (ii.right.BLM == 2 || ii.left.BLM == 2)
                                            {// pallet
                                                cb.SendBlocked("PAL " + ii.right.ADD.ToString("N2") + " " + ii.left.ADD.ToString("N2") + CRLF);
                                                cb.SendBlocked("SEGW " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                            }
                                            else if (ii.right.BLM == 3 || ii.left.BLM == 3)
                                            {// flat top
                                                cb.SendBlocked("FT " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                                cb.SendBlocked("SEGW " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                            }
                                            else if (ii.right.BLM == 4 || ii.left.BLM == 4)
                                            {// round
                                                cb.SendBlocked("ROUND " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                                cb.SendBlocked("SEGW " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                            }
                                            else if (ii.right.BLM == 5 || ii.left.BLM == 5)
                                            {// external
                                                cb.SendBlocked("EXEC " + ii.right.ADD.ToString("N2") + " " + ii.left.ADD.ToString("N2") + CRLF);
                                            }
                                            else if (ii.right.BLM == 6 || ii.left.BLM == 6)
                                            {// avan
                                            }

                                            // EDA and EDB repeat the FBI and FBD values, rounded
                                            // to whole numbers.
                                            cb.SendBlocked("EDA " + ii.right.FBI.ToString("N0") + " " + ii.left.FBI.ToString("N0") + CRLF);
                                            cb.SendBlocked("EDB " + ii.right.FBD.ToString("N0") + " " + ii.left.FBD.ToString("N0") + CRLF);
                                        }
                                        else
                                        {
                                            // Step two skips SEG, FINST, FDROP and SEGH when both
                                            // sides are zero. The other lines always go out, with
                                            // A, B and DBL showing the same value in both columns.
                                            if (ii.right.BSS != 0 || ii.left.BSS != 0)
                                                cb.SendBlocked("SEG " + ii.right.BSS.ToString("N2") + " " + ii.left.BSS.ToString("N2") + CRLF);
                                            if (ii.right.BLI != 0 || ii.left.BLI != 0)
                                                cb.SendBlocked("FINST " + ii.right.BLI.ToString("N2") + " " + ii.left.BLI.ToString("N2") + CRLF);
                                            if (ii.right.BLD != 0 || ii.left.BLD != 0)
                                                cb.SendBlocked("FDROP " + ii.right.BLD.ToString("N2") + " " + ii.left.BLD.ToString("N2") + CRLF);
                                            cb.SendBlocked("FSEGIN " + ii.right.FBI.ToString("N2") + " " + ii.left.FBI.ToString("N2") + CRLF);
                                            cb.SendBlocked("FSEGDN " + ii.right.FBD.ToString("N2") + " " + ii.left.FBD.ToString("N2") + CRLF);
                                            cb.SendBlocked("PD " + ii.right.FPD.ToString("N2") + " " + ii.left.FPD.ToString("N2") + CRLF);
                                            cb.SendBlocked("NPD " + ii.right.NPD.ToString("N2") + " " + ii.left.NPD.ToString("N2") + CRLF);
                                            cb.SendBlocked("A " + ii.A.ToString("N2") + " " + ii.A.ToString("N2") + CRLF);
                                            cb.SendBlocked("B " + ii.B.ToString("N2") + " " + ii.B.ToString("N2") + CRLF);
                                            cb.SendBlocked("DBL " + ii.DBL.ToString("N2") + " " + ii.DBL.ToString("N2") + CRLF);
                                            if (ii.right.SEG != 0 || ii.left.SEG != 0)
                                                cb.SendBlocked("SEGH " + ii.right.SEG.ToString("N2") + " " + ii.left.SEG.ToString("N2") + CRLF);
                                            cb.SendBlocked("SPHP " + ii.right.SPH.ToString("N2") + " " + ii.left.SPH.ToString("N2") + CRLF);
                                            cb.SendBlocked("CYLP " + ii.right.CYL.ToString("N2") + " " + ii.left.CYL.ToString("N2") + CRLF);
                                        }
                                        // Each of the 100 values is divided by 100 and sent on its
                                        // own line, so 2531 goes out as 25.31.
                                        if (ii.pt.Length > WECO_EOM) // if we have something
                                        for (i = 0; i < 100; i++)
                                        {
                                            cb.SendBlocked((wt[i]/100.0).ToString("N2")+CRLF);
                                        }
                                        // GERBER_EOT closes the answer whether or not shape lines
                                        // were sent.
                                        cb.SendBlocked(new byte[] { (byte)GERBER_EOT });
                                    }
                                    state = 0;
                                }
                                cstr = "";
                            }
                        }
                    }
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
        }
        #endregion

        #region delete

        /// <summary>
        /// Returns ret[i] = pt[(center - i) mod points] with center = points / 2, a mirror image of
        /// the ring. With 512 points, ret[0] = pt[256], ret[256] = pt[0] and ret[257] = pt[511]. pt
        /// must hold at least points values.
        /// </summary>
        public double[] FlipOMAUpDown(double[] pt, int points)
        {
            double[] ret = new double[points];
            int i;
            int center = points / 2;
            for (i = 0; i < points; i++)
            {
                if (i <= center)
                    ret[i] = pt[(center - i)];
                else
                    ret[i] = pt[points - (i - center)];
            }
            return ret;
        }

        /// <summary>
        /// Mirrors the ring, ret[i] = pt[points - i], quarter by quarter, then puts index 0 back as
        /// it was. With 512 points, ret[511] = pt[1], ret[384] = pt[128] and ret[256] = pt[256].
        /// </summary>
        public double[] FlipOMASide(double[] pt, int points)
        {
            double[] ret = new double[points];
            int i;
            int j;
            i = points - 1;
            for (j = 1; j < points / 4; j++, i--)
                ret[i] = pt[j];
            i = points * 3 / 4;
            for (j = points / 4; j < points / 2; j++, i--)
                ret[i] = pt[j];
            i = points / 2;
            for (j = points / 2; j < points * 3 / 4; j++, i--)
                ret[i] = pt[j];
            i = points / 4;
            for (j = points * 3 / 4; j < points; j++, i--)
                ret[i] = pt[j];
            ret[0] = pt[0];
            return ret;
        }

        /// <summary>
        /// Splits a "right;left" value at the first ';', and a value with no ';' serves both sides.
        /// A lone "?" becomes "0". The pair is then built by omado: "B" keeps both sides, "R"
        /// zeroes the left, and anything else zeroes the right. For "1.5;?", "B" gives "1.5 0" and
        /// "L" gives "0 0".
        /// </summary>
        public string SidesOMAFTX(string ins, string omado)
        {
            string right = "", left = "";
            int pos;
            if ((pos = ins.IndexOf(";")) == -1)
            {
                right = ins;
                left = ins;
            }
            else
            {
                right = ins.Substring(0, pos);
                left = ins.Substring(pos + 1);
            }
            if (right == "?") right="0";
            if (left == "?") left="0";
            if (omado == "B")
            {
                return right + " " + left;
            }
            else if (omado == "R")
            {
                return right + " 0";
            }
            else
            {
                return "0 " + left;
            }
        }

        /// <summary>
        /// Keeps the text before the first ';', or everything after it when ';' comes first.
        /// Characters with code 0x22 are removed, and a lone "?" becomes empty. "12;34" gives "12"
        /// and ";34" gives "34".
        /// </summary>
        public string FilterOMASide(string ins)
        {
            Application.DoEvents();
            int i;
            if ((i = ins.IndexOf(";")) == -1)
                ins = ins.Replace(((char)(0x22)).ToString(), "");
            else if (i == 0)
                ins = ins.Substring(1).Replace(((char)(0x22)).ToString(), "");
            else
                ins = ins.Substring(0, i).Replace(((char)(0x22)).ToString(), "");
            if (ins == "?") ins = "";
            return ins;
        }

        /// <summary>
        /// Normalizes packet text for GetOMALine. CR LF, LF CR and a lone LF all become a single
        /// CR, runs of spaces shrink to one, and a space on either side of '=' is removed, so "A =
        /// 1\r\nB=2" becomes "A=1\rB=2". The pairs are replaced before lone LF so that each pair
        /// yields one CR rather than two.
        /// </summary>
        public string StandardizeOMAstring(string ins)
        {
            Application.DoEvents();
            char cr = (char)CR;
            char lf = (char)LF;
            while (ins.IndexOf(cr.ToString() + lf.ToString()) != -1)
                ins = ins.Replace(cr.ToString() + lf.ToString(), cr.ToString());
            while (ins.IndexOf(lf.ToString() + cr.ToString()) != -1)
                ins = ins.Replace(lf.ToString() + cr.ToString(), cr.ToString());
            while (ins.IndexOf(lf.ToString()) != -1)
                ins = ins.Replace(lf, cr);
            while (ins.IndexOf("  ") != -1)
                ins = ins.Replace("  ", " ");
            ins = ins.Replace("= ", "=");
            ins = ins.Replace(" =", "=");
            return ins;
        }

        public string GetOMALine(string ins, string field)
        {
            Application.DoEvents();
            int pos;
            char cr = (char)CR;
            // A match other than at the very start only counts when a CR comes right before it, so
            // the tail of a longer field name is not taken for the field. For "DBL" in
            // "XDBL=5\rDBL=7\r", the first search finds index 1, and the CR search then gives "7".
            pos = ins.IndexOf(field + "=");
            // Returns the field's value up to the next CR. When the field starts the text and the
            // text holds no CR at all, Substring throws.
            if (pos == 0)
                ins = ins.Substring(field.Length + 1, ins.IndexOf(cr) - field.Length - 1);
            else if (pos == -1)
                ins = "";
            else
            {
                pos = ins.IndexOf(cr.ToString() + field + "=");
                if (pos == -1)
                    ins = "";
                else
                {
                    // The search for '=' starts past the CR, so it finds the '=' right after the
                    // field name. The value runs to the next CR or to the end of the text.
                    pos = ins.IndexOf("=", pos + 1) + 1;
                    ins = ins.Substring(pos);
                    if ((pos = ins.IndexOf(cr)) != -1)
                        ins = ins.Substring(0, pos);
                }
            }
            return ins;
        }

        public string GetOMALine(string ins, string field, int startat, out int pos)
        {
            Application.DoEvents();
            int i;
            char cr = (char)CR;
            // Works like the two-argument form but searches from startat. The out pos is the index
            // in ins where the returned value starts, or -1 when no match preceded by a CR exists
            // at or after startat. Callers step pos forward and search again to read repeated
            // fields.
            i = ins.IndexOf(field + "=", startat);
            if (i == 0)
                ins = ins.Substring(0, ins.IndexOf(cr));
            else if (i == -1)
                ins = "";
            else
            {
                i = ins.IndexOf(cr.ToString() + field + "=", startat);
                if (i == -1)
                    ins = "";
                else
                {
                    i = ins.IndexOf("=", i + 1) + 1;
                    ins = ins.Substring(i);
                    int j;
                    if ((j = ins.IndexOf(cr)) != -1)
                        ins = ins.Substring(0, j);
                }
            }
            pos = i;
            return ins;
        }

        /// <summary>
        /// Sends ins framed by MakeOMAPacket and reads the reply with GetOMAPacket, up to five
        /// times. It returns true as soon as a reply begins with the 0x06 ACK character, so replies
        /// of NAK, NAK, ACK mean three sends and true. The port is flushed before every send.
        /// </summary>
        public bool SendOMAPacket(CommBase cb, string ins)
        {
            Application.DoEvents();
            char ACK = (char)(0x06);
            int trys = 0;
            string ret = "";
            do
            {
                // The count is tested at the top of each pass, so the sixth pass returns false
                // without sending.
                if (trys == 5) // fail after 5 trys
                    return false;
                if (trys != 0) 
					cb.Flush();
                cb.Flush();
                trys++;
                Application.DoEvents();
                cb.SendBlocked(MakeOMAPacket(ins));
                Application.DoEvents();
                ret = GetOMAPacket(cb);
            } while (ret.Length == 0 || ret[0] != ACK);
            return true;
        }

        /// <summary>
        /// Reads bytes one at a time into ret until an ACK, NAK or SOM byte arrives, no byte comes
        /// within 15 seconds, or threadshouldrun drops. An ending ACK or NAK stays in ret. A CTL
        /// byte throws away everything before it, so ret restarts at the packet's first byte. Bytes
        /// are decoded with ASCIIEncoding, so any byte above 0x7F becomes '?'. With no input the
        /// result is empty.
        /// </summary>
        public string GetOMAPacket(CommBase cb)
        {
            Application.DoEvents();
            bool timeout = false;
            byte CTL = (byte) WECO_CTL;
            byte SOM = 0x1D;
            byte ACK = 0x06;
            byte NAK = 0x15;
            byte EOM = 0x1E;

            string ret = "";
            byte b;
            System.DateTime st;
            do
            {
                Application.DoEvents();
                st = System.DateTime.Now;
                // Waits for the next byte by polling. A stop request ends the wait at once, and
                // the empty-port check below then ends the read.
                while (threadshouldrun && cb.CharsWaiting() == 0 && System.DateTime.Now.Subtract(st).TotalSeconds < 15)
                    Application.DoEvents();
                if (cb.CharsWaiting() == 0)
                    timeout = true;
                else
                {
                    b = cb.GetChar();
                    ret += ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1);
                    if (b == ACK)
                        timeout = true;
                    else if (b == NAK)
                        timeout = true;
                    else if (b == SOM)
                        timeout = true;
                    else if (b == CTL)
                        ret=ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1);
                }
            } while (!timeout);
            Application.DoEvents();
            // Framing characters are then removed: two further byte values, then EOM, SOM and CTL.
            // A reply of just an ACK or NAK comes back as that one character, which is what
            // SendOMAPacket tests.
            b = 0x7E;
            ret = ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            b = 0x7F;
            ret = ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            b = EOM;
            ret = ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            b = SOM;
            ret = ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            b = CTL;
            ret = ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            if (ret.Length > 2)
            {
                b = ACK;
                ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
                b = NAK;
                ret.Replace(ASCIIEncoding.ASCII.GetString(new byte[] { b }, 0, 1), "");
            }
            return ret;
        }

        /// <summary>
        /// The packet is framed as CTL, then the payload, then EOM and SOM, with the byte values
        /// GetOMAPacket gives those names; it stops reading on the SOM.
        /// </summary>
        public string MakeOMAPacket(string ins)
        {
            char EOM = (char)(0x1E);
            char SOM = (char)(0x1D);
            char CTL = (char)WECO_CTL;
            // For "ANS=INI\r\n" the packet is CTL, those nine characters, EOM, then SOM.
            return CTL.ToString() + ins + EOM.ToString() + SOM.ToString();
        }

        /// <summary>
        /// Serves the OMA exchange. Each incoming packet is acknowledged with a bare ACK byte and
        /// then answered with a framed packet through SendOMAPacket. INI requests and answers set
        /// up the link and give each device an id taken from jobno, and other requests get a status
        /// answer. Answers carrying R= lines supply a shape that is shown, exported and saved as
        /// raw text.
        /// </summary>
        private void ThreadTaskOMA()
        {
            AddToList("Starting communications");
            try
            {
                CommBase cb = new CommBase();
                AddToList(@"Initing settings for OMA");
                // port is used as it stands; this reader sets no flow control fields.
                cb.InitSettings(port);

                Hashtable Modelist,TRClist,DEFlist;
                int jobno=0;
                byte ACK = (byte)0x06;
                char cr = (char)CR;
                char lf = (char)LF;
                char eom = (char)(0x1E);
                double[] wt = new double[512];
                System.DateTime duetime;
                AddToList(@"Opening port "+port.baudRate+" "+port.dataBits+" "+port.parity+" "+port.stopBits);
                if (cb.Open())
                {
                    // Keyed by jobno, these hold the DEF model, the TRCFMT value and the joined D
                    // values of each device that asked to connect.
                    Modelist = new Hashtable();
                    TRClist = new Hashtable();
                    DEFlist = new Hashtable();
                    duetime = System.DateTime.Now.AddSeconds(15);
                    AddToList("Ready...");
                    while (threadshouldrun)
                    {
                        if (cb.CharsWaiting() != 0) AddToList("Got a char waiting!");
                        // Blocks until a packet ends, 15 seconds pass without a byte, or the run
                        // flag drops. An empty or single-character result, such as a lone ACK, is
                        // ignored below.
                        string s = GetOMAPacket(cb);
                        if (s.Length > 1)
                        {
                                AddToList("Got something!");
                            s = StandardizeOMAstring(s);
                            // The tests run in order. REQ=INI and ANS=INI are handled before the
                            // general REQ= and ANS= cases, and a packet holding both REQ= and ANS=
                            // is handled as a request.
                            if (s.IndexOf("REQ=INI") != -1)
                            {
                                cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { ACK }, 0, 1));
                                if (SendOMAPacket(cb, "ANS=INI" + cr + lf + "STATUS=0" + cr + lf))
                                    AddToList("Device connecting");

                            }
                            else if (s.IndexOf("ANS=INI") != -1)
                            {
                                // model is the DEF value; it goes back in the reply together with
                                // the new id.
                                string model = GetOMALine(s, "DEF");
                                // jobno only goes up after a successful reply, so after a failed
                                // send a new ANS=INI replaces the entries for the same jobno.
                                DEFlist[jobno] = model;
                                int pos = -1;
                                bool devtypefound = false;
                                string tracfmt;
                                do
                                {
                                    // pos starts at -1, so the first search starts at 0 and each
                                    // later one starts one past the last value. The loop keeps the
                                    // first TRCFMT value starting with "1". If none does, tracfmt
                                    // ends as the empty result of the failed search, and an empty
                                    // TRCFMT goes into the reply.
                                    pos++;
                                    tracfmt = GetOMALine(s, "TRCFMT", pos, out pos);
                                    if (pos != -1 &&
                                        tracfmt.StartsWith("1"))
                                        devtypefound = true;
                                } while (!devtypefound && pos != -1);
                                if (!devtypefound)
                                    AddToList("Can't find compatible point sizes");
                                else
                                    AddToList("TRCFMT="+tracfmt);
                                TRClist[jobno] = tracfmt;
                                string dos = "";
                                // Collects every D= value joined with ';', so values "12" and "34"
                                // give "12;34".
                                pos = -2;
                                string dold;
                                do
                                {
                                    pos += 2;
                                    dold = GetOMALine(s, "D", pos, out pos);
                                    if (pos != -1)
                                        if (dos.Length > 0)
                                            dos=dos+";"+dold;
                                        else
                                            dos = dold;
                                } while (pos != -1);
                                AddToList("D="+dos);
                                Modelist[jobno] = dos;
                                cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { ACK }, 0, 1));
                                // The reply names the device by model and id, for example DEF=X;0
                                // for model X when jobno is 0.
                                if (SendOMAPacket(cb, "ANS=INI" + cr + lf + "STATUS=0" + cr + lf + "DEF=" + model +";"+jobno+ cr + lf +"TRCFMT="+tracfmt+ cr + lf))
                                {
                                    AddToList("Device "+model+" assigned id "+jobno);
                                    jobno++;
                                }
                            }
                            else if (s.IndexOf("REQ=") != -1)
                            {
                                // The REQ value names the requester and becomes the ANS value of
                                // the reply. JOB is echoed back, and MODEL is only logged.
                                string pname = GetOMALine(s, "REQ");
                                string jobname = GetOMALine(s, "JOB");
                                string model = GetOMALine(s,"MODEL");
                                AddToList("Request from "+pname);
                                if (model.Length != 0)
                                    AddToList("Model: "+model);
                                int pos = -1;
                                bool devtypefound = false;
                                string tracfmt;
                                string tracline = "";

                                do
                                {
                                    pos++;
                                    tracfmt = GetOMALine(s, "TRCFMT", pos, out pos);
                                    if (pos != -1 &&
                                        tracfmt.StartsWith("1"))
                                        devtypefound = true;
                                } while (!devtypefound && pos != -1);
                                // The TRCFMT line is added to the answer only when a format
                                // starting with "1" was found.
                                if (devtypefound)
                                {
                                    AddToList("TRCFMT="+tracfmt);
                                    tracline = "TRCFMT=" + tracfmt + cr + lf;
                                }
                                cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { ACK }, 0, 1));
                                if (SendOMAPacket(cb, "ANS=" + pname + cr + lf + "JOB=" + jobname + cr + lf + "STATUS=0" + cr + lf + tracline))
                                    AddToList("Request to send job "+jobname);
                            }
                            else if (s.IndexOf("ANS=") != -1)
                            {
                                // pname is echoed back as the ANS value, and jobname is logged and
                                // returned with STATUS=0.
                                string pname = GetOMALine(s, "ANS");
                                string jobname = GetOMALine(s, "JOB");
                                AddToList("Receiving job "+jobname);
                                string dovalues = GetOMALine(s, "DO");
                                int pos = 0;

                                // The R= lines are looked for after the first TRCFMT=1; block.
                                // Without that block no shape is read, and the answer still goes
                                // out.
                                pos = s.IndexOf("TRCFMT=1;");
                                if (pos != -1)
                                    pos = s.IndexOf(cr.ToString() + "R=", pos);
                                if (pos != -1)
                                {
                                    string rvalues = "";
                                    bool goforit = true;
                                    int newpos;
                                    // Walks CR-ended lines from the first R= line while each
                                    // starts with 'R', keeping each line with its trailing CR; the
                                    // last R line counts only if a CR follows it.
                                    // "\rR=1234;1250\rR=1300\rX" gives "R=1234;1250\rR=1300\r".
                                    // The replacements below turn that into "1234;1250;1300;",
                                    // which reads as 12.34, 12.5 and 13.
                                    while (goforit && 
                                        (newpos=s.IndexOf(cr,pos+1)) != -1)
                                    {
                                        if (s[pos+1]=='R')
                                            rvalues += s.Substring(pos+1,newpos-pos);
                                        else
                                            goforit = false;
                                        pos=newpos;
                                    }
                                    rvalues = rvalues.Replace(cr.ToString(), ";");
                                    rvalues = rvalues.Replace("R=", "");
                                    // Anything from an EOM character onward is cut off.
                                    pos = rvalues.IndexOf(eom.ToString());
                                    if (pos != -1)
                                        rvalues = rvalues.Substring(0, pos);
                                    int i;
                                    string iline;
                                    int points = 0;
                                    double[] wt2 = new double[1024];
                                    // Values are in hundredths. Zeros, entries that are no number
                                    // and one-character entries are skipped, and at most 1024
                                    // points are kept. Every entry must end with ";" to be read.
                                    for (i = 0; i < rvalues.Length && points < wt2.Length; )
                                    {
                                        if ((pos = rvalues.IndexOf(";",i)) == -1)
                                            break;
                                        iline = rvalues.Substring(i,pos-i);
                                        i=pos+1;
                                        if (iline.Length > 1)
                                        {
                                            double dval;
                                            double.TryParse(iline, out dval);
                                            dval = dval/100.0;
                                            if (dval != 0.0)
                                            {
                                                wt2[points] = dval;
                                                points++;
                                            }
                                        }
                                    }
                                    // The kept values are copied to a fresh array and
                                    // ConvertShapes gets their count; its 512 results are then
                                    // copied into wt.
                                    double[] wt3 = new double[1024];
                                    for (i = 0; i < points; i++)
                                        wt3[i] = wt2[i];
                                    Common.ConvertShapes(out wt2, 512, wt3, points);
                                    for (i = 0; i < 512; i++)
                                        wt[i] = wt2[i];
                                    LV.pt = wt;
                                    // This view is rotated by 128, where the other readers use
                                    // 256.
                                    LV.Rotate(128, false, false);
                                    string dblstr=GetOMALine(s, "DBL");
                                    // DBL is used as sent, not divided by 100, unlike the other
                                    // tracer formats. It is written with a decimal point whatever
                                    // the culture; a DBL that is missing or no number is 0.
                                    double dblval;
                                    double.TryParse(dblstr, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblval);
                                    LV.dbl = dblval;
                                    uicontext.Send(delegate { LV.Invalidate(); LV.Update(); }, null);
                                    // Together the two flips give wt[i] = LV.pt[(i + 256) mod
                                    // 512], the view's ring turned by half. Both flips return new
                                    // arrays, so the scaling to hundredths below leaves the view's
                                    // values alone.
                                    wt = FlipOMAUpDown(LV.pt, 512);
                                    wt = FlipOMASide(wt, 512);
                                    for (i = 0; i < wt.Length; i++)
                                        wt[i] = wt[i] * 100.0;
                                    WriteOutShape(LV.dbl, wt);
                                    try
                                    {
                                        // Saves the full packet text to a fixed file, replacing
                                        // the previous one. File.Delete does not fail on a missing
                                        // file, and any failure here is ignored.
                                        System.IO.File.Delete(@"c:\omarcv.txt");
                                        System.IO.StreamWriter sw;
                                        sw = new System.IO.StreamWriter(@"c:\omarcv.txt");
                                        sw.Write(s);
                                        sw.Close();
                                    }
                                    catch
                                    {
                                    }
                                }
                                // The answer goes out even when no TRCFMT=1; block or R= line was
                                // found.
                                cb.SendBlocked(ASCIIEncoding.ASCII.GetString(new byte[] { ACK }, 0, 1));
                                if (SendOMAPacket(cb, "ANS=" + pname + cr + lf + "JOB=" + jobname + cr + lf + "STATUS=0" + cr + lf))
                                    AddToList("Device connecting");
                            }
                        }
                    }
                    AddToList("Closing port");
                    cb.Close();
                }
            }
            catch (CommPortException ex)
            {
                AddToList("Error " + ex.Message);
            }
            AddToList("Communications stopped");
            return;
        }
        #endregion delete

        /// <summary>
        /// SettingsForm edits the shared port object, and the file is saved only on OK. SetType
        /// then runs in either case, stopping the reader and starting it again with port as it now
        /// stands.
        /// </summary>
        private void OnConfigPort(object sender, EventArgs e)
        {
            ShowWindow();
            SettingsForm sf = new SettingsForm(port);
            if (sf.ShowDialog() == DialogResult.OK)
                port.SaveAsXML("EnvoyWatch.xml");
            this.Invalidate();
            this.Update();
            SetType();
        }

        /// <summary>
        /// Shows the calibration dialog modally and redraws afterwards; the reader thread keeps
        /// running meanwhile.
        /// </summary>
        private void OnConfigDisplay(object sender, EventArgs e)
        {
            ShowWindow();
            DisplayCalibration dc = new DisplayCalibration();
            dc.ShowDialog();
            this.Invalidate();
            this.Update();
        }

        private void Exit(object sender, EventArgs e)
        {
            // Under Mono a tray icon still shown when the program ends is finalized during
            // shutdown, which then crashes or hangs; hidden first, the process ends.
            notifyIcon1.Visible = false;
            // Close raises Closing, whose handler stops the reader before the form goes away.
            Close();
        }

        /// <summary>
        /// Both helpers keep vstatus equal to the visibility they set, which the tray click depends
        /// on.
        /// </summary>
        private void HideWindow()
        {
            this.ShowInTaskbar = false;
            this.Visible = false;
            vstatus = false;
        }
        private void ShowWindow()
        {
            Visible = true;
            ShowInTaskbar = true;
            BringToFront();
            Focus();
            vstatus = true;
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            // vstatus, not Visible, decides which way the click toggles.
            if (vstatus == false)
            {
                ShowWindow();
            }
            else
            {
                HideWindow();
            }
        }

        /// <summary>
        /// Stops the reader the same way SetType does, pumping messages so the reader's pending
        /// list and redraw calls can finish. trd is set by the constructor's SetType, and closing
        /// is never cancelled here.
        /// </summary>
        private void WecoForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            threadshouldrun=false;
            while(trd.IsAlive)
                Application.DoEvents();
        }

        #region "write lens opener"
        /// <summary>
        /// Writes the shape file, records its path, then starts the program stored in the registry.
        /// The file has dbl × 100 on its first line, written with default formatting, then one
        /// rounded value per line, so 512 radii make 513 lines. A dbl of 18.5 writes 1850, and a
        /// radius of 2530.6 writes 2531. The full path is stored as tracefile in the main section
        /// of the ini file opened below.
        /// </summary>
        private void WriteOutShape(double dbl, double[] export)
        {
            if (ImEnvoyWatcher)
            {
                string fn;
                string cmdline;
                // The file goes into the current directory, not the program's folder, so its path
                // depends on how the process was started.
                fn = Directory.GetCurrentDirectory() + @"\envoywch.tmp";
                File.Delete(fn);
                AddToList("Writing export file");
                StreamWriter sw = File.CreateText(fn);
                double y = dbl * 100.0;
                sw.WriteLine(y);
                for (int i = 0; i < export.Length; i++)
                    sw.WriteLine(export[i].ToString("F0"));
                sw.Close();
                IniFile ifl = new IniFile("elens.ini");
                ifl.IniWriteValue("main", "tracefile", fn);
                cmdline = Common.LoadRegKey_LocalMachine(@"Software\ElbeTra\elens", "Run", "");
                // A /NEW switch in the stored command becomes /TRACING, so "prog.exe /NEW" runs
                // prog.exe with " /TRACING".
                if (cmdline.IndexOf("/NEW") != -1)
                    cmdline = cmdline.Replace("/NEW", "/TRACING");
                // With no Run value there is no lens program to start.
                if (cmdline.Length == 0)
                    return;
                AddToList("Launching e.lens");
                Process p = new Process();
                // The program is whatever comes before the first space, and the arguments keep
                // that leading space. A value with no space is the program alone.
                if (cmdline.IndexOf(" ") == -1)
                    cmdline += " ";
                p.StartInfo.FileName = cmdline.Substring(0, cmdline.IndexOf(" "));
                p.StartInfo.Arguments = cmdline.Substring(cmdline.IndexOf(" "));
                p.Start();
            }
        }
        #endregion

        /// <summary>
        /// Keeps the newest line at the top with an hh:mm:ss 24-hour stamp, such as "09:05:03
        /// Ready...". When a 501st line goes in, the bottom one, the oldest, is removed, so the
        /// list holds at most 500 lines.
        /// </summary>
        private void AddToList(string s)
        {
            // The readers call this from their own threads; the line is added on the form's
            // thread, and the reader waits until it is there.
            uicontext.Send(delegate
            {
                lb_Status.Items.Insert(0,System.DateTime.Now.Hour.ToString("00")+":"+System.DateTime.Now.Minute.ToString("00")+":"+System.DateTime.Now.Second.ToString("00")+" "+s);
                if (lb_Status.Items.Count > 500)
                    lb_Status.Items.RemoveAt(lb_Status.Items.Count - 1);
            }, null);
        }
        /// <summary>
        /// Copies a marshalable struct's bytes into a new array by way of unmanaged memory. The
        /// size and byte layout are the ones Marshal gives the struct, so for WECO_Response the
        /// result is exactly what goes onto the wire.
        /// </summary>
        public static byte[] RawSerialize(object anything)
        {
            int rawsize = Marshal.SizeOf(anything);
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
            System.Runtime.InteropServices.Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            System.Runtime.InteropServices.Marshal.Copy(buffer, rawdatas, 0, rawsize);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        /// <summary>
        /// Maps the first Marshal.SizeOf(anytype) bytes of rawdatas onto a new struct and ignores
        /// the rest; an array shorter than that returns null. The WECO reader passes a 2048-byte
        /// buffer this way, and the binary reader a 2-byte pair.
        /// </summary>
        public static object RawDeserialize(byte[] rawdatas, System.Type anytype)
        {
            int rawsize = Marshal.SizeOf(anytype);
            if (rawsize > rawdatas.Length)
                return null;
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
            System.Runtime.InteropServices.Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object retobj = System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, anytype);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            return retobj;
        }
    }
}
