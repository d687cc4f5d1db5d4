// STAND-IN for the Windows media session manager (Windows.Media.Control, Windows.Storage.Streams),
// which exists on Windows only. Only the members that PlaybackPresent calls, named as Windows names
// them. The current session is read from the JSON file named by PLAYBACKPRESENT_SESSION_FILE:
//   { "title": "...", "artist": "...", "albumTitle": "...", "status": "Playing" | "Paused" | "Stopped",
//     "position": seconds, "duration": seconds, "thumbnail": "/path/to/art.png" }
// No variable or no file: no session. A change of the file raises MediaPropertiesChanged; its
// creation or removal raises CurrentSessionChanged.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<in TSender, in TResult>(TSender sender, TResult args);
}

namespace Windows.Media.Control
{
    public sealed class CurrentSessionChangedEventArgs;

    public sealed class MediaPropertiesChangedEventArgs;

    /// <summary>
    /// Only Stopped, Playing and Paused are defined here. The Windows enum also has Closed, Opened
    /// and Changing (0 to 2), so a real session can report states that this stub never gives.
    /// </summary>
    public enum GlobalSystemMediaTransportControlsSessionPlaybackStatus
    {
        Stopped = 3,
        Playing = 4,
        Paused = 5
    }

    public sealed class GlobalSystemMediaTransportControlsSessionManager
    {
        private readonly string? _path;
        private readonly FileSystemWatcher? _watcher;
        private GlobalSystemMediaTransportControlsSession? _session;

        private GlobalSystemMediaTransportControlsSessionManager(string? path)
        {
            if (string.IsNullOrEmpty(path)) return;
            _path = Path.GetFullPath(path);
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(_path)!, Path.GetFileName(_path));
            _watcher.Changed += (_, _) => OnFileChanged();
            _watcher.Created += (_, _) => OnFileChanged();
            _watcher.Deleted += (_, _) => OnFileChanged();
            _watcher.Renamed += (_, _) => OnFileChanged();
            _watcher.EnableRaisingEvents = true;
        }

        public event TypedEventHandler<GlobalSystemMediaTransportControlsSessionManager, CurrentSessionChangedEventArgs>? CurrentSessionChanged;

        public static Task<GlobalSystemMediaTransportControlsSessionManager> RequestAsync() =>
            Task.FromResult(new GlobalSystemMediaTransportControlsSessionManager(
                Environment.GetEnvironmentVariable("PLAYBACKPRESENT_SESSION_FILE")));

        public GlobalSystemMediaTransportControlsSession? GetCurrentSession()
        {
            lock (this)
                return _session = File.Exists(_path) ? _session ?? new GlobalSystemMediaTransportControlsSession(_path) : null;
        }

        private void OnFileChanged()
        {
            var before = _session;
            var now = GetCurrentSession();
            if (before != now) CurrentSessionChanged?.Invoke(this, new CurrentSessionChangedEventArgs());
            else now?.RaiseMediaPropertiesChanged();
        }
    }

    public sealed class GlobalSystemMediaTransportControlsSession(string path)
    {
        private SessionFile _last = new();

        public event TypedEventHandler<GlobalSystemMediaTransportControlsSession, MediaPropertiesChangedEventArgs>? MediaPropertiesChanged;

        internal void RaiseMediaPropertiesChanged() => MediaPropertiesChanged?.Invoke(this, new MediaPropertiesChangedEventArgs());

        /// <summary>
        /// The file as last read whole: a file caught half written gives the previous contents.
        /// </summary>
        private SessionFile Read()
        {
            try
            {
                return _last = JsonSerializer.Deserialize<SessionFile>(File.ReadAllText(path), JsonSerializerOptions.Web) ?? _last;
            }
            catch (Exception e) when (e is IOException or JsonException)
            {
                return _last;
            }
        }

        public Task<GlobalSystemMediaTransportControlsSessionMediaProperties> TryGetMediaPropertiesAsync()
        {
            var file = Read();
            return Task.FromResult(new GlobalSystemMediaTransportControlsSessionMediaProperties(file.Title ?? "",
                file.Artist ?? "", file.AlbumTitle ?? "",
                File.Exists(file.Thumbnail) ? RandomAccessStreamReference.CreateFromFile(file.Thumbnail) : null));
        }

        public GlobalSystemMediaTransportControlsSessionPlaybackInfo GetPlaybackInfo() =>
            new(Enum.TryParse<GlobalSystemMediaTransportControlsSessionPlaybackStatus>(Read().Status, true, out var status)
                ? status : GlobalSystemMediaTransportControlsSessionPlaybackStatus.Stopped);

        public GlobalSystemMediaTransportControlsSessionTimelineProperties GetTimelineProperties()
        {
            var file = Read();
            // StartTime is always zero in this stub. On Windows it is whatever the playing app
            // reports, so there the length is EndTime minus a start that may not be zero.
            return new(TimeSpan.Zero, TimeSpan.FromSeconds(file.Position), TimeSpan.FromSeconds(file.Duration));
        }

        private sealed class SessionFile
        {
            public string? Title { get; init; }
            public string? Artist { get; init; }
            public string? AlbumTitle { get; init; }
            public string? Status { get; init; }
            public double Position { get; init; }
            public double Duration { get; init; }
            public string? Thumbnail { get; init; }
        }
    }

    /// <summary>
    /// Only title, artist, album title and thumbnail are carried here. The Windows class also has
    /// subtitle, album artist, track number, genres and playback type.
    /// </summary>
    public sealed class GlobalSystemMediaTransportControlsSessionMediaProperties(
        string title, string artist, string albumTitle, IRandomAccessStreamReference? thumbnail)
    {
        public string Title => title;
        public string Artist => artist;
        public string AlbumTitle => albumTitle;
        public IRandomAccessStreamReference? Thumbnail => thumbnail;
    }

    public sealed class GlobalSystemMediaTransportControlsSessionPlaybackInfo(
        GlobalSystemMediaTransportControlsSessionPlaybackStatus playbackStatus)
    {
        public GlobalSystemMediaTransportControlsSessionPlaybackStatus PlaybackStatus => playbackStatus;
    }

    public sealed class GlobalSystemMediaTransportControlsSessionTimelineProperties(
        TimeSpan startTime, TimeSpan position, TimeSpan endTime)
    {
        public TimeSpan StartTime => startTime;
        public TimeSpan Position => position;
        public TimeSpan EndTime => endTime;
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStreamReference
    {
        Task<IRandomAccessStreamWithContentType> OpenReadAsync();
    }

    public interface IRandomAccessStreamWithContentType : IDisposable
    {
        Stream AsStreamForRead();
    }

    public sealed class RandomAccessStreamReference(string path) : IRandomAccessStreamReference
    {
        public static RandomAccessStreamReference CreateFromFile(string path) => new(path);

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync() =>
            Task.FromResult<IRandomAccessStreamWithContentType>(new FileStreamWithContentType(File.OpenRead(path)));

        private sealed class FileStreamWithContentType(Stream stream) : IRandomAccessStreamWithContentType
        {
            public Stream AsStreamForRead() => stream;
            public void Dispose() => stream.Dispose();
        }
    }
}
