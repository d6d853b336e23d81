// Stand-in for the iOS SDK (Foundation) on Linux: keeps state and calls back as Foundation does; renders nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObjCRuntime;

namespace Foundation
{
    /// <summary>
    /// The one main queue: work posted here runs on the thread that runs the main run loop, which
    /// is the main thread while it does (test threads come and go, so none is main for good).
    /// </summary>
    internal static class MainLoop
    {
        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private static TaskCompletionSource _posted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private static int _awaited;

        [ThreadStatic]
        private static bool _running;

        public static bool IsMain => _running;

        public static void Post(Action action)
        {
            _queue.Enqueue(action);
            Interlocked.Exchange(ref _posted, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult();
        }

        /// <summary>Posts the continuation when the task has ended; RunUntil waits for it, past its deadline if need be.</summary>
        public static void When<T>(Task<T> task, Action<Task<T>> then)
        {
            Interlocked.Increment(ref _awaited);
            task.ContinueWith(ended =>
            {
                Post(() => then(ended));
                Interlocked.Decrement(ref _awaited);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs queued work, waiting for more until the deadline and while awaited work (When) is
        /// out, then whatever is still ready. It waits on a task, so that a waiting pool thread gets
        /// the thread pool to add threads.
        /// </summary>
        public static void RunUntil(DateTime deadlineUtc)
        {
            var outer = _running;
            _running = true;
            try
            {
                while (true)
                {
                    var posted = Volatile.Read(ref _posted).Task;
                    var left = (int)Math.Clamp(Math.Ceiling((deadlineUtc - DateTime.UtcNow).TotalMilliseconds), 0, int.MaxValue);
                    if (_queue.TryDequeue(out var action))
                        action();
                    else if (!posted.Wait(Volatile.Read(ref _awaited) > 0 ? Math.Max(left, 10) : left) && Volatile.Read(ref _awaited) == 0)
                        return;
                }
            }
            finally
            {
                _running = outer;
            }
        }
    }

    /// <summary>Marker for the constructors that skip native initialisation.</summary>
    public sealed class NSObjectFlag
    {
        private NSObjectFlag() { }
    }

    /// <summary>Base of Foundation and UIKit objects.</summary>
    public class NSObject : IDisposable
    {
        public NSObject() { }

        public NSObject(NativeHandle handle) { }

        protected NSObject(NSObjectFlag x) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        /// <summary>Queues the action on the main queue and returns at once, from any thread.</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            MainLoop.Post(action);
        }
    }

    /// <summary>Archive reader; only a type here.</summary>
    public class NSCoder : NSObject { }

    /// <summary>An immutable string.</summary>
    public class NSString : NSObject
    {
        private protected string _value;

        public NSString(string str)
        {
            _value = str ?? throw new ArgumentNullException(nameof(str));
        }

        public static explicit operator string(NSString str) => str?.ToString();

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is NSString other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }

    /// <summary>Order of two compared objects; 0 when they are the same.</summary>
    public enum NSComparisonResult : long
    {
        Ascending = -1,
        Descending = 1,
    }

    /// <summary>A path of indexes: section and row (or item); equal by its indexes.</summary>
    public class NSIndexPath : NSObject
    {
        internal readonly int[] Indexes;

        private NSIndexPath(int[] indexes)
        {
            Indexes = indexes;
        }

        public static NSIndexPath FromRowSection(nint row, nint section) => new NSIndexPath(new[] { (int)section, (int)row });

        public static NSIndexPath FromItemSection(nint item, nint section) => FromRowSection(item, section);

        public static NSIndexPath Create(params int[] indexes) => new NSIndexPath((int[])indexes.Clone());

        public int Section => Indexes.Length > 0 ? Indexes[0] : -1;

        public int Row => Indexes.Length > 1 ? Indexes[1] : -1;

        public int Item => Row;

        public NSComparisonResult Compare(NSIndexPath other)
        {
            for (var i = 0; i < Math.Min(Indexes.Length, other.Indexes.Length); i++)
            {
                if (Indexes[i] != other.Indexes[i])
                    return Indexes[i] < other.Indexes[i] ? NSComparisonResult.Ascending : NSComparisonResult.Descending;
            }
            return (NSComparisonResult)Math.Sign(Indexes.Length - other.Indexes.Length);
        }

        public override bool Equals(object obj) => obj is NSIndexPath other && Indexes.SequenceEqual(other.Indexes);

        public override int GetHashCode() => HashCode.Combine(Section, Row);

        public override string ToString() => $"{{{string.Join(", ", Indexes)}}}";
    }

    /// <summary>A sorted set of indexes.</summary>
    public class NSIndexSet : NSObject
    {
        internal readonly int[] Indexes;

        private NSIndexSet(params int[] indexes)
        {
            Indexes = indexes;
        }

        public static NSIndexSet FromIndex(nint index) => new NSIndexSet((int)index);
    }

    /// <summary>A range of characters: location and length.</summary>
    public struct NSRange
    {
        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public nint Location { get; set; }

        public nint Length { get; set; }
    }

    /// <summary>A moment: seconds since 2001-01-01 00:00 UTC.</summary>
    public class NSDate : NSObject
    {
        private static readonly DateTime _reference = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private NSDate(double seconds)
        {
            SecondsSinceReferenceDate = seconds;
        }

        public double SecondsSinceReferenceDate { get; }

        public static NSDate Now => (NSDate)DateTime.UtcNow;

        public static NSDate DistantPast { get; } = new NSDate(-63114076800);

        public static NSDate DistantFuture { get; } = new NSDate(63113904000);

        public static NSDate FromTimeIntervalSinceReferenceDate(double secs) => new NSDate(secs);

        public static NSDate FromTimeIntervalSinceNow(double secs) => new NSDate(Now.SecondsSinceReferenceDate + secs);

        /// <summary>A UTC DateTime; dates beyond DateTime's range give its minimum or maximum.</summary>
        public static explicit operator DateTime(NSDate d)
        {
            var ticks = Math.Round(d.SecondsSinceReferenceDate * TimeSpan.TicksPerSecond) + _reference.Ticks;
            return ticks <= 0 ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)
                : ticks >= DateTime.MaxValue.Ticks ? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc)
                : new DateTime((long)ticks, DateTimeKind.Utc);
        }

        /// <summary>Local and UTC times only: a time of Unspecified kind names no moment, and throws.</summary>
        public static explicit operator NSDate(DateTime dt)
        {
            if (dt.Kind == DateTimeKind.Unspecified)
                throw new ArgumentException("DateTime.Kind must be DateTimeKind.Local or DateTimeKind.Utc", nameof(dt));
            var utc = dt.ToUniversalTime();
            return new NSDate((double)(utc.Ticks - _reference.Ticks) / TimeSpan.TicksPerSecond);
        }

        public override bool Equals(object obj) => obj is NSDate other && other.SecondsSinceReferenceDate == SecondsSinceReferenceDate;

        public override int GetHashCode() => SecondsSinceReferenceDate.GetHashCode();

        public override string ToString() => ((DateTime)this).ToString("yyyy-MM-dd HH:mm:ss +0000");
    }

