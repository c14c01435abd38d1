using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using UnityTemplateProjects;

namespace Game.Tests
{
    /// <summary>Loads the play scene and plays its map by the song clock, as a player on the keys would.</summary>
    public class Player : IDisposable
    {
        public readonly List<(NoteClicker clicker, Judgement judgement, double offset)> Judgements = new List<(NoteClicker, Judgement, double)>();
        public Scenes.PlayScene Scene;

        public Player(bool loadScene = true)
        {
            NoteClicker.OnNoteClick += Record;
            if (loadScene) Load(2);
        }

        void Record(NoteClicker clicker, Judgement judgement, double offset) => Judgements.Add((clicker, judgement, offset));

        public void Load(int scene)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
            EngineLoop.Step(EngineLoop.FrameTime);
            Scene = Scenes.Play;
        }


        public double SongTime => Scene.time.GetCurrentAudioTime();

        public void RunUntil(double songTime, double limitSeconds = 60)
        {
            for (int i = 0; SongTime < songTime && i < limitSeconds * 60; i++) EngineLoop.Step(EngineLoop.FrameTime);
        }

        public void Frames(float seconds) => EngineLoop.Run(seconds);

        /// <summary>
        /// Presses each note of the map at its time plus lateMs (releasing hold ends), skipping those skip picks;
        /// by touch: a finger on that disc's half of the screen; by input: that handler of the disc's clicker (started, canceled).
        /// </summary>
        public void PlayMap(float lateMs = 0, Func<Note, bool> skip = null, bool touch = false, Action<NoteClicker, bool, bool> input = null)
        {
            Song song = Scene.time.song;
            var notes = song.rightDiscNotes.Select(n => (n, right: true)).Concat(song.leftDiscNotes.Select(n => (n, right: false)))
                .OrderBy(x => x.n.time).ToList();
            foreach (var (note, right) in notes)
            {
                if (skip != null && skip(note)) continue;
                RunUntil(note.timeInSec + lateMs / 1000.0);
                string action = right ? "right" : "left";
                int finger = right ? 1 : 0;
                var at = new Vector2(Screen.width * (right ? 0.75f : 0.25f), Screen.height / 2f);
                NoteClicker clicker = right ? Scene.rightClicker : Scene.leftClicker;
                Action press = input != null ? () => input(clicker, true, false) : touch ? () => Touch.FingerDown(finger, at) : () => Scenes.Action(action).Press();
                Action release = input != null ? () => input(clicker, false, true) : touch ? () => Touch.FingerUp(finger, at) : () => Scenes.Action(action).Release();
                if (note.type == NoteType.HoldEnd) { release(); continue; }
                press();
                if (note.type != NoteType.HoldStart) release();
            }
        }

        public void Dispose() => NoteClicker.OnNoteClick -= Record;
    }
}
