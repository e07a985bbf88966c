/*
 * Reads stream volumes from the Android AudioManager as percentages and plays one raw resource
 * sound at a time through a single shared MediaPlayer. Play releases any current player, checks
 * the ringer state through Volume, and then builds a new player whose level follows the quietest
 * stream. Volume and BuildMediaPlayer both need the context property set first. Without it, Volume
 * reports all zeros and muted, so Play starts nothing. Stop releases the shared player.
 */
using System;

namespace Aquarius
{
    using Android.App;
    using Android.Media;
    using Android.Content.Res;

    public static class AppAudio
    {
        /// <summary>
        /// Each byte is a percentage from 0 to 100 for one audio stream. IsMute reflects the ringer
        /// mode, not the stream levels.
        /// </summary>
        public struct VolumeInfo
        {
            public byte Voice;
            public byte System;
            public byte Ring;
            public byte Music;
            public byte Alarm;
            public byte Notification;
            public bool IsMute;

            /// <summary>
            /// The cleared state is all zeros and muted. Volume returns it whenever it cannot read
            /// the system, so Play then skips playback.
            /// </summary>
            public void Clear()
            {
                Voice = 0;
                System = 0;
                Ring = 0;
                Music = 0;
                Alarm = 0;
                Notification = 0;
                IsMute = true;
            }

            /// <summary>
            /// BuildMediaPlayer uses Min, so the quietest of the six streams sets the playback
            /// level.
            /// </summary>
            public byte Min { get { return Math.Min(Voice, Math.Min(System, Math.Min(Ring, Math.Min(Music, Math.Min(Alarm, Notification))))); } }
            public byte Max { get { return Math.Max(Voice, Math.Max(System, Math.Max(Ring, Math.Max(Music, Math.Max(Alarm, Notification))))); } }

            /// <summary>
            /// Converts a stream level to a percentage, truncated toward zero. For example, max 15
            /// and curr 7 give 7/15*100 = 46.67, returned as 46. A negative curr or a max of zero
            /// or less gives 0, and curr at or above max gives 100, so the result always fits in
            /// 0..100.
            /// </summary>
            public static byte Calculate(int max, int curr)
            {
                if (curr < 0 || max <= 0) return 0;
                if (curr >= max) return 100;
                return (byte)((double)curr / max * 100);
            }
        }

        /// <summary>
        /// Play and Stop share this one player, and every Play replaces it.
        /// </summary>
        private static MediaPlayer _MediaPlayer;

        public static Activity context { private get; set; }

        public static VolumeInfo Volume
        {
            get
            {
                VolumeInfo volume = new VolumeInfo();
                volume.Clear();
                if (context == null) return volume;

                var manager = context.GetSystemService(Android.Content.Context.AudioService) as AudioManager;
                if (manager == null) return volume;

                volume.Voice = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.VoiceCall), manager.GetStreamVolume(Stream.VoiceCall));
                volume.System = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.System), manager.GetStreamVolume(Stream.System));
                volume.Ring = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.Ring), manager.GetStreamVolume(Stream.Ring));
                volume.Music = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.Music), manager.GetStreamVolume(Stream.Music));
                volume.Alarm = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.Alarm), manager.GetStreamVolume(Stream.Alarm));
                volume.Notification = VolumeInfo.Calculate(manager.GetStreamMaxVolume(Stream.Notification), manager.GetStreamVolume(Stream.Notification));
                // Any ringer mode other than normal, such as silent or vibrate, counts as muted.
                volume.IsMute = manager.RingerMode != RingerMode.Normal;
                return volume;
            }
        }

        /// <summary>
        /// Returns null when there is no context or when any step throws. In the throwing case the
        /// half-built player is released first.
        /// </summary>
        private static MediaPlayer BuildMediaPlayer(int sound)
        {
            if (context == null) return null;
            var player = new MediaPlayer();

            player.SetAudioStreamType(Stream.Music);
            player.Completion += OnComplete;

            try
            {
                using (AssetFileDescriptor file = context.Resources.OpenRawResourceFd(sound))
                {
                    // The offset and length are needed because a raw resource is stored inside the
                    // package file rather than as a file of its own.
                    player.SetDataSource(file.FileDescriptor, file.StartOffset, file.Length);
                    file.Close();
                }

                VolumeInfo volume = Volume;
                // Levels above 0.6 are cut by a fifth and levels below 0.4 are raised by a fifth.
                // For example, Min 80 gives 0.64, Min 30 gives 0.36, and Min 50 stays 0.5. Zero
                // stays zero.
                float level = (float)volume.Min / 100;
                if (level > 0.6f)
                {
                    level *= 0.8f;
                }
                else if (level < 0.4f)
                {
                    level *= 1.2f;
                }

                player.SetVolume(level, level);
                // Prepare is synchronous, so Play can call Start as soon as this returns.
                player.Prepare();
            }
            catch (Exception)
            {
                player.Release();
                player = null;
            }

            return player;
        }

        /// <summary>
        /// When playback ends, the player is rewound but not released, so it holds its resources
        /// until the next Play or Stop.
        /// </summary>
        private static void OnComplete(object sender, EventArgs e)
        {
            _MediaPlayer.SeekTo(0);
        }

        public static void Play(int sound)
        {
            try
            {
                // The old player is released before a new one is built, so at most one player
                // exists at a time.
                if (_MediaPlayer != null)
                {
                    _MediaPlayer.Release();
                    _MediaPlayer = null;
                }

                // This reads every stream through the AudioManager, and BuildMediaPlayer reads
                // them again to set the level.
                if (!Volume.IsMute)
                {
                    _MediaPlayer = BuildMediaPlayer(sound);
                    if (_MediaPlayer != null)
                    {
                        _MediaPlayer.Start();
                    }
                }
            }
            catch
            {
            }
        }

        public static void Stop()
        {
            try
            {
                if (_MediaPlayer != null)
                {
                    _MediaPlayer.Release();
                    _MediaPlayer = null;
                }
            }
            catch
            {
            }
        }
    }
}
