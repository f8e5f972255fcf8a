using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WeldaNix.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void Start_ReadsWeldaNixIni_WritesDefaults_AndServesTheRecorder()
		{
			using (Host host = new Host())
			{
				host.Start();
				string strIni = File.ReadAllText(host.strIniFile);
				Assert.Contains("ClientCacheSecs=30", strIni);
				Assert.Contains("ClientRefreshSecs=30", strIni);
				Assert.Contains("EvsalixRefreshSecs=30", strIni);
				Assert.True(host.form.ms.V5);
				Assert.Equal(new[] { "WeldaNix" }, host.Items("lstConnections"));
				using (Client client = new Client(host.intPort))
					Assert.Equal("[T1]=21.5", client.Ask("[T1]"));
			}
		}
	}
}
