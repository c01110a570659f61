/*
 * Holds the judgement offset in seconds, starting at 0, as observable state.
 */
using UniRx;
using UnityEngine;

public class TrainingConfig : MonoBehaviour
{
    public ReactiveProperty<float> judgeAdjustSeconds { get; } = new ReactiveProperty<float>(0f);
}
