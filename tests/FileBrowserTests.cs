using System.IO;
using System.Threading.Tasks;
using FileBrowser;
using Xunit;

public class FileBrowserTests
{
	[Fact]
	public void TheLimiterHoldsATransferUntilASlotIsGivenBackOrTheLimitRises()
	{
		TransferLimiter limiter = new TransferLimiter(1);
		limiter.Take();
		Task second = Task.Run(() => limiter.Take());
		// A 200 ms wait that times out shows Take is still blocked; 2000 ms leaves room for the
		// wakeup.
		Assert.False(second.Wait(200));
		limiter.Release();
		Assert.True(second.Wait(2000));
		Task third = Task.Run(() => limiter.Take());
		Assert.False(third.Wait(200));
		limiter.SetLimit(2);
		Assert.True(third.Wait(2000));
		Assert.Equal(2, limiter.GetLimit());
	}

	[Fact]
	public void ALanguageSwitchLoadsItsTextsAndAMissingOneShowsTheKeys()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		File.WriteAllLines(Path.Combine(folder, "de"), new[] { "1774003967=Datei", "broken line" });
		Assert.Equal("1774003967", Localization.Text("1774003967"));
		Localization.Load("de", folder);
		Assert.Equal("Datei", Localization.Text("1774003967"));
		Assert.Equal("1774003907", Localization.Text("1774003907"));
		// Loading a language that has no file leaves every key showing as itself again.
		Localization.Load("fr", folder);
		Assert.Equal("1774003967", Localization.Text("1774003967"));
	}
}
