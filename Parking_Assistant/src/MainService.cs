/*
 * Android background service that follows GPS and network location updates, downloads a street
 * view image on a worker thread, and sets or cancels an alarm. It sends every result to the UI
 * through the static MainActivity.msgHandler as Messages. OnStartCommand reads the requested
 * Behavior from an int extra. Each outgoing Message uses the Behavior's byte value as What and its
 * name as the Bundle key, and MsgHandler uses both to call its callback with a byte array or a
 * string. Position holds latitude, longitude, source type and a timestamp, and packs them into a
 * fixed 25-byte layout that its byte[] constructor reads back. _streetView is written by the
 * download thread and read by later GetStreetView commands.
 */
using Aquarius;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using Math = System.Math;
using Thread = System.Threading.Thread;

namespace Parking_Assistant
{
    [Service]
    [IntentFilter(new string[] { "Parking_Assistant.Main_Service" })]
    public class MainService : Service
    {
        #region 成员变量
        /// <summary>
        /// 接口常量
        /// </summary>
        public const string BEHAVIOR_TAG = "ServiceBehavior_Tag";
        // Extra key for the street view URL string that UpdateStreetView hands to the download
        // thread.
        public const string URL_TAG = "ServiceURL_Tag";
        // Extra key for a long alarm value: a positive value sets the alarm, while zero or a
        // missing extra cancels it.
        public const string ALARM_TAG = "ServiceAlarm_Tag";

        /// <summary>
        /// 后台线程的等待超时
        /// </summary>
        private const int THREAD_TIMEOUT = 1500;

        /// <summary>
        /// 后台线程实例
        /// </summary>
        private Thread _thBackend = null;

        /// <summary>
        /// 定位条件
        /// </summary>
        private Criteria _criteria = null;

        /// <summary>
        /// 定位管理器
        /// </summary>
        private LocationManager _locationMgr = null;

        /// <summary>
        /// GPS与网络的位置监听器
        /// </summary>
        private LocationListener _GPSListener = null, _NetworkListener = null;

        /// <summary>
        /// 实时街景的图像数据
        /// </summary>
        private byte[] _streetView = null;

        /// <summary>
        /// GPS位置
        /// </summary>
        private Position _GPSLocation = null;

        /// <summary>
        /// 网络位置
        /// </summary>
        private Position _NetworkLocation = null;
        #endregion

        #region 附加成员
        /// <summary>
        /// 绑定服务之后要做的事
        /// </summary>
        /// <param name="intent">意图</param>
        /// <returns>绑定服务的接口</returns>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {
            // Returning null makes the service unbindable, so it is driven only by start commands
            // and replies through the static handler.
            return null;
        }

        /// <summary>
        /// 创建定位管理器及位置监听器
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // 以最佳准确度创建定位条件
            _criteria = new Criteria();
            _criteria.Accuracy = Accuracy.Coarse;
            _criteria.AltitudeRequired = false; // 海拔
            _criteria.BearingRequired = false;  // 方位
            _criteria.CostAllowed = true;
            _criteria.PowerRequirement = Power.Medium;

            // 若设备有GPS或Network位置定位，就年对当前位置进行监听
            _locationMgr = (LocationManager)GetSystemService(LocationService);
            // Asks for updates at most every 1000 ms or 10 m. The listener is kept in a field so
            // that OnDestroy can remove the same instance. Each provider updates only its own
            // Position.
            _locationMgr.RequestLocationUpdates(LocationManager.GpsProvider, 1000L, 
                10f, _GPSListener = new LocationListener(OnGPSLocation));
            _locationMgr.RequestLocationUpdates(LocationManager.NetworkProvider, 1000L,
                10f, _NetworkListener = new LocationListener(OnNetworkLocation));