    /// <summary>A time zone by name.</summary>
    public class NSTimeZone : NSObject
    {
        public NSTimeZone(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public static NSTimeZone DefaultTimeZone => new NSTimeZone(TimeZoneInfo.Local.Id);
    }

    /// <summary>The main run loop: runs the work queued for the main thread.</summary>
    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();

        /// <summary>Runs queued work on the calling thread, the main thread meanwhile, until the date passes.</summary>
        public void RunUntil(NSDate date) => MainLoop.RunUntil((DateTime)date);
    }

    /// <summary>Threads: tells whether the caller is the main thread.</summary>
    public class NSThread : NSObject
    {
        public static bool IsMain => MainLoop.IsMain;
    }

    /// <summary>Encodings of strings.</summary>
    public enum NSStringEncoding : ulong
    {
        Unicode = 10,
    }

    /// <summary>Bytes.</summary>
    public class NSData : NSObject
    {
        internal readonly byte[] Bytes;

        private NSData(byte[] bytes)
        {
            Bytes = bytes;
        }

        /// <summary>Unicode gives UTF-16 with a byte order mark, as Foundation writes it; other encodings give UTF-8.</summary>
        public static NSData FromString(string s, NSStringEncoding encoding)
        {
            ArgumentNullException.ThrowIfNull(s);
            return new NSData(encoding == NSStringEncoding.Unicode
                ? Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(s)).ToArray()
                : Encoding.UTF8.GetBytes(s));
        }
    }

