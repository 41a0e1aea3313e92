using Xunit;

namespace EnvoyWatch.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainFormStartsItsReaderOnThePort()
		{
			using (ProgramRun run = new ProgramRun().Start())
				Assert.Contains(run.Status, s => s.StartsWith("Opening port"));
		}
	}
}
