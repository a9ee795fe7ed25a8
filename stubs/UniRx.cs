// Replacement for UniRx (no registry serves it): the members the game calls, handed on to
// System.Reactive. Time and frames are the engine stand-in's.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// Gives the current value on subscribe, then each change.
    /// </summary>
    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly BehaviorSubject<T> subject = new BehaviorSubject<T>(default);

        public T Value
        {
            get => subject.Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class BoolReactiveProperty : ReactiveProperty<bool> { }

    public class FloatReactiveProperty : ReactiveProperty<float> { }

    public class CompositeDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable item) => disposables.Add(item);
        public void Clear() => disposables.Clear();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }

    public static class Observable
    {
        /// <summary>
        /// Gives the engine's shared frame number, so a new subscriber hears only later frames and
        /// does not start counting from zero as UniRx's counter does.
        /// </summary>
        public static IObservable<long> EveryEndOfFrame() => Engine.EndOfFrame;
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Sample<T>(this IObservable<T> source, TimeSpan interval) => Rx.Sample(source, interval, Engine.Clock);
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Rx.FromEvent<UnityAction, Unit>(h => () => h(Unit.Default), button.onClick.AddListener, button.onClick.RemoveListener);
    }
}

namespace UniRx.Triggers
{
    public class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        internal readonly Subject<PointerEventData> down = new Subject<PointerEventData>();
        internal readonly Subject<PointerEventData> up = new Subject<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData) => down.OnNext(eventData);
        public void OnPointerUp(PointerEventData eventData) => up.OnNext(eventData);
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) => Trigger(component).down;
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) => Trigger(component).up;

        static ObservablePointerTrigger Trigger(Component component) =>
            component.GetComponent<ObservablePointerTrigger>() ?? component.gameObject.AddComponent<ObservablePointerTrigger>();
    }
}
