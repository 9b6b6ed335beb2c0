using System.Linq;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuShowsCoinsAndScoreAfterTheDailyReward()
    {
        var play = new Play();
        play.Do("wait 1");
        Assert.Equal(50, play.Game.coins);
        string screen = play.Show();
        Assert.Contains("coinsText: 50", screen);
        Assert.Contains("scoreText: 0", screen);
        Assert.Contains("dailyRewardText: +50", screen);
    }
}