            // 将服务与Receiver连接起来
            AppAlarm.Receiving = true;
        }

        /// <summary>
        /// 释放定位管理器及位置监听器，清理掉后台线程
        /// </summary>
        public override void OnDestroy()
        {
            // 移除位置监听器，释放定位管理器与定位条件
            _locationMgr.RemoveUpdates(_GPSListener);
            _locationMgr.RemoveUpdates(_NetworkListener);
            _locationMgr.Dispose();
            _criteria.Dispose();

            // 回收掉后台线程
            if (_thBackend != null && _thBackend.IsAlive)
            {
                // Waits up to THREAD_TIMEOUT (1.5 s) for a running download to end. The thread is
                // aborted only if it is still alive after that wait.
                _thBackend.Join(THREAD_TIMEOUT);
                if (_thBackend != null && _thBackend.IsAlive) { _thBackend.Abort(); }
            }

            // 将服务与Receiver取消连接
            AppAlarm.Receiving = false;

            base.OnDestroy();
            return;
        }

        /// <summary>
        ///  根据选择的行为判断执行操作
        /// </summary>
        /// <param name="intent">发起命令的意图</param>
        /// <param name="flags">启动服务的标志</param>
        /// <param name="startId">启动的服务id</param>
        /// <returns></returns>
        public override Android.App.StartCommandResult OnStartCommand(Android.Content.Intent intent,
            Android.App.StartCommandFlags flags, int startId)
        {
            try
            {
                // A null intent does nothing here, and the base result is still returned.
                if (intent != null)
                {
                    // 获取想使用服务的行为
                    byte behavior = (byte)intent.GetIntExtra(BEHAVIOR_TAG, (int)Behavior.None);

                    switch ((Behavior)behavior)
                    {
                        case Behavior.GetLastKnownLocation:
                            // Sends the latest stored position at once instead of waiting for the
                            // next fix. Nothing is sent if neither provider has reported yet.
                            UpdateLocation();
                            break;

                        case Behavior.GetStreetView:
                            // _streetView stays null before any download and while a new one is
                            // running, so a request at those times sends nothing.
                            if (_streetView == null) { break; }

                            Message message = new Message();
                            message.What = (int)Behavior.GetStreetView;

                            Android.OS.Bundle bundle = new Android.OS.Bundle();
                            // The key is the enum name, "GetStreetView", which MsgHandler rebuilds
                            // from msg.What to read the array back.
                            bundle.PutByteArray(Behavior.GetStreetView.ToString().Trim(), _streetView);

                            message.Data = bundle;
                            MainActivity.msgHandler.SendMessage(message); // 将消息传给主UI线程
                            break;

                        case Behavior.UpdateStreetView:
                            if (intent.Extras == null) { break; }

                            // 重置原有街景数据
                            _streetView = null;

                            // 在后台线程更新街景图像
                            _thBackend = new Thread(RunningAtBackend);
                            // Starts a new thread for each command and overwrites the field, so
                            // OnDestroy joins only the most recent thread. A null URL passes the
                            // Extras check, but RunningAtBackend then does nothing.
                            _thBackend.Start(intent.GetStringExtra(URL_TAG));
                            break;

                        case Behavior.SetAlarm:
                            if (intent.Extras != null)
                            {
                                long alarm = intent.GetLongExtra(ALARM_TAG, 0L);
                                // OnAlarm is the callback that reports the alarm back to the UI.
                                if (alarm > 0) { AppAlarm.Set(alarm, OnAlarm); } 
                                else { AppAlarm.Cancel(); }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a command is shown as a short toast with a sound
                // instead of being thrown, and the base result is still returned.
                AppMessage.ToastMsg(ex.Message, AppMessage.Duration.Short);
                AppAudio.Play(Resource.Raw.IMNotify);
            }

            return base.OnStartCommand(intent, flags, startId);
        }

        // On the first GPS fix, this creates a Position tagged ByGPS. Later fixes overwrite its
        // coordinates in place, and the coordinate setters refresh Timestamp each time.
        private void OnGPSLocation(Android.Locations.Location location)
        {
            if (location == null) { return; }

            if (_GPSLocation == null)
            {
                _GPSLocation = new Position(location);
                _GPSLocation.Type = Position.PositionType.ByGPS;
            }
            else { _GPSLocation.Value = location; }

            UpdateLocation();
        }

        // Works like OnGPSLocation but keeps the network fix, tagged ByNetwork.
        private void OnNetworkLocation(Android.Locations.Location location)
        {
            if (location == null) { return; }

            if (_NetworkLocation == null)
            {
                _NetworkLocation = new Position(location);
                _NetworkLocation.Type = Position.PositionType.ByNetwork;
            }
            else { _NetworkLocation.Value = location; }

            UpdateLocation();
        }

        private void UpdateLocation()
        {
            // 当前位置更新了，就把新的位置传回主UI线程
            try
            {
                // Nothing is sent until at least one provider has reported.
                if (_GPSLocation != null || _NetworkLocation != null)
                {
                    Message message = new Message();
                    message.What = (int)Behavior.GetLastKnownLocation;

                    Android.OS.Bundle bundle = new Android.OS.Bundle();

                    if (_NetworkLocation == null)
                    {
                        bundle.PutByteArray(Behavior.GetLastKnownLocation.ToString().Trim(), _GPSLocation.ToBytes());
                    }
                    else if (_GPSLocation == null)
                    {
                        bundle.PutByteArray(Behavior.GetLastKnownLocation.ToString().Trim(), _NetworkLocation.ToBytes());
                    }
                    else
                    {
                        // When both sources exist, the newer Timestamp wins, and a tie goes to GPS
                        // because the comparison is strict. Timestamp is the local time at which
                        // the setter ran, not the fix time. If GPS was set at 10:00:01 and network
                        // at 10:00:03, the network position is sent.
                        bundle.PutByteArray(Behavior.GetLastKnownLocation.ToString().Trim(),
                            (_GPSLocation.Timestamp < _NetworkLocation.Timestamp ? _NetworkLocation : _GPSLocation).ToBytes());
                    }

                    message.Data = bundle;
                    MainActivity.msgHandler.SendMessage(message);
                }
            }
            catch { }
        }

        private void OnAlarm(string action)
        {
            // Turns a null action into an empty string, so the bundle always holds a string for
            // MsgHandler to read.
            if(string.IsNullOrEmpty(action)) { action = string.Empty; }
            
            // 显示闹钟的字符
            Message message = new Message();
            message.What = (int)Behavior.SetAlarm;

            Android.OS.Bundle bundle = new Android.OS.Bundle();
            bundle.PutString(Behavior.SetAlarm.ToString().Trim(), action);

            message.Data = bundle;
            MainActivity.msgHandler.SendMessage(message);
        }

        /// <summary>
        /// 在后台线程更新街景图像
        /// </summary>
        /// <param name="para">线程传递的数据</param>
        private void RunningAtBackend(object para)
        {
            try
            {
                // A null URL ends the thread without a message and leaves _streetView null.
                if (para != null)
                {
                    // 根据指定的url从网络上获取街道图像
                    _streetView = Global.Download(para.ToString().Trim());

                    // The bytes are also kept in _streetView, so later GetStreetView commands can
                    // resend them without downloading again.
                    Message message = new Message();
                    message.What = (int)Behavior.UpdateStreetView;

                    Android.OS.Bundle bundle = new Android.OS.Bundle();
                    bundle.PutByteArray(Behavior.UpdateStreetView.ToString().Trim(), _streetView);

                    message.Data = bundle;
                    MainActivity.msgHandler.SendMessage(message); // 将更新信号传给主UI线程
                }
            }
            catch (Exception ex)
            {
                // A failed download shows a toast and sends no UpdateStreetView message.
                AppMessage.ToastMsg(ex.Message, AppMessage.Duration.Short);
                AppAudio.Play(Resource.Raw.IMNotify);
            }
        }
        #endregion

        #region 附加类型
        // The numeric values 0 to 4 travel both as the command extra and as Message.What, so
        // reordering the members changes what each sender and receiver means.
        public enum Behavior : byte
        {
            None, GetLastKnownLocation, GetStreetView, UpdateStreetView, SetAlarm
        }
        #endregion
    }

    /// <summary>
    /// Turns service messages back into (Behavior, payload) calls. Location and street view
    /// payloads are byte arrays, and the alarm payload is a string.
    /// </summary>
    public class MsgHandler: Android.OS.Handler
    {
        private Action<MainService.Behavior, Object> OnMessage = null;
        public MsgHandler(Action<MainService.Behavior, Object> onMSG): base() { OnMessage = onMSG; }

        public override void HandleMessage(Android.OS.Message msg)
        {
            if (OnMessage != null && msg != null)
            {
                try
                {
                    // What is narrowed to a byte before the enum lookup. Values outside the known
                    // members reach the default case and trigger no callback.
                    MainService.Behavior behavior = (MainService.Behavior)((byte)msg.What);
                    switch (behavior)
                    {
                        case MainService.Behavior.GetLastKnownLocation:
                            // The payload is the output of Position.ToBytes, which the receiver
                            // can rebuild with the Position(byte[]) constructor.
                            OnMessage(behavior, msg.Data.GetByteArray(behavior.ToString().Trim()));
                            break;

                        case MainService.Behavior.GetStreetView:
                            OnMessage(behavior, msg.Data.GetByteArray(behavior.ToString().Trim()));
                            break;

                        case MainService.Behavior.UpdateStreetView:
                            OnMessage(behavior, msg.Data.GetByteArray(behavior.ToString().Trim()));
                            break;

                        case MainService.Behavior.SetAlarm:
                            OnMessage(behavior, msg.Data.GetString(behavior.ToString().Trim()));
                            break;

                        default:
                            break;
                    }
                }
                catch { }
            }

            // The base handler still runs after the callback, even if the callback threw and the
            // exception was swallowed.
            base.HandleMessage(msg);
        }
    }

    /// <summary>
    /// 扩展位置的说明
    /// </summary>
    public class Position
    {
        #region 附加变量
        /// <summary>
        /// Stored as a single byte at offset 16 in the serialized layout.
        /// </summary>
        public enum PositionType : byte
        {
            Unknown, ByGPS, ByNetwork
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// Layout: latitude at bytes 0–7, longitude at 8–15, type at 16, and timestamp ticks at
        /// 17–24.
        /// </summary>
        private static readonly int LENGTH = 25; // 8 + 8 + 1 + 8
        private double _latitude, _longitude;

        public double Latitude
        {
            get { return _latitude; }
            // Every coordinate write stamps Timestamp with the local time, so the constructors and
            // the Value setter all refresh it.
            set { _latitude = value; Timestamp = DateTime.Now; }
        }

        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; Timestamp = DateTime.Now; }
        }

        public PositionType Type { get; set; }

        public DateTime Timestamp { get; private set; }
        #endregion

        #region 构造函数
        public Position(double latitude, double longitude)
        {
            Type = PositionType.Unknown;
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Removes spaces, splits on commas and parses the first two parts with the invariant
        /// culture. For example, " 31.2, 121.5" gives 31.2 and 121.5, and any further parts are
        /// ignored. If either parse fails, neither setter runs, so the coordinates stay 0 and
        /// Timestamp keeps its default value.
        /// </summary>
        public Position(string value)
        {
            Type = PositionType.Unknown;

            // 格式为latitude, longitue
            if (!string.IsNullOrEmpty(value) && value.Contains(","))
            {
                string[] parts = value.Replace(" ", "").Split(',');
                if (parts != null && parts.Length > 1 && parts[0] != null && parts[1] != null)
                {
                    double latitude = 0d, longitude = 0d;

                    // 将字符串数据转换成double型数据，若转换成功，则有效化当前位置
                    if (double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) &&
                        double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
                    {
                        Latitude = latitude;
                        Longitude = longitude;
                    }
                }
            }
        }

        /// <summary>
        /// A null Location leaves 0,0 with the default Timestamp.
        /// </summary>
        public Position(Android.Locations.Location value)
        {
            Type = PositionType.Unknown;
            if (value != null) { Latitude = value.Latitude; Longitude = value.Longitude; }
        }

        public Position(byte[] value)
        {
            Type = PositionType.Unknown;
            // Arrays shorter than 25 bytes leave every field at its default. Longer arrays are
            // accepted, and the extra bytes are ignored.
            if(value != null && value.Length >= LENGTH)
            {
                // 解析纬度
                int index = 0;
                // BitConverter uses the machine's byte order, so the writer and the reader must
                // share it.
                Latitude = BitConverter.ToDouble(value, index);
                index += 8;

                // 解析经度
                Longitude = BitConverter.ToDouble(value, index);
                index += 8;

                // 解析类型
                Type = (PositionType)value[index];
                index++;

                // 解析时标
                Timestamp = new DateTime(BitConverter.ToInt64(value, index));
                index += 8;
            }
        }
        #endregion

        #region 附加函数
        /// <summary>
        /// Write-only setter that ignores null and leaves Type unchanged.
        /// </summary>
        public Android.Locations.Location Value { set { if (value != null) { Latitude = value.Latitude; Longitude = value.Longitude; } } }

        /// <summary>
        /// 转换成标准的文本格式
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(string.Empty);
        }

        public string ToString(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                // Uses the invariant culture, so the text is the same in every locale and the
                // string constructor can read it back.
                return Latitude.ToString(CultureInfo.InvariantCulture).Trim() + "," + Longitude.ToString(CultureInfo.InvariantCulture).Trim();
            }
            else
            {
                // The format is applied to each coordinate, so "F2" turns 31.2,121.5 into
                // "31.20,121.50".
                return Latitude.ToString(format, CultureInfo.InvariantCulture).Trim() + "," + Longitude.ToString(format, CultureInfo.InvariantCulture).Trim();
            }
        }

        /// <summary>
        /// 转换成Byte数组
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            byte[] value = null;
            try
            {
                value = new byte[LENGTH];
                int index = 0;

                // 转换纬度
                Array.ConstrainedCopy(BitConverter.GetBytes(Latitude), 0, value, index, 8);
                index += 8; // double是8字节

                // 转换经度
                Array.ConstrainedCopy(BitConverter.GetBytes(Longitude), 0, value, index, 8);
                index += 8; // double是8字节

                // 转换类型
                value[index] = (byte)Type;
                index ++; // byte是1字节

                // 转换时标
                Array.ConstrainedCopy(BitConverter.GetBytes(Timestamp.Ticks), 0, value, index, 8);
                index += 8; // long是8字节

            }
            catch { value = null; }

            return value;
        }
        #endregion
    }
}
