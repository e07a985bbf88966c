// Stand-in for Xamarin.Android's Mono.Android (Android.Media and the device behind it); not the real
// library. The speaker prints what plays. See README.md.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }

    [Flags]
    public enum VolumeNotificationFlags { ShowUi = 1 }

    /// <summary>The device's stream volumes and ringer mode, starting from Android's defaults.</summary>
    public class AudioManager : Java.Lang.Object
    {
        private static readonly int[] max = { 5, 7, 7, 15, 7, 7 };
        private static readonly int[] volume = { 4, 7, 5, 5, 6, 5 };
        private static RingerMode ringerMode = RingerMode.Normal;

        public RingerMode RingerMode { get { return ringerMode; } set { ringerMode = value; } }
        public int GetStreamMaxVolume(Stream streamType) { return max[(int)streamType]; }
        public int GetStreamVolume(Stream streamType) { return volume[(int)streamType]; }

        /// <summary>
        /// The flags are ignored, so ShowUi puts nothing on screen, unlike Android, which shows its
        /// volume panel.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            volume[(int)streamType] = Math.Max(0, Math.Min(index, max[(int)streamType]));
        }
    }

    /// <summary>Plays PCM WAV data: Prepare reads its header, Start plays it for its length, then Completion.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string _name;
        private byte[] _data;
        private int _durationMs = -1, _positionMs;
        private float _left = 1f, _right = 1f;
        private Timer _playing;

        public event EventHandler Completion;

        /// <summary>
        /// The stream type is ignored in this stub, unlike Android, where it picks the stream whose
        /// volume applies to playback.
        /// </summary>
        public void SetAudioStreamType(Stream streamType) { }
        public void SetVolume(float leftVolume, float rightVolume) { _left = leftVolume; _right = rightVolume; }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            _name = Path.GetFileName(fd.Path);
            using (var file = File.OpenRead(fd.Path))
            {
                file.Seek(offset, SeekOrigin.Begin);
                _data = new byte[length];
                file.Read(_data, 0, _data.Length);
            }
        }

        /// <summary>
        /// Only RIFF WAVE data with a fmt chunk ahead of its data chunk prepares in this stub;
        /// other formats Android's player takes, such as MP3 or Ogg, fail here with an IOException.
        /// </summary>
        public void Prepare()
        {
            if (_data == null || _data.Length < 12 || Encoding.ASCII.GetString(_data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(_data, 8, 4) != "WAVE")
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            int byteRate = 0, pos = 12;
            while (pos + 8 <= _data.Length)
            {
                string id = Encoding.ASCII.GetString(_data, pos, 4);
                int size = BitConverter.ToInt32(_data, pos + 4);
                if (id == "fmt " && pos + 16 <= _data.Length) byteRate = BitConverter.ToInt32(_data, pos + 16);
                if (id == "data" && byteRate > 0) { _durationMs = (int)(Math.Min(size, _data.Length - pos - 8) * 1000L / byteRate); return; }
                pos += 8 + size + (size & 1);
            }
            throw new Java.IO.IOException("Prepare failed.: status=0x1");
        }

        public void Start()
        {
            if (_durationMs < 0) throw new InvalidOperationException("start called in state 1");
            StandIn.Device.Show(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[speaker] {0} ({1} ms) at volume {2:0.###}/{3:0.###}", _name, _durationMs, _left, _right));
            _playing = new Timer(_ => { _positionMs = _durationMs; var done = Completion; if (done != null) done(this, EventArgs.Empty); },
                null, Math.Max(0, _durationMs - _positionMs), Timeout.Infinite);
        }

        public void SeekTo(int msec) { _positionMs = msec; }

        public void Release()
        {
            if (_playing != null) _playing.Dispose();
            _playing = null;
            _durationMs = -1;
        }
    }
}
