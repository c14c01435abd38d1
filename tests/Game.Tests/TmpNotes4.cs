using System.Linq;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
    [Collection("engine")]
    public class TmpNotes4
    {
        readonly ITestOutputHelper log;
        public TmpNotes4(ITestOutputHelper log) => this.log = log;
        [Fact]
        public void Print()
        {
            Engine.Start();
            var s = Example.Scenes.PackSong();
            foreach (var x in s.rightDiscNotes.Select(n => (n, r: true)).Concat(s.leftDiscNotes.Select(n => (n, r: false))).OrderBy(x => x.n.time))
                log.WriteLine($"NOTE {x.n.timeInSec:0.000} {(x.r ? "right" : "left")} {x.n.type}");
        }
    }
}
