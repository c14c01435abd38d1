/*
 * Tracks player health during a song, changing it by a configured amount for each note judgement
 * raised through NoteClicker.OnNoteClick and keeping it between 0 and maxHealth. Reaching zero
 * without the NoFail or Auto modifiers sets the shared PauseDownCountIsRunning flag and raises
 * OnLose, and judgements are ignored while the flag is set. Respawn clears the flag, refills
 * health and raises OnContinue.
 */
using System;
using System.Linq;
using UnityEngine;

namespace UnityTemplateProjects {
    public class HealthManager : MonoBehaviour {
        public float health;
        public float maxHealth = 100f;
        
        [SerializeField] private TimeManager timeManager;
        [SerializeField] private float healthForOk = 0.0f;
        [Space]
        [SerializeField] private float healthForMiss = -10f;
        [SerializeField] private float healthForGood = 2f;
        [SerializeField] private float healthForPerfect = 5f;
        
        public static event Action OnLose;
        
        public static event Action OnContinue;

        /// <summary>
        /// This flag is static, so it is shared by all instances and other code can read it.
        /// </summary>
        public static bool PauseDownCountIsRunning;
        private float _countDownStartTime;
        
        private DifficultySettings _difficultySettings => timeManager.song.difficultySettings;
        
        public void Respawn() {
            PauseDownCountIsRunning = false;
            health = maxHealth;
            OnContinue?.Invoke();
        }

        private void Start() {
            health = maxHealth;
            // The handler is removed again in OnDestroy, so a destroyed instance stops receiving
            // clicks.
            NoteClicker.OnNoteClick += AddHealthOnGood_OrRemoveOnBad;
            PauseDownCountIsRunning = false;
            // First throws if both note lists are empty.
            Note firstNote = timeManager.song.leftDiscNotes.Concat(timeManager.song.rightDiscNotes).OrderBy(note => note.time).First();
            _countDownStartTime = firstNote.timeInSec;
        }
        
        private void OnDestroy() {
            NoteClicker.OnNoteClick -= AddHealthOnGood_OrRemoveOnBad;
        }

        private void AddHealthOnGood_OrRemoveOnBad(NoteClicker clicker, Judgement judgement, double diff) {
            if (PauseDownCountIsRunning) {
                return;
            }
            
            // A judgement outside the four cases leaves the change at zero.
            float healthDiff = 0f;
            switch (judgement) {
                case Judgement.Miss:
                    healthDiff = healthForMiss;
                    break;
                    
                case Judgement.Ok:
                    healthDiff = healthForOk;
                    break;
                    
                case Judgement.Good:
                    healthDiff = healthForGood;
                    break;
                    
                case Judgement.Perfect:
                    healthDiff = healthForPerfect;
                    break;
            }

            AddAndClampHealth(healthDiff);
        }

        /// <summary>
        /// For example, with health 97 and maxHealth 100, a Perfect (+5) gives 102, which is
        /// clamped to 100. With health 4, a Miss (-10) gives -6, which is clamped to 0 and runs the
        /// loss check.
        /// </summary>
        private void AddAndClampHealth(float diff) {
            health += diff;
            health = Mathf.Min(health, maxHealth);
            
            health = Mathf.Max(health, 0);

            if (health <= 0f && !GameModifiers.NoFail && !GameModifiers.Auto) {
                PauseDownCountIsRunning = true;
                OnLose?.Invoke();
            }
        }
    }
}
