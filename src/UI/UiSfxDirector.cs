using Martian;
using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// Owns the UI SFX assigned in the inspector (Join Room, Create Room, tab-change
    /// and login) and plays them through <c>Audio.Play</c>.
    /// </summary>
    public class UiSfxDirector : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so callers reach the most recently awakened instance.
        /// </summary>
        public static UiSfxDirector s;

        [Range(0f,1f)]
        public float volume = 0.8f;

        [Tooltip("Played when the player clicks Join Room.")]
        public AudioClip joinRoomSfx;

        [Tooltip("Played when the player clicks Create Room.")]
        public AudioClip createRoomSfx;

        [Tooltip("Played when a tab filter changes.")]
        public AudioClip tabChangeSfx;

        [Tooltip("Played on login / guest entry.")]
        public AudioClip loginSfx;

        void Awake() { s = this; }

        public void OnJoinRoom()    { Play(joinRoomSfx,   "join-room"); }
        public void OnCreateRoom()  { Play(createRoomSfx, "create-room"); }
        public void OnTabChange()   { Play(tabChangeSfx,  "tab-change"); }
        public void OnLogin()       { Play(loginSfx,      "login"); }

        void Play(AudioClip clip, string eventName)
        {
            // A missing named clip falls back to the project's default press-button clip.
            if (clip == null && GameData.s != null && GameData.s.lobbySettings != null)
                clip = GameData.s.lobbySettings.sndPressBtnDefault;
            // Nothing plays when both the named clip and the default clip are missing, or when
            // GameData or its lobby settings are not loaded.
            if (clip == null) return;
            global::Audio.Play(clip, volume);
        }
    }
}
