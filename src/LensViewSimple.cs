/*
 * A Windows Forms control that draws a closed outline given as radii at evenly spaced angles. It
 * draws a left shape and, unless rightsideonly is set, a mirrored right shape separated by a gap
 * of dbl units. ProcessData parses text into those radii, resamples them to 512 through
 * ConvertShapes when there are fewer, and rotates them a quarter turn; A, B, ED and Circum measure
 * the current radii. OnPaint fits a pixel scale so the drawing fills the control, then draws a
 * grid, the shapes, an optional cloud outline and a horizontal center line. The inuse flag is set
 * while painting, and Rotate and the pt and cloud setters pump messages until it clears before
 * they replace data.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace EnvoyWatch
{
    /// <summary>
    /// Summary description for LensView.
    /// </summary>
    public class LensViewSimple : System.Windows.Forms.UserControl
    {

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// StartUpStuff sets this to the control's BackColor once, during construction; the other
        /// colors here keep their initializers.
        /// </summary>
        public Color operation_fillcolor;
        public Color linecolor = Color.BlueViolet;
        public Color fillcolor = Color.Blue;
        public Color disabledlinecolor = Color.DarkGray;
        public Color disabledfillcolor = Color.Gray;
        public Color bgcolor = Color.Transparent;
        public Color operation_linecolor = Color.Yellow;
        public Color operation_current_linecolor = Color.Red;
        public Color operation_current_fillcolor = Color.Purple;
        public Color operation_relative_linecolor = Color.White;
        public Color operation_relative_fillcolor = Color.Green;
        public Color real_linecolor = Color.Red;
        public Color linecolor180 = Color.PowderBlue;
        public Color fontcolor = Color.Black;
        public Color cloudcolor = Color.Thistle;

        /// <summary>
        /// Array of all point elements in the profile
        /// </summary>
        private double[] internal_pt = new double[1];

        /// <summary>
        /// How much distance there is between left & right sides
        /// </summary>
        public double internal_dbl = 0;

        /// <summary>
        /// Size ID
        /// </summary>
        public int SizeID = -1;

        /// <summary>
        /// Operation ID indicates which operation is the "current" operation
        /// </summary>
        public int OperationID = -1;

        /// <summary>
        /// Relative ID indicates the operation the current operation is based upon
        /// </summary>
        public int RelativeID = -1;

        /// <summary>
        /// Indicates whether data comes from the application's local settings
        /// </summary>
        public bool fromLocal = false;

        
        /// <summary>
        /// Enable some diagnostic messages on the display
        /// </summary>
        public bool diag = false;

        /// <summary>
        /// Array of points defining the "clouding" (marking ink)
        /// </summary>
        public PointF[] internal_cloud = new PointF[1];

        /// <summary>
        /// When true, OnPaint fits and centers a single shape, leaves the dbl gap out of the width
        /// fit and skips the mirrored right copy.
        /// </summary>
        public bool rightsideonly = false;

        /// <summary>
        /// Set by OnPaint while a paint runs. A paint that arrives while it is set returns at once,
        /// and Rotate and the pt and cloud setters spin on Application.DoEvents until it clears.
        /// </summary>
        public bool inuse = false;
        /// <summary>
        /// Counts paints started; it is incremented and drawn at the center only when diag is true.
        /// </summary>
        private int used = 0;

        public LensViewSimple()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            StartUpStuff();
        }

        /// <summary>
        /// Stores both identifiers before the designer setup and StartUpStuff run.
        /// </summary>
        public LensViewSimple(int SizeID, bool fromLocal)
        {
            this.SizeID = SizeID;
            this.fromLocal = fromLocal;
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            StartUpStuff();
        }

        private void StartUpStuff()
        {
            this.Cursor = Cursors.Arrow;
            // Captured once here, so later changes to BackColor do not update it.
            operation_fillcolor = this.BackColor;
        }



        /// <summary>
        /// Returns the sine of the given point index as a fraction of a full turn
        /// </summary>
        private double MySin(double a, int len)
        {
            // The index is taken as a fraction of a full turn: with len 512, a = 128 gives
            // sin(pi/2) = 1 and a = 0 gives 0. Callers use MySin for horizontal offsets and MyCos
            // for vertical ones.
            return Math.Sin((Math.PI * 2) * (a / len));
        }

        /// <summary>
        /// Returns the cosine of the given point index as a fraction of a full turn
        /// </summary>
        private double MyCos(double a, int len)
        {
            // With len 512, index 0 gives 1 and index 256 gives -1, so index 0 lies straight above
            // the center.
            return Math.Cos((Math.PI * 2) * (a / len));
        }

        /// <summary>
        /// Calculates the A Axis based on the SIN value
        /// </summary>
        public double A
        {
            get
            {
                // max starts at 0 and min at a large value, so the result is the spread from the
                // most negative horizontal offset to the most positive. With four radii of 10 the
                // offsets are 0, 10, 0 and -10, so A is 20.
                double max = 0.0;
                double min = 80000.0;

                for (int x = 0; x < pt.Length; x++)
                {
                    double d = MySin(x, pt.Length) * pt[x];
                    if (d > max) max = d;
                    if (d < min) min = d;
                }
                return Math.Abs(min) + max;
            }
        }

        /// <summary>
        /// Calculates the B axis based on the Cos value
        /// </summary>
        public double B
        {
            get
            {
                // Same scan as A but with cosine, giving the vertical spread; four radii of 10
                // give offsets 10, 0, -10 and 0, so B is 20.
                double max = 0.0;
                double min = 80000.0;

                for (int x = 0; x < pt.Length; x++)
                {
                    double d = MyCos(x, pt.Length) * pt[x];
                    if (d > max) max = d;
                    if (d < min) min = d;
                }
                return Math.Abs(min) + max;
            }
        }

        /// <summary>
        /// Calculates the ED value of the shape
        /// </summary>
        public double ED
        {
            get
            {
                // Twice the largest radius; an array of zeros or negatives gives 0.
                double max = 0.0;
                for (int x = 0; x < pt.Length; x++)
                {
                    if (pt[x] > max) max = pt[x];
                }
                return max * 2.0;
            }
        }

        /// <summary>
        /// Calculates the Circumference of the current shape in mm
        /// </summary>
        public double Circum
        {
            get
            {
                //calculate circumference using distance formula
                //	SQR[ ( x1 - x2 )^2 + ( y1 - y2 )^2 ]

                double circum = 0.0;
                // Each step turns two neighbouring radii into points and adds the straight
                // distance between them.
                double x1, x2, y1, y2;
                int x = 1;
                // The loop leaves x equal to pt.Length, so x - 1 below is the last index and the
                // closing segment joins it back to point 0. Four radii of 10 give four segments of
                // sqrt(200), about 14.14 each, for a total of 56.57.
                for (; x < pt.Length; x++)
                {
                    y1 = MySin(x - 1, pt.Length) * pt[x - 1];
                    y2 = MyCos(x - 1, pt.Length) * pt[x - 1];
                    x1 = MySin(x, pt.Length) * pt[x];
                    x2 = MyCos(x, pt.Length) * pt[x];
                    circum += Math.Sqrt(Math.Abs(Math.Pow(y1 - x1, 2)) + Math.Abs(Math.Pow(y2 - x2, 2)));
                }
                y1 = MySin(x - 1, pt.Length) * pt[x - 1];
                y2 = MyCos(x - 1, pt.Length) * pt[x - 1];
                x1 = MySin(0.0, pt.Length) * pt[0];
                x2 = MyCos(0.0, pt.Length) * pt[0];
                circum += Math.Sqrt(Math.Abs(Math.Pow(y1 - x1, 2)) + Math.Abs(Math.Pow(y2 - x2, 2)));
                return circum;
            }
        }

        /// <summary>
        /// Rotate the data clockwise based on the number of notches to rotate
        /// </summary>
        public void Rotate(int notches, bool counterclockwise, bool isreal)
        {
            while (inuse) Application.DoEvents();
            // After waiting out any paint in progress, an array with fewer than two radii is left
            // unchanged.
            if (pt.Length < 2)
            {
                return;
            }

            int len = pt.Length;
            double[] newpt = new double[len];

            if (counterclockwise)
            {
            }
            else
            {
                // The clockwise path shifts left by notches with wrap-around: with 8 radii and 2
                // notches, newpt holds pt[2] to pt[7], then pt[0] and pt[1]. This relies on
                // notches lying between 0 and the length.
                int y = pt.Length - notches; int cinc = notches;
                int x = 0;
                for (; x < y; x++, cinc++)
                {
                    newpt[x] = pt[cinc];
                }
                cinc = 0;
                for (; x < pt.Length; x++, cinc++)
                {
                    newpt[x] = pt[cinc];
                }
            }
            // Goes through the pt setter, which waits again for any paint to finish.
            pt = newpt;
        }

        /// <summary>
        /// Returns the passed scale unless displaycalib.xml loads and all four of its readings are
        /// non-zero; any failure while loading is swallowed and the input comes back unchanged.
        /// </summary>
        private double CheckForCalibration(double conversion)
        {
            //Check for display calibration value
            try
            {
                displaycalib dc = (displaycalib)XmlSerializationBase.Load("displaycalib.xml", typeof(displaycalib));
                if (dc.horiz100 != 0.0 && dc.horiz200 != 0.0 && dc.vert100 != 0.0 && dc.vert200 != 0.0)
                {
                    // Averages four readings put on the same basis by doubling the two 100
                    // readings. With horiz100 = vert100 = 100 and horiz200 = vert200 = 200 the
                    // average is 200, and the conversion becomes 1.
                    double screenpixels = ((dc.horiz100 * 2) + dc.horiz200 + (dc.vert100 * 2) + dc.vert200) / 4;
                    conversion = 200 / (screenpixels);
                }
            }
            catch { }
            return conversion;
        }

        /// <summary>
        /// Painting is skipped entirely while inuse is set, so a paint triggered from a DoEvents
        /// loop during another paint draws nothing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (inuse) return;
            inuse = true;
            if (diag) { used++; }
            try
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                e.Graphics.Clear(this.BackColor);
                // With fewer than two radii only the background is cleared.
                if (pt.Length > 1)
                {
                    PointF[] a = new PointF[pt.Length];
                    double maxx = 0.0;
                    double maxy = 0.0;

                    // Finds the widest horizontal and vertical offsets, which set the size of the
                    // shape.
                    for (int x = 0; x < pt.Length; x++)
                    {
                        double vx = Math.Abs(MySin(x, pt.Length) * pt[x]);
                        if (vx > maxx) maxx = vx;
                        vx = Math.Abs(MyCos(x, pt.Length) * pt[x]);
                        if (vx > maxy) maxy = vx;
                    }
                    double alllen;
                    // alllen is the width in shape units to fit: two shapes of 2 * maxx plus the
                    // dbl gap, or one shape alone.
                    if (!rightsideonly) alllen = (maxx * 4) + dbl; else alllen = maxx * 2;
                    double cenlen = this.Height / (maxy * 2);
                    double widlen = this.Width / alllen;
                    // cenlen is pixels per shape unit, the smaller of the height fit and the width
                    // fit. For the designer size of 280 x 168 with maxx = maxy = 25 and dbl = 18,
                    // alllen is 118; the width fit of 2.37 is below the height fit of 3.36, so
                    // 2.37 is used.
                    if (widlen < cenlen) cenlen = widlen;
                    // A calibration file, if present, replaces the fitted scale outright.
                    cenlen = CheckForCalibration(cenlen);

                    //Draw the grid lines
                    Color clr = RGBHSL.SetBrightness(this.BackColor, this.BackColor.GetBrightness() - 0.03);
                    // Grid lines are five shape units apart, in a shade slightly darker than the
                    // background.
                    for (float ll = 0; ll < this.Width; ll += (float)(5 * cenlen))
                    {
                        e.Graphics.DrawLine(new Pen(clr, 1), ll, 0, ll, this.Height);
                    }
                    for (float ll = 0; ll < this.Height; ll += (float)(5 * cenlen))
                    {
                        e.Graphics.DrawLine(new Pen(clr, 1), 0, ll, this.Width, ll);
                    }

                    if (diag) e.Graphics.DrawString(used.ToString(), this.Font, new SolidBrush(Color.Black),
                        this.Width / 2, (this.Height / 2) - 12);

                    //Draw the left side

                    double mid; //left side distance
                    // mid is the left shape's center and mid2 the right one's, each half the gap
                    // plus maxx away from the middle. In the example above, 140 - 34 * 2.37 gives
                    // about 59, and mid2 comes to about 221.
                    if (!rightsideonly) mid = (this.Width / 2.0) - ((dbl / 2.0) * cenlen) - (maxx * cenlen);
                    else mid = this.Width / 2.0;
                    double mid2 = (this.Width / 2.0) + ((dbl / 2.0) * cenlen) + (maxx * cenlen); //right side distance
                    double cen = this.Height / 2.0; //vertical distance

                    for (int x = 0; x < a.Length && x < pt.Length; x++)
                    {
                        // X subtracts the sine offset, so the left shape mirrors the right one. Y
                        // subtracts the cosine offset, so index 0 sits above the center.
                        a[x].X = (float)(mid - (MySin(x, pt.Length) * pt[x]) * cenlen);
                        a[x].Y = (float)(cen - (MyCos(x, pt.Length) * pt[x]) * cenlen);
                    }

                    //Fill the shape
                    e.Graphics.FillPolygon(new SolidBrush(fillcolor), a);
                    e.Graphics.DrawPolygon(new Pen(linecolor), a);

                    //////////////////////// We are doing Clouding //////////////////////
                    if (cloud.Length > 1)
                    {
                        // Cloud points are already X and Y offsets in shape units. They are placed
                        // about the left shape's center with the same mirroring and are not drawn
                        // on the right copy.
                        PointF[] tmp = new PointF[cloud.Length];
                        for (int x = 0; x < tmp.Length && x < cloud.Length; x++)
                        {
                            tmp[x].X = (float)(mid - (cloud[x].X * cenlen));
                            tmp[x].Y = (float)(cen - (cloud[x].Y * cenlen));
                        }
                        e.Graphics.DrawPolygon(new Pen(cloudcolor), tmp);
                    }
                    //////////////////////// Done Clouding //////////////////////

                    //Draw the right side as a mirror image of the left side
                    if (!rightsideonly)
                    {
                        for (int x = 0; x < a.Length && x < pt.Length; x++)
                        {
                            // Reuses the same array, this time adding the sine offset instead of
                            // subtracting it.
                            a[x].X = (float)(mid2 + (MySin(x, pt.Length) * pt[x]) * cenlen);
                            a[x].Y = (float)(cen - (MyCos(x, pt.Length) * pt[x]) * cenlen);
                        }
                        //Fill the shape
                        e.Graphics.FillPolygon(new SolidBrush(fillcolor), a);
                        e.Graphics.DrawPolygon(new Pen(linecolor), a);
                    }


                    //Draw a line in the visual area
                    e.Graphics.DrawLine(new Pen(linecolor180), 0, this.Height / 2, this.Width, this.Height / 2);
                    cen = this.Height / 2.0; //vertical distance
                }
            }
            catch (Exception ex)
            {
                // Errors are reported in a message box instead of being thrown, and inuse is
                // cleared so later paints still run.
                MessageBox.Show(this, ex.Message, "In LensView");
                inuse = false;
            }
            inuse = false;
        }



        /// <summary>
        /// Returns a fixed sample in the layout ProcessData reads: a line starting with DBL, then
        /// one radius per line.
        /// </summary>
        public string MakeSquare()
        {
            return "DBL 18.00\n30.02\n30.03\n30.03\n30.05\n30.06\n30.08\n30.11\n30.14\n30.17\n30.21\n30.25\n30.30\n30.35\n30.41\n30.47\n30.54\n30.61\n30.69\n30.77\n30.86\n30.95\n31.05\n31.15\n31.26\n31.38\n31.49\n31.62\n31.75\n31.89\n32.03\n32.18\n32.34\n32.50\n32.67\n32.84\n33.02\n33.21\n33.41\n33.61\n33.82\n34.04\n34.27\n34.51\n34.75\n35.00\n35.26\n35.54\n35.82\n36.11\n36.41\n36.72\n37.04\n37.38\n37.72\n38.08\n38.45\n38.84\n38.85\n38.29\n37.76\n37.24\n36.75\n36.27\n35.81\n35.37\n34.94\n34.53\n34.14\n33.76\n33.39\n33.03\n32.69\n32.36\n32.04\n31.73\n31.43\n31.14\n30.86\n30.59\n30.33\n30.08\n29.84\n29.61\n29.38\n29.16\n28.95\n28.75\n28.55\n28.36\n28.18\n28.00\n27.83\n27.67\n27.51\n27.36\n27.22\n27.07\n26.94\n26.81\n26.69\n26.57\n26.45\n26.34\n26.24\n26.14\n26.04\n25.95\n25.87\n25.79\n25.71\n25.64\n25.57\n25.50\n25.44\n25.39\n25.34\n25.29\n25.24\n25.20\n25.17\n25.14\n25.11\n25.08\n25.06\n25.05\n25.03\n25.02\n25.02\n25.01\n25.02\n25.02\n25.03\n25.05\n25.06\n25.08\n25.11\n25.14\n25.17\n25.20\n25.24\n25.29\n25.34\n25.39\n25.44\n25.50\n25.57\n25.64\n25.71\n25.79\n25.87\n25.95\n26.04\n26.14\n26.24\n26.34\n26.45\n26.57\n26.69\n26.81\n26.94\n27.07\n27.22\n27.36\n27.51\n27.67\n27.83\n28.00\n28.18\n28.36\n28.55\n28.75\n28.95\n29.16\n29.38\n29.61\n29.84\n30.08\n30.33\n30.59\n30.86\n31.14\n31.43\n31.73\n32.04\n32.36\n32.69\n33.03\n33.39\n33.76\n34.14\n34.53\n34.94\n35.37\n35.81\n36.27\n36.75\n37.24\n37.76\n38.29\n38.85\n38.82\n38.44\n38.07\n37.71\n37.37\n37.03\n36.71\n36.40\n36.10\n35.80\n35.52\n35.25\n34.99\n34.74\n34.49\n34.26\n34.03\n33.81\n33.60\n33.40\n33.20\n33.01\n32.83\n32.66\n32.49\n32.32\n32.17\n32.02\n31.88\n31.74\n31.61\n31.48\n31.36\n31.25\n31.14\n31.04\n30.94\n30.85\n30.76\n30.68\n30.60\n30.53\n30.46\n30.40\n30.34\n30.29\n30.24\n30.20\n30.16\n30.13\n30.10\n30.07\n30.05\n30.04\n30.02\n30.02\n30.01\n30.02\n30.02\n30.04\n30.05\n30.07\n30.10\n30.13\n30.16\n30.20\n30.24\n30.29\n30.34\n30.40\n30.46\n30.53\n30.60\n30.68\n30.76\n30.85\n30.94\n31.04\n31.14\n31.25\n31.36\n31.48\n31.61\n31.74\n31.88\n32.02\n32.17\n32.32\n32.49\n32.66\n32.83\n33.01\n33.20\n33.40\n33.60\n33.81\n34.03\n34.26\n34.49\n34.74\n34.99\n35.25\n35.52\n35.80\n36.10\n36.40\n36.71\n37.03\n37.37\n37.71\n38.07\n38.44\n38.82\n38.86\n38.31\n37.77\n37.26\n36.76\n36.29\n35.83\n35.38\n34.96\n34.55\n34.15\n33.77\n33.40\n33.04\n32.70\n32.37\n32.05\n31.74\n31.44\n31.15\n30.87\n30.61\n30.35\n30.09\n29.85\n29.62\n29.39\n29.17\n28.96\n28.76\n28.56\n28.37\n28.19\n28.01\n27.84\n27.68\n27.52\n27.37\n27.23\n27.09\n26.95\n26.82\n26.70\n26.58\n26.46\n26.35\n26.25\n26.15\n26.06\n25.97\n25.88\n25.80\n25.72\n25.65\n25.58\n25.51\n25.45\n25.40\n25.35\n25.30\n25.25\n25.21\n25.18\n25.15\n25.12\n25.09\n25.07\n25.06\n25.04\n25.03\n25.03\n25.02\n25.03\n25.03\n25.04\n25.06\n25.07\n25.09\n25.12\n25.15\n25.18\n25.21\n25.25\n25.30\n25.35\n25.40\n25.45\n25.51\n25.58\n25.65\n25.72\n25.80\n25.88\n25.97\n26.06\n26.15\n26.25\n26.35\n26.46\n26.58\n26.70\n26.82\n26.95\n27.09\n27.23\n27.37\n27.52\n27.68\n27.84\n28.01\n28.19\n28.37\n28.56\n28.76\n28.96\n29.17\n29.39\n29.62\n29.85\n30.09\n30.35\n30.61\n30.87\n31.15\n31.44\n31.74\n32.05\n32.37\n32.70\n33.04\n33.40\n33.77\n34.15\n34.55\n34.96\n35.38\n35.83\n36.29\n36.76\n37.26\n37.77\n38.31\n38.86\n38.84\n38.45\n38.08\n37.72\n37.38\n37.04\n36.72\n36.41\n36.11\n35.82\n35.54\n35.26\n35.00\n34.75\n34.51\n34.27\n34.04\n33.82\n33.61\n33.41\n33.21\n33.02\n32.84\n32.67\n32.50\n32.34\n32.18\n32.03\n31.89\n31.75\n31.62\n31.49\n31.38\n31.26\n31.15\n31.05\n30.95\n30.86\n30.77\n30.69\n30.61\n30.54\n30.47\n30.41\n30.35\n30.30\n30.25\n30.21\n30.17\n30.14\n30.11\n30.08\n30.06\n30.05\n30.03\n30.03\n";
        }

        /// <summary>
        /// Replaces pt, and dbl when a DBL line is found, from text. Every exception is swallowed
        /// here, so a caller cannot tell a rejected input from an accepted one.
        /// </summary>
        public void ProcessData(string d)
        {
            try
            {
                if (d == null)
                {
                    // A null input yields a default of 512 radii of 0.01 with a gap of 18,
                    // assigned straight to the backing field without waiting on inuse.
                    int size = 512;
                    double[] x = new double[size];
                    for (int y = 0; y < size; y++)
                    {
                        x[y] = 00.010;
                    }
                    this.internal_pt = x;
                    dbl = 18;
                    return;
                }
                // Otherwise get it from data processed
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                //Count and get only the numbers
                int count = 0;

                System.IO.StringReader sr = new System.IO.StringReader(d);
                string line;
                int ind;
                string number;
                double dd;
                // First pass: picks out the DBL value and keeps every line whose whole text parses
                // as a number above 5.
                while ((line = sr.ReadLine()) != null)
                {
                    //Check for diameter value
                    ind = line.IndexOf("DBL ");
                    // "DBL " may appear anywhere in a line, and its value runs to the next space
                    // or line end. The data is written with a decimal point whatever the
                    // culture; a bad value throws, ending the method with pt unchanged.
                    if (ind != -1)
                    {
                        number = line.Substring(ind + "DBL ".Length);
                        if (number.IndexOf(" ") != -1)
                            dbl = double.Parse(number.Substring(0, number.IndexOf(" ")), System.Globalization.NumberFormatInfo.InvariantInfo);
                        else
                            dbl = double.Parse(number, System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                    //Look for numbers
                    dd = -1;
                    // TryParse sets dd to 0 on failure, so text lines, including the DBL line
                    // itself, fail the test below along with small values.
                    double.TryParse(line,
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.NumberFormatInfo.InvariantInfo, out dd);
                    if (dd > 5)
                    {
                        ++count;
                        sb.Append(line + "\n");
                    }
                }
                sr.Close();

                int x2 = 0;
                double[] points = new double[count];

                // Second pass parses the kept lines again, into an array sized by the count from
                // the first pass.
                sr = new System.IO.StringReader(sb.ToString(0, sb.Length));
                while (x2 < count && (line = sr.ReadLine()) != null)
                {
                    // This local pt hides the pt property inside the loop.
                    double pt = -1;
                    double.TryParse(line,
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.NumberFormatInfo.InvariantInfo, out pt);
                    // Values over 100 are taken as scaled by 100, so 3002 becomes 30.02.
                    if (pt > 100) pt = pt / 100.0;
                    points[x2] = pt;
                    ++x2;
                }
                sr.Close();
                // Fewer than 512 radii are resampled to exactly 512; more are kept as they are.
                // With no qualifying lines, the empty array makes ConvertShapes throw, the catch
                // below swallows it, and pt stays as it was.
                if (points.Length < 512)
                {
                    double[] temppts;
                    ConvertShapes(out temppts, 512, points, points.Length);
                    points = temppts;
                }

                // Assigned through the setter, which waits for any paint in progress; the rotation
                // that follows shifts 512 radii by 128 steps.
                this.pt = points;
                //Rotate 90 degrees - use 25% of total points
                Rotate(pt.Length / 4, false, false);
            }
            catch { }
        }

        /// <summary>
        /// Radii at evenly spaced angles, with index 0 straight up. The setter waits, so the array
        /// is not replaced while a paint holds inuse.
        /// </summary>
        public double[] pt
        {
            get { return internal_pt; }
            set
            {
                while (inuse) Application.DoEvents();
                internal_pt = value;
            }
        }
        /// <summary>
        /// The gap between the two shapes in shape units; unlike pt and cloud, its setter does not
        /// wait on inuse.
        /// </summary>
        public double dbl
        {
            get { return internal_dbl; }
            set { internal_dbl = value; }
        }
        /// <summary>
        /// Outline points in shape units, drawn over the left shape when there are more than one.
        /// </summary>
        public PointF[] cloud
        {
            get { return internal_cloud; }
            set
            {
                while (inuse) Application.DoEvents();
                internal_cloud = value;
            }
        }

        
        //Shape conversion by interpolation
        public void ConvertShapes(out double[] dst, int dstpoints, double[] src, int srcpoints)
        {
            // scl turns shape units into integer region coordinates at 50 per unit, so results
            // fall on steps of 1/50 unit.
            double scl = 50;
            dst = new double[dstpoints];
            // src must hold at least one value because src[0] is read first; equal counts are then
            // a straight copy.
            dst[0] = src[0];
            if (srcpoints == dstpoints)
            {
                for (int x = 0; x < srcpoints; x++)
                {
                    dst[x] = src[x];
                }
                return;
            }

            //Find the nearest X/Y convergence
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            System.Drawing.Point[] pts = new System.Drawing.Point[srcpoints];
            // startpt becomes the smallest scaled radius less 10, so each outward march starts
            // inside the outline for shapes that surround the origin.
            double startpt = 900000.0;
            for (int x = 0; x < srcpoints; x++)
            {
                // Processes pending window messages during the conversion.
                Application.DoEvents();
                pts[x].X = (int)(MySin(x, srcpoints) * src[x] * scl);
                pts[x].Y = (int)(MyCos(x, srcpoints) * src[x] * scl);
                double hypotenuse = Math.Sqrt(Math.Pow(pts[x].X, 2) + Math.Pow(pts[x].Y, 2));
                if (hypotenuse < startpt) startpt = hypotenuse;
            }
            if (startpt > 10) startpt -= 10;

            // The scaled points form one closed polygon, and its filled area is tested point by
            // point below.
            gp.AddPolygon(pts);
            gp.CloseAllFigures();

            //Create a region from the points
            Region reg = new Region(gp);
            gp.Dispose();

            double lp;
            bool isit;
            Point pt = new Point();
            // For each target angle, steps outward one region unit at a time until the point falls
            // outside the outline or the radius reaches scl * 50. The for loop increments once
            // more after the test fails, so if the first outside point is at 1500 scaled, the
            // result is 1501 / 50 = 30.02.
            for (int x = 0; x < dstpoints; x++)
            {
                Application.DoEvents();
                isit = true;
                for (lp = startpt; lp < scl * 50 && isit != false; lp++)
                {
                    pt.X = (int)(MySin(x, dstpoints) * lp);
                    pt.Y = (int)(MyCos(x, dstpoints) * lp);
                    isit = reg.IsVisible(pt);
                }
                dst[x] = lp / scl;
            }
            reg.Dispose();
        }

        /// <summary>
        /// Resamples by linear interpolation along the angle. Each target angle picks source index
        /// j, then halves the angle interval between src[j] and the next value (wrapping to src[0])
        /// until the midpoint angle is within 0.001 degrees of the target, and takes the matching
        /// midpoint value.
        /// </summary>
        public void ConvertShapesOld(out double[] dst, int dstpoints, double[] src, int srcpoints)
        {
            int i = 0; int j = 0;
            dst = new double[dstpoints];
            dst[0] = src[0];
            try
            {
                //Conversion algorithm
                for (i = 1; i < dstpoints; i++)
                {
                    // With 4 source and 8 target points, i = 1 gives 45 degrees and j = 0; the
                    // first halving lands on 45 exactly, giving (src[0] + src[1]) / 2.
                    double xdegs = i * (360.0 / dstpoints);
                    double defdegs = 360.0 / srcpoints;
                    j = (int)Math.Floor(xdegs / defdegs);
                    if (j >= srcpoints - 1) j = srcpoints - 1;

                    double ydegs, ypercentdegs;
                    double yf1 = src[j];
                    double yf2;
                    if (j == srcpoints - 1) yf2 = src[0];
                    else yf2 = src[j + 1];

                    ydegs = j * defdegs;
                    ypercentdegs = src[j];
                    double dif1 = defdegs * j;
                    double dif2 = defdegs * (j + 1);
                    // When the target falls on a source angle the loop is skipped and src[j] is
                    // used directly.
                    if (!(ydegs > xdegs - 0.001 && ydegs < xdegs + 0.001)) do
                    {
                        ydegs = dif1 + ((dif2 - dif1) / 2.0);
                        ypercentdegs = yf1 + ((yf2 - yf1) / 2.0);
                        if (xdegs > ydegs)
                        {
                            yf1 = ypercentdegs;
                            dif1 = ydegs;
                        }
                        else
                        {
                            yf2 = ypercentdegs;
                            dif2 = ydegs;
                        }
                    } while (!(ydegs > xdegs - 0.001 && ydegs < xdegs + 0.001));
                    dst[i] = ypercentdegs;
                }
                // The last target is set equal to the first, overriding its interpolated value.
                dst[dstpoints - 1] = dst[0]; // Last point
            }
            catch (Exception exc)
            {
                // Failures show the indices reached, and dst keeps whatever was filled before the
                // error.
                MessageBox.Show(this, "Shape conversion error! x=" + i.ToString() +
                    " y=" + j.ToString() + "\n" + exc.Message);
            }
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "LensView";
            this.Size = new System.Drawing.Size(280, 168);
        }
        #endregion

    }

}
