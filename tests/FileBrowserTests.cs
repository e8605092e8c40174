using System.IO;
using System.Threading.Tasks;
using FileBrowser;
using Xunit;

public class FileBrowserTests
{
	[Fact]
	public void TheLimiterHoldsATransferUntilASlotIsGivenBackOrTheLimitRises()
	{
		bqt limiter = new bqt(1);
		limiter.adnf();
		Task second = Task.Run(() => limiter.adnf());
		Assert.False(second.Wait(200));
		limiter.qwl();
		Assert.True(second.Wait(2000));
		Task third = Task.Run(() => limiter.adnf());
		Assert.False(third.Wait(200));
		limiter.qwk(2);
		Assert.True(third.Wait(2000));
		Assert.Equal(2, limiter.qwk());
	}

	[Fact]
	public void ALanguageSwitchLoadsItsTextsAndAMissingOneShowsTheKeys()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		File.WriteAllLines(Path.Combine(folder, "de"), new[] { "1774003967=Datei", "broken line" });
		Assert.Equal("1774003967", cmf.urw("1774003967"));
		cmf.urw("de", folder);
		Assert.Equal("Datei", cmf.urw("1774003967"));
		Assert.Equal("1774003907", cmf.urw("1774003907"));
		cmf.urw("fr", folder);
		Assert.Equal("1774003967", cmf.urw("1774003967"));
	}
}