    /// <summary>A dictionary of objects by key.</summary>
    public class NSDictionary : NSObject
    {
        private readonly Dictionary<string, NSObject> _items = new Dictionary<string, NSObject>();

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var dictionary = new NSDictionary();
            for (var i = 0; i < keys.Length; i++)
                dictionary._items[keys[i].ToString()] = objects[i];
            return dictionary;
        }

        public NSObject this[string key] => _items.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>A set of objects.</summary>
    public class NSSet<TKey> : NSObject where TKey : class
    {
        internal readonly TKey[] Items;

        public NSSet(params TKey[] objs)
        {
            Items = objs.Distinct().ToArray();
        }
    }

    /// <summary>An error; what it says is in its user info.</summary>
    public class NSError : NSObject
    {
        internal NSError(NSDictionary userInfo)
        {
            UserInfo = userInfo;
        }

        public NSDictionary UserInfo { get; }

        public string LocalizedDescription => UserInfo["NSLocalizedDescription"]?.ToString();

        public string LocalizedFailureReason => UserInfo["NSLocalizedFailureReason"]?.ToString();
    }

    /// <summary>An exception for an NSError.</summary>
    public class NSErrorException : Exception
    {
        public NSErrorException(NSError error) : base(error.LocalizedDescription) { }
    }

    /// <summary>A URL, kept as its string.</summary>
    public class NSUrl : NSObject
    {
        internal NSUrl(string urlString)
        {
            AbsoluteString = urlString ?? throw new ArgumentNullException(nameof(urlString));
        }

        public string AbsoluteString { get; }

        public bool IsFileUrl => AbsoluteString.StartsWith("file:", StringComparison.OrdinalIgnoreCase);

        public string Path => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var uri)
            ? (uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath))
            : null;

        public static implicit operator NSUrl(Uri uri) => uri == null ? null : new NSUrl(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString);

        public override string ToString() => AbsoluteString;
    }

    /// <summary>A request for a URL.</summary>
    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    /// <summary>A response to a URL request.</summary>
    public class NSUrlResponse : NSObject
    {
        internal NSUrlResponse(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    /// <summary>A response to an HTTP request.</summary>
    public class NSHttpUrlResponse : NSUrlResponse
    {
        internal NSHttpUrlResponse(NSUrl url, nint statusCode) : base(url)
        {
            StatusCode = statusCode;
        }

        public nint StatusCode { get; }
    }

    /// <summary>An HTTP cookie.</summary>
    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(string name, string value, string path = null, string domain = null)
        {
            Name = name;
            Value = value;
            Path = path ?? "/";
            Domain = domain;
        }

        public string Name { get; }

        public string Value { get; }

        public string Path { get; }

        public string Domain { get; }

        /// <summary>Adds the cookie to a store, replacing one with its name, domain and path.</summary>
        internal static void Store(List<NSHttpCookie> cookies, NSHttpCookie cookie)
        {
            cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
            cookies.Add(cookie);
        }
    }

    /// <summary>The app's shared cookie store: a plain list.</summary>
    public class NSHttpCookieStorage : NSObject
    {
        private readonly List<NSHttpCookie> _cookies = new List<NSHttpCookie>();

        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

        public NSHttpCookie[] Cookies
        {
            get
            {
                lock (_cookies)
                    return _cookies.ToArray();
            }
        }

        public void SetCookie(NSHttpCookie cookie)
        {
            lock (_cookies)
                NSHttpCookie.Store(_cookies, cookie);
        }

        public void DeleteCookie(NSHttpCookie cookie)
        {
            lock (_cookies)
                _cookies.Remove(cookie);
        }
    }

    /// <summary>An authentication challenge from a server.</summary>
    public class NSUrlAuthenticationChallenge : NSObject { }

    /// <summary>A credential for an authentication challenge.</summary>
    public class NSUrlCredential : NSObject { }

    /// <summary>How an authentication challenge is answered.</summary>
    public enum NSUrlSessionAuthChallengeDisposition : long
    {
        PerformDefaultHandling = 1,
    }
}
