// Stand-in for Windows.Devices.Enumeration. A device is there only when a caller attaches it
// (DeviceInformation.Attach, with the BLE or serial device object it stands for); watchers report
// the attached devices whose properties satisfy their query, and what the caller changes or
// detaches later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted
    }

    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public enum DeviceAccessStatus
    {
        Unspecified,
        Allowed,
        DeniedByUser,
        DeniedBySystem
    }

    public class DeviceInformationUpdate
    {
        public DeviceInformationUpdate(string id, IDictionary<string, object> properties)
        {
            Id = id;
            Properties = new Dictionary<string, object>(properties);
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }

    public class DeviceInformation
    {
        private static readonly Dictionary<string, (DeviceInformation Info, object Device)> _attached = new Dictionary<string, (DeviceInformation, object)>();
        private static readonly List<DeviceWatcher> _watchers = new List<DeviceWatcher>();
        private readonly Dictionary<string, object> _properties;

        public DeviceInformation(string id, IDictionary<string, object> properties)
        {
            Id = id;
            _properties = new Dictionary<string, object>(properties);
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties => _properties;

        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (var p in updateInfo.Properties) _properties[p.Key] = p.Value;
        }

        /// <summary>Attaches a device; device is what FromIdAsync returns for its id.</summary>
        public static void Attach(DeviceInformation info, object device)
        {
            lock (_attached) _attached[info.Id] = (info, device);
            Report(info, w => w.RaiseAdded(info));
        }

        /// <summary>Changes properties of an attached device; watchers report an update.</summary>
        public static void Change(string id, IDictionary<string, object> properties)
        {
            DeviceInformation info;
            lock (_attached) info = _attached[id].Info;
            var update = new DeviceInformationUpdate(id, properties);
            info.Update(update);
            Report(info, w => w.RaiseUpdated(update));
        }

        public static void Detach(string id)
        {
            DeviceInformation info;
            lock (_attached)
            {
                if (!_attached.TryGetValue(id, out var entry)) return;
                info = entry.Info;
                _attached.Remove(id);
            }
            Report(info, w => w.RaiseRemoved(new DeviceInformationUpdate(id, new Dictionary<string, object>())));
        }

        internal static object Find(string id)
        {
            lock (_attached) return _attached.TryGetValue(id, out var entry) ? entry.Device : null;
        }

        private static void Report(DeviceInformation info, Action<DeviceWatcher> raise)
        {
            DeviceWatcher[] watchers;
            lock (_attached) watchers = _watchers.Where(w => w.Status == DeviceWatcherStatus.Started && w.Matches(info)).ToArray();
            foreach (var w in watchers) raise(w);
        }

        internal static void Started(DeviceWatcher watcher, bool started)
        {
            DeviceInformation[] infos;
            lock (_attached)
            {
                _watchers.Remove(watcher);
                if (started) _watchers.Add(watcher);
                infos = _attached.Values.Select(e => e.Info).Where(watcher.Matches).ToArray();
            }
            if (started) foreach (var info in infos) watcher.RaiseAdded(info);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher(aqsFilter);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // The extra properties and the kind are ignored, so a watcher sees every property
            // given to Attach and matches with the same filter as the other overload. On Windows
            // they choose which properties are fetched and which kind of object is enumerated.
            return new DeviceWatcher(aqsFilter);
        }
    }

    public class DeviceAccessInformation
    {
        public static DeviceAccessInformation CreateFromId(string deviceId)
        {
            // Only Allowed or Unspecified can come out here, depending on whether the id is
            // attached. Windows can also report DeniedByUser or DeniedBySystem.
            return new DeviceAccessInformation { CurrentStatus = DeviceInformation.Find(deviceId) != null ? DeviceAccessStatus.Allowed : DeviceAccessStatus.Unspecified };
        }

        public DeviceAccessStatus CurrentStatus { get; private set; }
    }

    /// <summary>Reports in order on a pool thread, as the platform does, while started.</summary>
    public class DeviceWatcher
    {
        private readonly string _filter;
        private Task _reports = Task.FromResult(0);

        internal DeviceWatcher(string aqsFilter)
        {
            _filter = aqsFilter;
            Status = DeviceWatcherStatus.Created;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            // Status stays Started, and the stub has no EnumerationCompleted event. On Windows the
            // watcher raises EnumerationCompleted and moves to that status once it has reported
            // the devices already present.
            Status = DeviceWatcherStatus.Started;
            DeviceInformation.Started(this, true);
        }

        public void Stop()
        {
            // Status goes straight to Stopped. On Windows it passes through Stopping until the
            // Stopped event is raised.
            Status = DeviceWatcherStatus.Stopped;
            DeviceInformation.Started(this, false);
            Raise(() => Stopped?.Invoke(this, null));
        }

        internal void RaiseAdded(DeviceInformation info) => Raise(() => Added?.Invoke(this, info));
        internal void RaiseUpdated(DeviceInformationUpdate update) => Raise(() => Updated?.Invoke(this, update));
        internal void RaiseRemoved(DeviceInformationUpdate update) => Raise(() => Removed?.Invoke(this, update));

        private void Raise(Action report)
        {
            lock (this) _reports = _reports.ContinueWith(t => report());
        }

        /// <summary>
        /// Evaluates the query: Property:=value terms joined by AND and OR (AND first), with
        /// parentheses; values compare as text, case-insensitively.
        /// </summary>
        internal bool Matches(DeviceInformation info)
        {
            int pos = 0;
            return Or(info, ref pos);
        }

        private bool Or(DeviceInformation info, ref int pos)
        {
            bool result = And(info, ref pos);
            while (Keyword(ref pos, "OR")) result |= And(info, ref pos);
            return result;
        }

        private bool And(DeviceInformation info, ref int pos)
        {
            bool result = Term(info, ref pos);
            while (Keyword(ref pos, "AND")) result &= Term(info, ref pos);
            return result;
        }

        private bool Term(DeviceInformation info, ref int pos)
        {
            SkipSpace(ref pos);
            if (_filter[pos] == '(')
            {
                pos++;
                bool inner = Or(info, ref pos);
                SkipSpace(ref pos);
                pos++;
                return inner;
            }
            int op = _filter.IndexOf(":=", pos, StringComparison.Ordinal);
            string name = _filter.Substring(pos, op - pos).Trim();
            pos = op + 2;
            string value;
            if (_filter[pos] == '"')
            {
                int end = _filter.IndexOf('"', pos + 1);
                value = _filter.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
            }
            else
            {
                int start = pos;
                while (pos < _filter.Length && !char.IsWhiteSpace(_filter[pos]) && _filter[pos] != ')') pos++;
                value = _filter.Substring(start, pos - start);
            }
            return info.Properties.TryGetValue(name, out var actual) && string.Equals(Convert.ToString(actual), value, StringComparison.OrdinalIgnoreCase);
        }

        private bool Keyword(ref int pos, string word)
        {
            SkipSpace(ref pos);
            if (string.Compare(_filter, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            pos += word.Length;
            return true;
        }

        private void SkipSpace(ref int pos)
        {
            while (pos < _filter.Length && char.IsWhiteSpace(_filter[pos])) pos++;
        }
    }
}
