using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
    [Collection("engine")]
    public class ScratchEd
    {
        readonly ITestOutputHelper o; public ScratchEd(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Dbg()
        {
            var t = typeof(EditorTests);
            var bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var e = (Example.Scenes.EditorScene)t.GetMethod("Open", bf).Invoke(null, new object[] { false });
            EngineLoop.Run(2);
            var img = e.canvas.Find("Waveform/Image").GetComponent<UnityEngine.UI.RawImage>();
            var tex = img.texture as Texture2D;
            o.WriteLine($"tex {tex?.width}x{tex?.height} lit {tex?.GetPixels().Count(c => c.a > 0)}");
            var w = e.canvas.Find("Waveform").GetComponent<UnityEngine.UI.RawImage>().texture as Texture2D;
            o.WriteLine($"editor wave {w?.width}x{w?.height} lit {w?.GetPixels().Count(c => c.a > 0)}");
        }
    }
}
