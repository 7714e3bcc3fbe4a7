// Stand-in for Android.Content (+ .PM, .Res) of Mono.Android: the members RalriVio.Droid calls. Contexts hand out the
// system services of this "phone"; intents for other apps are printed, as the phone would open them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string DownloadService = "download";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string PrintService = "print";
        public const string TelephonyService = "phone";

        public virtual string PackageName => Android.App.Application.AppPackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual Resources Resources => Resources.Instance;

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name);

        /// <summary>
        /// Any id yields a drawable, without looking up a resource; Android throws
        /// Resources.NotFoundException for an id that names no drawable.
        /// </summary>
        public Drawable GetDrawable(int id) => new Drawable(id);

        /// <summary>Another app (settings, package installer, viewer) would open: the phone prints what.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Activity.Deliver(intent);
                return;
            }
            Console.WriteLine("[intent] " + intent);
        }

        public virtual ComponentName StartService(Intent service) => Service.Start(this, service, false);

        public virtual ComponentName StartForegroundService(Intent service) => Service.Start(this, service, true);

        public virtual bool StopService(Intent name) => Service.Stop(name);
    }

    public abstract class ContextWrapper : Context
    {
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraNotUnknownSource = "android.intent.extra.NOT_UNKNOWN_SOURCE";

        readonly Bundle _extras = new Bundle();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The context is ignored and only the type is kept; Android builds a ComponentName from
        /// the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The component class the intent is addressed to (explicit intents).</summary>
        public Type ComponentType { get; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras => _values.Count == 0 ? null : _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _values[name] = value;
            _extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _values[name] = value;
            _extras.PutBoolean(name, value);
            return this;
        }

        public string GetStringExtra(string name) => _values.TryGetValue(name, out var v) ? v as string : null;

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add(Action);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.FullName);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            foreach (var extra in _values) parts.Add(extra.Key + "=" + extra.Value);
            return string.Join(" ", parts);
        }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void Put(string key, string value) => Values[key] = value;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) =>
            Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }

    /// <summary>
    /// The phone's media store: shared-storage files (Documents, Download) under DeviceStorage.ExternalStorage,
    /// reached through content URIs as on Android 10 and later.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        const string IdColumn = "_id";
        readonly Dictionary<long, string> _paths = new Dictionary<long, string>();
        long _nextId = 1000;

        long IdOf(string path)
        {
            lock (_paths)
            {
                foreach (var entry in _paths)
                {
                    if (entry.Value == path) return entry.Key;
                }
                var id = ++_nextId;
                _paths[id] = path;
                return id;
            }
        }

        string PathOf(Android.Net.Uri uri)
        {
            var last = uri.LastPathSegment;
            lock (_paths)
            {
                return long.TryParse(last, out var id) && _paths.TryGetValue(id, out var path) ? path : null;
            }
        }

        static string Root => Android.Runtime.DeviceStorage.ExternalStorage;

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.DisplayName, out var name);
            values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.RelativePath, out var relative);
            var dir = Path.Combine(Root, (relative ?? string.Empty).Trim('/'));
            Directory.CreateDirectory(dir);
            // An existing name gets a " (n)" suffix, so an insert never overwrites another app's file.
            var path = Path.Combine(dir, name);
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
            }
            File.WriteAllBytes(path, Array.Empty<byte>());
            return ContentUris.WithAppendedId(url, IdOf(path));
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = PathOf(uri) ?? throw new Java.IO.FileNotFoundException("No item at " + uri);
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = PathOf(uri);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No item at " + uri);
            }
            return File.OpenRead(path);
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var rows = new List<string[]>();
            // The projection and sort order are ignored, and only a RELATIVE_PATH = ? selection is
            // understood, any other selection matching every file; Android applies all of them in
            // its media store query.
            var columns = new[] { IdColumn, Android.Provider.MediaStore.IMediaColumns.DisplayName, Android.Provider.MediaStore.IMediaColumns.RelativePath };
            string relativeFilter = null;
            if (selection != null && selection.Replace(" ", "") == Android.Provider.MediaStore.IMediaColumns.RelativePath + "=?")
            {
                relativeFilter = selectionArgs?.FirstOrDefault();
            }
            if (Directory.Exists(Root))
            {
                var downloadsOnly = uri.ToString().Contains("/downloads");
                foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var relative = Path.GetRelativePath(Root, Path.GetDirectoryName(file)).Replace('\\', '/') + "/";
                    if (downloadsOnly && !relative.StartsWith(Android.OS.Environment.DirectoryDownloads + "/", StringComparison.Ordinal))
                        continue;
                    if (relativeFilter != null && relative != relativeFilter)
                        continue;
                    rows.Add(new[] { IdOf(file).ToString(), Path.GetFileName(file), relative });
                }
            }
            return new Android.Database.ListCursor(columns, rows);
        }

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var path = PathOf(url);
            if (path == null || !File.Exists(path))
                return 0;
            // Only the relative path in the first selection argument is checked, whatever the
            // where clause says; Android evaluates the where clause against the item.
            if (where != null && selectionArgs?.Length > 0)
            {
                var relative = Path.GetRelativePath(Root, Path.GetDirectoryName(path)).Replace('\\', '/') + "/";
                if (relative != selectionArgs[0])
                    return 0;
            }
            File.Delete(path);
            return 1;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ForegroundService
    {
        TypeDataSync = 0x1,
        TypeLocation = 0x8,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public long LongVersionCode { get; internal set; }
    }

    /// <summary>The installed app is the assembly of the launched activity; its version is that assembly's.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Android.App.Application.AppPackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            var assembly = Android.App.Application.AppAssembly ?? Assembly.GetEntryAssembly();
            var informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            var version = assembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = informational?.Split('+')[0] ?? version.ToString(2),
                LongVersionCode = Math.Max(1, version.Revision),
            };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset => 0;

        public long Length { get; }
    }

    /// <summary>The APK's assets: the Assets folder beside the running program.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName ?? string.Empty);
            // Any existing file is opened, whereas Android's OpenFd throws FileNotFoundException
            // for an asset stored compressed in the APK.
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return new AssetFileDescriptor(path);
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
    }

    internal sealed class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<string[]> _rows;
        int _position = -1;

        public ListCursor(string[] columns, List<string[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count => _rows.Count;

        public bool MoveToNext() => ++_position < _rows.Count;

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public string GetString(int columnIndex) => _rows[_position][columnIndex];

        public long GetLong(int columnIndex) => long.Parse(_rows[_position][columnIndex]);
    }
}
