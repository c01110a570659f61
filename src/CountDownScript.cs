/*
 * Shows a 3-2-1-"Start!" countdown in the Text on the same GameObject, then runs a callback.
 * StartCountDown builds a one-second timer stream, publishes and connects it, and subscribes to
 * write each value into the text. On completion the callback runs and ResetCountDown clears the
 * text and disposes the subscription, so StartCountDown must run before ResetCountDown.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class CountDownScript : MonoBehaviour
{
    //カウント数を通知するストリーム
    //外部から購読するのはこっち
    public IObservable<int> CountDownObservable => _countDownObservable.AsObservable();

    //カウント数を通知するストリーム
    //ストリームのttackを始めるのに使う
    private IConnectableObservable<int> _countDownObservable;

    Text text;
    SingleAssignmentDisposable disposable;

    void Awake()
    {
        text = this.gameObject.GetComponent<Text>();
    }

    /**
     * 与えられたカウント数で、カウントダウンを始められるストリームを作り出すメソッド
     */
    public IObservable<int> CreateCountDownObservable(int CountTime)
    {
        // Ticks at 0s, 1s, 2s and so on give x = 0, 1, 2, 3, 4; with CountTime 3 that becomes 3,
        // 2, 1, 0, -1, and TakeWhile completes the stream at -1.
        return Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
            //Select(long型)は与えられた引数からカウント数を減らすだけのストリーム
            .Select((long x)=> (int)(CountTime-x))
            //カウント数が0以上の間、ストリームを流す
            .TakeWhile(x => x >= 0);
    }

    public void StartCountDown(Action onCompleted)
    {
        //3秒のカウントダウンストリームを作ってコネクト！
        _countDownObservable = CreateCountDownObservable(3).Publish();
        _countDownObservable.Connect();

        /* 購読部分 */
        disposable = new SingleAssignmentDisposable();
        disposable.Disposable = CountDownObservable.Subscribe(
            (int time) => {
                // Zero is the last value emitted before completion, so "Start!" replaces the
                // number for the final second.
                if (time == 0)
                {
                    text.text = "Start!";
                }
                else
                {
                    text.text = $"{time}";
                }
            },
            () => {
                onCompleted();
                ResetCountDown(() => { });
            });
    }

    /**
     * カウントダウンを終了する。
     */
    public void ResetCountDown(Action onDisposed)
    {
        text.text = string.Empty;
        // The text is cleared even when already disposed, but onDisposed only runs when this call
        // actually disposed the subscription.
        if (disposable.IsDisposed)
        {
            //二重に購読を解除しない
            return;
        }
        disposable.Dispose();
        onDisposed();
    }
}
