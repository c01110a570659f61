// Stand-in for UniRx: ReactiveProperty and the operators the scripts call, handed on to
// System.Reactive. Time runs on the engine's game time and every emission on the frame loop.
using System.Reactive.Disposables;
using Rx = System.Reactive.Linq.Observable;
using UnityEngine;

namespace UniRx
{
    /// <summary>Emits its value to each new subscriber, then each change.</summary>
    public class ReactiveProperty<T> : IObservable<T>
    {
        T value;
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public ReactiveProperty(T initialValue) => value = initialValue;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                observers.ToList().ForEach(o => o.OnNext(value));
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            observer.OnNext(value);
            return Disposable.Create(() => observers.Remove(observer));
        }

        public override string ToString() => value == null ? "null" : value.ToString();
    }

    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }

    class ConnectableObservable<T> : IConnectableObservable<T>
    {
        readonly System.Reactive.Subjects.IConnectableObservable<T> source;
        public ConnectableObservable(System.Reactive.Subjects.IConnectableObservable<T> source) => this.source = source;
        public IDisposable Connect() => source.Connect();
        public IDisposable Subscribe(IObserver<T> observer) => source.Subscribe(observer);
    }

    public class SingleAssignmentDisposable : IDisposable
    {
        IDisposable disposable;
        public bool IsDisposed { get; private set; }

        public IDisposable Disposable
        {
            get => disposable;
            set
            {
                if (disposable != null) throw new InvalidOperationException("Disposable is already set");
                disposable = value;
                if (IsDisposed) value?.Dispose();
            }
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            disposable?.Dispose();
        }
    }

    public static class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => Rx.Timer(dueTime, period, Engine.scheduler);

        /// <summary>Reads the selector now and once a frame, and emits each change.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> selector)
            where TSource : class
        {
            return Rx.Create<TProperty>(observer =>
            {
                var last = selector(source);
                observer.OnNext(last);
                Action check = () =>
                {
                    var now = selector(source);
                    if (EqualityComparer<TProperty>.Default.Equals(last, now)) return;
                    last = now;
                    observer.OnNext(now);
                };
                Engine.everyFrame.Add(check);
                return Disposable.Create(() => Engine.everyFrame.Remove(check));
            });
        }

        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this ReactiveProperty<T> source) => Rx.Skip(source, 1);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Throttle(source, dueTime, Engine.scheduler);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstOrDefaultAsync(source, predicate);
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) => new ConnectableObservable<T>(Rx.Publish(source));

        public static IObservable<TR> CombineLatest<T1, T2, TR>(this IObservable<T1> first, IObservable<T2> second, Func<T1, T2, TR> selector) =>
            Rx.CombineLatest(first, second, selector);

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> first, IObservable<T2> second, IObservable<T3> third, Func<T1, T2, T3, TR> selector) =>
            Rx.CombineLatest(first, second, third, selector);
    }
}
