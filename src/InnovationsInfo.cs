using System.Xml.Serialization;

namespace EnvoyWatch
{
	/// <summary>
	/// One side's values of a lab job, as the blocker lines send them.
	/// </summary>
	public class InnovationsSide
	{
		public double BLS, AXS, FBI, FBD, NDX, BLI, BLD, BLM, ADD, BSS, FPD, NPD, SEG, SPH, CYL;
	}

	/// <summary>
	/// A lab job looked up by name. The lab system leaves one file a job, named after the job
	/// with ".job" added, in the working directory; pt holds the shape's radii in hundredths of
	/// mm. jobexists is false when there is no such file or it cannot be read.
	/// </summary>
	[XmlRoot("job")]
	public class InnovationsInfo : XmlSerializationBase
	{
		[XmlIgnore] public bool jobexists = false;
		public double[] pt = new double[0];
		public InnovationsSide right = new InnovationsSide();
		public InnovationsSide left = new InnovationsSide();
		public double A, B, DBL;

		public InnovationsInfo()
		{
		}

		public InnovationsInfo(string jobname)
		{
			try
			{
				InnovationsInfo job = (InnovationsInfo)Load(jobname + ".job", typeof(InnovationsInfo));
				pt = job.pt;
				right = job.right;
				left = job.left;
				A = job.A;
				B = job.B;
				DBL = job.DBL;
				jobexists = true;
			}
			catch
			{
			}
		}
	}
}
