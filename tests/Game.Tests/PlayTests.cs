using System.IO;
using System.Linq;
using Xunit;
using UnityTemplateProjects;

namespace Game.Tests
{
    [Collection("engine")]
    public class PlayTests
    {
        [Fact]
        public void PlayedMapGivesJudgementsScoreGradeAndSavedScore()
        {
            string data = Engine.Start();
            using var player = new Player();
            player.PlayMap();
            player.Frames(8);

            Assert.Equal(26, player.Judgements.Count);
            Assert.All(player.Judgements, j => Assert.Equal(Judgement.Perfect, j.judgement));
            Assert.Equal(26, player.Scene.score.maxCombo);
            Assert.True(player.Scene.endPanel.gameObject.activeInHierarchy);
            Assert.True(File.Exists(Path.Combine(data, "LocalLeaderboard.savedata")));
            Assert.True(File.Exists(Path.Combine(data, "Stars.savedata")));
        }
    }
}
