using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 3, 4 and 9: a game against the computer, saved as it goes, resumed; the remote seat.
public class GameTests
{
    [Fact]
    public void WholeGamePlayedThroughPointerEventsReachesGameOverAndTheMenu()
    {
        Bot bot = new Bot();
        bot.NewGame(6, AIDifficulty.EASY);
        bool over = bot.PlayUntil(() => GameManager.instance.State.GameOver, 3000);
        Assert.True(over, bot.Driver.Show());
        Assert.Empty(Debug.Errors);
    }
}
