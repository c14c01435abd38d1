/*
 * Keeps a shuffled queue of every carousel map, with a chosen first song at index 0, and plays
 * through it on MenuMusicPlayer. FixedUpdate advances once the current clip passes 99% of its
 * length. Next and previous wrap around both ends of the queue. Each played song is reported
 * through OnSongPlayed and stored in currentSong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuPlaylistPlayer : MonoBehaviour
{
    [SerializeField] private Song firstSong;
    [SerializeField] private MenuMusicPlayer musicPlayer;

    [SerializeField] private MapPackCarousel packCarousel;

    [SerializeField] private MainMenuBackgroundColorChanger bgColorChanger;

    private List<Song> songQueue;
    private int positionInQueue = 0;
    
    /// <summary>
    /// Default FirstSong value could be changed when the queue is reset (in ResetQueue function). This property is saved to make it possible to set to initial value 
    /// </summary>
    public Song defaultFirstSong;
    /// <summary>
    /// Song that is currently played
    /// </summary>
    public Song currentSong;

    public event Action<Song> OnSongPlayed;

    public void Init()
    {
        // Stores the inspector's first song before any ResetQueue call replaces it.
        defaultFirstSong = firstSong;
        // The first song is played at once only after the tutorial.
        if (MainMenu.playedState == MainMenu.PlayState.PlayedTutorial)
        {
            PlaySong(firstSong, false);
        }

        CreateQueue();
    }
    
    
    private bool playNextCooldown = false;
    private void FixedUpdate()
    {
        if (musicPlayer.NormalisedPlayTime > 0.99f && !playNextCooldown)
        {
            PlayNext();
            // Blocks a repeat advance for 3 seconds, because the old clip keeps playing and
            // reporting over 0.99 during the crossfade fade-out.
            playNextCooldown = true;
            WaitUtils.Wait(3, false, () => playNextCooldown = false);
        }
    }


    void CreateQueue()
    {
        songQueue = packCarousel.GetAllMaps().ToList();
        // Removes the first song so the shuffle leaves it out, then puts it back at the front.
        songQueue.Remove(firstSong);
        songQueue = songQueue.Shuffle(songQueue.Count);
        songQueue.Insert(0, firstSong);
    }


    public void PlaySong(Song song, bool changeColor = true, float previewTime = 0)
    {
        musicPlayer.CrossfadeClip(song.clip, previewTime);
        if (changeColor)
            bgColorChanger.ChangeColor(song.PreviewColor);
        
        OnSongPlayed?.Invoke(song);
        currentSong = song;
    }


    public void ResetQueue(int queuePosition = 0)
    {
        ResetQueue(defaultFirstSong, queuePosition);
    }

    public void ResetQueue(Song _firstSong, int queuePosition = 0)
    {
        firstSong = _firstSong;
        CreateQueue();
        // The position is set after the rebuild. A value of -1 makes the next PlayNext play index
        // 0.
        positionInQueue = queuePosition;
    }

    public void PlayNext()
    {
        positionInQueue++;
        // Wraps to the start. For example, with 5 songs at position 4 the position becomes 5,
        // which is over 4, so it resets to 0.
        if (positionInQueue > songQueue.Count - 1)
            positionInQueue = 0;

        PlaySong(songQueue[positionInQueue]);
    }

    public void PlayPrevious()
    {
        positionInQueue--;
        if (positionInQueue < 0)
            positionInQueue = songQueue.Count - 1;

        PlaySong(songQueue[positionInQueue]);
    }


    public void PlayRandom(bool changeColor = true)
    {
        // Picks an index with Squirrel3(0).Range and stores it, so next and previous continue from
        // that song.
        positionInQueue = new Squirrel3(0).Range(0, songQueue.Count);
        PlaySong(songQueue[positionInQueue], changeColor);
    }


    public void Pause()
    {
        musicPlayer.Pause();
    }

    public void Play()
    {
        musicPlayer.Play();
    }
}
