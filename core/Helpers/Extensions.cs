using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EnCore
{
    /// <summary>
    /// Small helpers on strings, collections, dictionaries, lists and tasks.
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>
        /// The items followed by one more; a null source counts as empty.
        /// </summary>
        public static IEnumerable<T> AppendItem<T>(this IEnumerable<T> source, T item) => (source ?? Enumerable.Empty<T>()).Append(item);

        public static void Foreach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// The value of the key, made by the factory and added when there is none.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out var value))
                dictionary[key] = value = factory(key);
            return value;
        }

        public static VirtuallyScrollableFrame AsVirtuallyScrollable(this IListFrame frame) => frame.As<VirtuallyScrollableFrame>();

        /// <summary>
        /// Hands a fault of the task to the action on the main thread; the task returned ends
        /// without fault either way.
        /// </summary>
        public static Task OnFaultOnUI(this Task task, Action<Exception> onFault)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    OnUI(() => onFault(t.Exception.GetBaseException()));
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs the action on the main thread once the task has ended.
        /// </summary>
        public static Task OnContinueOnUI(this Task task, Action onContinue)
        {
            return task.ContinueWith(t => OnUI(onContinue), TaskScheduler.Default);
        }

        private static void OnUI(Action action) => Service<IMainThreadDispatcher>.GetInstance().BeginInvoke(action);
    }
}
