// Stand-in for the MasterAudio sound manager. There is no sound device here: it keeps the
// playlist, the mute state, the playlist volume and the sounds played, for the host's `show`.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
    public class MasterAudio {
        public static string playlistName;
        public static bool muted;
        public static float playlistVolume = 1f;
        public static readonly List<string> soundsPlayed = new List<string>();

        public static void PlaySound(string soundGroupName) => soundsPlayed.Add(soundGroupName);

        public static bool PlaySoundAndForget(string soundGroupName) {
            soundsPlayed.Add(soundGroupName);
            return true;
        }

        public static void ChangePlaylistByName(string playlistName, bool playFirstClip) => MasterAudio.playlistName = playlistName;
        public static void MuteEverything() => muted = true;
        public static void UnmuteEverything() => muted = false;

        /// <summary>Takes the target volume at once: nothing is heard fading here.</summary>
        public static void FadePlaylistToVolume(float targetVolume, float fadeTime) => playlistVolume = targetVolume;
    }

    /// <summary>Marks a field that names a sound group.</summary>
    public class SoundGroupAttribute : PropertyAttribute { }
}
